public partial class controls_admin_campaigns {
    protected global::System.Web.UI.WebControls.LinkButton btnNewCampaign;
    protected global::System.Web.UI.WebControls.Label lblTotalCredits;
    protected global::System.Web.UI.WebControls.Label lblTotalAllocated;
    protected global::System.Web.UI.WebControls.Label lblTotalAvailable;
    protected global::System.Web.UI.WebControls.Repeater rptCampaigns;
    protected global::System.Web.UI.WebControls.Panel pnlCampaignList;
    protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary6;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtTitle;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    protected global::System.Web.UI.WebControls.DropDownList ddCampaignType;
    protected global::System.Web.UI.WebControls.DropDownList ddMessageType;
    protected global::System.Web.UI.WebControls.Label lblCurrentState;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCurrentState;
    protected global::System.Web.UI.WebControls.DropDownList ddInterval;
    protected global::System.Web.UI.WebControls.TextBox txbStartDate;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator regStartDate;
    protected global::System.Web.UI.WebControls.TextBox txbTime;
    protected global::System.Web.UI.WebControls.CheckBox chkActive;
    protected global::System.Web.UI.WebControls.LinkButton lnkRecipients;
    protected global::System.Web.UI.WebControls.Label lblRecipientCount;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divRecipients;
    protected global::System.Web.UI.WebControls.DropDownList ddEmailTemplate;
    protected global::Telerik.Web.UI.RadEditor edEmailMessage;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtTestEmails;
    protected global::System.Web.UI.WebControls.LinkButton lnkSendEmailTest;
    protected global::System.Web.UI.WebControls.Label lblResultEmailTest;
    protected global::System.Web.UI.WebControls.Panel pnlEmailMessage;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea txbMessageSMS;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtMobileNumbers;
    protected global::System.Web.UI.WebControls.LinkButton lnkSendTextSMS;
    protected global::System.Web.UI.WebControls.Label lblResultSMSTest;
    protected global::System.Web.UI.WebControls.Panel pnlSMSMessage;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnDraft;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::System.Web.UI.WebControls.Panel pnlCampaignPage;
    protected global::System.Web.UI.UpdatePanel upCampaigns;
    protected global::System.Web.UI.WebControls.Label lblRecipientTitle;
    protected global::System.Web.UI.WebControls.DropDownList ddRecipientSurface;
    protected global::System.Web.UI.WebControls.DropDownList ddRecipientNumber;
    protected global::System.Web.UI.WebControls.DropDownList ddRecipientName;
    protected global::System.Web.UI.WebControls.DropDownList ddRecipientFilter;
    protected global::System.Web.UI.WebControls.ListBox lstRecipientFilterValue;
    protected global::System.Web.UI.WebControls.Label lblRecipientIncludedCount;
    protected global::System.Web.UI.WebControls.Button btnGenerate;
    protected global::System.Web.UI.WebControls.Button btnRecipientSave;
    protected global::System.Web.UI.WebControls.GridView grdRecipients;
    protected global::System.Web.UI.UpdatePanel upRecipient;
    
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
