<%@ Page Language="C#" MasterPageFile="~/site.master" Inherits="admin_projects_page" Title="Projects" %>
<%-- The projects admin the job cards' "Projects" link opens (/pages/Admin_Projects.aspx, routed here). --%>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <h3>Job card projects</h3>
    <table class="table table-condensed projects">
        <tr><th>Code</th><th>Name</th><th></th></tr>
        <asp:Repeater ID="rptProjects" runat="server" OnItemCommand="rptProjects_ItemCommand">
            <ItemTemplate>
                <tr>
                    <td><%# Server.HtmlEncode(Eval("projectCode").ToString()) %></td>
                    <td><asp:TextBox ID="txtName" runat="server" CssClass="form-control" Text='<%# Eval("name") %>' /></td>
                    <td>
                        <asp:Button ID="btnRename" runat="server" CssClass="btn btn-default" Text="Rename" CommandName="Rename" CommandArgument='<%# Eval("recId") %>' />
                        <asp:Button ID="btnDeactivate" runat="server" CssClass="btn btn-default" Text="Deactivate" CommandName="Deactivate" CommandArgument='<%# Eval("recId") %>' />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <div class="form-inline">
        <asp:TextBox ID="txtProjectName" runat="server" CssClass="form-control" placeholder="new project's name" />
        <asp:Button ID="btnAddProject" runat="server" CssClass="btn btn-primary" Text="Add project" OnClick="btnAddProject_Click" />
    </div>
</asp:Content>
