/*
 * Serializable data classes for debtor billing lines and claims-switch traffic: oAccount, the
 * oMSClaim log, response, detail and error rows, and the ov classes for rows of the pal_v views
 * their summaries name. Each derives from oBase and has only public auto-properties, with no
 * methods or checks. Unset members keep language defaults: ints and decimals read 0, bools false,
 * DateTimes DateTime.MinValue and strings null. Rows point at one another only through int ids,
 * never through object references.
 */
using System;

// Data of the debtor accounts: billing lines, payments and medical claims.

[Serializable]
public class oAccount : oBase
{
    /// <summary>
    /// recId is the column name ISurfaceBase passes to xData as the key for typed updates and
    /// lookups, together with the row's runtime type and the "pal_" prefix.
    /// </summary>
    public int recId { get; set; }
    /// <summary>
    /// surfaceItemId ties a row to a surface item by id. LinkFieldRows overwrites this property on
    /// the rows in its session lists with the saved item's id and then updates each row by recId.
    /// </summary>
    public int surfaceItemId { get; set; }
    public int invoiceNo { get; set; }
    public int receiptNo { get; set; }
    public int sequence { get; set; }
    public string procedureType { get; set; }
    public string procedureCode { get; set; }
    public string procedureDescription { get; set; }
    public string procedureNAPPI { get; set; }
    public string consumableCode { get; set; }
    /// <summary>
    /// Modifiers sit in four fixed slots, and ICD codes further down in two (icd1, icd2), so a line
    /// holds at most four modifiers and two codes; an unused slot is null unless set.
    /// </summary>
    public string modifier1 { get; set; }
    public string modifier2 { get; set; }
    public string modifier3 { get; set; }
    public string modifier4 { get; set; }
    /// <summary>
    /// qty, unitFee and amount are decimal, so fractional quantities such as 0.5 and cent values
    /// stay exact in base 10. No property here computes amount from qty times unitFee.
    /// </summary>
    public decimal qty { get; set; }
    public decimal unitFee { get; set; }
    public decimal amount { get; set; }
    public decimal vatRate { get; set; }
    /// <summary>
    /// liableMed and liablePat are separate decimals, and nothing here checks that they add up to
    /// amount.
    /// </summary>
    public decimal liableMed { get; set; }
    public decimal liablePat { get; set; }
    /// <summary>
    /// Each allocated amount has its own string reference: allocated goes with allocatedReference,
    /// and allocatedAssist with allocatedAssistReference.
    /// </summary>
    public decimal allocated { get; set; }
    public string allocatedReference { get; set; }
    public decimal allocatedAssist { get; set; }
    public string allocatedAssistReference { get; set; }
    /// <summary>
    /// runningBal is stored on the line; this class does not work it out.
    /// </summary>
    public decimal runningBal { get; set; }
    public string planCode { get; set; }
    public string icd1 { get; set; }
    public string icd2 { get; set; }
    public string externalCause { get; set; }
    public int placeOfService { get; set; }
    public int practiceNo { get; set; }
    public int doctorNo { get; set; }
    public string doctor { get; set; }
    public string authorisationNo { get; set; }
    public string referringDoctor { get; set; }
    public string referringDocNo { get; set; }
    public string serviceType { get; set; }
    public int category { get; set; }
    public bool inHospital { get; set; }
    public bool isVisible { get; set; }
    public bool claimSend { get; set; }
    public bool claimSent { get; set; }
    /// <summary>
    /// These dates are non-nullable DateTime, so an unset date reads DateTime.MinValue rather than
    /// null, and code that tests for a missing date has to compare against that value.
    /// </summary>
    public DateTime dateOfService { get; set; }
    public DateTime dateOfCapture { get; set; }
    public DateTime dateOfTransaction { get; set; }
    /// <summary>
    /// The names, ID number, gender, birth date and contact fields, and the patient group from
    /// patientNumber on, are plain values on each line, so every line carries its own copy.
    /// </summary>
    public int userId { get; set; }
    public string title { get; set; }
    public string initials { get; set; }
    public string name { get; set; }
    public string surname { get; set; }
    public string idNumber { get; set; }
    public string gender { get; set; }
    public DateTime birthDate { get; set; }
    public string postalAddress { get; set; }
    public string email { get; set; }
    public string patientNumber { get; set; }
    public string patientCode { get; set; }
    public string patientTitle { get; set; }
    public string patientInitials { get; set; }
    public string patientName { get; set; }
    public string patientSurname { get; set; }
    public string medAidNumber { get; set; }
    public string medCode { get; set; }
    public string medAidName { get; set; }
    /// <summary>
    /// The iod fields are plain values beside isIOD. iodDate is a DateTime, so on a line where
    /// isIOD is false it still reads DateTime.MinValue unless it was set.
    /// </summary>
    public bool isIOD { get; set; }
    public string iodEmployerName { get; set; }
    public string iodEmployerRegNo { get; set; }
    public string iodEmployeeNo { get; set; }
    public string iodRefNo { get; set; }
    public DateTime iodDate { get; set; }
}

/// <summary>A response of the claims switch to a claim.</summary>
[Serializable]
public class oMSClaimResponse : oBase
{
    public int recId { get; set; }
    public string claimRefNo { get; set; }
    public string respondingParty { get; set; }
    public string msDeliveryTypeInd { get; set; }
    public int claimLogId { get; set; }
    public string resultCode { get; set; }
    public string resultDescription { get; set; }
    /// <summary>
    /// reversalAllowed defaults to false, so a response built without setting it reads as not
    /// allowing a reversal.
    /// </summary>
    public bool reversalAllowed { get; set; }
    public DateTime dateReceived { get; set; }
}

/// <summary>A claim or reversal of an invoice sent to the claims switch, with the request as sent.</summary>
[Serializable]
public class oMSClaimLog : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int invoiceNo { get; set; }
    public string claimType { get; set; }
    /// <summary>
    /// request holds the whole claim as sent in one string. claimType is free text with no enum to
    /// limit it.
    /// </summary>
    public string request { get; set; }
    public DateTime dateSent { get; set; }
}

/// <summary>The answer to one line of a claim.</summary>
[Serializable]
public class oMSClaimResponseDetail : oBase
{
    public int recId { get; set; }
    /// <summary>
    /// responseId and accountId are plain ints with no object reference, so these rows join other
    /// rows by id only.
    /// </summary>
    public int responseId { get; set; }
    public int accountId { get; set; }
    public string procedureCode { get; set; }
    /// <summary>
    /// The three amounts are independent decimals, and nothing here checks that
    /// authAmountToProvider plus patientLiableAmount equals treatmentClaimedAmount.
    /// </summary>
    public decimal treatmentClaimedAmount { get; set; }
    public decimal authAmountToProvider { get; set; }
    public decimal patientLiableAmount { get; set; }
    public string message { get; set; }
}

/// <summary>An error the switch found in a claim.</summary>
[Serializable]
public class oMSClaimResponseError : oBase
{
    public int recId { get; set; }
    public int responseId { get; set; }
    public string errorCode { get; set; }
    public string errorDescription { get; set; }
}

/// <summary>A claimable billing line (view pal_vAccountsClaimable; also the rows of sp_GetClaimResultDetails).</summary>
[Serializable]
public class ovAccountsClaimable : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int invoiceNo { get; set; }
    public DateTime dateOfService { get; set; }
    public string procedureCode { get; set; }
    public decimal amount { get; set; }
    public string claimResponse { get; set; }
}

/// <summary>An account whose medical aid membership the switch verified (view pal_vAccountsVerifiedMSV).</summary>
[Serializable]
public class ovAccountsVerifiedMSV : oBase
{
    /// <summary>
    /// The class carries only surfaceItemId, so a list of these rows amounts to a list of item ids.
    /// </summary>
    public int surfaceItemId { get; set; }
}

/// <summary>The claims sent for an account (view pal_vAccountClaimHistory).</summary>
[Serializable]
public class ovAccountClaimHistory : oBase
{
    public int surfaceItemId { get; set; }
    public int claimLogId { get; set; }
    public int invoiceNo { get; set; }
    public string claimType { get; set; }
    public DateTime dateSent { get; set; }
    public DateTime dateOfService { get; set; }
    public string icd1 { get; set; }
    public string claimResponse { get; set; }
    public string claimResultCode { get; set; }
    public string claimResponseParty { get; set; }
    public bool reversalAllowed { get; set; }
}

/// <summary>The claim log rows of an invoice (view pal_vAccountClaimHistoryLog).</summary>
[Serializable]
public class ovAccountClaimHistoryLog : oBase
{
    public int claimLogId { get; set; }
    public int invoiceNo { get; set; }
    public string claimType { get; set; }
    public DateTime dateSent { get; set; }
}

/// <summary>A response header of a claim log (view pal_vAccountClaimResponseHeader).</summary>
[Serializable]
public class ovAccountClaimResponseHeader : oBase
{
    /// <summary>
    /// Unlike oMSClaimResponse, this row carries both recId and responseId next to claimLogId.
    /// </summary>
    public int recId { get; set; }
    public int claimLogId { get; set; }
    public int responseId { get; set; }
    public string respondingParty { get; set; }
    public string resultCode { get; set; }
    public string resultDescription { get; set; }
    public DateTime dateReceived { get; set; }
}

/// <summary>A response line (view pal_vAccountClaimResponseDetail).</summary>
[Serializable]
public class ovAccountClaimResponseDetail : oBase
{
    public int recId { get; set; }
    public int responseId { get; set; }
    public string procedureCode { get; set; }
    public decimal treatmentClaimedAmount { get; set; }
    public decimal authAmountToProvider { get; set; }
    public decimal patientLiableAmount { get; set; }
    public string message { get; set; }
}

/// <summary>A response error (view pal_vAccountClaimResponseErrors).</summary>
[Serializable]
public class ovAccountClaimResponseErrors : oBase
{
    /// <summary>
    /// Unlike oMSClaimResponseError, this row has no responseId, so a list of these rows does not
    /// by itself say which response each error belongs to.
    /// </summary>
    public int recId { get; set; }
    public string errorCode { get; set; }
    public string errorDescription { get; set; }
}
