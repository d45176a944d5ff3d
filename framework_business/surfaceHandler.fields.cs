using System.Linq;

namespace framework_business
{
    /// <summary>The generated form's field controls (ControlLinker fields) and its field notes links.</summary>
    public static partial class surfaceHandler
    {
        private partial class Builder
        {
            /// <summary>The module a ControlLinker field names by its controlledValue (the last match, as the form reads it).</summary>
            private static oModule Module(oSurfaceField f)
            {
                return xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", f.controlledValue, "", "pal_", false).Cast<oModule>().LastOrDefault(m => m.control != "");
            }

            /// <summary>The form's Register directives: one tag per module its ControlLinker fields place (field:m{moduleId}).</summary>
            private string Registers()
            {
                return string.Concat(fields.Where(f => f.surfaceFieldTypeId == (int)pFieldType.RelationalTargetStateListControl).Select(Module).Where(m => m != null).GroupBy(m => m.recId)
                    .Select(m => "<%@ Register TagPrefix=\"field\" TagName=\"m" + m.Key + "\" Src=\"~/controls/" + m.First().control + "\" %>"));
            }

            /// <summary>
            /// A ControlLinker field's control: its module's user control with ID objectName + field name (the ID the form fills
            /// and saves it by). The gallery reaches its form 8 parents up, so the control sits in PlaceHolders (which render
            /// nothing) up to that depth: below its field wrapper, each group (and the UpdatePanel of a group holding a child
            /// grid) and tab, pnlSurfaceForm, the form's UpdatePanel and its template container.
            /// </summary>
            private string LinkedControl(oSurfaceField f)
            {
                oModule module = Module(f);
                if (module == null)
                    return "";
                int depth = 5;
                for (oSurfaceField p = fields.FirstOrDefault(x => x.recId == f.parentId); p != null; p = fields.FirstOrDefault(x => x.recId == p.parentId))
                    depth += p.surfaceFieldTypeId != (int)pFieldType.Tab && fields.Any(c => c.parentId == p.recId && c.surfaceFieldTypeId == (int)pFieldType.Grid) ? 3 : 1;
                string control = "<field:m" + module.recId + " ID=\"" + module.objectName + f.surfaceFieldName + "\" runat=\"server\" />";
                for (; depth < 8; depth++)
                    control = "<asp:PlaceHolder runat=\"server\">" + control + "</asp:PlaceHolder>";
                return control;
            }

            /// <summary>A form field's notes link (lnkNote_{fieldId}): the form opens the field's notes in its notes modal.</summary>
            private static string NoteLink(oSurfaceField f)
            {
                return "<asp:LinkButton ID=\"lnkNote_" + f.recId + "\" runat=\"server\" OnClick=\"btnNotes_Click\" CausesValidation=\"false\" ToolTip=\"notes\"><i class=\"fa fa-sticky-note-o\"></i></asp:LinkButton> ";
            }
        }
    }
}
