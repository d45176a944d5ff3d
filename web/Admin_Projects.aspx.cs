using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The projects admin that the job cards' "Projects" link (shown to setup users) redirects to: the setup customer's active job-card
/// projects, a new one numbered as the job cards number their default project (controls_module_jobcards.SaveNewProject), and a
/// project renamed or deactivated.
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
            controls_module_jobcards.SaveNewProject(new oProject { customerCode = CustomerCode, name = name, isActive = true, categoryId = (int)pNums.TaskCategory.JOBCARDS });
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
