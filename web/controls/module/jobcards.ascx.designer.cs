// The overlay's task form is the job card control: it names it controls_module_task.
global using controls_module_task = controls_module_jobcards;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

/// <summary>The job card control's fields, declared by web/controls/module/jobcards.ascx.</summary>
public partial class controls_module_jobcards
{
    protected DropDownList ddFilterCustomer, ddFilterProject, ddFilterAssignee, ddFilterInitiator, ddFilterType, ddFilterStatus;
    protected DropDownList ddTaskCategory, ddTaskType, ddTaskProject, ddTaskPriority, ddTaskInitiator, ddTaskAssignee, ddTaskStatus, ddNoteCustom;
    protected TextBox txtTaskNumber, txtTaskName, txtTaskCreatedDate, txtTaskUpdatedDate, txtTaskDueDate;
    protected RadEditor edfDescription, radNewNote;
    protected Label lblTaskResult, lblNoteTypeCustom, lblvTaskCategory, lblvTaskType, lblvTaskName, lblvTaskProject, lblvTaskCreatedDate, lblvTaskUpdatedDate,
        lblvTaskInitiator, lblvTaskAssignee, lblvTaskStatus, lblvTaskDueDate, lblvTaskDescription, lblvTaskNumber, lblvTaskPriority;
    protected HtmlGenericControl divfLogCanvas, divfTaskSnapshot, divDates, divfFiles, divfNotes, divfTaskAttachments, divfTaskNotes,
        divvTaskSnapsnot, divvTaskAttachments, divvTaskNotes, divNoteCustom, divOverlayColour, divOverlayWrapper, divOverlayImg;
    protected Panel pnlTaskGrid, pnlTaskForm, pnlTaskView, pnlTaskHistory;
    protected UpdatePanel upTask;
    protected LinkButton lnkProjects;
    protected Image imgOverlay;
    protected Repeater rptTasks, rptTaskHsitory;
}
