<%@ Control Language="C#" Inherits="controls_module_unsubscribe" %>
<asp:UpdatePanel ID="upUnsubscribe" runat="server">
    <ContentTemplate>
        <div class="row">
            <div class="col-md-6">
                <h4>Unsubscribe from e-mail</h4>
                <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="email" CssClass="text-danger" />
                <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-success"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
                <asp:TextBox ID="txbEmail" runat="server" CssClass="form-control" placeholder="E-mail address" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="txbEmail" ErrorMessage="Please enter your e-mail address." Display="None" ValidationGroup="email" EnableClientScript="false" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="txbEmail" ErrorMessage="Please enter a valid e-mail address." Display="None" ValidationGroup="email" EnableClientScript="false" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" />
                <asp:Button ID="btnUnsubscribe" runat="server" Text="Unsubscribe" CssClass="btn btn-default" ValidationGroup="email" OnClick="btnUnsubscribe_Click" />
            </div>
            <div class="col-md-6">
                <h4>Unsubscribe from SMS</h4>
                <asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="sms" CssClass="text-danger" />
                <asp:Panel ID="pnlResultSMS" runat="server" Visible="false" CssClass="alert alert-success"><asp:Label ID="lblResultSMS" runat="server" /></asp:Panel>
                <asp:TextBox ID="txbMobile" runat="server" CssClass="form-control" placeholder="Mobile number" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txbMobile" ErrorMessage="Please enter your mobile number." Display="None" ValidationGroup="sms" EnableClientScript="false" />
                <asp:Button ID="btnunsubscribeSMS" runat="server" Text="Unsubscribe" CssClass="btn btn-default" ValidationGroup="sms" OnClick="btnunsubscribeSMS_Click" />
            </div>
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
