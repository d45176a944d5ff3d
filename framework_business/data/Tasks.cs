/*
 * Serializable records for tasks, their change history, the screenshots they are pinned to, their
 * lookup lists, projects and the counters kept for task and project numbers. All of them derive
 * from oBase for their string and date start values. A task refers to a snapshot by taskSnapshotId
 * and places itself on it with the int coordinates taskSnapshotPosX and taskSnapshotPosY.
 */
using System;

// Data of the job cards: tasks pinned on screenshots, their history, projects and numbering.

[Serializable]
public class oTask : oBase
{
    public int recId { get; set; }
    public string taskNumber { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public string customerCode { get; set; }
    public string projectCode { get; set; }
    public int taskCategoryId { get; set; }
    public int taskTypeId { get; set; }
    public int taskStatusId { get; set; }
    public int taskPriorityId { get; set; }
    public int assigneeUserId { get; set; }
    public int initiatorUserId { get; set; }
    public int canvasId { get; set; }
    public int taskSnapshotId { get; set; }
    public int taskSnapshotPosX { get; set; }
    public int taskSnapshotPosY { get; set; }
    public DateTime createdDate { get; set; }
    /// <summary>
    /// dueDate reads 1900-01-01 until assigned, so a task without a due date carries that value
    /// rather than null.
    /// </summary>
    public DateTime dueDate { get; set; }
    public DateTime updatedDate { get; set; }
}

/// <summary>A change of a task: the task's values as they were saved, with who changed it, when and how.</summary>
[Serializable]
public class oTaskHistory : oTask
{
    /// <summary>
    /// oTaskHistory inherits every oTask member, including recId, so it has its own recId besides
    /// taskId. The oBase constructor fills both the inherited and the added string and date
    /// members.
    /// </summary>
    public int taskId { get; set; }
    public int userId { get; set; }
    public DateTime changeDate { get; set; }
    /// <summary>
    /// changeNum and changeType are an int and free text, and the class neither numbers changes nor
    /// limits changeType to a set of values.
    /// </summary>
    public int changeNum { get; set; }
    public string changeType { get; set; }
}

[Serializable]
public class oTaskSnapshot : oBase
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public string customerCode { get; set; }
    public string sourcePath { get; set; }
    public string fileName { get; set; }
    /// <summary>
    /// version is an int starting at 0, and this class does not increment it.
    /// </summary>
    public int version { get; set; }
    public int createdByUserId { get; set; }
    public DateTime dateCreated { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskCategory : oBase
{
    public int recId { get; set; }
    public string taskCategory { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskType : oBase
{
    public int recId { get; set; }
    public string taskType { get; set; }
    public int taskCategoryId { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskStatus : oBase
{
    public int recId { get; set; }
    public string taskStatus { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskPriority : oBase
{
    public int recId { get; set; }
    public string taskPriority { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskNumber : oBase
{
    public int recId { get; set; }
    public string prefix { get; set; }
    public string custCode { get; set; }
    public string projCode { get; set; }
    /// <summary>
    /// lastNumberUsed starts at 0, and nothing in this class advances it.
    /// </summary>
    public int lastNumberUsed { get; set; }
}

[Serializable]
public class oProject : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string projectCode { get; set; }
    public string customerCode { get; set; }
    public int categoryId { get; set; }
    public DateTime dateCreated { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oProjectNumber : oBase
{
    public int recId { get; set; }
    public string prefix { get; set; }
    public string custCode { get; set; }
    public int lastNumberUsed { get; set; }
}
