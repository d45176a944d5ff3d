<%@ Control Language="C#" Inherits="controls_module_jobcards" %>
<style>
    /* Markers stand in a row from the screenshot's corner, each 85px on (the code shifts each later one back by 85px). */
    .task-overlay { display: flex; align-items: flex-start; }
    .task-overlay > div:first-child { position: absolute; }
    .taskPoint, .taskPointGray { position: relative; flex: none; box-sizing: border-box; width: 80px; margin-right: 5px; padding: 2px 6px; border-radius: 3px; font-size: 11px; cursor: pointer; }
    .taskPoint { background: #d9534f; color: #fff; }
    .taskPointGray { background: #999; color: #fff; }
</style>
<asp:UpdatePanel ID="upTask" runat="server" UpdateMode="Conditional">
    <Triggers>
        <asp:PostBackTrigger ControlID="btnCloseFileModal" />
        <asp:PostBackTrigger ControlID="btnSaveNote" />
    </Triggers>
    <ContentTemplate>
        <asp:Panel ID="pnlTaskGrid" runat="server">
            <div class="form-inline">
                <asp:DropDownList ID="ddFilterCustomer" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterCustomer_SelectedIndexChanged" />
                <asp:DropDownList ID="ddFilterProject" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterProject_SelectedIndexChanged" />
                Assignee <asp:DropDownList ID="ddFilterAssignee" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterAssignee_SelectedIndexChanged" />
                Initiator <asp:DropDownList ID="ddFilterInitiator" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterInitiator_SelectedIndexChanged" />
                Type <asp:DropDownList ID="ddFilterType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterType_SelectedIndexChanged" />
                Status <asp:DropDownList ID="ddFilterStatus" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFilterStatus_SelectedIndexChanged" />
                <asp:Button ID="btnNew" runat="server" CssClass="btn btn-primary" Text="New job card" OnClick="btnNew_Click" />
                <asp:LinkButton ID="lnkProjects" runat="server" OnClick="lnkProjects_Click">Projects</asp:LinkButton>
            </div>
            <table class="table table-condensed">
                <tr><th>Number</th><th>Subject</th><th>Project</th><th>Type</th><th>Priority</th><th>Initiator</th><th>Assignee</th><th>Due</th><th>Status</th></tr>
                <asp:Repeater ID="rptTasks" runat="server" OnItemDataBound="rptTasks_ItemDataBound">
                    <ItemTemplate>
                        <tr>
                            <td><asp:LinkButton ID="lnkView" runat="server" OnClick="lnkView_Click" CommandArgument='<%# Eval("recId") %>'><%# Server.HtmlEncode(Eval("taskNumber").ToString()) %></asp:LinkButton></td>
                            <td><%# Server.HtmlEncode(Eval("name").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Project").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Type").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Priority").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Initiator").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Assignee").ToString()) %></td>
                            <td><%# Eval("dueDate", "{0:dd/MM/yyyy}").Replace("01/01/1900", "") %></td>
                            <td id="tdStatus" runat="server"><asp:Label ID="lblStatus" runat="server" Text='<%# Server.HtmlEncode(Eval("Status").ToString()) %>' /></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>

        <asp:Panel ID="pnlTaskForm" runat="server" Visible="false" CssClass="form-horizontal">
            <asp:Label ID="lblTaskResult" runat="server" CssClass="text-success" Visible="false" />
            <div class="form-group"><label class="col-sm-2">Category</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskCategory" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddTaskCategory_SelectedIndexChanged" /></div>
                <label class="col-sm-2">Type</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskType" runat="server" CssClass="form-control" /></div></div>
            <div class="form-group"><label class="col-sm-2">Number</label><div class="col-sm-4"><asp:TextBox ID="txtTaskNumber" runat="server" CssClass="form-control" ReadOnly="true" /></div>
                <label class="col-sm-2">Project</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskProject" runat="server" CssClass="form-control" /></div></div>
            <div class="form-group"><label class="col-sm-2">Subject</label><div class="col-sm-4"><asp:TextBox ID="txtTaskName" runat="server" CssClass="form-control" /></div>
                <label class="col-sm-2">Priority</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskPriority" runat="server" CssClass="form-control" /></div></div>
            <div id="divDates" runat="server" class="form-group"><label class="col-sm-2">Created</label><div class="col-sm-4"><asp:TextBox ID="txtTaskCreatedDate" runat="server" CssClass="form-control" placeholder="dd/MM/yyyy" /></div>
                <label class="col-sm-2">Updated</label><div class="col-sm-4"><asp:TextBox ID="txtTaskUpdatedDate" runat="server" CssClass="form-control" ReadOnly="true" /></div></div>
            <div class="form-group"><label class="col-sm-2">Initiator</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskInitiator" runat="server" CssClass="form-control" /></div>
                <label class="col-sm-2">Assignee</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskAssignee" runat="server" CssClass="form-control" /></div></div>
            <div class="form-group"><label class="col-sm-2">Status</label><div class="col-sm-4"><asp:DropDownList ID="ddTaskStatus" runat="server" CssClass="form-control" /></div>
                <label class="col-sm-2">Due</label><div class="col-sm-4"><asp:TextBox ID="txtTaskDueDate" runat="server" CssClass="form-control" placeholder="dd/MM/yyyy" /></div></div>
            <telerik:RadEditor ID="edfDescription" runat="server" CssClass="form-control" />
            <div id="divfLogCanvas" runat="server">
                <div id="divfTaskSnapshot" runat="server"><asp:Button ID="btnfTaskSnapshot" runat="server" CssClass="btn btn-default" Text="Snapshot" OnClick="btnfTaskSnapshot_Click" /></div>
            </div>
            <div id="divfFiles" runat="server"><asp:Button ID="btnfAddFile" runat="server" CssClass="btn btn-default" Text="Add file" OnClick="btnfAddFile_Click" /><div id="divfTaskAttachments" runat="server"></div></div>
            <div id="divfNotes" runat="server"><asp:Button ID="btnfAddNotes" runat="server" CssClass="btn btn-default" Text="Add note" OnClick="btnfAddNotes_Click" /><div id="divfTaskNotes" runat="server"></div></div>
            <asp:Button ID="btnSaveTask" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSaveTask_Click" />
            <asp:Button ID="btnCancelTask" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancelTask_Click" />
        </asp:Panel>

        <asp:Panel ID="pnlTaskView" runat="server" Visible="false">
            <h4><asp:Label ID="lblvTaskNumber" runat="server" /> <asp:Label ID="lblvTaskName" runat="server" /></h4>
            <dl class="dl-horizontal">
                <dt>Category</dt><dd><asp:Label ID="lblvTaskCategory" runat="server" /></dd>
                <dt>Type</dt><dd><asp:Label ID="lblvTaskType" runat="server" /></dd>
                <dt>Project</dt><dd><asp:Label ID="lblvTaskProject" runat="server" /></dd>
                <dt>Priority</dt><dd><asp:Label ID="lblvTaskPriority" runat="server" /></dd>
                <dt>Created</dt><dd><asp:Label ID="lblvTaskCreatedDate" runat="server" /></dd>
                <dt>Updated</dt><dd><asp:Label ID="lblvTaskUpdatedDate" runat="server" /></dd>
                <dt>Initiator</dt><dd><asp:Label ID="lblvTaskInitiator" runat="server" /></dd>
                <dt>Assignee</dt><dd><asp:Label ID="lblvTaskAssignee" runat="server" /></dd>
                <dt>Status</dt><dd><asp:Label ID="lblvTaskStatus" runat="server" /></dd>
                <dt>Due</dt><dd><asp:Label ID="lblvTaskDueDate" runat="server" /></dd>
            </dl>
            <asp:Label ID="lblvTaskDescription" runat="server" />
            <div id="divvTaskSnapsnot" runat="server"><asp:Button ID="btnvTaskSnapshot" runat="server" CssClass="btn btn-default" Text="Snapshot" OnClick="btnvTaskSnapshot_Click" /></div>
            <asp:Button ID="btnvAddFile" runat="server" CssClass="btn btn-default" Text="Add file" OnClick="btnfAddFile_Click" />
            <div id="divvTaskAttachments" runat="server"></div>
            <asp:Button ID="btnvAddNotes" runat="server" CssClass="btn btn-default" Text="Add note" OnClick="btnfAddNotes_Click" />
            <div id="divvTaskNotes" runat="server"></div>
            <asp:Button ID="btnEditTaskView" runat="server" CssClass="btn btn-primary" Text="Edit" OnClick="btnEditTaskView_Click" />
            <asp:Button ID="btnTaskLog" runat="server" CssClass="btn btn-default" Text="History" OnClick="btnTaskLog_Click" />
            <asp:Button ID="btnCloseTaskView" runat="server" CssClass="btn btn-default" Text="Close" OnClick="btnCloseTaskView_Click" />
        </asp:Panel>

        <asp:Panel ID="pnlTaskHistory" runat="server" Visible="false">
            <table class="table table-condensed">
                <tr><th>#</th><th>Change</th><th>Date</th><th>By</th><th>Subject</th><th>Status</th><th>Assignee</th><th>Due</th></tr>
                <asp:Repeater ID="rptTaskHsitory" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Eval("changeNum") %></td><td><%# Eval("changeType") %></td><td><%# Eval("changeDate", "{0:dd/MM/yyyy HH:mm}") %></td>
                            <td><%# Server.HtmlEncode(Eval("User").ToString()) %></td><td><%# Server.HtmlEncode(Eval("name").ToString()) %></td>
                            <td><%# Server.HtmlEncode(Eval("Status").ToString()) %></td><td><%# Server.HtmlEncode(Eval("Assignee").ToString()) %></td>
                            <td><%# Eval("dueDate", "{0:dd/MM/yyyy}").Replace("01/01/1900", "") %></td></tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
            <asp:Button ID="btnTaskHistoryBack" runat="server" CssClass="btn btn-default" Text="Back" OnClick="btnTaskHistoryBack_Click" />
        </asp:Panel>

        <div id="modAddFile" class="modal fade" tabindex="-1"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
            <telerik:RadAsyncUpload ID="radUpload" runat="server" OnFileUploaded="radUpload_FileUploaded" />
            <asp:Button ID="btnCloseFileModal" runat="server" CssClass="btn btn-primary" Text="Done" OnClick="btnCloseFileModal_Click" />
        </div></div></div></div>

        <div id="modAddNote" class="modal fade" tabindex="-1"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
            <div id="divNoteCustom" runat="server" visible="false"><asp:Label ID="lblNoteTypeCustom" runat="server" /> <asp:DropDownList ID="ddNoteCustom" runat="server" CssClass="form-control" /></div>
            <telerik:RadEditor ID="radNewNote" runat="server" CssClass="form-control" />
            <telerik:RadAsyncUpload ID="radUploadNotes" runat="server" OnFileUploaded="radUploadNotes_FileUploaded" />
            <asp:Button ID="btnSaveNote" runat="server" CssClass="btn btn-primary" Text="Save note" OnClick="btnSaveNote_Click" />
            <asp:Button ID="btnCancelNote" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancelNote_Click" data-dismiss="modal" />
        </div></div></div></div>

        <div id="modOverlay" class="modal fade" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
            <div id="divOverlayColour" runat="server" style="background:#eee; overflow:auto;">
                <div id="divOverlayWrapper" runat="server" class="task-overlay" style="position:relative; padding:10px;">
                    <div id="divOverlayImg" runat="server"><asp:Image ID="imgOverlay" runat="server" /></div>
                </div>
            </div>
        </div></div></div></div>
    </ContentTemplate>
</asp:UpdatePanel>
