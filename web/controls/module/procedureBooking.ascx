<%@ Control Language="C#" Inherits="controls_module_procedureBooking" %>
<div id="divBooking" runat="server" class="row procedure-groups"></div>
<div class="form-inline">
    <asp:DropDownList ID="ddMacroProcedure" runat="server" CssClass="form-control" />
    <asp:TextBox ID="txtMacroQty" runat="server" CssClass="form-control" placeholder="quantity" Width="90px" />
    <asp:Button ID="btnAddMacroProcedure" runat="server" Text="Add" CssClass="btn btn-default" CausesValidation="false" OnClick="btnAddMacroProcedure_Click" />
    <asp:Button ID="btnRemoveAll" runat="server" Text="Remove all" CssClass="btn btn-default" CausesValidation="false" OnClick="btnRemoveAll_Click" />
</div>
<table class="table table-condensed procedure-bookings">
<asp:Repeater ID="rptMacroProcedures" runat="server">
<HeaderTemplate><tr><th>Group</th><th>Procedure</th><th>Quantity</th><th></th></tr></HeaderTemplate>
<ItemTemplate><tr><td><%# Server.HtmlEncode(Eval("macroDescription").ToString()) %></td><td><%# Server.HtmlEncode(Eval("description").ToString()) %></td><td><%# Eval("quantity") %></td>
    <td><asp:LinkButton ID="lnkRemoveMacro" runat="server" CausesValidation="false" CommandArgument='<%# Eval("id") %>' OnClick="lnkRemoveMacro_Click">remove</asp:LinkButton></td></tr></ItemTemplate>
</asp:Repeater>
</table>
