using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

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
        if (canvas.name != "overlay") Session["overlayCanvasId"] = canvas.recId;
        foreach (oCanvasMetaData md in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId,isActive", canvas.recId + ",1", "sequence", "pal_", false))
        {
            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", md.moduleId.ToString(), "", "pal_", false))
            {
                Control control = LoadControl("~/controls/" + module.control);
                // A surface app on the canvas: the metadata row's entityId names the surface the engine shows.
                if (control is ISurfaceBase && md.moduleId == (int)pNums.Module.SURFACES)
                    foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", md.entityId.ToString(), "", "pal_", false)) ((ISurfaceBase)control).SurfaceApp = surface;
                // A report on the canvas: the metadata row's entityId names the report; each postback reloads it (after
                // the other screens' events) so that it shows what they changed.
                if (control is controls_module_report)
                {
                    foreach (oReport report in xData.GetTypedByCriteriaSpecific("recId", typeof(oReport), "recId", md.entityId.ToString(), "", "pal_", false)) ((controls_module_report)control).Report = report;
                    if (IsPostBack) control.PreRender += (s, ev) => ((IControlBase)s).ReloadControl();
                }
                control.ID = "module" + md.recId;
                plcCanvas.Controls.Add(control);
                if (control is controls_module_taskOverlay) HostOverlay((controls_module_taskOverlay)control);
            }
        }
    }

    /// <summary>
    /// The task overlay pins tasks on a screenshot of the canvas shown last (or the one the job cards return to):
    /// it gets that canvas and its screenshot "canvas{id}.png", taken afresh when the overlay opens.
    /// </summary>
    private void HostOverlay(controls_module_taskOverlay overlay)
    {
        if (!(Session["overlayCanvasId"] is int)) return;
        overlay.CanvasId = (int)Session["overlayCanvasId"];
        overlay.SnapshotName = "canvas" + overlay.CanvasId;
        if (IsPostBack) return;
        foreach (oCanvas c in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", overlay.CanvasId.ToString(), "", "pal_", false))
            utils.ConvertURLToImageFile(handler.ReturnConfigAppSetting("WebAddy") + "/pages/" + c.name, Server.MapPath("~/upload/tasks/" + overlay.SnapshotName + ".png"));
    }
}
