/*
 * Shows and edits the notes attached to one field of a surface item, with each note's uploaded
 * files. ReloadControl stores the surface, item and field ids in view state, and BindNotes fills
 * the repeater; each repeater row then renders its file links through BindAttachments and
 * GetFileTypeImage. The new and edit buttons load the modal editor and set NoteId, which is 0 for
 * a new note. The upload handler saves each file as an attachment tagged with the current NoteId.
 * btnSave_Click writes the note, creating the surface item first when there is none, then points
 * still-unlinked uploads at the note. Ids, the note id and the last attachment live in view state;
 * the uploaded list lasts only one request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using framework_library;
using framework_business;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Drawing;
using System.Configuration;
using System.Drawing.Imaging;
using System.Web;
using System.Net.Mail;
using System.Xml.Linq;
using Telerik.Web.UI;

public partial class controls_module_surfacenotes : System.Web.UI.UserControl, ISurfaceControlBase
{
    #region "Properties"
    /// <summary>
    /// Table last bound to the repeater; stays null until BindNotes has run with both a surface id
    /// and an item id.
    /// </summary>
    DataTable SurfaceNotes
    {
        get
        {
            if (ViewState["surfaceNotes"] != null)
                return (DataTable)ViewState["surfaceNotes"];
            else
                return null;
        }
        set
        {
            ViewState["surfaceNotes"] = value;
        }
    }
    /// <summary>
    /// 0 means the item does not exist yet: BindNotes then shows nothing, and btnSave_Click creates
    /// the item before saving a note.
    /// </summary>
    int SurfaceItemId
    {
        get
        {
            if (ViewState["noteSurfaceItemId"] != null)
                return (int)ViewState["noteSurfaceItemId"];
            else
                return 0;
        }
        set
        {
            ViewState["noteSurfaceItemId"] = value;
        }
    }
    int SurfaceFieldId
    {
        get
        {
            if (ViewState["noteSurfaceFieldId"] != null)
                return Convert.ToInt32(ViewState["noteSurfaceFieldId"]);
            else
                return 0;
        }
        set
        {
            ViewState["noteSurfaceFieldId"] = value;
        }
    }
    int SurfaceId
    {
        get
        {
            if (ViewState["noteSurfaceId"] != null)
                return Convert.ToInt32(ViewState["noteSurfaceId"]);
            else
                return 0;
        }
        set
        {
            ViewState["noteSurfaceId"] = value;
        }
    }



    /// <summary>
    /// 0 means the editor holds a new note. btnNew_Click clears it, lnkEdit_Click sets it from the
    /// row, and saving a new note sets it to the new record id. Uploads copy it into the
    /// attachment's entityId.
    /// </summary>
    int NoteId
    {
        get
        {
            if (ViewState["noteId"] != null)
                return (int)ViewState["noteId"];
            else
                return 0;
        }
        set
        {
            ViewState["noteId"] = value;
        }
    }
    /// <summary>
    /// Passed as the row limit of the note query in BindNotes. The getter gives 0 until
    /// ReloadControl sets 3 for the alternate view.
    /// </summary>
    int RecordLimit
    {
        get
        {
            if (ViewState["recordLimit"] == null)
                return 0;
            else
                return (int)ViewState["recordLimit"];
        }
        set
        {
            ViewState["recordLimit"] = value;
        }
    }
    /// <summary>
    /// Last attachment saved by the upload handler, kept in view state so a later postback's save
    /// can still link it to the note.
    /// </summary>
    oAttachment Attachment
    {
        get
        {
            if (ViewState["attachment"] != null)
                return (oAttachment)ViewState["attachment"];
            else
                return null;
        }
        set
        {
            ViewState["attachment"] = value;
        }
    }
    /// <summary>
    /// Client id of a collapsible group; when set, every modal script first expands that group.
    /// </summary>
    public string SurfaceGroupId
    {
        get
        {
            if (ViewState["surfaceGroupId"] != null)
                return ViewState["surfaceGroupId"].ToString();
            else
                return null;
        }
        set
        {
            ViewState["surfaceGroupId"] = value;
        }
    }

    /// <summary>The files uploaded with this postback.</summary>
    readonly List<oAttachment> uploaded = new List<oAttachment>();

    public bool Confidential
    {
        get
        {
            if (ViewState["confidential"] != null)
                return Boolean.Parse(ViewState["confidential"].ToString());
            else
                return false;
        }
        set
        {
            ViewState["confidential"] = value;
        }
    }
    #endregion
    /// <summary>
    /// Entry point from the hosting surface: it records which item and field this control serves,
    /// sets the title and binds the notes.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            SurfaceId = controlFieldData.surfaceId;
            SurfaceItemId = controlFieldData.surfaceItemId;

            // If several rows matched, the last would win. With none, SurfaceFieldId keeps its
            // earlier value and the title is left unchanged.
            foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", controlFieldData.surfaceFieldID + "", ""))
            {
                SurfaceFieldId = sf.recId;
                lblNoteTitle.Text = sf.surfaceFieldDisplay;
            }

            // Nothing resets this to 0, so once an alternate view sets it, later reloads of the
            // same page keep the limit of 3 through view state.
            if (alternateView) RecordLimit = 3;
            BindNotes();
        }
        catch (Exception ex)
        {
            // Response.Redirect with false does not end the request, so the rest of the page
            // lifecycle still runs after the error is logged.
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {

    }
    /// <summary>
    /// Loads the note chosen for editing into the modal: its caption goes into the editor and its
    /// files into the modal's file list.
    /// </summary>
    void PopulateSurfaceNote()
    {
        try
        {
            foreach (oNote tn in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", NoteId.ToString(), ""))
            {
                radSurfaceNote.Content = tn.caption;
                BindAttachments(tn.recId, divSurfaceNoteFiles);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Renders the attachments of one note as a Bootstrap list group into the given div. Both the
    /// modal and each repeater row use it.
    /// </summary>
    void BindAttachments(int recId, HtmlGenericControl filesDiv)
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            // Only attachments of the surfaceNote module whose entityId is this note's id are
            // listed. Uploads still at entityId 0 are not shown.
            DataTable dtTemp = xData.GetDynamicByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId",
                        ((int)pNums.Module.surfaceNote) + "," + recId.ToString(), "");
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                sb.AppendLine("<div class=\"list-group\">");
                foreach (DataRow dr in dtTemp.Rows)
                {
                    string uploadedBy = "";
                    // Takes the first matching user. If none matches, the caption reads "( -
                    // date)".
                    foreach (ovUserShared u in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", dr["userIdSaved"].ToString(), ""))
                    {
                        uploadedBy = u.name;
                        break;
                    }
                    string subText = HttpUtility.HtmlEncode("(" + uploadedBy + " - " + utils.fixDate(dr["dateSaved"].ToString()) + ")");
                    string display = HttpUtility.HtmlEncode(dr["display"].ToString());

                    string path = "";
                    string location = "";
                    string lnk = "";
                    // typeId is compared as text against the file type number; any other type is
                    // treated as an image.
                    if (dr["typeId"].ToString() == ((int)pNums.AttachmentType.file).ToString())//file
                    {

                        path = Server.MapPath("/upload/" + dr["folderName"].ToString() + "/file/" + dr["fileName"].ToString());
                        location = dr["sourcePath"].ToString() + "/upload/" + dr["folderName"].ToString() + "/file/" + dr["fileName"].ToString();
                        // Falls back to the folder without the file subfolder, e.g.
                        // "/upload/surface/12/file/0_abc.pdf" becomes
                        // "/upload/surface/12/0_abc.pdf". Only location goes into the link; path
                        // serves just this existence check.
                        if (!File.Exists(path))
                        {
                            path = path.Replace("/file", "");
                            location = location.Replace("/file", "");
                        }
                        lnk = "<a class=\"list-group-item\" href=\"" + HttpUtility.HtmlEncode(location) + "\" target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(location) + "\" />" + display + "</a>";
                    }
                    else
                    {
                        path = Server.MapPath("/upload/" + dr["folderName"].ToString() + "/image/" + dr["fileName"].ToString());
                        location = dr["sourcePath"].ToString() + "/upload/" + dr["folderName"].ToString() + "/image/" + dr["fileName"].ToString();
                        // Images do not link directly. They open the #image-preview modal, which
                        // reads the title, caption and image address from the data attributes.
                        lnk = "<a class=\"palette-preview list-group-item\" href=\"#\" data-toggle=\"modal\" data-title=\"" + display + "\"" +
                                    " data-caption=\"" + subText + "\" " +
                                    "data-target=\"#image-preview\" data-image=\"" + HttpUtility.HtmlEncode(location) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(location) + "\" />" + display + "</a>";
                    }

                    sb.AppendLine(lnk);


                }
                sb.AppendLine("</div>");
            }
            // With no rows the builder is empty, so this clears whatever the div showed before.
            filesDiv.InnerHtml = sb.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Returns either the default icon address or a PNG data URI of the icon the system associates
    /// with the local file.
    /// </summary>
    string GetFileTypeImage(string fileLocation)
    {
        string imageString = "/images/doc.png";
        try
        {
            string strFilePath = string.Empty;

            // A web address has no local file to take an icon from: .NET gives no icon for it, so the default stays (Mono
            // throws instead, which sent the page to /error). A missing file has no icon either and keeps the default.
            if (fileLocation.Contains("http"))
                return imageString;
            else
                strFilePath = Server.MapPath(fileLocation);
            if (!File.Exists(strFilePath))
                return imageString;

            // Reached only when the mapped local file exists.
            Icon icon = Icon.ExtractAssociatedIcon(strFilePath);
            if (icon != null)
            {
                System.Drawing.Image image = icon.ToBitmap();
                byte[] imageBytes;
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Close();
                    // MemoryStream.ToArray still returns the bytes after Close, so the order here
                    // is fine.
                    imageBytes = stream.ToArray();
                }
                image.Dispose();
                icon.Dispose();
                string base64String = Convert.ToBase64String(imageBytes);
                imageString = string.Format("data:image/png;base64,{0}", base64String);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
        return imageString;

    }

    /// <summary>
    /// Does nothing until both the item and the surface are known.
    /// </summary>
    void BindNotes()
    {
        if (SurfaceItemId == 0 || SurfaceId == 0)
            return;
        // Criteria pair up with their values: note type, active flag 1, entityId = item id,
        // fieldName = field id. For item 12 and field 5 the values end in ",1,12,5". Rows come
        // newest first.
        SurfaceNotes = xData.GetTypedByCriteriaSpecificTableTop("recId", typeof(ovNoteDetail), "typeId,isActive,entityId,fieldName", (int)pNums.NoteType.note + ",1," + SurfaceItemId.ToString() + "," + SurfaceFieldId.ToString() ?? "", "dateSaved DESC", RecordLimit, "pal_");
        rptNotes.DataSource = SurfaceNotes;
        rptNotes.DataBind();
        // Refreshes the update panel so the repeater is redrawn on a partial postback.
        upNotes.Update();

    }

    protected void Page_Init(object sender, EventArgs e)
    {

    }

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            // Clears the editor, pending uploads and the file list, and sets NoteId to 0 so the
            // next save creates a note instead of updating one.
            radSurfaceNote.Content = "";
            radUploadSurfaceNotes.UploadedFiles.Clear();
            divSurfaceNoteFiles.InnerHtml = "";
            NoteId = 0;
            string script = "";
            if (!string.IsNullOrEmpty(SurfaceGroupId))
                script = "$('#" + SurfaceGroupId + "').collapse('show');   $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();";
            else
                script = "$('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();";
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModal", script, true);

        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {

            // Without a session user, a blank oUser stands in, and its recId is what gets stored
            // as creator or editor.
            oUser u = new oUser();
            if (utils.verifySession("user")) u = (oUser)Session["user"];
            if (NoteId == 0) {
                if (SurfaceItemId == 0)
                {
                    // Without a surface no item can be made, so the save quietly does nothing.
                    if (SurfaceId == 0)
                        return;
                    oSurfaceItem si = new oSurfaceItem();
                    si.createdBy = u.recId;
                    si.dateCreated = DateTime.Now;
                    si.isActive = true;
                    si.isDeleted = false;
                    si.surfaceId = SurfaceId;
                    si.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), si, "pal_");
                    SurfaceItemId = si.recId;
                    // Bubbles the new item id up the control tree so parent controls can take up
                    // the item just created.
                    CommandEventArgs e2 = new CommandEventArgs("SaveParentSurfaceItem", si.recId);
                    this.RaiseBubbleEvent(null, e2);
                }


                oNote tn = new oNote();
                // The note is stored under the surface module, while its attachments use the
                // surfaceNote module.
                tn.moduleId = (int)pNums.Module.surface;
                tn.typeId = (int)pNums.NoteType.note;
                tn.entityId = SurfaceItemId;
                tn.title = "Surface Item Note";

                tn.isActive = true;
                tn.caption = radSurfaceNote.Content;
                tn.dateSaved = DateTime.Now;
                tn.userIdSaved = u.recId;
                // The field id is stored as text so BindNotes' fieldName filter finds the note.
                tn.fieldName = "" + SurfaceFieldId;
                NoteId = xData.SaveTyped("recId", typeof(oNote), tn, "pal_");

            }
            else
            {
                foreach (oNote tno in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", NoteId.ToString(), ""))
                {
                    tno.caption = radSurfaceNote.Content;
                    tno.dateUpdated = DateTime.Now;
                    tno.userIdUpdated = u.recId;
                    xData.UpdateTyped("recId", NoteId.ToString(), typeof(oNote), tno, "pal_");
                }
            }
            // Every file uploaded before the note existed (entityId 0) is linked to it: all those of this postback, not only
            // the last one kept in Attachment, so none of several files saved with a new note is left unlinked.
            if (Attachment != null && !uploaded.Contains(Attachment))
                uploaded.Add(Attachment);
            foreach (oAttachment attachment in uploaded)
            {
                // Attachments uploaded while editing an existing note already carry its id and are
                // left alone.
                if (attachment.entityId != 0)
                    continue;
                attachment.entityId = NoteId;
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_");
            }
            BindNotes();

            string script = "";
            if (!string.IsNullOrEmpty(SurfaceGroupId))
                script = "$('#" + SurfaceGroupId + "').collapse('show');   TaskFileUploadCancel(); $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal('hide');$(document.body).removeClass('modal-open');";
            else
                script = "TaskFileUploadCancel(); $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal('hide');$(document.body).removeClass('modal-open');";
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModalClose", script, true);

        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    protected void btnCancelSurfaceNote_Click(object sender, EventArgs e)
    {

        try
        {

            // Shares the close key with the save script, so only one of the two can be registered
            // per request.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModalClose", "TaskFileUploadCancel(); $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal('toggle');", true);

        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    protected void lnkEdit_Click(object sender, EventArgs e)
    {

        try
        {
            // Only LinkButton senders are handled; any other sender does nothing.
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                // A non-numeric CommandArgument throws here and goes to the catch.
                NoteId = int.Parse(lnk.CommandArgument);
                PopulateSurfaceNote();
                string script = "";
                if (!string.IsNullOrEmpty(SurfaceGroupId))
                    script = "$('#" + SurfaceGroupId + "').collapse('show');   $('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();";
                else
                    script = "$('#" + pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();";
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModal", script, true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    protected void rptNotes_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {


            // Header and footer rows have ItemIndex -1 and hold no note controls.
            if (e.Item.ItemIndex != -1)
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    Label lblNoteId = (Label)e.Item.FindControl("lblNoteId");
                    Label lblEditUser = (Label)e.Item.FindControl("lblEditUser");
                    Label lblNoteHeaderEdit = (Label)e.Item.FindControl("lblNoteHeaderEdit");
                    // The edited header shows only when the row carries an editing user's name.
                    if (lblEditUser.Text.Length > 0)
                        lblNoteHeaderEdit.Visible = true;


                    int recId = Convert.ToInt32(lblNoteId.Text);

                    HtmlGenericControl divFiles = (HtmlGenericControl)e.Item.FindControl("divSurfaceNoteFiles");
                    // Each row gets its own file list, so every note in the repeater costs one
                    // attachment query plus one user query per file.
                    BindAttachments(recId, divFiles);

                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);

        }
    }

    protected void radUploadSurfaceNotes_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        // The field is replaced before the session check, so an upload refused for lack of a user
        // still leaves a new blank attachment here.
        Attachment = new oAttachment();
        try
        {
            oUser u = new oUser();
            if (utils.verifySession("user")) u = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            // For a new note this is 0; btnSave_Click later sets it to the saved note's id.
            Attachment.entityId = NoteId;
            Attachment.moduleId = (int)pNums.Module.surfaceNote;
            Attachment.isActive = true;
            // The type is chosen from the content type the browser sent: any "image" type goes
            // through the image branch.
            Attachment.typeId = (e.File.ContentType.StartsWith("image")) ? (int)pNums.AttachmentType.image : (int)pNums.AttachmentType.file;
            string folderName = "surface/";
            folderName += SurfaceItemId.ToString();
            Attachment.folderName = folderName;
            Attachment.userIdSaved = u.recId;
            Attachment.dateSaved = DateTime.Now;

            // A name without an extension is kept whole, and its stored file takes no extension.
            int dot = e.File.FileName.LastIndexOf(".");
            // E.g. "plan.v2.jpg" with NoteId 0 gives display "plan.v2" and file name "0_" plus
            // nine random characters plus ".jpg".
            Attachment.display = dot < 0 ? e.File.FileName : e.File.FileName.Remove(dot);
            Attachment.fileName = Attachment.entityId + "_" + utils.RandomString(9, true) + (dot < 0 ? "" : e.File.FileName.Substring(dot));
            // The folder is per surface item ("surface/0" while no item exists). All four
            // subfolders are made sure of before any file is saved.
            string path = Server.MapPath("~/upload/" + Attachment.folderName + "/image/");
            string thumb = Server.MapPath("~/upload/" + Attachment.folderName + "/thumb/");
            string tempPath = Server.MapPath("~/upload/" + Attachment.folderName + "/temp/");
            string filePath = Server.MapPath("~/upload/" + Attachment.folderName + "/file/");



            utils.validateFolder(path);
            utils.validateFolder(thumb);
            utils.validateFolder(tempPath);
            utils.validateFolder(filePath);
            // This setting prefixes the link address that BindAttachments builds, which is also
            // what GetFileTypeImage receives.
            Attachment.sourcePath = System.Configuration.ConfigurationManager.AppSettings["WebAddy"];
            if (Attachment.typeId == (int)pNums.AttachmentType.image)
            {
                // The upload is first saved whole under temp. The image folder gets a resized copy
                // at 400, and the thumb folder gets a 383 by 264 crop made from that copy.
                e.File.SaveAs(tempPath + Attachment.fileName);
                utils.ResizeImage(tempPath + Attachment.fileName, path, Attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(path + Attachment.fileName, thumb, Attachment.fileName, 383, 264, false);
            }
            else
                e.File.SaveAs(filePath + Attachment.fileName);
            Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), Attachment, "pal_");
            // Collected so the save in this same request can link every file, not only the last
            // one.
            uploaded.Add(Attachment);
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
