/*
 * Shows and saves a patient's medical history for one surface item as an ASP.NET user control.
 * ReloadControl loads the stored oMedicalPatientHistory, or a blank one, into ViewState.
 * SetupControl then copies its delimited strings into hidden labels and binds the three grids, and
 * each RowDataBound handler rebuilds its row's radio buttons, checkboxes or text boxes from those
 * labels. SaveControlData runs the reverse path: the SetHf methods read the rendered controls back
 * into the labels, and their text is copied onto the history, which is then updated or inserted.
 * The labels are the state shared by both directions, so they must be filled before the grids
 * bind.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_business;
using framework_library;

public partial class controls_module_medicalHistory : UserControl, ISurfaceControlBase
{
    #region Public Properties

    /// <summary>
    /// Kept in ViewState so that the history loaded by ReloadControl, including its recId, is still
    /// there when SaveControlData runs on a later postback. It is null until ReloadControl has run.
    /// </summary>
    public oMedicalPatientHistory MedicalPatientHistory
    {
        get { return (oMedicalPatientHistory)ViewState["medicalPatientHistory"]; }
        set { ViewState["medicalPatientHistory"] = value; }
    }

    /// <summary>
    /// Reads the patient type from the stored "PatientType" surface field of this history's item on
    /// every get, so the value written by the setter to ViewState is never read back here. Without a
    /// saved item or a matching lookup, the result is Adult.
    /// </summary>
    public pNums.PatientType PatientType
    {
        get
        {
            pNums.PatientType _PatientTypeLocal = pNums.PatientType.Adult;

            // Three nested queries find the saved item by its recId, then the field named
            // PatientType_PatientType_PatientType on that item's surface, then that field's data
            // for this item and surface; the data's surfaceFieldLookupID picks the lookup row.
            // Every get repeats all these queries, and BindDataGrids alone reads the property
            // three times.
            foreach (oSurfaceItem _surfaceItem in xData.GetTypedByCriteriaSpecific(sKey.recId, typeof(oSurfaceItem), sKey.sfRecId, MedicalPatientHistory.surfaceItemId.ToString(), string.Empty, sConstant.sClientDB, false))
            {
                foreach (oSurfaceField _oSurfaceField in xData.GetTypedByCriteriaSpecific(sKey.recId,
                        typeof(oSurfaceField), sKey.sfSurfaceIdAndName, _surfaceItem.surfaceId.ToString() + ",PatientType_PatientType_PatientType", string.Empty, sConstant.sClientDB, false))
                {
                    foreach (oSurfaceFieldData _surfaceFieldData in xData.GetTypedByCriteriaSpecific(sKey.recId,
                        typeof(oSurfaceFieldData), "surfaceFieldId,surfaceItemId,surfaceId", _oSurfaceField.recId.ToString() + "," + _surfaceItem.recId.ToString() + "," + _surfaceItem.surfaceId.ToString(),
                        string.Empty, sConstant.sClientDB, false))
                    {
                        // The type name is everything before the first space in the lookup display
                        // text, so "Child 0-12" parses as Child; a display with no space is taken
                        // whole. If several rows match, the last one wins.
                        foreach (oSurfaceLookup _oSurfaceLookup in xData.GetTypedByCriteriaSpecific(sKey.recId,
                            typeof(oSurfaceLookup), sKey.sfRecId, _surfaceFieldData.surfaceFieldLookupID.ToString(), string.Empty, sConstant.sClientDB, false))
                            _PatientTypeLocal = (pNums.PatientType)Enum.Parse(typeof(pNums.PatientType), _oSurfaceLookup.display.Split(' ')[0]);
                    }
                }
            }
            // If the first word of the display is not a pNums.PatientType name, Enum.Parse throws,
            // so the caller's catch block handles it and no value is returned.
            return _PatientTypeLocal;
        }
        set
        {
            ViewState["patientType"] = value;
        }
    }

    #endregion

    #region ReloadControl
    public void ReloadControl(oSurfaceFieldData controlFieldData, Boolean alternateView = false, Boolean readOnly = false)
    {
        try
        {
            // If no stored history has this surface item id, this blank one, carrying only the id,
            // is what ends up in ViewState.
            oMedicalPatientHistory _mph = new oMedicalPatientHistory();
            _mph.surfaceItemId = controlFieldData.surfaceItemId;

            // If several stored rows match, the loop leaves the last one in _mph.
            foreach (oMedicalPatientHistory _mphLocal in xData.GetTypedByCriteriaSpecific(sKey.recId, typeof(oMedicalPatientHistory),
                    sKey.mphSurfaceItemId, controlFieldData.surfaceItemId.ToString(), string.Empty, sConstant.sClientDB, false))
                _mph = _mphLocal;

            MedicalPatientHistory = _mph;

            SetupControl(MedicalPatientHistory);
        }
        catch (Exception ex)
        {
            // Errors are logged and the user is sent to the error page. Passing false to
            // Response.Redirect does not end the response, so the rest of the page lifecycle still
            // runs; every catch block in these controls follows this pattern.
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion ReloadControl


    #region SaveControlData
    /// <summary>
    /// Requires ReloadControl to have run on an earlier request, because it writes into the
    /// MedicalPatientHistory object held in ViewState.
    /// </summary>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            // The SetHf calls must come first: they rewrite the hidden labels from what the user
            // entered in the grids and lists. Only after that are the label texts copied onto the
            // history.
            SetHfSpefiedConditions();
            SetHfFamily();
            SetHfTreated();
            SetHfPastCurrentData();
            SetHfSocial();

            MedicalPatientHistory.specifiedConditions = hfSpecifiedConditions.Text;
            MedicalPatientHistory.seriousConditions = txtHistorySeriousConditions.Value;
            MedicalPatientHistory.familyConditions = hfFamily.Text;
            MedicalPatientHistory.familyTreated = hfTreated.Text;
            MedicalPatientHistory.hereditaryConditions = txtHistoryHereditaryConditions.Value;
            MedicalPatientHistory.pastCurrentConditions = hfPastCurrentData.Text;
            MedicalPatientHistory.socialConditions = hfSocial.Text;
            MedicalPatientHistory.surfaceItemId = _surfaceFieldData.surfaceItemId;

            // A positive recId means the history already exists, so it is updated. Otherwise it is
            // inserted and the id returned by SaveTyped is stored back, so a second save from the
            // same ViewState updates the row instead of inserting it twice.
            if (MedicalPatientHistory.recId > 0)
                xData.UpdateTyped(sKey.recId, MedicalPatientHistory.recId.ToString(), typeof(oMedicalPatientHistory), MedicalPatientHistory, sConstant.sClientDB, false);
            else
                MedicalPatientHistory.recId = xData.SaveTyped(sKey.recId, typeof(oMedicalPatientHistory), MedicalPatientHistory, sConstant.sClientDB, false);

            // Record the id of the saved history to reload when needed
            _surfaceFieldData.surfaceFieldLookupID = MedicalPatientHistory.recId;
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion SaveControlData

    #region setup/bind controls
    private void SetupControl(oMedicalPatientHistory mph)
    {
        try
        {
            // This only runs when the session holds a patient type, which is stored there as an
            // integer and converted to the enum.
            if (utils.verifySession(sKey.Patient_Type)) PatientType = (pNums.PatientType)Convert.ToInt32(Session[sKey.Patient_Type].ToString());

            // The hidden labels have to be filled before the grids bind, because the row handlers
            // read the labels and not mph.
            BindPatientHistory(mph);

            // Child hides the social history section and words both prompts for a parent. Every
            // other patient type gets the adult wording with social history shown.
            if (PatientType == pNums.PatientType.Child)
            {
                lblConditions.Text = "Has your child ever been diagnosed with any of the following conditions below (click on the tick to select):";
                lblCurrent.Text = "Indicate ALL PAST and CURRENT conditions you feel may be contributing to your child's present problem:";
                divSocialHistory.Visible = false;
            }
            else
            {
                lblConditions.Text = "Have you ever been diagnosed with any of the following conditions below (click on the tick to select):";
                lblCurrent.Text = "Indicate ALL PAST and CURRENT conditions you feel may be contributing to your present problem:";
                divSocialHistory.Visible = true;
            }

            // Redraws the update panel so the rebound grids and the new prompt text reach the
            // browser during a partial postback.
            upMedicalHistory.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    private void BindPatientHistory(oMedicalPatientHistory mph)
    {
        try
        {
            // BindStaticControls and the grids' RowDataBound handlers decide what to select from
            // these labels, so they are set before either runs.
            hfSpecifiedConditions.Text = mph.specifiedConditions;
            txtHistorySeriousConditions.Value = mph.seriousConditions;
            hfFamily.Text = mph.familyConditions;
            hfTreated.Text = mph.familyTreated;
            txtHistoryHereditaryConditions.Value = mph.hereditaryConditions;
            hfPastCurrentData.Text = mph.pastCurrentConditions;
            hfSocial.Text = mph.socialConditions;

            BindStaticControls();
            ClearGrids();
            BindDataGrids();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    /// <summary>
    /// Drops the previous data sources of all three grids; BindDataGrids then assigns fresh tables.
    /// </summary>
    private void ClearGrids()
    {
        grdPastCurrentConditions.DataSource = null;
        grdSocialHistory.DataSource = null;
        grdSpecifiedConditions.DataSource = null;
    }

    /// <summary>
    /// Each piece of hfFamily split on ';', for example "x;y", selects the familyConditions item
    /// with that value. Pieces with no matching item, including the single empty piece from an
    /// empty label, are ignored.
    /// </summary>
    private void BindStaticControls()
    {
        try
        {
            //uncheck checkboxes
            foreach (ListItem i in familyConditions.Items) i.Selected = false;
            foreach (ListItem i in familyTreated.Items) i.Selected = false;

            //set checkboxes for image view
            foreach (string s in hfFamily.Text.Split(Convert.ToChar(";")))
                if (familyConditions.Items.FindByValue(s) != null) familyConditions.Items.FindByValue(s).Selected = true;

            // familyTreated is a RadioButtonList, so hfTreated holds at most one value and is
            // matched whole. An empty or unknown value selects nothing.
            if (familyTreated.Items.FindByValue(hfTreated.Text) != null)
                familyTreated.Items.FindByValue(hfTreated.Text).Selected = true;
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    private void BindDataGrids()
    {
        // Each grid loads oMedicalCondition rows whose fields, named by
        // sKey.mcIsActiveTypePatientType, match "1", the section's condition type and the patient
        // type, in that order, sorted by sKey.sequence. GetHashCode on these enums yields their
        // underlying integer, so each grid shows only its own section's conditions for the current
        // patient type.
        try
        {
            //***************************
            //Fam/Patient Medical History
            //***************************
            DataTable dtSpecifiedConditions = xData.GetTypedByCriteriaSpecificTable(sKey.recId, typeof(oMedicalCondition),
                sKey.mcIsActiveTypePatientType, "1," + pNums.ConditionType.SpecifiedConditions.GetHashCode() + "," + PatientType.GetHashCode(), sKey.sequence, sConstant.sClientDB, false);
            grdSpecifiedConditions.DataSource = dtSpecifiedConditions;
            // DataBind raises grdSpecifiedConditions_RowDataBound for each row, which restores
            // that row's radio buttons from hfSpecifiedConditions.
            grdSpecifiedConditions.DataBind();

            //********************************************
            //Past & Current Conditions Summary:**
            //********************************************
            DataTable dtPastCurrentConditions = xData.GetTypedByCriteriaSpecificTable(sKey.recId, typeof(oMedicalCondition),
                sKey.mcIsActiveTypePatientType, "1," + pNums.ConditionType.PastCurrentConditions.GetHashCode() + "," + PatientType.GetHashCode(), sKey.sequence, sConstant.sClientDB, false);
            grdPastCurrentConditions.DataSource = dtPastCurrentConditions;
            // Binding raises grdPastCurrentConditions_RowDataBound, which fills each row's text
            // boxes from hfPastCurrentData.
            grdPastCurrentConditions.DataBind();

            //********************************************
            //Social History:**
            //********************************************
            DataTable dtSocialHistory = xData.GetTypedByCriteriaSpecificTable(sKey.recId, typeof(oMedicalCondition),
                sKey.mcIsActiveTypePatientType, "1," + pNums.ConditionType.SocialHistory.GetHashCode() + "," + PatientType.GetHashCode(), sKey.sequence, sConstant.sClientDB, false);
            grdSocialHistory.DataSource = dtSocialHistory;
            // Binding raises grdSocialHistory_RowDataBound, which restores frequency and smoking
            // choices from hfSocial.
            grdSocialHistory.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }


    /// <summary>
    /// Builds hfSocial from the social history grid. Each row adds one token per checked smoking
    /// box (SCT_, SCG_, SP_ plus the row id), each ending in ';', then one frequency token (D_, W_,
    /// O_ or N_). Rows are joined with ';', so rows 3 (Never) and 7 (cigarettes, pipe, Daily) give
    /// "N_3;SCT_7;SP_7;D_7". A row with nothing checked adds an empty piece, which matches no token
    /// when split later.
    /// </summary>
    private void SetHfSocial()
    {
        try
        {
            // The first row overwrites the label's old text instead of appending to it. With no
            // data rows at all, the label keeps whatever it held.
            Boolean bFirstPass = true;
            foreach (GridViewRow item in grdSocialHistory.Rows)
            {
                if (item.RowType == DataControlRowType.DataRow)
                {
                    Label lblId = (Label)item.FindControl("lblId");
                    RadioButton optDaily = (RadioButton)item.FindControl("optDaily");
                    RadioButton optWeekends = (RadioButton)item.FindControl("optWeekends");
                    RadioButton optOccassionally = (RadioButton)item.FindControl("optOccassionally");
                    RadioButton optNever = (RadioButton)item.FindControl("optNever");

                    CheckBox chkCig = (CheckBox)item.FindControl("chkCigarettes");
                    CheckBox chkCigars = (CheckBox)item.FindControl("chkCigars");
                    CheckBox chkPipe = (CheckBox)item.FindControl("chkPipe");

                    string sValue = string.Empty;
                    if (chkCig.Checked) sValue += "SCT_" + lblId.Text + ";";
                    if (chkCigars.Checked) sValue += "SCG_" + lblId.Text + ";";
                    if (chkPipe.Checked) sValue += "SP_" + lblId.Text + ";";

                    if (optDaily.Checked) sValue += "D_" + lblId.Text;
                    if (optWeekends.Checked) sValue += "W_" + lblId.Text;
                    if (optOccassionally.Checked) sValue += "O_" + lblId.Text;
                    if (optNever.Checked) sValue += "N_" + lblId.Text;

                    if (bFirstPass)
                    {
                        hfSocial.Text = sValue;
                        bFirstPass = false;
                    }
                    else
                        hfSocial.Text += ";" + sValue;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    private void SetHfSpefiedConditions()
    {
        try
        {
            Boolean bFirstPass = true;
            foreach (GridViewRow item in grdSpecifiedConditions.Rows)
            {
                if (item.RowType == DataControlRowType.DataRow)
                {
                    DataRowView dr = (DataRowView)item.DataItem;
                    Label lblId = (Label)item.FindControl("lblId");
                    RadioButton optPast = (RadioButton)item.FindControl("optPast");
                    RadioButton optCurrent = (RadioButton)item.FindControl("optCurrent");
                    RadioButton optNever = (RadioButton)item.FindControl("optNever");

                    // Each row yields one token (P_, C_ or N_ plus the row id), and a later
                    // checked button overwrites an earlier one. An unchecked row adds an empty
                    // piece, so rows 1 Past, 2 none and 3 Current give "P_1;;C_3".
                    string sValue = string.Empty;
                    if (optPast.Checked) sValue = "P_" + lblId.Text;
                    if (optCurrent.Checked) sValue = "C_" + lblId.Text;
                    if (optNever.Checked) sValue = "N_" + lblId.Text;

                    if (bFirstPass)
                    {
                        hfSpecifiedConditions.Text = sValue;
                        bFirstPass = false;
                    }
                    else
                        hfSpecifiedConditions.Text += ";" + sValue;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    private void SetHfFamily()
    {
        try
        {
            // Cleared first, then each selected value is appended with ';' between them. Two
            // selected values "x" and "y" give "x;y", and none selected leaves the label empty.
            hfFamily.Text = "";
            bool firstPass = true;
            foreach (ListItem item in familyConditions.Items)
            {
                if (item.Selected)
                {
                    if (firstPass)
                    {
                        hfFamily.Text += item.Value;
                        firstPass = false;
                    }
                    else
                        hfFamily.Text += ";" + item.Value;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    public void SetHfTreated()
    {
        try
        {
            // Joins values the same way as SetHfFamily. In a RadioButtonList the user can pick
            // only one item, so the result is a single value or empty, which is the form
            // BindStaticControls matches whole.
            hfTreated.Text = "";
            bool firstPass = true;
            foreach (ListItem item in familyTreated.Items)
            {
                if (item.Selected)
                {
                    if (firstPass)
                    {
                        hfTreated.Text += item.Value;
                        firstPass = false;
                    }
                    else
                        hfTreated.Text += ";" + item.Value;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    /// <summary>
    /// Each row adds three parts in the form "code_id$text", and all parts are joined with '|'. For
    /// example, row 4 gives "TA_4$12|CT_4$physio|CG_4$". Text the user types that contains '|' is
    /// cut there by the split in GetPCItemValue.
    /// </summary>
    private void SetHfPastCurrentData()
    {
        try
        {
            Boolean bFirstPass = true;
            foreach (GridViewRow item in grdPastCurrentConditions.Rows)
            {
                if (item.RowType == DataControlRowType.DataRow)
                {
                    DataRowView dr = (DataRowView)item.DataItem;
                    Label lblId = (Label)item.FindControl("lblId");
                    TextBox txtTreatmentAge = (TextBox)item.FindControl("txtTreatmentAge");
                    TextBox txtCareType = (TextBox)item.FindControl("txtCareType");
                    TextBox txtCareGiver = (TextBox)item.FindControl("txtCareGiver");
                    // The id comes from lblId, which grdPastCurrentConditions_RowDataBound set to
                    // the condition's recId. This ties each token to the condition and not to the
                    // row's position.
                    String TreatmentValue = String.Format("TA_{0}${1}", lblId.Text, txtTreatmentAge.Text);
                    String CareTypeValue = String.Format("CT_{0}${1}", lblId.Text, txtCareType.Text);
                    String CareGiverValue = String.Format("CG_{0}${1}", lblId.Text, txtCareGiver.Text);

                    if (bFirstPass)
                    {
                        // The first row replaces the label's text and later rows append with '|',
                        // so the label ends up holding only the current grid's values.
                        hfPastCurrentData.Text = TreatmentValue + "|" + CareTypeValue + "|" + CareGiverValue;
                        bFirstPass = false;
                    }
                    else
                        hfPastCurrentData.Text += "|" + TreatmentValue + "|" + CareTypeValue + "|" + CareGiverValue;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    /// <summary>
    /// Returns the text saved for a key such as "TA_4" (all of it after the first '$'), or "" when
    /// the key is not found. A part without '$' (typed text cut at a '|') matches no key.
    /// </summary>
    private String GetPCItemValue(string iInputID)
    {
        string[] sLongString = hfPastCurrentData.Text.Split(Convert.ToChar("|"));
        foreach (string sItem in sLongString)
        {
            string[] sShortString = sItem.Split(new[] { '$' }, 2);
            // The exact compare on the key part keeps "TA_4" from matching "TA_41".
            if (sShortString.Length > 1 && iInputID == sShortString[0])
                return sShortString[1];
        }
        return "";
    }

    #endregion setup/bind controls

    #region Page Methods
    protected void Page_Init(object sender, EventArgs e)
    {
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalHistoryControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion

    #region Row Data Bound
    //**********
    // Reset Past & Current Items to Checked (edit only)
    //**********
    protected void grdPastCurrentConditions_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView dr = (DataRowView)e.Row.DataItem;

            //Find controls
            Label lblId = (Label)e.Row.FindControl("lblId"); lblId.Text = dr["recId"].ToString();
            // The label's recId is the key that SetHfPastCurrentData later writes. Each text box
            // gets its saved text, or "" when hfPastCurrentData has no entry for that key.
            TextBox txtTreatmentAge = (TextBox)e.Row.FindControl("txtTreatmentAge"); txtTreatmentAge.Text = GetPCItemValue(String.Format("TA_{0}", dr["recId"]));
            TextBox txtCareType = (TextBox)e.Row.FindControl("txtCareType"); txtCareType.Text = GetPCItemValue(String.Format("CT_{0}", dr["recId"]));
            TextBox txtCareGiver = (TextBox)e.Row.FindControl("txtCareGiver"); txtCareGiver.Text = GetPCItemValue(String.Format("CG_{0}", dr["recId"]));
        }
    }

    //**********
    // Reset Family/Patient Medical History Items to Checked (edit only)
    //**********
    protected void grdSpecifiedConditions_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView dr = (DataRowView)e.Row.DataItem;

            Label lblId = (Label)e.Row.FindControl("lblId"); lblId.Text = dr["recId"].ToString();

            // Splitting into whole tokens makes Contains an exact match, so "P_1" is not found
            // inside "P_12".
            string[] sLongString = hfSpecifiedConditions.Text.Split(Convert.ToChar(";"));
            string hfItemValue = String.Format("N_{0}", lblId.Text);

            RadioButton optNever = (RadioButton)e.Row.FindControl("optNever");
            optNever.Checked = sLongString.Contains(hfItemValue);
            // A group name per row keeps the three buttons of one row mutually exclusive without
            // linking them to the buttons of other rows.
            optNever.GroupName = String.Format("SpecifiedConditions_{0}", lblId.Text);

            hfItemValue = String.Format("P_{0}", lblId.Text);
            RadioButton optPast = (RadioButton)e.Row.FindControl("optPast");
            optPast.Checked = sLongString.Contains(hfItemValue);
            optPast.GroupName = String.Format("SpecifiedConditions_{0}", lblId.Text);

            hfItemValue = String.Format("C_{0}", lblId.Text);
            RadioButton optCurrent = (RadioButton)e.Row.FindControl("optCurrent");
            optCurrent.Checked = sLongString.Contains(hfItemValue);
            optCurrent.GroupName = String.Format("SpecifiedConditions_{0}", lblId.Text);
        }
    }

    //**********
    // Reset Social History Items to Checked (edit only)
    //**********
    protected void grdSocialHistory_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView dr = (DataRowView)e.Row.DataItem;

            Label lblId = (Label)e.Row.FindControl("lblId"); lblId.Text = dr["recId"].ToString();

            // Whole-token split, so Contains matches "D_3" exactly and never "D_31".
            string[] sSocialItems = hfSocial.Text.Split(Convert.ToChar(";"));

            string hfItemValue = String.Format("D_{0}", lblId.Text);
            RadioButton optDaily = (RadioButton)e.Row.FindControl("optDaily");
            optDaily.GroupName = String.Format("SocialHistory_{0}", lblId.Text);
            optDaily.Checked = sSocialItems.Contains(hfItemValue);

            hfItemValue = String.Format("W_{0}", lblId.Text);
            RadioButton optWeekends = (RadioButton)e.Row.FindControl("optWeekends");
            optWeekends.GroupName = String.Format("SocialHistory_{0}", lblId.Text);
            optWeekends.Checked = sSocialItems.Contains(hfItemValue);

            hfItemValue = String.Format("O_{0}", lblId.Text);
            RadioButton optOccassionally = (RadioButton)e.Row.FindControl("optOccassionally");
            optOccassionally.GroupName = String.Format("SocialHistory_{0}", lblId.Text);
            optOccassionally.Checked = sSocialItems.Contains(hfItemValue);

            hfItemValue = String.Format("N_{0}", lblId.Text);
            RadioButton optNever = (RadioButton)e.Row.FindControl("optNever");
            optNever.GroupName = String.Format("SocialHistory_{0}", lblId.Text);
            optNever.Checked = sSocialItems.Contains(hfItemValue);

            // Check for the Smoking condition and apply the correct checklist.  If not Smoking, hide all checklists.
            CheckBox chkCig = (CheckBox)e.Row.FindControl("chkCigarettes");
            CheckBox chkCigars = (CheckBox)e.Row.FindControl("chkCigars");
            CheckBox chkPipe = (CheckBox)e.Row.FindControl("chkPipe");
            // ToLower makes the match case-insensitive, so "Smoking" and "SMOKING" both qualify.
            // Only such a row restores its cigarette, cigar and pipe boxes from the SCT_, SCG_ and
            // SP_ tokens.
            if (dr["condition"].ToString().ToLower() == "smoking") {
                hfItemValue = String.Format("SCT_{0}", lblId.Text);
                chkCig.Checked = sSocialItems.Contains(hfItemValue);

                hfItemValue = String.Format("SCG_{0}", lblId.Text);
                chkCigars.Checked = sSocialItems.Contains(hfItemValue);

                hfItemValue = String.Format("SP_{0}", lblId.Text);
                chkPipe.Checked = sSocialItems.Contains(hfItemValue);
            }
            else
            {
                // Each container is hidden only when the row's template has it, so templates
                // without them still bind. The checkboxes themselves still exist and are read by
                // SetHfSocial.
                Control divCigarettes = e.Row.FindControl("divCigarettes");
                if (divCigarettes != null) divCigarettes.Visible = false;

                Control divCigars = e.Row.FindControl("divCigars");
                if (divCigars != null) divCigars.Visible = false;

                Control divPipe = e.Row.FindControl("divPipe");
                if (divPipe != null) divPipe.Visible = false;
            }
        }
    }
    #endregion
}
