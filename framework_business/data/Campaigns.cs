/*
 * Serializable records for campaigns, their type and interval lookups, campaign recipients and
 * per-customer SMS credit balances. Each derives from oBase, so a new instance gets oBase's start
 * values in its strings and dates, while its ints and bools keep 0 and false.
 */
using System;

// Data of the campaigns: SMS and e-mail campaigns, their recipients and the customer's SMS credits.

[Serializable]
public class oCampaign : oBase
{
    public int recId { get; set; }
    public string campaignTitle { get; set; }
    public int campaignType { get; set; }
    public int messageType { get; set; }
    public string campaignBody { get; set; }
    /// <summary>
    /// interval is an int here, while oCampaignInterval.interval is a string, so the two are not
    /// the same kind of value.
    /// </summary>
    public int interval { get; set; }
    /// <summary>
    /// Until assigned, nextSend and lastSent both read 1900-01-01 from the oBase constructor, not
    /// DateTime.MinValue.
    /// </summary>
    public DateTime nextSend { get; set; }
    public DateTime lastSent { get; set; }
    public bool isRecurring { get; set; }
    public bool isActive { get; set; }
    public bool isDraft { get; set; }
    public int contactSourceSurface { get; set; }
    public string contactNumberField { get; set; }
    public string contactNameField { get; set; }
    public string filterField { get; set; }
    public string filterValue { get; set; }
    public int createdBy { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oCampaignType : oBase
{
    public int recId { get; set; }
    public string campaignType { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCampaignInterval : oBase
{
    public int recId { get; set; }
    public string interval { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCampaignRecipient : oBase
{
    public int recId { get; set; }
    public int campaignId { get; set; }
    public string recipientName { get; set; }
    public string recipientNumber { get; set; }
    public bool isIncluded { get; set; }
}

[Serializable]
public class oSMSCredit : oBase
{
    public int recId { get; set; }
    public string customerCode { get; set; }
    /// <summary>
    /// The three balances are separate ints that start at 0, and nothing here derives one from the
    /// others.
    /// </summary>
    public int currentBalance { get; set; }
    public int allocatedBalance { get; set; }
    public int availableBalance { get; set; }
}
