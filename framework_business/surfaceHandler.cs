/*
 * Generates a surface's three user-control files from a template and then rebuilds the surface's
 * query table. BuildSurfaceAppTemplate splits the template into named sections and builds one
 * Builder per call. The Builder reads the surface's active fields and grid options once, in its
 * constructor, and turns them into token strings. Its Fill method then substitutes those tokens
 * into each section. Layout, Group and ChildGrid recurse through the field tree by parentId.
 * Control, Items and Reason share the Builder's per-category lookup cache, so each category is
 * queried at most once per build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using framework_library;

namespace framework_business
{
    /// <summary>Field types by the role the surface form gives them: the recIds of pal_SurfaceFieldType (pNums.FieldType).</summary>
    public enum pFieldType
    {
        /// <summary>
        /// Each member equals the pNums.FieldType value it names, so a field's surfaceFieldTypeId
        /// can be compared with or cast to either enum. For example, Checkbox is 30 and Label is
        /// 29.
        /// </summary>
        Tab = (int)pNums.FieldType.Tab,
        Accordian = (int)pNums.FieldType.Group,
        AccordianGroup = (int)pNums.FieldType.Sketch,
        Label = (int)pNums.FieldType.LabelSource,
        Text = (int)pNums.FieldType.Text,
        NumericInput = (int)pNums.FieldType.Integer,
        NumericDecimalInput = (int)pNums.FieldType.Decimal,
        Picklist = (int)pNums.FieldType.ComboBox,
        MultiChecklist = (int)pNums.FieldType.MultiSelect,
        DateInput = (int)pNums.FieldType.Date,
        Checkbox = (int)pNums.FieldType.Checkbox,
        RadioButton = (int)pNums.FieldType.RadioButton,
        LimitedTextInput = (int)pNums.FieldType.Char,
        CalculatedInput = (int)pNums.FieldType.Computed,
        CheckBoxListInput = (int)pNums.FieldType.CheckboxList,
        RelationalSource = (int)pNums.FieldType.Surface,
        RelationalTargetStateListControl = (int)pNums.FieldType.ControlLinker,
        Image = (int)pNums.FieldType.Image,
        Grid = (int)pNums.FieldType.Grid,
        /// <summary>An address of numbered lines (no pNums.FieldType names it; row 33 of pal_SurfaceFieldType).</summary>
        AddressInput = 33
    }

    /// <summary>Action types by the role the surface form gives them (pNums.ActionType).</summary>
    public enum pActionType
    {
        /// <summary>
        /// Numeric is 1, UniqueNumber is 3 and Decimal is 4, matching the pNums.ActionType rows
        /// they are cast from.
        /// </summary>
        Numeric = (int)pNums.ActionType.Text,
        UniqueNumber = (int)pNums.ActionType.Value,
        Decimal = (int)pNums.ActionType.Calc_Aggregation
    }

    /// <summary>
    /// Kinds of value rows (surfaceFieldLookupTypeId). Every row is an item's own value of its field and, by that field
    /// (surfaceLookupParentRecId), the source a lookup band reads, so both names share one value.
    /// </summary>
    public enum pFieldLookupType
    {
        /// <summary>
        /// Both names are 1. A switch over this enum can therefore carry only one of them as a case
        /// label, because C# rejects duplicate case constants.
        /// </summary>
        Parent = 1,
        Child = Parent
    }

    /// <summary>Date formats: the recIds of pal_SurfaceDateType (as oSurface.DateType).</summary>
    public enum pDateType
    {
        /// <summary>
        /// These numbers must match the pal_SurfaceDateType recIds that a surface's DateType holds.
        /// </summary>
        Date = 1,
        MonthYear = 2,
        Year = 3
    }

    /// <summary>User types the surface form names: staff users (pNums.UserType), data capturers fill in wizards.</summary>
    public enum pUserType
    {
        /// <summary>
        /// Basic is 2 and Internal is 3, taken from pNums.UserType.
        /// </summary>
        Basic = (int)pNums.UserType.SystemUser,
        Internal = (int)pNums.UserType.DataCaptureStaff
    }

    /// <summary>Field types the surface grid names: yes/no fields and the field an action note is kept under.</summary>
    public enum FieldType
    {
        /// <summary>
        /// boolType is 30 (Checkbox) and types_actionNote is 27 (ControlLinker).
        /// </summary>
        boolType = (int)pNums.FieldType.Checkbox,
        types_actionNote = (int)pNums.FieldType.ControlLinker
    }

    /// <summary>
    /// Writes a surface's controls from the SurfaceApp module's template: &lt;name&gt;.ascx (its grid),
    /// &lt;name&gt;_form.ascx and &lt;name&gt;_view.ascx, with one server control per field by field type,
    /// and rebuilds the surface's query table.
    /// </summary>
    public static partial class surfaceHandler
    {
        /// <summary>
        /// The template holds three sections ("&lt;%-- grid --%&gt;", "form", "view"); their tokens [display], [name], [registers], [headers], [cells],
        /// [links], [bulk], [fields], [view], [userlink] and [selfcompare] take the surface's markup. A surface whose form
        /// file exists is written again only when overwrite is set. The generated files inherit the engine classes
        /// directly (no code file): Mono's CodeFile build would declare the engine's controls again.
        /// </summary>
        public static void BuildSurfaceAppTemplate(oSurface surface, string templateControl, string targetFolder, bool overwrite)
        {
            // HttpContext.Current is only set during a request, so this method must run inside
            // one.
            HttpServerUtility server = HttpContext.Current.Server;
            string folder = server.MapPath(targetFolder);
            // The form file is written last, so its presence means the earlier writes of the grid
            // and view files completed. If a run fails partway, the next call without overwrite
            // still rebuilds all three files.
            if (!overwrite && File.Exists(Path.Combine(folder, surface.name + "_form.ascx")))
                return;
            // Because the pattern has a capture group, Regex.Split keeps the section names in the
            // result. "x<%-- grid --%> G<%-- form --%>F" splits to ["x", "grid", "G", "form",
            // "F"], and \s* strips the whitespace after each marker.
            string[] parts = Regex.Split(File.ReadAllText(server.MapPath(templateControl)), @"<%-- (grid|form|view) --%>\s*");
            Dictionary<string, string> sections = new Dictionary<string, string>();
            // Names sit at the odd indexes and bodies follow them; text before the first marker is
            // dropped. A repeated section name keeps its last body. A missing grid, form or view
            // section makes the lookups below throw KeyNotFoundException before that file is
            // written.
            for (int i = 1; i + 1 < parts.Length; i += 2)
                sections[parts[i]] = parts[i + 1];
            utils.validateFolder(folder);
            // The Builder computes every token once here, and the same values fill all three
            // sections.
            Builder builder = new Builder(surface);
            File.WriteAllText(Path.Combine(folder, surface.name + ".ascx"), builder.Fill(sections["grid"]));
            File.WriteAllText(Path.Combine(folder, surface.name + "_view.ascx"), builder.Fill(sections["view"]));
            File.WriteAllText(Path.Combine(folder, surface.name + "_form.ascx"), builder.Fill(sections["form"]));
            // The query table is rebuilt only after all three files are written, so a failed write
            // leaves it unchanged.
            xData.RebuildSurfaceQueryTable(surface.recId);
        }

        /// <summary>The active fields of a surface in sequence.</summary>
        public static List<oSurfaceField> Fields(int surfaceId)
        {
            // The column list and the value list are parallel comma-separated strings. For surface
            // 12 the values are "12,1", meaning surfaceId 12 and isActive 1. Rows are ordered by
            // sequence, which later fixes the order of fields within each parent.
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surfaceId + ",1", "sequence", "pal_", false).Cast<oSurfaceField>().ToList();
        }

        /// <summary>The grid options of a surface; a surface without a row allows every action in modal form edit.</summary>
        public static oSurfaceGridOptions GridOptions(int surfaceId)
        {
            // The first row returned is used; with an empty ordering, which of several rows comes
            // first is left to the query.
            foreach (oSurfaceGridOptions options in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surfaceId.ToString(), "", "pal_", false))
                return options;
            // The default also allows filtering. Its edit type is Modal, so it never turns on row
            // editing in the Builder.
            return new oSurfaceGridOptions { surfaceId = surfaceId, surfaceGridEditTypeId = (int)pNums.SurfaceGridEditType.Modal, allowEdit = true, allowView = true, allowRemove = true, allowClone = true, allowFilter = true };
        }

        private partial class Builder
        {
            /// <summary>
            /// Held so later steps can read the surface's id and name: ChildGrid uses recId in
            /// control IDs.
            /// </summary>
            private readonly oSurface surface;
            /// <summary>
            /// Every active field, hidden ones included. Layout and GridCell filter this list
            /// themselves.
            /// </summary>
            private readonly List<oSurfaceField> fields;
            /// <summary>
            /// Keyed by lookupCategory and filled lazily by Lookups, so each category is queried at
            /// most once per Builder.
            /// </summary>
            private readonly Dictionary<int, List<oSurfaceLookup>> lookups = new Dictionary<int, List<oSurfaceLookup>>();

            /// <summary>
            /// Maps each token, such as "[cells]", to its generated markup. Fill applies the
            /// entries in order.
            /// </summary>
            private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
            /// <summary>
            /// Set when the surface edits in the row or the grid. GridCell then emits an editor
            /// into every plain value cell.
            /// </summary>
            private readonly bool rowEdit;

            /// <summary>
            /// All queries and markup generation happen here, so Fill does nothing but string
            /// replacement.
            /// </summary>
            public Builder(oSurface surface)
            {
                this.surface = surface;
                fields = Fields(surface.recId);
                List<oSurfaceField> grid = GridColumns(fields);
                oSurfaceGridOptions options = GridOptions(surface.recId);
                StringBuilder links = new StringBuilder();
                // The edit link is always emitted so the grid always contains lnkEdit; allowEdit
                // only decides whether it is visible.
                links.Append(Link("lnkEdit", "lnkEdit_Click", "edit", "itemId", options.allowEdit ? "" : " Visible=\"false\""));
                if (options.allowEdit) links.Append(Link("btnViewEdit", "btnViewEdit_Click", "open", "itemId", ""));
                if (options.allowView) links.Append(Link("lnkView", "lnkView_Click", "view", "itemId", ""));
                if (options.allowClone) links.Append(Link("lnkClone", "lnkClone_Click", "clone", "itemId", ""));
                // The confirm() runs in the browser, and returning false cancels the postback.
                if (options.allowRemove) links.Append(Link("lnkRemove", "lnkRemove_Click", "remove", "itemId", " OnClientClick=\"return confirm('Remove this item?');\""));
                if (surface.linkUser) links.Append(Link("lnkUserLink", "lnkUserLink_Click", "user", "itemId", ""));
                // Edit in the row or the grid: the rows carry editors, as the child grids do, with their save and cancel links.
                rowEdit = options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Inline || options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Grid;
                // The save and cancel links start hidden and sit beside the row's editors. The
                // save link's ID matches the child grids' ID, but it is wired to lnkSaveRow_Click.
                if (rowEdit) links.Append(Link("lnkSaveRowChild", "lnkSaveRow_Click", "save", "itemId", " Visible=\"false\"") + Link("lnkCancelChild", "lnkCancelRow_Click", "cancel", "itemId", " Visible=\"false\""));
                // A template that holds a token missing from this dictionary keeps the token text
                // as written.
                tokens["[display]"] = Enc(surface.surface);
                tokens["[name]"] = surface.name;
                tokens["[registers]"] = Registers();
                tokens["[headers]"] = string.Concat(grid.Select(f => "<th>" + Enc(f.surfaceFieldDisplay) + "</th>"));
                // One cell per grid column, in the same order as the headers built on the line
                // above.
                tokens["[cells]"] = string.Concat(grid.Select(GridCell));
                tokens["[links]"] = links.ToString();
                // Bulk-update fields are wrapped without a validator, server id or note link. A
                // type for which Control returns "" still gets a label-only div here.
                tokens["[bulk]"] = string.Concat(fields.Where(f => f.enableBulkUpdate).Select(f => Wrap(f, Control(f), "", "")));
                // Layout starts at parentId 0, so only fields whose parent chain leads to 0 appear
                // on the form or view.
                tokens["[fields]"] = Layout(0, false);
                tokens["[view]"] = Layout(0, true);
                tokens["[userlink]"] = surface.linkUser ? "<div class=\"form-group\"><label>Linked user</label><asp:DropDownList ID=\"ddUserLink\" runat=\"server\" CssClass=\"form-control\" /></div>" : "";
                // A surface that links its items to users holds patients: its grid embeds the patient account enquiry, which a row's view loads.
                tokens["[enquiry]"] = surface.linkUser ? "<%@ Register TagPrefix=\"uc\" TagName=\"enquiry\" Src=\"~/controls/module/enquiry.ascx\" %><uc:enquiry ID=\"enquiryUC\" runat=\"server\" />" : "";
                // Its rows' user link opens the user-link control in the modal modUserLinks<name>.
                tokens["[userlinks]"] = surface.linkUser ? "<%@ Register TagPrefix=\"uc\" TagName=\"userLink\" Src=\"~/controls/module/userLink.ascx\" %><div class=\"modal fade\" id=\"modUserLinks" + surface.name
                    + "\"><div class=\"modal-dialog\"><div class=\"modal-content\"><div class=\"modal-body\"><uc:userLink ID=\"userLink\" runat=\"server\" /></div></div></div></div>" : "";
                // The self-compare links pass no argument, so they carry no CommandArgument
                // binding.
                tokens["[selfcompare]"] = surface.isComparable ? "<div class=\"form-inline\"><asp:DropDownList ID=\"ddlCompareSelf\" runat=\"server\" CssClass=\"form-control\" /> "
                    + Link("lnkEditSelf", "lnkEditCompare_Click", "edit", null, "") + Link("lnkCloneSelf", "lnkCloneCompare_Click", "clone", null, "") + "</div>" : "";
            }

            /// <summary>
            /// Replace substitutes every occurrence of each key in turn, so one token may appear
            /// many times in a section.
            /// </summary>
            public string Fill(string template)
            {
                foreach (KeyValuePair<string, string> token in tokens)
                    template = template.Replace(token.Key, token.Value);
                return template;
            }

            /// <summary>
            /// Only grid-flagged value fields become columns, ordered by gridSequence and then by
            /// sequence. For example, gridSequences 2, 1, 1 with sequences 5, 9, 3 give the order
            /// (1,3), (1,9), (2,5).
            /// </summary>
            private static List<oSurfaceField> GridColumns(List<oSurfaceField> all)
            {
                return all.Where(f => f.isGrid && xData.IsSurfaceValueField(f.surfaceFieldTypeId)).OrderBy(f => f.gridSequence).ThenBy(f => f.sequence).ToList();
            }

            /// <summary>The tabs, groups and fields under a parent, as form controls or as view labels.</summary>
            private string Layout(int parentId, bool view)
            {
                // Called recursively for tabs and groups; each call renders only the direct
                // children of parentId.
                StringBuilder sb = new StringBuilder();
                // The "v" or "f" prefix keeps tab IDs distinct between the view and the form, so
                // tab_vX and tab_fX can coexist.
                string p = view ? "v" : "f";
                // A hidden parent is filtered out here, so Layout is never called for its recId
                // and none of its descendants render.
                List<oSurfaceField> kids = fields.Where(f => f.parentId == parentId && !f.isHidden && !(view ? f.isHiddenFromView : f.isHiddenFromForm)).ToList();
                List<oSurfaceField> tabs = kids.Where(f => f.surfaceFieldTypeId == (int)pFieldType.Tab).ToList();
                // All tabs render first as one tab strip, before the parent's other children,
                // whatever their sequence.
                if (tabs.Count > 0)
                {
                    sb.Append("<ul class=\"nav nav-tabs\">");
                    // The first tab, by sequence, is marked active in both the strip and the
                    // panes.
                    for (int i = 0; i < tabs.Count; i++)
                        sb.AppendFormat("<li id=\"li_{0}{1}\" runat=\"server\"{2}><a href=\"#tab_{0}{1}\" data-toggle=\"tab\">{3}</a></li>", p, tabs[i].surfaceFieldName, i == 0 ? " class=\"active\"" : "", Enc(tabs[i].surfaceFieldDisplay));
                    sb.Append("</ul><div class=\"tab-content\">");
                    for (int i = 0; i < tabs.Count; i++)
                        sb.AppendFormat("<div id=\"tab_{0}{1}\" runat=\"server\" clientidmode=\"Static\" class=\"tab-pane{2}\">{3}</div>", p, tabs[i].surfaceFieldName, i == 0 ? " active" : "", Layout(tabs[i].recId, view));
                    sb.Append("</div>");
                }
                // The remaining children keep the sequence order of fields.
                foreach (oSurfaceField f in kids.Where(f => f.surfaceFieldTypeId != (int)pFieldType.Tab))
                {
                    // Both Group (2) and Sketch (21) type ids render as accordion panels.
                    if (f.surfaceFieldTypeId == (int)pFieldType.Accordian || f.surfaceFieldTypeId == (int)pFieldType.AccordianGroup)
                        sb.Append(Group(f, view));
                    else if (f.surfaceFieldTypeId == (int)pFieldType.Grid)
                        sb.Append(ChildGrid(f, view));
                    else if (view)
                        sb.Append(f.surfaceFieldTypeId == (int)pFieldType.Image ? Wrap(f, "<div id=\"v" + f.surfaceFieldName + "Div\" runat=\"server\" class=\"surface-image\"></div>", "", "")
                            : Wrap(f, f.surfaceFieldTypeId == (int)pFieldType.Label && f.relationalSurface == "static" ? Enc(f.relationalValues) : "<asp:Label ID=\"v" + f.surfaceFieldName + "\" runat=\"server\" />", "", ""));
                    else if (f.surfaceFieldTypeId == (int)pFieldType.RelationalTargetStateListControl)
                        sb.Append(Wrap(f, LinkedControl(f), "", "fld"));
                    else if (f.surfaceFieldTypeId == (int)pFieldType.Label)
                        sb.AppendFormat("<div id=\"srt{0}\" runat=\"server\" class=\"col-md-{1}\"><asp:Label ID=\"lbl{0}Label\" runat=\"server\" CssClass=\"control-label\" /> <asp:Label ID=\"lbl{0}Value\" runat=\"server\" /></div>", f.surfaceFieldName, Size(f));
                    else
                    {
                        // A type with no control here, such as Tab or Hyperlink, adds no wrapper
                        // div to the form.
                        string control = Control(f);
                        if (control != "")
                            sb.Append(Wrap(f, control, Validator(f), "fld"));
                    }
                }
                return sb.ToString();
            }

            /// <summary>A group (accordion panel); the groups holding child grids refresh in their own UpdatePanel.</summary>
            private string Group(oSurfaceField g, bool view)
            {
                // The inner markup is built first, recursing into the group's children, so the
                // UpdatePanel can wrap it.
                string n = g.surfaceFieldName, inner = Layout(g.recId, view);
                // Only direct children count, hidden ones included; a grid under a tab inside the
                // group does not trigger the UpdatePanel.
                if (fields.Any(f => f.parentId == g.recId && f.surfaceFieldTypeId == (int)pFieldType.Grid))
                    inner = "<asp:UpdatePanel ID=\"up" + (view ? "v" : "") + n + "\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>" + inner + "</ContentTemplate></asp:UpdatePanel>";
                // View panels have no collapse toggle and always show their body.
                if (view)
                    return "<div class=\"panel panel-default col-md-12\"><div class=\"panel-heading\">" + Enc(g.surfaceFieldDisplay) + "</div><div class=\"panel-body row\">" + inner + "</div></div>";
                // An uncontrolled group gets Bootstrap's " in" class and starts expanded. A
                // controlled group starts collapsed and carries server ids (divf, col) for code to
                // reach.
                return string.Format("<div id=\"divf{0}\" runat=\"server\" class=\"panel panel-default col-md-12\"><div class=\"panel-heading\"><a id=\"tog{0}\" data-toggle=\"collapse\" href=\"#col{0}\">{1}</a></div>"
                    + "<div id=\"col{0}\" class=\"panel-collapse collapse{2}\"><div class=\"panel-body row\">{3}</div></div></div>", n, Enc(g.surfaceFieldDisplay), g.isControlled ? "" : " in", inner);
            }

            private static string Wrap(oSurfaceField f, string control, string validator, string idPrefix)
            {
                // Only the "fld" prefix gives the wrapper a server id fld{name} and adds the
                // field's note link before its control.
                string id = idPrefix == "fld" ? " id=\"fld" + f.surfaceFieldName + "\" runat=\"server\"" : "";
                // isLabelHidden removes only the label; the wrapper and its column width stay.
                return "<div" + id + " class=\"form-group col-md-" + Size(f) + "\">" + (f.isLabelHidden ? "" : "<label>" + Enc(f.surfaceFieldDisplay) + "</label> ") + (idPrefix == "fld" ? NoteLink(f) : "") + control + validator + "</div>";
            }

            private static int Size(oSurfaceField f)
            {
                // A size of 0 or less falls back to 6 of Bootstrap's 12 columns, which is half the
                // row.
                return f.surfaceFieldSize > 0 ? f.surfaceFieldSize : 6;
            }

            /// <summary>The editing control of a field by its type ("" for types the engine leaves to their own controls).</summary>
            private string Control(oSurfaceField f)
            {
                // post is used only by the Picklist and RadioButton markup; other types ignore
                // isAutoPostback.
                string n = f.surfaceFieldName, post = f.isAutoPostback ? " AutoPostBack=\"true\" OnSelectedIndexChanged=\"SurfaceField_Changed\"" : "";
                // The cast means type ids that no case names fall through to the final "".
                switch ((pFieldType)f.surfaceFieldTypeId)
                {
                    case pFieldType.Text:
                    case pFieldType.NumericInput:
                    case pFieldType.NumericDecimalInput:
                    case pFieldType.DateInput:
                    case pFieldType.CalculatedInput:
                    case pFieldType.LimitedTextInput:
                        // MaxLength is set only for LimitedTextInput with a positive length. Date
                        // and calculated fields are plain text boxes too.
                        return "<asp:TextBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"" + Enc(f.placeholder) + "\""
                            + (f.surfaceFieldTypeId == (int)pFieldType.LimitedTextInput && f.length > 0 ? " MaxLength=\"" + f.length + "\"" : "") + " />";
                    case pFieldType.Picklist:
                        // A picklist with a relationalObject other than "" or "0" is emitted
                        // empty, for filling at run time. Otherwise it gets a "Select" item of
                        // value 0 and the category's lookups. Validator's InitialValue "0" relies
                        // on that first item.
                        return "<asp:DropDownList ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\"" + post + ">"
                            + (f.relationalObject.Length > 0 && f.relationalObject != "0" ? "" : "<asp:ListItem Value=\"0\" Text=\"Select\" />" + Items(f)) + "</asp:DropDownList>" + Reason(f);
                    case pFieldType.MultiChecklist:
                        return "<surface:SurfaceListBox ID=\"" + n + "\" runat=\"server\" SelectionMode=\"Multiple\" CssClass=\"form-control\">" + Items(f) + "</surface:SurfaceListBox>";
                    case pFieldType.Checkbox:
                        return "<asp:CheckBox ID=\"" + n + "\" runat=\"server\" />";
                    case pFieldType.RadioButton:
                        return "<asp:RadioButtonList ID=\"" + n + "\" runat=\"server\" RepeatDirection=\"Horizontal\" RepeatLayout=\"Flow\"" + post + ">" + Items(f) + "</asp:RadioButtonList>" + Reason(f);
                    case pFieldType.CheckBoxListInput:
                        if (f.alternateView)
                            return "<asp:CheckBoxList ID=\"" + n + "\" runat=\"server\" RepeatLayout=\"Flow\">" + Items(f) + "</asp:CheckBoxList>";
                        // Each lookup gets a checkbox {name}_{recId}. For lookups that want a
                        // reason, a text box {name}_{recId}Text follows. Field Allergy with lookup
                        // 7 yields Allergy_7 and Allergy_7Text.
                        return "<asp:Panel ID=\"" + n + "\" runat=\"server\">" + string.Concat(Lookups(f).Select(l => "<div runat=\"server\" class=\"checkbox\"><asp:CheckBox ID=\"" + n + "_" + l.recId
                            + "\" runat=\"server\" Text=\"" + Enc(l.display) + "\" />" + (l.wantsReason ? " <asp:TextBox ID=\"" + n + "_" + l.recId + "Text\" runat=\"server\" />" : "") + "</div>")) + "</asp:Panel>";
                    case pFieldType.AddressInput:
                        // The IDs are the field name followed by 1 to 5 in line order. Field Home
                        // gives Home1 (street) through Home5 (code).
                        return string.Concat(new[] { "street", "suburb", "city", "province", "code" }.Select((line, i) => "<asp:TextBox ID=\"" + n + (i + 1) + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"" + line + "\" />"));
                    case pFieldType.RelationalSource:
                        // CausesValidation is false, so this button posts back even while required
                        // fields are empty.
                        return "<asp:Button ID=\"" + n + "\" runat=\"server\" CssClass=\"btn btn-default\" CausesValidation=\"false\" Text=\"" + Enc(f.surfaceFieldDisplay) + "\" />";
                    case pFieldType.Image:
                        return "<div id=\"" + n + "Div\" runat=\"server\" class=\"surface-image\"></div><asp:FileUpload ID=\"" + n + "Upload\" runat=\"server\" />";
                }
                return "";
            }

            private static string Validator(oSurfaceField f)
            {
                // Only required single-value inputs get a validator. Calculated, multi-select,
                // checkbox and other types never do.
                bool list = f.surfaceFieldTypeId == (int)pFieldType.Picklist || f.surfaceFieldTypeId == (int)pFieldType.RadioButton;
                if (!f.required || !(list || f.surfaceFieldTypeId == (int)pFieldType.Text || f.surfaceFieldTypeId == (int)pFieldType.NumericInput || f.surfaceFieldTypeId == (int)pFieldType.NumericDecimalInput
                    || f.surfaceFieldTypeId == (int)pFieldType.DateInput || f.surfaceFieldTypeId == (int)pFieldType.LimitedTextInput))
                    return "";
                // EnableClientScript is false, so the check runs only on postback and needs
                // Page.IsValid to be read.
                return "<asp:RequiredFieldValidator ID=\"req" + f.surfaceFieldName + "\" runat=\"server\" ControlToValidate=\"" + f.surfaceFieldName + "\" ErrorMessage=\"required\" Display=\"Dynamic\" CssClass=\"text-danger\" EnableClientScript=\"false\""
                    + (f.surfaceFieldTypeId == (int)pFieldType.Picklist ? " InitialValue=\"0\"" : "") + " />";
            }

            /// <summary>
            /// Fields sharing a lookupCategory share one list object, so the rows come back in
            /// sequence order from a single query.
            /// </summary>
            private List<oSurfaceLookup> Lookups(oSurfaceField f)
            {
                if (!lookups.ContainsKey(f.lookupCategory))
                    lookups[f.lookupCategory] = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", f.lookupCategory + ",1", "sequence", "pal_", false).Cast<oSurfaceLookup>().ToList();
                return lookups[f.lookupCategory];
            }

            private string Items(oSurfaceField f)
            {
                // Each item's value is the lookup recId, so a selection posts back that id rather
                // than the display text.
                return string.Concat(Lookups(f).Select(l => "<asp:ListItem Value=\"" + l.recId + "\" Text=\"" + Enc(l.display) + "\" />"));
            }

            private string Reason(oSurfaceField f)
            {
                // The reason box appears once per field if any of its lookups wants a reason, not
                // once per lookup.
                return Lookups(f).Any(l => l.wantsReason) ? "<asp:TextBox ID=\"reason" + f.surfaceFieldName + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"reason\" />" : "";
            }

            private static string Link(string id, string handler, string text, string argument, string extra)
            {
                // A null argument omits CommandArgument. Otherwise Eval binds it per repeater row,
                // so those links work only inside a data-bound template. The trailing space
                // separates adjacent links.
                return "<asp:LinkButton ID=\"" + id + "\" runat=\"server\" OnClick=\"" + handler + "\" CausesValidation=\"false\" CssClass=\"btn btn-xs btn-default\""
                    + (argument == null ? "" : " CommandArgument='<%# Eval(\"" + argument + "\") %>'") + extra + ">" + text + "</asp:LinkButton> ";
            }

            private static string Value(string column)
            {
                // The binding encodes at render time. Convert.ToString turns a null or DBNull
                // column into "".
                return "<%# Server.HtmlEncode(Convert.ToString(Eval(\"" + column + "\"))) %>";
            }

            /// <summary>
            /// A grid cell: yes/no fields are toggle buttons (the Dictated and Sent buttons show the header flag their click
            /// flips), hyperlink fields buttons (the surface grid's field buttons); with edit in the row or grid, an editable cell.
            /// </summary>
            private string GridCell(oSurfaceField f)
            {
                // The flag column is the own column unless the field is one of the two named
                // fields and a field of the header name exists.
                // PatientInformation_PatientDetails_Sent takes the text after its last underscore,
                // giving PatientProfileHeader_Sent. A name without an underscore would keep
                // itself, since LastIndexOf returns -1.
                string n = f.surfaceFieldName, flag = "PatientProfileHeader_" + n.Substring(n.LastIndexOf('_') + 1);
                if ((n != "PatientInformation_PatientDetails_Dictated" && n != "PatientInformation_PatientDetails_Sent") || !fields.Any(x => x.surfaceFieldName == flag))
                    flag = n;
                // The button's colour is bound per row: exactly "Yes" in the flag column gives
                // btn-success, and any other value gives btn-danger.
                if (f.surfaceFieldTypeId == (int)pNums.FieldType.Checkbox)
                    return "<td><asp:LinkButton ID=\"" + n + "\" runat=\"server\" OnClick=\"surfaceButton_Click\" CausesValidation=\"false\" Text=\" \" CommandArgument='<%# Eval(\"itemId\") %>' "
                        + "CssClass='<%# Convert.ToString(Eval(\"" + flag + "\")) == \"Yes\" ? \"btn btn-xs btn-success\" : \"btn btn-xs btn-danger\" %>' /></td>";
                // These buttons carry the row's itemId but no OnClick.
                if (f.surfaceFieldTypeId == (int)pNums.FieldType.Hyperlink)
                    return "<td><asp:LinkButton ID=\"" + n + "\" runat=\"server\" CausesValidation=\"false\" CssClass=\"btn btn-xs btn-default\" CommandArgument='<%# Eval(\"itemId\") %>' Text=\"" + Enc(f.surfaceFieldDisplay) + "\" /></td>";
                // Without row editing, a cell is just the encoded value.
                return rowEdit ? EditableCell(f) : "<td>" + Value(n) + "</td>";
            }

            /// <summary>A grid cell showing the value (d{name}) and holding the field's editor (ed{name}) for edit in the row or grid.</summary>
            private string EditableCell(oSurfaceField c)
            {
                // The value label shows until code hides it and shows the ed{name} placeholder. A
                // type with no control leaves that placeholder empty.
                return "<td><asp:Label ID=\"d" + c.surfaceFieldName + "\" runat=\"server\" Text='" + Value(c.surfaceFieldName) + "' /><asp:PlaceHolder ID=\"ed" + c.surfaceFieldName + "\" runat=\"server\" Visible=\"false\">" + Control(c) + "</asp:PlaceHolder></td>";
            }

            /// <summary>
            /// A child grid field: its add, grid/compare buttons, the repeater of the child surface's grid columns (with row
            /// editors and the child actions its grid options allow) and the compare panel; in the view a plain list and,
            /// for a single child (relationalValues "1"), the child's values.
            /// </summary>
            private string ChildGrid(oSurfaceField f, bool view)
            {
                // The child surface is looked up by the name in relationalSurface, and the first
                // match is used. With no match the whole field is left out.
                oSurface child = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface, "", "pal_", false).Cast<oSurface>().FirstOrDefault();
                if (child == null)
                    return "";
                List<oSurfaceField> childFields = Fields(child.recId);
                List<oSurfaceField> cols = GridColumns(childFields);
                // The child's own grid options, which default to everything allowed, decide which
                // row actions appear below.
                oSurfaceGridOptions o = GridOptions(child.recId);
                // x ties IDs to both surfaces. Parent surface 12 with field Meds gives x =
                // "12_Meds", as in pnlSurfaceGrid_12_Meds.
                string n = f.surfaceFieldName, v = view ? "v" : "", x = surface.recId + "_" + n;
                StringBuilder sb = new StringBuilder("<div id=\"div" + v + n + "\" runat=\"server\" class=\"col-md-12\"><label>" + Enc(f.surfaceFieldDisplay) + "</label> ");
                if (!view)
                {
                    // The add button's ID carries the child surface id and the field name, with no
                    // other argument.
                    sb.Append(Link("btnNewChild_" + child.recId + "_" + n, "btnNewChild_Click", "add", null, ""));
                    if (f.isComparable)
                        sb.Append(Link("btnGridViewChild_" + x, "btnGridViewChild_Click", "grid", null, "") + Link("btnCompareViewChild_" + x, "btnCompareViewChild_Click", "compare", null, ""));
                }
                // Only the form repeater has data-bound handlers and carries the child surface id
                // in a hidden field. The view repeater just lists values.
                sb.Append("<asp:Panel ID=\"pnlSurfaceGrid_" + v + x + "\" runat=\"server\"><table class=\"table table-condensed\"><asp:Repeater ID=\"rpt" + v + n + "\" runat=\"server\""
                    + (view ? "" : " OnItemDataBound=\"rptSurfaceChildGrid_ItemDataBound\" OnPreRender=\"rptSurfaceChildGrid_PreRender\"") + "><HeaderTemplate><tr>"
                    + (view ? "" : "<asp:HiddenField ID=\"hfChildSurfaceId\" runat=\"server\" Value=\"" + child.recId + "\" />"));
                sb.Append(string.Concat(cols.Select(c => "<th>" + Enc(c.surfaceFieldDisplay) + "</th>")));
                if (!view)
                    sb.Append("<th id=\"thEdit\" runat=\"server\"></th><th id=\"thView\" runat=\"server\"></th><th id=\"thRemove\" runat=\"server\"></th><th id=\"thClone\" runat=\"server\"></th>");
                sb.Append("</tr></HeaderTemplate><ItemTemplate><tr>");
                foreach (oSurfaceField c in cols)
                    sb.Append(view ? "<td>" + Value(c.surfaceFieldName) + "</td>" : EditableCell(c));
                if (!view)
                {
                    // The edit link is always present and hidden when editing is not allowed. The
                    // save and cancel links start hidden, while view, remove and clone are omitted
                    // when not allowed.
                    sb.Append("<td><asp:PlaceHolder ID=\"plcRowEdit\" runat=\"server\">" + Link("lnkEditChild", "lnkEditChild_Click", "edit", "itemId", o.allowEdit ? "" : " Visible=\"false\"")
                        + Link("lnkSaveRowChild", "lnkSaveRowChild_Click", "save", "itemId", " Visible=\"false\"") + Link("lnkCancelChild", "lnkCancelChild_Click", "cancel", "itemId", " Visible=\"false\"") + "</asp:PlaceHolder></td>");
                    sb.Append("<td>" + (o.allowView ? Link("lnkViewChild", "lnkViewChild_Click", "view", "itemId", "") : "") + "</td><td>"
                        + (o.allowRemove ? Link("lnkRemoveChild", "lnkRemoveChild_Click", "remove", "itemId", "") : "") + "</td><td>" + (o.allowClone ? Link("lnkCloneChild", "lnkCloneChild_Click", "clone", "itemId", "") : "") + "</td>");
                }
                sb.Append("</tr></ItemTemplate>");
                if (!view)
                    sb.Append("<FooterTemplate><tr><td colspan=\"" + Math.Max(1, cols.Count) + "\"></td><td id=\"tfEdit\" runat=\"server\"></td><td id=\"tfView\" runat=\"server\"></td><td id=\"tfRemove\" runat=\"server\"></td><td id=\"tfClone\" runat=\"server\"></td></tr></FooterTemplate>");
                sb.Append("</asp:Repeater></table></asp:Panel>");
                if (!view && f.isComparable)
                {
                    // With 3 columns each pick gets col-md-4. With 5, integer division gives
                    // col-md-2, and from 13 upward 12/count is 0, so Math.Max raises it to
                    // col-md-1.
                    int count = child.columnCount > 0 ? child.columnCount : 2;
                    sb.Append("<asp:Panel ID=\"pnlSurfaceCompare_" + x + "\" runat=\"server\" Visible=\"false\" CssClass=\"row\">");
                    for (int i = 1; i <= count; i++)
                        sb.Append("<div class=\"col-md-" + Math.Max(1, 12 / count) + "\"><asp:DropDownList ID=\"ddlCompare" + i + "_" + x + "\" runat=\"server\" CssClass=\"form-control\" AutoPostBack=\"true\" OnSelectedIndexChanged=\"ddlCompare_SelectedIndexChanged\" /> "
                            + Link("lnkEdit" + i + "_" + x, "lnkEditCompareChild_Click", "edit", null, "") + Link("lnkClone" + i + "_" + x, "lnkCloneCompareChild_Click", "clone", null, "")
                            + "<asp:Literal ID=\"litCompare" + i + "_" + x + "\" runat=\"server\" /></div>");
                    sb.Append("</asp:Panel>");
                }
                // Only a single-child field ("1") gets this hidden panel of the child's visible
                // value fields as v-prefixed labels.
                if (view && f.relationalValues == "1")
                    sb.Append("<asp:Panel ID=\"pnlSurfaceForm_v" + x + "\" runat=\"server\" Visible=\"false\" CssClass=\"row\">"
                        + string.Concat(childFields.Where(c => xData.IsSurfaceValueField(c.surfaceFieldTypeId) && !c.isHidden).Select(c => Wrap(c, "<asp:Label ID=\"v" + c.surfaceFieldName + "\" runat=\"server\" />", "", ""))) + "</asp:Panel>");
                return sb.Append("</div>").ToString();
            }

            private static string Enc(string text)
            {
                // Null becomes "". The text is HTML-encoded so display text appears as text in the
                // generated markup, not as markup or server tags.
                return HttpUtility.HtmlEncode(text ?? "").Replace("<%", "&lt;%");
            }
        }
    }
}
