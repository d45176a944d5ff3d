<%@ Control Language="C#" Inherits="controls_module_taskOverlay" %>
<%@ Register TagPrefix="uc" TagName="task" Src="~/controls/module/jobcards.ascx" %>
<script>
    function ResetTaskModalScrollPosition() { $('#modTask').scrollTop(0); }
    $(function () { $('.task-tooltip').tooltip(); });
</script>
<div class="form-inline">
    <asp:DropDownList ID="ddCustomerCode" runat="server" CssClass="form-control" OnSelectedIndexChanged="ddCustomerCode_SelectedIndexChanged" />
    <asp:DropDownList ID="ddSnapshotVersions" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddSnapshotVersions_SelectedIndexChanged" />
    <asp:LinkButton ID="btnNewSnapshot" runat="server" CssClass="btn btn-default" OnClick="btnNewSnapshot_Click">New snapshot</asp:LinkButton>
    <asp:LinkButton ID="btnClose" runat="server" CssClass="btn btn-default" OnClick="btnClose_Click">Close</asp:LinkButton>
</div>
<div id="divOverlayColour" runat="server" style="background:#eee; margin-top:10px;">
    <div id="divOverlayWrapper1" runat="server" class="task-overlay" style="position:relative; padding:10px;">
        <div id="divOverlayImg" runat="server"><asp:ImageButton ID="imgOverlay" runat="server" OnClick="imgOverlay_Click" /></div>
    </div>
</div>
<div id="modTask" class="modal fade" tabindex="-1">
    <div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
        <uc:task ID="ucTask" runat="server" />
    </div></div></div>
</div>
