/*
 * Serializable records for medical billing and clinical screens: procedure codes and tariff rates,
 * places of service, practices, doctors and schemes, ICD-10 codes and diagnoses, and per-patient
 * history, symptoms, extras, bookings, visits and scores. Every class derives from oBase for its
 * string and date start values. The per-patient records refer to a patient only through an int
 * surfaceItemId, and the lookup lists carry sequence and isActive members.
 */
using System;

// Data of the medical screens: procedures and tariffs, doctors and practices, diagnoses, patient history and bookings.

[Serializable]
public class oMedicalProcedure : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public string description { get; set; }
    public string procedureAbbreviation { get; set; }
    /// <summary>
    /// codeType is a plain int with no enum here, so its meaning rests on the values the stored
    /// rows use.
    /// </summary>
    public int codeType { get; set; }
    public bool nonSurgical { get; set; }
    /// <summary>
    /// modifier is a decimal starting at 0, and the class neither applies it nor checks its range.
    /// </summary>
    public decimal modifier { get; set; }
    /// <summary>
    /// additionalDescription is only a flag, while the choices themselves sit as one string in
    /// additionalDescriptionOptions, which is "" when none are set.
    /// </summary>
    public bool additionalDescription { get; set; }
    public string additionalDescriptionOptions { get; set; }
    public string consumableCode { get; set; }
    public string nappi { get; set; }
    public string nappiSuffix { get; set; }
    public string icd1 { get; set; }
    /// <summary>
    /// macroProcedures is a single string and useMacroRate a separate flag, and the class neither
    /// splits the string nor ties the flag to it being non-empty.
    /// </summary>
    public string macroProcedures { get; set; }
    public bool useMacroRate { get; set; }
}

[Serializable]
public class oTariffPlan : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public int liableIndicator { get; set; }
    public bool claimActivated { get; set; }
}

[Serializable]
public class oTariffRate : oBase
{
    public int recId { get; set; }
    /// <summary>
    /// planCode and procedureCode are strings rather than int ids, so a rate row refers to a plan
    /// or procedure by its text code.
    /// </summary>
    public string planCode { get; set; }
    public string procedureCode { get; set; }
    /// <summary>
    /// rate, iHRate and oHRate are three independent decimals, all 0 until set, and the class picks
    /// none of them for a given case.
    /// </summary>
    public decimal rate { get; set; }
    public decimal iHRate { get; set; }
    public decimal oHRate { get; set; }
}

[Serializable]
public class oPlaceOfService : oBase
{
    public int recId { get; set; }
    public string indicator { get; set; }
    public string rateType { get; set; }
    public string description { get; set; }
}

[Serializable]
public class oMedicalPractice : oBase
{
    public int recId { get; set; }
    public bool isAstPaymentExVat { get; set; }
}

[Serializable]
public class oMedicalDoctor : oBase
{
    public int recId { get; set; }
    public string title { get; set; }
    public string initials { get; set; }
    public string surname { get; set; }
    public int practiceId { get; set; }
    public string registrationNo { get; set; }
    public int assistantType { get; set; }
}

[Serializable]
public class oMedicalScheme : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public string name { get; set; }
    public string email { get; set; }
}

[Serializable]
public class oMedicalICD10 : oBase
{
    public int recId { get; set; }
    public string icdCode { get; set; }
    public string icdDescription { get; set; }
    public bool isExternal { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalDiagnosisCategory : oBase
{
    public int recId { get; set; }
    public string category { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalDiagnosis : oBase
{
    public int recId { get; set; }
    public string diagnosis { get; set; }
    public int categoryId { get; set; }
    /// <summary>
    /// primaryICD10Id is an int id, while oMedicalPatientDiagnosis stores primaryIcd and
    /// secondaryIcd as strings, so the two classes refer to ICD-10 entries in different forms.
    /// </summary>
    public int primaryICD10Id { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalPatientDiagnosis : oBase
{
    public int recId { get; set; }
    /// <summary>
    /// surfaceItemId is the only link from this and the other patient records to a patient, and it
    /// reads 0 until set.
    /// </summary>
    public int surfaceItemId { get; set; }
    public int diagnosisId { get; set; }
    public string primaryIcd { get; set; }
    public string secondaryIcd { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
}

[Serializable]
public class oMedicalCondition : oBase
{
    public int recId { get; set; }
    public string condition { get; set; }
    public int conditionType { get; set; }
    public int patientType { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalPatientHistory : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    /// <summary>
    /// Each of these condition lists is a single string, and the class defines no separator or
    /// format for several entries.
    /// </summary>
    public string specifiedConditions { get; set; }
    public string seriousConditions { get; set; }
    public string familyConditions { get; set; }
    public string familyTreated { get; set; }
    public string hereditaryConditions { get; set; }
    public string pastCurrentConditions { get; set; }
    public string socialConditions { get; set; }
}

[Serializable]
public class oMedicalSymptom : oBase
{
    public int recId { get; set; }
    public string symptom { get; set; }
    public int patientType { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalTraumaticEvent : oBase
{
    public int recId { get; set; }
    public string traumaticEvent { get; set; }
    public int patientType { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalPatientSymptom : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public string symptoms { get; set; }
    public string drugsTaken { get; set; }
    public string traumaticEvents { get; set; }
}

[Serializable]
public class oMedicalPracticeExtra : oBase
{
    public int recId { get; set; }
    public string practiceExtra { get; set; }
}

[Serializable]
public class oMedicalPatientPracticeExtra : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int practiceExtraId { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oMedicalPatientProcedureBooking : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int macroProcedureId { get; set; }
    public int procedureId { get; set; }
    /// <summary>
    /// procedureQty starts at 0, so a booking built without setting it has a zero quantity.
    /// </summary>
    public int procedureQty { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
}

[Serializable]
public class oMedicalPatientVisitLog : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public DateTime signInDate { get; set; }
    /// <summary>
    /// An unassigned signOutDate reads 1900-01-01, which compares earlier than any signInDate after
    /// that day.
    /// </summary>
    public DateTime signOutDate { get; set; }
}

/// <summary>A patient's subjective score (e.g. pain out of 10) on a day, with a note.</summary>
[Serializable]
public class oMedicalPatientSubjective : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public DateTime subjectiveDate { get; set; }
    public string subjective { get; set; }
    /// <summary>
    /// The class bounds score to no range.
    /// </summary>
    public int score { get; set; }
    public string note { get; set; }
}
