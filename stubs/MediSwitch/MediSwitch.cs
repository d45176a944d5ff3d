// Stands in for the client library of the outside medical claims switch. It sends an invoice's claim or reversal to the
// switch (the stand-in stubs/MediSwitch/switch.py, at the address of the "mediswitchUrl" setting), records each claim in
// pal_MSClaimLog and each answer of the switch or the medical aid in pal_MSClaimResponse, pal_MSClaimResponseDetail and
// pal_MSClaimResponseError (the rows the claim history views read), and marks the invoice's lines as claimed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using framework_business;

public class MediSwitch
{
    private static readonly JavaScriptSerializer json = new JavaScriptSerializer();
    private readonly string url = ConfigurationManager.AppSettings["mediswitchUrl"];

    private Dictionary<string, object> Call(string path, object request)
    {
        using (WebClient client = new WebClient())
        {
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            string reply = request == null ? client.DownloadString(url + path) : client.UploadString(url + path, json.Serialize(request));
            return json.Deserialize<Dictionary<string, object>>(reply);
        }
    }

    /// <summary>True when the switch answers.</summary>
    public bool isOnline()
    {
        try
        {
            return Call("/status", null)["online"].Equals(true);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Claims the invoice of the given line from the patient's medical aid: its visible billing lines go to the switch with
    /// the member's and the patient's details. A claim the switch refuses is answered by party 01 with result 03 and its
    /// errors, and the errors come back as the text. An accepted one is queued for the medical aid ("Queued"), its lines
    /// marked as sent, and "claimLogId|result" comes back.
    /// </summary>
    public string ClaimPatientDataSingle(oAccount account, bool realTime)
    {
        ArrayList lines = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,procedureType,isVisible", account.invoiceNo + ",TI,1", "sequence", "pal_", false);
        oMSClaimLog log = NewLog(account.surfaceItemId, account.invoiceNo, "Claim");
        Dictionary<string, object> request = new Dictionary<string, object>
        {
            { "reference", log.recId }, { "invoiceNo", account.invoiceNo }, { "realTime", realTime }, { "scheme", account.medCode },
            { "member", account.medAidNumber }, { "dependant", account.patientCode }, { "patient", (account.patientName + " " + account.patientSurname).Trim() },
            { "birthDate", account.birthDate.ToString("yyyy-MM-dd") },
            { "lines", lines.Cast<oAccount>().Select(l => new Dictionary<string, object> { { "lineId", l.recId }, { "date", l.dateOfService.ToString("yyyy-MM-dd") },
                { "code", l.procedureCode }, { "modifier", l.modifier1 + l.modifier4 }, { "icd", l.icd1 }, { "qty", l.qty }, { "amount", l.amount },
                { "liableMed", l.liableMed }, { "liablePat", l.liablePat } }).ToList() }
        };
        Dictionary<string, object> reply = Send(log, "/claim", request);
        if (!(bool)reply["accepted"])
            return string.Join("; ", ((ArrayList)reply["errors"]).Cast<Dictionary<string, object>>().Select(er => er["description"]));
        MarkSent(account.invoiceNo, true);
        return log.recId + "|" + reply["description"];
    }

    /// <summary>
    /// Reverses the invoice's latest claim: the medical aid answers at once (party 02, result 06, not to be reversed again)
    /// and the invoice's lines can be claimed again; a claim the medical aid has not answered yet is refused by the switch.
    /// </summary>
    public string ReverseClaim(string invoiceNo)
    {
        oMSClaimLog claim = xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimLog), "invoiceNo,claimType", invoiceNo + ",Claim", "recId DESC", "pal_", false).Cast<oMSClaimLog>().FirstOrDefault();
        if (claim == null)
            return "No claim of invoice " + invoiceNo + " was sent.";
        oMSClaimLog log = NewLog(claim.surfaceItemId, claim.invoiceNo, "Reversal");
        Dictionary<string, object> reply = Send(log, "/reverse", new Dictionary<string, object> { { "reference", log.recId }, { "original", claim.recId }, { "invoiceNo", claim.invoiceNo } });
        if (!(bool)reply["accepted"])
            return string.Join("; ", ((ArrayList)reply["errors"]).Cast<Dictionary<string, object>>().Select(er => er["description"]));
        MarkSent(claim.invoiceNo, false);
        return log.recId + "|" + reply["description"];
    }

    /// <summary>Fetches the medical aids' answers to the queued claims from the switch and records each against its claim.</summary>
    public void ProcessDelayed()
    {
        foreach (Dictionary<string, object> answer in (ArrayList)Call("/responses", null)["responses"])
            Record(Convert.ToInt32(answer["reference"]), answer);
    }

    private static oMSClaimLog NewLog(int surfaceItemId, int invoiceNo, string claimType)
    {
        oMSClaimLog log = new oMSClaimLog { surfaceItemId = surfaceItemId, invoiceNo = invoiceNo, claimType = claimType, dateSent = DateTime.Now };
        log.recId = xData.SaveTyped("recId", typeof(oMSClaimLog), log, "pal_", false);
        return log;
    }

    private Dictionary<string, object> Send(oMSClaimLog log, string path, Dictionary<string, object> request)
    {
        log.request = json.Serialize(request);
        xData.UpdateTyped("recId", log.recId.ToString(), typeof(oMSClaimLog), log, "pal_", false);
        Dictionary<string, object> reply = Call(path, request);
        Record(log.recId, reply);
        return reply;
    }

    private static void MarkSent(int invoiceNo, bool sent)
    {
        foreach (oAccount line in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,procedureType", invoiceNo + ",TI", "", "pal_", false))
        {
            line.claimSent = sent;
            xData.UpdateTyped("recId", line.recId.ToString(), typeof(oAccount), line, "pal_", false);
        }
    }

    private static void Record(int claimLogId, Dictionary<string, object> answer)
    {
        oMSClaimResponse response = new oMSClaimResponse
        {
            claimLogId = claimLogId, claimRefNo = Convert.ToString(answer["invoiceNo"]), respondingParty = (string)answer["party"],
            msDeliveryTypeInd = (string)answer["delivery"], resultCode = (string)answer["result"], resultDescription = (string)answer["description"],
            reversalAllowed = (bool)answer["reversalAllowed"], dateReceived = DateTime.Now
        };
        response.recId = xData.SaveTyped("recId", typeof(oMSClaimResponse), response, "pal_", false);
        foreach (Dictionary<string, object> line in (ArrayList)answer["lines"])
            xData.SaveTyped("recId", typeof(oMSClaimResponseDetail), new oMSClaimResponseDetail
            {
                responseId = response.recId, accountId = Convert.ToInt32(line["lineId"]), procedureCode = (string)line["code"], message = (string)line["message"],
                treatmentClaimedAmount = Convert.ToDecimal(line["claimed"]), authAmountToProvider = Convert.ToDecimal(line["paid"]), patientLiableAmount = Convert.ToDecimal(line["patient"])
            }, "pal_", false);
        foreach (Dictionary<string, object> error in (ArrayList)answer["errors"])
            xData.SaveTyped("recId", typeof(oMSClaimResponseError), new oMSClaimResponseError { responseId = response.recId, errorCode = (string)error["code"], errorDescription = (string)error["description"] }, "pal_", false);
    }
}
