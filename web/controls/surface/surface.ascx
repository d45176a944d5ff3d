<%@ Control Language="C#" Inherits="controls_surface_surface" %>
<asp:Panel ID="pnlSurfaceGrid" runat="server">
    <div class="form-inline">
        <input type="text" id="txbSearchSurface" runat="server" class="form-control" placeholder="search" />
        <asp:Button ID="btnSearchSurface" runat="server" Text="Search" CssClass="btn btn-default" CausesValidation="false" OnClick="btnSearchSurface_Click" />
        <asp:Button ID="btnNewSurface" runat="server" Text="New" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewSurface_Click" />
    </div>
    <div id="divFilterColumns" runat="server" class="row"><asp:Button ID="btnFilterSurface" runat="server" Text="Filter" CssClass="btn btn-default" CausesValidation="false" OnClick="btnSearchSurface_Click" /></div>
    <asp:PlaceHolder ID="plcGrid" runat="server" />
</asp:Panel>
<asp:Panel ID="pnlSurfaceForm" runat="server" Visible="false"><asp:PlaceHolder ID="plcForm" runat="server" /></asp:Panel>
<asp:Panel ID="pnlSurfaceView" runat="server" Visible="false"><asp:PlaceHolder ID="plcView" runat="server" /></asp:Panel>
