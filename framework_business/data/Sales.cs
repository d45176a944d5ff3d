using System;

// Data of the sales screens: sales documents and their lines, stock items and document notes.

[Serializable]
public class oSales : oBase
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public string itemType { get; set; }
    public int invoiceNo { get; set; }
    public int receiptNo { get; set; }
    public int sequence { get; set; }
    public string itemCode { get; set; }
    public string itemDescription { get; set; }
    public string reference { get; set; }
    public decimal qty { get; set; }
    public decimal unitFee { get; set; }
    public decimal amount { get; set; }
    public decimal vatRate { get; set; }
    public decimal allocated { get; set; }
    public string allocatedReference { get; set; }
    public decimal runningBal { get; set; }
    public DateTime dateOfService { get; set; }
    public DateTime dateOfCapture { get; set; }
    public bool isVisible { get; set; }
    public bool isDraft { get; set; }
    public int statusId { get; set; }
    public string email { get; set; }
    public string emailCC { get; set; }
    public bool emailSent { get; set; }
    public int updateUserId { get; set; }
    public DateTime updateDate { get; set; }
}

/// <summary>A stock item the sales lines are made of; price is its unit price excluding VAT.</summary>
[Serializable]
public class oSalesItem : oBase
{
    public int recId { get; set; }
    public string code { get; set; }
    public string description { get; set; }
    public string comments { get; set; }
    public decimal price { get; set; }
    public bool isDeleted { get; set; }
}

/// <summary>A note printed on a sales document (type = a pNums.DocumentType, number = the document number).</summary>
[Serializable]
public class oSalesExtraNote : oBase
{
    public int recId { get; set; }
    public int type { get; set; }
    public int number { get; set; }
    public string note { get; set; }
    public DateTime dateSaved { get; set; }
}
