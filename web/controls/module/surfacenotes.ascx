<%@ Control Language="C#" Inherits="controls_module_surfacenotes" %>
<asp:UpdatePanel ID="upNotes" runat="server" UpdateMode="Conditional"><ContentTemplate>
<h5><asp:Label ID="lblNoteTitle" runat="server" />
    <asp:LinkButton ID="btnNew" runat="server" CausesValidation="false" CssClass="btn btn-xs btn-default" OnClick="btnNew_Click"><i class="fa fa-plus"></i> new note</asp:LinkButton></h5>
<asp:Repeater ID="rptNotes" runat="server" OnItemDataBound="rptNotes_ItemDataBound">
<ItemTemplate><div class="panel panel-default surface-note">
    <div class="panel-heading"><asp:Label ID="lblNoteId" runat="server" Visible="false" Text='<%# Eval("recId") %>' />
        <%# Server.HtmlEncode(Eval("userDisplay").ToString()) %> <small><%# Eval("dateSaved", "{0:dd/MM/yyyy HH:mm}") %></small>
        <asp:Label ID="lblNoteHeaderEdit" runat="server" Visible="false" CssClass="small" Text="edited by" /> <asp:Label ID="lblEditUser" runat="server" CssClass="small" Text='<%# Server.HtmlEncode(Eval("editUserDisplay").ToString()) %>' />
        <asp:LinkButton ID="lnkEdit" runat="server" CausesValidation="false" CssClass="btn btn-xs btn-default pull-right" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">edit</asp:LinkButton></div>
    <div class="panel-body"><%# Eval("caption") %><div id="divSurfaceNoteFiles" runat="server"></div></div>
</div></ItemTemplate>
</asp:Repeater>
<asp:Panel ID="pnlModal" runat="server">
<div id="modSurfaceNote" runat="server" class="modal fade modSurfaceNote" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><h4 class="modal-title">Note</h4></div>
    <div class="modal-body">
        <telerik:RadEditor ID="radSurfaceNote" runat="server" />
        <div class="form-group"><telerik:RadAsyncUpload ID="radUploadSurfaceNotes" runat="server" OnFileUploaded="radUploadSurfaceNotes_FileUploaded" /></div>
        <div id="divSurfaceNoteFiles" runat="server"></div>
    </div>
    <div class="modal-footer">
        <asp:Button ID="btnSaveSurfaceNote" runat="server" Text="Save note" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSave_Click" />
        <asp:Button ID="btnCancelSurfaceNote" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancelSurfaceNote_Click" />
    </div>
</div></div></div>
</asp:Panel>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnSaveSurfaceNote" /></Triggers></asp:UpdatePanel>
<div id="image-preview" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title"></h4></div>
    <div class="modal-body"><img class="img-responsive" alt="" /></div>
</div></div></div>
<script type="text/javascript">
    $(document).on('click', 'a.palette-preview', function () {
        $('#image-preview img').attr('src', $(this).data('image'));
        $('#image-preview .modal-title').text($(this).data('title') + ' ' + $(this).data('caption'));
    });
</script>
