/*
 * Serializable records that describe user-defined apps (surfaces): the app and its fields, their
 * type, date-format, validation and lookup tables, the items created in an app and the per-field
 * values of each item. They also cover links between apps, grid options and actions. Most classes
 * derive from oBase, but oSurfaceItemCode and oSurfaceControlParcel do not, so they get no
 * reflected start values. The nested enums give role names to numbers from pNums and lookup tables
 * so code can compare by name instead of by number.
 */
using System;

// Data of the surface engine: user-defined apps, their fields, items and values.

[Serializable]
public class oSurface : oBase
{
    public int recId { get; set; }
    public string surface { get; set; }
    public string name { get; set; }
    /// <summary>
    /// columnCount is an int with no range check here, so a new oSurface has 0 columns until it is
    /// set.
    /// </summary>
    public int columnCount { get; set; }
    public int surfaceActionId { get; set; }
    public bool isActive { get; set; }
    public bool isModal { get; set; }
    public bool isPublished { get; set; }
    public bool isDefaultToForm { get; set; }
    public bool isWizzard { get; set; }
    public bool isComparable { get; set; }
    public bool isLinkedSurface { get; set; }
    public bool isDisableRequired { get; set; }
    public bool linkUser { get; set; }
    public bool isCapitalizeInput { get; set; }
    public DateTime dateCreated { get; set; }

    /// <summary>Field types the surface screens name by role (values of pNums.FieldType).</summary>
    public enum ControlType
    {
        /// <summary>
        /// Each member is defined as the matching pNums.FieldType value, so its number follows
        /// pNums and an int field type can be cast and compared directly. Field types other than
        /// these three have no name in this enum.
        /// </summary>
        DateTime = framework_business.pNums.FieldType.Date,
        Image = framework_business.pNums.FieldType.Image,
        Child = framework_business.pNums.FieldType.Grid
    }

    /// <summary>Date field formats: the recIds of pal_SurfaceDateType.</summary>
    public enum DateType
    {
        /// <summary>
        /// These numbers are written by hand rather than taken from pNums, so they must be kept
        /// equal to the table's recIds; for example, (int)DateType.MonthYear is 2.
        /// </summary>
        Date = 1,
        MonthYear = 2,
        Year = 3
    }

    /// <summary>Action types the surface screens name by role: "Visible" actions are of the Text type.</summary>
    public enum ActionType
    {
        /// <summary>
        /// The single member takes the value of pNums.ActionType.Text, so an action of type Text
        /// compares equal to ActionType.Hide once cast.
        /// </summary>
        Hide = framework_business.pNums.ActionType.Text
    }
}

[Serializable]
public class oSurfaceField : oBase
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    /// <summary>
    /// surfaceFieldTypeId, surfaceDateTypeId and validationType are plain ints, not the enum types
    /// declared in this file, so comparing one with an enum member needs a cast.
    /// </summary>
    public int surfaceFieldTypeId { get; set; }
    public int parentId { get; set; }
    public string surfaceFieldName { get; set; }
    public string surfaceFieldDisplay { get; set; }
    public int sequence { get; set; }
    public int gridSequence { get; set; }
    public int accessLevel { get; set; }
    public int lookupCategory { get; set; }
    public int length { get; set; }
    public int surfaceFieldSize { get; set; }
    public int labelSize { get; set; }
    public int contentId { get; set; }
    public int actionType { get; set; }
    public int action { get; set; }
    public int actionSource { get; set; }
    public string actionValue { get; set; }
    public int surfaceDateTypeId { get; set; }
    public int validationType { get; set; }
    public string defaultValue { get; set; }
    public string placeholder { get; set; }
    /// <summary>
    /// The relational and controlled members are free strings, and the class defines no format for
    /// packing several values into one of them.
    /// </summary>
    public string relationalValues { get; set; }
    public string relationalObject { get; set; }
    public string relationalSurface { get; set; }
    public string relationalFields { get; set; }
    public string controlledValue { get; set; }
    public string controlText { get; set; }
    public bool isActive { get; set; }
    public bool isGrid { get; set; }
    public bool isGrouped { get; set; }
    public bool isFilter { get; set; }
    public bool required { get; set; }
    public bool isAutoPostback { get; set; }
    public bool defaultToCurrent { get; set; }
    public bool isHidden { get; set; }
    public bool isHiddenFromWizzard { get; set; }
    public bool isHiddenFromView { get; set; }
    public bool isHiddenFromForm { get; set; }
    public bool isReadOnly { get; set; }
    public bool isUnique { get; set; }
    public bool isComparable { get; set; }
    public bool alternateView { get; set; }
    public bool isLabelHidden { get; set; }
    public bool isControlled { get; set; }
    public bool isOnNewLine { get; set; }
    public bool hasBottomBorder { get; set; }
    public bool hasFullBorder { get; set; }
    public bool enableBulkUpdate { get; set; }
    public bool isCurrency { get; set; }
    public bool isVerticalHeader { get; set; }
    public bool isCloneable { get; set; }

    /// <summary>Validation types: the recIds of pal_SurfaceFieldValidationType.</summary>
    public enum validation
    {
        /// <summary>
        /// This value is written by hand as 1, so it must stay equal to the matching table recId.
        /// </summary>
        MobileNumber = 1
    }

    /// <summary>Field types the campaign screen names by role (values of pNums.FieldType).</summary>
    public enum fieldType
    {
        /// <summary>
        /// Like ControlType, these members take their numbers from pNums.FieldType, so text,
        /// dropdown and relational equal Text, ComboBox and Surface there.
        /// </summary>
        text = framework_business.pNums.FieldType.Text,
        dropdown = framework_business.pNums.FieldType.ComboBox,
        relational = framework_business.pNums.FieldType.Surface
    }
}

[Serializable]
public class oSurfaceFieldType : oBase
{
    public int recId { get; set; }
    public string surfaceFieldType { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceDateType : oBase
{
    public int recId { get; set; }
    public string surfaceDateType { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceFieldValidationType : oBase
{
    public int recId { get; set; }
    public string validationType { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceFieldData : oBase
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceItemId { get; set; }
    public int surfaceFieldID { get; set; }
    public string surfaceFieldName { get; set; }
    /// <summary>
    /// The value of one field for one item sits in typed columns side by side, and the class does
    /// not record which column holds it. Unassigned columns keep "", 0, false or 1900-01-01, so a
    /// reader has to know the field's type to choose one.
    /// </summary>
    public string surfaceFieldValueChar { get; set; }
    public int surfaceFieldValueNum { get; set; }
    public decimal surfaceFieldValueDecimal { get; set; }
    public DateTime surfaceFieldValueDate { get; set; }
    public DateTime surfaceFieldValueTime { get; set; }
    public bool surfaceFieldValueBool { get; set; }
    public int surfaceFieldLookupID { get; set; }
    public int surfaceFieldLookupTypeId { get; set; }
    public int surfaceLookupParentRecId { get; set; }
}

[Serializable]
public class oSurfaceItem : oBase
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int userLink { get; set; }
    public int createdBy { get; set; }
    public int updatedBy { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
    public bool isWizardCompleted { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
}

/// <summary>The next item code of a user (the row of sp_GetNextSurfaceItemCodeByUserId; not a table).</summary>
[Serializable]
public class oSurfaceItemCode
{
    /// <summary>
    /// oSurfaceItemCode does not derive from oBase, so this initializer is what keeps code from
    /// starting as null.
    /// </summary>
    public string code { get; set; } = "";
}

[Serializable]
public class oSurfaceLink : oBase
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int linkedSurfaceId { get; set; }
    /// <summary>
    /// filterField here is an int, while oCampaign.filterField is a string, so the two filters are
    /// not interchangeable.
    /// </summary>
    public int filterField { get; set; }
    public string filterValue { get; set; }
}

[Serializable]
public class oSurfaceLookupCategory : oBase
{
    public int recId { get; set; }
    public string lookupCategory { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceLookup : oBase
{
    public int recId { get; set; }
    public int categoryId { get; set; }
    public string display { get; set; }
    public int sequence { get; set; }
    public bool wantsReason { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceGridOptions : oBase
{
    /// <summary>
    /// Each allow flag pairs with an int access type, and the class enforces no relation between
    /// them, so allowEdit false with a nonzero editAccessType is a valid state.
    /// </summary>
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceGridEditTypeId { get; set; }
    public bool allowEdit { get; set; }
    public bool allowView { get; set; }
    public bool allowRemove { get; set; }
    public bool allowClone { get; set; }
    public bool allowFilter { get; set; }
    public bool showWizardStatus { get; set; }
    public int editAccessType { get; set; }
    public int viewAccessType { get; set; }
    public int removeAccessType { get; set; }
    public int cloneAccessType { get; set; }
}

[Serializable]
public class oSurfaceActionType : oBase
{
    public int recId { get; set; }
    public string actionType { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceAction : oBase
{
    public int recId { get; set; }
    public string action { get; set; }
    public int actionType { get; set; }
    public bool isActive { get; set; }
}

/// <summary>What a surface form hands to the grid or form it loads: the app, the item and the parent links.</summary>
[Serializable]
public class oSurfaceControlParcel
{
    /// <summary>
    /// This class is not an oBase, so SurfaceApp and SurfaceAppItem are null until assigned, and
    /// the ids and flags start at 0 and false.
    /// </summary>
    public oSurface SurfaceApp { get; set; }
    public oSurfaceItem SurfaceAppItem { get; set; }
    public int ParentSurfaceId { get; set; }
    public int ParentSurfaceItemId { get; set; }
    public int ChildParentSurfaceId { get; set; }
    public int ChildParentSurfaceItemId { get; set; }
    public bool IsChildSurface { get; set; }
    public bool IsSubChildSurface { get; set; }
    public bool IsClone { get; set; }
}
