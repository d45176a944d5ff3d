<%@ Control Language="C#" Inherits="controls_module_enquiry" %>
<asp:UpdatePanel ID="upAccounts" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <div class="row form-inline">
            <div class="col-md-9">
                <input type="text" id="txtTitle" runat="server" class="form-control" readonly="readonly" size="4" />
                <input type="text" id="txtInitials" runat="server" class="form-control" readonly="readonly" size="4" />
                <input type="text" id="txtName" runat="server" class="form-control" readonly="readonly" />
                <input type="text" id="txtSurname" runat="server" class="form-control" readonly="readonly" />
                <label>Balance R</label> <input type="text" id="txtAccBalance" runat="server" class="form-control" readonly="readonly" size="10" />
                <asp:HyperLink ID="lnkBack" runat="server" NavigateUrl="javascript:history.back()" Text="Back" CssClass="btn btn-link" />
            </div>
            <div class="col-md-3" id="divSwitch" runat="server">
                <label>Patient</label>
                <asp:DropDownList ID="ddlSwitch" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddlSwitch_SelectedIndexChanged" />
            </div>
        </div>
        <div id="divActions" runat="server" class="btn-group" style="margin:8px 0">
            <asp:Button ID="btnNewBilling" runat="server" Text="New Billing" CssClass="btn btn-default" OnClick="btnNewBilling_Click" />
            <asp:LinkButton ID="lnkNewPayment" runat="server" Text="Transaction" CssClass="btn btn-default" OnClick="lnkNewPayment_Click" />
            <asp:LinkButton ID="lnkStatement" runat="server" Text="Statement" CssClass="btn btn-default" OnClick="lnkStatement_Click" />
            <asp:Button ID="btnNewClaim" runat="server" Text="Claims" CssClass="btn btn-default" OnClick="btnNewClaim_Click" />
        </div>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info" />
        <table class="table table-condensed" id="tblAccounts">
            <tr><th>Date</th><th>Invoice</th><th>Type</th><th>Code</th><th>Description</th><th>Mod</th><th>Qty</th><th>Amount</th><th>Allocated</th><th>Balance</th><th></th></tr>
            <asp:Repeater ID="rptAccounts" runat="server" OnDataBinding="rptAccounts_DataBinding">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("dateOfService", "{0:dd/MM/yyyy}") %></td>
                        <td><%# Eval("invoiceNo") %></td>
                        <td><%# Eval("procedureType") %></td>
                        <td><%# Eval("procedureCode") %></td>
                        <td><%# Server.HtmlEncode(Eval("procedureDescription").ToString()) %></td>
                        <td><%# Eval("modifier1") %><%# Eval("modifier4") %></td>
                        <td><%# Eval("qty", "{0:0.##}") %></td>
                        <td><%# Eval("amount", "{0:0.00}") %></td>
                        <td><%# Eval("allocated", "{0:0.00}") %></td>
                        <td><%# Eval("runningBal", "{0:0.00}") %></td>
                        <td>
                            <asp:LinkButton ID="lnkCopy" runat="server" Text="Copy" CommandArgument='<%# Eval("invoiceNo") %>' OnClick="lnkCopy_Click" Visible='<%# (string)Eval("procedureType") == "TI" %>' />
                            <asp:LinkButton ID="lnkEdit" runat="server" Text="Edit" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" Visible='<%# (string)Eval("procedureType") == "TI" && !(bool)Eval("claimSent") %>' />
                            <asp:LinkButton ID="lnkLocked" runat="server" Text="View" CommandArgument='<%# Eval("recId") %>' OnClick="lnkLocked_Click" Visible='<%# (string)Eval("procedureType") != "TI" || (bool)Eval("claimSent") %>' />
                        </td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </ContentTemplate>
</asp:UpdatePanel>

<div class="modal fade" id="modBilling" tabindex="-1">
    <div class="modal-dialog modal-lg"><div class="modal-content">
        <asp:UpdatePanel ID="upBilling" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="modal-header"><h4>New Billing</h4></div>
                <div class="modal-body form-horizontal">
                    <asp:Panel ID="pnlResultBilling" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultBilling" runat="server" /></asp:Panel>
                    <div class="row">
                        <div class="col-md-3"><label>Date</label><input type="text" id="txtBillingDate" runat="server" class="form-control palette-datepicker" placeholder="dd/mm/yyyy" /></div>
                        <div class="col-md-3"><label>Code</label><asp:TextBox ID="txtBillingCode" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingCode_TextChanged" /></div>
                        <div class="col-md-6"><label>Procedure</label><asp:DropDownList ID="ddBillingDescription" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="txtBillingCode_TextChanged" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-4"><label>Additional description</label><asp:DropDownList ID="ddBillingAdditionalDescription" runat="server" CssClass="form-control" Enabled="false" /></div>
                        <div class="col-md-4"><label>Doctor</label><asp:DropDownList ID="ddBillingDoctor" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-2"><label>Tariff</label><asp:DropDownList ID="ddBillingTariff" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="Billing_Changed" /></div>
                        <div class="col-md-2"><label>Site</label><asp:DropDownList ID="ddPlaceOfservice" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="Billing_Changed" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-6"><label>Referring doctor</label><asp:TextBox ID="txtRefDocName" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-6"><label>Referring doctor no</label><asp:TextBox ID="txtRefDocNo" runat="server" CssClass="form-control" /></div>
                    </div>
                    <div id="divNonMacro" runat="server" class="row">
                        <div class="col-md-1"><label>Qty</label><asp:TextBox ID="txtBillingQty" runat="server" CssClass="form-control" Text="1" AutoPostBack="true" OnTextChanged="Billing_Changed" /></div>
                        <div class="col-md-2"><label>Unit price</label><asp:TextBox ID="txtBillingUnitPrice" runat="server" CssClass="form-control" Text="0.00" AutoPostBack="true" OnTextChanged="Billing_Changed" /></div>
                        <div class="col-md-3"><label>Modifier</label><asp:DropDownList ID="ddBillingModifier" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingModifier_SelectedIndexChanged" />
                            <asp:Button ID="btnMods" runat="server" Text="Modifier details" CssClass="btn btn-link" Enabled="false" OnClick="btnMods_Click" /></div>
                        <div class="col-md-2"><label>Total</label><input type="text" id="txtBillingTotal" runat="server" class="form-control" readonly="readonly" value="0.00" /></div>
                        <div class="col-md-2"><label>Patient</label><asp:TextBox ID="txtBillingLiablePat" runat="server" CssClass="form-control" Text="0.00" /></div>
                        <div class="col-md-2"><label>Scheme</label><asp:TextBox ID="txtBillingLiableScheme" runat="server" CssClass="form-control" Text="0.00" /></div>
                    </div>
                    <div>Modifiers: <asp:Repeater ID="rptModifier" runat="server"><ItemTemplate><span class="label label-info"><%# Container.DataItem %></span> </ItemTemplate></asp:Repeater></div>
                    <asp:Button ID="btnAddBilling" runat="server" Text="Add line" CssClass="btn btn-default" OnClick="btnPostModifier_Click" />
                    <table class="table table-condensed">
                        <tr><th>Date</th><th>Code</th><th>Description</th><th>Mod</th><th>ICD-10</th><th>Qty</th><th>Amount</th><th></th></tr>
                        <asp:Repeater ID="rptBillingLines" runat="server">
                            <ItemTemplate>
                                <tr>
                                    <td><%# Eval("dateOfService", "{0:dd/MM/yyyy}") %></td>
                                    <td><%# Eval("procedureCode") %></td>
                                    <td><%# Server.HtmlEncode(Eval("procedureDescription").ToString()) %></td>
                                    <td><%# Eval("modifier1") %><%# Eval("modifier4") %></td>
                                    <td><%# Eval("icd1") %></td>
                                    <td><%# Eval("qty", "{0:0.##}") %></td>
                                    <td><%# Eval("amount", "{0:0.00}") %></td>
                                    <td><asp:LinkButton ID="lnkEdit" runat="server" Text="Edit" CommandArgument="0" OnClick="lnkEdit_Click" /></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                    </table>
                </div>
                <div class="modal-footer">
                    <asp:Button ID="btnSaveBilling" runat="server" Text="Save invoice" CssClass="btn btn-primary" OnClick="btnSaveBilling_Click" />
                    <button type="button" class="btn btn-default" data-dismiss="modal">Close</button>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modBillingNote" tabindex="-1">
    <div class="modal-dialog"><div class="modal-content">
        <asp:UpdatePanel ID="upBillingNote" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="modal-header"><h4>Billing note</h4></div>
                <div class="modal-body"><asp:Label ID="lblBillingNote" runat="server" /></div>
                <div class="modal-footer"><button type="button" class="btn btn-default" data-dismiss="modal">Close</button></div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modModifiers" tabindex="-1">
    <div class="modal-dialog"><div class="modal-content">
        <asp:UpdatePanel ID="upModifiers" runat="server">
            <ContentTemplate>
                <div class="modal-header"><h4>Assistant</h4></div>
                <div class="modal-body">
                    <asp:DropDownList ID="ddModAssistant" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddModAssistant_SelectedIndexChanged" />
                    <label>Registration</label><asp:TextBox ID="txtModAssistantRegistration" runat="server" CssClass="form-control" />
                    <label>Surname</label><asp:TextBox ID="txtModAssistantSurname" runat="server" CssClass="form-control" />
                </div>
                <div class="modal-footer"><asp:Button ID="btnPostModifier" runat="server" Text="Add line" CssClass="btn btn-primary" OnClick="btnPostModifier_Click" /></div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modEdit" tabindex="-1">
    <div class="modal-dialog modal-lg"><div class="modal-content">
        <asp:UpdatePanel ID="upEdit" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="modal-header"><h4>Billing line</h4></div>
                <div class="modal-body">
                    <asp:Panel ID="pnlResultEditLine" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultEditLine" runat="server" /></asp:Panel>
                    <div class="row">
                        <div class="col-md-3"><label>Date</label><input type="text" id="txtEditLineDate" runat="server" class="form-control palette-datepicker" /></div>
                        <div class="col-md-3"><label>Code</label><asp:TextBox ID="txtEditLineCode" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingCode_TextChanged" /></div>
                        <div class="col-md-6"><label>Procedure</label><asp:DropDownList ID="ddEditLineDescription" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="txtBillingCode_TextChanged" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-4"><label>Additional description</label><asp:DropDownList ID="ddEditLineAdditionalDescription" runat="server" CssClass="form-control" Enabled="false" /></div>
                        <div class="col-md-4"><label>Doctor</label><asp:DropDownList ID="ddEditLineDoctor" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-2"><label>Tariff</label><asp:DropDownList ID="ddEditLineTariff" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="Billing_Changed" /></div>
                        <div class="col-md-2"><label>Site</label><asp:DropDownList ID="ddEditLineServiceSite" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditLineServiceSite_SelectedIndexChanged" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-4"><label>Primary ICD-10</label><asp:DropDownList ID="ddEditLineICD10" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditLineICD10_SelectedIndexChanged" /></div>
                        <div class="col-md-4"><label>Secondary ICD-10</label><asp:ListBox ID="lstEditLineICD10" runat="server" CssClass="form-control" SelectionMode="Multiple" OnSelectedIndexChanged="lstEditLineICD10_SelectedIndexChanged" /></div>
                        <div class="col-md-4" id="divEditLineExternalCause" runat="server" visible="false"><label>External cause</label><asp:TextBox ID="txtEditLineExternalCause" runat="server" CssClass="form-control" />
                            <asp:RequiredFieldValidator ID="reqtxtEditLineExternalCause" runat="server" ControlToValidate="txtEditLineExternalCause" ErrorMessage="Please give the external cause." CssClass="text-danger" Enabled="false" EnableClientScript="false" ValidationGroup="edit" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-4"><label>Authorisation no</label><asp:TextBox ID="txtEditLineAuthNo" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-4"><label>Referring doctor</label><asp:TextBox ID="txtEditLineRefDocName" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-4"><label>Referring doctor no</label><asp:TextBox ID="txtEditLineRefDocNo" runat="server" CssClass="form-control" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-1"><label>Qty</label><asp:TextBox ID="txtEditLineQty" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="Billing_Changed" /></div>
                        <div class="col-md-2"><label>Unit price</label><asp:TextBox ID="txtEditLineUnitPrice" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="Billing_Changed" /></div>
                        <div class="col-md-3"><label>Modifier</label><asp:DropDownList ID="ddEditLineModifier" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditLineModifier_SelectedIndexChanged" /></div>
                        <div class="col-md-2"><label>Total</label><input type="text" id="txtEditLineTotal" runat="server" class="form-control" readonly="readonly" /></div>
                        <div class="col-md-2"><label>Patient</label><asp:TextBox ID="txtEditLineLiablePat" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-2"><label>Scheme</label><asp:TextBox ID="txtEditLineLiableScheme" runat="server" CssClass="form-control" /></div>
                    </div>
                    <div class="row" id="divEditModMinutes" runat="server" visible="false">
                        <div class="col-md-3"><label>Minutes</label><asp:TextBox ID="txtEditLineModMinutes" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtEditLineModMinutes_TextChanged" /></div>
                    </div>
                    <div class="row" id="divEditModAssistant" runat="server" visible="false">
                        <div class="col-md-4"><label>Assistant</label><asp:DropDownList ID="ddEditModAssistant" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditModAssistant_SelectedIndexChanged" /></div>
                        <div class="col-md-4"><label>Registration</label><asp:TextBox ID="txtEditModRegistration" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-4"><label>Surname</label><asp:TextBox ID="txtEditModSurname" runat="server" CssClass="form-control" /></div>
                    </div>
                    <div class="row" id="divEditModBMI" runat="server" visible="false">
                        <div class="col-md-3"><label>Height</label><asp:TextBox ID="txtEditModHeight" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-3"><label>Weight</label><asp:TextBox ID="txtEditModWeight" runat="server" CssClass="form-control" /></div>
                    </div>
                </div>
                <div class="modal-footer">
                    <asp:Button ID="btnSaveEdit" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="edit" OnClick="btnSaveEdit_Click" />
                    <button type="button" class="btn btn-default" data-dismiss="modal">Close</button>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modPayment" tabindex="-1">
    <div class="modal-dialog modal-lg"><div class="modal-content">
        <asp:UpdatePanel ID="upPayment" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="modal-header"><h4><asp:Label ID="lblPaymentHeading" runat="server" Text="New Transaction" /></h4></div>
                <div class="modal-body">
                    <div class="row">
                        <div class="col-md-3"><label>Type</label><asp:DropDownList ID="ddTransactionType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddTransactionType_SelectedIndexChanged" /></div>
                        <div class="col-md-3"><label>Balance</label><asp:TextBox ID="txtPaymentBalance" runat="server" CssClass="form-control" ReadOnly="true" /></div>
                    </div>
                    <h5>Payment or journal</h5>
                    <asp:Panel ID="pnlResultPayment" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultPayment" runat="server" /></asp:Panel>
                    <div class="row">
                        <div class="col-md-3"><label>Method</label><asp:DropDownList ID="ddPaymentMethod" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-3"><label>Doctor</label><asp:DropDownList ID="ddPaymentDoctor" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-3"><label>Date</label><input type="text" id="txtPaymentDate" runat="server" class="form-control palette-datepicker" /></div>
                        <div class="col-md-3"><label>Amount</label><input type="text" id="txtPaymentAmount" runat="server" class="form-control" /></div>
                    </div>
                    <label>Allocate to</label><asp:ListBox ID="lstBillings" runat="server" CssClass="form-control" SelectionMode="Multiple" />
                    <h5>Assistant payment</h5>
                    <asp:Panel ID="pnlResultPaymentAssist" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultPaymentAssist" runat="server" /></asp:Panel>
                    <div class="row">
                        <div class="col-md-3"><label>Method</label><asp:DropDownList ID="ddPaymentAssistMethod" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-3"><label>Doctor</label><asp:DropDownList ID="ddPaymentAssistDoctor" runat="server" CssClass="form-control" /></div>
                        <div class="col-md-3"><label>Date</label><input type="text" id="txtPaymentAssistDate" runat="server" class="form-control palette-datepicker" /></div>
                        <div class="col-md-3"><label>Amount</label><input type="text" id="txtPaymentAssistAmount" runat="server" class="form-control" /></div>
                    </div>
                    <label>Allocate to</label><asp:ListBox ID="lstBillingsAssist" runat="server" CssClass="form-control" SelectionMode="Multiple" />
                </div>
                <div class="modal-footer">
                    <asp:Button ID="btnTakePayment" runat="server" Text="Process Transaction" CssClass="btn btn-primary" OnClick="btnTakePayment_Click" />
                    <button type="button" class="btn btn-default" data-dismiss="modal">Close</button>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modStatement" tabindex="-1">
    <div class="modal-dialog"><div class="modal-content">
        <asp:UpdatePanel ID="upStatement" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="modal-header"><h4>Statement</h4></div>
                <div class="modal-body">
                    <div id="divStatementFor" runat="server" visible="false"><label>Statement for</label><asp:DropDownList ID="ddlStatementFor" runat="server" CssClass="form-control" /></div>
                    <div class="row">
                        <div class="col-md-4"><label>Statement date</label><input type="text" id="txtStatementDate" runat="server" class="form-control palette-datepicker" /></div>
                        <div class="col-md-4"><label>From</label><input type="text" id="txtStatementDateFrom" runat="server" class="form-control palette-datepicker" /></div>
                        <div class="col-md-4"><label>To</label><input type="text" id="txtStatementDateTo" runat="server" class="form-control palette-datepicker" /></div>
                    </div>
                    <div class="row">
                        <div class="col-md-4"><label>Brought forward (R)</label><input type="text" id="txtBBF" runat="server" class="form-control" /></div>
                        <div class="col-md-4"><label>Lines</label><input type="text" id="txtLineCount" runat="server" class="form-control" /></div>
                        <div class="col-md-4"><asp:CheckBox ID="chkShowHidden" runat="server" Text=" Hidden lines" /><br /><asp:CheckBox ID="chkLatZero" runat="server" Text=" From the last zero balance" /></div>
                    </div>
                    <label>Message</label><textarea id="txtEmailBodyMessage" runat="server" class="form-control" rows="3"></textarea>
                    <asp:CheckBox ID="chkEmailPatient" runat="server" Text=" Account holder" />
                    <asp:CheckBox ID="chkEmailPractice" runat="server" Text=" Practice" />
                    <asp:CheckBox ID="chkEmailMedicalAid" runat="server" Text=" Medical aid" />
                    <div id="emailResults" runat="server">
                        <asp:Label ID="lblEmailResultPatient" runat="server" /><br />
                        <asp:Label ID="lblEmailResultPractice" runat="server" /><br />
                        <asp:Label ID="lblEmailResultMedical" runat="server" />
                    </div>
                </div>
                <div class="modal-footer">
                    <asp:Button ID="btnCreateStatement" runat="server" Text="Download PDF" CssClass="btn btn-default" OnClick="btnCreateStatement_Click" />
                    <asp:Button ID="btnEmailStatement" runat="server" Text="E-mail" CssClass="btn btn-primary" OnClick="btnEmailStatement_Click" />
                </div>
            </ContentTemplate>
            <Triggers><asp:PostBackTrigger ControlID="btnCreateStatement" /></Triggers>
        </asp:UpdatePanel>
    </div></div>
</div>

<div class="modal fade" id="modClaim" tabindex="-1">
    <div class="modal-dialog modal-lg"><div class="modal-content">
        <asp:UpdatePanel ID="upClaim" runat="server">
            <ContentTemplate>
                <div class="modal-header"><h4><asp:Label ID="globe" runat="server" CssClass="fa fa-globe" /> Claims <asp:Label ID="lblClaimHeading" runat="server" /></h4></div>
                <div class="modal-body">
                    <asp:Label ID="lblMSVVerified" runat="server" Visible="false" CssClass="text-warning" Text="The medical aid has not yet verified this patient's membership." />
                    <h5>Claimable invoices</h5>
                    <table class="table table-condensed">
                        <asp:Repeater ID="rptClaimable" runat="server">
                            <ItemTemplate>
                                <tr>
                                    <td><asp:CheckBox ID="chkId" runat="server" /></td>
                                    <td><asp:Label ID="lblInvoiceNo" runat="server" Text='<%# Eval("invoiceNo") %>' /></td>
                                    <td><%# Eval("dateOfService", "{0:dd/MM/yyyy}") %></td>
                                    <td><%# Eval("amount", "{0:0.00}") %></td>
                                    <td><asp:Label ID="lblError" runat="server" CssClass="text-danger" /></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                    </table>
                    <asp:Button ID="btnSubmitClaims" runat="server" Text="Submit claims" CssClass="btn btn-primary" OnClick="btnSubmitClaims_Click" />
                    <h5>History</h5>
                    <table class="table table-condensed">
                        <asp:Repeater ID="rptClaimHistoryMain" runat="server" OnPreRender="rptClaimHistory_PreRender">
                            <ItemTemplate>
                                <tr>
                                    <td><asp:Label ID="lblInvoiceNo" runat="server" Text='<%# Eval("invoiceNo") %>' /></td>
                                    <td><asp:Label ID="lblDateOfService" runat="server" Text='<%# Eval("dateOfService", "{0:dd/MM/yyyy}") %>' /></td>
                                    <td><asp:Label ID="lblICD" runat="server" Text='<%# Eval("icd1") %>' /></td>
                                    <td><%# Eval("claimType") %> <%# Eval("dateSent", "{0:dd/MM/yyyy HH:mm}") %></td>
                                    <td><asp:Label ID="lblClaimResponse" runat="server" Text='<%# Eval("claimResponse") %>' />
                                        <asp:HiddenField ID="hfClaimResultCode" runat="server" Value='<%# Eval("claimResultCode") %>' />
                                        <asp:HiddenField ID="hfClaimResponseParty" runat="server" Value='<%# Eval("claimResponseParty") %>' />
                                        <asp:HiddenField ID="hfReversalAllowed" runat="server" Value='<%# Eval("reversalAllowed") %>' />
                                        <asp:Label ID="lblClaimHistoryError" runat="server" CssClass="text-danger" /></td>
                                    <td>
                                        <asp:LinkButton ID="btnClaimReverse" runat="server" Text="Reverse" CommandArgument='<%# Eval("invoiceNo") %>' OnClick="btnClaimReverse_Click" />
                                        <asp:LinkButton ID="btnClaimForceResponse" runat="server" Text="Force response" OnClick="btnClaimForceResponse_Click" />
                                        <asp:LinkButton ID="btnClaimResubmit" runat="server" Text="Resubmit" CommandArgument='<%# Eval("invoiceNo") %>' OnClick="btnClaimResubmit_Click" />
                                    </td>
                                </tr>
                                <tr>
                                    <td colspan="6">
                                        <asp:Repeater ID="rptClaimHistoryDetails" runat="server" OnDataBinding="rptClaimHistoryDetails_DataBinding" OnPreRender="rptClaimHistoryDetails_PreRender">
                                            <ItemTemplate><small><%# Eval("procedureCode") %> R<%# Eval("amount", "{0:0.00}") %>: <asp:Label ID="lblClaimResponse" runat="server" Text='<%# Eval("claimResponse") %>' /></small></ItemTemplate>
                                        </asp:Repeater>
                                        <asp:Repeater ID="rptClaimHistoryLog" runat="server" OnDataBinding="rptClaimHistoryLog_DataBinding">
                                            <ItemTemplate>
                                                <div class="small">Log <%# Eval("claimLogId") %>: <%# Eval("claimType") %> <%# Eval("dateSent", "{0:dd/MM/yyyy HH:mm}") %>
                                                    <asp:Repeater ID="rptClaimResponseHeader" runat="server" OnDataBinding="rptClaimResponseHeader_DataBinding">
                                                        <ItemTemplate>
                                                            <div>Response <%# Eval("respondingParty") %>/<%# Eval("resultCode") %> <%# Eval("resultDescription") %> <%# Eval("dateReceived", "{0:dd/MM/yyyy HH:mm}") %></div>
                                                            <asp:Repeater ID="rptClaimResponseDetail" runat="server" OnDataBinding="rptClaimResponseDetail_DataBinding" OnItemDataBound="rptClaimResponseDetail_ItemDataBound">
                                                                <HeaderTemplate><table class="table table-condensed"><tr><th>Code</th><th>Claimed</th><th>Paid</th><th>Patient</th><th></th></tr></HeaderTemplate>
                                                                <ItemTemplate><tr><td><%# Eval("procedureCode") %></td><td><asp:Label ID="lblTreatmentClaimedAmount" runat="server" Text='<%# Eval("treatmentClaimedAmount", "{0:0.00}") %>' /></td>
                                                                    <td><asp:Label ID="lblAuthAmountToProvider" runat="server" Text='<%# Eval("authAmountToProvider", "{0:0.00}") %>' /></td>
                                                                    <td><asp:Label ID="lblPatientLiableAmount" runat="server" Text='<%# Eval("patientLiableAmount", "{0:0.00}") %>' /></td><td><%# Eval("message") %></td></tr></ItemTemplate>
                                                                <FooterTemplate><tr><th>Total</th><th><asp:Label ID="lblTotalAmount" runat="server" /></th><th><asp:Label ID="lblTotalMedicalLiable" runat="server" /></th>
                                                                    <th><asp:Label ID="lblTotalPatientLiable" runat="server" /></th><th></th></tr></table></FooterTemplate>
                                                            </asp:Repeater>
                                                            <asp:Repeater ID="rptClaimResponseErrors" runat="server" OnDataBinding="rptClaimResponseErrors_DataBinding">
                                                                <ItemTemplate><div class="text-danger"><%# Eval("errorCode") %> <%# Eval("errorDescription") %></div></ItemTemplate>
                                                            </asp:Repeater>
                                                        </ItemTemplate>
                                                    </asp:Repeater>
                                                </div>
                                            </ItemTemplate>
                                        </asp:Repeater>
                                    </td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                    </table>
                </div>
                <div class="modal-footer">
                    <asp:Button ID="btnCloseClaims" runat="server" Text="Close" CssClass="btn btn-default" OnClientClick="$('#modClaim').modal('hide');" OnClick="btnCloseClaims_Click" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div></div>
</div>
