using System.Web.UI;

namespace framework_business
{
    /// <summary>A screen placed on a canvas page.</summary>
    public abstract class ICanvasBase : UserControl
    {
    }

    /// <summary>A control its host reloads, and asks to save its data.</summary>
    public interface IControlBase
    {
        void ReloadControl();
        void SaveControlData();
    }

    /// <summary>A control placed in a surface form by a field, loaded with and saving into that field's data.</summary>
    public interface ISurfaceControlBase
    {
        void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false);
        void SaveControlData(ref oSurfaceFieldData _surfaceFieldData);
    }
}
