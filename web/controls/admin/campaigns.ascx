<%@ Control Language="C#" Inherits="controls_admin_campaigns" %>
<asp:UpdatePanel ID="upCampaigns" runat="server">
    <ContentTemplate>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlCampaignList" runat="server">
            <p>SMS credits: <asp:Label ID="lblTotalCredits" runat="server" />, allocated <asp:Label ID="lblTotalAllocated" runat="server" />,
                available <asp:Label ID="lblTotalAvailable" runat="server" />
                <asp:LinkButton ID="btnNewCampaign" runat="server" CssClass="btn btn-primary" OnClick="btnNewCampaign_Click" CausesValidation="false">New campaign</asp:LinkButton></p>
            <table class="table table-condensed">
                <tr><th>Title</th><th>Next send</th><th>Draft</th><th>Active</th><th></th></tr>
                <asp:Repeater ID="rptCampaigns" runat="server">
                    <ItemTemplate>
                        <tr>
                            <td><%# Server.HtmlEncode(Eval("campaignTitle").ToString()) %></td>
                            <td><%# Eval("nextSend", "{0:dd/MM/yyyy HH:mm}") %></td>
                            <td><%# (bool)Eval("isDraft") ? "yes" : "" %></td>
                            <td><%# (bool)Eval("isActive") ? "yes" : "" %></td>
                            <td><asp:LinkButton ID="lnkEdit" runat="server" OnClick="lnkEdit_Click" CommandArgument='<%# Eval("recId") %>' CausesValidation="false">edit</asp:LinkButton>
                                <asp:LinkButton ID="lnkClone" runat="server" OnClick="lnkClone_Click" CommandArgument='<%# Eval("recId") %>' CausesValidation="false">clone</asp:LinkButton>
                                <asp:LinkButton ID="lnkRecipientList" runat="server" OnClick="lnkRecipientList_Click" CommandArgument='<%# Eval("recId") %>' CausesValidation="false">recipients</asp:LinkButton>
                                <asp:LinkButton ID="lnkRemove" runat="server" OnClick="lnkRemove_Click" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClientClick="return confirm('Delete this campaign?');">delete</asp:LinkButton></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>

        <asp:Panel ID="pnlCampaignPage" runat="server" Visible="false" CssClass="form-horizontal">
            <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="campaign" CssClass="text-danger" />
            <div class="form-group"><label class="col-sm-2">Title</label><div class="col-sm-4"><input type="text" id="txtTitle" runat="server" class="form-control" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtTitle" ValidationGroup="campaign" ErrorMessage="A title is required" Display="None" /></div>
                <div id="divCurrentState" runat="server" class="col-sm-6">State: <asp:Label ID="lblCurrentState" runat="server" /></div></div>
            <div class="form-group"><label class="col-sm-2">Campaign type</label><div class="col-sm-4"><asp:DropDownList ID="ddCampaignType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCampaignType_SelectedIndexChanged" /></div>
                <label class="col-sm-2">Message type</label><div class="col-sm-4"><asp:DropDownList ID="ddMessageType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddMessageType_SelectedIndexChanged">
                    <asp:ListItem Value="0" Text="select..." /><asp:ListItem Value="1" Text="E-mail" /><asp:ListItem Value="2" Text="SMS" /></asp:DropDownList></div></div>
            <div class="form-group"><label class="col-sm-2">Interval</label><div class="col-sm-4"><asp:DropDownList ID="ddInterval" runat="server" CssClass="form-control" /></div>
                <label class="col-sm-2">Active</label><div class="col-sm-4"><asp:CheckBox ID="chkActive" runat="server" /></div></div>
            <div class="form-group"><label class="col-sm-2">Start date</label><div class="col-sm-4"><asp:TextBox ID="txbStartDate" runat="server" CssClass="form-control" placeholder="dd/MM/yyyy" />
                <asp:RegularExpressionValidator ID="regStartDate" runat="server" ControlToValidate="txbStartDate" ValidationGroup="campaign" ValidationExpression="^\d{2}/\d{2}/\d{4}$" ErrorMessage="The start date is dd/MM/yyyy" Display="None" /></div>
                <label class="col-sm-2">Time</label><div class="col-sm-4"><asp:TextBox ID="txbTime" runat="server" CssClass="form-control" placeholder="HH:mm" /></div></div>
            <div id="divRecipients" runat="server" class="form-group"><div class="col-sm-offset-2 col-sm-10">
                <asp:Label ID="lblRecipientCount" runat="server" /> <asp:LinkButton ID="lnkRecipients" runat="server" OnClick="lnkRecipients_Click" CausesValidation="false">recipients</asp:LinkButton></div></div>

            <asp:Panel ID="pnlEmailMessage" runat="server" Visible="false">
                <div class="form-group"><label class="col-sm-2">Template</label><div class="col-sm-4"><asp:DropDownList ID="ddEmailTemplate" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEmailTemplate_SelectedIndexChanged" /></div></div>
                <telerik:RadEditor ID="edEmailMessage" runat="server" CssClass="form-control" />
                <div class="form-inline">Test to <input type="text" id="txtTestEmails" runat="server" class="form-control" placeholder="e-mail address" />
                    <asp:LinkButton ID="lnkSendEmailTest" runat="server" OnClick="lnkSendEmailTest_Click" CausesValidation="false">send test e-mail</asp:LinkButton>
                    <asp:Label ID="lblResultEmailTest" runat="server" /></div>
            </asp:Panel>

            <asp:Panel ID="pnlSMSMessage" runat="server" Visible="false">
                <textarea id="txbMessageSMS" runat="server" class="form-control" rows="4"></textarea>
                <div class="form-inline">Test to <input type="text" id="txtMobileNumbers" runat="server" class="form-control" placeholder="numbers, comma separated" />
                    <asp:LinkButton ID="lnkSendTextSMS" runat="server" OnClick="lnkSendTextSMS_Click" CausesValidation="false">send test SMS</asp:LinkButton>
                    <asp:Label ID="lblResultSMSTest" runat="server" /></div>
            </asp:Panel>

            <asp:Button ID="btnSave" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSave_Click" ValidationGroup="campaign" />
            <asp:Button ID="btnDraft" runat="server" CssClass="btn btn-default" Text="Save as draft" OnClick="btnDraft_Click" ValidationGroup="campaign" />
            <asp:Button ID="btnCancel" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>

<div class="modal fade" id="modRecipient" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upRecipient" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <h4><asp:Label ID="lblRecipientTitle" runat="server" Text="Recipients" /></h4>
            <div class="form-inline">
                Surface <asp:DropDownList ID="ddRecipientSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddRecipientSurface_SelectedIndexChanged" />
                Number <asp:DropDownList ID="ddRecipientNumber" runat="server" CssClass="form-control" />
                Name <asp:DropDownList ID="ddRecipientName" runat="server" CssClass="form-control" />
                Filter on <asp:DropDownList ID="ddRecipientFilter" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddRecipientFilter_SelectedIndexChanged" />
                <asp:ListBox ID="lstRecipientFilterValue" runat="server" CssClass="form-control" SelectionMode="Multiple" />
                <asp:Button ID="btnGenerate" runat="server" CssClass="btn btn-default" Text="Generate" OnClick="btnGenerate_Click" CausesValidation="false" />
            </div>
            <asp:Label ID="lblRecipientIncludedCount" runat="server" />
            <asp:GridView ID="grdRecipients" runat="server" AutoGenerateColumns="false" ShowHeader="true" CssClass="table table-condensed"
                OnRowCreated="grdRecipients_RowCreated" OnPreRender="grdRecipients_PreRender">
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate><asp:LinkButton ID="lnkIncludeAll" runat="server" OnClick="lnkIncludeAll_Click" CausesValidation="false">include all</asp:LinkButton></HeaderTemplate>
                        <ItemTemplate><asp:CheckBox ID="chkIncluded" runat="server" AutoPostBack="true" OnCheckedChanged="chkIncluded_CheckedChanged" Checked='<%# Convert.ToBoolean(Eval("isIncluded")) %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField><ItemTemplate><asp:Label ID="lblId" runat="server" Text='<%# Eval("recId") %>' CssClass="hidden" /></ItemTemplate></asp:TemplateField>
                    <asp:BoundField DataField="recipientName" HeaderText="Name" />
                    <asp:BoundField DataField="recipientNumber" HeaderText="Number" />
                </Columns>
            </asp:GridView>
            <asp:Button ID="btnRecipientSave" runat="server" CssClass="btn btn-primary" Text="Save recipients" OnClick="btnRecipientSave_Click" CausesValidation="false" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div></div></div></div>
