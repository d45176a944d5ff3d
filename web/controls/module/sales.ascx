<%@ Control Language="C#" Inherits="controls_module_sales" %>
<asp:UpdatePanel ID="upSales" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <p>
            <asp:Button ID="btnNewTransaction" runat="server" Text="New transaction" CssClass="btn btn-primary" OnClick="btnNewTransaction_Click" />
            <button type="button" class="btn btn-default" data-toggle="modal" data-target="#modStatement">Statement</button>
        </p>
        <asp:Repeater ID="rptSales" runat="server">
            <HeaderTemplate><table class="table table-condensed"><tr><th>Date</th><th>Contact</th><th>Type</th><th>No.</th><th>Description</th><th>Amount</th><th>Allocated</th><th>Status</th><th></th></tr></HeaderTemplate>
            <ItemTemplate>
                <tr>
                    <td><%# ((DateTime)Eval("dateOfService")).ToString("dd/MM/yyyy") %></td>
                    <td><%# Server.HtmlEncode(ContactName(Eval("surfaceItemId"))) %></td>
                    <td><%# Eval("itemType") %><%# (bool)Eval("isDraft") ? " (draft)" : "" %></td>
                    <td><%# Eval("itemType").ToString() == "PM" ? Eval("receiptNo") : Eval("invoiceNo") %></td>
                    <td><%# Server.HtmlEncode(Eval("itemDescription").ToString()) %></td>
                    <td><%# ((decimal)Eval("amount")).ToString("0.00") %></td>
                    <td><%# ((decimal)Eval("allocated")).ToString("0.00") %></td>
                    <td><%# (int)Eval("statusId") == 1 ? "Accepted" : (int)Eval("statusId") == 2 ? "Declined" : "" %><%# (bool)Eval("emailSent") ? " e-mailed" : "" %></td>
                    <td>
                        <asp:LinkButton ID="lnkEditFinal" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEditFinal_Click">Edit</asp:LinkButton>
                        <asp:LinkButton ID="lnkSendDocument" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkSendDocument_Click">Send</asp:LinkButton>
                        <asp:PlaceHolder runat="server" Visible='<%# Eval("itemType").ToString() == "QT" %>'>
                            <asp:LinkButton ID="lnkAcceptQuote" runat="server" CommandName="Accept" CommandArgument='<%# Eval("recId") %>' OnClick="lnkQuote_Click">Accept</asp:LinkButton>
                            <asp:LinkButton ID="lnkInvoiceQuote" runat="server" CommandName="Invoice" CommandArgument='<%# Eval("recId") %>' OnClick="lnkQuote_Click">Accept and invoice</asp:LinkButton>
                            <asp:LinkButton ID="lnkDeclineQuote" runat="server" CommandName="Decline" CommandArgument='<%# Eval("recId") %>' OnClick="lnkQuote_Click">Decline</asp:LinkButton>
                        </asp:PlaceHolder>
                        <asp:LinkButton ID="lnkEditReceipt" runat="server" CommandName="Edit" CommandArgument='<%# Eval("recId") %>' OnClick="lnkReceipt_Click" Visible='<%# Eval("itemType").ToString() == "PM" %>'>Edit receipt</asp:LinkButton>
                        <asp:LinkButton ID="lnkAllocate" runat="server" CommandName="Allocate" CommandArgument='<%# Eval("recId") %>' OnClick="lnkReceipt_Click"
                            Visible='<%# (Eval("itemType").ToString() == "PM" || Eval("itemType").ToString() == "CN") && (decimal)Eval("allocated") < -(decimal)Eval("amount") %>'>Allocate</asp:LinkButton>
                    </td>
                </tr>
            </ItemTemplate>
            <FooterTemplate></table></FooterTemplate>
        </asp:Repeater>
    </ContentTemplate>
</asp:UpdatePanel>

<div class="modal fade" id="modTransaction" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upTransaction" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="row">
                <div class="col-md-4"><label>Contact</label>
                    <telerik:RadComboBox ID="rcbSalesContacts" runat="server" AutoPostBack="true" Text="select a contact..." CssClass="form-control" OnSelectedIndexChanged="ddTransactionType_SelectedIndexChanged" />
                    <asp:LinkButton ID="btnAddContact" runat="server" OnClick="btnAddContact_Click">New contact</asp:LinkButton></div>
                <div class="col-md-4"><label>Transaction</label>
                    <asp:DropDownList ID="ddTransactionType" runat="server" AutoPostBack="true" CssClass="form-control" OnSelectedIndexChanged="ddTransactionType_SelectedIndexChanged">
                        <asp:ListItem Value="TI">Invoice</asp:ListItem>
                        <asp:ListItem Value="QT">Quote</asp:ListItem>
                        <asp:ListItem Value="PM">Receipt</asp:ListItem>
                        <asp:ListItem Value="CN">Credit Note</asp:ListItem>
                        <asp:ListItem Value="A">Allocation</asp:ListItem>
                        <asp:ListItem Value="AC">Credit Allocation</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="col-md-4"><label>Date</label><input type="text" id="txtTransactionDate" runat="server" class="form-control palette-datepicker" /></div>
            </div>
            <div class="row">
                <div class="col-md-4"><label>Related to</label><asp:DropDownList ID="ddRelatedTo" runat="server" AutoPostBack="true" CssClass="form-control" OnSelectedIndexChanged="ddRelatedTo_SelectedIndexChanged" /></div>
                <div class="col-md-4"><label>Allocate from</label><asp:ListBox ID="lstRelatedTo" runat="server" SelectionMode="Multiple" AutoPostBack="true" CssClass="form-control" OnSelectedIndexChanged="lstRelatedTo_SelectedIndexChanged" /></div>
                <div class="col-md-4"><label>Payment method</label>
                    <asp:DropDownList ID="ddPaymentMethod" runat="server" CssClass="form-control">
                        <asp:ListItem Value="">select a method...</asp:ListItem>
                        <asp:ListItem Value="CASH">Cash</asp:ListItem>
                        <asp:ListItem Value="EFT">EFT</asp:ListItem>
                        <asp:ListItem Value="CARD">Card</asp:ListItem>
                        <asp:ListItem Value="CRED">Credit</asp:ListItem>
                    </asp:DropDownList>
                    <label>Amount</label><input type="text" id="txtPaymentAmount" runat="server" class="form-control" />
                    <label>Reference</label><input type="text" id="txtReference" runat="server" class="form-control" /></div>
            </div>
            <asp:Repeater ID="rptInvoiceLines" runat="server">
                <HeaderTemplate><table class="table table-condensed"><tr><th>Invoice</th><th>Outstanding</th><th>Allocate</th></tr></HeaderTemplate>
                <ItemTemplate>
                    <tr><td><asp:HiddenField ID="hfInvoice" runat="server" Value='<%# Eval("invoiceNo") %>' /><%# Eval("invoiceNo") %></td>
                        <td><%# ((decimal)Eval("outstanding")).ToString("0.00") %></td>
                        <td><asp:TextBox ID="txbAllocateAmount" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txbAllocateAmount_TextChanged" /></td></tr>
                </ItemTemplate>
                <FooterTemplate></table></FooterTemplate>
            </asp:Repeater>
            <p>Allocated so far: R <asp:Label ID="lblAllocatedSoFar" runat="server" /></p>
            <asp:Repeater ID="rptBillingAccounts" runat="server">
                <HeaderTemplate><table class="table table-condensed"><tr><th>Code</th><th>Description</th><th>Qty</th><th>Amount excl. VAT</th><th></th></tr></HeaderTemplate>
                <ItemTemplate>
                    <tr><td><asp:Label ID="lblItemCode" runat="server" Text='<%# Eval("itemCode") %>' /></td>
                        <td><asp:Label ID="lblItemDescription" runat="server" Text='<%# Eval("itemDescription") %>' /></td>
                        <td><%# ((decimal)Eval("qty")).ToString("0.##") %></td>
                        <td><asp:Label ID="lblAmount" runat="server" Text='<%# Eval("amount") %>' />
                            <asp:HiddenField ID="hfAllocated" runat="server" Value='<%# Eval("allocated") %>' />
                            <asp:HiddenField ID="hfRecId" runat="server" Value='<%# Eval("recId") %>' /></td>
                        <td><asp:PlaceHolder runat="server">
                            <asp:LinkButton ID="lnkMoveUp" runat="server" OnClick="lnkMoveUp_Click">Up</asp:LinkButton>
                            <asp:LinkButton ID="lnkMoveDown" runat="server" OnClick="lnkMoveDown_Click">Down</asp:LinkButton>
                            <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                            <asp:LinkButton ID="lnkRemoveBilling" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemoveBilling_Click">Remove</asp:LinkButton>
                        </asp:PlaceHolder></td></tr>
                </ItemTemplate>
                <FooterTemplate></table></FooterTemplate>
            </asp:Repeater>
            <asp:Button ID="btnAddItems" runat="server" Text="Add items" CssClass="btn btn-default" OnClick="btnAddItems_Click" />
            <label>Note on the document</label><asp:TextBox ID="txtExtraNote" runat="server" TextMode="MultiLine" CssClass="form-control" />
            <asp:Panel ID="pnlResultBilling" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultBilling" runat="server" /></asp:Panel>
            <asp:Button ID="btnSaveDraft" runat="server" Text="Save draft" CssClass="btn btn-default" OnClick="btnSaveDraft_Click" />
            <asp:Button ID="btnFinaliseBill" runat="server" Text="Finalise" CssClass="btn btn-primary" OnClick="btnFinaliseBill_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modItem" tabindex="-1"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upItem" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <label>Code</label><asp:TextBox ID="txtBillingCode" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txtBillingCode_TextChanged" />
            <label>Item</label><telerik:RadComboBox ID="rcbDescription" runat="server" AutoPostBack="true" Text="select an item..." CssClass="form-control" OnSelectedIndexChanged="rcbDescription_SelectedIndexChanged" />
            <label>Details</label><asp:TextBox ID="txtDetails" runat="server" CssClass="form-control" />
            <label>Quantity</label><asp:TextBox ID="txtBillingQty" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txtBillingQty_TextChanged" />
            <label>Unit price excl. VAT</label><asp:TextBox ID="txtBillingUnitPrice" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txtBillingQty_TextChanged" />
            <label>Total excl. VAT</label><input type="text" id="txtBillingTotal" runat="server" class="form-control" readonly="readonly" />
            <asp:Panel ID="pnlResultItem" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultItem" runat="server" /></asp:Panel>
            <asp:Button ID="btnAddItem" runat="server" Text="Add" CssClass="btn btn-primary" OnClick="btnAddItem_Click" />
            <asp:Button ID="btnNewItem" runat="server" Text="New item" CssClass="btn btn-default" OnClick="btnNewItem_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modAddNewItem" tabindex="-1"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upAddNewItem" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcAddNewItem" runat="server" /></ContentTemplate></asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modAddNewContact" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upAddNewContact" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcAddNewContact" runat="server" /></ContentTemplate></asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modEdit" tabindex="-1"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upEdit" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <label>Date</label><input type="text" id="txtEditLineDate" runat="server" class="form-control palette-datepicker" />
            <label>Code</label><asp:TextBox ID="txtEditLineCode" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txtBillingCode_TextChanged" />
            <label>Item</label><telerik:RadComboBox ID="rcbEditLineDescription" runat="server" AutoPostBack="true" Text="select an item..." CssClass="form-control" OnSelectedIndexChanged="rcbDescription_SelectedIndexChanged" />
            <label>Details</label><asp:TextBox ID="txtEditDetails" runat="server" CssClass="form-control" />
            <label>Quantity</label><asp:TextBox ID="txtEditLineQty" runat="server" AutoPostBack="true" CssClass="form-control" OnTextChanged="txtBillingQty_TextChanged" />
            <label>Unit price excl. VAT</label><asp:TextBox ID="txtEditLineUnitPrice" runat="server" CssClass="form-control" />
            <label>Total excl. VAT</label><input type="text" id="txtEditLineTotal" runat="server" class="form-control" readonly="readonly" />
            <asp:Panel ID="pnlResultEditLine" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultEditLine" runat="server" /></asp:Panel>
            <asp:Button ID="btnSaveEdit" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSaveEdit_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modSendDocument" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upSendDocument" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <label>Subject</label><asp:TextBox ID="txtField1" runat="server" CssClass="form-control" />
            <label>To</label><input type="text" id="txtField2" runat="server" class="form-control" />
            <label>Cc</label><input type="text" id="txtField3" runat="server" class="form-control" />
            <label>Bcc</label><input type="text" id="txtField4" runat="server" class="form-control" />
            <label>Message</label><telerik:RadEditor ID="edEmailBody" runat="server" CssClass="form-control" />
            <asp:Panel ID="pnlSendDocumentResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblSendDocumentResult" runat="server" /></asp:Panel>
            <asp:Button ID="btnSendDocument" runat="server" Text="Send" CssClass="btn btn-primary" OnClick="btnSendDocument_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div></div></div></div>

<div class="modal fade" id="modStatement" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upStatement" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <label>Contact</label><asp:DropDownList ID="ddStatementContacts" runat="server" AutoPostBack="true" CssClass="form-control" OnSelectedIndexChanged="ddStatementContacts_SelectedIndexChanged" />
            <asp:RadioButtonList ID="rblStatementAction" runat="server" AutoPostBack="true" RepeatDirection="Horizontal" OnSelectedIndexChanged="rblStatementAction_SelectedIndexChanged">
                <asp:ListItem Value="Print" Selected="True">Download</asp:ListItem>
                <asp:ListItem Value="Email">E-mail</asp:ListItem>
            </asp:RadioButtonList>
            <label>From</label><input type="text" id="txtStatementDateFrom" runat="server" class="form-control palette-datepicker" />
            <label>To</label><input type="text" id="txtStatementDateTo" runat="server" class="form-control palette-datepicker" />
            <asp:Panel ID="pnlEmailStatement" runat="server" Visible="false">
                <label>E-mail to</label><input type="text" id="txtStatementEmailTo" runat="server" class="form-control" />
                <label>Cc</label><input type="text" id="txtStatementEmailCc" runat="server" class="form-control" />
                <label>Bcc</label><input type="text" id="txtStatementEmailBcc" runat="server" class="form-control" />
                <label>Subject</label><input type="text" id="txtStatementEmailSubject" runat="server" class="form-control" value="Statement" />
                <label>Message</label><telerik:RadEditor ID="edStatementEmailBody" runat="server" CssClass="form-control" />
            </asp:Panel>
            <asp:Panel ID="pnlResultStatement" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultStatement" runat="server" /></asp:Panel>
            <asp:Button ID="btnCreateStatement" runat="server" Text="Download statement" CssClass="btn btn-primary" OnClick="btnCreateStatement_Click" />
            <asp:Button ID="btnEmailStatement" runat="server" Text="E-mail statement" CssClass="btn btn-primary" Visible="false" OnClick="btnEmailStatement_Click" />
        </ContentTemplate>
        <Triggers><asp:PostBackTrigger ControlID="btnCreateStatement" /></Triggers>
    </asp:UpdatePanel>
</div></div></div></div>
