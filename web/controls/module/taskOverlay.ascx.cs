/*
 * Shows a canvas snapshot image with clickable task markers laid over it, and lets the user open
 * an existing task or click the image to start a new one at that point. On first load, Page_Load
 * fixes the customer dropdown to the setup code and prunes snapshot records that have no tasks. It
 * then picks or creates a snapshot record, copying SnapshotName.png to a versioned canvas file,
 * binds the version dropdown, sizes the image and builds the markers. The chosen snapshot id is
 * kept in Session["overlaySnapshotId"] so Page_Init can rebuild the dynamic marker buttons on
 * every postback before their Command events are raised. The host must set CanvasId and
 * SnapshotName before Page_Load; CanvasId 0 sends the user home.
 */
using framework_business;
using framework_library;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public class controls_module_taskOverlay : UserControl
{
    protected DropDownList ddCustomerCode;
    protected DropDownList ddSnapshotVersions;
    protected LinkButton btnNewSnapshot;
    protected LinkButton btnClose;
    protected ImageButton imgOverlay;
    protected HtmlGenericControl divOverlayImg;
    protected HtmlGenericControl divOverlayColour;
    protected HtmlGenericControl divOverlayWrapper1;
    protected controls_module_task ucTask;

    /// <summary>
    /// App-relative folder that holds both the source SnapshotName.png and every versioned snapshot
    /// file. File names are appended straight after MapPath, so the trailing slash is required.
    /// </summary>
    private const string taskImagePath = "~/upload/tasks/";

    protected new System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
    protected new ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }

    #region Properties
    /// <summary>
    /// Kept in ViewState so it survives postbacks. An unset value reads as 0, which Page_Load and
    /// btnNewSnapshot_Click treat as no canvas; -1 is the value btnClose_Click and BindVersions
    /// treat as Home.
    /// </summary>
    public int CanvasId
    {
        get
        {
            if (ViewState["canvasId"] == null) return 0;
            else return (int)ViewState["canvasId"];
        }
        set { ViewState["canvasId"] = value; }
    }
    /// <summary>
    /// Base name of the source image, without extension; ".png" is appended wherever it is copied.
    /// Reads as an empty string when unset.
    /// </summary>
    public string SnapshotName
    {
        get
        {
            if (ViewState["snapshotName"] == null) return "";
            else return ViewState["snapshotName"].ToString();
        }
        set { ViewState["snapshotName"] = value; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Binds all active customers, then selects the setup's code and locks the list, so
    /// ddCustomerCode.SelectedValue acts as the customer filter for every snapshot query in this
    /// control. Setting SelectedValue to a code that is not among the bound items makes the ASP.NET
    /// list control throw.
    /// </summary>
    private void BindCustCodes()
    {
        oSetup loSetup = handler.ReturnSetup();

        DataTable lotblCustomers = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCustomer), "isActive", "1", "code", "pal_");
        ddCustomerCode.DataSource = lotblCustomers;
        ddCustomerCode.DataTextField = "customer";
        ddCustomerCode.DataValueField = "code";
        ddCustomerCode.DataBind();

        ddCustomerCode.SelectedValue = loSetup.code;
        ddCustomerCode.Enabled = false;
    }

    private void BindVersions()
    {
        try
        {
            // Find canvas name
            string lcCanvasName = string.Empty;
            // Takes the name of the first matching canvas only; if none is found, lcCanvasName
            // stays empty and the labels start with " - v".
            foreach (oCanvas x in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", CanvasId.ToString(), "", "pal_", false))
            {
                lcCanvasName = x.name;
                break;
            }

            // Build datatable to hold data to bind to changes in the dropdown
            DataTable lotblSnapshots = new DataTable();
            lotblSnapshots.Columns.Add("Display");
            lotblSnapshots.Columns.Add("Value");

            // The comma-joined values must line up with the field list; canvas 12 and customer ABC
            // give "1,12,ABC". Ordering by version DESC puts the newest version at the top of the
            // dropdown.
            foreach (oTaskSnapshot x in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "isActive,canvasId,customerCode", ("1," + CanvasId + "," + ddCustomerCode.SelectedValue.ToString()), "version DESC", "pal_", true))
            {
                DataRow dr = lotblSnapshots.NewRow();

                string lc = "";
                // A snapshot stored with canvasId -1 is labelled Home; otherwise version 3 of a
                // canvas named Plans shows as "Plans - v3".
                if (x.canvasId == -1) lc = "Home";
                else lc = lcCanvasName;

                dr["Display"] = lc + " - v" + x.version;
                // The item value is the record id, not the version, so
                // ddSnapshotVersions_SelectedIndexChanged and imgOverlay_Click can load the record
                // by id.
                dr["Value"] = x.recId;

                lotblSnapshots.Rows.Add(dr);
            }

            // An empty result is thrown and logged by the catch below, without a redirect. The
            // dropdown then keeps whatever items it already had, because the Clear call is never
            // reached.
            if (lotblSnapshots == null || lotblSnapshots.Rows.Count <= 0) throw new Exception("No image versions found.");

            ddSnapshotVersions.Items.Clear();
            ddSnapshotVersions.DataSource = lotblSnapshots;
            ddSnapshotVersions.DataTextField = "Display";
            ddSnapshotVersions.DataValueField = "Value";
            ddSnapshotVersions.DataBind();
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); }
    }

    /// <summary>
    /// The URL uses the record's sourcePath when it has one and the app-relative folder otherwise.
    /// The pixel size is always read from the local file under taskImagePath, so that file must
    /// exist here either way. The using block disposes the Image, which releases the file lock GDI+
    /// holds, so DeleteOldSnapshots can remove the file later.
    /// </summary>
    private void LoadSnapshot(string imageFilename, string sourcePath)
    {
        try
        {
            if (sourcePath != string.Empty) imgOverlay.ImageUrl = sourcePath + "/upload/tasks/" + imageFilename;
            else imgOverlay.ImageUrl = taskImagePath + imageFilename;

            using (System.Drawing.Image loImage = System.Drawing.Image.FromFile(HostingEnvironment.MapPath(taskImagePath) + imageFilename))
            {
                // The outer divs are 20px larger than the image; an 800x600 image gives 820x620
                // wrappers and an 800x600 inner div and button.
                divOverlayColour.Style.Add("Height", (loImage.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (loImage.Width + 20) + "px");

                divOverlayWrapper1.Style.Add("Height", (loImage.Height + 20) + "px");
                divOverlayWrapper1.Style.Add("Width", (loImage.Width + 20) + "px");

                divOverlayImg.Style.Add("Height", loImage.Height + "px");
                divOverlayImg.Style.Add("Width", loImage.Width + "px");

                imgOverlay.Height = loImage.Height;
                imgOverlay.Width = loImage.Width;
            }
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Builds one marker div per task of the given snapshot inside divOverlayWrapper1. Previously
    /// added markers are removed first, so a second call in the same request (Page_Init followed by
    /// Page_Load or a dropdown change) replaces the markers instead of duplicating them. The loop
    /// runs backwards so removals do not shift the indices still to be visited.
    /// </summary>
    private void LoadTasks(int snapshotId, int canvasId)
    {
        try
        {
            oSetup loSetup = handler.ReturnSetup();

            // Remove label controls for each task
            for (var i = divOverlayWrapper1.Controls.Count - 1; i > 0; i--)
            {
                Control c = divOverlayWrapper1.Controls[i];

                if (c.ID != null && c.ID.StartsWith("divTask"))
                {
                    divOverlayWrapper1.Controls.Remove(c);
                }
            }

            // Get users linked to tasks
            ArrayList alUsers = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,customerCode,userType", "1," + loSetup.code + ",~>" + pNums.UserType.Client.GetHashCode(), "surname", "pal_");

            // Always get the administrators of the main customer
            if (loSetup.code != "FENLENIA-1")
            {
                // For any customer other than FENLENIA-1, that code's active administrators are
                // added so tasks assigned to them still resolve to a name.
                foreach (oUser u in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive, customerCode, userType", "1,FENLENIA-1," + pNums.UserType.Administrator.GetHashCode(), "surname", "pal_"))
                    alUsers.Add(u);
            }

            // Get statuses linked to tasks
            ArrayList alTaskStatuses = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskStatus), "isActive", "1", "taskStatus", "pal_");

            // Counts markers already placed; each later marker is pulled 85px further left than
            // the one before it.
            int shiftX = 0;
            // Marker X is the task's stored X minus 35, minus 85 for each earlier task. For a
            // third task at X 400: 400 - 35 - 170 = 195. Y is always the stored Y minus 5.
            foreach (oTask t in xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", canvasId + "," + snapshotId, "", "pal_"))
            {
                int lnWidthShift = shiftX * 85;
                shiftX += 1;

                // Create anchor button to click to open task modal
                LinkButton btnTask = new LinkButton();
                // An empty task number shows as "NONE" so the button still has clickable text.
                btnTask.Text = t.taskNumber == "" ? "NONE" : t.taskNumber;
                // The ID depends only on the task's recId, so it is identical when Page_Init
                // rebuilds the button. ASP.NET needs that match to route the postback to
                // btnDivTask_Click.
                btnTask.ID = "btnDivTask" + t.recId;
                btnTask.ForeColor = Color.Red;
                btnTask.CommandArgument = t.recId.ToString();
                btnTask.CommandName = btnTask.ID;
                btnTask.Command += new CommandEventHandler(this.btnDivTask_Click);

                // Look ups
                string lcAssigneeUser = "";
                // These are linear scans where the last match wins; an unmatched id leaves an
                // empty name or status in the tooltip.
                foreach (oUser u in alUsers) if (u.recId == t.assigneeUserId) lcAssigneeUser = u.name;
                string lcTaskStatus = "";
                foreach (oTaskStatus ts in alTaskStatuses) if (ts.recId == t.taskStatusId) lcTaskStatus = ts.taskStatus;

                // Set position for div
                int lnX = t.taskSnapshotPosX - 35 - lnWidthShift;
                int lnY = t.taskSnapshotPosY - 5;

                // Create div to position description over image
                HtmlGenericControl divText = new HtmlGenericControl();
                divText.ID = "divTask" + t.recId;
                divText.Attributes.Add("class", "taskPoint task-tooltip");
                divText.Attributes.Add("style", "left:" + lnX + "px;top:" + lnY + "px");
                divText.Attributes.Add("data-toggle", "tooltip");
                divText.Attributes.Add("data-html", "true");
                // The tooltip is kept inside the overlay wrapper. Because data-html renders the
                // title as HTML, the task values are HtmlEncoded while the b and br tags stay as
                // markup.
                divText.Attributes.Add("data-container", "#" + divOverlayWrapper1.ClientID);
                divText.Attributes.Add("data-placement", "auto top");

                // Format tooltip title
                divText.Attributes.Add("title", "<b>Subject:</b> " + HttpUtility.HtmlEncode(t.name) + "<br/><b>Assignee:</b> " + HttpUtility.HtmlEncode(lcAssigneeUser) + "<br/><b>Status:</b> " + HttpUtility.HtmlEncode(lcTaskStatus));

                // Controls
                divText.Controls.Add(btnTask);

                // Add label div to wrapper
                divOverlayWrapper1.Controls.Add(divText);
            }
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Loads the task by id, fills the task control with its stored snapshot and position in View
    /// mode, and registers a startup script that opens the #modTask modal after the response. A
    /// missing task is thrown and sends the user to the error page.
    /// </summary>
    private void TaskClicked(int taskId)
    {
        try
        {
            // Find task
            ArrayList alTasks = xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", taskId.ToString(), "", "pal_");
            if (alTasks == null || alTasks.Count <= 0) throw new Exception("Task linked to div could not be found.");
            oTask t = (oTask)alTasks[0];

            // Set modal properties and load task to modal dialog
            controls_module_task ucTask = (controls_module_task)FindControl("ucTask");
            ucTask.Task = t;
            ucTask.CanvasId = t.canvasId;
            ucTask.SnapshotId = t.taskSnapshotId;
            ucTask.SnapshotX = t.taskSnapshotPosX;
            ucTask.SnapshotY = t.taskSnapshotPosY;
            ucTask.ActivePanel = "View";
            ucTask.ReloadControl();

            // Show modal
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditTaskModal", "$('#modTask').modal();", true);
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Runs only when a user is in session. It walks the active snapshots for this canvas and
    /// customer, newest record id first. A snapshot created before today, or created by the current
    /// user, is removed only when no task points to it: its image file is deleted, then its record.
    /// </summary>
    private void DeleteOldSnapshots()
    {
        try
        {
            if (utils.verifySession("user"))
            {
                int lnUser = ((oUser)Session["user"]).recId;

                // Build snapshot version dropdown list
                ArrayList alSnapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "canvasId,isActive,customerCode", CanvasId.ToString() + ",1," + ddCustomerCode.SelectedValue.ToString(), "recId", "pal_");

                for (int i = alSnapshots.Count - 1; i >= 0; i--)
                {
                    oTaskSnapshot ts = (oTaskSnapshot)alSnapshots[i];
                    // Because of the second condition, a current user's snapshot made earlier
                    // today is also pruned if it has no tasks.
                    if (ts.dateCreated.Date < DateTime.Now.Date || ts.createdByUserId == lnUser)
                    {
                        // Check there are no linked tasks
                        ArrayList alTasks = xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", ts.canvasId + "," + ts.recId, "", "pal_");

                        if (alTasks == null || alTasks.Count <= 0)
                        {
                            File.Delete(HostingEnvironment.MapPath(taskImagePath) + ts.fileName);
                            xData.DeleteTyped("recId", ts.recId.ToString(), typeof(oTaskSnapshot), "pal_");
                        }
                    }
                }
            }


        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); }
    }
    #endregion

    #region Events
    /// <summary>
    /// Postbacks skip this block entirely; the markers for postbacks come from Page_Init and the
    /// event handlers.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Redirect with false does not stop execution; the else-if is what keeps the rest of
            // the method from running.
            if (CanvasId == 0) Response.Redirect("/home", false);
            else if (!this.Page.IsPostBack)
            {
                // Bind customer dropdown, page must select a customer for correct data to bind.
                BindCustCodes();

                // Check if image snapshot directory exists
                utils.validateFolder(Server.MapPath(taskImagePath));

                // Delete unreferenced snapshots, but only if session is not from a taskImage.ashx page reload.
                if (!utils.verifySession("newTaskReload") || Session["newTaskReload"].ToString() == "") DeleteOldSnapshots();

                // Find existing image if this canvas already has one. No latest image, create latest base image.
                ArrayList alSnapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "customerCode,canvasId", ddCustomerCode.SelectedValue + "," + CanvasId, "version DESC", "pal_");
                // Stays a blank object if a specific snapshot id is requested below but not found,
                // so the later selection and loading work from that blank record.
                oTaskSnapshot ts = new oTaskSnapshot();
                // First snapshot for this canvas and customer: canvas 12 gets canvas12_v1.png,
                // copied from SnapshotName.png. The Exists check matters because File.Copy without
                // overwrite throws when the target already exists.
                if (alSnapshots == null || alSnapshots.Count <= 0)
                {
                    // Create static name for snapshot image
                    string lcFile = "canvas" + CanvasId + "_v1.png";

                    // Copy image to unique filename
                    if (!File.Exists(HostingEnvironment.MapPath(taskImagePath) + lcFile))
                        File.Copy(HostingEnvironment.MapPath(taskImagePath) + SnapshotName + ".png", HostingEnvironment.MapPath(taskImagePath) + lcFile);

                    // Create snapshot
                    ts.canvasId = CanvasId;
                    int lnUser = 0;
                    // The creator id stays 0 when no user is in session.
                    if (utils.verifySession("User")) lnUser = ((oUser)Session["User"]).recId;
                    ts.customerCode = ddCustomerCode.SelectedValue;
                    ts.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                    ts.createdByUserId = lnUser;
                    ts.dateCreated = DateTime.Now;
                    ts.fileName = lcFile;
                    ts.isActive = true;
                    ts.version = 1;
                    // The new record id is kept so the dropdown selection, the session value and
                    // LoadTasks all refer to this record.
                    ts.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), ts, "pal_");
                }
                else
                {
                    // If a new task reload session is set, check it has a value.
                    if (utils.verifySession("newTaskReload") && Session["newTaskReload"].ToString() != "")
                    {
                        // Find which specific snapshot version should be loaded if a new task was just created in taskImage.ashx.
                        // 0 = Load latest, numbers greater = load that specific id.
                        int lnSnapshotId = 0;
                        // A non-numeric value parses to 0 and loads the latest snapshot. The key
                        // is disposed so the next plain load is not treated as a reload and
                        // pruning runs again.
                        int.TryParse(Session["newTaskReload"].ToString(), out lnSnapshotId);
                        utils.disposeSession("newTaskReload");

                        if (lnSnapshotId == 0) ts = (oTaskSnapshot)alSnapshots[0]; // Latest
                        else { foreach (oTaskSnapshot x in alSnapshots) { if (x.recId == lnSnapshotId) { ts = x; break; } } } // Find specific
                    }
                    else
                    {
                        // If no reload session then another page reloaded and loads the latest snapshot
                        int lnVersion = ((oTaskSnapshot)alSnapshots[0]).version + 1;
                        // Every plain first load adds a new version; with v4 as the latest this
                        // creates canvas12_v5.png with version 5.
                        string lcFile = "canvas" + CanvasId + "_v" + lnVersion + ".png";

                        // Copy image to unique filename
                        if (!File.Exists(HostingEnvironment.MapPath(taskImagePath) + lcFile))
                            File.Copy(HostingEnvironment.MapPath(taskImagePath) + SnapshotName + ".png", HostingEnvironment.MapPath(taskImagePath) + lcFile);

                        // Create snapshot
                        ts.canvasId = CanvasId;
                        int lnUser = 0;
                        if (utils.verifySession("User")) lnUser = ((oUser)Session["User"]).recId;
                        ts.customerCode = ddCustomerCode.SelectedValue;
                        ts.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                        ts.createdByUserId = lnUser;
                        ts.dateCreated = DateTime.Now;
                        ts.fileName = lcFile;
                        ts.isActive = true;
                        ts.version = lnVersion;

                        ts.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), ts, "pal_");
                    }
                }

                // Bind the snapshot version dropdown list
                BindVersions();

                // Set dropdown list to new record that was created
                if (ddSnapshotVersions.Items.FindByValue(ts.recId.ToString()) != null)
                    ddSnapshotVersions.Items.FindByValue(ts.recId.ToString()).Selected = true;

                // Store id for overlaySnapshot for recall in Page_init
                Session["overlaySnapshotId"] = ts.recId;

                // The image is sized first and then the markers are built for the same snapshot
                // record the dropdown and session now point to.
                LoadSnapshot(ts.fileName, ts.sourcePath);
                LoadTasks(ts.recId, ts.canvasId);
            }
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Page_Init runs before ViewState is restored, so CanvasId is not available yet; the session
    /// id drives the rebuild instead. Re-creating the marker LinkButtons here, with their stable
    /// IDs, is what lets their Command events fire on this postback. A non-numeric session value
    /// makes int.Parse throw, which leads to the error page.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        try
        {
            // so tasks are recreated on post back. Get the current overlaySnapshotId
            int lnSnap = 0;

            if (utils.verifySession("overlaySnapshotId")) lnSnap = int.Parse(Session["overlaySnapshotId"].ToString());

            // We don't want to load every task that has been made, just the tasks from the current snapshot
            if (lnSnap != 0)
            {
                ArrayList alSnapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", lnSnap.ToString(), "", "pal_");
                if (alSnapshots != null && alSnapshots.Count > 0)
                {
                    oTaskSnapshot ts = (oTaskSnapshot)alSnapshots[0];
                    LoadTasks(ts.recId, ts.canvasId);
                }
            }
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// The click's X and Y are pixel offsets within the image; they go to the task control with a
    /// null task and the "Form" panel so a new task is placed at that point on the snapshot
    /// selected in the dropdown.
    /// </summary>
    protected void imgOverlay_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            // Set modal properties and load task form to modal dialog
            controls_module_task ucTask = (controls_module_task)FindControl("ucTask");
            ucTask.Task = null;
            ucTask.CanvasId = CanvasId;
            // If the version dropdown has no selected item, this line throws and the catch sends
            // the user to the error page.
            ucTask.SnapshotId = int.Parse(ddSnapshotVersions.SelectedItem.Value);
            ucTask.SnapshotX = e.X;
            ucTask.SnapshotY = e.Y;
            ucTask.ActivePanel = "Form";
            ucTask.ReloadControl();

            // Show modal
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myTaskModal", "$('#modTask').modal();", true);
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }

    }

    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            // Home (-1) returns to Default.aspx; any other canvas returns to /pages/ followed by
            // its name, or to /home when the canvas record is not found.
            if (CanvasId == -1) Response.Redirect("../Default.aspx", false);
            else
            {
                // Set canvas parent URL and return page location
                ArrayList alCanvas = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", CanvasId.ToString(), "", "pal_", false);
                if (alCanvas == null || alCanvas.Count <= 0)  { Response.Redirect("/home", false); return; }

                oCanvas c = (oCanvas)alCanvas[0];

                // Push back to canvas area
                Response.Redirect("/pages/" + c.name, false);
            }
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }

    }

    /// <summary>
    /// Always creates a new version record and image copy from SnapshotName.png, using the same
    /// naming as Page_Load. It then loads that snapshot, rebinds the dropdown, selects the new
    /// record and stores its id, so the next postback's Page_Init rebuilds markers for the new
    /// snapshot.
    /// </summary>
    protected void btnNewSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            // The return is needed because Redirect with false lets the method carry on.
            if (CanvasId == 0) { Response.Redirect("/home", false); return; }

            // Creating a new record on click to managed mixed discrepency in future. A task could have been created in the taskImage.ashx' OnProcessRequest, by another user.
            string lcFile = "";
            string lcCanvasVersion = "canvas" + CanvasId + "_v";

            // Get latest snapshot version for new naming convention and new db record
            ArrayList alTaskSnapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "canvasId,customerCode", CanvasId + "," + ddCustomerCode.SelectedValue, "version DESC", "pal_");
            oTaskSnapshot ts = new oTaskSnapshot();
            if (alTaskSnapshots == null || alTaskSnapshots.Count <= 0)
            {
                // Create static name for snapshot image
                lcFile = "canvas" + CanvasId + "_v1.png";

                // Copy image to unique filename
                if (!File.Exists(HostingEnvironment.MapPath(taskImagePath) + lcFile))
                    File.Copy(HostingEnvironment.MapPath(taskImagePath) + SnapshotName + ".png", HostingEnvironment.MapPath(taskImagePath) + lcFile);

                // Create snapshot
                ts.canvasId = CanvasId;
                int lnUser = 0;
                if (utils.verifySession("User")) lnUser = ((oUser)Session["User"]).recId;
                ts.customerCode = ddCustomerCode.SelectedValue;
                ts.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                ts.createdByUserId = lnUser;
                ts.dateCreated = DateTime.Now;
                ts.fileName = lcFile;
                ts.isActive = true;
                ts.version = 1;

                ts.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), ts, "pal_");
            }
            else
            {
                // The version is one above the newest existing one; if v2 is the latest, the new
                // file is canvas12_v3.png.
                int lnVersion = ((oTaskSnapshot)alTaskSnapshots[0]).version + 1;
                lcFile = lcCanvasVersion + lnVersion + ".png";

                // Copy image to unique filename
                if (!File.Exists(HostingEnvironment.MapPath(taskImagePath) + lcFile))
                    File.Copy(HostingEnvironment.MapPath(taskImagePath) + SnapshotName + ".png", HostingEnvironment.MapPath(taskImagePath) + lcFile);

                // Create snapshot
                ts.canvasId = CanvasId;
                int lnUser = 0;
                if (utils.verifySession("User")) lnUser = ((oUser)Session["User"]).recId;
                ts.customerCode = ddCustomerCode.SelectedValue;
                ts.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                ts.createdByUserId = lnUser;
                ts.dateCreated = DateTime.Now;
                ts.fileName = lcFile;
                ts.isActive = true;
                ts.version = lnVersion;

                ts.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), ts, "pal_");
            }

            LoadSnapshot(ts.fileName, ts.sourcePath);
            LoadTasks(ts.recId, ts.canvasId);

            BindVersions();

            // Set dropdown list to new record that was created
            if (ddSnapshotVersions.Items.FindByValue(ts.recId.ToString()) != null)
                ddSnapshotVersions.Items.FindByValue(ts.recId.ToString()).Selected = true;

            // Store id for overlaySnapshot for recall in Page_init
            Session["overlaySnapshotId"] = ts.recId;
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    protected void ddCustomerCode_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only the version list is rebound; the image and markers stay on the current snapshot
        // until a version is picked.
        try { BindVersions(); }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Switches the overlay to the chosen record. CanvasId takes the record's canvas, so later new
    /// snapshots and Close use that canvas. The session id is updated so Page_Init rebuilds these
    /// markers on the next postback, and LoadTasks replaces the markers that Init built for the
    /// previous snapshot.
    /// </summary>
    protected void ddSnapshotVersions_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Reload canvas from the selected snapshot version
            ArrayList alSnapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", ddSnapshotVersions.SelectedValue.ToString(), "", "pal_");
            if (alSnapshots == null || alSnapshots.Count <= 0) throw new Exception("Snapshot version was not found.");
            oTaskSnapshot ts = (oTaskSnapshot)alSnapshots[0];

            // Reset variables
            this.CanvasId = ts.canvasId;
            Session["overlaySnapshotId"] = ts.recId;

            LoadSnapshot(ts.fileName, ts.sourcePath);
            LoadTasks(ts.recId, ts.canvasId);
        }
        catch (Exception ex) { exception.HandleException("Overlay:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true); Response.Redirect("/error", false); }
    }
    #endregion

    #region Label Events
    /// <summary>
    /// CommandArgument carries the task's recId, set when LoadTasks created the button.
    /// </summary>
    private void btnDivTask_Click(object sender, CommandEventArgs e)
    {
        TaskClicked(int.Parse(e.CommandArgument.ToString()));
    }
    #endregion
}
