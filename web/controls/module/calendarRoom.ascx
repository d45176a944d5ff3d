<%@ Control Language="C#" Inherits="controls_module_calendarRoom" %>
<asp:UpdatePanel ID="upItems" runat="server">
    <ContentTemplate>
        <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title">Rooms</h4></div>
        <div class="modal-body">
            <table class="table table-condensed">
                <tr><th>Name</th><th>Active</th><th></th></tr>
                <asp:Repeater ID="rptItems" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Server.HtmlEncode(Eval("name").ToString()) %></td><td><%# (bool)Eval("isActive") ? "yes" : "no" %></td>
                            <td><asp:LinkButton ID="lnkEdit" runat="server" Text="edit" CommandArgument='<%# Eval("recId") %>' OnCommand="lnkEdit_Command" />
                                <asp:LinkButton ID="lnkRemove" runat="server" Text="remove" CommandArgument='<%# Eval("recId") %>' OnCommand="lnkRemove_Command" /></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
            <div class="form-inline">
                <asp:TextBox ID="txtName" runat="server" CssClass="form-control" placeholder="Name" />
                <asp:CheckBox ID="chkIsActive" runat="server" Text="Active" />
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
                <asp:Button ID="btnNew" runat="server" Text="New" CssClass="btn btn-default" OnClick="btnNew_Click" />
            </div>
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
