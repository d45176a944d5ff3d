/*
 * Edits a patient's symptom, drug and traumatic-event answers for one surface item as a pluggable
 * surface control. ReloadControl loads the stored oMedicalPatientSymptom for the item, or a new
 * one, and keeps it in ViewState. It copies the record's token strings into the hfSymptoms and
 * hfTrauma fields, then binds the grids, whose RowDataBound handlers check radio buttons by
 * matching those tokens. SaveControlData runs the reverse path: it rebuilds the token strings from
 * the checked radio buttons, inserts or updates the record, and hands its recId back through the
 * field data. The patient type picks which symptom and trauma rows are listed and whether the
 * trauma section shows.
 */
using System;
using System.Reflection;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Linq;

using Library = framework_library;
using Types = framework_business.pNums;

public partial class controls_module_medicalSymptoms : System.Web.UI.UserControl, framework_business.ISurfaceControlBase
{
    /// <summary>
    /// Kept in ViewState so the record loaded by ReloadControl, including its recId, survives to
    /// the postback in which SaveControlData runs. It is null until ReloadControl has set it.
    /// </summary>
    public oMedicalPatientSymptom MedicalPatientSymptom
    {
        get
        {
            if (this.ViewState["medicalPatientSymptom"] == null)
                return null;

            return (oMedicalPatientSymptom)this.ViewState["medicalPatientSymptom"];
        }
        set { this.ViewState["medicalPatientSymptom"] = value; }
    }

    /// <summary>
    /// Reading needs MedicalPatientSymptom to be set, since the lookup starts from its
    /// surfaceItemId. The getter never reads ViewState; it always follows the database chain item,
    /// field, field data, lookup.
    /// </summary>
    public Types.PatientType PatientType
    {
        get
        {
            Types.PatientType pt = Types.PatientType.Adult;
            // First lookup: the surface item whose recId is this record's surfaceItemId. Its
            // surfaceId locates the form's field definitions.
            foreach (oSurfaceItem _surfaceItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", MedicalPatientSymptom.surfaceItemId.ToString(), "", "pal_"))
            {
                // The patient type is read from the stored answer to the PatientType field of this
                // record's item on every get, and defaults to Adult when the item is not saved yet or
                // has no answer. If several lookups match, the last one parsed wins.
                foreach (oSurfaceField fld in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", _surfaceItem.surfaceId.ToString() + ",PatientType_PatientType_PatientType", "", "pal_"))
                {
                    // Field names and values are passed as matching comma-separated lists, so this
                    // finds the answer stored for that field on this item and surface.
                    foreach (oSurfaceFieldData fld_data in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceFieldId,surfaceItemId,surfaceId", fld.recId.ToString()+ "," +_surfaceItem.recId.ToString() +","+_surfaceItem.surfaceId.ToString(), "", "pal_"))
                    {
                        // The answer keeps the chosen option's recId in surfaceFieldLookupID,
                        // which is resolved here to the lookup row holding its display text.
                        foreach (oSurfaceLookup lkp in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", fld_data.surfaceFieldLookupID.ToString(), "", "pal_"))
                        {
                            // Only the text before the first space of the lookup's display value
                            // (the whole value when it has none) is parsed. That word must match a
                            // PatientType member name exactly, or Enum.Parse throws.
                            pt = (Types.PatientType)Enum.Parse(typeof(Types.PatientType), lkp.display.Split(' ')[0]);
                        }
                    }
                }
            }
            return pt;
        }
        set { this.ViewState["patientType"] = value; }
    }

    #region ISurfaceControlBase Members

    /// <summary>
    /// Clears any stored patient type, then keeps the last oMedicalPatientSymptom whose
    /// surfaceItemId matches the field data's item. When none match, the new object carrying only
    /// that item id is kept.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            this.ViewState["patientType"] = null;
            oMedicalPatientSymptom _medicalPatientSymptoms = new oMedicalPatientSymptom();
            _medicalPatientSymptoms.surfaceItemId = controlFieldData.surfaceItemId;
            foreach (var mps in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientSymptom), "surfaceItemId", controlFieldData.surfaceItemId.ToString(), "", "pal_"))
                _medicalPatientSymptoms = (oMedicalPatientSymptom)mps;

            MedicalPatientSymptom = _medicalPatientSymptoms;

            SetupControl(MedicalPatientSymptom);
        }

        catch (Exception exc)
        {
            // Errors are logged and the user is sent to the error page. Passing false leaves the
            // response running, so the method returns normally after the redirect is set.
            Library.exception.HandleException("symptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            // The hidden fields must be rebuilt from the radio buttons first, because the record
            // takes its symptoms and traumaticEvents from them.
            SetHfSymptoms();
            SetHfTrauma();
            MedicalPatientSymptom.symptoms = hfSymptoms.Text;
            MedicalPatientSymptom.drugsTaken = txtDrugsTaken.Value;
            MedicalPatientSymptom.traumaticEvents = hfTrauma.Text;
            MedicalPatientSymptom.surfaceItemId = _surfaceFieldData.surfaceItemId;

            // A recId above zero means the record came from the store and is updated in place.
            // Otherwise SaveTyped inserts it, and the returned id is kept so a second save from
            // the same ViewState updates instead of inserting again.
            if (MedicalPatientSymptom.recId > 0)
                framework_business.xData.UpdateTyped("recId", MedicalPatientSymptom.recId.ToString(), typeof(oMedicalPatientSymptom), MedicalPatientSymptom, "pal_");
            else
                MedicalPatientSymptom.recId = framework_business.xData.SaveTyped("recId", typeof(oMedicalPatientSymptom), MedicalPatientSymptom, "pal_");

            // Links the surface field answer to this record by storing its recId where the form
            // keeps a field's value.
            _surfaceFieldData.surfaceFieldLookupID = MedicalPatientSymptom.recId;
        }
        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    /// <summary>
    /// Serializes the symptom grid into hfSymptoms as P_, C_ or N_ plus the row's recId, joined by
    /// semicolons. For example, row 3 marked Past and row 7 Never give "P_3;N_7". A row with
    /// nothing checked adds an empty entry, as in "P_3;;N_7". With no data rows the field keeps its
    /// earlier text.
    /// </summary>
    private void SetHfSymptoms()
    {
        try 
        {
            bool _first = true;
            foreach (GridViewRow row in grdSymptoms.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    DataRowView drv = (DataRowView)row.DataItem;
                    Label lblId = (Label)row.FindControl("lblId");
                    RadioButton optPast = (RadioButton)row.FindControl("optPast");
                    RadioButton optCurrent = (RadioButton)row.FindControl("optCurrent");
                    RadioButton optNever = (RadioButton)row.FindControl("optNever");

                    string token = string.Empty;

                    // The three checks run in order, so if more than one were checked the later
                    // one would win. The shared GroupName normally allows only one.
                    if (optPast.Checked)
                        token = string.Format("P_{0}", lblId.Text);
                    if (optCurrent.Checked)
                        token = string.Format("C_{0}", lblId.Text);
                    if (optNever.Checked)
                        token = string.Format("N_{0}", lblId.Text);

                    // The first token replaces the field's old text rather than appending, so the
                    // string is rebuilt from scratch on each save.
                    if (_first)
                    {
                        hfSymptoms.Text = token;
                        _first = false;
                    }
                    else
                        hfSymptoms.Text = hfSymptoms.Text + ";" + token;

                }
            }
        }
        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Uses the same encoding as SetHfSymptoms with Y_ and N_ tokens, for example "Y_2;N_5".
    /// Whether rows exist depends on BindDataGrids having bound this grid, which it does only for
    /// the YP patient type.
    /// </summary>
    private void SetHfTrauma()
    {
        try
        {
            bool _first = true;
            foreach (GridViewRow row in grdTrauma.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    DataRowView drv = (DataRowView)row.DataItem;
                    Label lblId = (Label)row.FindControl("lblId");
                    RadioButton optYes = (RadioButton)row.FindControl("optYes");
                    RadioButton optNo = (RadioButton)row.FindControl("optNo");

                    string token = string.Empty;

                    if (optYes.Checked)
                        token = string.Format("Y_{0}", lblId.Text);
                    if (optNo.Checked)
                        token = string.Format("N_{0}", lblId.Text);
                    
                    if (_first)
                    {
                        hfTrauma.Text = token;
                        _first = false;
                    }
                    else
                        hfTrauma.Text = hfTrauma.Text + ";" + token;

                }
            }
        }

        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }

    }
    private void SetupControl(oMedicalPatientSymptom MPS)
    {
        try
        {
            BindPatientSymptom(MPS);
        }

        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The hidden fields must hold the stored token strings before BindDataGrids runs, because the
    /// RowDataBound handlers read them to check each row's radio buttons.
    /// </summary>
    private void BindPatientSymptom(oMedicalPatientSymptom MPS)
    {
        try
        {
            hfSymptoms.Text = MPS.symptoms;
            hfTrauma.Text = MPS.traumaticEvents;
            txtDrugsTaken.Value = MPS.drugsTaken;
            BindDataGrids();
        }
        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Binds only active rows for the current patient type. The criteria pair isActive with 1 and
    /// patientType with the enum's integer value, which is what GetHashCode returns for an enum.
    /// </summary>
    private void BindDataGrids()
    {
        try
        {
            if (Library.utils.verifySession("PatientType"))
                PatientType = (Types.PatientType)Convert.ToInt32(Session["PatientType"].ToString());
 
            //Symptoms Grid
            DataTable _symptoms = framework_business.xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalSymptom), "isActive,patientType","1," + PatientType.GetHashCode(),"","pal_");
            grdSymptoms.DataSource = _symptoms;
            grdSymptoms.DataBind();

            // Only the YP type uses the child wording and shows and binds the trauma grid. Every
            // other type gets the adult wording, and the trauma section is hidden and left
            // unbound.
            if (PatientType == Types.PatientType.YP)
            {
                lblSymptomHeading.Text = "Has your child ever or does he/she suffer with any of the following symptoms below (click on the tick to select):";
                lblDrugHeading.Text = "Please list Prescription & Non-Prescription drugs your child takes (if applicable):";
                divTrauma.Visible = true;

                DataTable _traumas = framework_business.xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalTraumaticEvent), "isActive,patientType", "1," +PatientType.GetHashCode(),"","pal_");
                grdTrauma.DataSource = _traumas;
                grdTrauma.DataBind();
            }
            else
            {
                lblSymptomHeading.Text = "Have you ever or do you suffer with any of the following symptoms below (click on the tick to select):";
                lblDrugHeading.Text = "Please list Prescription & Non-Prescription drugs you take (if applicable):";
                divTrauma.Visible = false;
            }
        }
        catch (Exception exc)
        {
            Library.exception.HandleException("medicalSymptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }

        

        
    }
    /// <summary>
    /// Binding is driven by ReloadControl, not by page load; this handler only reads IsPostBack.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            bool isPostBack = this.Page.IsPostBack;
        }
        catch (Exception exc)
        {
            Library.exception.HandleException("symptoms:", MethodBase.GetCurrentMethod().Name, exc, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Runs once per bound row during DataBind. It writes the row's recId into lblId, which
    /// SetHfSymptoms later reads back, and checks whichever option's token appears in hfSymptoms.
    /// </summary>
    protected void grdSymptoms_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView drv = (DataRowView)e.Row.DataItem;
            Label lblId = (Label)e.Row.FindControl("lblId");
            lblId.Text = drv["recId"].ToString();

            //Split out the the value in the Symptom Holding control
            //The Format for the string is never/past/current_recId. ex: N_1
            string[] _symptoms = hfSymptoms.Text.Split(';');
            // Contains on the split array compares whole entries, so N_1 does not match an entry
            // N_12.
            string _value = string.Format("N_{0}", lblId.Text);

            //Set the Never Value
            RadioButton _optNever = (RadioButton)e.Row.FindControl("optNever");
            _optNever.Checked = _symptoms.Contains(_value);
            // Giving all three options of a row the same per-recId group makes them mutually
            // exclusive within the row without linking rows together.
            _optNever.GroupName = string.Format("Symptoms_{0}", lblId.Text);

            //Set the Past Value
            _value = string.Format("P_{0}", lblId.Text);
            RadioButton _optPast = (RadioButton)e.Row.FindControl("optPast");
            _optPast.Checked = _symptoms.Contains(_value);
            _optPast.GroupName = string.Format("Symptoms_{0}", lblId.Text);

            //Set the Current Value
            _value = string.Format("C_{0}", lblId.Text);
            RadioButton _optCurrent = (RadioButton)e.Row.FindControl("optCurrent");
            _optCurrent.Checked = _symptoms.Contains(_value);
            _optCurrent.GroupName = string.Format("Symptoms_{0}", lblId.Text);
        }
    }

    /// <summary>
    /// Mirrors grdSymptoms_RowDataBound for the Yes/No trauma options, reading hfTrauma and
    /// grouping each row's pair as Trauma_ plus its recId.
    /// </summary>
    protected void grdTrauma_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView drv = (DataRowView)e.Row.DataItem;
            Label lblId = (Label)e.Row.FindControl("lblId");
            lblId.Text = drv["recId"].ToString();

            //Split out the the value in the Trauma Holding control
            //The Format for the string is yes/no_recId. ex: N_1
            string[] _trauma = hfTrauma.Text.Split(';');
            string _value = string.Format("N_{0}", lblId.Text);

            //Set the No Value
            RadioButton _optNo = (RadioButton)e.Row.FindControl("optNo");
            _optNo.Checked = _trauma.Contains(_value);
            _optNo.GroupName = string.Format("Trauma_{0}", lblId.Text);

            //Set the Yes Value
            _value = string.Format("Y_{0}", lblId.Text);
            RadioButton _optYes = (RadioButton)e.Row.FindControl("optYes");
            _optYes.Checked = _trauma.Contains(_value);
            _optYes.GroupName = string.Format("Trauma_{0}", lblId.Text);


        }
    }
}
