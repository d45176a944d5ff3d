public partial class controls_module_surfacenotes
{
    protected global::System.Web.UI.WebControls.Label lblNoteTitle;

    protected global::Telerik.Web.UI.RadEditor radSurfaceNote;

    protected global::Telerik.Web.UI.RadAsyncUpload radUploadSurfaceNotes;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSurfaceNoteFiles;

    protected global::System.Web.UI.WebControls.Repeater rptNotes;

    protected global::System.Web.UI.UpdatePanel upNotes;

    protected global::System.Web.UI.WebControls.Panel pnlModal;
}
