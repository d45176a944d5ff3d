<%@ Control Language="C#" Inherits="controls_module_calendar" %>
<%@ Register TagPrefix="uc" TagName="calendarEvent" Src="~/controls/module/calendarEvent.ascx" %>
<%@ Register TagPrefix="uc" TagName="calendarEventType" Src="~/controls/module/calendarEventType.ascx" %>
<%@ Register TagPrefix="uc" TagName="calendarRoom" Src="~/controls/module/calendarRoom.ascx" %>
<%@ Register TagPrefix="uc" TagName="calendarStatus" Src="~/controls/module/calendarStatus.ascx" %>
<telerik:RadScriptBlock ID="RadScriptBlock1" runat="server">
    <script>
        function hideActiveToolTip() { $('.rtt-panel').hide(); }
        // A search box offers the calendar's people as the user types; the one picked goes by id into the hidden field hfcalauto beside it.
        $(document).on('input', '.cal-search input[type=text]', function () {
            var box = $(this).closest('.cal-search'), text = this.value, list = box.find('datalist');
            var picked = list.find('option').filter(function () { return this.value === text; });
            box.find('input[id$=hfcalauto]').val(picked.length ? picked.attr('data-id') : '');
            if (picked.length || text.length < 2) return;
            $.getJSON('/calendarSearch.ashx', { calendarId: box.find('input[id$=hfcalendarId]').val(), term: text }, function (people) {
                list.empty();
                $.each(people, function (i, p) { list.append($('<option>').val(p.text).attr('data-id', p.id)); });
            });
        });
        $(document).on('click', '.palette-preview', function () {
            $('#image-preview img').attr('src', $(this).data('image'));
            $('#image-preview .modal-title').text($(this).data('title') + ' ' + $(this).data('caption'));
        });
    </script>
</telerik:RadScriptBlock>
<asp:UpdatePanel ID="upFilters" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <div class="clearfix">
            <asp:Label ID="lblCalendarHeading" runat="server" Text="Calendar" CssClass="h3 pull-left" />
            <div id="divLabel" runat="server" visible="false" class="pull-left text-muted" style="margin:24px 0 0 12px">calendar settings open</div>
            <div id="divNew" runat="server" class="pull-right"><asp:LinkButton ID="btnNew" runat="server" CssClass="btn btn-default btn-sm" OnClick="btnNew_Click" CausesValidation="false"><i class="fa fa-plus"></i> New calendar</asp:LinkButton></div>
        </div>
        <asp:Panel ID="pnlFilters" runat="server" CssClass="row" style="margin-bottom:8px">
            <div class="col-md-3">
                <div class="input-group">
                    <asp:DropDownList ID="ddCalendar" runat="server" AutoPostBack="true" CssClass="form-control" OnSelectedIndexChanged="ddCalendar_SelectedIndexChanged" />
                    <div class="input-group-btn">
                        <asp:LinkButton ID="ddCalendarOptions" runat="server" CssClass="btn btn-default dropdown-toggle" data-toggle="dropdown" OnClientClick="return false;"><i class="fa fa-cog"></i> <span class="caret"></span></asp:LinkButton>
                        <ul class="dropdown-menu dropdown-menu-right">
                            <li><asp:LinkButton ID="btnEditCalendar" runat="server" OnClick="btnEditCalendar_Click" CausesValidation="false">Edit calendar</asp:LinkButton></li>
                            <li><asp:LinkButton ID="btnRemoveCalendar" runat="server" OnClick="btnRemoveCalendar_Click" CausesValidation="false" OnClientClick="return confirm('Delete this calendar?');">Delete calendar</asp:LinkButton></li>
                        </ul>
                    </div>
                </div>
            </div>
            <div id="divFilter" runat="server" class="col-md-9 form-inline">
                <asp:ListBox ID="lstRooms" runat="server" SelectionMode="Multiple" AutoPostBack="true" Rows="2" CssClass="form-control" ToolTip="Rooms" OnSelectedIndexChanged="lstRooms_SelectedIndexChanged" />
                <asp:ListBox ID="lstEventStatuses" runat="server" SelectionMode="Multiple" AutoPostBack="true" Rows="2" CssClass="form-control" ToolTip="Statuses" OnSelectedIndexChanged="lstEventStatuses_SelectedIndexChanged" />
                <span class="cal-search input-group" style="display:inline-table;width:300px">
                    <input type="text" id="txbSearchPatient" runat="server" class="form-control" list="dlCalendarSearch" placeholder="Search a patient or user" autocomplete="off" />
                    <datalist id="dlCalendarSearch"></datalist>
                    <asp:HiddenField ID="hfcalendarId" runat="server" />
                    <asp:HiddenField ID="hfcalauto" runat="server" />
                    <span class="input-group-btn"><asp:Button ID="btnPatientSearch" runat="server" Text="Search" CssClass="btn btn-default" CausesValidation="false" OnClick="btnPatientSearch_Click" /></span>
                </span>
                <asp:Button ID="btnUpdate" runat="server" Text="Refresh" CssClass="btn btn-default" CausesValidation="false" OnClick="btnUpdate_Click" />
            </div>
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="upCalendarSchedule" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <telerik:RadScheduler ID="radCalendar" runat="server" SelectedView="MonthView"
            DataKeyField="recId" DataSubjectField="subject" DataStartField="start" DataEndField="end"
            DataRecurrenceField="recurrenceRule" DataRecurrenceParentKeyField="recurrenceParentId"
            OnFormCreated="radCalendar_FormCreated" OnFormCreating="radCalendar_FormCreating"
            OnAppointmentInsert="radCalendar_AppointmentInsert" OnAppointmentUpdate="radCalendar_AppointmentUpdate"
            OnAppointmentDelete="radCalendar_AppointmentDelete" OnOccurrenceDelete="radCalendar_OccurrenceDelete"
            OnAppointmentDataBound="radCalendar_AppointmentDataBound" OnTimeSlotCreated="radCalendar_TimeSlotCreated"
            OnAppointmentCreated="radCalendar_AppointmentCreated" OnAppointmentCommand="radCalendar_AppointmentCommand"
            OnTimeSlotContextMenuItemClicking="radCalendar_TimeSlotContextMenuItemClicking"
            OnAppointmentContextMenuItemClicked="radCalendar_AppointmentContextMenuItemClicked"
            OnNavigationComplete="radCalendar_NavigationComplete" OnResourceHeaderCreated="radCalendar_ResourceHeaderCreated"
            OnAppointmentCancelingEdit="radCalendar_AppointmentCancelingEdit" OnDataBound="radCalendar_DataBound">
            <ResourceTypes>
                <telerik:ResourceType Name="Location" ForeignKeyField="calendarRoomId" KeyField="recId" TextField="name" />
            </ResourceTypes>
            <AppointmentContextMenus>
                <telerik:RadSchedulerContextMenu ID="SchedulerAppointmentContextMenu" runat="server">
                    <Items>
                        <telerik:RadMenuItem Text="Edit" Value="CommandEdit" />
                        <telerik:RadMenuItem Text="Delete" Value="CommandDelete" />
                        <telerik:RadMenuItem Text="Status" Value="status" />
                        <telerik:RadMenuItem Text="Admit" Value="admit" Visible="false" />
                        <telerik:RadMenuItem Text="Customer view" Value="contactview" Visible="false" />
                        <telerik:RadMenuItem Text="Enquiry view" Value="enquiryview" Visible="false" />
                        <telerik:RadMenuItem Text="Patient view" Value="patientview" Visible="false" />
                    </Items>
                </telerik:RadSchedulerContextMenu>
            </AppointmentContextMenus>
            <TimeSlotContextMenus>
                <telerik:RadSchedulerContextMenu ID="SchedulerTimeSlotContextMenu" runat="server">
                    <Items>
                        <telerik:RadMenuItem Text="Group by room" Value="EnableGrouping" />
                        <telerik:RadMenuItem Text="Ungroup" Value="DisableGrouping" />
                    </Items>
                </telerik:RadSchedulerContextMenu>
            </TimeSlotContextMenus>
            <AppointmentTemplate><i id="apptIcon" runat="server" class="fa"></i> <%# Server.HtmlEncode(Convert.ToString(Eval("Subject"))) %> <i id="apptBilledIcon" runat="server" class="fa fa-money" visible="false"></i></AppointmentTemplate>
            <ResourceHeaderTemplate><asp:Label ID="lblLocation" runat="server" /></ResourceHeaderTemplate>
            <AdvancedEditTemplate><uc:calendarEvent ID="ucUpdateEvent" runat="server" /></AdvancedEditTemplate>
            <AdvancedInsertTemplate><uc:calendarEvent ID="ucInsertEvent" runat="server" /></AdvancedInsertTemplate>
        </telerik:RadScheduler>
        <telerik:RadToolTipManager ID="toolTipManager" runat="server" OnAjaxUpdate="toolTipManager_AjaxUpdate" />
    </ContentTemplate>
</asp:UpdatePanel>
<div id="modCalendar" class="modal fade" tabindex="-1" role="dialog">
    <div class="modal-dialog modal-lg">
        <div class="modal-content">
            <asp:UpdatePanel ID="upCalendarForm" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="modal-header"><h4 class="modal-title">Calendar</h4></div>
                    <div class="modal-body form-horizontal">
                        <asp:Label ID="lblCalendarResult" runat="server" Visible="false" CssClass="alert alert-info" style="display:block" />
                        <asp:ValidationSummary ID="sumCalendar" runat="server" ValidationGroup="calendar" CssClass="text-danger" />
                        <div class="form-group"><label class="col-sm-3 control-label">Name</label><div class="col-sm-9">
                            <asp:TextBox ID="txtCalendarName" runat="server" CssClass="form-control" />
                            <asp:RequiredFieldValidator ID="reqCalendarName" runat="server" ControlToValidate="txtCalendarName" ErrorMessage="Please enter the calendar's name." Display="None" ValidationGroup="calendar" EnableClientScript="false" /></div></div>
                        <div class="form-group"><label class="col-sm-3 control-label">Description</label><div class="col-sm-9"><asp:TextBox ID="txtCalendarDescription" runat="server" CssClass="form-control" /></div></div>
                        <div class="form-group"><label class="col-sm-3 control-label">Minutes per row</label><div class="col-sm-3">
                            <asp:TextBox ID="txtInterval" runat="server" CssClass="form-control" />
                            <asp:RequiredFieldValidator ID="reqInterval" runat="server" ControlToValidate="txtInterval" ErrorMessage="Please enter the minutes per row." Display="None" ValidationGroup="calendar" EnableClientScript="false" /></div>
                            <label class="col-sm-3 control-label">Sequence</label><div class="col-sm-3"><asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" /></div></div>
                        <div class="form-group"><label class="col-sm-3 control-label">First day of the week</label><div class="col-sm-3">
                            <asp:DropDownList ID="ddfirstDayOfWeek" runat="server" CssClass="form-control">
                                <asp:ListItem>Sunday</asp:ListItem><asp:ListItem>Monday</asp:ListItem><asp:ListItem>Tuesday</asp:ListItem><asp:ListItem>Wednesday</asp:ListItem>
                                <asp:ListItem>Thursday</asp:ListItem><asp:ListItem>Friday</asp:ListItem><asp:ListItem>Saturday</asp:ListItem>
                            </asp:DropDownList></div>
                            <label class="col-sm-3 control-label">Default view</label><div class="col-sm-3">
                            <asp:DropDownList ID="ddDefaultView" runat="server" CssClass="form-control">
                                <asp:ListItem>Day</asp:ListItem><asp:ListItem>Multi-day</asp:ListItem><asp:ListItem>Week</asp:ListItem><asp:ListItem Selected="True">Month</asp:ListItem>
                                <asp:ListItem>Timeline</asp:ListItem><asp:ListItem>Agenda</asp:ListItem>
                            </asp:DropDownList></div></div>
                        <div class="form-group"><div class="col-sm-offset-3 col-sm-9">
                            <asp:CheckBox ID="chkIsActive" runat="server" Text=" Active" CssClass="checkbox-inline" />
                            <asp:CheckBox ID="chkIsDoubleBook" runat="server" Text=" Allow double booking" CssClass="checkbox-inline" />
                            <asp:CheckBox ID="chkIsAccessRestricted" runat="server" Text=" Restricted access" CssClass="checkbox-inline" AutoPostBack="true" OnCheckedChanged="chkIsAccessRestricted_CheckedChanged" /></div></div>
                        <asp:Panel ID="pnlCalendarUsers" runat="server" Visible="false" CssClass="form-group">
                            <label class="col-sm-3 control-label">Users with access</label><div class="col-sm-9">
                            <telerik:RadComboBox ID="rcbCalendarUsers" runat="server" AutoPostBack="true" Text="add a user..." CssClass="form-control" OnSelectedIndexChanged="rcbCalendarUsers_SelectedIndexChanged" />
                            <table class="table table-condensed">
                                <asp:Repeater ID="rptCalendarUsers" runat="server">
                                    <ItemTemplate><tr><td><%# Server.HtmlEncode(Eval("UserEmail").ToString()) %></td><td><asp:LinkButton ID="lnkRemoveCalendarUser" runat="server" CommandArgument='<%# Eval("userId") %>' OnClick="lnkRemoveCalendarUser_Click" CausesValidation="false">remove</asp:LinkButton></td></tr></ItemTemplate>
                                </asp:Repeater>
                            </table></div>
                        </asp:Panel>
                        <div class="form-group"><label class="col-sm-3 control-label">Contacts from</label><div class="col-sm-3">
                            <asp:DropDownList ID="ddCalendarModules" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCalendarModules_SelectedIndexChanged" /></div>
                            <label class="col-sm-3 control-label">Billing</label><div class="col-sm-3">
                            <asp:DropDownList ID="ddBillingModule" runat="server" CssClass="form-control">
                                <asp:ListItem Value="0" Text="Medirolls" /><asp:ListItem Value="1" Text="Debtors" />
                            </asp:DropDownList></div></div>
                        <asp:UpdatePanel ID="upSurfaceMod" runat="server">
                            <ContentTemplate>
                                <asp:Panel ID="pnlSurfaceModule" runat="server" Visible="false">
                                    <div class="form-group"><label class="col-sm-3 control-label">Surface</label><div class="col-sm-9">
                                        <asp:DropDownList ID="ddCalendarSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCalendarSurface_SelectedIndexChanged" /></div></div>
                                    <div class="form-group"><label class="col-sm-3 control-label">Name / surname</label>
                                        <div class="col-sm-4"><asp:DropDownList ID="ddCalenderNameField" runat="server" CssClass="form-control" /></div>
                                        <div class="col-sm-5"><asp:DropDownList ID="ddCalenderSurnameField" runat="server" CssClass="form-control" /></div></div>
                                    <div class="form-group"><label class="col-sm-3 control-label">E-mail / mobile</label>
                                        <div class="col-sm-4"><asp:DropDownList ID="ddCalendarEmailField" runat="server" CssClass="form-control" /></div>
                                        <div class="col-sm-5"><asp:DropDownList ID="ddCalendarMobileField" runat="server" CssClass="form-control" /></div></div>
                                </asp:Panel>
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                    <div class="modal-footer">
                        <asp:Button ID="btnEventTypes" runat="server" Text="Event types" CssClass="btn btn-default pull-left" CausesValidation="false" OnClick="btnEventTypes_Click" />
                        <asp:Button ID="btnLocations" runat="server" Text="Rooms" CssClass="btn btn-default pull-left" CausesValidation="false" OnClick="btnLocations_Click" />
                        <asp:Button ID="btnStatuses" runat="server" Text="Statuses" CssClass="btn btn-default pull-left" CausesValidation="false" OnClick="btnStatuses_Click" />
                        <asp:Button ID="btnCancelCalendar" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancelCalendar_Click" />
                        <asp:Button ID="btnSaveCalendar" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="calendar" OnClick="btnSaveCalendar_Click" />
                    </div>
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
    </div>
</div>
<div id="modCalendarEventType" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><uc:calendarEventType ID="ucEventType" runat="server" /></div></div></div>
<div id="modCalendarRoom" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content"><uc:calendarRoom ID="ucRoom" runat="server" /></div></div></div>
<div id="modCalendarEventStatuses" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content"><uc:calendarStatus ID="ucEventStatus" runat="server" /></div></div></div>
<div id="image-preview" class="modal fade" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title"></h4></div>
    <div class="modal-body"><img alt="" style="max-width:100%" /></div></div></div></div>
