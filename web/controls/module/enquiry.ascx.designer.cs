using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>The controls of web/controls/module/enquiry.ascx.</summary>
public partial class controls_module_enquiry
{
    // header, switch and account lines
    protected HtmlInputText txtTitle, txtInitials, txtName, txtSurname, txtAccBalance;
    protected HyperLink lnkBack;
    protected HtmlGenericControl divSwitch, divActions;
    protected DropDownList ddlSwitch;
    protected UpdatePanel upAccounts;
    protected Repeater rptAccounts;
    protected Panel pnlResult;

    // new billing, its note and the modifiers
    protected UpdatePanel upBilling, upBillingNote;
    protected HtmlInputText txtBillingDate, txtBillingTotal;
    protected TextBox txtBillingCode, txtBillingQty, txtBillingUnitPrice, txtBillingLiablePat, txtBillingLiableScheme, txtRefDocNo, txtRefDocName;
    protected DropDownList ddBillingDescription, ddBillingAdditionalDescription, ddBillingDoctor, ddBillingTariff, ddBillingModifier, ddPlaceOfservice;
    protected HtmlGenericControl divNonMacro;
    protected Label lblBillingNote, lblResultBilling;
    protected Panel pnlResultBilling;
    protected Button btnMods;
    protected Repeater rptModifier, rptBillingLines;
    protected DropDownList ddModAssistant;
    protected TextBox txtModAssistantRegistration, txtModAssistantSurname;

    // edit line
    protected UpdatePanel upEdit;
    protected Panel pnlResultEditLine;
    protected Label lblResultEditLine;
    protected HtmlInputText txtEditLineDate, txtEditLineTotal;
    protected TextBox txtEditLineCode, txtEditLineExternalCause, txtEditLineAuthNo, txtEditLineRefDocName, txtEditLineRefDocNo, txtEditLineQty, txtEditLineUnitPrice,
        txtEditLineModMinutes, txtEditModRegistration, txtEditModSurname, txtEditModHeight, txtEditModWeight, txtEditLineLiablePat, txtEditLineLiableScheme;
    protected DropDownList ddEditLineDescription, ddEditLineAdditionalDescription, ddEditLineDoctor, ddEditLineTariff, ddEditLineModifier, ddEditLineICD10,
        ddEditLineServiceSite, ddEditModAssistant;
    protected ListBox lstEditLineICD10;
    protected HtmlGenericControl divEditLineExternalCause, divEditModBMI, divEditModAssistant, divEditModMinutes;
    protected RequiredFieldValidator reqtxtEditLineExternalCause;

    // payments
    protected UpdatePanel upPayment;
    protected Label lblPaymentHeading, lblResultPayment, lblResultPaymentAssist;
    protected DropDownList ddTransactionType, ddPaymentMethod, ddPaymentDoctor, ddPaymentAssistDoctor, ddPaymentAssistMethod;
    protected HtmlInputText txtPaymentDate, txtPaymentAmount, txtPaymentAssistAmount, txtPaymentAssistDate;
    protected TextBox txtPaymentBalance;
    protected Button btnTakePayment;
    protected Panel pnlResultPayment, pnlResultPaymentAssist;
    protected ListBox lstBillings, lstBillingsAssist;

    // statement
    protected UpdatePanel upStatement;
    protected HtmlTextArea txtEmailBodyMessage;
    protected HtmlInputText txtBBF, txtLineCount, txtStatementDate, txtStatementDateFrom, txtStatementDateTo;
    protected CheckBox chkShowHidden, chkLatZero, chkEmailPatient, chkEmailPractice, chkEmailMedicalAid;
    protected HtmlGenericControl divStatementFor, emailResults;
    protected DropDownList ddlStatementFor;
    protected Label lblEmailResultMedical, lblEmailResultPatient, lblEmailResultPractice;
    protected Button btnCreateStatement;

    // claims
    protected Label globe, lblClaimHeading, lblMSVVerified;
    protected Button btnSubmitClaims;
    protected Repeater rptClaimable, rptClaimHistoryMain;
}
