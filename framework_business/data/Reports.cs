/*
 * Serializable records for a report and its fields. A field points to its report through reportId
 * and to surface data through surfaceId, parentSurfaceId and surfaceFieldId, all plain ints that
 * read 0 until set.
 */
using System;

// Data of the reports: a report over surface apps and its fields.

[Serializable]
public class oReport : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public bool enableAggregation { get; set; }
    public int createdBy { get; set; }
}

[Serializable]
public class oReportField : oBase
{
    public int recId { get; set; }
    public int reportId { get; set; }
    public string reportFieldName { get; set; }
    public int reportFieldTypeId { get; set; }
    public int surfaceId { get; set; }
    public int parentSurfaceId { get; set; }
    public int surfaceFieldId { get; set; }
    public bool isGrouped { get; set; }
    public int aggregationType { get; set; }
    public int sequence { get; set; }
}
