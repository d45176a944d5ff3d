/*
 * Drives the sales page through posted forms and checks both the rendered page and the pal_Sales
 * rows behind it. Contact creates the shared contacts surface on first use and adds one contact
 * item, Item adds a sales item with a unique code, and Line writes a saved document line straight
 * into pal_Sales, so a test can start from existing invoices, quotes, receipts or credit notes.
 * Open signs in, picks the contact and, for any type other than TI, switches the transaction type
 * with a second postback; AddLine then captures lines on that page. Sent mails are read from the
 * site's mail folder and told apart by a random tag the test types into the message. The VAT test
 * changes pal_Setup and resets it in finally.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The sales screen on the sales canvas: quotes, invoices, receipts, credit notes and statements of contacts, the items of
/// the contact surface (made here by SQL: the Sales module names the surface "contacts").
/// </summary>
public class SalesTests
{
    /// <summary>
    /// Goes four levels up from the test binaries, then into web/App_Data/mail. The folder can hold
    /// other tests' mails, so tests use Single on their own tag, which fails on zero matches or
    /// two.
    /// </summary>
    private static readonly string Mail = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web/App_Data/mail"));

    /// <summary>A new contact with the fields name, email and emailCC (the surface is made the first time).</summary>
    private static int Contact(string email = "buyer@example.com")
    {
        // The contacts surface is created only when no row named 'contacts' exists, so it is made
        // once per database.
        object surface = Db.Scalar("SELECT recId FROM pal_Surface WHERE name='contacts'");
        if (surface == null)
        {
            // Db.Exec's result serves as the new surface id, boxed into the same object variable
            // that the lookup fills.
            surface = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES ('Contacts', 'contacts', 1)");
            // Each field's sequence is the length of its name: name 4, email 5, emailCC 7. This
            // keeps them in that order.
            foreach (string field in new[] { "name", "email", "emailCC" })
                Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isActive) VALUES (@0, 3, @1, @1, @2, 1)",
                    surface, field, field.Length);
        }
        long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, isActive) VALUES (@0, 1)", surface);
        foreach (var v in new[] { ("name", "Buyer " + item), ("email", email), ("emailCC", "cc@example.com") })
            Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldValueChar) SELECT surfaceId, @0, recId, surfaceFieldName, @1 "
                + "FROM pal_SurfaceField WHERE surfaceId=@2 AND surfaceFieldName=@3", item, v.Item2, surface, v.Item1);
        return (int)item;
    }

    private static readonly Random Random = new Random();

    /// <summary>A document number far from the ones the screen gives out (one past the highest).</summary>
    private static int No()
    {
        // Next excludes its upper bound, so numbers run from 100000 to 999998.
        return Random.Next(100000, 999999);
    }

    private static string Item(decimal price, string comments = "")
    {
        // The code is "I" plus six random hex digits, and the description is "Widget " + code. The
        // item-picking test expects these back as "code - Widget code - comments".
        string code = "I" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Db.Exec("INSERT INTO pal_SalesItem (code, description, comments, price) VALUES (@0, @1, @2, @3)", code, "Widget " + code, comments, price);
        return code;
    }

    /// <summary>A saved document line (number = receiptNo for PM, else invoiceNo), dated daysAgo before now.</summary>
    private static long Line(int contact, string type, int number, decimal amount, int daysAgo = 0)
    {
        // For PM the number goes to receiptNo with invoiceNo 0; for other types it is the reverse.
        // qty is 1 and unitFee equals amount. daysAgo moves dateOfService back, e.g. a receipt
        // made with 1 is dated a day before an invoice made with 0.
        return Db.Exec("INSERT INTO pal_Sales (surfaceItemId, itemType, invoiceNo, receiptNo, itemCode, itemDescription, qty, unitFee, amount, dateOfService, isVisible, email) "
            + "VALUES (@0, @1, @2, @3, 'CASH', 'Line', 1, @4, @4, NOW() - INTERVAL @5 DAY, 1, 'buyer@example.com')", contact, type, type == "PM" ? 0 : number, type == "PM" ? number : 0, amount, daysAgo);
    }

    private static object Field(string column, long recId)
    {
        // column is pasted into the SQL. The raw value comes back, and callers convert it.
        return Db.Scalar("SELECT " + column + " FROM pal_Sales WHERE recId=@0", recId);
    }

    private static string Value(Site site, string suffix)
    {
        // site.Name(suffix) gives the control's full name. Its value attribute is read and
        // HTML-decoded, or "" when the attribute is absent.
        return System.Net.WebUtility.HtmlDecode(site.Doc.DocumentNode.SelectSingleNode("//*[@name='" + site.Name(suffix) + "']").GetAttributeValue("value", ""));
    }

    /// <summary>Posts back the way the autopostback field (or list) whose name ends with the suffix does.</summary>
    private static Site Post(Site site, string suffix)
    {
        return site.PostBack(site.Name(suffix));
    }

    /// <summary>The sales page with the contact chosen and the transaction type set.</summary>
    private static Site Open(int contact, string type = "TI")
    {
        // Choosing the contact only takes effect after the postback that the contact list
        // triggers.
        Site site = Post(Site.SignedIn().Get("/pages/sales").Set("rcbSalesContacts", contact.ToString()), "rcbSalesContacts");
        // TI needs no second postback. Other types post the type list, so the page switches before
        // the test acts.
        return type == "TI" ? site : Post(site.Set("ddTransactionType", type), "ddTransactionType");
    }

    private static Site AddLine(Site site, string code, string qty = "1")
    {
        return site.Set("txtBillingCode", code).Set("txtBillingQty", qty).Click("btnAddItem");
    }

    /// <summary>
    /// Invalid To and Bcc addresses stop the send and leave emailSent false. Valid ones mail the
    /// document, with the contact's CC address and a PDF attached.
    /// </summary>
    [Fact]
    public void SendingADocumentRefusesInvalidAddressesAndMailsItsPdf()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        int contact = Contact();
        int no = No();
        long invoice = Line(contact, "TI", no, 115m);
        Site site = Open(contact);
        // The link target is read once, before any postback.
        string send = site.Targets("lnkSendDocument")[0];

        site.PostBack(send);
        // The dialog opens prefilled with "Invoice " and the line's number; the test then replaces
        // that text with a tag it can find in the mail.
        Assert.Equal("Invoice " + no, Value(site, "txtField1"));
        Assert.Equal("buyer@example.com", Value(site, "txtField2"));
        site.Set("txtField1", "Invoice " + tag).Set("txtField2", "not-an-address").Set("txtField4", "bad@").Click("btnSendDocument");
        Assert.Equal("Invalid email: To. Invalid email: Bcc.", site.Text("lblSendDocumentResult"));
        Assert.False(Convert.ToBoolean(Field("emailSent", invoice)));

        site.Set("txtField2", "buyer@example.com").Set("txtField4", "").Click("btnSendDocument");
        Assert.Equal("Email to Sales Holder: Successful.", site.Text("lblSendDocumentResult"));
        Assert.True(Convert.ToBoolean(Field("emailSent", invoice)));
        // Exactly one mail in the folder carries this test's tag.
        string mail = Directory.GetFiles(Mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Invoice " + tag));
        Assert.Contains("buyer@example.com", mail);
        Assert.Contains("cc@example.com", mail);
        Assert.Contains("application/pdf", mail);
    }

    /// <summary>
    /// The line is saved as type CN with -50. The mailed attachment is then named
    /// CreditNote_{number}_….
    /// </summary>
    [Fact]
    public void ACreditNoteIsMailedAsACreditNote()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        int contact = Contact();
        int no = No();
        Line(contact, "CN", no, -50m);
        Site site = Open(contact);

        site.PostBack(site.Targets("lnkSendDocument")[0]).Set("txtField1", "Credit " + tag).Click("btnSendDocument");

        Assert.Equal("Email to Sales Holder: Successful.", site.Text("lblSendDocumentResult"));
        Assert.Contains("name=CreditNote_" + no + "_", Directory.GetFiles(Mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Credit " + tag)));
    }

    /// <summary>
    /// Without a contact, both adding items and adding a line are refused, and each reports in its
    /// own label. With a contact, lines are captured.
    /// </summary>
    [Fact]
    public void ItemsAreAddedForAChosenContactOnly()
    {
        string code = Item(40m);
        Site site = Site.SignedIn().Get("/pages/sales").Click("btnAddItems");
        Assert.Equal("Please select a Contact.", site.Text("lblResultBilling"));
        AddLine(site, code);
        Assert.Equal("Please select a Contact.", site.Text("lblResultItem"));

        site = Open(Contact()).Click("btnAddItems");
        Assert.Contains("$('#modItem').modal();", site.Html);
        AddLine(site, code, "3");
        Assert.Equal(code, site.Text("lblItemCode"));
        // 3 × 40.00 = 120.00.
        Assert.Equal("120.00", site.Text("lblAmount"));
        AddLine(site, "NO-SUCH-CODE");
        Assert.Equal("Please provide a valid item code.", site.Text("lblResultItem"));
        // The unknown code adds no line, so only the first one remains.
        Assert.Single(site.Targets("lnkRemoveBilling"));
    }

    /// <summary>
    /// The new item's price "12.50" is stored as 12.5, and the description list offers its code.
    /// </summary>
    [Fact]
    public void ANewItemIsSavedAndTheItemListsReload()
    {
        string code = "N" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Site site = Open(Contact()).Click("btnNewItem");
        Assert.Contains("$('#modAddNewItem').modal();", site.Html);

        site.Set("txtCode", code).Set("txtDescription", "Gadget").Set("txtPrice", "12.50").Click("btnSaveItem");

        Assert.Equal("The item " + code + " was added.", site.Text("lblResult"));
        Assert.Equal(12.5m, Convert.ToDecimal(Db.Scalar("SELECT price FROM pal_SalesItem WHERE code=@0", code)));
        Assert.NotNull(site.Doc.DocumentNode.SelectSingleNode("//select[contains(@name,'rcbDescription')]/option[@value='" + code + "']"));
    }

    [Fact]
    public void ANewContactIsSavedByTheContactSurfacesFormAndTheContactListsReload()
    {
        // Makes sure the contacts surface exists before the page loads, because the new-contact
        // form saves into it.
        Contact();
        string name = "Newco " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Site site = Site.SignedIn().Get("/pages/sales").PostBack("btnAddContact");
        Assert.Contains("$('#modAddNewContact').modal();", site.Html);

        // The inputs are named after the surface's fields, name and email.
        site.Set("name", name).Set("email", "newco@example.com").Click("btnSave");

        Assert.Equal("your item was saved successfully.", site.Text("lblResult"));
        // The join pairs the name row and the email row of the same contact item.
        Assert.Equal("newco@example.com", Db.Scalar("SELECT e.surfaceFieldValueChar FROM pal_SurfaceFieldData n JOIN pal_SurfaceFieldData e ON e.surfaceItemId=n.surfaceItemId AND e.surfaceFieldName='email' "
            + "WHERE n.surfaceFieldName='name' AND n.surfaceFieldValueChar=@0", name));
        Assert.NotNull(site.Doc.DocumentNode.SelectSingleNode("//select[contains(@name,'rcbSalesContacts')]/option[text()='" + name + "']"));
    }

    [Fact]
    public void AnItemPickedByCodeOrFromTheListFillsAndPricesItsForm()
    {
        // small costs 10 and carries the comment "small"; large costs 25 and has no comment.
        string small = Item(10m, "small"), large = Item(25m);
        Site site = Open(Contact());

        Post(site.Set("txtBillingCode", small), "txtBillingCode");
        Assert.Equal(small + " - Widget " + small + " - small", Value(site, "txtDetails"));
        Assert.Equal("10.00", Value(site, "txtBillingUnitPrice"));
        Post(site.Set("rcbDescription", large), "rcbDescription");
        Assert.Equal(large, Value(site, "txtBillingCode"));
        Assert.Equal("25.00", Value(site, "txtBillingUnitPrice"));
        Post(site.Set("txtBillingQty", "4"), "txtBillingQty");
        // 4 × 25.00 = 100.00.
        Assert.Equal("100.00", Value(site, "txtBillingTotal"));

        // A code typed in the edit form fills the edit form, not the new-line form.
        site.Click("btnAddItem").PostBack(site.Targets("lnkEdit")[0]);
        Post(site.Set("txtEditLineCode", small), "txtEditLineCode");
        Assert.Equal(small + " - Widget " + small + " - small", Value(site, "txtEditDetails"));
        Assert.Equal("10.00", Value(site, "txtEditLineUnitPrice"));
        Assert.Equal("", Value(site, "txtDetails"));
    }

    [Fact]
    public void ARemovedLineLeavesTheCapture()
    {
        string first = Item(10m), second = Item(20m);
        // Two captured lines, first then second.
        Site site = AddLine(AddLine(Open(Contact()), first), second);

        site.PostBack(site.Targets("lnkRemoveBilling")[0]);

        // Removing the first line leaves one line, and it is the second item.
        Assert.Single(site.Targets("lnkRemoveBilling"));
        Assert.Equal(second, site.Text("lblItemCode"));
    }

    /// <summary>
    /// An empty capture is refused. 2 × 50 = 100 is then saved as an invoice, and each series keeps
    /// its own next-number counter in pal_Setup.
    /// </summary>
    [Fact]
    public void InvoicesAndDraftQuotesTakeTheNextNumberOfTheirSeries()
    {
        string code = Item(50m);
        int contact = Contact();
        Site site = Open(contact).Click("btnFinaliseBill");
        Assert.Equal("Please add the items first.", site.Text("lblResultBilling"));

        AddLine(site, code, "2").Click("btnFinaliseBill");
        Assert.Equal("Invoice was successfully saved.", site.Text("lblResultBilling"));
        int invoiceNo = Convert.ToInt32(Db.Scalar("SELECT invoiceNo FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='TI' AND isDraft=0 AND amount=100", contact));
        // The counter stands one past the number just saved.
        Assert.Equal(invoiceNo + 1, Convert.ToInt32(Db.Scalar("SELECT saleINVNextNum FROM pal_Setup WHERE isActive=1")));

        // The same page is reused, switched to QT, and saved as a draft.
        AddLine(Post(site.Set("ddTransactionType", "QT"), "ddTransactionType"), code).Click("btnSaveDraft");
        Assert.Equal("Quote was successfully saved.", site.Text("lblResultBilling"));
        int quoteNo = Convert.ToInt32(Db.Scalar("SELECT invoiceNo FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='QT' AND isDraft=1", contact));
        Assert.Equal(quoteNo + 1, Convert.ToInt32(Db.Scalar("SELECT saleQTENextNum FROM pal_Setup WHERE isActive=1")));
    }

    /// <summary>
    /// 80 is received: allocating 90 is refused, and 60 without a method is refused. 60 with CASH
    /// then saves.
    /// </summary>
    [Fact]
    public void AReceiptIsAllocatedWithinItsAmountAndNeedsAMethod()
    {
        int contact = Contact();
        long invoice = Line(contact, "TI", No(), 100m);
        Site site = Open(contact, "PM");

        site.Set("txtPaymentAmount", "80").Set("ddPaymentMethod", "CASH").Set("txbAllocateAmount", "90").Click("btnFinaliseBill");
        Assert.StartsWith("You have allocated more than the total receipt amount", site.Text("lblResultBilling"));
        site.Set("txbAllocateAmount", "60").Set("ddPaymentMethod", "").Click("btnFinaliseBill");
        Assert.Equal("Please provide a payment method", site.Text("lblResultBilling"));
        site.Set("ddPaymentMethod", "CASH").Click("btnFinaliseBill");

        Assert.Equal("Receipt was successfully saved.", site.Text("lblResultBilling"));
        // The lower recId holds the allocated part; the remainder is the other PM row.
        long receipt = Convert.ToInt64(Db.Scalar("SELECT MIN(recId) FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='PM'", contact));
        Assert.Equal(-60m, Convert.ToDecimal(Field("amount", receipt)));
        Assert.Equal(60m, Convert.ToDecimal(Field("allocated", receipt)));
        Assert.Equal(invoice.ToString(), Field("allocatedReference", receipt));
        // The references are cross-linked: the receipt holds the invoice id, and the invoice holds
        // "receiptId:amount".
        Assert.Equal(receipt + ":60", Field("allocatedReference", invoice));
        // 100 - 60 = 40 still owed after this receipt.
        Assert.Equal(40m, Convert.ToDecimal(Field("runningBal", receipt)));

        // The unallocated rest is split into a receipt of its own.
        long rest = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='PM' AND recId<>@1", contact, receipt));
        // 80 - 60 = 20 remains as its own receipt, which brings the balance to 40 - 20 = 20.
        Assert.Equal(-20m, Convert.ToDecimal(Field("amount", rest)));
        Assert.Equal(0m, Convert.ToDecimal(Field("allocated", rest)));
        Assert.Equal(20m, Convert.ToDecimal(Field("runningBal", rest)));
    }

    /// <summary>
    /// Two invoice lines share one number. Choosing that number loads both, and the note credits
    /// 100 + 50 = 150.
    /// </summary>
    [Fact]
    public void ACreditNoteCreditsTheUnallocatedLinesOfAnInvoice()
    {
        int contact = Contact();
        int no = No();
        long first = Line(contact, "TI", no, 100m), second = Line(contact, "TI", no, 50m);
        Site site = Post(Open(contact, "CN").Set("ddRelatedTo", no.ToString()), "ddRelatedTo");
        Assert.Equal(2, site.Targets("lnkRemoveBilling").Count);

        site.Set("ddPaymentMethod", "CRED").Click("btnFinaliseBill");

        Assert.Equal("Credit Note was successfully saved.", site.Text("lblResultBilling"));
        long note = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='CN'", contact));
        Assert.Equal(-150m, Convert.ToDecimal(Field("amount", note)));
        Assert.Equal(150m, Convert.ToDecimal(Field("allocated", note)));
        // The note lists the credited line ids comma-separated, in line order.
        Assert.Equal(first + "," + second, Field("allocatedReference", note));
        Assert.Equal(100m, Convert.ToDecimal(Field("allocated", first)));
        Assert.Equal(50m, Convert.ToDecimal(Field("allocated", second)));
        // Exactly one extra-note row of type 5 carries the new note's number.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SalesExtraNote WHERE type=5 AND number=@0", Field("invoiceNo", note))));
    }

    [Fact]
    public void ACreditNoteLeftOverIsSplitIntoTheNextCreditNote()
    {
        int contact = Contact();
        int no = No();
        long invoice = Line(contact, "TI", no, 100m);
        Site site = Post(Open(contact, "CN").Set("lstRelatedTo", no.ToString()), "lstRelatedTo");
        // After the invoice has been loaded into the page, 40 of it is marked as already allocated
        // before saving.
        Db.Exec("UPDATE pal_Sales SET allocated=40 WHERE recId=@0", invoice);

        site.Set("ddPaymentMethod", "CRED").Click("btnFinaliseBill");

        Assert.Equal("Credit Note was successfully saved.", site.Text("lblResultBilling"));
        // Reads the first two credit notes by recId as amount|invoiceNo|sequence and parses each
        // part as a decimal.
        var notes = Enumerable.Range(0, 2).Select(i => Db.Scalar("SELECT CONCAT(amount, '|', invoiceNo, '|', sequence) FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='CN' ORDER BY recId LIMIT 1 OFFSET "
            + i, contact).ToString().Split('|').Select(decimal.Parse).ToArray()).ToArray();
        // 100 - 40 = 60 credits the open part of the invoice; the leftover 40 becomes the next
        // credit note.
        Assert.Equal(-60m, notes[0][0]);
        Assert.Equal(-40m, notes[1][0]);
        // The second note takes the next number and the next sequence.
        Assert.Equal(notes[0][1] + 1, notes[1][1]);
        Assert.Equal(notes[0][2] + 1, notes[1][2]);
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE entityId=@0 AND moduleId=11 AND caption='A credit note was passed to the value of R 40.00'", contact)));
    }

    [Fact]
    public void LinesAreImportedFromTheContactsQuotesAndOpenInvoices()
    {
        int contact = Contact(), other = Contact();
        int quote = No(), paid = No(), open = No(), second = No();
        Line(contact, "QT", quote, 30m);
        Line(contact, "QT", quote, 20m);
        // On the invoice page, the quote's 30 and 20 lines are imported as two lines.
        Site site = Post(Open(contact).Set("ddRelatedTo", quote.ToString()), "ddRelatedTo");
        Assert.Equal(2, site.Targets("lnkRemoveBilling").Count);

        // A fully allocated invoice is not offered on the receipt page.
        Db.Exec("UPDATE pal_Sales SET allocated=amount WHERE recId=@0", Line(contact, "TI", paid, 40m));
        Line(contact, "TI", open, 70m);
        // Another contact's invoice and a quote share the open invoice's number.
        Line(other, "TI", open, 70m);
        Line(contact, "QT", open, 30m);
        Line(contact, "TI", second, 50m);
        site = Open(contact, "PM");
        Assert.Null(site.Doc.DocumentNode.SelectSingleNode("//option[@value='" + paid + "']"));
        Post(site.Set("lstRelatedTo", open.ToString(), second.ToString()), "lstRelatedTo");

        // Exactly two amounts are shown, 70 and 50. Neither the other contact's 70 nor the quote's
        // 30 is included.
        Assert.Equal(new[] { "50.00", "70.00" }, site.Doc.DocumentNode.SelectNodes("//span[contains(@id,'lblAmount')]").Select(n => n.InnerText).OrderBy(a => a));
        // The receipt page has no draft button.
        Assert.Null(site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'btnSaveDraft')]"));
    }

    [Fact]
    public void TheAllocatedSoFarTotalAddsTheAllocations()
    {
        int contact = Contact();
        Line(contact, "TI", No(), 100m);
        Line(contact, "TI", No(), 100m);
        Site site = Open(contact, "PM");

        // ctl01 and ctl02 prefix the allocate boxes of the two invoice rows. 25 + 12.5 = 37.50.
        Post(site.Set("ctl01$txbAllocateAmount", "25").Set("ctl02$txbAllocateAmount", "12.5"), "ctl02$txbAllocateAmount");

        Assert.Equal("37.50", site.Text("lblAllocatedSoFar"));
    }

    [Fact]
    public void AnEditedLineIsSavedAndReleasesItsReceiptsOrReplacesItsDraft()
    {
        int contact = Contact();
        long invoice = Line(contact, "TI", No(), 100m);
        long receipt = Line(contact, "PM", No(), -100m, 1);
        // The receipt and invoice reference each other as fully allocated: the invoice id on one
        // side, "receiptId:100" on the other.
        Db.Exec("UPDATE pal_Sales SET allocated=100, allocatedReference=@1 WHERE recId=@0", receipt, invoice.ToString());
        Db.Exec("UPDATE pal_Sales SET allocated=100, allocatedReference=@1 WHERE recId=@0", invoice, receipt + ":100");
        Site site = Open(contact);

        site.PostBack(site.Targets("lnkEditFinal")[0]);
        Assert.Equal("100.00", Value(site, "txtEditLineUnitPrice"));
        // 3 × 100 = 300.
        site.Set("txtEditLineQty", "3").Click("btnSaveEdit");

        Assert.Equal("The edit has been applied successfully.", site.Text("lblResultEditLine"));
        Assert.Equal(300m, Convert.ToDecimal(Field("amount", invoice)));
        // Changing the saved invoice releases its allocation on both sides and clears the
        // receipt's reference.
        Assert.Equal(0m, Convert.ToDecimal(Field("allocated", invoice)));
        Assert.Equal(0m, Convert.ToDecimal(Field("allocated", receipt)));
        Assert.Equal("", Field("allocatedReference", receipt));

        // This line is only captured, not saved: 5 × 10 = 50.00 updates it in place.
        AddLine(site, Item(10m)).PostBack(site.Targets("lnkEdit")[0]);
        site.Set("txtEditLineQty", "5").Click("btnSaveEdit");
        Assert.Equal("50.00", site.Text("lblAmount"));
    }

    [Fact]
    public void ListedReceiptsAreAllocatedLaterOrPostedAgain()
    {
        int contact = Contact();
        int no = No();
        long invoice = Line(contact, "TI", No(), 100m);
        long receipt = Line(contact, "PM", no, -100m, 1);
        Site site = Open(contact);

        site.PostBack(site.Targets("lnkAllocate")[0]);
        // Allocating a listed receipt opens it with its full 100 as the payment.
        Assert.Equal("100.00", Value(site, "txtPaymentAmount"));
        site.Set("txbAllocateAmount", "60").Click("btnFinaliseBill");
        Assert.Equal("Receipt was successfully saved.", site.Text("lblResultBilling"));
        Assert.Equal(60m, Convert.ToDecimal(Field("allocated", receipt)));
        Assert.Equal(-60m, Convert.ToDecimal(Field("amount", receipt)));
        // 100 - 60 = 40 is split into a second receipt.
        Assert.Equal(-40m, Convert.ToDecimal(Db.Scalar("SELECT amount FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='PM' AND recId<>@1", contact, receipt)));

        // The rest split off has the higher receipt number, so it is listed first.
        site = Open(contact);
        site.PostBack(site.Targets("lnkEditReceipt")[1]);
        // The original receipt is changed to 70 and allocated in full, so nothing is left over to
        // split.
        site.Set("txtPaymentAmount", "70").Set("txbAllocateAmount", "70").Click("btnFinaliseBill");

        Assert.Equal("Receipt was successfully saved.", site.Text("lblResultBilling"));
        // There are still two PM rows, and the original keeps its receipt number.
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='PM'", contact)));
        Assert.Equal(-70m, Convert.ToDecimal(Field("amount", receipt)));
        Assert.Equal(no, Convert.ToInt32(Field("receiptNo", receipt)));
        // The invoice's reference now reads "receiptId:70", replacing the earlier 60.
        Assert.Equal(receipt + ":70", Field("allocatedReference", invoice));
    }

    [Fact]
    public void QuotesAreAcceptedDeclinedOrInvoiced()
    {
        int accepted = Contact(), declined = Contact(), invoiced = Contact();
        int no = No();
        long first = Line(accepted, "QT", No(), 10m), second = Line(declined, "QT", No(), 20m);
        Line(invoiced, "QT", no, 30m);
        long third = Line(invoiced, "QT", no, 5m);

        Site site = Open(accepted);
        site.PostBack(site.Targets("lnkAcceptQuote")[0]);
        // Accepting sets statusId 1, and declining sets 2.
        Assert.Equal(1, Convert.ToInt32(Field("statusId", first)));
        site = Open(declined);
        site.PostBack(site.Targets("lnkDeclineQuote")[0]);
        Assert.Equal(2, Convert.ToInt32(Field("statusId", second)));

        site = Open(invoiced);
        site.PostBack(site.Targets("lnkInvoiceQuote")[0]);
        Assert.Equal(1, Convert.ToInt32(Field("statusId", third)));
        Assert.Contains("$('#modTransaction').modal();", site.Html);
        // Invoicing the quote opens the transaction dialog with both quote lines.
        Assert.Equal(2, site.Targets("lnkRemoveBilling").Count);
        site.Click("btnFinaliseBill");
        Assert.Equal("Invoice was successfully saved.", site.Text("lblResultBilling"));
        // 30 + 5 = 35 invoiced.
        Assert.Equal(35m, Convert.ToDecimal(Db.Scalar("SELECT SUM(amount) FROM pal_Sales WHERE surfaceItemId=@0 AND itemType='TI'", invoiced)));
    }

    [Fact]
    public void TheStatementDialogStaysOpenAfterAPostFromItsRadioItem()
    {
        Site site = Post(Site.SignedIn().Get("/pages/sales").Set("ddStatementContacts", Contact().ToString()), "ddStatementContacts");

        // Mono's radio items post by their client id (with _), as the page's own script does.
        site.Set("hfModals", "modStatement").Set("rblStatementAction", "Email").PostBack(site.Name("rblStatementAction").Replace('$', '_') + "_1");

        Assert.Equal("modStatement", site.Doc.GetElementbyId("hfModals").GetAttributeValue("value", null));
    }

    [Fact]
    public void AStatementIsSetUpEmailedAndDownloaded()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        int contact = Contact();
        Line(contact, "TI", No(), 200m);
        // Opens the statement dialog for the contact with the Email action chosen.
        Func<Site> choose = () => Post(Post(Site.SignedIn().Get("/pages/sales").Set("ddStatementContacts", contact.ToString()), "ddStatementContacts")
            .Set("rblStatementAction", "Email"), "rblStatementAction");

        Site site = choose();
        Assert.Equal("buyer@example.com", Value(site, "txtStatementEmailTo"));
        // The contact's name is "Buyer " plus its id, and the body carries the 200 owed.
        Assert.Contains("Dear Buyer " + contact, site.Text("edStatementEmailBody"));
        Assert.Contains("R 200.00", site.Text("edStatementEmailBody"));
        // One bad entry in the semicolon-separated list is enough to reject Cc.
        site.Set("txtStatementEmailCc", "cc@example.com;bad").Click("btnEmailStatement");
        Assert.Equal("Invalid email: Cc.", site.Text("lblResultStatement"));

        site.Set("txtStatementEmailCc", "cc@example.com").Set("txtStatementEmailSubject", "Statement " + tag).Click("btnEmailStatement");
        Assert.Equal("Email to Sales Holder: Successful.", site.Text("lblResultStatement"));
        string mail = Directory.GetFiles(Mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Statement " + tag));
        Assert.Contains("buyer@example.com", mail);
        Assert.Contains("application/pdf", mail);

        // A fresh session. Creating the statement returns the PDF itself as the response.
        site = Post(Site.SignedIn().Get("/pages/sales").Set("ddStatementContacts", contact.ToString()), "ddStatementContacts").Click("btnCreateStatement");
        Assert.StartsWith("%PDF", site.Html);
        // After both the email and the download, exactly one 'Sales Statement' note exists for the
        // contact.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE entityId=@0 AND moduleId=11 AND title='Sales Statement'", contact)));
    }

    [Fact]
    public void ALineMovedUpIsSavedFirst()
    {
        string first = Item(10m), second = Item(20m);
        int contact = Contact();
        Site site = AddLine(AddLine(Open(contact), first), second);

        // Moving the second line up shows it first, and it is saved with the lowest sequence.
        site.PostBack(site.Targets("lnkMoveUp")[1]);
        Assert.Equal(second, site.Text("lblItemCode"));
        site.Click("btnFinaliseBill");

        Assert.Equal(second, Db.Scalar("SELECT itemCode FROM pal_Sales WHERE surfaceItemId=@0 ORDER BY sequence LIMIT 1", contact));
    }

    [Fact]
    public void WithVatRegisteredLinesCarryVatAndFormsShowPricesWithoutIt()
    {
        // Changes the active setup for every test until the finally block resets it.
        Db.Exec("UPDATE pal_Setup SET vatRegistered=1, vatRate=15");
        try
        {
            int contact = Contact();
            Site site = AddLine(Open(contact), Item(100m));
            Assert.Equal("100.00", site.Text("lblAmount"));
            site.Click("btnFinaliseBill");
            // The form shows the 100.00 price; the saved line holds 100 × 1.15 = 115.
            Assert.Equal(115m, Convert.ToDecimal(Db.Scalar("SELECT amount FROM pal_Sales WHERE surfaceItemId=@0", contact)));

            site = Open(contact);
            site.PostBack(site.Targets("lnkEditFinal")[0]);
            // Editing the saved line shows the price without VAT again.
            Assert.Equal("100.00", Value(site, "txtEditLineUnitPrice"));
        }
        finally
        {
            // Runs even if an assertion fails, so later tests start without VAT.
            Db.Exec("UPDATE pal_Setup SET vatRegistered=0, vatRate=0");
        }
    }
}
