/*
 * Runs the admin screen for message campaigns: a list with SMS credit totals, an editor for one
 * campaign's title, type, email or SMS body, schedule and active flag, and a modal that builds the
 * campaign's recipients from a chosen data surface. The campaign being edited is kept in Session
 * under "Campaign", with its id under "CampaignId", and the working recipient table is kept under
 * "dtRecipient". Editing, cloning, saving and the recipient handlers read and replace these
 * entries. Recipient selection cascades: the surface choice fills the number, name and filter
 * lists, the filter fills its values, and Generate merges query rows into the session table. The
 * grid, the include toggles and the recipient save all work from that table. A save checks for a
 * 15-minute time-slot clash, and the Save button is disabled while the included recipient count
 * exceeds the available SMS credit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using framework_business;
using framework_library;
using ASP;

public partial class controls_admin_campaigns : System.Web.UI.UserControl
{
    #region Class Properties

    /// <summary>
    /// Backed by ViewState so the include-all toggle survives postbacks of this control; a missing
    /// entry reads as false, so the first click on the include-all link includes every row.
    /// </summary>
    public bool IncludeAll
    {
        get 
        { 
            if (ViewState["includeAll"] == null)
                return false;
            else
                return (bool)ViewState["includeAll"];         
        }
        set
        {
            ViewState["includeAll"] = value;
        }
    }

    /// <summary>
    /// Recounts on every read by scanning the session recipient table for rows whose isIncluded
    /// renders as "True"; for example, rows marked True, False, True give 2. It reads
    /// Session["dtRecipient"] directly, so it expects BindRecipients or GenerateRecipients to have
    /// stored a table there first.
    /// </summary>
    public int RecipientCount
    {
        get
        {
            int count = 0;
            DataTable dt = (DataTable)Session["dtRecipient"];
            foreach (DataRow row in dt.Rows)
            {
                // Comparing the string form works whether the column holds a boolean or text that
                // renders as "True"; a DBNull renders as an empty string and counts as excluded.
                if (row["isIncluded"].ToString() == "True")
                    count += 1;
            }
            
            return count;
        }
    }

    /// <summary>
    /// Runs a fresh query on every access and takes the first credit record whose customerCode
    /// matches the current setup's code.
    /// </summary>
    public oSMSCredit SMSCredit
    {
        get
        {
            return (oSMSCredit)xData.GetTypedByCriteriaSpecific("recId",typeof(oSMSCredit),
                "customerCode",handler.ReturnSetup(false).code,"","pal_",true)[0];
        }
    }

    #endregion


    #region Standard

    /// <summary>
    /// Binds the campaign list, credit totals and email templates only on the first request; on
    /// postbacks view state keeps these controls, so the event handlers still see the user's
    /// selections.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                BindCampaignData();
                BindTemplates();

                if (utils.verifySession("campaign"))
                {
                    oCampaign _Campaign = (oCampaign)Session["campaign"];
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            // Passing false skips the thread abort that Redirect otherwise raises, so the method
            // returns normally after this call instead of stopping here.
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Fills the three credit labels and the campaign repeater; it is called again after successful
    /// saves, updates and deletes and on cancel, so the list and totals reflect the change.
    /// </summary>
    private void BindCampaignData()
    {
        try
        {
            //Get SMS Credits
            lblTotalCredits.Text = SMSCredit.currentBalance.ToString();
            // Each read of SMSCredit runs its own lookup, so these three labels come from three
            // separate queries.
            lblTotalAllocated.Text = SMSCredit.allocatedBalance.ToString();
            lblTotalAvailable.Text = SMSCredit.availableBalance.ToString();

            // No criteria field or value is passed here, unlike the other lookups, so the result
            // is not narrowed by any field before binding to the repeater.
            ArrayList arrCampaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign),
                "", "", "campaignTitle", "pal_", false);

            rptCampaigns.DataSource = arrCampaigns;
            rptCampaigns.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads templates of one fixed type id into the email template dropdown, which shows
    /// templateName and carries recId as the value.
    /// </summary>
    private void BindTemplates()
    {
        ArrayList arrTemplates = new ArrayList();
        try
        {
            arrTemplates = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate),
                "templateTypeId", "3", "templateName", "pal_", false);

            ddEmailTemplate.DataSource = arrTemplates;
            ddEmailTemplate.DataTextField = "templateName";
            ddEmailTemplate.DataValueField = "recId";
            ddEmailTemplate.DataBind();
            // Inserted after DataBind because binding replaces the item list; its value "0" is
            // what ddEmailTemplate_SelectedIndexChanged treats as no template chosen.
            ddEmailTemplate.Items.Insert(0, new ListItem("None Selected", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("Admin:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("Error.aspx", false);
        }
    }
  
    /// <summary>
    /// Copies a campaign into the editor form. The type and interval lists are bound first because
    /// the selections below can only be set on items that already exist; the ref parameter is only
    /// read here.
    /// </summary>
    private void PopulatePageFormValues(ref oCampaign _Campaign)
    {
        try
        {
            BindCampaignTypes();
            BindCampaignIntervals();

            txtTitle.Value = _Campaign.campaignTitle;
            
            // FindByValue guards the assignment: setting SelectedValue to a value not in a bound
            // list throws, so an unknown or default type just leaves the list's current selection.
            if(ddCampaignType.Items.FindByValue(_Campaign.campaignType.ToString())!=null)
                ddCampaignType.SelectedValue = _Campaign.campaignType.ToString();

            // ToggleMessageTypes reads ddMessageType.SelectedValue, so the type must be set here
            // before the panels are toggled; type 1 fills the email editor, type 2 fills the SMS
            // box, and any other type leaves both editors as they were.
            ddMessageType.SelectedValue = _Campaign.messageType.ToString();

            //show the relevant message holder
            ToggleMessageTypes();
            if (_Campaign.messageType == 1)
                edEmailMessage.Content = _Campaign.campaignBody;
            else if (_Campaign.messageType == 2)
                txbMessageSMS.Value = _Campaign.campaignBody;

            if (ddInterval.Items.FindByValue(_Campaign.interval.ToString()) != null)
                ddInterval.SelectedValue = _Campaign.interval.ToString();

            // A send time in 1901 or earlier is treated as unset and blanks both boxes; otherwise
            // the date is shown as day/month/year and the time as 24-hour hours and minutes.
            if (_Campaign.nextSend.Year > 1901)
            {
                txbStartDate.Text  = _Campaign.nextSend.ToString("dd/MM/yyyy");
                txbTime.Text = _Campaign.nextSend.ToString("HH:mm");
            }
            else
            {
                txbStartDate.Text = string.Empty;
                txbTime.Text = string.Empty;
            }

            chkActive.Checked = _Campaign.isActive;

            string status="";
            // The status row is shown only for saved campaigns with a positive recId. Draft takes
            // precedence; otherwise a lastSent later than the start of 1900 means Sent, and
            // anything else is Pending.
            divCurrentState.Visible = (_Campaign.recId > 0);
            if (_Campaign.isDraft)
                status = "Draft";
            else if(_Campaign.lastSent > Convert.ToDateTime("1900-01-01"))
                status = "Sent";
            else
                status="Pending";
            lblCurrentState.Text = status;
            
            // Recipients are tied to a saved campaign id, so a campaign without a positive recId,
            // such as a clone, hides the recipient section instead of loading a list.
            if (_Campaign.recId > 0)
            {
                divRecipients.Visible = true;
                BindRecipients(_Campaign.recId);
            }
            else
                divRecipients.Visible = false;

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the campaign's recipients flagged isIncluded as a DataTable and stores it as the
    /// session recipient table that RecipientCount, the grid and the recipient save work on. Save
    /// is then enabled only while the included count fits the available credit.
    /// </summary>
    private void BindRecipients(int campaignId)
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient),
                "campaignId,isIncluded", campaignId.ToString() + ",1", "recipientName", "pal_", false);
            
            Session["dtRecipient"] = dt;

            // This label counts every loaded row, while the credit check below uses
            // RecipientCount, which counts only rows whose isIncluded renders as "True".
            lblRecipientCount.Text = "Number of Recipients: " + dt.Rows.Count.ToString();
            
            //currently no changes in logic so campaign is unable to be saved if we do not have the correct number of sms credits
            if (RecipientCount > SMSCredit.availableBalance)
            {
                // For example, 120 included recipients against 100 available credits disables Save
                // and turns the label red; 100 against 100 keeps Save enabled, because the test is
                // strictly greater.
                btnSave.Enabled = false;
                lblRecipientCount.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                btnSave.Enabled = true;
                // Color.Empty removes the red, so the label falls back to its styled colour.
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the active campaign types; when there is exactly one, the list is disabled because
    /// there is nothing to choose, but its selected value is still parsed on save.
    /// </summary>
    private void BindCampaignTypes()
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignType), "isActive", "1", "", "pal_", false);

            ddCampaignType.DataSource = dt;
            ddCampaignType.DataTextField = "campaignType";
            ddCampaignType.DataValueField = "recId";
            ddCampaignType.DataBind();

            if (dt.Rows.Count == 1)
                ddCampaignType.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Follows the same pattern for active intervals; the value is the interval recId, which
    /// SavePageFormValues compares with 1 to decide whether the campaign recurs.
    /// </summary>
    private void BindCampaignIntervals()
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignInterval), "isActive", "1", "", "pal_", false);

            ddInterval.DataSource = dt;
            ddInterval.DataTextField = "interval";
            ddInterval.DataValueField = "recId";
            ddInterval.DataBind();

            if (dt.Rows.Count == 1)
                ddInterval.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form into the campaign but leaves recId, isDraft, dateSaved, createdBy and the
    /// contact fields alone, so callers set those themselves. A parse failure is logged and
    /// rethrown, so the caller's catch redirects and the database call is never reached.
    /// </summary>
    private void SavePageFormValues(ref oCampaign _Campaign)
    {
        try
        {
            _Campaign.campaignTitle = txtTitle.Value;
            _Campaign.campaignType =  int.Parse(ddCampaignType.SelectedValue);
            _Campaign.messageType = int.Parse(ddMessageType.SelectedValue);

            // The body comes from the editor that matches the message type; type 0, or any other
            // value, stores an empty body.
            if (_Campaign.messageType == 1)
                _Campaign.campaignBody = edEmailMessage.Content;
            else if (_Campaign.messageType == 2)
                _Campaign.campaignBody = txbMessageSMS.Value;
            else
                _Campaign.campaignBody = "";

            _Campaign.interval = int.Parse(ddInterval.SelectedValue);
            // Only interval id 1 counts as one-off; every other interval id marks the campaign as
            // recurring.
            if (_Campaign.interval == 1)
                _Campaign.isRecurring = false;
            else
                _Campaign.isRecurring = true;

            // With no date entered the start date defaults to today, and with no time entered the
            // default DateTime adds a TimeOfDay of zero, so the send falls at midnight.
            DateTime StartDate = System.DateTime.Now;
            DateTime startTime = new System.DateTime();

            if (txbStartDate.Text != string.Empty)
                StartDate = utils.formatStringToDate(txbStartDate.Text);

            if (txbTime.Text != string.Empty)
                startTime = Convert.ToDateTime(txbTime.Text);

            // Takes the date part and adds the parsed time of day; for example, a time box of
            // 14:30 gives the start date at 14:30:00, whatever date Convert.ToDateTime attached to
            // the time.
            _Campaign.nextSend = StartDate.Date.Add(startTime.TimeOfDay);
            _Campaign.isActive = chkActive.Checked;
            _Campaign.dateUpdated = System.DateTime.Now;
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            // Rethrown so the caller does not save a campaign the form could not fill.
            throw;
        }
    }

    /// <summary>
    /// Switches between the list panel and the editor panel; an unrecognised name changes neither,
    /// but the result message is hidden in every case.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlCampaignPage":
                pnlCampaignPage.Visible = true;
                pnlCampaignList.Visible = false;
                break;
            case "pnlCampaignList":
                pnlCampaignPage.Visible = false;
                pnlCampaignList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Value 0 hides both editors, 1 shows email, 2 shows SMS, and any other value leaves their
    /// visibility unchanged.
    /// </summary>
    private void ToggleMessageTypes()
    {
        switch (ddMessageType.SelectedValue)
        {
            case "0":
                pnlEmailMessage.Visible = false;
                pnlSMSMessage.Visible = false;
                break;
            case "1":
                pnlEmailMessage.Visible = true;
                pnlSMSMessage.Visible = false;
                break;
            case "2":
                pnlEmailMessage.Visible = false;
                pnlSMSMessage.Visible = true;
                break;
        }
    }
    
    /// <summary>
    /// Stores the chosen source surface, number, name and filter choices on the session campaign
    /// and writes them to the database. It then appends surface rows not already present to the
    /// campaign's saved included recipients and rebinds the grid with the result.
    /// </summary>
    private void GenerateRecipients(bool clearExisting=true)
    {
        try
        {
            int surfaceId = Convert.ToInt32(ddRecipientSurface.SelectedValue.ToString());
            string filterField = ddRecipientFilter.SelectedValue.ToString();
            string filterValues = string.Empty;
            // Each selected value is wrapped in single quotes, with any quote inside it doubled,
            // and the values are joined with commas; selections A and x'y give 'A','x''y'. The
            // same string is stored as the campaign's filterValue.
            foreach (ListItem item in lstRecipientFilterValue.Items.GetSelectedItems())
                if (item.Selected)
                    if (filterValues == string.Empty)
                        filterValues = filterValues + "'" + item.Value.ToString().Replace("'", "''") + "'";
                    else
                        filterValues = filterValues + ",'" + item.Value.ToString().Replace("'", "''") + "'";

            string wherePredicate = "";
            // A filter field of "0" is the "select..." placeholder, meaning no filter, so the
            // predicate stays empty; otherwise it takes the form field IN ('A','B'), and the count
            // for the same predicate is passed to the paged fetch below.
            if (filterField != "0")
                wherePredicate = filterField + " IN (" + filterValues + ")";

            //get new count
            int newCount = xData.GetSurfaceQueryDataCount(surfaceId,0,"", wherePredicate, false);
            
            //save the campaign
            oCampaign campaign = (oCampaign)Session["Campaign"];

            // The campaign is read from the "Campaign" session entry set by edit, save or the
            // recipient-list link; if it is missing, the property writes throw and the catch
            // redirects.
            campaign.contactSourceSurface = surfaceId;
            campaign.contactNumberField = ddRecipientNumber.SelectedValue.ToString();
            campaign.contactNameField = ddRecipientName.SelectedValue.ToString();
            campaign.filterField = filterField;
            campaign.filterValue = filterValues;
            xData.UpdateTyped("recId", campaign.recId.ToString(), typeof(oCampaign), campaign, "pal_", false);

            // Starts from the campaign's stored included recipients, so saved rows keep their real
            // recIds and Generate only adds to them.
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCampaignRecipient),
                    "campaignId,isIncluded", campaign.recId.ToString() + ",1", "recipientName", "pal_", false);

            // Surface rows are fetched with the current user's recId and the same predicate, then
            // projected down to just the chosen name and number columns.
            DataView filteredRows = new DataView(xData.GetSurfaceQueryDataPaged(surfaceId, 0, newCount, "", "", handler.ReturnUser().recId, 0, wherePredicate, true, false));

            DataTable dtTemp = filteredRows.ToTable("Recipients", false,
                    new string[] { ddRecipientName.SelectedValue.ToString(), ddRecipientNumber.SelectedValue.ToString() });

            // New rows start excluded, so generating adds candidates without ticking them; the
            // user includes them in the grid or with include-all.
            foreach (DataRow row in dtTemp.Rows)
            {
                DataRow _newRow = dt.NewRow();
                _newRow["recipientName"] = row[ddRecipientName.SelectedValue.ToString()].ToString();
                _newRow["recipientNumber"] = row[ddRecipientNumber.SelectedValue.ToString()].ToString();
                _newRow["isIncluded"] = false;
                //a key of its own (negative, never a saved recId), so ticking a new row flips that row and not the first new one
                _newRow["recId"] = -(dt.Rows.Count + 1);

                // A row whose name and number both match a row already in the table, whether saved
                // or added earlier in this loop, is dropped, so repeats in the surface collapse to
                // one entry. For example, with 5 rows present the next added row gets recId -6,
                // and a skipped duplicate does not use up a number.
                var count = dt.AsEnumerable().Where(r => r.Field<string>("recipientName") == _newRow["recipientName"].ToString() &&
                    r.Field<string>("recipientNumber") == _newRow["recipientNumber"].ToString()).AsDataView().Count;
                if (count == 0)
                    dt.Rows.Add(_newRow);
            }

            // The merged table replaces the session copy, so RecipientCount, the checkbox handler
            // and the recipient save all see the generated rows.
            Session["dtRecipient"] = dt;
            grdRecipients.DataSource = dt;
            grdRecipients.DataBind();
            
            lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
            // Update is called so the recipient panel re-renders with the new grid and count on
            // this partial postback.
            upRecipient.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
  
    /// <summary>
    /// Rejects a schedule within 15 minutes of another campaign on the same day. The send time is
    /// rebuilt from the form the same way SavePageFormValues does. The current campaign's recId and
    /// the start date, formatted month/day/year, are passed as the lookup criteria.
    /// </summary>
    private Boolean ValidateCampaign()
    {
        Boolean valid = true;
        try
        {
            DateTime StartDate = System.DateTime.Now;
            DateTime startTime = new System.DateTime();

            if (txbStartDate.Text != string.Empty)
                StartDate = utils.formatStringToDate(txbStartDate.Text);

            if (txbTime.Text != string.Empty)
                startTime = Convert.ToDateTime(txbTime.Text);

            DateTime dtNextSend = StartDate.Date.Add(startTime.TimeOfDay);
            
            int currentid = 0;
            // With no campaign in session the id passed to the lookup stays 0.
            if (utils.verifySession("Campaign"))
                currentid = ((oCampaign)Session["Campaign"]).recId;
            
            //check to see if there is any campaigns on the same date within 15 mins of each other
            ArrayList arrCampaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign),
                "recId,~DATEONLYnextSend", "~<>" + currentid.ToString() + "," + StartDate.ToString("MM/dd/yyyy"), "", "pal_", false);

            foreach (oCampaign item in arrCampaigns)
            {
                DateTime dtSavedNextSend = item.nextSend;
                // The difference is the saved time minus the new time in minutes, and both bounds
                // are strict: a saved 10:00 against a new 10:10 gives -10 and fails, while against
                // 10:15 it gives -15 and passes. Each clash rewrites the message, so only the last
                // one found is shown.
                double timeDifference = dtSavedNextSend.Subtract(dtNextSend).TotalMinutes;

                if(timeDifference<15 && timeDifference>-15)
                {
                    valid = false;
                    pnlResult.Visible = true;
                    lblResult.Text = "Campaign (" + item.campaignTitle + " - " + item.nextSend.ToString("dd/MM/yyyy hh:mm tt") + ") already exists for that time slot";
                }
            }
        }
        catch (Exception ex)
        {
            // On an error the campaign counts as invalid, so the save handler skips saving after
            // the redirect has been issued.
            valid = false;
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
        return valid;
    }

    /// <summary>
    /// Binds active surfaces with a "select..." entry of value 0, then reselects the session
    /// campaign's saved surface. It calls the surface change handler directly with nulls, which
    /// that handler does not use, so the dependent number, name and filter lists are rebuilt and
    /// restored too.
    /// </summary>
    private void BindSurfaces()
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
            ddRecipientSurface.DataSource = dt;
            ddRecipientSurface.DataTextField = "surface";
            ddRecipientSurface.DataValueField = "recId";
            ddRecipientSurface.DataBind();
            ddRecipientSurface.Items.Insert(0, new ListItem("select...", "0"));

            if (utils.verifySession("Campaign"))
            {
                oCampaign campaign = (oCampaign)Session["Campaign"];
                if (ddRecipientSurface.Items.FindByValue(campaign.contactSourceSurface.ToString()) != null)
                {
                    ddRecipientSurface.Items.FindByValue(campaign.contactSourceSurface.ToString()).Selected = true;
                    ddRecipientSurface_SelectedIndexChanged(null, null);
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Clears the session campaign and id, then fills the form from a freshly constructed campaign
    /// object so the editor starts from its blank state.
    /// </summary>
    protected void btnNewCampaign_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCampaignPage");

            Session["CampaignId"] = 0;
            utils.disposeSession("Campaign");
            oCampaign _Campaign = new oCampaign();
            PopulatePageFormValues(ref _Campaign);

            // Hidden after PopulatePageFormValues because its ToggleMessageTypes call may have
            // shown a panel for the default message type.
            pnlEmailMessage.Visible = false;
            pnlSMSMessage.Visible = false;

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the campaign whose recId is in the link's CommandArgument, fills the form from the
    /// first match and stores it in session. A non-positive id does nothing; an id with no match
    /// still switches to the editor with the form unchanged.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        ArrayList arrCampaigns = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    Session["CampaignId"] = campaignId;

                    arrCampaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign),
                        "recId", campaignId.ToString(), "", "pal_", false);

                    // The loop breaks after its first pass, so only the first result, if any, is
                    // used.
                    foreach (object item in arrCampaigns)
                    {
                        campaign = (oCampaign)item;
                        PopulatePageFormValues(ref campaign);
                        Session["Campaign"] = campaign;
                        break;
                    }

                    TogglePanels("pnlCampaignPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Loads a campaign as edit does, but clears recId and appends " (Cloned)" to the title. The
    /// form therefore hides the recipient and status rows, and a later save or draft takes the
    /// insert branch, where the new title is checked for duplicates.
    /// </summary>
    protected void lnkClone_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        ArrayList arrCampaigns = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    //Set SessionId to 0
                    Session["CampaignId"] = 0;

                    arrCampaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign),
                        "recId", campaignId.ToString(), "", "pal_", false);

                    foreach (object item in arrCampaigns)
                    {
                        campaign = (oCampaign)item;
                        campaign.recId = 0;
                        campaign.campaignTitle = campaign.campaignTitle + " (Cloned)";
                        PopulatePageFormValues(ref campaign);
                        Session["Campaign"] = campaign;
                        break;
                    }

                    TogglePanels("pnlCampaignPage");
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes by the CommandArgument id; the list and the confirmation are refreshed only when the
    /// delete reports success, otherwise nothing visible changes.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (xData.DeleteTyped("recId", campaignId.ToString(), typeof(oCampaign), "pal_", true))
                {
                    BindCampaignData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Campaign was deleted successfully.";
                }

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Drops the edit state from session and returns to a rebound campaign list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["CampaignId"] = 0;
            utils.disposeSession("Campaign");
            BindCampaignData();
            TogglePanels("pnlCampaignList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Checks the time slot first. A session campaign with a positive recId is updated in place as
    /// non-draft. Otherwise the form becomes a new campaign, inserted with its creator and save
    /// time only when no campaign already has the same title.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oCampaign _Campaign = new oCampaign();
        try
        {
            if (ValidateCampaign())
            {
                if (utils.verifySession("Campaign") && ((oCampaign)Session["Campaign"]).recId > 0)
                {
                    _Campaign = (oCampaign)Session["Campaign"];
                    // isDraft is set here because SavePageFormValues does not touch it.
                    _Campaign.isDraft = false;
                    SavePageFormValues(ref _Campaign);

                    // If the update returns false, the form stays as it is and no message is
                    // shown.
                    if (xData.UpdateTyped("recId", _Campaign.recId.ToString(), typeof(oCampaign), _Campaign, "pal_", false))
                    {
                        Session["CampaignId"] = _Campaign.recId;
                        Session["Campaign"] = _Campaign;
                        BindCampaignData();

                        pnlResult.Visible = true;
                        lblResult.Text = "your changes were updated successfully.";
                    }
                }
                else
                {
                    SavePageFormValues(ref _Campaign);

                    if (!xData.VerifyExists("recId", typeof(oCampaign),
                        "campaignTitle", _Campaign.campaignTitle, "", "pal_", false))
                    {
                        _Campaign.dateSaved = System.DateTime.Now;
                        _Campaign.isDraft = false;

                        oUser usr = handler.ReturnUser();
                        _Campaign.createdBy = usr.recId;

                        // SaveTyped returns the new recId; a value above zero is taken as success,
                        // stored in session and used to refill the form, which now shows the
                        // recipient section because the recId is positive.
                        _Campaign.recId = xData.SaveTyped("recId", typeof(oCampaign), _Campaign, "pal_", false);

                        if (_Campaign.recId > 0)
                        {
                            Session["CampaignId"] = _Campaign.recId;
                            Session["Campaign"] = _Campaign;

                            BindCampaignData();
                            PopulatePageFormValues(ref _Campaign);
                            pnlResult.Visible = true;
                            lblResult.Text = "the Campaign was created successfully.";
                        }
                    }
                    else
                    {
                        pnlResult.Visible = true;
                        lblResult.Text = "A campaign with this title already exists on the system";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Mirrors btnSave_Click with isDraft set to true, but does not call ValidateCampaign, so a
    /// draft may share a time slot with another campaign.
    /// </summary>
    protected void btnDraft_Click(object sender, EventArgs e)
    {
        oCampaign _Campaign = new oCampaign();
        try
        {
            if (utils.verifySession("Campaign") && ((oCampaign)Session["Campaign"]).recId > 0)
            {
                _Campaign = (oCampaign)Session["Campaign"];
                _Campaign.isDraft = true;
                SavePageFormValues(ref _Campaign);

                if (xData.UpdateTyped("recId", _Campaign.recId.ToString(), typeof(oCampaign), _Campaign, "pal_", false))
                {
                    Session["CampaignId"] = _Campaign.recId;
                    Session["Campaign"] = _Campaign;
                    BindCampaignData();

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                SavePageFormValues(ref _Campaign);

                if (!xData.VerifyExists("recId", typeof(oCampaign),
                    "campaignTitle", _Campaign.campaignTitle, "", "pal_", false))
                {
                    _Campaign.dateSaved = System.DateTime.Now;
                    _Campaign.isDraft = true;
                    oUser usr = handler.ReturnUser();
                    _Campaign.createdBy = usr.recId;
                    _Campaign.recId = xData.SaveTyped("recId", typeof(oCampaign), _Campaign, "pal_", false);
                    
                    if (_Campaign.recId > 0)
                    {
                        Session["CampaignId"] = _Campaign.recId;
                        Session["Campaign"] = _Campaign;

                        BindCampaignData();
                        PopulatePageFormValues(ref _Campaign);
                        pnlResult.Visible = true;
                        lblResult.Text = "the Campaign was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A campaign with this title already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Choosing type "1" replaces the SMS text with a fixed reminder whose brace placeholders are
    /// stored as literal text; other types leave the text untouched.
    /// </summary>
    protected void ddCampaignType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            switch(ddCampaignType.SelectedValue)
            {
                case "1":
                    txbMessageSMS.Value = "Dear {name}, this is just a reminder of your appointment with {customer} tomorrow, {startDate} at {startTime}.See you then.";
                    break;

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    protected void ddMessageType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleMessageTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// "0" is the "None Selected" entry and leaves the editor content alone; otherwise the matching
    /// template's content replaces it, and the last match wins if the lookup returns several.
    /// </summary>
    protected void ddEmailTemplate_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddEmailTemplate.SelectedValue != "0")
            {
                ArrayList arrTemplates = new ArrayList();

                arrTemplates = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate),
                    "recId", ddEmailTemplate.SelectedValue, "", "pal_", false);

                foreach (oTemplate item in arrTemplates)
                    edEmailMessage.Content = item.templateContent;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Sends the current editor content once to the typed test addresses, but only when both are
    /// non-empty; otherwise nothing is sent and the result label is left as it was.
    /// </summary>
    protected void lnkSendEmailTest_Click(object sender, EventArgs e)
    {
        try
        {
            if (edEmailMessage.Content != string.Empty && txtTestEmails.Value != string.Empty)
            {
                oEmail email = new oEmail();

                email.Subject = txtTitle.Value;
                email.Body = edEmailMessage.Content;

                //need to update the image addresses once merged
                email.Body = email.Body.Replace("src=\"/images", "src=\"" + handler.ReturnConfigAppSetting("WebAddy") + "/images");
                // The {WebAddress} token is replaced with the same configured site address that
                // prefixes the image paths above.
                email.Body = email.Body.Replace("{WebAddress}", handler.ReturnConfigAppSetting("WebAddy"));

                email.toAddress = txtTestEmails.Value;
                email.fromAddress = handler.ReturnConfigAppSetting("from");

                bool sentOK = communication.SendAnEmail(email, "");

                lblResultEmailTest.Visible = true;
                if (sentOK)
                    lblResultEmailTest.Text = "Email Test message was sent successfully.";
                else
                    lblResultEmailTest.Text = "Email Test message failed to send.";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// A comma in the numbers box switches to one batch call over the split numbers; otherwise a
    /// single send is made. In either case a negative state is treated as failure and its detail is
    /// shown.
    /// </summary>
    protected void lnkSendTextSMS_Click(object sender, EventArgs e)
    {
        try
        {
            if (txbMessageSMS.Value != string.Empty && txtMobileNumbers.Value != string.Empty)
            {

                lblResultSMSTest.Visible = true;

                if (txtMobileNumbers.Value.Contains(','))
                {
                    //group message send
                    int sentState = xSendEasy.SendSMSBatch(handler.ReturnConfigAppSetting("smsU").ToString(),
                        handler.ReturnConfigAppSetting("smsP").ToString(), txtMobileNumbers.Value.Split(','),
                        txbMessageSMS.Value, "", "", "", "", "", "");

                    if (sentState < 0)
                        lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(sentState);
                    else
                        lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                }
                else
                {
                    //single message send
                    long sentState = xSendEasy.SendSMS(handler.ReturnConfigAppSetting("smsU").ToString(),
                        handler.ReturnConfigAppSetting("smsP").ToString(), txtMobileNumbers.Value,
                        txbMessageSMS.Value, "", "", "", "", "", "");
                    // The single send returns a long, which is narrowed to int for
                    // ReturnErrorDetail, the same type the batch call returns.
                    if (sentState < 0)
                        lblResultSMSTest.Text = "SMS Failed: " + xSendEasy.ReturnErrorDetail(Convert.ToInt32(sentState));
                    else
                        lblResultSMSTest.Text = "SMS Test message was sent successfully.";
                    
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    #endregion

    #region Recipient List Management

    /// <summary>
    /// Opens the recipient modal for the session campaign: surfaces and their saved choices are
    /// rebound, the panel is refreshed, and a startup script shows the modal on the client.
    /// </summary>
    protected void lnkRecipients_Click(object sender, EventArgs e)
    {
        BindSurfaces();
        upRecipient.Update();
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('show');", true);
    }

    /// <summary>
    /// Rebuilds the number, name and filter dropdowns for the chosen surface, each with a
    /// "select..." entry of value 0. Number candidates start with the surface's active fields that
    /// have mobile-number validation. The handler then reselects the session campaign's saved
    /// fields and, when a saved filter field is found, loads its values by calling the filter
    /// handler directly.
    /// </summary>
    protected void ddRecipientSurface_SelectedIndexChanged(object sender, EventArgs e)
    {

        try
        {
            if (ddRecipientSurface.SelectedValue != null)
            {
                //populate the Number and Name list
                DataTable dtNumber = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField),
                    "isActive,validationType,surfaceId", "1," + ((int)oSurfaceField.validation.MobileNumber).ToString() +
                    "," + ddRecipientSurface.SelectedValue.ToString(), "surfaceFieldName", "pal_", false);

                // A relational field becomes a number candidate when the field named by its
                // relationalFields has mobile-number validation; the relational field's own row,
                // looked up by fld.recId, is merged once for each such match.
                foreach (oSurfaceField fld in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "isActive,surfaceFieldTypeId,surfaceId", "1," + ((int)oSurfaceField.fieldType.relational).ToString() +
                    "," + ddRecipientSurface.SelectedValue.ToString(), "surfaceFieldName", "pal_", false))
                {
                    foreach (oSurfaceField relfld in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "recId,validationType", fld.relationalFields + "," + ((int)oSurfaceField.validation.MobileNumber).ToString(), "", "pal_", false))
                    {
                        DataTable dtRelational = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField),
                        "recId", fld.recId.ToString(), "", "pal_", false);

                        dtNumber.Merge(dtRelational);
                    }
                }

               
                ddRecipientNumber.DataSource = dtNumber;
                ddRecipientNumber.DataTextField = "surfaceFieldDisplay";
                ddRecipientNumber.DataValueField = "surfaceFieldName";
                ddRecipientNumber.DataBind();
                ddRecipientNumber.Items.Insert(0, new ListItem("select...", "0"));

                // Name candidates are the surface's active fields whose type matches the criteria
                // value built from the text and relational type ids.
                DataTable dtList = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField),
                    "isActive,surfaceFieldTypeId,surfaceId", "1,~()" + ((int)oSurfaceField.fieldType.text).ToString() + "|" + ((int)oSurfaceField.fieldType.relational).ToString() +
                    "," + ddRecipientSurface.SelectedValue.ToString(), "surfaceFieldName", "pal_", false);

                ddRecipientName.DataSource = dtList;
                ddRecipientName.DataTextField = "surfaceFieldDisplay";
                ddRecipientName.DataValueField = "surfaceFieldName";
                ddRecipientName.DataBind();
                ddRecipientName.Items.Insert(0, new ListItem("select...", "0"));

                //populate the Filter on list
                DataTable dtFilter = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField),
                    "isActive,surfaceFieldTypeId,surfaceId", "1," + ((int)oSurfaceField.fieldType.dropdown).ToString() +
                    "," + ddRecipientSurface.SelectedValue.ToString(), "surfaceFieldName", "pal_", false);

                // Filter candidates are the surface's active dropdown-type fields, shown by
                // display name with surfaceFieldName as the value used in the predicate.
                ddRecipientFilter.DataSource = dtFilter;
                ddRecipientFilter.DataTextField = "surfaceFieldDisplay";
                ddRecipientFilter.DataValueField = "surfaceFieldName";
                ddRecipientFilter.DataBind();
                ddRecipientFilter.Items.Insert(0, new ListItem("select...", "0"));

                if (utils.verifySession("Campaign"))
                {
                    oCampaign campaign = (oCampaign)Session["Campaign"];

                    if (ddRecipientNumber.Items.FindByValue(campaign.contactNumberField.ToString()) != null)
                        ddRecipientNumber.Items.FindByValue(campaign.contactNumberField.ToString()).Selected = true;

                    if (ddRecipientName.Items.FindByValue(campaign.contactNameField.ToString()) != null)
                        ddRecipientName.Items.FindByValue(campaign.contactNameField.ToString()).Selected = true;

                    if (ddRecipientFilter.Items.FindByValue(campaign.filterField.ToString()) != null)
                    {
                        ddRecipientFilter.Items.FindByValue(campaign.filterField.ToString()).Selected = true;
                        ddRecipientFilter_SelectedIndexChanged(null, null);
                    }
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the selectable values for the chosen filter field: the first field with that name
    /// supplies a lookup category, whose active entries fill the list in sequence order. Display
    /// text is used as both text and value, so the stored filterValue holds display text.
    /// </summary>
    protected void ddRecipientFilter_SelectedIndexChanged(object sender, EventArgs e)
    {

        try
        {
            string filterFieldName = ddRecipientFilter.SelectedValue;
            if (filterFieldName != "0")
            {
                int surfaceCategory = ((oSurfaceField)(xData.GetTypedByCriteriaSpecific("recId",
                    typeof(oSurfaceField), "surfaceFieldName", filterFieldName, "", "pal_", false)[0])).lookupCategory;

                DataTable dtList = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup),
                    "categoryId,isActive", surfaceCategory.ToString() + ",1", "sequence", "pal_", false);

                lstRecipientFilterValue.DataSource = dtList;
                lstRecipientFilterValue.DataTextField = "display";
                lstRecipientFilterValue.DataValueField = "display";
                lstRecipientFilterValue.DataBind();
                lstRecipientFilterValue.Items.Insert(0, new ListItem("select..."));

                if (utils.verifySession("Campaign"))
                {
                    oCampaign campaign = (oCampaign)Session["Campaign"];

                    // Restores saved selections by splitting filterValue on commas and stripping
                    // quotes, so 'A','B' reselects A and B.
                    foreach (string val in campaign.filterValue.Split(','))
                    {
                        if (lstRecipientFilterValue.Items.FindByValue(val.Replace("'", "")) != null)
                            lstRecipientFilterValue.Items.FindByValue(val.Replace("'", "")).Selected = true;
                    }

                }

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebuilds the session table from the saved recipients plus the current surface query.
    /// </summary>
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        GenerateRecipients(true);

    }

    /// <summary>
    /// Replaces the campaign's recipient set. Every currently included saved recipient is first
    /// flagged excluded and written back. Each session row ticked as included is then passed to
    /// UpdateTypedCollection as a newly built recipient object with isIncluded true. Save is
    /// enabled or disabled against the available credit as in BindRecipients.
    /// </summary>
    protected void btnRecipientSave_Click(object sender, EventArgs e)
    {
        try
        {
            ArrayList recipientList = new ArrayList();
            ArrayList savedRecipientList = new ArrayList();
            oCampaign campaign = new oCampaign();

            string recipientName = ddRecipientName.SelectedValue.ToString();
            string recipientNumber = ddRecipientNumber.SelectedValue.ToString();

            if (utils.verifySession("Campaign"))
            {
                campaign = (oCampaign)Session["Campaign"];

                savedRecipientList = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaignRecipient),
                    "campaignId,isIncluded", campaign.recId.ToString() + ",1", "", "pal_", false);

                // Clearing first means a row unticked in the grid stays excluded, because it is
                // not in the list written afterwards.
                if (savedRecipientList.Count > 0)
                {
                    //clear them all first
                    foreach (oCampaignRecipient item in savedRecipientList)
                        item.isIncluded = false;

                    xData.UpdateTypedCollection("recId", typeof(oCampaignRecipient), savedRecipientList, "pal_", false);
                }

            }
            
            DataTable recs = (DataTable)Session["dtRecipient"];
            foreach (DataRow row in recs.Rows)
            {
                if (row["isIncluded"].ToString() == "True")
                {
                    oCampaignRecipient rec = new oCampaignRecipient();
                    // With no campaign in session, this uses the recId of a freshly constructed
                    // oCampaign.
                    rec.campaignId = campaign.recId;
                    rec.recipientName = row["recipientName"].ToString();
                    rec.recipientNumber = row["recipientNumber"].ToString();
                    rec.isIncluded = true;
                    recipientList.Add(rec);
                }
            }

            xData.UpdateTypedCollection("recId", typeof(oCampaignRecipient), recipientList, "pal_", false);
            // Unlike the label text set in BindRecipients, this shows only the included rows.
            lblRecipientCount.Text = "Recipient Count: " + RecipientCount.ToString();
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('hide');", true);

            //currently no changes in logic so campaign is unable to be saved if we do not have the correct number of sms credits
            if (RecipientCount > SMSCredit.availableBalance)
            {
                btnSave.Enabled = false;
                lblRecipientCount.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                btnSave.Enabled = true;
                lblRecipientCount.ForeColor = System.Drawing.Color.Empty;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Flips the ViewState flag and applies it to every row of the session table, so one click
    /// includes or excludes all rows regardless of their individual ticks; the link text then names
    /// the next action.
    /// </summary>
    protected void lnkIncludeAll_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnk = (LinkButton)sender;
            DataTable dt = (DataTable)Session["dtRecipient"];

            if (IncludeAll)
            {
                IncludeAll = false;

                foreach (DataRow rw in dt.Rows)
                    rw["isIncluded"] = false;
            }
            else
            {
                IncludeAll = true;

                foreach (DataRow rw in dt.Rows)
                    rw["isIncluded"] = true;
            }

            Session["dtRecipient"] = dt;
            grdRecipients.DataSource = dt;
            grdRecipients.DataBind();

            lnk.Text = IncludeAll ? "exclude all" : "include all";
            lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();
            upRecipient.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("campaigns:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Resets the header link text from IncludeAll before render, looking for the link under the
    /// first child of the repeater's first item.
    /// </summary>
    protected void rptRecipient_PreRender(object sender, EventArgs e)
    {
        LinkButton lnk = (LinkButton)((Repeater)sender).Controls[0].Controls[0].FindControl("lnkIncludeAll");
        lnk.Text = IncludeAll ? "exclude all" : "include all";
    }

    protected void rptRecipient_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
        // Only the header item holds the include-all link, so other item types are skipped.
        if (e.Item.ItemType == ListItemType.Header)
        {
            LinkButton lnk = (LinkButton)e.Item.FindControl("lnkIncludeAll");
            lnk.Text = IncludeAll ? "exclude all" : "include all";
        }
    }

    /// <summary>
    /// Finds the grid row that holds the clicked checkbox by going up from the checkbox through its
    /// cell to the row, copies the checkbox state into the session table row with the same recId,
    /// then rebinds so the grid and the count stay in step.
    /// </summary>
    protected void chkIncluded_CheckedChanged(object sender, EventArgs e)
    {
        //setting the isIncluded properties
        CheckBox chkIncluded = (CheckBox)sender;

        int row = ((GridViewRow)chkIncluded.Parent.Parent).RowIndex;
        CheckBox isInc = (CheckBox)grdRecipients.Rows[row].FindControl("chkIncluded");
        Label lblId = (Label)grdRecipients.Rows[row].FindControl("lblId");

        DataTable dt = (DataTable)Session["dtRecipient"];

        // Select filters by an expression built from the row's id label text; a negative id such
        // as -6 gives the valid expression recId = -6, and the first match is updated.
        dt.Select("recId = " + lblId.Text)[0]["isIncluded"] = isInc.Checked;

        Session["dtRecipient"] = dt;
        grdRecipients.DataSource = dt;
        grdRecipients.DataBind();

        lblRecipientIncludedCount.Text = "Recipient Count: " + RecipientCount.ToString();

        upRecipient.Update();
    }

    /// <summary>
    /// Opens the recipient modal for the clicked campaign: it stores the campaign in session, loads
    /// its saved recipients into the session table and the grid, then rebinds the surface selectors
    /// from its saved choices.
    /// </summary>
    protected void lnkRecipientList_Click(object sender, EventArgs e)
    {
        oCampaign campaign = new oCampaign();
        ArrayList arrCampaigns = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int campaignId = int.Parse(((LinkButton)sender).CommandArgument);

                if (campaignId > 0)
                {
                    Session["CampaignId"] = campaignId;

                    arrCampaigns = xData.GetTypedByCriteriaSpecific("recId", typeof(oCampaign),
                        "recId", campaignId.ToString(), "", "pal_", false);

                    foreach (object item in arrCampaigns)
                    {
                        campaign = (oCampaign)item;
                        Session["Campaign"] = campaign;
                        break;
                    }

                    //load this campaign's saved recipients, so a save without Generate keeps them (not another campaign's list)
                    BindRecipients(campaignId);
                    grdRecipients.DataSource = Session["dtRecipient"];
                    grdRecipients.DataBind();

                    BindSurfaces();
                    upRecipient.Update();
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showRecipientModal", "$('#modRecipient').modal('show');", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Campaigns:", MethodBase.GetCurrentMethod().Name, ex, Session["campaign"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// With no data rows the header lookup is skipped; otherwise Controls[0] is the grid's inner
    /// table, and that table's first child is the header row that holds the include-all link.
    /// </summary>
    protected void grdRecipients_PreRender(object sender, EventArgs e)
    {
        if (grdRecipients.Rows.Count > 0)
        {
            LinkButton lnk = (LinkButton)grdRecipients.Controls[0].Controls[0].FindControl("lnkIncludeAll");
            lnk.Text = IncludeAll ? "exclude all" : "include all";
        }
    }
     
    /// <summary>
    /// Assigning table sections makes the grid render its header, body and footer rows inside
    /// thead, tbody and tfoot elements rather than as plain table rows.
    /// </summary>
    protected void grdRecipients_RowCreated(Object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.Header)
        {
            e.Row.TableSection = TableRowSection.TableHeader;
        }
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            e.Row.TableSection = TableRowSection.TableBody;
        }
        if (e.Row.RowType == DataControlRowType.Footer)
        {
            e.Row.TableSection = TableRowSection.TableFooter;
        }
    }

    #endregion
}
