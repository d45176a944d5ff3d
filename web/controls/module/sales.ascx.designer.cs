// The controls of web/controls/module/sales.ascx that the code of controls_module_sales names.
public partial class controls_module_sales {
    protected global::System.Web.UI.UpdatePanel upSales, upTransaction, upItem, upEdit, upStatement, upAddNewItem, upAddNewContact, upSendDocument;
    protected global::Telerik.Web.UI.RadComboBox rcbSalesContacts, rcbDescription, rcbEditLineDescription;
    protected global::Telerik.Web.UI.RadEditor edEmailBody, edStatementEmailBody;
    protected global::System.Web.UI.WebControls.Repeater rptSales, rptBillingAccounts, rptInvoiceLines;
    protected global::System.Web.UI.WebControls.DropDownList ddTransactionType, ddRelatedTo, ddPaymentMethod, ddStatementContacts;
    protected global::System.Web.UI.WebControls.ListBox lstRelatedTo;
    protected global::System.Web.UI.WebControls.RadioButtonList rblStatementAction;
    protected global::System.Web.UI.WebControls.TextBox txtExtraNote, txtBillingCode, txtDetails, txtBillingQty, txtBillingUnitPrice, txtEditLineCode, txtEditDetails, txtEditLineQty, txtEditLineUnitPrice, txtField1;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtTransactionDate, txtPaymentAmount, txtReference, txtBillingTotal, txtEditLineDate, txtEditLineTotal, txtField2, txtField3, txtField4, txtStatementDateFrom, txtStatementDateTo, txtStatementEmailTo, txtStatementEmailCc, txtStatementEmailBcc, txtStatementEmailSubject;
    protected global::System.Web.UI.WebControls.Panel pnlResultBilling, pnlResultItem, pnlResultEditLine, pnlSendDocumentResult, pnlEmailStatement, pnlResultStatement;
    protected global::System.Web.UI.WebControls.Label lblResultBilling, lblResultItem, lblResultEditLine, lblSendDocumentResult, lblResultStatement, lblAllocatedSoFar;
    protected global::System.Web.UI.WebControls.Button btnSaveDraft, btnCreateStatement, btnEmailStatement;
    protected global::System.Web.UI.WebControls.PlaceHolder plcAddNewItem, plcAddNewContact;
}
