/*
 * Loads stored values for a surface item into the form's field controls, and opens, clones or
 * recomputes items fetched by id. The two SetSurfaceControlState overloads do the same job from
 * different sources, a list of oSurfaceFieldData objects or DataRows: find the field's module,
 * pick its stored value, then either pass a body-map value to client script or call ReloadControl
 * on the matching child control. EditSurface and CloneSurface load one item and send it through
 * PopulateSurfaceForm, the age and patient-type helpers and TogglePanels. CloneSurface sets
 * IsClone first, and both overloads read that flag. UpdateSurfaceActionFields recalculates
 * aggregate fields and saves them; in the try-wrapped methods, errors are logged and the user is
 * redirected to /error.
 */
using Telerik.Web.UI;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp;
using framework_business;
using framework_library;
using System.Net.Mail;

public partial class controls_surface_surface_form : ISurfaceBase
{    
    #region base event methods

    /// <summary>
    /// When relatedField is given, its controlledValue and recId replace the field's own, so the
    /// module and stored value come from the related field. The control name and alternateView
    /// still come from field.
    /// </summary>
    private void SetSurfaceControlState(oSurfaceItem _surfaceItem, ArrayList surfaceFieldData, oSurfaceField field, oSurfaceField relatedField = null)
    {
        string fieldName = field.surfaceFieldName;
        string controlledValue = field.controlledValue;
        bool alternateView = field.alternateView;
        int fieldRecId = field.recId;
        if (relatedField != null)
        {
            controlledValue = relatedField.controlledValue;
            fieldRecId = relatedField.recId;
        }

        string moduleName = string.Empty;
        string controlFile = string.Empty;
        string controlName = string.Empty;
        // If several modules match, the last one wins. If none match, moduleName stays empty, so
        // the field is not treated as a body map, and controlName stays empty as well.
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", controlledValue, "", "pal_", false))
        {
            moduleName = module.module;
            controlFile = module.control;
            controlName = module.objectName + fieldName;
        }
        oSurfaceFieldData fieldData = new oSurfaceFieldData();
        // In clone mode, stored values are skipped entirely, so fieldData stays a new empty object
        // and receives only the ids below.
        if (surfaceFieldData != null && surfaceFieldData.Count > 0 && !IsClone)
        {
            // If several stored records share the field id, the last one wins.
            foreach (oSurfaceFieldData temp in new ArrayList((from srfFieldData in surfaceFieldData.Cast<oSurfaceFieldData>()
                                                              where srfFieldData.surfaceFieldID == fieldRecId
                                                              select srfFieldData).ToList<oSurfaceFieldData>()))
            {
                fieldData = temp;
            }
        }

        // A surfaceFieldID of 0 means no stored record matched. In that case, or when cloning, the
        // object is stamped with this field's id and the given item's id and surface id.
        if (fieldData.surfaceFieldID == 0 || IsClone)
        {
            fieldData.surfaceFieldID = fieldRecId;
            fieldData.surfaceItemId = _surfaceItem.recId;
            fieldData.surfaceId = _surfaceItem.surfaceId;
        }

        #region special types

        // JavaScriptStringEncode keeps quotes or backslashes in the value from breaking the
        // single-quoted script literal. The key is fixed, so ScriptManager registers this script
        // once per page per request and ignores later calls with the same key.
        if (moduleName == "BodyMap")
        {
            string val = fieldData.surfaceFieldValueChar;
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "SetupBodyParts", "SetupBodyParts('" + HttpUtility.JavaScriptStringEncode(val) + "','1');", true);
        }
        else
        {
            // The control is dynamic, so ReloadControl is bound at runtime; a found control
            // without a matching method throws RuntimeBinderException.
            dynamic sfControl = this.FindControl(controlName);

            if (sfControl != null)
            {
                sfControl.ReloadControl(fieldData, alternateView);
            }
        }
        #endregion
    }

    /// <summary>
    /// Same flow as the list overload, but values come from DataRows. Every column goes through
    /// Parse without a guard, so a DBNull or empty cell throws FormatException. In clone mode rows
    /// are still read; only the ids are overwritten afterwards.
    /// </summary>
    private void SetSurfaceControlState(oSurfaceItem _surfaceItem, EnumerableRowCollection<DataRow> fieldDataTableEnum, DataRow fieldRow, oSurfaceField relatedField = null)
    {
        string fieldName = fieldRow["surfaceFieldName"].ToString();
        string controlledValue = fieldRow["controlledValue"].ToString();
        bool alternateView = false;
        // TryParse leaves alternateView false when the cell is empty or not "True"/"False".
        bool.TryParse(fieldRow["alternateView"].ToString(), out alternateView);
        int fieldRecId = int.Parse(fieldRow["recId"].ToString());
        if (relatedField != null)
        {
            controlledValue = relatedField.controlledValue;
            fieldRecId = relatedField.recId;
        }

        string moduleName = string.Empty;
        string controlFile = string.Empty;
        string controlName = string.Empty;
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", controlledValue, "", "pal_", false))
        {
            moduleName = module.module;
            controlFile = module.control;
            controlName = module.objectName + fieldName;
        }
        oSurfaceFieldData fieldData = new oSurfaceFieldData();
        // Where is deferred, so Count() and ToList() each scan the rows again and re-run int.Parse
        // on every surfaceFieldID.
        EnumerableRowCollection<DataRow> fieldRows = fieldDataTableEnum.Where(fieldRowData => int.Parse(fieldRowData["surfaceFieldID"].ToString()) == fieldRecId);
        if (fieldRows.Count() > 0)
        {
            // Each matching row overwrites every property, so the last matching row is the one
            // used.
            foreach (DataRow temp in fieldRows.ToList<DataRow>())
            {
                fieldData.surfaceFieldID = int.Parse(temp["surfaceFieldID"].ToString());
                fieldData.surfaceItemId = int.Parse(temp["surfaceItemId"].ToString());
                fieldData.surfaceId = int.Parse(temp["surfaceId"].ToString());
                fieldData.surfaceFieldValueDate = DateTime.Parse(temp["surfaceFieldValueDate"].ToString());
                fieldData.surfaceFieldValueDecimal = decimal.Parse(temp["surfaceFieldValueDecimal"].ToString());
                fieldData.surfaceFieldValueChar = temp["surfaceFieldValueChar"].ToString();
                fieldData.surfaceFieldValueNum = int.Parse(temp["surfaceFieldValueNum"].ToString());
                fieldData.surfaceFieldValueBool = bool.Parse(temp["surfaceFieldValueBool"].ToString());
                fieldData.surfaceFieldValueTime = DateTime.Parse(temp["surfaceFieldValueTime"].ToString());
                fieldData.surfaceFieldLookupID = int.Parse(temp["surfaceFieldLookupID"].ToString());
            }
        }

        // When cloning, the values copied from the row are kept, but the ids are switched to the
        // current item and surface.
        if (fieldData.surfaceFieldID == 0 || IsClone)
        {
            fieldData.surfaceFieldID = fieldRecId;
            fieldData.surfaceItemId = _surfaceItem.recId;
            fieldData.surfaceId = _surfaceItem.surfaceId;
        }

        #region special types

        if (moduleName == "BodyMap")
        {
            string val = fieldData.surfaceFieldValueChar;
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "SetupBodyParts", "SetupBodyParts('" + HttpUtility.JavaScriptStringEncode(val) + "','1');", true);
        }
        else
        {
            dynamic sfControl = this.FindControl(controlName);

            if (sfControl != null)
            {
                sfControl.ReloadControl(fieldData, alternateView);
            }
        }
        #endregion
    }

    /// <summary>
    /// Fills ddUserLink with active system users for the current setup code, sorted by name. The
    /// comma lists pair up by position: isActive=1, userType=SystemUser, customerCode=setup code.
    /// </summary>
    private void BindUsersToLink()
    {
        try
        {
            DataTable users = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,userType,customerCode", "1," + ((int)pNums.UserType.SystemUser).ToString() + "," + handler.ReturnSetup().code.ToString(), "name", "pal_", true);

            ddUserLink.DataSource = users;
            ddUserLink.DataTextField = @"email";
            ddUserLink.DataValueField = @"recId";
            ddUserLink.DataBind();
            // The "none" entry, value 0, is inserted after DataBind because binding replaces the
            // Items collection.
            ddUserLink.Items.Insert(0, new ListItem("none", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // endResponse is false, so the redirect is queued while the rest of the page lifecycle
            // still runs.
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region base form methods

    /// <summary>
    /// Only the first item with the id is used, because of the break at the end of the loop body.
    /// The grid edit type set on the surface app decides how editing opens.
    /// </summary>
    private void EditSurface(int itemId, RepeaterItem rptItem)
    {
        try
        {
            foreach (oSurfaceItem _surfaceAppItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
            {
                this.SurfaceAppItem = _surfaceAppItem;
                this.SurfaceAppItemId = _surfaceAppItem.recId;
                this.ActiveTabPanel = string.Empty;

                // An id that matches no named member of the enum falls through to the default
                // case.
                switch ((framework_business.pNums.SurfaceGridEditType)Enum.ToObject(typeof(framework_business.pNums.SurfaceGridEditType), this.SurfaceAppGridEditTypeId))
                {
                    case framework_business.pNums.SurfaceGridEditType.Modal:
                        {
                            // Only the modal path stores the item in Session.
                            Session["surfaceAppItem"] = this.SurfaceAppItem;
                            this.PopulateSurfaceForm(_surfaceAppItem, false);
                            this.SetPatientType("PatientType_PatientType_PatientType");
                            this.CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                            this.CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                            TogglePanels("pnlSurfaceForm");

                            if (this.SurfaceApp.isModal)
                            {
                                // The app name is joined directly into the jQuery selector, so it
                                // must form a valid element id.
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + this.SurfaceApp.name + "').modal();", true);
                            }
                            break;
                        }
                    case framework_business.pNums.SurfaceGridEditType.Inline:
                        {
                            // Inline editing needs the repeater row. With a null rptItem, this
                            // case does nothing.
                            if (rptItem != null)
                            {
                                this.ToggleRowEdit(itemId, _surfaceAppItem, true, rptItem);

                                // This is an exact type check, so a parent that derives from
                                // Repeater is not matched.
                                if (rptItem.Parent.GetType() == typeof(Repeater))
                                {
                                    this.KeepSelectedGridTab((Repeater)rptItem.Parent);
                                }
                            }

                            break;
                        }
                    case framework_business.pNums.SurfaceGridEditType.Grid:
                        {
                            if (rptItem != null)
                            {
                                // The parent is cast without a check; a non-Repeater parent throws
                                // InvalidCastException, which the catch turns into the error
                                // redirect.
                                this.ToggleGridEdit(true, (Repeater)rptItem.Parent, itemId, _surfaceAppItem.surfaceId);
                            }

                            break;
                        }
                    default:
                        {
                            this.PopulateSurfaceForm(_surfaceAppItem, false);
                            this.CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                            this.CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                            this.SetPatientType("PatientType_PatientType_PatientType");
                            TogglePanels("pnlSurfaceForm");

                            if (this.SurfaceApp.isModal)
                            {
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + this.SurfaceApp.name + "').modal();", true);
                            }
                            break;
                        }
                }
                break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// IsClone is set before the form is populated and is not reset here; it stays true for
    /// anything that reads it later.
    /// </summary>
    private void CloneSurface(int itemId)
    {
        try
        {
            foreach (oSurfaceItem _surfaceAppItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
            {
                this.IsClone = true;
                this.PopulateSurfaceForm(_surfaceAppItem, false);
                this.CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                this.CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                this.SetPatientType("PatientType_PatientType_PatientType");
                TogglePanels("pnlSurfaceForm");

                if (this.SurfaceApp.isModal)
                {
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + this.SurfaceApp.name + "').modal();", true);
                }

                break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Recomputes aggregate fields: the active grid fields of this surface whose action type is
    /// Aggregate. For each stored record of such a field on this item, actionValue is parsed as the
    /// source field id, and that id with actionSource and the item id go to
    /// GetSurfaceAggregationSum.
    /// </summary>
    private void UpdateSurfaceActionFields(oSurfaceItem _surfaceItem)
    {
        try
        {
            foreach (oSurfaceField aggField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,isGrid,actionType", _surfaceItem.surfaceId + ",1,1," + (int)pNums.ActionType.Aggregate, "", "pal_", false))
            {
                foreach (oSurfaceFieldData _surfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + aggField.recId + "," + _surfaceItem.recId, "", "pal_", false))
                {
                    switch ((framework_business.pNums.FieldType)Enum.ToObject(typeof(framework_business.pNums.FieldType), aggField.surfaceFieldTypeId))
                    {
                        case framework_business.pNums.FieldType.WebIntegerNumber:
                            {
                                int sourceFieldId = 0;
                                if (int.TryParse(aggField.actionValue, out sourceFieldId))
                                {
                                    decimal fieldSum = xData.GetSurfaceAggregationSum(sourceFieldId, aggField.actionSource, _surfaceItem.recId);
                                    int actualFieldSum = 0;
                                    // The decimal sum is truncated toward zero: 12.9 becomes 12
                                    // and -3.7 becomes -3. A value outside int range fails
                                    // TryParse and is stored as 0.
                                    if (!int.TryParse(Math.Truncate(fieldSum).ToString(), out actualFieldSum))
                                        actualFieldSum = 0;

                                    _surfaceFieldData.surfaceFieldValueNum = actualFieldSum;
                                    // The cast throws InvalidCastException if the control with
                                    // this name is not a TextBox; a missing control is just
                                    // skipped.
                                    TextBox txb = (TextBox)pnlSurfaceForm.FindControl(aggField.surfaceFieldName);
                                    if (txb != null)
                                    {
                                        txb.Text = actualFieldSum.ToString();
                                    }
                                }
                                break;
                            }
                        case framework_business.pNums.FieldType.WebDecimal:
                        case framework_business.pNums.FieldType.WebCurrency:
                            {
                                int sourceFieldId = 0;
                                if (int.TryParse(aggField.actionValue, out sourceFieldId))
                                {
                                    // Decimal and currency fields keep the full unrounded sum;
                                    // only the text box shows the formatted value.
                                    _surfaceFieldData.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(sourceFieldId, aggField.actionSource, _surfaceItem.recId);
                                    TextBox txb = (TextBox)pnlSurfaceForm.FindControl(aggField.surfaceFieldName);
                                    if (txb != null)
                                    {
                                        txb.Text = utils.returnFormattedDecimal(_surfaceFieldData.surfaceFieldValueDecimal.ToString(), false);
                                    }
                                }
                                break;
                            }
                    }
                    // The update runs for every record, including other field types and records
                    // whose actionValue did not parse, so those are saved unchanged.
                    xData.UpdateTyped("recId", _surfaceFieldData.recId.ToString(), typeof(oSurfaceFieldData), _surfaceFieldData, "pal_", false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion
}
