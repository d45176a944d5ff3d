/*
 * Lists the practice extras for one surface item with a checkbox each, and stores the patient's
 * choice as soon as a box changes. ReloadControl keeps the surface item id in ViewState and binds
 * the list from a stored procedure. chkActive_CheckedChanged finds or creates the
 * oMedicalPatientPracticeExtra record for the clicked extra and this item, sets isActive from the
 * box, writes it, then binds again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_business;
using framework_library;

public partial class controls_module_medicalPracticeExtras : UserControl, ISurfaceControlBase
{
    #region ReloadControl
    public void ReloadControl(oSurfaceFieldData controlFieldData, Boolean alternateView = false, Boolean readOnly = false)
    {
        try
        {
            // The id must be stored before SetupControl runs, because BindPatientPracticeExtras
            // and the checkbox handler both read it from ViewState, including on later postbacks.
            SurfaceItemId = controlFieldData.surfaceItemId; 
            SetupControl();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalPracticeExtrasControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion ReloadControl

    #region SaveControlData
    /// <summary>
    /// Changes are written by chkActive_CheckedChanged as they happen, so this leaves
    /// _surfaceFieldData unchanged.
    /// </summary>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalPracticeExtrasControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion SaveControlData

    #region setup/bind controls
    private void SetupControl()
    {
        try
        {
            BindPatientPracticeExtras();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalPracticeExtrasControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }

    private void BindPatientPracticeExtras()
    {
        try
        {
            List<oDynamicParam> _params = new List<oDynamicParam>();
            oDynamicParam _param = new oDynamicParam();
            _param.paramDisplayName = sKey.surfaceItemId;
            _param.paramObject = SurfaceItemId;
            _params.Add(_param);

            DataTable _dataTable = xData.GetTypedTableByProc(sKey.recId, typeof(oSurfaceFieldData), "sp_GetPracticeExtrasForSurfaceItemId", _params, sConstant.sClientDB, false);
            // Adds a bool column for the list's checkboxes. It is true only when patientActive
            // converts to the string "True", so false, null and DBNull (whose text is "") all give
            // an unchecked box.
            _dataTable.Columns.Add(new DataColumn(sKey.ischecked, typeof(bool)));
            foreach (DataRow _dataRow in _dataTable.Rows) _dataRow[sKey.ischecked] = (_dataRow["patientActive"].ToString() == "True" ? true : false);

            myListView.DataSource = _dataTable;
            myListView.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException(nms.medicalPracticeExtrasControl, System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session[sKey.User], true);
            Response.Redirect(sPath.errorPage, false);
        }
    }
    #endregion setup/bind controls

    #region Page Methods
    protected void Page_Load(object sender, EventArgs e)
    {
    }


    public int SurfaceItemId
    {
        get
        {
            // Returns 0 while no id has been stored, for example before ReloadControl has run.
            if (ViewState["surfaceItemId"] == null)
                return 0;
            return (int)ViewState["surfaceItemId"];
        }
        set { ViewState["surfaceItemId"] = value; }
    }

    #endregion

    #region Event Handlers
    protected void chkActive_CheckedChanged(object sender, EventArgs e)
    {
        if (sender is CheckBox)
        {
            CheckBox _chk = (CheckBox)sender;
            // The checkbox's ValidationGroup carries the practice extra's key, which is then
            // matched through sKey.mpePracticeExtra.
            string _practiceExtra = _chk.ValidationGroup;

            oMedicalPatientPracticeExtra _mppe = new oMedicalPatientPracticeExtra();
            _mppe.surfaceItemId = SurfaceItemId;

            // For each matching extra, its recId is taken, and any existing record for that extra
            // and this surface item replaces _mppe. With several matches, the last one found is
            // kept.
            foreach (oMedicalPracticeExtra  _mpe in xData.GetTypedByCriteriaSpecific(sKey.recId, typeof(oMedicalPracticeExtra), 
                sKey.mpePracticeExtra, _practiceExtra, string.Empty, sConstant.sClientDB, false))
            {
                _mppe.practiceExtraId = _mpe.recId;
                foreach (oMedicalPatientPracticeExtra _mppeLocal in xData.GetTypedByCriteriaSpecific(sKey.recId, typeof(oMedicalPatientPracticeExtra),
                    sKey.mppePracticeExtraIdAndSurfaceItemId, _mppe.practiceExtraId.ToString() + "," + _mppe.surfaceItemId.ToString(), string.Empty, sConstant.sClientDB, false))
                    _mppe = _mppeLocal;
                
            }

            _mppe.isActive = _chk.Checked;
            // A record with a recId above zero is updated; otherwise a new one is inserted with
            // this surface item, the extra's id and the checkbox state.
            if (_mppe.recId > 0)
                xData.UpdateTyped(sKey.recId, _mppe.recId.ToString(), typeof(oMedicalPatientPracticeExtra), _mppe, sConstant.sClientDB, false);
            else
                xData.SaveTyped(sKey.recId, typeof(oMedicalPatientPracticeExtra), _mppe, sConstant.sClientDB, false);

            // Rebinding reloads patientActive from the store, so every checkbox shows what was
            // saved.
            BindPatientPracticeExtras();
        }
    }
    #endregion
}
