<%@ Control Language="C#" Inherits="controls_admin_surfaceGallery" %>
<asp:UpdatePanel ID="sfGallery" runat="server" UpdateMode="Conditional"><ContentTemplate>
<h5><asp:Label ID="lblGalleryTitle" runat="server" />
    <asp:LinkButton ID="btnAddGalleryImage" runat="server" CausesValidation="false" CssClass="btn btn-xs btn-default" OnClick="btnAddGalleryImage_Click"><i class="fa fa-plus"></i> add image</asp:LinkButton></h5>
<asp:Literal ID="ltSurfaceImageGallery" runat="server" />
<asp:Panel ID="pnlGrid" runat="server" CssClass="row">
<asp:Repeater ID="rptMyRepeater" runat="server" OnItemDataBound="rptMyRepeater_ItemDataBound" OnItemCommand="rptMyRepeater_ItemCommand">
<ItemTemplate><div class="col-xs-6 col-md-3"><div class="thumbnail"><asp:Literal ID="ltSurfaceImageGallery2" runat="server" />
    <div class="caption"><asp:ImageButton ID="tmpImgBtn" runat="server" CausesValidation="false" Width="16" Height="16" />
    <asp:LinkButton ID="tmpLink" runat="server" CausesValidation="false" OnClientClick="return confirm('Delete this image?');" /></div></div></div></ItemTemplate>
</asp:Repeater>
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
<asp:Panel ID="pnlModal" runat="server">
<div class="modal fade modSurfaceImageGallery" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upGalleryUpload" runat="server" UpdateMode="Conditional"><ContentTemplate>
<div class="modal-header"><h4 class="modal-title">Add an image</h4></div>
<asp:Panel ID="pnlImageGallery" runat="server" CssClass="modal-body">
    <asp:HiddenField ID="hfFieldNameSurfaceImageGallery" runat="server" />
    <div class="form-group"><label>Description</label><asp:TextBox ID="txtImageDescription" runat="server" CssClass="form-control" /></div>
    <telerik:RadProgressManager ID="radProgressSurfaceImageGallery" runat="server" />
    <div class="form-group"><telerik:RadAsyncUpload ID="radUploadSurfaceImageGallery" runat="server" OnFileUploaded="radUploadSurfaceImageGallery_FileUploaded" /></div>
    <div id="divSurfaceImageGalleryFiles" runat="server"></div>
    <div class="checkbox"><asp:CheckBox ID="chkPrimaryImage" runat="server" Text="Primary image" /></div>
</asp:Panel>
<div class="modal-footer"><asp:Button ID="btnSaveGalleryImage" runat="server" Text="Finish" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveGalleryImage_Click" /></div>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnSaveGalleryImage" /></Triggers></asp:UpdatePanel>
</div></div></div>
</asp:Panel>
<div id="image-gallery" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content">
    <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title"></h4></div>
    <div class="modal-body"><img class="img-responsive" alt="" /><p class="caption"></p></div>
</div></div></div>
<script type="text/javascript">
    $(document).on('click', 'a.palette-gallery', function () {
        $('#image-gallery img').attr('src', $(this).data('image'));
        $('#image-gallery .modal-title').text($(this).data('title'));
        $('#image-gallery .caption').text($(this).data('caption'));
    });
</script>
