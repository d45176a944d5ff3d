namespace framework_business
{
    /// <summary>The column names, criteria lists and session keys the medical field controls pass.</summary>
    public static class sKey
    {
        public const string recId = "recId", sfRecId = "recId", sequence = "sequence", surfaceItemId = "surfaceItemId", ischecked = "ischecked";
        public const string User = "user", SurfaceAppItem = "SurfaceAppItem", Patient_Type = "PatientType";
        public const string sfSurfaceIdAndName = "surfaceId,surfaceFieldName", mphSurfaceItemId = "surfaceItemId", mcIsActiveTypePatientType = "isActive,conditionType,patientType";
        public const string mpePracticeExtra = "practiceExtra", mppePracticeExtraIdAndSurfaceItemId = "practiceExtraId,surfaceItemId";
    }

    /// <summary>The table prefix of the client database.</summary>
    public static class sConstant
    {
        public const string sClientDB = "pal_";
    }

    public static class sPath
    {
        public const string errorPage = "/error";
    }

    /// <summary>The names the medical controls log their errors under.</summary>
    public static class nms
    {
        public const string medicalHistoryControl = "medicalHistory:", medicalPracticeExtrasControl = "medicalPracticeExtras:";
    }
}

