<%@ Control Language="C#" Inherits="controls_module_salesItem" %>
<h4>New item</h4>
<label>Code</label><asp:TextBox ID="txtCode" runat="server" CssClass="form-control" />
<label>Description</label><asp:TextBox ID="txtDescription" runat="server" CssClass="form-control" />
<label>Comments</label><asp:TextBox ID="txtComments" runat="server" CssClass="form-control" />
<label>Unit price excl. VAT</label><asp:TextBox ID="txtPrice" runat="server" CssClass="form-control" />
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Button ID="btnSaveItem" runat="server" Text="Save item" CssClass="btn btn-primary" OnClick="btnSaveItem_Click" />
