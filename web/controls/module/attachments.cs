using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The master page's attachments: lists the active attachments (pal_Attachment) of the module and entity a screen puts in
/// Session["moduleId"] and ["entityId"] before it reloads this control.
/// </summary>
public class controls_module_attachments : UserControl, IControlBase
{
    protected Repeater rptAttachments;
    protected UpdatePanel upAttachments;

    public void ReloadControl()
    {
        try
        {
            rptAttachments.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oAttachment), "moduleId,entityId,isActive", Convert.ToString(Session["moduleId"]) + "," + Convert.ToString(Session["entityId"]) + ",1", "sequence", "pal_", false);
            rptAttachments.DataBind();
            upAttachments.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData()
    {
    }
}
