/*
 * Holds the shared base of the data records and the records for setup, users, modules, canvases,
 * customers, templates, notes and attachments. oBase's constructor runs in every derived record
 * and fills its properties by reflection over the runtime type. It caches the property list per
 * type in a static dictionary that is shared across threads. oDynamicParam does not derive from
 * oBase, so it initializes its own string instead.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

/// <summary>
/// Base of the data classes: a new instance holds "" in its string properties and 1900-01-01 in its
/// dates, the values the screens test for.
/// </summary>
[Serializable]
public abstract class oBase
{
    /// <summary>
    /// Keyed by the runtime type. Each entry is the array of that type's public properties that
    /// have a setter and are exactly string or DateTime, so DateTime? and other types are left out.
    /// The dictionary is static and never cleared, so it keeps one entry per record type that has
    /// been constructed.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> defaults = new ConcurrentDictionary<Type, PropertyInfo[]>();

    /// <summary>
    /// Runs before the body of any derived constructor but after derived field and property
    /// initializers. A start value given by an initializer on a subclass's string or DateTime
    /// property is therefore overwritten here, and a different start value has to be set in the
    /// subclass constructor body.
    /// </summary>
    protected oBase()
    {
        // GetOrAdd may run the factory more than once when two threads build the same type at
        // once, but each run yields an equivalent array and only one is stored. Because GetType()
        // returns the derived type, subclasses such as ovNoteDetail get their own added strings
        // filled along with the inherited ones. The (object) cast gives both branches of the
        // conditional a common type, boxing the DateTime.
        foreach (PropertyInfo p in defaults.GetOrAdd(GetType(), t => t.GetProperties().Where(x => x.CanWrite && (x.PropertyType == typeof(string) || x.PropertyType == typeof(DateTime))).ToArray()))
            p.SetValue(this, p.PropertyType == typeof(string) ? (object)"" : new DateTime(1900, 1, 1));
    }
}

/// <summary>A named parameter of a stored procedure.</summary>
[Serializable]
public class oDynamicParam
{
    public string paramDisplayName { get; set; } = "";
    /// <summary>
    /// oDynamicParam is not an oBase, so only paramDisplayName gets a start value and paramObject
    /// stays null until set.
    /// </summary>
    public object paramObject { get; set; }
}

[Serializable]
public class oSetup : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public string securePath { get; set; }
    public bool isActive { get; set; }
    public bool vatRegistered { get; set; }
    public decimal vatRate { get; set; }
    public string communicationEmail { get; set; }
    public string sendingEmailName { get; set; }
    /// <summary>
    /// The four next-number counters are plain ints starting at 0, and nothing in this class
    /// increments them.
    /// </summary>
    public int saleQTENextNum { get; set; }
    public int saleINVNextNum { get; set; }
    public int saleRCTNextNum { get; set; }
    public int saleCRNNextNum { get; set; }
}

[Serializable]
public class oUser : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string surname { get; set; }
    public string email { get; set; }
    public string tel { get; set; }
    public int userType { get; set; }
    public string customerCode { get; set; }
    public bool isActive { get; set; }
    public bool isSetup { get; set; }
}

/// <summary>The users' shared columns (view pal_vUserShared over pal_User).</summary>
[Serializable]
public class ovUserShared : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string surname { get; set; }
    public string email { get; set; }
    public string userDisplay { get; set; }
    public string customerCode { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oUserType : oBase
{
    public int recId { get; set; }
    public string userType { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oUserAccess : oBase
{
    public int recId { get; set; }
    public int userId { get; set; }
    public bool allowCredit { get; set; }
}

[Serializable]
public class oModule : oBase
{
    public int recId { get; set; }
    public string module { get; set; }
    public string control { get; set; }
    public string objectName { get; set; }
    public string valueField { get; set; }
    public string displayField { get; set; }
    public bool isSurfaceField { get; set; }
    public bool isPicklist { get; set; }
    public bool isCalendar { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCanvas : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string display { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCanvasMetaData : oBase
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCustomer : oBase
{
    public int recId { get; set; }
    public string customer { get; set; }
    public string code { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTemplate : oBase
{
    public int recId { get; set; }
    public int templateTypeId { get; set; }
    public string templateName { get; set; }
    public string templateContent { get; set; }
}

[Serializable]
public class oNote : oBase
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int typeId { get; set; }
    public string fieldName { get; set; }
    public string title { get; set; }
    public string caption { get; set; }
    public string customValue { get; set; }
    public bool isActive { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oNoteType : oBase
{
    public int recId { get; set; }
    public string noteType { get; set; }
    public string customItem { get; set; }
}

/// <summary>A note with the names of who saved it and who edited it last (view pal_vNoteDetail).</summary>
[Serializable]
public class ovNoteDetail : oNote
{
    public string userDisplay { get; set; }
    public string editUserDisplay { get; set; }
}

/// <summary>A file or image of an entity. The gallery reads its rows by position, so the column order is fixed.</summary>
[Serializable]
public class oAttachment : oBase
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public string folderName { get; set; }
    public string fieldName { get; set; }
    public string display { get; set; }
    public string fileName { get; set; }
    public string sourcePath { get; set; }
    public int typeId { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateUpdated { get; set; }
    /// <summary>
    /// isPrimary is an int while the other flags are bool, so it starts at 0 and this class does
    /// not limit it to 0 or 1.
    /// </summary>
    public int isPrimary { get; set; }
}

[Serializable]
public class oContent : oBase
{
    public int recId { get; set; }
    public string title { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oComposite : oBase
{
    public int recId { get; set; }
    public string composite { get; set; }
    public int canvasId { get; set; }
}
