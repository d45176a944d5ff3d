<%@ Control Language="C#" Inherits="controls_module_userLink" %>
<asp:UpdatePanel ID="upUserLink" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<div class="form-group"><label>Linked user</label><asp:DropDownList ID="ddUser" runat="server" CssClass="form-control" /></div>
<asp:Button ID="btnSaveUserLink" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveUserLink_Click" />
</ContentTemplate></asp:UpdatePanel>
