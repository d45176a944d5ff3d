<%@ Control Language="C#" Inherits="controls_module_medicalPracticeExtras" %>
<asp:ListView ID="myListView" runat="server">
<LayoutTemplate><div class="row practice-extras"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
<ItemTemplate><div class="col-md-4 checkbox"><asp:CheckBox ID="chkActive" runat="server" AutoPostBack="true" OnCheckedChanged="chkActive_CheckedChanged"
    Checked='<%# Eval("ischecked") %>' ValidationGroup='<%# Eval("practiceExtra") %>' Text='<%# Server.HtmlEncode(Eval("practiceExtra").ToString()) %>' /></div></ItemTemplate>
</asp:ListView>
