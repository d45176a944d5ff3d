// Stands in for the Telerik RadScriptBlock: a plain container that renders its children (script and code blocks).
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadScriptBlock : Control
    {
    }
}

// The namespace the sales code imports; it uses nothing from it.
namespace Telerik.Web.UI.Widgets
{
    internal static class Unused
    {
    }
}
