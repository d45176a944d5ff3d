using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The grid options (oSurfaceGridOptions) of the surface in session, in the surface designer's grid options modal. Its inputs
/// are named after the columns: chk + Column for the flags, dd + Column for the edit type and the access types (user types).
/// </summary>
public class controls_admin_surfaceGrids : UserControl
{
    protected Panel pnlResult;
    protected Label lblResult;

    private static PropertyInfo[] Columns
    {
        get { return typeof(oSurfaceGridOptions).GetProperties().Where(p => p.Name != "recId" && p.Name != "surfaceId").ToArray(); }
    }

    private Control Input(PropertyInfo p) { return FindControl((p.PropertyType == typeof(bool) ? "chk" : "dd") + char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1)); }

    /// <summary>Shows the options of the surface in session (the engine's defaults while it has none stored).</summary>
    public void ReloadControl()
    {
        pnlResult.Visible = false;
        oSurfaceGridOptions options = surfaceHandler.GridOptions(((oSurface)Session["surface"]).recId);
        foreach (PropertyInfo p in Columns)
        {
            Control input = Input(p);
            if (input is CheckBox)
                ((CheckBox)input).Checked = (bool)p.GetValue(options);
            else if (input is DropDownList)
            {
                DropDownList list = (DropDownList)input;
                if (p.Name.EndsWith("AccessType"))
                {
                    list.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);
                    list.DataTextField = "userType";
                    list.DataValueField = "recId";
                    list.DataBind();
                    list.Items.Insert(0, new ListItem("every user", "0"));
                }
                list.ClearSelection();
                if (list.Items.FindByValue(p.GetValue(options).ToString()) != null)
                    list.SelectedValue = p.GetValue(options).ToString();
            }
        }
    }

    protected void btnSaveGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            int surfaceId = ((oSurface)Session["surface"]).recId;
            oSurfaceGridOptions options = surfaceHandler.GridOptions(surfaceId);
            foreach (PropertyInfo p in Columns)
            {
                Control input = Input(p);
                if (input is CheckBox) p.SetValue(options, ((CheckBox)input).Checked);
                else if (input is DropDownList) p.SetValue(options, int.Parse(((DropDownList)input).SelectedValue));
            }
            if (options.recId > 0)
                xData.UpdateTyped("recId", options.recId.ToString(), typeof(oSurfaceGridOptions), options, "pal_", false);
            else
                xData.SaveTyped("recId", typeof(oSurfaceGridOptions), options, "pal_", false);
            // The generated grid and form take the actions the options allow.
            ISurfaceBase.BuildControl((oSurface)Session["surface"]);
            pnlResult.Visible = true;
            lblResult.Text = "the grid options were saved.";
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
