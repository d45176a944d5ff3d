/*
 * Shows a configured report as a grid. On the first load one of two builders fills the grid, an
 * optional totals footer is stored in ViewState, and each row is styled as it is bound.
 * BindReportGrid turns the report's field list into one SQL query with joins, aggregates and GROUP
 * BY. BindReportGridOld walks every data row of one surface and fills a text table field by field,
 * using CalculateLabelValue and CalculateLookup for empty label cells. A Report.createdBy above
 * zero picks the first builder and anything else the second; both share a document-checklist path
 * for the STUD-1 setup, which BuildReportLegend and gvReport_RowDataBound render as icons. The
 * footer table must be stored before DataBind, because gvReport_RowDataBound reads it while the
 * footer row is bound.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Net.Mail;
using System.Text;
using System.Web.Services;
using Telerik.Web.UI;

//custom namespaces
using framework_library;
using framework_business;

public partial class controls_module_report : System.Web.UI.UserControl, IControlBase
{
    #region GET
    /// <summary>
    /// The report being shown, held in ViewState so it survives postbacks, which means the object
    /// has to be serializable. It must be set before the first Page_Load. The getter yields null
    /// when nothing was stored, and Page_Load and ReloadControl turn that into the 'could not be
    /// loaded' message.
    /// </summary>
    public oReport Report
    {
        get { if (ViewState["Report"] == null) { return null; } else { return (oReport)ViewState["Report"]; } }
        set { ViewState["Report"] = value; }
    }
    #endregion

    #region METHODS

    /// <summary>
    /// Builds the legend markup for the STUD-1 document checklist and returns an empty string for
    /// every other report. The four entries reuse the icon classes that gvReport_RowDataBound
    /// writes into checklist cells, so the two must change together: a check with palette-edit for
    /// Yes, a check with palette-add for N/A, a cross with palette-back for any other text
    /// (labelled Flag here) and a cross with palette-remove for No.
    /// </summary>
    private string BuildReportLegend(oReport report)
    {
        string legendHTML = "";

        try
        {
            oSetup setup = handler.ReturnSetup(false);
            StringBuilder sbReportLegend = new StringBuilder();
            // Both tests must hold. Another setup code, or a name without 'Document' (Contains is
            // case-sensitive), gives an empty legend. The same test picks the checklist data in
            // both builders and the icon rendering in gvReport_RowDataBound.
            if (setup.code == "STUD-1" && report.name.Contains("Document"))
            {
                sbReportLegend.AppendLine("<div class=\"col-md-2 col-md-offset-2\"><div class=\"grid-legend\">LEGEND:</div></div>");
                sbReportLegend.AppendLine("<div class=\"col-md-2\"><i class=\"fa fa-check-circle-o palette-edit pull-left\" aria-hidden=\"true\" ></i><div class=\"pull-left grid-legend\">Yes</div></div>");
                sbReportLegend.AppendLine("<div class=\"col-md-2\"><i class=\"fa fa-check-circle-o palette-add pull-left\" aria-hidden=\"true\" ></i><div class=\"pull-left grid-legend\">N/A</div></div>");
                sbReportLegend.AppendLine("<div class=\"col-md-2\"><i class=\"fa fa-times-circle-o palette-back pull-left\" aria-hidden=\"true\" ></i><div class=\"pull-left grid-legend\">Flag</div></div>");
                sbReportLegend.AppendLine("<div class=\"col-md-2\"><i class=\"fa fa-times-circle-o palette-remove pull-left\" aria-hidden=\"true\" ></i><div class=\"pull-left grid-legend\">No</div></div>");
            }
            legendHTML = sbReportLegend.ToString();
        }
        catch (Exception ex)
        {
            // Errors are logged and the browser is sent to /error. Passing false lets the request
            // run on, so the method still returns, here with the empty string, since legendHTML is
            // only set after the build succeeds.
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

        return legendHTML;
    }

    /// <summary>
    /// Maps sourceValue to the Lookup text of the band it falls in, using the rows of another
    /// surface as a band table with Bottom, Top and Lookup columns. Bands are tried in numeric
    /// order of Bottom. The first band matches anything up to its Top, the last anything from its
    /// Bottom, and middle bands their inclusive range. The first hit wins, and no hit returns an
    /// empty string.
    /// </summary>
    private string CalculateLookup(oSurfaceField lookupField, decimal sourceValue)
    {
        string lookupResult = "";

        try
        {
            // actionValue is the record id of the band surface; text that does not parse, or zero,
            // skips the lookup and returns the empty string.
            int actionValue = 0;
            int.TryParse(lookupField.actionValue, out actionValue);

            if (actionValue > 0)
            {
                //get the dataset
                DataTable dt = xData.GetSurfaceDataAll(actionValue, true, false);

                //normalise the datatable columns
                foreach (DataColumn dc in dt.Columns)
                {
                    // Columns are matched by suffix, so the band surface may prefix its names
                    // freely; e.g. Score_Bottom, Score_Top and Score_Lookup become Bottom, Top and
                    // Lookup.
                    if (dc.ColumnName.EndsWith("_Bottom")) { dc.ColumnName = "Bottom"; }
                    else if (dc.ColumnName.EndsWith("_Top")) { dc.ColumnName = "Top"; }
                    else if (dc.ColumnName.EndsWith("_Lookup")) { dc.ColumnName = "Lookup"; }
                }

                // Without all three columns no band is tested and the result stays empty.
                if (dt.Columns["Bottom"] != null && dt.Columns["Top"] != null && dt.Columns["Lookup"] != null)
                {
                    dt.DefaultView.Sort = "Bottom"; 
                    // rowCount is the index among accepted bands. Compared with the table's row
                    // count, it marks the first band (open below) and the last (open above). It
                    // grows only after a row passes both parse checks and fails to match, so a
                    // skipped row does not advance it.
                    int rowCount = 0;
                    // Bottom is text, so the bands are taken in the numeric order of their bottoms; an
                    // empty bottom (the first band) leads.
                    foreach (DataRow dtRow in dt.Rows.Cast<DataRow>().OrderBy(r => { decimal b; return decimal.TryParse(r["Bottom"].ToString(), out b) ? b : decimal.MinValue; }))
                    {
                        // A value that fails TryParse leaves 0 here. That 0 is never compared for
                        // the first band's bottom or the last band's top, the two places where a
                        // blank is accepted.
                        decimal tempBottom = 0, tempTop = 0;

                        //check validity of bottom
                        if (decimal.TryParse(dtRow["Bottom"].ToString(), out tempBottom) || rowCount == 0)
                        {
                            //check validity of top
                            if (decimal.TryParse(dtRow["Top"].ToString(), out tempTop) || rowCount == dt.Rows.Count - 1)
                            {
                                //starting row
                                if (rowCount == 0)
                                {
                                    // Worked example with bands ('',10,Low), (10,20,Mid) and
                                    // (20,'',High): 10 stops here as Low, since bounds are
                                    // inclusive and the lower band is tried first. 15 fails here,
                                    // rowCount becomes 1, and the middle band returns Mid.
                                    if (sourceValue <= tempTop) { lookupResult = dtRow["Lookup"].ToString(); break; }
                                }
                                //ending row
                                else if (rowCount == dt.Rows.Count - 1)
                                {
                                    // Continuing the example, 25 fails Low and Mid and reaches the
                                    // last band. Its empty Top is allowed because rowCount is 2,
                                    // equal to three rows minus one, and 25 >= 20 gives High.
                                    if (sourceValue >= tempBottom) { lookupResult = dtRow["Lookup"].ToString(); break; }
                                }
                                //intermediate rows
                                else if (sourceValue >= tempBottom && sourceValue <= tempTop) { lookupResult = dtRow["Lookup"].ToString(); break; }

                                rowCount += 1;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors here are logged under the 'surface:' prefix, and the empty result is returned
            // once the redirect is set.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

        return lookupResult;
    }
  
    /// <summary>
    /// Works out the display text of a label field for one report row. It reads the field the label
    /// points to (relationalSurface and relationalFields) for the matching item and casts the
    /// stored value by that field's type. When the source field is itself a label, it goes one
    /// level deeper and casts by the source's own source field. Label sources can also resolve
    /// through actions: a band lookup, an Age calculation, an aggregation sum, or the decimal or
    /// text value. It returns an empty string when nothing is found or on error.
    /// </summary>
    private string CalculateLabelValue(oSurfaceField field, int itemId,
        DataRow rowSurface, oSurfaceAction lookupAction, oSurfaceAction divideAction, oSurfaceAction aggrSumAction, List<oSurfaceField> surfaceFields)
    {
        string val = string.Empty;

        try
        {
            string lblVal = string.Empty;
            int sourceId = field.surfaceId;

            // A label on another surface reads the parent item, so itemId becomes the row's
            // ParentSurfaceItemId when that is present and not 0; e.g. a child row with
            // ParentSurfaceItemId 42 reads item 42. relationalSurface is text, so the test
            // compares it with surfaceId as a string.
            if (field.relationalSurface != sourceId.ToString())
            {
                if (rowSurface["ParentSurfaceItemId"] != null && rowSurface["ParentSurfaceItemId"].ToString() != "" && rowSurface["ParentSurfaceItemId"].ToString() != "0")
                {
                    itemId = int.Parse(rowSurface["ParentSurfaceItemId"].ToString());
                }
            }

            oSurfaceField sourceField;
            IEnumerator _enum;

            // The criteria list surfaceId,recId is matched position by position with the
            // comma-joined values, which finds the source field record. Each match overwrites
            // lblVal, so only the last one counts.
            foreach (object objField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId",
                field.relationalSurface.ToString() + "," + field.relationalFields.ToString(), "", "pal_", false))
            {
                sourceField = (oSurfaceField)objField;

                //if the field is another label
                if (sourceField.surfaceFieldTypeId == (int)pNums.FieldType.Label)
                {
                    // The source is itself a label: its own source field, nestedSourceField,
                    // decides how the data is cast.
                    _enum = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId",
                        sourceField.relationalSurface.ToString() + "," + sourceField.relationalFields.ToString(), "", "pal_", false).GetEnumerator();

                    while (_enum.MoveNext())
                    {
                        oSurfaceField nestedSourceField =  (oSurfaceField)_enum.Current;

                        // Before reading, itemId moves one step up the parent chain: any
                        // ParentSurfaceItemId value stored for the current item on the source
                        // label's surface replaces it.
                        IEnumerator _enumParent = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName",
                            sourceField.surfaceId.ToString() + ",ParentSurfaceItemId", "", "pal_", false).GetEnumerator();

                        while (_enumParent.MoveNext())
                        {
                            oSurfaceField sourceParentField = (oSurfaceField)_enumParent.Current;

                            foreach (object objParent in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId",
                                sourceParentField.surfaceId + "," + sourceParentField.recId + "," + itemId, "", "pal_", false))
                            {
                                oSurfaceFieldData sourceParenttData = (oSurfaceFieldData)objParent;

                                // Zero or negative values leave itemId unchanged; with several
                                // positive values the last one read wins.
                                if (sourceParenttData.surfaceFieldValueNum > 0) { itemId = sourceParenttData.surfaceFieldValueNum; }

                            }
                        }

                        //get the data of the relational surface
                        foreach (object objData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId",
                            sourceField.relationalSurface.ToString() + "," + sourceField.relationalFields.ToString() + "," + itemId, "", "pal_", false))
                        {
                            // Data comes from the source label's own source for the possibly moved
                            // itemId. Each data row overwrites lblVal, so the last one read is the
                            // result.
                            oSurfaceFieldData sourcetData = (oSurfaceFieldData)objData;

                            //cast the values accordingly
                            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), nestedSourceField.surfaceFieldTypeId))
                            {
                                //text
                                case pNums.FieldType.Text:
                                case pNums.FieldType.Char:
                                case pNums.FieldType.EmailAddress:
                                case pNums.FieldType.Hyperlink:
                                    lblVal = sourcetData.surfaceFieldValueChar;
                                    break;
                                //number
                                case pNums.FieldType.Number:
                                    lblVal = sourcetData.surfaceFieldValueNum.ToString();
                                    break;
                                //decimal
                                case pNums.FieldType.Decimal:
                                    lblVal = sourcetData.surfaceFieldValueDecimal.ToString();
                                    break;
                                //date
                                case pNums.FieldType.Date:
                                    // ToShortDateString follows the current culture, so the same
                                    // date can print day-first or month-first depending on the
                                    // server.
                                    lblVal = sourcetData.surfaceFieldValueDate.ToShortDateString();
                                    break;
                                //dropdown
                                case pNums.FieldType.Lookup:
                                case pNums.FieldType.LookupCSV:
                                    lblVal = "";
                                    // Only the first lookup record with the stored id is used;
                                    // when none matches, the label is the empty string.
                                    foreach (oSurfaceLookup lookupItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", sourcetData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                    {
                                        lblVal =  lookupItem.display;
                                        break;
                                    }                             
                                    break;
                                //checkbox
                                case pNums.FieldType.Checkbox:
                                    lblVal = sourcetData.surfaceFieldValueBool ? "Yes" : "No";
                                    break;
                                //label
                                case pNums.FieldType.Label:
                                    // A label source resolves through its action, tested in order:
                                    // the Lookup action, then any other Text action except Divide,
                                    // then the Sum aggregation, and otherwise its stored text. A
                                    // Divide action therefore falls through to the last two tests.
                                    lblVal = "";
                                    //attempt a lookup
                                    if (nestedSourceField.actionType == (int)pNums.ActionType.Text && nestedSourceField.action == lookupAction.recId)
                                    {
                                        //get the value of the source field - could be number or decimal
                                        decimal sourceVal = 0;
                                        bool isNum = false;
                                        // The number to band comes from rowSurface, the report
                                        // row, not from the related data just read. Only the first
                                        // surface field whose recId equals actionSource is used,
                                        // and its type picks the column: Number parses
                                        // surfaceFieldValueNum, Decimal parses
                                        // surfaceFieldValueDecimal, and anything else parses
                                        // surfaceFieldValueChar. With no such field, isNum stays
                                        // false and the label stays empty.
                                        foreach (oSurfaceField entryField in surfaceFields.Where(f => f.recId == nestedSourceField.actionSource).ToList())
                                        {
                                            if (entryField.surfaceFieldTypeId == (int)pNums.FieldType.Number) { isNum = decimal.TryParse(rowSurface["surfaceFieldValueNum"].ToString(), out sourceVal); break; }
                                            else if (entryField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal) { isNum = decimal.TryParse(rowSurface["surfaceFieldValueDecimal"].ToString(), out sourceVal); break; }
                                            else { isNum = decimal.TryParse(rowSurface["surfaceFieldValueChar"].ToString(), out sourceVal); break; }
                                        }
                                        // This branch passes sourceField, so its actionValue names
                                        // the band surface.
                                        if (isNum) { lblVal = CalculateLookup(sourceField, sourceVal); }
                                    }
                                    else if (nestedSourceField.actionType == (int)pNums.ActionType.Text && nestedSourceField.action != divideAction.recId)
                                    {
                                        //handles decimal fields
                                        lblVal = sourcetData.surfaceFieldValueDecimal.ToString().returnFormattedDecimal();
                                        // The decimal value is the default. An action named Age
                                        // overrides it with the whole years between now and the
                                        // date stored in the actionSource field of the same item.
                                        // If no date row is found, the decimal value stays.
                                        foreach (oSurfaceAction surfaceAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", nestedSourceField.action.ToString(), "", "pal_", false))
                                        {
                                            if (surfaceAction.action == "Age")
                                            {
                                                DateTime? birthDay = null;

                                                foreach (object objAgeData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID",
                                                nestedSourceField.surfaceId + "," + sourcetData.surfaceItemId + "," + nestedSourceField.actionSource, "", "pal_", false))
                                                {
                                                    oSurfaceFieldData tempData = (oSurfaceFieldData)objAgeData;
                                                    birthDay = tempData.surfaceFieldValueDate;
                                                    break;
                                                }

                                                if (birthDay != null)
                                                {
                                                    lblVal = utils.FormatAge(birthDay.Value, DateTime.Now).years.ToString();
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else if (sourceField.actionType == (int)pNums.ActionType.Calc_Aggregation && sourceField.action == aggrSumAction.recId)
                                    {
                                        int sumSurfaceId = 0;
                                        // The aggregation test reads sourceField, not
                                        // nestedSourceField. Its actionValue names the surface to
                                        // sum and its actionSource the field, limited to the
                                        // current itemId. A non-numeric actionValue leaves the
                                        // label empty.
                                        if (int.TryParse(sourceField.actionValue, out sumSurfaceId))
                                        {
                                            lblVal = xData.GetSurfaceAggregationSum(sumSurfaceId, sourceField.actionSource, itemId, false).ToString().returnFormattedDecimal();
                                        }
                                    }
                                    else
                                    { lblVal = sourcetData.surfaceFieldValueChar; }
                                    break;
                                //multi-select dropdown
                                case pNums.FieldType.LookupMultiCSV:
                                    lblVal = "";
                                    // Selections are split on '~|~', and anything from '~R~' on is
                                    // dropped before the id lookup; e.g. '12~R~x~|~15' looks up 12
                                    // and 15 and joins their display texts with a comma and space.
                                    // Ids with no lookup record are skipped.
                                    foreach (string selection in sourcetData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None))
                                    {
                                        string tempSelection = "";
                                        if (selection.IndexOf("~R~") >= 0)
                                        {
                                            tempSelection = selection.Substring(0, selection.IndexOf("~R~"));
                                        }
                                        else
                                        {
                                            tempSelection = selection;
                                        }

                                        foreach (oSurfaceLookup itemSelection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", tempSelection, "", "pal_", false))
                                        {
                                            if (lblVal == string.Empty) { lblVal = itemSelection.display; }
                                            else { lblVal += ", " + itemSelection.display; }
                                            break;
                                        }
                                    }

                                    break;
                            }

                        }
                    }
                }
                else
                {

                    // Plain source: its data for the label's relational surface, field and itemId
                    // is cast by sourceField's type. As in the nested branch, the last data row
                    // read wins.
                    foreach (object objData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId",
    field.relationalSurface.ToString() + "," + field.relationalFields.ToString() + "," + itemId, "", "pal_", false))
                    {
                        oSurfaceFieldData sourcetData = (oSurfaceFieldData)objData;

                        //cast the values accordingly
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), sourceField.surfaceFieldTypeId))
                        {
                            //text
                            case pNums.FieldType.Text:
                            case pNums.FieldType.Char:
                            case pNums.FieldType.EmailAddress:
                            case pNums.FieldType.Hyperlink:
                                lblVal = sourcetData.surfaceFieldValueChar;
                                break;
                            //number
                            case pNums.FieldType.Number:
                                lblVal = sourcetData.surfaceFieldValueNum.ToString();
                                break;
                            //decimal
                            case pNums.FieldType.Decimal:
                                lblVal = sourcetData.surfaceFieldValueDecimal.ToString();
                                break;
                            //date
                            case pNums.FieldType.Date:
                                lblVal = sourcetData.surfaceFieldValueDate.ToShortDateString();
                                break;
                            //dropdown
                            case pNums.FieldType.Lookup:
                            case pNums.FieldType.LookupCSV:
                                lblVal = "";
                                foreach (oSurfaceLookup selection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", sourcetData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                {
                                    lblVal = selection.display;
                                    break;
                                }                             
                                break;
                            //checkbox
                            case pNums.FieldType.Checkbox:
                                lblVal = sourcetData.surfaceFieldValueBool ? "Yes" : "No";
                                break;
                            //label
                            case pNums.FieldType.Label:
                                lblVal = "";
                                //attempt a lookup
                                if (sourceField.actionType == (int)pNums.ActionType.Text && sourceField.action == lookupAction.recId)
                                {
                                    //get the value of the source field - could be number or decimal
                                    decimal sourceVal = 0;
                                    bool isNum = false;
                                    foreach (oSurfaceField entryField in surfaceFields.Where(f => f.recId == sourceField.actionSource).ToList())
                                    {
                                        if (entryField.surfaceFieldTypeId == (int)pNums.FieldType.Number) { isNum = decimal.TryParse(rowSurface["surfaceFieldValueNum"].ToString(), out sourceVal); break; }
                                        else if (entryField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal) { isNum = decimal.TryParse(rowSurface["surfaceFieldValueDecimal"].ToString(), out sourceVal); break; }
                                        else { isNum = decimal.TryParse(rowSurface["surfaceFieldValueChar"].ToString(), out sourceVal); break; }
                                    }
                                    if (isNum) { lblVal = CalculateLookup(field, sourceVal); }
                                }
                                else if (sourceField.actionType == (int)pNums.ActionType.Text && sourceField.action != divideAction.recId)
                                {
                                    //handles decimal fields
                                    lblVal = sourcetData.surfaceFieldValueDecimal.ToString().returnFormattedDecimal();
                                    foreach (oSurfaceAction surfaceAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", sourceField.action.ToString(), "", "pal_", false))
                                    {
                                        if (surfaceAction.action == "Age")
                                        {
                                            DateTime? birthDay = null;

                                            foreach (object objAgeData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID",
                                                sourceField.surfaceId + "," + sourcetData.surfaceItemId + "," + sourceField.actionSource, "", "pal_", false))
                                            {
                                                oSurfaceFieldData tempData = (oSurfaceFieldData)objAgeData;
                                                birthDay = tempData.surfaceFieldValueDate;
                                                break;
                                            }

                                            if (birthDay != null)
                                            {
                                                lblVal = utils.FormatAge(birthDay.Value, DateTime.Now).years.ToString();
                                            }
                                            break;
                                        }
                                    }
                                }
                                else if (field.actionType == (int)pNums.ActionType.Calc_Aggregation && field.action == aggrSumAction.recId)
                                {
                                    int sumSurfaceId = 0;
                                    if (int.TryParse(field.actionValue, out sumSurfaceId))
                                    {
                                        lblVal = xData.GetSurfaceAggregationSum(sumSurfaceId, field.actionSource, itemId, false).ToString().returnFormattedDecimal();
                                    }
                                }
                                else
                                { lblVal = sourcetData.surfaceFieldValueChar; }
                                break;
                            //multi-select dropdown
                            case pNums.FieldType.LookupMultiCSV:
                                lblVal = "";
                                // Same '~|~' splitting and '~R~' trimming as in the nested branch.
                                foreach (string selection in sourcetData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None))
                                {
                                    string tempSelection = "";
                                    if (selection.IndexOf("~R~") >= 0)
                                    {
                                        tempSelection = selection.Substring(0, selection.IndexOf("~R~"));
                                    }
                                    else
                                    {
                                        tempSelection = selection;
                                    }

                                    foreach (oSurfaceLookup itemSelection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", tempSelection, "", "pal_", false))
                                    {
                                        if (lblVal == string.Empty) { lblVal = itemSelection.display; }
                                        else { lblVal += ", " + itemSelection.display; }
                                        break;
                                    }
                                }

                                break;
                        }

                    }
                }
            }
            
            val = lblVal;
        }
        catch (Exception ex)
        {
            // On error the empty string is returned, since val is only set after every read has
            // succeeded.
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

        return val;
    }

    /// <summary>
    /// Wraps a name as a T-SQL bracket identifier, doubling any ']' so the name cannot close the
    /// brackets early; e.g. 'Total]x' becomes '[Total]]x]' and null becomes '[]'. Every report and
    /// surface name put into the generated query passes through here.
    /// </summary>
    private static string QuoteName(string name)
    {
        return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Returns the first surface with this recId, or a new empty oSurface when none matches or the
    /// read fails, so callers never get null.
    /// </summary>
    private oSurface GetSurface(int recId)
    {
        oSurface surface = new oSurface();
        try
        {
            foreach (oSurface tempsurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", recId.ToString(), "", "pal_", false))
            {
                surface = tempsurface;
                break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

        return surface;
    }

    /// <summary>
    /// Same pattern for a surface field: the first match by recId, otherwise an empty
    /// oSurfaceField.
    /// </summary>
    private oSurfaceField GetSurfaceField(int recId)
    {
        oSurfaceField field = new oSurfaceField();
        try
        {
            foreach (oSurfaceField tempfield in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", recId.ToString(), "", "pal_", false))
            {
                field = tempfield;
                break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

        return field;
    }

    /// <summary>
    /// Builds the grid from one generated SQL query. The first field's surface (or its parent) is
    /// the base table [1], and each other surface is inner-joined on ParentSurfaceItemId =
    /// [1].itemId. Aggregated fields are wrapped per type, and plain fields form the GROUP BY. The
    /// STUD-1 document checklist bypasses this and reads a stored procedure. When totals are
    /// enabled, the footer table is computed from the result and stored before DataBind.
    /// </summary>
    private void BindReportGrid(oReport report)
    {
        try
        {
            oSetup setup = handler.ReturnSetup(false);
            DataTable dt = new DataTable();
            DataTable dtFooter = new DataTable();
            // Totals of an earlier bind must not show under this one.
            ViewState.Remove("FooterData");

            ArrayList rptFields = null;

            // The checklist reads its stored procedure with no parameters. rptFields stays null
            // and no footer columns are made, which keeps the totals row off.
            if (setup.code == "STUD-1" && report.name.Contains("Document"))
            {
                dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_GetReportDataDocumentChecklist", new List<oDynamicParam>(), "pal_", false);

                foreach (DataRow dr in dt.Rows)
                {
                    // Status is Yes only when every checklist cell reads Yes or N/A, ignoring
                    // Status itself and name columns (those ending in Name or Surname). A DBNull
                    // cell is not null and reads as empty text, so it also gives No.
                    bool status = true;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (dc.ColumnName != "Status" && !dc.ColumnName.EndsWith("Name") && !dc.ColumnName.EndsWith("Surname"))
                        {
                            if (dr[dc] != null && dr[dc].ToString() != "Yes" && dr[dc].ToString() != "N/A")
                            {
                                status = false;
                                break;
                            }
                        }
                    }

                    if (dr["Status"] != null)
                        dr["Status"] = status ? "Yes" : "No";
                }
            }
            else
            {
                // Grouped fields come first, then the rest by sequence. The first field in this
                // order fixes the base surface, and the SELECT list, the footer columns and the
                // footer index i all follow the same order.
                rptFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oReportField), "reportId", report.recId.ToString(), "isGrouped DESC, sequence", "pal_", false);
                if (rptFields != null && rptFields.Count > 0)
                {
                    StringBuilder sbSelect = new StringBuilder();
                    StringBuilder sbBase = new StringBuilder();
                    StringBuilder sbJoin = new StringBuilder();
                    StringBuilder sbFrom = new StringBuilder();
                    StringBuilder sbGroup = new StringBuilder();

                    // sourceId is the base surface once set, with 0 meaning not yet set.
                    // sourceJoinId is the last alias number used, [1] being the base, so joins get
                    // [2], [3] and so on.
                    int sourceId = 0;
                    int sourceJoinId = 1;
                    bool groupFields = false;
                    oSurface baseSurface = new oSurface();
                    List<string> groupBys = new List<string>();
                    // Maps each joined surface id to its alias number, so several fields from one
                    // surface share one join.
                    List<KeyValuePair<int, int>> sourceJoins = new List<KeyValuePair<int, int>>();

                    foreach (oReportField rptField in rptFields)
                    {
                        if (sourceId == 0)
                        {
                            // A first field with a parent surface makes the parent the base table.
                            if (rptField.parentSurfaceId > 0) { baseSurface = GetSurface(rptField.parentSurfaceId); }
                            else { baseSurface = GetSurface(rptField.surfaceId); }
                        }
                        oSurface fieldSurface = GetSurface(rptField.surfaceId);
                        oSurfaceField fieldSurfcaeField = GetSurfaceField(rptField.surfaceFieldId);

                        // isGrouped or any aggregation switches grouping on for the whole query.
                        if (rptField.isGrouped) { groupFields = true; }
                        string fieldAggregation = string.Empty;
                        string fieldSub = string.Empty;
                        // Aliases and column names are bracket-quoted. The alias is the report
                        // field name, which is also the result column gvReport shows and the name
                        // the footer code reads.
                        string fieldAlias = QuoteName(rptField.reportFieldName);
                        string fieldColumn = QuoteName(fieldSurfcaeField.surfaceFieldName);

                        //check aggregation
                        if (rptField.aggregationType > 0)
                        {
                            groupFields = true;
                            // Numeric field types (Number as int, Decimal as decimal) are wrapped as
                            // AGG(CAST(ISNULL(NULLIF(col,''),0) as type)), so blank strings count
                            // as 0. Other types stay unaggregated, and they join GROUP BY only
                            // when grouping has already begun and the field is not itself grouped.
                            switch ((pNums.AggregateType)Enum.ToObject(typeof(pNums.AggregateType), rptField.aggregationType))
                            {
                                case pNums.AggregateType.Average:

                                    if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                    {
                                        fieldAggregation = "AVG(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as int)) AS " + fieldAlias;
                                    }
                                    else if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                    {
                                        fieldAggregation = "AVG(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as decimal)) AS " + fieldAlias;
                                    }
                                    else
                                    {
                                        fieldSub = " AS " + fieldAlias;
                                        if (groupBys.Count > 0 && !rptField.isGrouped) { groupBys.Add(fieldColumn); }
                                    }
                                    break;

                                // e.g. a Decimal field Mark on join [2] with alias Total becomes
                                // SUM(CAST(ISNULL(NULLIF([2].[Mark],''),0)as decimal)) AS [Total].
                                case pNums.AggregateType.Sum:
                                    if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                    {
                                        fieldAggregation = "SUM(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as int)) AS " + fieldAlias;
                                    }
                                    else if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                    {
                                        fieldAggregation = "SUM(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as decimal)) AS " + fieldAlias;
                                    }
                                    else
                                    {
                                        fieldSub = " AS " + fieldAlias;
                                        if (groupBys.Count > 0 && !rptField.isGrouped) { groupBys.Add(fieldColumn); }
                                    }
                                    break;
                                // COUNT skips only nulls, and ISNULL has already turned nulls and
                                // blanks into 0, so each row of a group is counted.
                                case pNums.AggregateType.Count:

                                    if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                    {
                                        fieldAggregation = "Count(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as int)) AS " + fieldAlias;
                                    }
                                    else if (fieldSurfcaeField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                    {
                                        fieldAggregation = "Count(CAST(ISNULL(NULLIF(";
                                        fieldSub = ",''),0)as decimal)) AS " + fieldAlias;
                                    }
                                    else
                                    {
                                        fieldSub = " AS " + fieldAlias;
                                        if (groupBys.Count > 0 && !rptField.isGrouped) { groupBys.Add(fieldColumn); }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Plain fields always join the GROUP BY list, but the clause is only
                            // written when some field is grouped or aggregated; a report of plain
                            // fields alone runs ungrouped.
                            groupBys.Add(fieldColumn);
                            fieldSub = " AS " + fieldAlias;
                        }

                        //set initial values
                        if (sourceId == 0)
                        {
                            if (rptField.parentSurfaceId > 0) { sourceId = rptField.parentSurfaceId; }
                            else { sourceId = rptField.surfaceId; }

                            //check for joins
                            if (rptField.surfaceId != sourceId)
                            {
                                // If the first field is not on the base surface (it has a parent),
                                // its surface is joined as [2] right away.
                                sourceJoinId += 1;
                                // e.g. a surface named Results joined second gives INNER JOIN
                                // [qt_Results] [2] ON [2].ParentSurfaceItemId = [1].itemId.
                                sbJoin.AppendLine("INNER JOIN " + QuoteName("qt_" + fieldSurface.name) + " [" + sourceJoinId + "] ON [" + sourceJoinId + "].ParentSurfaceItemId = [1].itemId ");
                                sourceJoins.Add(new KeyValuePair<int, int>(rptField.surfaceId, sourceJoinId));
                            }
                         
                            //build select string
                            sbBase.AppendLine("SELECT " + fieldAggregation + "[" + sourceJoinId + "]." + fieldColumn + fieldSub + " ");
                            // The FROM clause is emitted straight after the SELECT list.
                            sbFrom.AppendLine("FROM " + QuoteName("qt_" + baseSurface.name) + " [1]");
                        }
                        else
                        {
                            //other sources - check if its a join
                            if (rptField.surfaceId != sourceId)
                            {
                                bool joinExist = false;
                                // A surface that is already joined reuses its alias; otherwise a
                                // new alias number is taken and a new INNER JOIN is added. Being
                                // inner joins, they drop base rows that have no child row.
                                foreach (KeyValuePair<int, int> kvp in sourceJoins)
                                {
                                    //key is the surface id, value is the sourceId
                                    if (kvp.Key == rptField.surfaceId)
                                    {
                                        joinExist = true;
                                        //add the new field
                                        sbBase.AppendLine(", " + fieldAggregation + "[" + kvp.Value + "]." + fieldColumn + fieldSub + " ");
                                        break;
                                    }
                                }
                                if (!joinExist)
                                {
                                    sourceJoinId += 1;

                                    sbBase.AppendLine(", " + fieldAggregation + "[" + sourceJoinId + "]." + fieldColumn + fieldSub + " ");
                                    sbJoin.AppendLine("INNER JOIN " + QuoteName("qt_" + fieldSurface.name) + " [" + sourceJoinId + "] ON [" + sourceJoinId + "].ParentSurfaceItemId = [1].itemId ");
                                    sourceJoins.Add(new KeyValuePair<int, int>(rptField.surfaceId, sourceJoinId));
                                }
                            }
                            else
                            {
                                // Fields on the base surface read from [1].
                                sbBase.AppendLine(", " + fieldAggregation + "[1]." + fieldColumn + fieldSub + " ");
                            }
                        }


                        // One footer column per report field, in SELECT order, so footer column i
                        // lines up with grid column i.
                        dtFooter.Columns.Add(rptField.reportFieldName);


                    }

                    //check if there is grouping, apply it
                    if (groupBys.Count > 0)
                    {
                        sbGroup.AppendLine("GROUP By " + String.Join(",", groupBys.ToArray()) + " ");
                    }

                    //build dynamic query
                    StringBuilder sbQuery = new StringBuilder();
                    // The pieces are joined in the order SELECT, FROM, JOINs, then GROUP BY.
                    // Worked example: a plain FirstName aliased Name on base Student, plus Mark
                    // from Results summed as Total, gives SELECT [1].[FirstName] AS [Name],
                    // SUM(CAST(ISNULL(NULLIF([2].[Mark],''),0)as decimal)) AS [Total] FROM
                    // [qt_Student] [1] INNER JOIN [qt_Results] [2] ON [2].ParentSurfaceItemId =
                    // [1].itemId GROUP By [FirstName].
                    sbQuery.AppendLine(sbBase.ToString());
                    sbQuery.AppendLine(sbFrom.ToString());
                    sbQuery.AppendLine(sbJoin.ToString());
                    sbQuery.AppendLine(sbSelect.ToString());
                    if (groupFields) { sbQuery.AppendLine(sbGroup.ToString()); }

                    dt = xData.GetCustomTypedTable(sbQuery.ToString(), false);

                }
                else
                {
                    // A report with no fields returns before binding, so the grid is left as it
                    // was and no footer is stored.
                    return;
                }
            }
            //bind the grid
            // Document checklists have no report fields, so no footer columns and no totals.
            if (dt.Rows.Count > 0 && report.enableAggregation && dtFooter.Columns.Count > 0)
            {
                // Each footer cell i totals the result column of report field i. Fields without an
                // aggregation leave DBNull, which shows as empty text.
                DataRow drFooter = dtFooter.NewRow();

                if (rptFields != null && rptFields.Count > 0)
                {
                    decimal convertedDec = 0;
                    for (int i = 0; i < rptFields.Count; i++)
                    {
                        oReportField rptField = (oReportField)rptFields[i];
                        oSurfaceField footerField = GetSurfaceField(rptField.surfaceFieldId);
                        // Average: Number columns are read as int? and Decimal columns as
                        // decimal?, whose LINQ Average skips nulls; e.g. 3, null and 5 give 4.
                        // Other types are parsed from text, with unparseable values counted as 0.
                        if (rptField.aggregationType == (int)pNums.AggregateType.Average)
                        {
                            if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<int?>(rptField.reportFieldName)).Average().ToString();
                            else if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<decimal?>(rptField.reportFieldName)).Average().ToString().returnFormattedDecimal();
                            else
                                drFooter[i] = dt.AsEnumerable().Select(row => decimal.TryParse(row.Field<string>(rptField.reportFieldName), out convertedDec) ? convertedDec : 0).Average().ToString().returnFormattedDecimal();
                        }
                        else if (rptField.aggregationType == (int)pNums.AggregateType.Sum)
                        {
                            // Sum follows the same typing; e.g. the decimals 2.5, null and 4 sum
                            // to 6.5 before formatting.
                            if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<int?>(rptField.reportFieldName)).Sum().ToString();
                            else if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<decimal?>(rptField.reportFieldName)).Sum().ToString().returnFormattedDecimal();
                            else
                                drFooter[i] = dt.AsEnumerable().Select(row => decimal.TryParse(row.Field<string>(rptField.reportFieldName), out convertedDec) ? convertedDec : 0).Sum().ToString().returnFormattedDecimal();
                        }
                        else if (rptField.aggregationType == (int)pNums.AggregateType.Count)
                        {
                            // For Number and Decimal fields, the column holds per-group counts,
                            // which are read as int and added, so the footer is the total count
                            // across groups. For other types it is the number of result rows.
                            if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Number)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<int>(rptField.reportFieldName)).Sum().ToString();
                            else if (footerField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                drFooter[i] = dt.AsEnumerable().Select(row => row.Field<int>(rptField.reportFieldName)).Sum().ToString().returnFormattedDecimal();
                            else
                                drFooter[i] = dt.AsEnumerable().Select(row => decimal.TryParse(row.Field<string>(rptField.reportFieldName), out convertedDec) ? convertedDec : 0).Count().ToString().returnFormattedDecimal();
                        }
                    }
                }


                // Column 0 carries the Totals label in front of whatever total it has, e.g.
                // 'Totals:  12', or just the label when the first field is not aggregated.
                drFooter[0] = "Totals:  " + drFooter[0].ToString();

                dtFooter.Rows.Add(drFooter);

                // Stored before DataBind, because the footer row is bound during DataBind and
                // reads this table there.
                ViewState["FooterData"] = dtFooter;
            }


            gvReport.DataSource = dt;
            gvReport.DataBind();

            //We need to add this code for sorting to work
            if (gvReport.HeaderRow != null)
            {
                // TableSection makes the header render inside a thead element instead of as a
                // plain body row.
                gvReport.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
            //we need to add this code for sorting to work
            if (gvReport.FooterRow != null)
            {
                // Likewise the footer renders inside tfoot; FooterRow is null when the grid shows
                // no footer.
                gvReport.FooterRow.TableSection = TableRowSection.TableFooter;
            }
            
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Older builder, used when Report.createdBy is 0 or less. It reads every row of one surface
    /// and builds a text table column by column from the report fields, computing empty label cells
    /// through CalculateLabelValue. Totals are computed from the text cells and formatted with
    /// '0.##'. The document checklist path is the same as in BindReportGrid.
    /// </summary>
    private void BindReportGridOld(oReport report)
    {
        try
        {
            oSetup setup = handler.ReturnSetup(false);
            DataTable dt = new DataTable();
            DataTable dtFooter = new DataTable();
            // Totals of an earlier bind must not show under this one.
            ViewState.Remove("FooterData");

            ArrayList rptFields = null;

            if (setup.code == "STUD-1" && report.name.Contains("Document"))
            {
                dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_GetReportDataDocumentChecklist",
                    new List<oDynamicParam>(), "pal_", false);

                foreach (DataRow dr in dt.Rows)
                {
                    bool status = true;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (dc.ColumnName != "Status" && !dc.ColumnName.EndsWith("Name") && !dc.ColumnName.EndsWith("Surname"))
                        {
                            if (dr[dc] != null && dr[dc].ToString() != "Yes" && dr[dc].ToString() != "N/A")
                            {
                                status = false;
                                break;
                            }
                        }
                    }

                    if (dr["Status"] != null)
                        dr["Status"] = status ? "Yes" : "No";
                }
            }
            else
            {
                // Fields are ordered by surfaceId, so outside STUD-1 the first field sets the
                // surface with the lowest id.
                rptFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oReportField), "reportId", report.recId.ToString(), "surfaceId", "pal_", false);
                if (rptFields != null && rptFields.Count > 0)
                {
                    int surfaceId = 0;

                    foreach (oReportField rptFld in rptFields)
                    {
                        if (surfaceId == 0)
                        {
                            // For STUD-1, only a field with sequence 5 or less may set the
                            // surface; if none does, surfaceId stays 0.
                            if (setup.code == "STUD-1")
                            {
                                if (rptFld.sequence <= 5) { surfaceId = rptFld.surfaceId; }
                            }
                            else
                            {
                                surfaceId = rptFld.surfaceId;
                            }
                        }
                        // Every report field becomes a text column in both the grid table and the
                        // footer table, in this order, so footer index i matches grid column i.
                        dt.Columns.Add(rptFld.reportFieldName);
                        dtFooter.Columns.Add(rptFld.reportFieldName);
                    }

                    //get the main surface and surface fields
                    oSurfaceAction actionLookUp = new oSurfaceAction();
                    oSurfaceAction actionDivide = new oSurfaceAction();
                    oSurfaceAction actionAggr_Sum = new oSurfaceAction();

                    // This picks the action records by name: Divide, Lookup and Sum (the Sum under the
                    // aggregation action type, as the designer and the surface form keep it). Any that are
                    // missing stay as empty objects with a default recId.
                    foreach (object objAction in xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_", false))
                    {
                        oSurfaceAction tempAction = (oSurfaceAction)objAction;

                        if (tempAction.actionType == (int)pNums.ActionType.Text)
                        {
                            if (tempAction.action == "Divide") { actionDivide = tempAction; }
                            else if (tempAction.action == "Lookup") { actionLookUp = tempAction; }
                        }
                        else if (tempAction.actionType == (int)pNums.ActionType.Calc_Aggregation && tempAction.action == "Sum")
                        {
                            actionAggr_Sum = tempAction;
                        }
                    }

                    // Only fields of the chosen surface are loaded, so report fields on other
                    // surfaces find no match below and leave their cells empty.
                    List<oSurfaceField> surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "", "pal_", false).Cast<oSurfaceField>().ToList();
                    DataTable dtSurface = xData.GetSurfaceDataAll(surfaceId, true, false);
                    // One report row per surface data row, with every cell filled before the row
                    // is added.
                    foreach (DataRow drSurface in dtSurface.Rows)
                    {
                        if (this.ViewState["ChildData"] != null) { this.ViewState.Remove("ChildData"); }

                        //create a row to add it and add the reportFields accordingly

                        DataRow drReportField = dt.NewRow();

                        foreach (oReportField reportField in rptFields)
                        {
                            //check if it is the field sequence
                            if (reportField.reportFieldTypeId == (int)pNums.ReportFieldType.SurfaceField)
                            {
                                // Only report fields of type SurfaceField are filled. The break
                                // after the column scan stops at the first surface field with the
                                // matching recId.
                                foreach (oSurfaceField surfaceField in surfaceFields)
                                {
                                    if (surfaceField.recId == reportField.surfaceFieldId)
                                    {
                                        foreach (DataColumn dcSurface in dtSurface.Columns)
                                        {
                                            if (dcSurface.ColumnName == surfaceField.surfaceFieldName)
                                            {
                                                // An empty cell of a label field is computed, except
                                                // for labels whose relationalSurface is 'user' or
                                                // 'date'. Non-empty values, and all other fields,
                                                // are copied as text.
                                                if (drSurface[dcSurface.ColumnName].ToString() == "" && surfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Label 
                                                    && surfaceField.relationalSurface != "user" && surfaceField.relationalSurface != "date")
                                                {
                                                    //calculate the field value
                                                    //label
                                                    int itemId = int.Parse(drSurface["itemID"].ToString());
                                                    // The itemID column of the row must parse as an int;
                                                    // it names the item whose related data the label
                                                    // reads.
                                                    drReportField[reportField.reportFieldName] = CalculateLabelValue(surfaceField, itemId, drSurface,
                                                        actionLookUp, actionDivide, actionAggr_Sum, surfaceFields);

                                                }
                                                else
                                                {

                                                    drReportField[reportField.reportFieldName] = drSurface[dcSurface.ColumnName].ToString();
                                                }

                                            }
                                        } break;
                                    }
                                }
                            }
                        }

                        dt.Rows.Add(drReportField);

                    }
                }
                else
                {
                    return;
                }
            }
                

            //calculate and insert aggregation data if a report has it (and has rows and report fields)
            if (dt.Rows.Count > 0 && report.enableAggregation && dtFooter.Columns.Count > 0)
            {
                DataRow drFooter = dtFooter.NewRow();

                if (rptFields != null && rptFields.Count > 0)
                {
                    decimal convertedDec = 0;
                    for (int i = 0; i < rptFields.Count; i++)
                    {
                        oReportField rptField = (oReportField)rptFields[i];
                        // Old totals parse the text cells, count unparseable ones as 0 and print
                        // with '0.##'; e.g. 1.5, 'x' and 2.456 sum to 3.956, printed '3.96', with
                        // average '1.32'. Count is just the number of rows.
                        if (rptField.aggregationType == (int)pNums.AggregateType.Average)
                            drFooter[i] = dt.AsEnumerable().Select(row => decimal.TryParse(row.Field<string>(rptField.reportFieldName), out convertedDec) ? convertedDec : 0).Average().ToString("0.##");
                        else if (rptField.aggregationType == (int)pNums.AggregateType.Sum)
                            drFooter[i] = dt.AsEnumerable().Select(row => decimal.TryParse(row.Field<string>(rptField.reportFieldName), out convertedDec) ? convertedDec : 0).Sum().ToString("0.##");
                        else if (rptField.aggregationType == (int)pNums.AggregateType.Count)
                            drFooter[i] = dt.Rows.Count.ToString();
                    }
                }


                drFooter[0] = "Totals:  " + drFooter[0].ToString();

                dtFooter.Rows.Add(drFooter);

                ViewState["FooterData"] = dtFooter;
            }

            gvReport.DataSource = dt;
            gvReport.DataBind();

            //We need to add this code for sorting to work
            if (gvReport.HeaderRow != null)
            {
                gvReport.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
            //we need to add this code for sorting to work
            if (gvReport.FooterRow != null)
            {
                gvReport.FooterRow.TableSection = TableRowSection.TableFooter;
            }
            

        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    #region METHODS IMPLEMENTED
    /// <summary>
    /// Rebinds with the builder the first load uses (by createdBy), and rebuilds the legend.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            // Same steps as the first load in Page_Load, but run on demand, so callers can refresh
            // the grid on a postback once Report is set.
            if (Report == null)
            {
                lblReportHeading.Text = "Report could not be loaded.";
                pnlResult.Visible = true;
                return;
            }
            lblReportHeading.Text = Report.name;
            if (Report.createdBy > 0) { BindReportGrid(Report); }
            else { BindReportGridOld(Report); }
            divLegend.InnerHtml = BuildReportLegend(Report);
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Has no body: this control only displays report data, so there is nothing to save.
    /// </summary>
    public void SaveControlData()
    {
    }
    #endregion
    #region EVENTS
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Binding happens only on the first request; postbacks do not rebind here, and
            // ReloadControl does that.
            if (!IsPostBack)
            {
                if (Report == null)
                {
                    lblReportHeading.Text = "Report could not be loaded.";
                    pnlResult.Visible = true;
                    return;
                }
                lblReportHeading.Text = Report.name;

                // A createdBy above zero picks the SQL builder, otherwise the row-by-row builder.
                if (Report.createdBy > 0) { BindReportGrid(Report); }
                else { BindReportGridOld(Report); }

                // The legend is empty unless the checklist test matches.
                divLegend.InnerHtml = BuildReportLegend(Report);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Styles each bound row. Header cells are aligned by column type, data cells are aligned (or,
    /// for the checklist, turned into icons), and the footer is filled from the table the builder
    /// stored in ViewState.
    /// </summary>
    protected void gvReport_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            //add css formatting
            if (e.Row.RowType == DataControlRowType.Header)
            {
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    TableCell currentCell = e.Row.Cells[i];
                    if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(string))
                    {
                        currentCell.Style.Add("text-align", "left");
                        currentCell.Style.Add("vertical-align", "middle");
                    }
                    else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(int))
                    {
                        currentCell.Style.Add("text-align", "right");
                        currentCell.Style.Add("vertical-align", "middle");
                    }
                    else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(decimal))
                    {
                        currentCell.Style.Add("text-align", "right");
                        currentCell.Style.Add("vertical-align", "middle");
                    }
                }
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Same checklist test as the builders; the setup is read again for every data row.
                if(handler.ReturnSetup(false).code == "STUD-1" && Report.name.Contains("Document"))
                {
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        TableCell currentCell = e.Row.Cells[i];

                        currentCell.Style.Add("text-align", "center");
                        currentCell.Style.Add("vertical-align", "middle");

                        // Icons replace column 0 and the columns from index 3 on; columns 1 and 2
                        // keep their text, centered.
                        if (i <= 0 || i >= 3)
                        {
                            // The original word stays in a hidden span ahead of the icon, so the
                            // cell still holds its text. Anything other than Yes, N/A or No,
                            // including an empty cell, becomes the palette-back cross the legend
                            // calls Flag.
                            if (currentCell.Text == "Yes")
                                currentCell.Text = "<span style='display:none'>" + currentCell.Text + "</span><i class=\"fa fa-check-circle-o palette-edit\" aria-hidden=\"true\" ></i>";
                            else if (currentCell.Text == "N/A")
                                currentCell.Text = "<span style='display:none'>" + currentCell.Text + "</span><i class=\"fa fa-check-circle-o palette-add\" aria-hidden=\"true\" ></i>";
                            else if (currentCell.Text == "No")
                                currentCell.Text = "<span style='display:none'>" + currentCell.Text + "</span><i class=\"fa fa-times-circle-o palette-remove\" aria-hidden=\"true\" ></i>";
                            else
                                currentCell.Text = "<span style='display:none'>" + currentCell.Text + "</span><i class=\"fa fa-times-circle-o palette-back\" aria-hidden=\"true\" ></i>";
                        }
                        
                    }
                }
                else
                {
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        TableCell currentCell = e.Row.Cells[i];
                        // The old builder's table is all text, so numeric-looking cells are
                        // right-aligned when IsNumeric accepts them.
                        if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(string))
                        {
                            if(Microsoft.VisualBasic.Information.IsNumeric(e.Row.Cells[i].Text))
                            {
                                currentCell.Style.Add("text-align", "right");
                                currentCell.Style.Add("vertical-align", "middle");
                            }
                            else
                            {
                                currentCell.Style.Add("text-align", "left");
                                currentCell.Style.Add("vertical-align", "middle");
                            }
                        }
                        else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(int))
                        {
                            currentCell.Style.Add("text-align", "right");
                            currentCell.Style.Add("vertical-align", "middle");
                        }
                        else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(decimal))
                        {
                            currentCell.Style.Add("text-align", "right");
                            currentCell.Style.Add("vertical-align", "middle");

                            // Decimal columns, such as SUM or AVG results from BindReportGrid, are
                            // also reformatted for display.
                            e.Row.Cells[i].Text = e.Row.Cells[i].Text.returnFormattedDecimal();
                        }
                    }
                }
            }

            //check the footer data
            if (e.Row.RowType == DataControlRowType.Footer && ViewState["FooterData"] != null)
            {
                // The stored totals are copied cell by cell, in bold and aligned like the header.
                // The grid has a cell for each footer column, since both come from the same report
                // fields.
                DataTable dtFooter = (DataTable)ViewState["FooterData"];

                if (dtFooter != null && dtFooter.Rows.Count > 0)
                {
                    for (int i = 0; i < dtFooter.Columns.Count; i++)
                    {
                        TableCell currentCell = e.Row.Cells[i];
                        if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(string))
                        {
                            currentCell.Style.Add("text-align", "left");
                            currentCell.Style.Add("vertical-align", "middle");
                        }
                        else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(int))
                        {
                            currentCell.Style.Add("text-align", "right");
                            currentCell.Style.Add("vertical-align", "middle");
                        }
                        else if (((AutoGeneratedField)((DataControlFieldCell)currentCell).ContainingField).DataType == typeof(decimal))
                        {
                            currentCell.Style.Add("text-align", "right");
                            currentCell.Style.Add("vertical-align", "middle");
                        }

                        //apply shared style
                        currentCell.Style.Add("font-weight", "bold");

                        //add data
                        e.Row.Cells[i].Text = dtFooter.Rows[0][i].ToString();
                    }
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
