using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The projects admin that the job cards' "Projects" link (shown to setup users) redirects to: the setup customer's active job-card
/// projects, a new one numbered as the job cards number their default project (its code the first four letters of its name,
/// upper-cased, and the customer's next number of that prefix), and a project renamed or deactivated.
/// </summary>
public class admin_projects_page : Page
{
    protected Repeater rptProjects;
    protected TextBox txtProjectName;

    private static string CustomerCode { get { return handler.ReturnSetup(false).code; } }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            oUser user = Session["user"] as oUser;
            if (user == null || !user.isSetup)
                Response.Redirect("/home", false);
            else if (!IsPostBack)
                BindProjects();
        }
        catch (Exception ex)
        {
            exception.HandleException("projects:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindProjects()
    {
        rptProjects.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oProject), "isActive,customerCode,categoryId", "1," + CustomerCode + "," + (int)pNums.TaskCategory.JOBCARDS, "projectCode", "pal_", true);
        rptProjects.DataBind();
    }

    protected void btnAddProject_Click(object sender, EventArgs e)
    {
        try
        {
            string name = txtProjectName.Text.Trim();
            if (name.Length < 3)
                return;
            oProject project = new oProject { customerCode = CustomerCode, name = name, isActive = true, categoryId = (int)pNums.TaskCategory.JOBCARDS, dateCreated = DateTime.Now };
            string prefix = (name.Length > 3 ? name.Substring(0, 4) : name).ToUpper();
            oProjectNumber number = xData.GetTypedByCriteriaSpecific("recId", typeof(oProjectNumber), "custCode,prefix", project.customerCode + "," + prefix, "prefix", "pal_", true).Cast<oProjectNumber>().FirstOrDefault()
                ?? new oProjectNumber { custCode = project.customerCode, prefix = prefix };
            number.lastNumberUsed++;
            project.projectCode = prefix + "-" + number.lastNumberUsed;
            if (xData.SaveTyped("recId", typeof(oProject), project, "pal_", true) > 0)
            {
                if (number.recId > 0)
                    xData.UpdateTyped("recId", number.recId.ToString(), typeof(oProjectNumber), number, "pal_", true);
                else
                    xData.SaveTyped("recId", typeof(oProjectNumber), number, "pal_", true);
            }
            txtProjectName.Text = "";
            BindProjects();
        }
        catch (Exception ex)
        {
            exception.HandleException("projects:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A row's Rename takes the name in its box (one shorter than the job cards' three-letter prefix is ignored, as on add); Deactivate takes the project off the list.</summary>
    protected void rptProjects_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        try
        {
            foreach (oProject project in xData.GetTypedByCriteriaSpecific("recId", typeof(oProject), "recId,customerCode", e.CommandArgument + "," + CustomerCode, "", "pal_", true))
            {
                string name = ((TextBox)e.Item.FindControl("txtName")).Text.Trim();
                if (e.CommandName == "Rename" && name.Length >= 3)
                    project.name = name;
                else if (e.CommandName == "Deactivate")
                    project.isActive = false;
                xData.UpdateTyped("recId", project.recId.ToString(), typeof(oProject), project, "pal_", true);
            }
            BindProjects();
        }
        catch (Exception ex)
        {
            exception.HandleException("projects:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
