<%@ Control Language="C#" Inherits="controls_admin_surfaceGrids" %>
<asp:UpdatePanel ID="upGridOptions" runat="server">
    <ContentTemplate>
        <h4>Grid options</h4>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
        <div class="form-group"><label>Edit in</label><asp:DropDownList ID="ddSurfaceGridEditTypeId" runat="server" CssClass="form-control">
            <asp:ListItem Value="1" Text="a form" /><asp:ListItem Value="2" Text="the row" /><asp:ListItem Value="3" Text="the grid" /></asp:DropDownList></div>
        <table class="table table-condensed">
            <tr><th></th><th>Allowed</th><th>From user type</th></tr>
            <tr><td>Edit</td><td><asp:CheckBox ID="chkAllowEdit" runat="server" /></td><td><asp:DropDownList ID="ddEditAccessType" runat="server" CssClass="form-control" /></td></tr>
            <tr><td>View</td><td><asp:CheckBox ID="chkAllowView" runat="server" /></td><td><asp:DropDownList ID="ddViewAccessType" runat="server" CssClass="form-control" /></td></tr>
            <tr><td>Remove</td><td><asp:CheckBox ID="chkAllowRemove" runat="server" /></td><td><asp:DropDownList ID="ddRemoveAccessType" runat="server" CssClass="form-control" /></td></tr>
            <tr><td>Clone</td><td><asp:CheckBox ID="chkAllowClone" runat="server" /></td><td><asp:DropDownList ID="ddCloneAccessType" runat="server" CssClass="form-control" /></td></tr>
        </table>
        <asp:CheckBox ID="chkAllowFilter" runat="server" Text="Column filters" /> <asp:CheckBox ID="chkShowWizardStatus" runat="server" Text="Wizard status" />
        <asp:Button ID="btnSaveGridOptions" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveGridOptions_Click" />
    </ContentTemplate>
</asp:UpdatePanel>
