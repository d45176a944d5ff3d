<%@ Control Language="C#" Inherits="controls_admin_surfaceLookupCategories" %>
<asp:UpdatePanel ID="upCategory" runat="server">
    <ContentTemplate>
        <h4>Picklist categories</h4>
        <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="category" CssClass="text-danger" />
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlCategoryList" runat="server">
            <asp:Button ID="btnNewCategory" runat="server" Text="New category" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewCategory_Click" />
            <table class="table table-condensed">
                <tr><th>Category</th><th>Active</th><th></th></tr>
                <asp:Repeater ID="rptPicklist" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Server.HtmlEncode(Eval("lookupCategory").ToString()) %></td><td><%# (bool)Eval("isActive") ? "yes" : "no" %></td>
                            <td><asp:LinkButton ID="lnkEdit" runat="server" Text="edit" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" />
                                <asp:LinkButton ID="lnkRemove" runat="server" Text="delete" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" /></td></tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlCategory" runat="server" Visible="false">
            <div class="form-group"><label>Category</label><input type="text" id="txtCategory" runat="server" class="form-control" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtCategory" ErrorMessage="a category name is required" ValidationGroup="category" Display="None" /></div>
            <asp:CheckBox ID="chkActiveCategory" runat="server" Text="Active" />
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="category" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
