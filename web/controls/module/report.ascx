<%@ Control Language="C#" Inherits="controls_module_report" %>
<asp:Panel ID="pnlResult" runat="server">
    <h3><asp:Label ID="lblReportHeading" runat="server" /></h3>
</asp:Panel>
<div id="divLegend" runat="server" class="row"></div>
<div class="table-responsive">
    <asp:GridView ID="gvReport" runat="server" AutoGenerateColumns="true" ShowFooter="true" GridLines="None" CssClass="table table-striped table-condensed" OnRowDataBound="gvReport_RowDataBound" />
</div>
