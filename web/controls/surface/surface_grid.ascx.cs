using System;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>The surface grid (&lt;name&gt;.ascx): binds its first page on load, pages and page sizes, saves rows edited in the row or grid.</summary>
public partial class controls_surface_surface_grid
{
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        try
        {
            // On the canvas the grid binds once; standing alone (the designer's preview) on every load.
            if (SurfaceApp != null && (!IsPostBack || Host == null))
                BindSurfaceGrid(0, 0);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    public override void ReloadControl(oSurfaceItem surfaceItem, bool isNew, bool isClone, bool readOnly)
    {
        int page;
        int.TryParse(txbPageNumber.Value, out page);
        BindSurfaceGrid(page, 0);
    }

    protected void lnkSurfacePage_Click(object sender, EventArgs e)
    {
        try
        {
            int page;
            int.TryParse(txbPageNumber.Value, out page);
            BindSurfaceGrid(page + int.Parse(((LinkButton)sender).CommandArgument), 0);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Edit in the row saves the row, edit in the grid every row (as a child grid's save does); the grid shows the values again.</summary>
    protected void lnkSaveRow_Click(object sender, EventArgs e)
    {
        try
        {
            SaveSurfaceGrid(rptSurfaceGrid, SurfaceApp.recId, SurfaceAppGridEditTypeId == (int)pNums.SurfaceGridEditType.Grid, int.Parse(((LinkButton)sender).CommandArgument));
            ReloadControl(null, false, false, false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkCancelRow_Click(object sender, EventArgs e)
    {
        try
        {
            ReloadControl(null, false, false, false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void ddSurfaceEntries_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindSurfaceGrid(0, 0);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
