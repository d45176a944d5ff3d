<%@ Control Language="C#" Inherits="controls_module_medicalSubjectives" %>
<%-- The charts wait here until they have series; the code then moves each into the holder for its screen size. --%>
<asp:PlaceHolder ID="plcCharts" runat="server" Visible="false">
    <telerik:RadHtmlChart ID="ScatterChartXS" runat="server" Height="200px" />
    <telerik:RadHtmlChart ID="ScatterChartSM" runat="server" Height="250px" />
    <telerik:RadHtmlChart ID="ScatterChartMD" runat="server" Height="300px" />
    <telerik:RadHtmlChart ID="ScatterChartLG" runat="server" Height="300px" />
</asp:PlaceHolder>
<asp:Panel ID="HtmlChartHolderXS" runat="server" CssClass="visible-xs" />
<asp:Panel ID="HtmlChartHolderSM" runat="server" CssClass="visible-sm" />
<asp:Panel ID="HtmlChartHolderMD" runat="server" CssClass="visible-md" />
<asp:Panel ID="HtmlChartHolderLG" runat="server" CssClass="visible-lg" />
<asp:GridView ID="grdSubjectives" runat="server" AutoGenerateColumns="true" CssClass="table table-condensed" GridLines="None" />
