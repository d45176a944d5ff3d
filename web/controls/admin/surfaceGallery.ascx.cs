/*
 * Shows the active file attachments of one surface item as a thumbnail gallery, and lets a user
 * upload images, mark one as primary and delete them. ReloadControl stores the surface, item and
 * field ids in view state and binds the gallery. BindImageGallery queries the attachments and
 * binds rptMyRepeater, whose ItemDataBound handler builds each thumbnail and gives its buttons the
 * attachment id as command argument. rptMyRepeater_ItemCommand uses that id to delete an image or
 * toggle its primary flag. The FileUploaded handler writes resized copies to disk and saves the
 * record through a stored procedure, and the save button then rebinds and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Configuration;
using System.IO;

using framework_business;
using framework_library;
using Telerik.Web.UI;

public partial class controls_admin_surfaceGallery : System.Web.UI.UserControl, ISurfaceControlBase
{
    #region Private Properties

    /// <summary>
    /// Gets or sets the surface image gallery.
    /// </summary>
    /// <value>The surface image gallery.</value>
    private DataTable SurfaceGalleryImages
    {
        get
        {
            return (ViewState["surfaceGalleryImages"] == null)
                       ? null
                       : (DataTable)ViewState["surfaceGalleryImages"];
        }
        set { ViewState["surfaceGalleryImages"] = value; }
    }

    /// <summary>
    /// Gets or sets the surface item id.
    /// </summary>
    /// <value>The surface item id.</value>
    private int SurfaceGalleryItemId
    {
        // Id of the surface item whose images are shown; 0 until ReloadControl sets it. It becomes
        // the attachment entityId, the query value and part of the upload folder name. The direct
        // (int) cast needs a boxed Int32 in view state.
        get { return (ViewState["surfaceGalleryItemId"] == null) ? 0 : (int)ViewState["surfaceGalleryItemId"]; }
        set { ViewState["surfaceGalleryItemId"] = value; }
    }

    /// <summary>
    /// Gets or sets the surface gallery field id.
    /// </summary>
    /// <value>The surface gallery field id.</value>
    private int SurfaceGalleryFieldId
    {
        get
        {
            // Convert.ToInt32 accepts any convertible stored value, unlike the direct casts used
            // by the other id properties.
            return (ViewState["surfaceGalleryFieldId"] == null)
                       ? 0
                       : Convert.ToInt32(ViewState["surfaceGalleryFieldId"]);
        }
        set { ViewState["surfaceGalleryFieldId"] = value; }
    }

    /// <summary>
    /// Gets or sets the surface id.
    /// </summary>
    /// <value>The surface id.</value>
    private int SurfaceGalleryId
    {
        get { return (ViewState["surfaceGalleryId"] == null) ? 0 : Convert.ToInt32(ViewState["surfaceGalleryId"]); }
        set { ViewState["surfaceGalleryId"] = value; }
    }

    /// <summary>
    /// Maximum number of thumbnails bound; 0 means no limit. Only ReloadControl sets it, to 3 for
    /// the alternate view, and view state keeps it across postbacks.
    /// </summary>
    private int RecordLimit
    {
        get { return (ViewState["recordLimit"] == null) ? 0 : (int)ViewState["recordLimit"]; }
        set { ViewState["recordLimit"] = value; }
    }

    /// <summary>
    /// Gets or sets the image id.
    /// </summary>
    /// <value>The image id.</value>
    private int ImageId
    {
        get { return (ViewState["imageId"] == null) ? 0 : (int)ViewState["imageId"]; }
        set { ViewState["imageId"] = value; }
    }

    /// <summary>
    /// Gets or sets the attachment.
    /// </summary>
    /// <value>The attachment.</value>
    private oAttachment Attachment
    {
        // Whatever is stored here must be storable in view state, because the object is kept there
        // between requests.
        get { return (ViewState["attachment"] == null) ? null : (oAttachment)ViewState["attachment"]; }
        set { ViewState["attachment"] = value; }
    }

    #endregion
    #region Interface Members

    /// <summary>
    /// Entry point for the host form: it records the ids from the field data, takes the title from
    /// the field record and binds the gallery. On failure the error is logged and the response is
    /// redirected with endResponse false, so the rest of the request still runs.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            SurfaceGalleryId = controlFieldData.surfaceId;
            SurfaceGalleryItemId = controlFieldData.surfaceItemId;
            // Looks the field up by recId; the loop takes the values of the last record returned,
            // and with no match the field id and title keep their previous values.
            foreach (
                oSurfaceField item in
                    xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", controlFieldData.surfaceFieldID.ToString(), "", "pal_", false))
            {
                SurfaceGalleryFieldId = item.recId;
                lblGalleryTitle.Text = item.surfaceFieldDisplay;
            }
            if (alternateView)
                RecordLimit = 3;
            BindImageGallery();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGallery:", MethodBase.GetCurrentMethod().Name, ex,
                                      Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the control data.
    /// </summary>
    /// <param name="_surfaceFieldData">The _surface field data.</param>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
    }

    #endregion

    #region Data Filling

    /// <summary>
    /// Binds the image gallery.
    /// </summary>
    private void BindImageGallery()
    {
        // Four criteria columns are matched in order against four comma-joined values. For item 42
        // the string is the Surface_Items module number, 42, 1 and the File type number, so only
        // active file attachments of that item are returned, ordered by sequence.
        DataTable _imageGallery = xData.GetDynamicByCriteriaSpecific("recId", typeof(oAttachment), "moduleId, entityId, isActive, typeId", ((int)pNums.Module.Surface_Items) + "," + SurfaceGalleryItemId + ",1," + (int)pNums.AttachmentType.File, "sequence", "pal_", null, false);
        // The alternate view shows only the first RecordLimit images (0 shows them all).
        while (RecordLimit > 0 && _imageGallery.Rows.Count > RecordLimit)
            _imageGallery.Rows.RemoveAt(RecordLimit);
        // DataBind raises rptMyRepeater_ItemDataBound for each remaining row, which builds the
        // thumbnail markup and renames that row's buttons.
        rptMyRepeater.DataSource = _imageGallery;
        rptMyRepeater.DataBind();
    }

    #endregion

    #region Events

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The thumbnails' buttons take their ids (imgBtn{id}, lnkDelete{id}) when bound, so the gallery is bound again on
        // a postback before its events are raised; rebuilt from view state they would keep their template ids and their
        // delete and primary commands would be lost. Under Mono an item keeps the ids its controls had when it was first
        // searched (by the template ids, while binding), so adding a control makes it look them up again.
        if (IsPostBack)
        {
            // The query runs again on every postback, so the command handlers see rows that match
            // the current data.
            BindImageGallery();
            foreach (RepeaterItem item in rptMyRepeater.Items)
                item.Controls.Add(new LiteralControl());
        }
    }

    /// <summary>
    /// Handles the ItemDataBound event of the rptImageGallery control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterItemEventArgs"/> instance containing the event data.</param>
    protected void rptImageGallery_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Only data rows are handled; header and footer items have ItemIndex -1 and are skipped.
        try
        {
            if (e.Item.ItemIndex != -1)
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    Label lblImageId = (Label)e.Item.FindControl("lblImageId");
                    Label lblEditUser = (Label)e.Item.FindControl("lblEditUser");
                    Label lblImageGalleryHeaderEdit = (Label)e.Item.FindControl("lblImageGalleryHeaderEdit");
                    // The edit header label is shown only when the row's edit-user label has text.
                    if (lblEditUser.Text.Length > 0)
                        lblImageGalleryHeaderEdit.Visible = true;
                    // Text that is empty or not a number makes Convert.ToInt32 throw, so the error
                    // is logged and the response redirected.
                    int nImageID = Convert.ToInt32(lblImageId.Text);
                    var noteFilesDivTag = (HtmlGenericControl)e.Item.FindControl("divSurfaceNoteFiles");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnAddGalleryImage control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void btnAddGalleryImage_Click(object sender, EventArgs e)
    {
        // Prepares and opens the upload modal: earlier uploads and the primary checkbox are reset,
        // and the module, entity and field ids are passed through session to the master page's
        // attachments control before it is reloaded.
        try
        {
            radUploadSurfaceImageGallery.UploadedFiles.Clear();
            chkPrimaryImage.Checked = false;
            Session["moduleId"] = (int)pNums.Module.Surface_Items;
            Session["entityId"] = SurfaceGalleryItemId;
            if (utils.verifySession("fieldNameNote"))
            {
                Session["fieldNameNote"].ToString();
            }
            Session["fieldNameFile"] = SurfaceGalleryFieldId;

            // The call binds at run time; if the master page has no "attachments" control,
            // FindControl returns null, the call on null throws, and the catch block redirects to
            // the error page.
            dynamic attachmentsControl = ((IControlBase)Page.Master.FindControl("attachments"));
            attachmentsControl.ReloadControl();

            // ClientID gives the rendered id of pnlModal inside its naming containers; the script
            // finds the modSurfaceImageGallery element in the enclosing div and opens it as a
            // Bootstrap modal.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "mySurfaceImageGalleryModal", "$('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceImageGallery').modal();", true);        
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGallery:", MethodBase.GetCurrentMethod().Name, ex,
                                      Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Finishes an upload: when the image was marked primary, the surface form is reloaded with the
    /// item's record so it can show the new primary image. The gallery is then rebound and the
    /// modal closed.
    /// </summary>
    protected void btnSaveGalleryImage_Click(object sender, EventArgs e)
    {
        try
        {
            if (chkPrimaryImage.Checked)
            {
                // The form is found exactly eight Parent levels up, so changing how this control
                // is nested in the markup makes the cast or the lookup fail, and the catch block
                // then redirects to the error page.
                ISurfaceBase _SurfaceForm = (ISurfaceBase)Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;    //The Surface Form
                foreach (oSurfaceItem _surfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", SurfaceGalleryItemId.ToString(), "", "pal_", false)) _SurfaceForm.ReloadControl(_surfaceItem, false, false, false);
            }
            BindImageGallery();

            // Removing modal-open from body undoes the class Bootstrap adds while a modal is open,
            // so the page can scroll again.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "mySurfaceImageGalleryModalClose", "TaskFileUploadCancel(); $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceImageGallery').modal('hide');$('body').removeClass('modal-open');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGallery:", MethodBase.GetCurrentMethod().Name, ex,
                                      Session["user"], true);
            Response.Redirect("/error", false);
        }
        finally
        {
            // Cleared in finally so that a failed save does not carry the description over to the
            // next upload.
            txtImageDescription.Text = "";
        }
    }

    /// <summary>
    /// Builds a new attachment from the uploaded file. Without a logged-in user the browser gets an
    /// alert and nothing is written.
    /// </summary>
    protected void radUploadSurfaceImageGallery_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        Attachment = new oAttachment();
        try
        {
            oUser _user = new oUser();
            if (utils.verifySession("user"))
            {
                _user = (oUser)Session["user"];
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }

            Attachment.entityId = SurfaceGalleryItemId;
            Attachment.fieldName = SurfaceGalleryFieldId.ToString();
            Attachment.moduleId = (int)pNums.Module.Surface_Items;
            Attachment.isActive = true;
            Attachment.typeId = (int)pNums.AttachmentType.File;
            Attachment.folderName = "imageGallery/" + SurfaceGalleryItemId.ToString();
            Attachment.userIdSaved = _user.recId;
            Attachment.dateSaved = DateTime.Now;
            if (txtImageDescription.Text.Length > 0)
                Attachment.display = txtImageDescription.Text;
            else
                Attachment.display = e.File.FileName.Remove(e.File.FileName.LastIndexOf("."));
            // The extension keeps its dot, e.g. ".jpg", which is the form IsImageExtension
            // expects.
            var fileExtension = e.File.FileName.Substring(e.File.FileName.LastIndexOf("."));
            if (!IsImageExtension(fileExtension))
                throw new Exception("Only images are allowed to be uploaded from the Surface Gallery Control");
            // The stored name is the item id, an underscore, nine random characters and the
            // extension, e.g. "42_" plus nine characters plus ".jpg", so two uploads of the same
            // file get different names.
            Attachment.fileName = Attachment.entityId + "_" + utils.RandomString(9, true) +
                                  fileExtension;

            //set the folder names
            var mapPathImage = Server.MapPath("~/upload/" + Attachment.folderName + "/image/");
            // All four folders sit under upload/imageGallery/{item id};
            // rptMyRepeater_ItemDataBound builds its links from the image and thumb folders.
            var mapPathThumb = Server.MapPath("~/upload/" + Attachment.folderName + "/thumb/");
            var mapPathTemp = Server.MapPath("~/upload/" + Attachment.folderName + "/temp/");
            var mapPathFile = Server.MapPath("~/upload/" + Attachment.folderName + "/file/");

            // Each folder is passed to utils.validateFolder before any file is written into it.
            utils.validateFolder(mapPathImage);
            utils.validateFolder(mapPathThumb);
            utils.validateFolder(mapPathTemp);
            utils.validateFolder(mapPathFile);

            // ConfigurationManager.AppSettings returns null when the WebAddy key is missing, and
            // that null is then stored as the source path.
            Attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];

            if (chkPrimaryImage.Checked)
                Attachment.isPrimary = 1;
            else
                Attachment.isPrimary = 0;


            // typeId was set to File a few lines above, so the image-processing branch is the one
            // taken here.
            if (Attachment.typeId == (int)pNums.AttachmentType.File)
            {
                // The upload goes to temp first; ResizeImage writes the image-folder copy with
                // argument 500, and the 383 by 264 thumbnail is cut from that resized copy, not
                // from the temp original.
                e.File.SaveAs(mapPathTemp + Attachment.fileName);
                utils.ResizeImage(mapPathTemp + Attachment.fileName, mapPathImage, Attachment.fileName, 500, true);
                utils.ResizeCropImagePrecise(mapPathImage + Attachment.fileName, mapPathThumb, Attachment.fileName, 383, 264, false);
            }
            else
                throw new Exception("Only images are allowed to be uploaded from the Surface Gallery Control");

            // Every public property of oAttachment is handed to ToDynamicParamList, so adding a
            // property to the class also changes what is sent to the procedure.
            var galleryImageParams = Attachment.GetType().GetProperties().ToList().ToDynamicParamList(Attachment);
            xData.SaveTypedByProc("recId", typeof(oAttachment), null, "sproc_PROP1_SurfaceGallery_AddNewImage", galleryImageParams, "pal_", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"],
                                      true);
            Response.Redirect("/error", false);
        }

    }

    #endregion

    /// <summary>
    /// Reads row values by column position: 0 id, 3 folder, 5 display, 6 file name, 15 primary
    /// flag. The query's column order must stay the same, or the wrong values are shown and used.
    /// </summary>
    protected void rptMyRepeater_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        StringBuilder galleryHTML = new StringBuilder();
        // Each value is turned into a string, so a DBNull becomes "" and an empty primary flag
        // counts as not primary.
        List<string> rowValues = ((DataRowView)e.Item.DataItem).Row.ItemArray.Select(v => v.ToString()).ToList();

        string attachmentId = rowValues[0];
        int isPrimary = 0;
        // Convert.ToBoolean on a string accepts only "True" or "False" in any case; any other text
        // throws.
        if (!string.IsNullOrEmpty(rowValues[15].ToString())) isPrimary = Convert.ToBoolean(rowValues[15]) ? 1 : 0;
        string display = HttpUtility.HtmlAttributeEncode(rowValues[5]);
        string folderName = rowValues[3];
        string fileName = rowValues[6];

        // The anchor carries the full-size path for the #image-gallery modal, and the img shows
        // the thumbnail. For folder imageGallery/42 and file 42_abc.jpg the src is
        // /upload/imageGallery/42/thumb/42_abc.jpg.
        galleryHTML.Append(string.Format("<a class=\"palette-gallery\" href=\"#\" data-image-id=\"\" data-toggle=\"modal\" data-title=\"{0}\" data-caption=\"{1}\" data-image=\"/upload/{2}/image/{3}\" data-target=\"#image-gallery\">", display, display, folderName, fileName));
        galleryHTML.Append(string.Format("<img class=\"img-responsive\" src=\"/upload/{0}/thumb/{1}\" alt=\"{2}\">", folderName, fileName, display));
        galleryHTML.Append("</a>");
        Literal ltSurfaceImageGallery2 = ((Literal)e.Item.FindControl("ltSurfaceImageGallery2"));
        ltSurfaceImageGallery2.Text = galleryHTML.ToString();

        // A primary image shows the yes icon with the command that turns primary off, and the no
        // icon on hover; a non-primary image shows the reverse.
        if (isPrimary == 1)
        {
            ImageButton isPrimaryBtn = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("tmpImgBtn");
            // Renaming the template button to imgBtn plus the attachment id gives each row's
            // button its own id.
            isPrimaryBtn.ID = string.Format("imgBtn{0}", attachmentId);
            isPrimaryBtn.ImageUrl = "/images/checkYes.png";
            isPrimaryBtn.CommandName = "togglePrimaryImageOff";
            isPrimaryBtn.CommandArgument = attachmentId;
            isPrimaryBtn.Attributes.Add("onmouseover", "this.src='/images/checkNo.png'");
            isPrimaryBtn.Attributes.Add("onmouseout", "this.src='/images/checkYes.png'");
            isPrimaryBtn.ToolTip = "Click to remove as primary image";
        }
        else
        {
            ImageButton isPrimaryBtn = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("tmpImgBtn");
            isPrimaryBtn.ID = string.Format("imgBtn{0}", attachmentId);
            isPrimaryBtn.ImageUrl = "/images/checkNo.png";
            isPrimaryBtn.CommandName = "togglePrimaryImageOn";
            isPrimaryBtn.CommandArgument = attachmentId;
            isPrimaryBtn.Attributes.Add("onmouseover", "this.src='/images/checkYes.png'");
            isPrimaryBtn.Attributes.Add("onmouseout", "this.src='/images/checkNo.png'");
            isPrimaryBtn.ToolTip = "Click to set as primary image";
        }

        // The delete link is renamed and given the attachment id the same way, so ItemCommand
        // knows which record to delete.
        LinkButton lnk = (System.Web.UI.WebControls.LinkButton)e.Item.FindControl("tmpLink");
        lnk.ID = string.Format("lnkDelete{0}", attachmentId);
        lnk.Text = "delete";
        lnk.CommandName = "delete";
        lnk.CommandArgument = attachmentId;
        lnk.ToolTip = "Delete image";

    }

    /// <summary>
    /// Sends a row command to delete or toggle. Unknown command names do nothing. The finally block
    /// runs even after the catch has started a redirect, so the parent form is reloaded and the
    /// gallery rebound on every command.
    /// </summary>
    protected void rptMyRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        try
        {
            // A non-numeric argument throws here before the switch, and the finally block still
            // runs.
            int recordId = Convert.ToInt32(e.CommandArgument);
            switch (e.CommandName)
            {
                case "delete":
                    DeleteGalleryImage(recordId);
                    break;
                case "togglePrimaryImageOn":
                    TogglePrimaryImage(1, recordId);
                    break;
                case "togglePrimaryImageOff":
                    TogglePrimaryImage(0, recordId);
                    break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"],
                                      true);
            Response.Redirect("/error", false);
        }
        finally
        {
            //Reload the parent surface item grid
            ISurfaceBase _SurfaceForm = (ISurfaceBase)Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;    //The Surface Form
            foreach (oSurfaceItem _surfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", SurfaceGalleryItemId.ToString(), "", "pal_", false)) _SurfaceForm.ReloadControl(_surfaceItem, false, false, false);
            BindImageGallery();
        }
    }

    /// <summary>
    /// GDI+ decoders list their extensions as patterns such as "*.JPG;*.JPEG", so the extension
    /// gets "*" in front and is compared with each pattern ignoring case. ".jpg" becomes "*.jpg"
    /// and matches; an extension without its dot matches nothing.
    /// </summary>
    private static bool IsImageExtension(string extension)
    {
        if (string.IsNullOrEmpty(extension))
            return false;
        string pattern = "*" + extension;
        return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders()
            .Where(codec => !string.IsNullOrEmpty(codec.FilenameExtension))
            .SelectMany(codec => codec.FilenameExtension.Split(';'))
            .Any(ext => string.Equals(ext.Trim(), pattern, StringComparison.OrdinalIgnoreCase));
    }

    private void DeleteGalleryImage(int imageID)
    {
        xData.DeleteTyped("recId", imageID.ToString(), typeof(oAttachment), "pal_", false);
    }

    /// <summary>
    /// Rewrites one attachment with its primary flag set to toggle: the stored row is copied into a
    /// new oAttachment, the updating user and time are added, and the record is saved through the
    /// same procedure with recId set.
    /// </summary>
    private void TogglePrimaryImage(int toggle, int recordID)
    {
        // This query runs before the try, so an error from it reaches the catch in
        // rptMyRepeater_ItemCommand instead of this method's catch.
        DataTable _imageDetails = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oAttachment), "recId", recordID.ToString(), "", "pal_", false);
        Attachment = new oAttachment();

        try
        {
            oUser _user = new oUser();
            if (utils.verifySession("user"))
            {
                _user = (oUser)Session["user"];
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }

            Attachment.recId = recordID;
            // Values go through ToString before conversion, so a DBNull becomes "" and
            // Convert.ToInt32 or Convert.ToDateTime throws; an empty result table makes Rows[0]
            // throw. Both are caught below.
            Attachment.entityId = Convert.ToInt32(_imageDetails.Rows[0]["entityId"].ToString());
            Attachment.fieldName = _imageDetails.Rows[0]["fieldName"].ToString();
            Attachment.moduleId = Convert.ToInt32(_imageDetails.Rows[0]["moduleId"].ToString());
            Attachment.isActive = Convert.ToBoolean(_imageDetails.Rows[0]["isActive"].ToString());
            Attachment.typeId = Convert.ToInt32(_imageDetails.Rows[0]["typeId"].ToString());
            Attachment.folderName = _imageDetails.Rows[0]["folderName"].ToString();
            Attachment.userIdSaved = Convert.ToInt32(_imageDetails.Rows[0]["userIdSaved"].ToString());
            Attachment.dateSaved = Convert.ToDateTime(_imageDetails.Rows[0]["dateSaved"].ToString());
            Attachment.userIdUpdated = _user.recId;
            Attachment.isPrimary = toggle;
            Attachment.display = _imageDetails.Rows[0]["display"].ToString();
            Attachment.fileName = _imageDetails.Rows[0]["fileName"].ToString();
            Attachment.sourcePath = _imageDetails.Rows[0]["sourcePath"].ToString();
            Attachment.dateUpdated = DateTime.Now;
            Attachment.sequence = Convert.ToInt32(_imageDetails.Rows[0]["sequence"].ToString());

            var galleryImageParams = Attachment.GetType().GetProperties().ToList().ToDynamicParamList(Attachment);
            xData.SaveTypedByProc("recId", typeof(oAttachment), null, "sproc_PROP1_SurfaceGallery_AddNewImage", galleryImageParams, "pal_", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"],
                                      true);
            Response.Redirect("/error", false);
        }

    }
}
