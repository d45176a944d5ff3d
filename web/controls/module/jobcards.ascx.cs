/*
 * Runs a job-card task screen with four panels: a filtered grid of tasks, an edit form, a
 * read-only view, and a change-history list. The current task, its canvas and snapshot data, and
 * the name of the active panel live in view state, so they survive postbacks; LoadPage fills the
 * panel that ActivePanel names and TogglePanels shows only that one. The lookup dropdowns must be
 * bound before a task is shown, because the form, the view, the overlay and the emails all turn
 * stored ids into text by finding them in those lists. Saving a task writes the task plus a
 * history row. Attachments and notes are tied to the task's newest history row, and each save,
 * note or upload batch ends by emailing the initiator and assignee.
 */
using framework_business;
using framework_library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static framework_business.handler;
using framework_business.pNums;
using static framework_library.communication;
using static framework_library.exception;
using static framework_library.utils;

public partial class controls_module_jobcards : System.Web.UI.UserControl
{
    #region "PRIVATE CONSTANTS"
    /// <summary>
    /// App-relative folder for snapshot images kept on this server. LoadTaskOverlayPopup uses it
    /// only when a snapshot has no sourcePath, and appends the file name straight after it, so the
    /// trailing slash is required.
    /// </summary>
    private const string taskImagePath = "~/upload/tasks/";
    #endregion

    #region "PROPERTIES"
    /// <summary>
    /// The task being shown or edited, kept in view state across postbacks. Null means no task is
    /// selected; LoadPage then shows the form with a blank oTask. Because it sits in view state,
    /// oTask has to be serializable. Handlers compare Task.recId with 0 to tell a saved task from a
    /// new one.
    /// </summary>
    public oTask Task
    {
        get { return (ViewState["task"] == null) ? null : (oTask)ViewState["task"]; }
        set { ViewState["task"] = value; }
    }
    /// <summary>
    /// Id of the canvas the task's snapshot belongs to, or 0 when unset. lnkView_Click copies it
    /// from the loaded task, SaveFormValues writes it back into the saved task, and the cancel and
    /// close handlers pass it to the overlay page through Session.
    /// </summary>
    public int CanvasId
    {
        get { return (ViewState["canvasId"] == null) ? 0 : (int)ViewState["canvasId"]; }
        set { ViewState["canvasId"] = value; }
    }
    /// <summary>
    /// Id of the snapshot image the task is pinned to, or 0. It is set with the two coordinates
    /// below, cleared by btnNew_Click, and copied into the task on save.
    /// </summary>
    public int SnapshotId
    {
        get { return (ViewState["snapshotId"] == null) ? 0 : (int)ViewState["snapshotId"]; }
        set { ViewState["snapshotId"] = value; }
    }
    /// <summary>
    /// Vertical pixel position of the task's point on its snapshot. LoadTaskOverlayPopup places the
    /// marker 5px above it.
    /// </summary>
    public int SnapshotY
    {
        get { return (ViewState["snapshotY"] == null) ? 0 : (int)ViewState["snapshotY"]; }
        set { ViewState["snapshotY"] = value; }
    }
    /// <summary>
    /// Horizontal pixel position of the task's point on its snapshot. The overlay shifts the marker
    /// left of it by 35px plus a per-task offset.
    /// </summary>
    public int SnapshotX
    {
        get { return (ViewState["snapshotX"] == null) ? 0 : (int)ViewState["snapshotX"]; }
        set { ViewState["snapshotX"] = value; }
    }
    /// <summary>
    /// Name of the panel to show: "Grid", "Form", "View" or "History". When nothing is stored it
    /// defaults to "Grid". LoadPage and TogglePanels compare it as a plain string, so any other
    /// value fills nothing and leaves the panels' visibility as it was.
    /// </summary>
    public string ActivePanel
    {
        get { return (ViewState["activePanel"] == null) ? "Grid" : ViewState["activePanel"].ToString(); }
        set { ViewState["activePanel"] = value; }
    }
    /// <summary>
    /// Not kept in view state, so the host has to set it on every request. When it is true,
    /// Page_Load calls LoadServiceDesk on every request, postbacks included.
    /// </summary>
    public bool ServiceDesk { get; set; }
    #endregion

    #region "PUBLIC METHODS"

    /// <summary>
    /// Entry point for the hosting page to rebuild whatever panel ActivePanel names, for example
    /// after setting Task from outside.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            LoadPage();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            // Passing false to Redirect only records the redirect, so the rest of the page
            // lifecycle still runs. btnSaveTask_Click relies on this when it checks
            // Response.RedirectLocation.
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region "PRIVATE METHODS"
    /// <summary>
    /// Loads the tasks for the selected customer and project from the sp_Tasks procedure, then
    /// narrows them in memory by assignee, initiator, project, type and status. Each filter works
    /// on the result of the one before, and a filter whose item has value "0" (the "All" entry) is
    /// skipped. The match is on each item's display text, not its id, so the text columns in the
    /// procedure's result must match the dropdown texts exactly.
    /// </summary>
    private void BindGrid()
    {
        try
        {
            var parList = new List<oDynamicParam>();
            var par = new oDynamicParam();
            par.paramDisplayName = "CustomerCode";
            par.paramObject = ddFilterCustomer.SelectedValue;
            parList.Add(par);
            par = new oDynamicParam();
            par.paramDisplayName = "ProjectCode";
            par.paramObject = ddFilterProject.SelectedValue;
            parList.Add(par);
            var dt = xData.GetTypedTableByProc("recId", typeof(oTask), "sp_Tasks", parList, "pal_", true);
            // The filters work on a copy, so the table returned by the procedure is left
            // untouched.
            var dtTempTasks = dt.Copy();
            var assignee = "";
            // A null SelectedItem (an empty list) is treated the same as "All".
            if (ddFilterAssignee.SelectedItem != null)
                if (ddFilterAssignee.SelectedItem.Value != "0")
                    assignee = ddFilterAssignee.SelectedItem.Text;
            if (assignee != "")
            {
                var results = dtTempTasks.AsEnumerable().Where(task => task.Field<string>("Assignee") == assignee);
                // CopyToDataTable throws on an empty sequence, so when no row matches, Clone gives
                // an empty table with the same columns and the repeater binds zero rows.
                if (results.Count() > 0)
                    dtTempTasks = results.CopyToDataTable();
                else
                    dtTempTasks = dtTempTasks.Clone();
            }
            var initiator = "";
            if (ddFilterInitiator.SelectedItem != null)
                if (ddFilterInitiator.SelectedItem.Value != "0")
                    initiator = ddFilterInitiator.SelectedItem.Text;
            if (initiator != "")
            {
                var results = dtTempTasks.AsEnumerable().Where(task => task.Field<string>("Initiator") == initiator);
                if (results.Count() > 0)
                    dtTempTasks = results.CopyToDataTable();
                else
                    dtTempTasks = dtTempTasks.Clone();
            }
            var project = "";
            if (ddFilterProject.SelectedItem != null)
                if (ddFilterProject.SelectedItem.Value != "0")
                    project = ddFilterProject.SelectedItem.Text;
            if (project != "")
            {
                var results = dtTempTasks.AsEnumerable().Where(task => task.Field<string>("Project") == project);
                if (results.Count() > 0)
                    dtTempTasks = results.CopyToDataTable();
                else
                    dtTempTasks = dtTempTasks.Clone();
            }
            // Type filter items may show a TaskCategory name, a space, then the type. That prefix
            // is removed before comparing with the Type column. For example, "JOBCARDS Repair"
            // becomes "Repair". Only the first category whose name starts the text is removed.
            var type = "";
            if (ddFilterType.SelectedItem != null)
                if (ddFilterType.SelectedItem.Value != "0")
                {
                    type = ddFilterType.SelectedItem.Text;
                    foreach (TaskCategory cat in Enum.GetValues(typeof(TaskCategory)))
                    {
                        if (type.StartsWith(cat.ToString()))
                        {
                            type = type.Replace(cat.ToString() + " ", "");
                            break;
                        }
                    }
                }
            if (type != "")
            {
                var results = dtTempTasks.AsEnumerable().Where(task => task.Field<string>("Type") == type);
                if (results.Count() > 0)
                    dtTempTasks = results.CopyToDataTable();
                else
                    dtTempTasks = dtTempTasks.Clone();
            }
            var status = "";
            if (ddFilterStatus.SelectedItem != null)
                if (ddFilterStatus.SelectedItem.Value != "0")
                    status = ddFilterStatus.SelectedItem.Text;
            if (status != "")
            {
                var results = dtTempTasks.AsEnumerable().Where(task => task.Field<string>("Status") == status);
                if (results.Count() > 0)
                    dtTempTasks = results.CopyToDataTable();
                else
                    dtTempTasks = dtTempTasks.Clone();
            }
            // The repeater's ItemDataBound handler colours each row's status cell as the rows
            // bind.
            rptTasks.DataSource = dtTempTasks;
            rptTasks.DataBind();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the activity log for one task from the sp_TaskActivityLog procedure. A null task fails
    /// on task.recId and ends in the error redirect, so callers must set Task first.
    /// </summary>
    private void BindHistoryGrid(oTask task)
    {
        try
        {
            var parList = new List<oDynamicParam>();
            var par = new oDynamicParam();
            par.paramDisplayName = "taskId";
            par.paramObject = task.recId;
            parList.Add(par);
            var dt = xData.GetTypedTableByProc("recId", typeof(oTaskHistory), "sp_TaskActivityLog", parList, "pal_", true);
            rptTaskHsitory.DataSource = dt;
            rptTaskHsitory.DataBind();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the form's category list with the active categories. An empty result is raised as an
    /// error, so the page goes to /error instead of showing an empty list.
    /// </summary>
    private void BindTaskCategory()
    {
        try
        {
            var ds = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskCategory), "isActive", "1", "", "pal_", true);
            if (ds == null || ds.Rows.Count <= 0)
                throw new Exception("No task categories found.");
            ddTaskCategory.DataSource = ds;
            ddTaskCategory.DataTextField = "taskCategory";
            ddTaskCategory.DataValueField = "recId";
            ddTaskCategory.DataBind();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the form's priority list with the active priorities, ordered by name. As with
    /// categories, an empty result sends the user to the error page.
    /// </summary>
    private void BindTaskPriority()
    {
        try
        {
            var ds = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskPriority), "isActive", "1", "taskPriority", "pal_", true);
            if (ds == null || ds.Rows.Count <= 0)
                throw new Exception("No task priorities found.");
            ddTaskPriority.DataSource = ds;
            ddTaskPriority.DataTextField = "taskPriority";
            ddTaskPriority.DataValueField = "recId";
            ddTaskPriority.DataBind();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the form's type list with the active types of the JOBCARDS category, whatever the
    /// category dropdown shows. Field names and values are passed as two comma lists paired by
    /// position: "isActive,taskCategoryId" with "1,&lt;category&gt;". Binding again replaces the
    /// items, so any selection is lost; PopulateTaskForm reselects after calling this.
    /// </summary>
    private void BindTaskType()
    {
        try
        {
            var val = (int)TaskCategory.JOBCARDS;
            if (val != 0)
            {
                var ds = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskType), "isActive,taskCategoryId", "1," + val, "taskType", "pal_", true);
                if (ds == null || ds.Rows.Count <= 0)
                    throw new Exception("No task types found for category " + val + ".");
                ddTaskType.DataSource = ds;
                ddTaskType.DataTextField = "taskType";
                ddTaskType.DataValueField = "recId";
                ddTaskType.DataBind();
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebuilds the grid's type filter and keeps its current choice. The old selected value is
    /// saved, the active types are loaded and only JOBCARDS ones added, "All" is put first with
    /// value "0" (which BindGrid treats as no filter), and the old value is reselected if it still
    /// exists.
    /// </summary>
    private void BindFilterTaskType()
    {
        try
        {
            var selected = ddFilterType.SelectedValue;
            ddFilterType.Items.Clear();
            foreach (oTaskType item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskType), "isActive", "1", "taskCategoryId", "pal_", true))
            {
                if (item.taskCategoryId == (int)TaskCategory.JOBCARDS)
                {
                    ddFilterType.Items.Add(new ListItem(item.taskType, item.recId.ToString()));
                }
            }
            ddFilterType.Items.Insert(0, new ListItem("All", "0"));
            if (ddFilterType.Items.FindByValue(selected) != null)
                ddFilterType.Items.FindByValue(selected).Selected = true;
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the active customers, ordered by name, with the customer code as the item value. The
    /// setup's own customer code is then preselected. The list stays enabled only for one
    /// hard-coded setup code; every other setup is locked to its own customer. If the setup code is
    /// not in the list, setting SelectedValue throws and the catch redirects to /error.
    /// </summary>
    private void BindCustomers()
    {
        var list = new ArrayList();
        try
        {
            var setup = handler.ReturnSetup(false);
            list = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "customer", "pal_", true);
            ddFilterCustomer.DataSource = list;
            ddFilterCustomer.DataTextField = "customer";
            ddFilterCustomer.DataValueField = "code";
            ddFilterCustomer.DataBind();
            ddFilterCustomer.SelectedValue = setup.code;
            if (setup.code != "FENLENIA-1")
                ddFilterCustomer.Enabled = false;
        }
        catch (Exception ex)
        {
            HandleException("Users:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves a new project (as the projects page adds them too): its code is the first four letters of its name, upper-cased,
    /// and the customer's next number of that prefix.
    /// </summary>
    internal static void SaveNewProject(oProject task_proj)
    {
        // The prefix is the first four characters of the name, or the whole name if it has three
        // or fewer. For example, "JOBCARDS 1" gives "JOBC" and "AB" gives "AB".
        var prefix = string.Empty;
        if (task_proj.name.Length > 3)
            prefix = task_proj.name.Substring(0, 4);
        else
            prefix = task_proj.name;
        // Starts from a blank counter record. If a counter already exists for this customer and
        // prefix, the loop replaces the blank with the first match.
        var projNum = new oProjectNumber();
        foreach (oProjectNumber item in xData.GetTypedByCriteriaSpecific("recId", typeof(oProjectNumber), "custCode,prefix", task_proj.customerCode + "," + prefix, "prefix", "pal_", true))
        {
            projNum = item;
            break;
        }
        projNum.prefix = prefix.ToUpper();
        // The next number is one past the last used. For example, with lastNumberUsed at 4 the
        // project gets "JOBC-5"; a new counter gives "JOBC-1".
        projNum.lastNumberUsed++;
        projNum.custCode = task_proj.customerCode;
        task_proj.projectCode = projNum.prefix + "-" + projNum.lastNumberUsed;
        task_proj.dateCreated = DateTime.Now;
        // The counter is written only when the project insert returned an id above 0: an existing
        // counter is updated, a new one inserted. There is no try/catch here, so failures reach
        // the caller.
        task_proj.recId = xData.SaveTyped("recId", typeof(oProject), task_proj, "pal_", true);
        if (task_proj.recId > 0)
        {
            if (projNum.recId > 0)
                xData.UpdateTyped("recId", projNum.recId.ToString(), typeof(oProjectNumber), projNum, "pal_", true);
            else
                projNum.recId = xData.SaveTyped("recId", typeof(oProjectNumber), projNum, "pal_", true);
        }
    }

    /// <summary>
    /// Binds the active JOBCARDS projects of the selected customer, ordered by code, into both the
    /// grid filter and the form's project list, with the project code as the value. If the customer
    /// has none, a default project is created first and added as a row to the same table, so both
    /// lists show it without querying again.
    /// </summary>
    private void BindProject()
    {
        try
        {
            var ds = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oProject), "isActive,customerCode,categoryId", "1," + ddFilterCustomer.SelectedValue + "," + (int)TaskCategory.JOBCARDS, "projectCode", "pal_", true);
            // A null table throws here and is handled by the catch below.
            if (ds.Rows.Count == 0)
            {
                var task_proj = new oProject();
                task_proj.customerCode = ddFilterCustomer.SelectedValue;
                task_proj.name = "JOBCARDS 1";
                task_proj.isActive = true;
                task_proj.categoryId = (int)TaskCategory.JOBCARDS;
                SaveNewProject(task_proj);
                if (task_proj.recId > 0)
                {
                    // Only projectCode and name are filled because those are the only two columns
                    // the dropdowns bind.
                    var task_project = ds.NewRow();
                    task_project["projectCode"] = task_proj.projectCode;
                    task_project["name"] = task_proj.name;
                    ds.Rows.Add(task_project);
                }
            }
            ddFilterProject.DataSource = ds;
            ddFilterProject.DataValueField = "projectCode";
            ddFilterProject.DataTextField = "name";
            ddFilterProject.DataBind();
            ddTaskProject.DataSource = ds;
            ddTaskProject.DataValueField = "projectCode";
            ddTaskProject.DataTextField = "name";
            ddTaskProject.DataBind();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds one user table and binds it to four lists: the form's initiator and assignee, and the
    /// grid's assignee and initiator filters. It holds the client-type users of the setup's
    /// customer (with the "~&gt;" criteria as written). When the setup is not the hard-coded
    /// customer, that customer's administrators are added too. Calling GetHashCode on an int-backed
    /// enum gives its numeric value, which is what the criteria string needs.
    /// </summary>
    private void BindUser()
    {
        try
        {
            var setup = handler.ReturnSetup(false);
            var dtMainAdmins = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,customerCode,userType", "1,FENLENIA-1," + UserType.ADMINISTRATOR.GetHashCode(), "surname", "pal_", true);
            var dsClient = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,customerCode,userType", "1," + setup.code + ",~>" + UserType.CLIENT.GetHashCode(), "surname", "pal_", true);
            if (setup.code != "FENLENIA-1")
            {
                // Both tables come from the same typed query on oUser, so they share a schema and
                // ImportRow can copy the admin rows across directly.
                foreach (DataRow item in dtMainAdmins.Rows)
                    dsClient.ImportRow(item);
            }
            if (dsClient == null || dsClient.Rows.Count <= 0)
                throw new Exception("No users found.");
            ddTaskInitiator.DataSource = dsClient;
            ddTaskInitiator.DataTextField = "name";
            ddTaskInitiator.DataValueField = "recId";
            ddTaskInitiator.DataBind();
            ddTaskAssignee.DataSource = dsClient;
            ddTaskAssignee.DataTextField = "name";
            ddTaskAssignee.DataValueField = "recId";
            ddTaskAssignee.DataBind();
            ddFilterAssignee.DataSource = dsClient;
            ddFilterAssignee.DataTextField = "name";
            ddFilterAssignee.DataValueField = "recId";
            ddFilterAssignee.DataBind();
            // "All" with value "0" goes first in the filter lists. The grid's assignee filter then
            // preselects the signed-in user, so the first grid load shows that user's tasks.
            ddFilterAssignee.Items.Insert(0, new ListItem("All", "0"));
            var usr = new oUser();
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            if (ddFilterAssignee.Items.FindByValue(usr.recId.ToString()) != null)
                ddFilterAssignee.Items.FindByValue(usr.recId.ToString()).Selected = true;
            ddFilterInitiator.DataSource = dsClient;
            ddFilterInitiator.DataTextField = "name";
            ddFilterInitiator.DataValueField = "recId";
            ddFilterInitiator.DataBind();
            // The initiator filter gets "All" but no default selection, so it starts unfiltered.
            ddFilterInitiator.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the active statuses, ordered by their sequence field, into the form's status list and
    /// the grid filter. Only the filter gets the "All" entry.
    /// </summary>
    private void BindTaskStatus()
    {
        try
        {
            var ds = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskStatus), "isActive", "1", "sequence", "pal_", true);
            if (ds == null || ds.Rows.Count <= 0)
                throw new Exception("No task statuses found.");
            ddTaskStatus.DataSource = ds;
            ddTaskStatus.DataTextField = "taskStatus";
            ddTaskStatus.DataValueField = "recId";
            ddTaskStatus.DataBind();
            ddFilterStatus.DataSource = ds;
            ddFilterStatus.DataTextField = "taskStatus";
            ddFilterStatus.DataValueField = "recId";
            ddFilterStatus.DataBind();
            ddFilterStatus.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Returns either a data URI holding the shell icon for the file's type, drawn as a PNG, or the
    /// default "/images/doc.png" path. The result goes straight into an img src. Any failure, such
    /// as a missing file, is raised again as a new exception that carries only the message; the
    /// catch in BindAttachments or BindNotes handles it.
    /// </summary>
    private string GetFileTypeImage(string fileLocation)
    {
        var fileImage = "/images/doc.png";
        try
        {
            var iconPath = string.Empty;
            // A URL has no associated icon (.NET returns none; Mono throws), so it keeps the default.
            if (fileLocation.Contains("http"))
                return fileImage;
            else
                iconPath = Server.MapPath("~" + fileLocation);
            // A local location such as "/upload/task/12/file/57_x.pdf" is mapped from
            // "~/upload/..." to a disk path before the icon is read. ExtractAssociatedIcon needs
            // the file to exist.
            var icon = System.Drawing.Icon.ExtractAssociatedIcon(iconPath);
            if (icon != null)
            {

                System.Drawing.Image img = icon.ToBitmap();
                byte[] imageBytes = new byte[0];
                using (MemoryStream ms = new MemoryStream())
                {
                    // MemoryStream.ToArray still returns the bytes after Close, so closing before
                    // ToArray loses nothing.
                    img.Save(ms, ImageFormat.Png);
                    ms.Close();
                    imageBytes = ms.ToArray();
                }
                img.Dispose();
                icon.Dispose();
                // The PNG bytes are inlined as "data:image/png;base64,..." so no separate request
                // is needed. The callers scale the image to 20x20px.
                var base64String = Convert.ToBase64String(imageBytes);
                fileImage = string.Format("data:image/png;base64,{0}", base64String);
            }
            return fileImage;
        }
        catch (Exception ex)
        {
            throw new Exception("Icon conversion to image failed. " + ex.Message);
        }
    }
    /// <summary>
    /// Lists every attachment of a task, newest first, as HTML rows with an icon, a link and
    /// "(uploader - date)", and replaces parentControl's contents with them. Attachments hang off
    /// history rows (module REF_TASK_LOGS, entity = history recId), which is how
    /// radUpload_FileUploaded stores them, so every history row of the task is searched. Uploader
    /// names come from the same customer-plus-admins user set that BindUser builds; an unknown
    /// uploader shows an empty name.
    /// </summary>
    private void BindAttachments(int taskId, HtmlGenericControl parentControl)
    {
        try
        {
            var setup = handler.ReturnSetup(false);
            var userList = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,customerCode,userType", "1," + setup.code + ",~>" + UserType.SUPERADMINISTRATOR.GetHashCode(), "surname", "pal_", true);
            if (setup.code != "FENLENIA-1")
            {
                var mainAdmins = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive, customerCode, userType", "1,FENLENIA-1," + UserType.ADMINISTRATOR.GetHashCode(), "surname", "pal_", true);
                foreach (oUser item in mainAdmins)
                    userList.Add(item);
            }
            var sb = new StringBuilder();
            var firstRow = true;
            foreach (oTaskHistory item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", taskId.ToString(), "recId DESC", "pal_", true))
            {
                foreach (oAttachment attachment in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", ((int)Final.REF_TASK_LOGS) + "," + item.recId.ToString(), "dateSaved DESC", "pal_", true))
                {
                    var fileLocation = "";
                    // Rebuilds the path the upload handler wrote to: files under "/file/", images
                    // under "/image/". For example, an empty sourcePath, folder "task/12" and file
                    // "57_ab.pdf" give "/upload/task/12/file/57_ab.pdf". An http sourcePath makes
                    // the link absolute and makes GetFileTypeImage return the default icon.
                    if (attachment.typeId == (int)AttachmentType.FILE)
                        fileLocation = attachment.sourcePath + "/upload/" + attachment.folderName + "/file/" + attachment.fileName;
                    else
                        fileLocation = attachment.sourcePath + "/upload/" + attachment.folderName + "/image/" + attachment.fileName;
                    var user = "";
                    foreach (oUser usr in userList)
                    {
                        if (usr.recId == attachment.userIdSaved)
                        {
                            user = usr.name;
                            break;
                        }
                    }
                    var userDate = "&nbsp;&nbsp;(" + Server.HtmlEncode(user) + " - " + Server.HtmlEncode(fixDate(attachment.dateSaved)) + ")";
                    var row = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(fileLocation) + "\" />&nbsp;&nbsp;<a target='_blank' href='" + Server.HtmlEncode(fileLocation) + "'>" + Server.HtmlEncode(attachment.display) + "</a>" + userDate + "<br/>";
                    // Only the first row gets an extra line break, which spaces the list from the
                    // content above it.
                    if (firstRow)
                    {
                        sb.AppendLine("<div><br/>" + row + "</div>");
                        firstRow = false;
                    }
                    else
                        sb.AppendLine("<div>" + row + "</div>");
                }
            }
            parentControl.InnerHtml = sb.ToString();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows every note of a task as a collapsible panel, newest first. Notes are collected from
    /// all of the task's history rows, since new notes are saved against the newest history row at
    /// the time. If there are no notes the container is left empty. The first panel starts expanded
    /// ("collapse in") and the rest collapsed; each header link toggles its own "tog&lt;recId&gt;"
    /// body.
    /// </summary>
    private void BindNotes(int taskId, HtmlGenericControl parentControl)
    {
        try
        {
            parentControl.InnerHtml = "";
            var noteList = new ArrayList();
            foreach (oTaskHistory item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", taskId.ToString(), "", "pal_", true))
            {
                foreach (oNote logNote in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId", ((int)Final.REF_TASK_LOGS) + "," + item.recId.ToString(), "", "pal_", true))
                    noteList.Add(logNote);
            }
            if (noteList == null || noteList.Count <= 0)
                return;
            // The notes are merged from several queries, so they are sorted once here by
            // dateSaved, newest first.
            var sorted = noteList.OfType<oNote>().OrderByDescending(n => n.dateSaved).ToArray();
            var sb = new StringBuilder();
            var first = true;
            foreach (oNote note in sorted)
            {
                sb.Append("<div style=\"margin-bottom:5px\" class=\"panel panel-success\" runat=\"server\" id=\"divfNote" + note.recId + "\" > ");
                sb.AppendLine("<div style=\"padding:0px 0px 0px 5px\" class=\"panel-heading\">");
                // Titles and custom values are HTML-encoded. The caption is the editor's HTML (set
                // from radNewNote.Content) and is written as markup.
                sb.AppendLine(Server.HtmlEncode(note.title));
                sb.AppendLine("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\" ");
                sb.AppendLine(" href=\"#tog" + note.recId + "\" aria-expanded=\"true\" aria-controls=\"tog" + note.recId + "\">");
                sb.AppendLine("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
                sb.AppendLine("</a>");
                sb.AppendLine("</div>");
                if (first)
                {
                    sb.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                    first = false;
                }
                else
                    sb.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                sb.AppendLine("<div class=\"panel-body\">");
                sb.AppendLine("<div class=\"row\">");
                sb.AppendLine("<div class=\"col-md-12\">");
                sb.AppendLine("<div class=\"form-horizontal\">");
                sb.AppendLine("<div class=\"row\">");
                // When a custom value is set, it is shown under the label of the note's type, for
                // example "<b>Viability: High</b>". The bold tag opened for each matching type is
                // closed after the value.
                if (note.customValue != string.Empty)
                {
                    sb.AppendLine("<div style=\"padding:0px 0px 0px 10px\">");
                    foreach (oNoteType noteType in xData.GetTypedByCriteriaSpecific("recId", typeof(oNoteType), "recId", note.typeId.ToString(), "", "pal_", false))
                        sb.AppendLine("<b>" + Server.HtmlEncode(noteType.customItem) + ": ");
                    sb.AppendLine(Server.HtmlEncode(note.customValue) + "</b></div>");
                }
                sb.AppendLine("<div style=\"padding:0px 0px 0px 10px\">" + note.caption + "</div>");
                var firstNote = true;
                // These are the note's own files: module REF_NOTE, entity = note recId, as
                // radUploadNotes_FileUploaded saves them. A line break goes before the first one
                // only.
                foreach (oAttachment item in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", ((int)Final.REF_NOTE) + "," + note.recId.ToString(), "", "pal_", true))
                {
                    if (firstNote)
                    {
                        sb.AppendLine("<br/>");
                        firstNote = false;
                    }
                    var fileLocation = "";
                    if (item.typeId == (int)AttachmentType.FILE)
                        fileLocation = item.sourcePath + "/upload/" + item.folderName + "/file/" + item.fileName;
                    else
                        fileLocation = item.sourcePath + "/upload/" + item.folderName + "/image/" + item.fileName;
                    var row = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(fileLocation) + "\" />&nbsp;&nbsp;<a target='_blank' href='" + Server.HtmlEncode(fileLocation) + "'>" + Server.HtmlEncode(item.display) + "</a><br/>";
                    sb.Append("<div style=\"padding:0px 0px 0px 10px\">" + row + "</div>");
                }
                // Seven closing tags, matching the seven divs opened from the panel down to the
                // inner row. The heading and custom-value divs were already closed above.
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
                sb.AppendLine("</div>");
            }
            parentControl.InnerHtml = sb.ToString();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Hands out the next task number for the customer and project selected in the dropdowns plus
    /// the given prefix, and saves the counter at once. This happens before btnSaveTask_Click saves
    /// the task itself. For example, an "ABC" counter at 9 becomes 10 and "ABC-10" is returned. The
    /// returned text uses the prefix as passed, while the stored prefix is upper-cased. On failure
    /// it logs, redirects and returns "".
    /// </summary>
    private string GetNextTaskNumber(string prefix)
    {
        var next = "";
        try
        {
            var result = new oTaskNumber();
            foreach (oTaskNumber item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskNumber), "custCode,projCode,prefix", ddFilterCustomer.SelectedValue + "," + ddTaskProject.SelectedValue + "," + prefix, "prefix", "pal_", true))
            {
                result = item;
                break;
            }
            result.prefix = prefix.ToUpper();
            result.lastNumberUsed++;
            result.custCode = ddFilterCustomer.SelectedValue;
            result.projCode = ddTaskProject.SelectedValue;
            next = prefix + "-" + result.lastNumberUsed;
            if (result.recId > 0)
                xData.UpdateTyped("recId", result.recId.ToString(), typeof(oTaskNumber), result, "pal_", true);
            else
                result.recId = xData.SaveTyped("recId", typeof(oTaskNumber), result, "pal_", true);
            return next;
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
            return next;
        }
    }
    /// <summary>
    /// Loads a task into the edit form, or defaults for a new one. Missing ids fall back to the
    /// category with value "1", the type with value "1", the priority with value "3", the signed-in
    /// user as initiator and assignee, status NEW, and today as the created date. A new task (recId
    /// &lt;= 0) hides the canvas, dates, files and notes sections and leaves the project editable.
    /// A saved task shows them, locks the project and renders its attachments and notes. One
    /// hard-coded setup code also locks the assignee, priority and project.
    /// </summary>
    private void PopulateTaskForm(oTask task)
    {
        try
        {
            var usr = new oUser();
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            // Both child controls and InnerHtml are cleared, so a task shown earlier never leaks
            // into this one.
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";
            ddTaskCategory.ClearSelection();
            if (task.taskCategoryId != 0 && ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Selected = true;
            else if (ddTaskCategory.Items.FindByValue("1") != null)
                ddTaskCategory.Items.FindByValue("1").Selected = true;
            // Rebinding resets the type list, so it must happen before the type is selected below.
            BindTaskType();
            ddTaskType.ClearSelection();
            if (task.taskTypeId != 0 && ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Selected = true;
            else if (ddTaskType.Items.FindByValue("1") != null)
                ddTaskType.Items.FindByValue("1").Selected = true;
            txtTaskNumber.Text = task.taskNumber;
            ddTaskProject.SelectedValue = task.projectCode;
            txtTaskName.Text = task.name;
            ddTaskPriority.ClearSelection();
            if (task.taskPriorityId > 0 && ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Selected = true;
            else if (ddTaskPriority.Items.FindByValue("3") != null)
                ddTaskPriority.Items.FindByValue("3").Selected = true;
            // Year 1 (DateTime's default) and year 1900 both count as "no date". The created date
            // then falls back to today, and the updated and due dates stay blank.
            if (task.createdDate.Year != 1900 && task.createdDate.Year != 1)
                txtTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");
            else
                txtTaskCreatedDate.Text = DateTime.Now.ToString("dd/MM/yyyy");
            if (task.updatedDate.Year != 1900 && task.updatedDate.Year != 1)
                txtTaskUpdatedDate.Text = task.updatedDate.ToString("dd/MM/yyyy");
            else
                txtTaskUpdatedDate.Text = "";
            ddTaskInitiator.ClearSelection();
            if (task.initiatorUserId != 0 && ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()) != null)
                ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()).Selected = true;
            else if (ddTaskInitiator.Items.FindByValue(usr.recId.ToString()) != null)
                ddTaskInitiator.Items.FindByValue(usr.recId.ToString()).Selected = true;
            ddTaskAssignee.ClearSelection();
            if (task.assigneeUserId != 0 && ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Selected = true;
            else if (ddTaskAssignee.Items.FindByValue(usr.recId.ToString()) != null)
                ddTaskAssignee.Items.FindByValue(usr.recId.ToString()).Selected = true;
            ddTaskStatus.ClearSelection();
            if (task.taskStatusId != 0 && ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Selected = true;
            else if (ddTaskStatus.Items.FindByValue(((int)TaskStatus.NEW).ToString()) != null)
                ddTaskStatus.Items.FindByValue(((int)TaskStatus.NEW).ToString()).Selected = true;
            if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                txtTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
            else
                txtTaskDueDate.Text = "";
            edfDescription.Content = task.description;
            if (task.recId <= 0)
            {
                divfLogCanvas.Visible = false;
                ddTaskProject.Enabled = true;
                divDates.Visible = false;
                divfFiles.Visible = false;
                divfNotes.Visible = false;
            }
            else
            {
                // When the control is hosted on the overlay route, the user is already on the
                // canvas, so the snapshot button is hidden. Otherwise the button needs both a
                // canvas id and a snapshot id.
                if (GetRoutedData("canvas-title") == "overlay")
                {
                    divfLogCanvas.Visible = true;
                    divfTaskSnapshot.Visible = false;
                }
                else if (task.canvasId == 0 || task.taskSnapshotId == 0)
                {
                    divfLogCanvas.Visible = true;
                    divfTaskSnapshot.Visible = false;
                }
                else
                {
                    divfLogCanvas.Visible = true;
                    divfTaskSnapshot.Visible = true;
                }
                ddTaskProject.Enabled = false;
                divDates.Visible = true;
                divfFiles.Visible = true;
                divfNotes.Visible = true;
                BindAttachments(task.recId, divfTaskAttachments);
                BindNotes(task.recId, divfTaskNotes);
            }
            if (handler.ReturnSetup(false).code == "STUD-1")
            {
                ddTaskAssignee.Enabled = false;
                ddTaskPriority.Enabled = false;
                ddTaskProject.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the read-only view. Ids are turned into text by finding them in the bound dropdowns,
    /// so those lists must already hold items: Page_Load binds them on first load and view state
    /// keeps them on postbacks. Every label is cleared first, so an id that is no longer in a list
    /// shows blank rather than a value from a task shown earlier. Attachments and notes go into the
    /// view's own containers.
    /// </summary>
    private void PopulateTaskView(oTask task)
    {
        try
        {
            if (GetRoutedData("canvas-title") == "overlay")
                divvTaskSnapsnot.Visible = false;
            else if (task.taskSnapshotId == 0 || task.canvasId == 0)
                divvTaskSnapsnot.Visible = false;
            else
                divvTaskSnapsnot.Visible = true;
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";
            divfFiles.Visible = true;
            divfNotes.Visible = true;
            // One chained assignment blanks all the lookup-based labels at once.
            lblvTaskCategory.Text = lblvTaskType.Text = lblvTaskProject.Text = lblvTaskUpdatedDate.Text = lblvTaskInitiator.Text = lblvTaskAssignee.Text = lblvTaskStatus.Text = lblvTaskPriority.Text = "";
            if (ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                lblvTaskCategory.Text = ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Text;
            if (ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                lblvTaskType.Text = ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Text;
            // A Label writes Text as-is, so user-entered fields are HTML-encoded here. The
            // description is the editor's HTML and is written unencoded on purpose.
            lblvTaskName.Text = Server.HtmlEncode(task.name);
            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                lblvTaskProject.Text = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            lblvTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");
            if (task.updatedDate.Year != 1900)
                lblvTaskUpdatedDate.Text = task.updatedDate.ToString("dd/MM/yyyy");
            if (ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()) != null)
                lblvTaskInitiator.Text = Server.HtmlEncode(ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()).Text);
            if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                lblvTaskAssignee.Text = Server.HtmlEncode(ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Text);
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                lblvTaskStatus.Text = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                lblvTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
            else
                lblvTaskDueDate.Text = "";
            lblvTaskDescription.Text = task.description;
            lblvTaskNumber.Text = Server.HtmlEncode(task.taskNumber);
            if (ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                lblvTaskPriority.Text = ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Text;
            BindAttachments(task.recId, divvTaskAttachments);
            BindNotes(task.recId, divvTaskNotes);
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds a new task from the form and a history record for it. A new task gets an "ADD"
    /// history with changeNum 0 that copies the new values; the caller fills taskId after inserting
    /// the task. An existing task gets a "CHANGE" history copied from Task, the stored state before
    /// this save, because the caller replaces Task only after saving. If anything throws, the blank
    /// out values are kept and a redirect is recorded, which btnSaveTask_Click checks before
    /// writing.
    /// </summary>
    private void SaveFormValues(out oTask task, out oTaskHistory history, oUser usr)
    {
        task = new oTask();
        history = new oTaskHistory();
        try
        {
            task = new oTask();
            task.customerCode = ddFilterCustomer.SelectedValue;
            // int.Parse on each selected item's value. An empty list gives a null SelectedItem,
            // which throws and ends in the error redirect.
            task.assigneeUserId = int.Parse(ddTaskAssignee.SelectedItem.Value);
            task.canvasId = CanvasId;
            task.createdDate = formatStringToDate(txtTaskCreatedDate.Text);
            task.description = edfDescription.Content;
            if (txtTaskDueDate.Text != "")
                task.dueDate = formatStringToDate(txtTaskDueDate.Text);
            task.initiatorUserId = int.Parse(ddTaskInitiator.SelectedItem.Value);
            task.name = txtTaskName.Text;
            task.projectCode = ddTaskProject.SelectedItem.Value;
            // The category is always JOBCARDS, whatever the category dropdown shows.
            task.taskCategoryId = (int)TaskCategory.JOBCARDS;
            task.taskSnapshotId = SnapshotId;
            task.taskSnapshotPosX = SnapshotX;
            task.taskSnapshotPosY = SnapshotY;
            task.taskStatusId = int.Parse(ddTaskStatus.SelectedItem.Value);
            task.taskTypeId = int.Parse(ddTaskType.SelectedItem.Value);
            // Only an existing task gets an updated date; a new one keeps the default, which the
            // form treats as blank.
            if (Task != null)
            {
                if (Task.recId > 0)
                    task.updatedDate = DateTime.Now;
            }
            task.taskPriorityId = int.Parse(ddTaskPriority.SelectedItem.Value);
            // An existing number is kept. Otherwise a number is generated: the prefix is
            // "SERVICEDESK" when that category is chosen, else the first three characters of the
            // project name. For example, "JOBCARDS 1" with an unused counter gives "JOB-1". A
            // project name shorter than three characters makes Substring throw, which ends in the
            // error redirect.
            if (Task != null && Task.taskNumber != "")
                task.taskNumber = Task.taskNumber;
            else
            {
                var prefix = string.Empty;
                if (Convert.ToInt32(ddTaskCategory.SelectedValue) == ((int)TaskCategory.SERVICEDESK))
                    prefix = TaskCategory.SERVICEDESK.ToString();
                else
                    prefix = ddTaskProject.SelectedItem.Text.Substring(0, 3);
                task.taskNumber = GetNextTaskNumber(prefix);
            }
            history = new oTaskHistory();
            if (Task == null || Task.recId <= 0)
            {
                history.assigneeUserId = task.assigneeUserId;
                history.canvasId = task.canvasId;
                history.changeDate = DateTime.Now;
                history.changeNum = 0;
                history.changeType = "ADD";
                history.createdDate = task.createdDate;
                history.description = task.description;
                history.dueDate = task.dueDate;
                history.initiatorUserId = task.initiatorUserId;
                history.name = task.name;
                history.customerCode = task.customerCode;
                history.projectCode = task.projectCode;
                history.taskCategoryId = task.taskCategoryId;
                history.taskSnapshotId = task.taskSnapshotId;
                history.taskSnapshotPosX = task.taskSnapshotPosX;
                history.taskSnapshotPosY = task.taskSnapshotPosY;
                history.taskStatusId = task.taskStatusId;
                history.taskTypeId = task.taskTypeId;
                history.updatedDate = task.updatedDate;
                history.userId = usr.recId;
                history.taskPriorityId = task.taskPriorityId;
                history.taskNumber = task.taskNumber;
            }
            else
            {
                history.assigneeUserId = Task.assigneeUserId;
                history.canvasId = Task.canvasId;
                history.changeDate = DateTime.Now;
                // The change number is one past the highest stored. For example, a highest
                // changeNum of 3 gives 4. With no history rows it stays 1.
                var num = 1;
                foreach (oTaskHistory item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", Task.recId.ToString(), "changeNum DESC", "pal_", true))
                {
                    num = item.changeNum + 1;
                    break;
                }
                history.changeNum = num;
                history.changeType = "CHANGE";
                history.createdDate = Task.createdDate;
                history.description = Task.description;
                history.dueDate = Task.dueDate;
                history.initiatorUserId = Task.initiatorUserId;
                history.name = Task.name;
                history.customerCode = Task.customerCode;
                history.projectCode = Task.projectCode;
                history.taskCategoryId = Task.taskCategoryId;
                history.taskId = Task.recId;
                history.taskSnapshotId = Task.taskSnapshotId;
                history.taskSnapshotPosX = Task.taskSnapshotPosX;
                history.taskSnapshotPosY = Task.taskSnapshotPosY;
                history.taskStatusId = Task.taskStatusId;
                history.taskTypeId = Task.taskTypeId;
                history.updatedDate = Task.updatedDate;
                history.userId = usr.recId;
                history.taskPriorityId = Task.taskPriorityId;
                history.taskNumber = Task.taskNumber;
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Makes exactly one of the four panels visible. An unknown name matches no case and changes
    /// nothing.
    /// </summary>
    private void TogglePanels(string panel)
    {
        switch (panel)
        {
            case "Grid":
                pnlTaskGrid.Visible = true;
                pnlTaskForm.Visible = false;
                pnlTaskView.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "Form":
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = true;
                pnlTaskView.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "View":
                pnlTaskView.Visible = true;
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "History":
                pnlTaskView.Visible = false;
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = false;
                pnlTaskHistory.Visible = true;
                break;
        }
    }
    /// <summary>
    /// Fills the panel named by ActivePanel and then shows it. "Form" with no Task uses a blank
    /// oTask, so the form's defaults apply. "View" and "History" need Task to be set (lnkView_Click
    /// sets it); without it their own catch sends the user to the error page.
    /// </summary>
    private void LoadPage()
    {
        try
        {
            var currPanel = ActivePanel;
            switch (currPanel)
            {
                case "Form":
                    PopulateTaskForm(Task ?? new oTask());
                    break;
                case "View":
                    PopulateTaskView(Task);
                    break;
                case "Grid":
                    BindGrid();
                    break;
                case "History":
                    BindHistoryGrid(Task);
                    break;
                default:
                    break;
            }
            TogglePanels(currPanel);
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Emails the task's initiator and assignee using the first notification template whose name
    /// contains "task" (case-insensitive). It fills the {WebAddress}, {TaskNumber}, {Project},
    /// {Subject}, {Initiator}, {Assignee} and {Status} placeholders. Project and status text come
    /// from the form dropdowns; users are loaded by id. Errors are logged without a redirect, so a
    /// failed mail never hides a completed save.
    /// </summary>
    private void SendEmail(oTask task)
    {
        try
        {
            var email = new oEmail();
            var title = string.Empty;
            var emailMessage = string.Empty;
            foreach (oTemplate item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)TemplateType.NOTIFICATION).ToString(), "", "pal_", false))
            {
                if (item.templateName.ToLower().Contains("task"))
                {
                    emailMessage = item.templateContent;
                    title = item.templateName;
                    break;
                }
            }
            var project = "";
            var initUser = new oUser();
            var assignUser = new oUser();
            var status = "";
            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                project = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            foreach (oUser item in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", task.assigneeUserId.ToString(), "surname", "pal_", true))
            {
                assignUser = item;
                break;
            }
            foreach (oUser item in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", task.initiatorUserId.ToString(), "surname", "pal_", true))
            {
                initUser = item;
                break;
            }
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            // Image sources starting with "/images" are made absolute with the WebAddy setting, so
            // the images load in the recipient's mail client. For example, src="/images/logo.png"
            // becomes src="<WebAddy>/images/logo.png".
            emailMessage = emailMessage.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
            emailMessage = emailMessage.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
            emailMessage = emailMessage.Replace("{TaskNumber}", task.taskNumber);
            emailMessage = emailMessage.Replace("{Project}", project);
            emailMessage = emailMessage.Replace("{Subject}", task.name);
            emailMessage = emailMessage.Replace("{Initiator}", initUser.name);
            emailMessage = emailMessage.Replace("{Assignee}", assignUser.name);
            emailMessage = emailMessage.Replace("{Status}", status);
            // Initiator and assignee addresses are joined with ";". For example, "a@x" and "b@y"
            // give "a@x;b@y". If the initiator has no address only the assignee's is used, and if
            // neither has one an error is raised and logged.
            var toEmail = initUser.email;
            if (toEmail == "")
                toEmail = assignUser.email;
            else if (assignUser.email != "")
                toEmail = toEmail + ";" + assignUser.email;
            if (toEmail == "")
                throw new Exception("To address cannot be blank.");
            email.fromAddress = ConfigurationManager.AppSettings["from"];
            email.toAddress = toEmail;
            email.Body = emailMessage;
            // The subject comes from the "subject" setting, with its {content} replaced by the
            // template's name.
            email.Subject = ConfigurationManager.AppSettings["subject"].Replace("{content}", title);
            SendAnEmail(email, "");
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
        }
    }
    /// <summary>
    /// Opens a modal that shows the task's snapshot image with a marker for every task pinned to
    /// the same canvas and snapshot. It throws if Task is null or the snapshot record is missing,
    /// and has no catch of its own; the two snapshot button handlers catch it. The wrapper divs are
    /// sized to the image plus 20px, and the inner div and img to the image's exact size, so the
    /// marker coordinates line up with the picture.
    /// </summary>
    private void LoadTaskOverlayPopup()
    {
        if (Task == null)
            throw new Exception("Current task could not be determined.");
        var snapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", Task.taskSnapshotId.ToString(), "", "pal_", true);
        if (snapshots == null || snapshots.Count <= 0)
            throw new Exception("Task snapshot could not be determined.");
        var taskSnapshot = (oTaskSnapshot)snapshots[0];
        MemoryStream imageStream;
        // A snapshot with a sourcePath is fetched over HTTP from that address and read from memory
        // to get its size. Otherwise it is read from the local task image folder.
        if (taskSnapshot.sourcePath != string.Empty)
        {
            imgOverlay.ImageUrl = taskSnapshot.sourcePath + "/upload/tasks/" + taskSnapshot.fileName;
            imageStream = new MemoryStream(new WebClient().DownloadData(taskSnapshot.sourcePath + "/upload/tasks/" + taskSnapshot.fileName));
            using (var newImage = System.Drawing.Image.FromStream(imageStream))
            {
                divOverlayColour.Style.Add("Height", (newImage.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (newImage.Width + 20) + "px");
                divOverlayWrapper.Style.Add("Height", (newImage.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (newImage.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", newImage.Height + "px");
                divOverlayImg.Style.Add("Width", newImage.Width + "px");
                imgOverlay.Height = newImage.Height;
                imgOverlay.Width = newImage.Width;
            }
            imageStream.Close();
        }
        else
        {
            imgOverlay.ImageUrl = taskImagePath + taskSnapshot.fileName;
            // Image.FromFile holds the file open until disposed, so the using block frees it once
            // the size has been read.
            using (var newImage = System.Drawing.Image.FromFile(HostingEnvironment.MapPath(taskImagePath) + taskSnapshot.fileName))
            {
                divOverlayColour.Style.Add("Height", (newImage.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (newImage.Width + 20) + "px");
                divOverlayWrapper.Style.Add("Height", (newImage.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (newImage.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", newImage.Height + "px");
                divOverlayImg.Style.Add("Width", newImage.Width + "px");
                imgOverlay.Height = newImage.Height;
                imgOverlay.Width = newImage.Width;
            }
        }
        var newOffset = 0;
        foreach (oTask task in xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", taskSnapshot.canvasId + "," + taskSnapshot.recId, "", "pal_", true))
        {
            // Each marker is shifted 85px further left than the one before, in query order. For
            // example, the second task at posX 300 gets left = 300 - 35 - 85 = 180 and top = posY
            // - 5.
            var offset = (newOffset) * 85;
            newOffset++;
            var assignee = "";
            if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                assignee = ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Text;
            var status = "";
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            var newPosX = (task.taskSnapshotPosX - 35) - offset;
            var newPosY = task.taskSnapshotPosY - 5;
            var div = new HtmlGenericControl();
            div.ID = "divTask" + task.recId;
            // The current task's marker gets the taskPoint class and the others taskPointGray.
            if (task.recId == Task.recId)
                div.Attributes.Add("class", "taskPoint task-tooltip");
            else
                div.Attributes.Add("class", "taskPointGray task-tooltip");
            div.Attributes.Add("style", "left:" + newPosX + "px;top:" + newPosY + "px");
            div.Attributes.Add("data-toggle", "tooltip");
            // data-html lets the Bootstrap tooltip render the title's markup, which is why each
            // value in it is HTML-encoded.
            div.Attributes.Add("data-html", "true");
            div.Attributes.Add("data-container", "#" + divOverlayWrapper.ClientID);
            div.Attributes.Add("data-placement", "auto top");
            div.Attributes.Add("title", "<b>Subject:</b> " + Server.HtmlEncode(task.name) + "<br/><b>Assignee:</b> " + Server.HtmlEncode(assignee) + "<br/><b>Status:</b> " + Server.HtmlEncode(status));
            // A task with no number shows "NONE" on its marker.
            div.InnerHtml = task.taskNumber == "" ? "NONE" : Server.HtmlEncode(task.taskNumber);
            divOverlayWrapper.Controls.Add(div);
        }
        // ScriptManager's RegisterStartupScript also works in partial postbacks, so the modal
        // opens after an update-panel refresh.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myOverlayModal", "$('#modOverlay').modal();", true);
        return;
    }
    /// <summary>
    /// Service-desk mode. It binds all the lookups again, the same way as Page_Load's first load,
    /// then hides the project, type, category, status, assignee, priority and due-date inputs and
    /// the due-date label.
    /// </summary>
    private void LoadServiceDesk()
    {
        lblTaskResult.Text = "";
        lblTaskResult.Visible = false;
        BindCustomers();
        BindTaskCategory();
        BindTaskType();
        BindFilterTaskType();
        BindProject();
        BindUser();
        BindTaskStatus();
        BindTaskPriority();
        ddTaskProject.Visible = false;
        ddTaskType.Visible = false;
        ddTaskCategory.Visible = false;
        ddTaskStatus.Visible = false;
        ddTaskAssignee.Visible = false;
        ddTaskPriority.Visible = false;
        txtTaskDueDate.Visible = false;
        lblvTaskDueDate.Visible = false;
        return;
    }
    /// <summary>
    /// Removes the listed tools from the description editor. The tools file is loaded first so its
    /// tools exist in edfDescription.Tools before removal. Each group is searched for each name,
    /// and names a group lacks are skipped.
    /// </summary>
    public void RemoveEditorButtons()
    {
        edfDescription.EnsureToolsFileLoaded();
        // The tool names are split on ','. char.Parse(",") yields that single character.
        string[] toolsToRemove = "Print,SelectAll,Cut,Copy,Paste,ImageManager,DocumentManager,FlashManager,MediaManager,TemplateManager,LinkManager,Unlink,Superscript,Subscript,InsertGroupbox,InsertHorizontalRule,InsertDate,InsertTime,FormatCodeBlock,AbsolutePosition,InsertFormElement,InsertSnippet,ImageMapDialog,InsertCustomLink,ConvertToLower,ConvertToUpper,ModuleManager,ToggleScreenMode,AboutDialog".Split(char.Parse(","));
        for (int i = 0; i < toolsToRemove.Length; i++)
        {
            string toolName = toolsToRemove[i];
            foreach (Telerik.Web.UI.EditorToolGroup group in edfDescription.Tools)
            {
                Telerik.Web.UI.EditorTool tool = group.FindTool(toolName);
                if (tool == null)
                    continue;
                group.Tools.Remove(tool);
            }
        }

    }
    #endregion

    #region "CONTROL METHODS"
    /// <summary>
    /// Users without a session go to /home. On the first request, all lookups are bound before any
    /// panel is filled: customers first, since BindProject and BindGrid read the customer filter,
    /// and users before the form, which defaults to the signed-in user. A surface item id left in
    /// Session opens its job card in the form and is then removed, so it applies once. Every
    /// request ends with the service-desk binding (when enabled) and showing the active panel.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!verifySession("user"))
                Response.Redirect("/home", false);
            else
            {
                var activePanel = ActivePanel;
                if (!IsPostBack)
                {
                    RemoveEditorButtons();
                    lblTaskResult.Text = "";
                    lblTaskResult.Visible = false;
                    BindCustomers();
                    BindTaskCategory();
                    BindTaskType();
                    BindFilterTaskType();
                    BindProject();
                    BindUser();
                    BindTaskStatus();
                    BindTaskPriority();
                    // Another page can hand over a surface item through Session.
                    // SetSurfaceItemJobCard turns it into the task to edit, the form panel is
                    // chosen, and the local copy of activePanel is refreshed to match.
                    if (verifySession("SaveSurfaceActionItemId"))
                    {
                        var itemId = int.Parse(Session["SaveSurfaceActionItemId"].ToString());
                        Task = framework_business.xSurfaceCustomAction.SetSurfaceItemJobCard(itemId);
                        ActivePanel = "Form";
                        activePanel = ActivePanel;
                        disposeSession("SaveSurfaceActionItemId");
                    }
                    // Only Form, View and Grid are filled here; the History panel is reached only
                    // through btnTaskLog_Click.
                    if (activePanel == "Form")
                        PopulateTaskForm(Task);
                    else if (activePanel == "View")
                        PopulateTaskView(Task);
                    else if (activePanel == "Grid")
                        BindGrid();

                    if (verifySession("user"))
                    {
                        // The Projects link is shown only to users flagged isSetup.
                        if (((oUser)Session["user"]).isSetup == true)
                            lnkProjects.Visible = true;
                        else
                            lnkProjects.Visible = false;
                    }
                    else
                        lnkProjects.Visible = false;
                }
                if (ServiceDesk)
                    LoadServiceDesk();
                TogglePanels(activePanel);
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkProjects_Click(object sender, EventArgs e)
    {
        try
        {
            // The relative URL resolves against the current request's path.
            Response.Redirect("Admin_Projects.aspx", false);
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Choosing the SERVICEDESK category selects the ESCALATE status and the priority with value
    /// "7", and locks the assignee and due date. The type list is bound again either way, always
    /// with JOBCARDS types.
    /// </summary>
    protected void ddTaskCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Convert.ToInt32(ddTaskCategory.SelectedValue) == ((int)TaskCategory.SERVICEDESK))
        {
            ddTaskStatus.ClearSelection();
            if (ddTaskStatus.Items.FindByValue(((int)TaskStatus.ESCALATE).ToString()) != null)
                ddTaskStatus.Items.FindByValue(((int)TaskStatus.ESCALATE).ToString()).Selected = true;
            ddTaskPriority.ClearSelection();
            if (ddTaskPriority.Items.FindByValue("7") != null)
                ddTaskPriority.Items.FindByValue("7").Selected = true;
            ddTaskAssignee.Enabled = false;
            txtTaskDueDate.Enabled = false;
        }
        BindTaskType();
    }
    /// <summary>
    /// Saves the form. SaveFormValues builds the task and history, and a recorded redirect means it
    /// failed, so nothing is written. A new task is inserted first so its id can go on the history
    /// row. An existing task is updated in place and a history row holding its previous state is
    /// added. Task is then replaced with the saved one, so later uploads and notes attach to it and
    /// the form now counts as an existing task. The email is sent last.
    /// </summary>
    protected void btnSaveTask_Click(object sender, EventArgs e)
    {
        try
        {
            var usr = new oUser();
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No login detected. Operation aborted.');", true);
                return;
            }
            oTask task = null;
            oTaskHistory history = null;
            SaveFormValues(out task, out history, usr);
            // Response.Redirect(url, false) sets RedirectLocation, so a non-null value here means
            // SaveFormValues already handled an error.
            if (Response.RedirectLocation != null)
                return;
            if (Task == null || Task.recId <= 0)
            {
                task.recId = xData.SaveTyped("recId", typeof(oTask), task, "pal_", true);
                history.taskId = task.recId;
                history.recId = xData.SaveTyped("recId", typeof(oTaskHistory), history, "pal_", true);
            }
            else
            {
                task.recId = Task.recId;
                xData.UpdateTyped("recId", task.recId.ToString(), typeof(oTask), task, "pal_", true);
                history.recId = xData.SaveTyped("recId", typeof(oTaskHistory), history, "pal_", true);
            }
            txtTaskNumber.Text = task.taskNumber;
            lblTaskResult.Text = "The task has been saved.";
            lblTaskResult.Visible = true;
            Task = task;
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            BindAttachments(task.recId, divfTaskAttachments);
            divfFiles.Visible = true;
            // Re-renders the upTask update panel so the new number, message and attachments show
            // in a partial postback.
            upTask.Update();
            SendEmail(task);
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// On the overlay route, the canvas and the snapshot to reopen are passed through Session and
    /// the user goes back to the overlay page. A saved task sends its own snapshot id as a string,
    /// otherwise SnapshotId goes as an int, so the overlay page has to accept either. Off the
    /// overlay route, the grid is shown again.
    /// </summary>
    protected void btnCancelTask_Click(object sender, EventArgs e)
    {
        if (GetRoutedData("canvas-title") == "overlay")
        {
            Session["overlayCanvasId"] = CanvasId;
            if (Task != null && Task.taskSnapshotId != 0 && Task.recId > 0)
                Session["newTaskReload"] = Task.taskSnapshotId.ToString();
            else
                Session["newTaskReload"] = SnapshotId;
            Response.Redirect("/pages/overlay", false);
            return;
        }
        lblTaskResult.Text = "";
        lblTaskResult.Visible = false;
        ActivePanel = "Grid";
        LoadPage();
    }
    /// <summary>
    /// Switches from the view to the edit form; LoadPage fills it from Task.
    /// </summary>
    protected void btnEditTaskView_Click(object sender, EventArgs e)
    {
        try
        {
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Same routing as btnCancelTask_Click: back to the overlay with its canvas and snapshot, or
    /// back to the grid.
    /// </summary>
    protected void btnCloseTaskView_Click(object sender, EventArgs e)
    {
        if (GetRoutedData("canvas-title") == "overlay")
        {
            Session["overlayCanvasId"] = CanvasId;
            if (Task != null && Task.taskSnapshotId != 0 && Task.recId > 0)
                Session["newTaskReload"] = Task.taskSnapshotId.ToString();
            else
                Session["newTaskReload"] = SnapshotId;
            Response.Redirect("/pages/overlay", false);
            return;
        }
        lblTaskResult.Text = "";
        lblTaskResult.Visible = false;
        ActivePanel = "Grid";
        LoadPage();
    }
    /// <summary>
    /// The clicked link's CommandArgument holds the task's recId. The task is loaded (an id with no
    /// row throws at [0] and ends at /error), and its canvas and snapshot data are copied into the
    /// view-state properties, so a later save through SaveFormValues keeps them.
    /// </summary>
    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var id = int.Parse(((LinkButton)sender).CommandArgument);
                var task = (oTask)xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", id.ToString(), "", "pal_", true)[0];
                Task = task;
                CanvasId = task.canvasId;
                SnapshotId = task.taskSnapshotId;
                SnapshotX = task.taskSnapshotPosX;
                SnapshotY = task.taskSnapshotPosY;
                ActivePanel = "View";
                LoadPage();
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clears the task and all snapshot data, so the form shows defaults and the next save inserts
    /// a new task with canvas and snapshot set to 0.
    /// </summary>
    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            Task = null;
            CanvasId = 0;
            SnapshotId = 0;
            SnapshotX = 0;
            SnapshotY = 0;
            ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Returns from the history list to the read-only view of the same Task.
    /// </summary>
    protected void btnTaskHistoryBack_Click(object sender, EventArgs e)
    {
        try
        {
            ActivePanel = "View";
            LoadPage();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the history panel; BindHistoryGrid needs Task to be set.
    /// </summary>
    protected void btnTaskLog_Click(object sender, EventArgs e)
    {
        try
        {
            ActivePanel = "History";
            LoadPage();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Changing any grid filter rebinds the grid with all filters applied together.
    /// </summary>
    protected void ddFilterAssignee_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the upload modal. On the overlay route it also calls the page's
    /// ResetTaskModalScrollPosition script.
    /// </summary>
    protected void btnfAddFile_Click(object sender, EventArgs e)
    {
        if (GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ", true);
    }
    /// <summary>
    /// Runs when the upload modal is closed. Attachments and notes are rendered again into
    /// whichever panel is active. On the overlay route the modal is hidden; elsewhere the backdrop
    /// and the body's modal-open class are removed. If any upload in this batch set the view-state
    /// flag, one email is sent and the flag cleared, so several files give a single mail.
    /// </summary>
    protected void btnCloseFileModal_Click(object sender, EventArgs e)
    {
        if (Task == null)
        {
            Response.Redirect("/home", false);
            return;
        }
        if (ActivePanel == "View")
            BindAttachments(Task.recId, divvTaskAttachments);
        else
            BindAttachments(Task.recId, divfTaskAttachments);
        if (ActivePanel == "View")
            BindNotes(Task.recId, divvTaskNotes);
        else
            BindNotes(Task.recId, divfTaskNotes);
        if (GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('#modAddFile').modal('hide');", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
        if (this.ViewState["AttachmentAdded"] != null)
        {
            if (this.ViewState["AttachmentAdded"].ToString() == "SendMail")
            {
                SendEmail(Task);
                this.ViewState["AttachmentAdded"] = null;
            }
        }
    }
    /// <summary>
    /// Runs once for each uploaded file. A session user and a Task are required. The file is
    /// attached to the task's newest history row (highest changeNum) and stored under
    /// "task/&lt;taskId&gt;". The stored name is the history id, "_", 9 random characters, then the
    /// original extension. For example, history 57 and "Report.pdf" give display name "Report" and
    /// a file such as "57_k3j9x2m1q.pdf" under the file folder.
    /// </summary>
    protected void radUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        var attachment = new oAttachment();
        try
        {
            var usr = new oUser();
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            if (Task == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            var histlList = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", Task.recId.ToString(), "changeNum DESC", "pal_", true);
            if (histlList == null || histlList.Count <= 0)
                throw new Exception("No history records have been logged for task " + Task.recId + ".");
            var entityId = ((oTaskHistory)histlList[0]).recId;
            attachment.entityId = entityId;
            attachment.moduleId = (int)Final.REF_TASK_LOGS;
            // The MIME type decides the kind: "image/..." counts as an image, anything else as a
            // file. BindAttachments uses this to pick the folder when it builds the link.
            attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)AttachmentType.IMAGE : (int)AttachmentType.FILE;
            attachment.folderName = "task/" + Task.recId;
            var userId = usr.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = DateTime.Now;
            }
            attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
            attachment.fileName = attachment.entityId + "_" + RandomString(9, true) + Path.GetExtension(e.File.FileName);
            var targetFolder = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            var thumbFolder = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            var tempFolder = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            var fileFolder = Server.MapPath("~/upload/" + attachment.folderName + "/file/");
            // Each of the four folders is passed to validateFolder before anything is written into
            // them.
            validateFolder(targetFolder);
            validateFolder(thumbFolder);
            validateFolder(tempFolder);
            validateFolder(fileFolder);
            // The WebAddy setting is stored as sourcePath, so links to the attachment are absolute
            // and GetFileTypeImage returns the default icon for them.
            attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
            if (attachment.typeId == ((int)AttachmentType.IMAGE))
            {
                // An image is saved to temp first. The two resize helpers then write the thumbnail
                // and the displayed copy from that temp file into the thumb and image folders.
                e.File.SaveAs(tempFolder + attachment.fileName);
                ResizeCropImagePrecise(tempFolder + attachment.fileName, thumbFolder, attachment.fileName, 383, 264, false);
                ResizeImage(tempFolder + attachment.fileName, targetFolder, attachment.fileName, 400, true, true);
            }
            else
                e.File.SaveAs(fileFolder + attachment.fileName);
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", true);
                disposeSession("Attachment");
            }
            else
            {
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", true);
            }
            // Tells btnCloseFileModal_Click to send one notification email when the modal closes.
            ViewState["AttachmentAdded"] = "SendMail";
        }
        catch (Exception ex)
        {
            HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Prepares the add-note modal. The note type's custom label is found by the category text of
    /// whichever panel is visible; with several matches, the last one wins. A "Viability" label
    /// shows a four-level rating list. The editor is cleared and the pending note forgotten, so the
    /// next upload or save starts a new note.
    /// </summary>
    protected void btnfAddNotes_Click(object sender, EventArgs e)
    {
        lblNoteTypeCustom.Text = string.Empty;
        if (pnlTaskView.Visible)
        {
            foreach (oNoteType noteType in xData.GetTypedByCriteriaSpecific("recId", typeof(oNoteType), "noteType", lblvTaskCategory.Text, "", "pal_", false))
            {
                lblNoteTypeCustom.Text = noteType.customItem;
            }
        }
        if (pnlTaskForm.Visible)
        {
            foreach (oNoteType noteType in xData.GetTypedByCriteriaSpecific("recId", typeof(oNoteType), "noteType", ddTaskCategory.SelectedItem.Text, "", "pal_", false))
            {
                lblNoteTypeCustom.Text = noteType.customItem;
            }
        }
        if (lblNoteTypeCustom.Text == "Viability")
        {
            divNoteCustom.Visible = true;
            ddNoteCustom.Items.Clear();
            ddNoteCustom.Items.Add(new ListItem("Excellent"));
            ddNoteCustom.Items.Add(new ListItem("High"));
            ddNoteCustom.Items.Add(new ListItem("Medium"));
            ddNoteCustom.Items.Add(new ListItem("Low"));
        }
        else
            divNoteCustom.Visible = false;

        radNewNote.Content = "";
        ViewState["newNote"] = null;
        if (GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal();", true);
    }
    /// <summary>
    /// Runs for each file uploaded in the note modal. The first file creates and saves the note
    /// from the editor's current text on the task's newest history row, and keeps it in view state.
    /// Later files in the same batch attach to that same note. Files are stored under
    /// "note/&lt;taskId&gt;" against the note's id (module REF_NOTE), which is where BindNotes
    /// looks for them.
    /// </summary>
    protected void radUploadNotes_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        var attachment = new oAttachment();
        try
        {
            if (Task == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            var usr = new oUser();
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            var note = new oNote();
            if (ViewState["newNote"] == null)
            {
                var histlList = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", Task.recId.ToString(), "changeNum DESC", "pal_", true);
                if (histlList == null || histlList.Count <= 0)
                    throw new Exception("No history records have been logged for task " + Task.recId + ".");
                var entityId = ((oTaskHistory)histlList[0]).recId;
                note.caption = radNewNote.Content;
                note.dateSaved = DateTime.Now;
                note.entityId = entityId;
                note.isActive = true;
                note.moduleId = (int)Final.REF_TASK_LOGS;
                note.title = usr.name + " (" + fixDate(DateTime.Now) + ")";
                // The type is 9 when the category text is "Ideas" and 3 otherwise. The text comes
                // from the form's dropdown or the view's label, depending on which panel is
                // visible.
                if ((pnlTaskForm.Visible ? ddTaskCategory.SelectedItem.Text : lblvTaskCategory.Text) == "Ideas")
                    note.typeId = 9;
                else
                    note.typeId = 3;
                note.userIdSaved = usr.recId;
                if (divNoteCustom.Visible && ddNoteCustom.SelectedItem != null)
                    note.customValue = ddNoteCustom.SelectedItem.Text;
                note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", true);
                ViewState["newNote"] = note;
            }
            else
                note = ((oNote)ViewState["newNote"]);
            attachment.entityId = note.recId;
            attachment.moduleId = (int)Final.REF_NOTE;
            attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)AttachmentType.IMAGE : (int)AttachmentType.FILE;
            attachment.folderName = "note/" + Task.recId;
            var userId = usr.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = DateTime.Now;
            }
            attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
            attachment.fileName = attachment.entityId + "_" + RandomString(9, true) + Path.GetExtension(e.File.FileName);
            var targetFolder = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            var thumbFolder = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            var tempFolder = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            var fileFolder = Server.MapPath("~/upload/" + attachment.folderName + "/file/");
            validateFolder(targetFolder);
            validateFolder(thumbFolder);
            validateFolder(tempFolder);
            validateFolder(fileFolder);
            attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
            if (attachment.typeId == ((int)AttachmentType.IMAGE))
            {
                e.File.SaveAs(tempFolder + attachment.fileName);
                ResizeCropImagePrecise(tempFolder + attachment.fileName, thumbFolder, attachment.fileName, 383, 264, false);
                ResizeImage(tempFolder + attachment.fileName, targetFolder, attachment.fileName, 400, true, true);
            }
            else
                e.File.SaveAs(fileFolder + attachment.fileName);
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", true);
                disposeSession("Attachment");
            }
            else
            {
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", true);
            }
        }
        catch (Exception ex)
        {
            HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Finishes the add-note modal. If no upload created the note yet, it is created here with the
    /// same fields as in radUploadNotes_FileUploaded. If an upload already saved it, the pending
    /// note is only cleared. Either way attachments and notes are rendered again into the active
    /// panel and an email goes out.
    /// </summary>
    protected void btnSaveNote_Click(object sender, EventArgs e)
    {
        try
        {
            var usr = new oUser();
            if (Task == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            if (verifySession("user"))
                usr = (oUser)Session["user"];
            else
            {
                Response.Redirect("/home", false);
                return;
            }
            if (ViewState["newNote"] == null)
            {
                var histlList = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", Task.recId.ToString(), "changeNum DESC", "pal_", true);
                if (histlList == null || histlList.Count <= 0)
                    throw new Exception("No history records have been logged for task " + Task.recId + ".");
                var entityId = ((oTaskHistory)histlList[0]).recId;
                var note = new oNote();
                note.caption = radNewNote.Content;
                note.dateSaved = DateTime.Now;
                note.entityId = entityId;
                note.isActive = true;
                note.moduleId = (int)Final.REF_TASK_LOGS;
                note.title = usr.name + " (" + fixDate(DateTime.Now) + ")";
                if ((pnlTaskForm.Visible ? ddTaskCategory.SelectedItem.Text : lblvTaskCategory.Text) == "Ideas")
                    note.typeId = 9;
                else
                    note.typeId = 3;
                note.userIdSaved = usr.recId;
                if (divNoteCustom.Visible && ddNoteCustom.SelectedItem != null)
                    note.customValue = ddNoteCustom.SelectedItem.Text;
                note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", true);
            }
            else
                ViewState["newNote"] = null;
            if (ActivePanel == "View")
                BindAttachments(Task.recId, divvTaskAttachments);
            else
                BindAttachments(Task.recId, divfTaskAttachments);
            if (ActivePanel == "View")
                BindNotes(Task.recId, divvTaskNotes);
            else
                BindNotes(Task.recId, divfTaskNotes);
            SendEmail(Task);
            if (GetRoutedData("canvas-title") != "overlay")
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalSave", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
        }
        catch (Exception ex)
        {
            HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Closes the note modal without saving anything new. A note already created by an upload
    /// stays, and the pending note is cleared the next time btnfAddNotes_Click runs.
    /// </summary>
    protected void btnCancelNote_Click(object sender, EventArgs e)
    {
        if (Task == null)
        {
            Response.Redirect("/home", false);
            return;
        }
        if (ActivePanel == "View")
            BindAttachments(Task.recId, divvTaskAttachments);
        else
            BindAttachments(Task.recId, divfTaskAttachments);
        if (ActivePanel == "View")
            BindNotes(Task.recId, divvTaskNotes);
        else
            BindNotes(Task.recId, divfTaskNotes);
        if (GetRoutedData("canvas-title") != "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalClose", "$('.modal-backdrop').remove();$('body').removeClass('modal-open');", true);
    }
    /// <summary>
    /// Changing any grid filter rebinds the grid with all filters applied together.
    /// </summary>
    protected void ddFilterInitiator_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Projects are bound again for the new customer before the grid, because BindGrid reads the
    /// project filter.
    /// </summary>
    protected void ddFilterCustomer_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindProject();
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Changing any grid filter rebinds the grid with all filters applied together.
    /// </summary>
    protected void ddFilterProject_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Changing any grid filter rebinds the grid with all filters applied together.
    /// </summary>
    protected void ddFilterType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Changing any grid filter rebinds the grid with all filters applied together.
    /// </summary>
    protected void ddFilterStatus_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The view panel's snapshot button opens the same overlay as the form's. LoadTaskOverlayPopup
    /// throws on a missing task or snapshot, and this catch handles it.
    /// </summary>
    protected void btnvTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            LoadTaskOverlayPopup();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The form panel's snapshot button opens the same overlay as the view's. LoadTaskOverlayPopup
    /// throws on a missing task or snapshot, and this catch handles it.
    /// </summary>
    protected void btnfTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            LoadTaskOverlayPopup();
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Gives each grid row's status cell a background colour based on the status label's text.
    /// Header and footer rows have ItemIndex -1 and are skipped.
    /// </summary>
    protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            if (e.Item.ItemIndex == -1)
                return;
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var tdStatus = (HtmlTableCell)e.Item.FindControl("tdStatus");
                if (tdStatus != null)
                {
                    var lblStatus = (Label)tdStatus.FindControl("lblStatus");
                    if (lblStatus != null)
                    {
                        // Spaces are removed and the text upper-cased so display text matches the
                        // enum names. For example, "Work In Progress" becomes WORKINPROGRESS. A
                        // status with no match keeps the default background.
                        var status = lblStatus.Text.ToUpper().Replace(" ", "");
                        if (status == TaskStatus.NEW.ToString().ToUpper() || status == TaskStatus.PENDING.ToString().ToUpper())
                            tdStatus.BgColor = "#FC8D8D";
                        else if (status == TaskStatus.WORKINPROGRESS.ToString().ToUpper())
                            tdStatus.BgColor = "#FFFF73";
                        else if (status == TaskStatus.ONHOLD.ToString().ToUpper())
                            tdStatus.BgColor = "#FFBC03";
                        else if (status == TaskStatus.COMPLETE.ToString().ToUpper())
                            tdStatus.BgColor = "#8AD173";
                        else if (status == TaskStatus.CANCELLED.ToString().ToUpper())
                            tdStatus.BgColor = "#D1D1D1";
                        else if (status == TaskStatus.ESCALATE.ToString().ToUpper())
                            tdStatus.BgColor = "#5BC0DE";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true, true, false, null);
            Response.Redirect("/error", false);
        }
    }
    #endregion

}
