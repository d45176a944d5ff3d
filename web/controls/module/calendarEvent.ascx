<%@ Control Language="C#" Inherits="controls_module_calendarEvent" %>
<asp:Panel ID="pnlEvent" runat="server" CssClass="panel panel-default">
    <div class="panel-heading"><asp:Label ID="lblHeading" runat="server" Text="Appointment" CssClass="h4" /></div>
    <div class="panel-body form-horizontal">
        <asp:Label ID="lblEventResult" runat="server" Visible="false" CssClass="alert alert-danger" style="display:block" />
        <asp:ValidationSummary ID="sumEvent" runat="server" ValidationGroup="event" CssClass="text-danger" />
        <div class="form-group"><label class="col-sm-2 control-label">Subject</label><div class="col-sm-10"><asp:TextBox ID="txtSubject" runat="server" CssClass="form-control" /></div></div>
        <div class="form-group"><label class="col-sm-2 control-label">Start</label>
            <div class="col-sm-3"><input type="text" id="txtStartDate" runat="server" class="form-control" placeholder="dd/mm/yyyy" /></div>
            <div class="col-sm-2"><asp:TextBox ID="txtStartTime" runat="server" CssClass="form-control" placeholder="hh:mm" /></div>
            <label class="col-sm-1 control-label">End</label>
            <div class="col-sm-2"><input type="text" id="txtEndDate" runat="server" class="form-control" placeholder="dd/mm/yyyy" /></div>
            <div class="col-sm-2"><asp:TextBox ID="txtEndTime" runat="server" CssClass="form-control" placeholder="hh:mm" /></div>
            <asp:RequiredFieldValidator ID="reqStartDate" runat="server" ControlToValidate="txtStartDate" ErrorMessage="Please enter the start date." Display="None" ValidationGroup="event" EnableClientScript="false" />
            <asp:RequiredFieldValidator ID="reqStartTime" runat="server" ControlToValidate="txtStartTime" ErrorMessage="Please enter the start time." Display="None" ValidationGroup="event" EnableClientScript="false" />
            <asp:RegularExpressionValidator ID="valStartTime" runat="server" ControlToValidate="txtStartTime" ErrorMessage="The start time is hh:mm." Display="None" ValidationGroup="event" EnableClientScript="false" ValidationExpression="^([01]\d|2[0-3]):[0-5]\d$" />
            <asp:RequiredFieldValidator ID="reqEndDate" runat="server" ControlToValidate="txtEndDate" ErrorMessage="Please enter the end date." Display="None" ValidationGroup="event" EnableClientScript="false" />
            <asp:RequiredFieldValidator ID="reqEndTime" runat="server" ControlToValidate="txtEndTime" ErrorMessage="Please enter the end time." Display="None" ValidationGroup="event" EnableClientScript="false" />
            <asp:RegularExpressionValidator ID="valEndTime" runat="server" ControlToValidate="txtEndTime" ErrorMessage="The end time is hh:mm." Display="None" ValidationGroup="event" EnableClientScript="false" ValidationExpression="^([01]\d|2[0-3]):[0-5]\d$" />
        </div>
        <div class="form-group"><div class="col-sm-offset-2 col-sm-10">
            <asp:CheckBox ID="chkAllDay" runat="server" Text=" All day" CssClass="checkbox-inline" AutoPostBack="true" OnCheckedChanged="chkAllDay_CheckedChanged" />
            <asp:CheckBox ID="chkNewPatient" runat="server" Text=" New patient" CssClass="checkbox-inline" AutoPostBack="true" OnCheckedChanged="chkNewPatient_CheckedChanged" /></div></div>
        <div class="form-group"><label class="col-sm-2 control-label">Type</label>
            <div class="col-sm-4"><asp:DropDownList ID="ddEventType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEventType_SelectedIndexChanged" /></div>
            <label class="col-sm-2 control-label">Status</label>
            <div class="col-sm-4"><asp:DropDownList ID="ddStatuses" runat="server" CssClass="form-control" /></div></div>
        <div class="form-group"><label class="col-sm-2 control-label">Room</label>
            <div class="col-sm-4"><asp:DropDownList ID="ddRoom" runat="server" CssClass="form-control" AutoPostBack="true" AppendDataBoundItems="true" OnSelectedIndexChanged="ddRoom_SelectedIndexChanged">
                <asp:ListItem Value="0" Text="" /><asp:ListItem Value="Other" Text="Other..." /></asp:DropDownList></div>
            <asp:Panel ID="pnlRoomOther" runat="server" Visible="false" CssClass="col-sm-6"><asp:TextBox ID="txtRoomOther" runat="server" CssClass="form-control" placeholder="Where" /></asp:Panel></div>
        <div class="form-group"><label class="col-sm-2 control-label">Repeats</label>
            <div class="col-sm-10"><telerik:RadSchedulerRecurrenceEditor ID="eventRecurrence" runat="server" /></div></div>
        <asp:Panel ID="pnlPatient" runat="server" CssClass="form-group"><label class="col-sm-2 control-label">Patients</label>
            <div class="col-sm-10">
                <div class="cal-search input-group">
                    <input type="text" id="txbSearchPatient" runat="server" class="form-control" list="dlEventSearch" placeholder="Search a patient or user" autocomplete="off" />
                    <datalist id="dlEventSearch"></datalist>
                    <asp:HiddenField ID="hfcalendarId" runat="server" />
                    <asp:HiddenField ID="hfcalauto" runat="server" />
                    <span class="input-group-btn"><asp:LinkButton ID="btnAddPatient" runat="server" CssClass="btn btn-default" CausesValidation="false" OnClick="btnAddPatient_Click">Add</asp:LinkButton></span>
                </div>
                <table class="table table-condensed">
                    <asp:Repeater ID="rptEventUsers" runat="server">
                        <ItemTemplate><tr><td><%# Server.HtmlEncode(Eval("name") + " " + Eval("surname")) %></td><td><%# Server.HtmlEncode(Eval("email").ToString()) %></td><td><%# Server.HtmlEncode(Eval("tel").ToString()) %></td>
                            <td><asp:LinkButton ID="lnkRemoveEventUser" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemoveEventUser_Click">remove</asp:LinkButton></td></tr></ItemTemplate>
                    </asp:Repeater>
                </table>
            </div>
        </asp:Panel>
        <asp:Panel ID="pnlNewPatient" runat="server" Visible="false" CssClass="form-group"><label class="col-sm-2 control-label">New patient</label>
            <div class="col-sm-5"><asp:TextBox ID="txtNewPatientName" runat="server" CssClass="form-control" placeholder="Name" /><asp:TextBox ID="txtNewPatientEmail" runat="server" CssClass="form-control" placeholder="E-mail" /></div>
            <div class="col-sm-5"><asp:TextBox ID="txtNewPatientSurname" runat="server" CssClass="form-control" placeholder="Surname" /><asp:TextBox ID="txtNewPatientTel" runat="server" CssClass="form-control" placeholder="Mobile" /></div>
        </asp:Panel>
        <asp:Panel ID="pnlReminder" runat="server" Visible="false" CssClass="form-group"><label class="col-sm-2 control-label">E-mail reminder</label>
            <div class="col-sm-4"><asp:DropDownList ID="ddEmailReminder" runat="server" CssClass="form-control">
                <asp:ListItem Value="None" Text="None" /><asp:ListItem Value="15" Text="15 minutes before" /><asp:ListItem Value="30" Text="30 minutes before" />
                <asp:ListItem Value="60" Text="an hour before" /><asp:ListItem Value="1440" Text="a day before" /></asp:DropDownList></div>
        </asp:Panel>
        <div id="divBilingNotes" runat="server" visible="false">
            <h5>Billing notes <asp:LinkButton ID="lnkAddBillingNote" runat="server" CausesValidation="false" OnClick="lnkAddBillingNote_Click"><i class="fa fa-plus"></i> add</asp:LinkButton>
                <asp:LinkButton ID="lnkRemoveBillingNotes" runat="server" CausesValidation="false" OnClick="lnkRemoveBillingNotes_Click" OnClientClick="return confirm('Remove the billing notes?');"><i class="fa fa-trash"></i> remove all</asp:LinkButton></h5>
            <div id="divfBillingNotes" runat="server"></div>
        </div>
        <div id="divfFiles" runat="server">
            <h5>Files <asp:LinkButton ID="btnfAddFile" runat="server" CausesValidation="false" OnClick="btnfAddFile_Click"><i class="fa fa-paperclip"></i> add</asp:LinkButton></h5>
            <div id="divfTaskAttachments" runat="server"></div>
        </div>
        <div id="divfNotes" runat="server">
            <h5>Notes <asp:LinkButton ID="btnfAddNotes" runat="server" CausesValidation="false" OnClick="btnfAddNotes_Click"><i class="fa fa-sticky-note"></i> add</asp:LinkButton></h5>
            <div id="divfTaskNotes" runat="server"></div>
        </div>
    </div>
    <div class="panel-footer text-right">
        <asp:Button ID="btnClose" runat="server" Text="Close" CssClass="btn btn-default" CommandName="Cancel" CausesValidation="false" OnClick="btnClose_Click" />
        <asp:Button ID="btnSaveInsert" runat="server" Text="Save" CssClass="btn btn-primary" CommandName="Insert" ValidationGroup="event" OnClick="btnSave_Click" />
        <asp:Button ID="btnSaveUpdate" runat="server" Text="Save" CssClass="btn btn-primary" CommandName="Update" ValidationGroup="event" OnClick="btnSave_Click" />
    </div>
</asp:Panel>
<div id="modAddFile" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <asp:UpdatePanel ID="upFiles" runat="server">
        <ContentTemplate>
            <div class="modal-header"><h4 class="modal-title">Add files</h4></div>
            <asp:Panel ID="pnlFiles" runat="server" CssClass="modal-body">
                <telerik:RadAsyncUpload ID="radUpload" runat="server" OnFileUploaded="radUpload_FileUploaded" />
                <telerik:RadProgressManager ID="radProgress" runat="server" />
            </asp:Panel>
            <div class="modal-footer"><asp:Button ID="btnCloseFileModal" runat="server" Text="Done" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnCloseFileModal_Click" /></div>
        </ContentTemplate>
        <Triggers><asp:PostBackTrigger ControlID="btnCloseFileModal" /></Triggers>
    </asp:UpdatePanel>
</div></div></div>
<div id="modAddNote" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content">
    <asp:UpdatePanel ID="upNotesAdd" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="modal-header"><h4 class="modal-title">Add a note</h4></div>
            <asp:Panel ID="pnlNotes" runat="server" CssClass="modal-body">
                <telerik:RadEditor ID="radNewNote" runat="server" CssClass="form-control" />
                <div id="divNoteCustom" runat="server" visible="false"><asp:Label ID="lblNoteTypeCustom" runat="server" /> <asp:DropDownList ID="ddNoteCustom" runat="server" CssClass="form-control" /></div>
                <asp:CheckBox ID="chkBillingNote" runat="server" Text=" Billing note" />
                <asp:Panel ID="pnlNoteAttachments" runat="server">
                    <telerik:RadAsyncUpload ID="radUploadNotes" runat="server" OnFileUploaded="radUploadNotes_FileUploaded" />
                    <telerik:RadProgressManager ID="radProgressNotes" runat="server" />
                </asp:Panel>
            </asp:Panel>
            <div class="modal-footer">
                <asp:Button ID="btnCancelNote" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClientClick="$('#modAddNote').modal('hide');" OnClick="btnCancelNote_Click" />
                <asp:Button ID="btnSaveNote" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSaveNote_Click" />
            </div>
        </ContentTemplate>
        <Triggers><asp:PostBackTrigger ControlID="btnSaveNote" /></Triggers>
    </asp:UpdatePanel>
</div></div></div>
