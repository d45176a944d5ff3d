<%@ Control Language="C#" Inherits="controls_module_calendarEventToolTip" %>
<div class="calendar-tooltip">
    <asp:Label ID="lblEventTitle" runat="server" CssClass="h5" />
    <hr />
    <asp:Literal ID="litDetail" runat="server" />
</div>
