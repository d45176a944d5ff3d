/*
 * Serializable records for media articles, products and their categories, and e-mail and SMS
 * subscribers, all deriving from oBase for their string and date start values.
 */
using System;

// Data of the public content screens: articles, products and subscribers.

[Serializable]
public class oMediaType : oBase
{
    public int recId { get; set; }
    public string mediaType { get; set; }
}

[Serializable]
public class oMedia : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string title { get; set; }
    public string introduction { get; set; }
    public string detail { get; set; }
    public string mediaAuthor { get; set; }
    public string mediaBanner { get; set; }
    public string mediathumb { get; set; }
    /// <summary>
    /// oMedia carries both the numeric mediaType and a mediaTypeName string, and the class keeps no
    /// link between them, so both must be set for them to agree.
    /// </summary>
    public int mediaType { get; set; }
    public string mediaTypeName { get; set; }
    public DateTime mediaDate { get; set; }
    public DateTime dateAdded { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oProductCategory : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
}

[Serializable]
public class oProduct : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public int categoryId { get; set; }
    public bool isFeatured { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSubscriber : oBase
{
    public int recId { get; set; }
    public string email { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSubscriberSMS : oBase
{
    public int recId { get; set; }
    /// <summary>
    /// mobile is free text, and no format is enforced on it here.
    /// </summary>
    public string mobile { get; set; }
    public bool isActive { get; set; }
}
