// The screens name the enums as pNums.X.Y with only "using framework_business;", so the alias is global.
global using pNums = framework_business.pNums;

namespace framework_business.pNums
{
    // The program's enumerations. Members spelt differently in different screens are aliases of one value.

    /// <summary>Surface field types: the recIds of pal_SurfaceFieldType.</summary>
    public enum FieldType
    {
        Tab = 1,
        Group = 2,
        Text = 3,
        TEXT = Text,
        Integer = 4,
        Number = Integer,
        WebIntegerNumber = Integer,
        Decimal = 5,
        WebDecimal = Decimal,
        ComboBox = 6,
        Lookup = ComboBox,
        Date = 7,
        Time = 8,
        RadioButton = 9,
        Calendar = 10,
        Computed = 11,
        Image = 12,
        Money = 13,
        WebCurrency = Money,
        MoneyNoDecimal = 14,
        Password = 15,
        MultiSelect = 16,
        LookupCSV = MultiSelect,
        CheckboxList = 17,
        LookupMultiCSV = CheckboxList,
        Content = 18,
        AutoCompleteBox = 19,
        Picture = 20,
        Sketch = 21,
        Diagram = 22,
        EmailAddress = 23,
        Composite = 24,
        Surface = 25,
        ImageMap = 26,
        ControlLinker = 27,
        Grid = 28,
        LabelSource = 29,
        Label = LabelSource,
        Checkbox = 30,
        Hyperlink = 31,
        Char = 32
    }

    /// <summary>Modules: the recIds of pal_Module.</summary>
    public enum Module
    {
        SURFACES = 1,
        surface = SURFACES,
        SurfaceApp = 2,
        ImageMap = 3,
        ConfidentialImageNotes = 4,
        Surface_Items = 5,
        DEBTORS = 6,
        Account = DEBTORS,
        MEDIROLLS = 7,
        Patient = 8,
        patient = Patient,
        contact = 9,
        Properties = 10,
        Sales = 11,
        surfaceNote = 12
    }

    /// <summary>Surface action types: the recIds of pal_SurfaceActionType.</summary>
    public enum ActionType
    {
        Text = 1,
        Static_Label = 2,
        Value = 3,
        Calc_Aggregation = 4,
        Aggregate = Calc_Aggregation,
        Calc_FieldAggregation = 5,
        Styling_Textcolour = 6,
        Summary_Field = 7
    }

    public enum AttachmentType
    {
        Image = 1,
        image = Image,
        IMAGE = Image,
        File = 2,
        file = File,
        FILE = File
    }

    /// <summary>User types, ordered by rights.</summary>
    public enum UserType
    {
        Client = 1,
        CLIENT = Client,
        SystemUser = 2,
        DataCaptureStaff = 3,
        Administrator = 4,
        ADMINISTRATOR = Administrator,
        // The job cards list a customer's users "above SUPERADMINISTRATOR", meaning all of them.
        SUPERADMINISTRATOR = 0
    }

    public enum SurfaceGridEditType
    {
        Modal = 1,
        form = Modal,
        Inline = 2,
        row = Inline,
        Grid = 3,
        grid = Grid
    }

    public enum NoteType
    {
        note = 1,
        Billing = 2,
        AccountTransaction = 3,
        ClaimNote = 4
    }

    public enum CodeType
    {
        Procedure = 0,
        Modifier = 1,
        Macro = 3
    }

    public enum DocumentType
    {
        Invoice = 1,
        Receipt = 2,
        Quote = 3,
        Letter = 4,
        CreditNote = 5,
        StatementSales = 6
    }

    public enum SalesSatus
    {
        Accepted = 1,
        Declined = 2
    }

    public enum PatientType
    {
        Adult = 1,
        Child = 2,
        YP = 3
    }

    public enum ConditionType
    {
        SpecifiedConditions = 1,
        PastCurrentConditions = 2,
        SocialHistory = 3
    }

    public enum AggregateType
    {
        Sum = 1,
        Count = 2,
        Average = 3
    }

    public enum ReportFieldType
    {
        SurfaceField = 1
    }

    /// <summary>Task categories: the recIds of pal_TaskCategory (a task type's category prefixes its name).</summary>
    public enum TaskCategory
    {
        JOBCARDS = 4,
        SERVICEDESK = 5
    }

    /// <summary>Task statuses, matched by name against the upper-cased status text without spaces.</summary>
    public enum TaskStatus
    {
        NEW = 1,
        PENDING = 2,
        WORKINPROGRESS = 3,
        ONHOLD = 4,
        COMPLETE = 5,
        CANCELLED = 6,
        // The service desk's status (8, as the job cards set it).
        ESCALATE = 8
    }

    /// <summary>Template types: the templateTypeId of pal_Template (3 holds the campaign e-mail templates).</summary>
    public enum TemplateType
    {
        NOTIFICATION = 1
    }

    /// <summary>Module ids the job cards file attachments and notes under (see Module for 1-12).</summary>
    public enum Final
    {
        REF_TASK_LOGS = 13,
        REF_NOTE = 17
    }
}
