using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>
/// A canvas: the page for the route's canvas-title (or the canvas a route names) holding the module
/// control of each of its active metadata rows, in sequence.
/// </summary>
public class canvas_page : Page
{
    protected PlaceHolder plcCanvas;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        object title;
        if (!RouteData.Values.TryGetValue("canvas-title", out title)) RouteData.DataTokens.TryGetValue("canvas", out title);
        oCanvas canvas = null;
        foreach (oCanvas c in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name,isActive", Convert.ToString(title) + ",1", "", "pal_", false))
        {
            canvas = c;
            break;
        }
        if (canvas == null)
        {
            Response.StatusCode = 404;
            plcCanvas.Controls.Add(new LiteralControl("<h3>Page not found</h3>"));
            return;
        }
        Title = canvas.display;
        foreach (oCanvasMetaData md in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId,isActive", canvas.recId + ",1", "sequence", "pal_", false))
        {
            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", md.moduleId.ToString(), "", "pal_", false))
            {
                Control control = LoadControl("~/controls/" + module.control);
                // A surface app on the canvas: the metadata row's entityId names the surface the engine shows.
                if (control is ISurfaceBase && md.moduleId == (int)pNums.Module.SURFACES)
                    foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", md.entityId.ToString(), "", "pal_", false)) ((ISurfaceBase)control).SurfaceApp = surface;
                control.ID = "module" + md.recId;
                plcCanvas.Controls.Add(control);
            }
        }
    }
}
