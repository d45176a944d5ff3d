using System;

// Data of the surface engine: user-defined apps, their fields, items and values.

[Serializable]
public class oSurfaceFieldData : oBase
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceItemId { get; set; }
    public int surfaceFieldID { get; set; }
    public string surfaceFieldValueChar { get; set; }
    public int surfaceFieldValueNum { get; set; }
    public decimal surfaceFieldValueDecimal { get; set; }
    public DateTime surfaceFieldValueDate { get; set; }
    public DateTime surfaceFieldValueTime { get; set; }
    public bool surfaceFieldValueBool { get; set; }
    public int surfaceFieldLookupID { get; set; }
}
