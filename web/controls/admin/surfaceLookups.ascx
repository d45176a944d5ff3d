<%@ Control Language="C#" Inherits="controls_admin_surfaceLookups" %>
<asp:UpdatePanel ID="upLookups" runat="server">
    <ContentTemplate>
        <h4>Picklists</h4>
        <asp:DropDownList ID="ddLookupCategory" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddLookupCategory_SelectedIndexChanged" />
        <table class="table table-condensed">
            <tr><th>Item</th><th>Sequence</th><th>Reason</th><th>Active</th><th></th></tr>
            <asp:Repeater ID="rptLookups" runat="server">
                <ItemTemplate>
                    <tr><td><%# Server.HtmlEncode(Eval("display").ToString()) %></td><td><%# Eval("sequence") %></td><td><%# (bool)Eval("wantsReason") ? "yes" : "no" %></td><td><%# (bool)Eval("isActive") ? "yes" : "no" %></td>
                        <td><asp:LinkButton ID="lnkEditLookup" runat="server" Text="edit" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnCommand="lnkEditLookup_Command" />
                            <asp:LinkButton ID="lnkRemoveLookup" runat="server" Text="delete" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnCommand="lnkRemoveLookup_Command" /></td></tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
        <div class="form-inline">
            <asp:TextBox ID="txtLookupDisplay" runat="server" CssClass="form-control" placeholder="Item" />
            <asp:TextBox ID="txtLookupSequence" runat="server" CssClass="form-control" placeholder="Sequence" />
            <asp:CheckBox ID="chkLookupReason" runat="server" Text="Asks a reason" /> <asp:CheckBox ID="chkLookupActive" runat="server" Text="Active" />
            <asp:Button ID="btnSaveLookup" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveLookup_Click" />
            <asp:Button ID="btnNewLookup" runat="server" Text="New" CssClass="btn btn-default" CausesValidation="false" OnClick="btnNewLookup_Click" />
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
