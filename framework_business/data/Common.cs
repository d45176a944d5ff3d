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
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> defaults = new ConcurrentDictionary<Type, PropertyInfo[]>();

    protected oBase()
    {
        foreach (PropertyInfo p in defaults.GetOrAdd(GetType(), t => t.GetProperties().Where(x => x.CanWrite && (x.PropertyType == typeof(string) || x.PropertyType == typeof(DateTime))).ToArray()))
            p.SetValue(this, p.PropertyType == typeof(string) ? (object)"" : new DateTime(1900, 1, 1));
    }
}

/// <summary>A named parameter of a stored procedure.</summary>
[Serializable]
public class oDynamicParam
{
    public string paramDisplayName { get; set; } = "";
    public object paramObject { get; set; }
}

[Serializable]
public class oSetup : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public string securePath { get; set; }
    public bool isActive { get; set; }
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
}

[Serializable]
public class oModule : oBase
{
    public int recId { get; set; }
    public string module { get; set; }
    public string control { get; set; }
    public string objectName { get; set; }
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
