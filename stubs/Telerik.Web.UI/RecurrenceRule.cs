// Stands in for the Telerik RecurrenceRule (the recurrence of a scheduler appointment, written as iCalendar text:
// DTSTART, DTEND, an RRULE with FREQ DAILY/WEEKLY/MONTHLY/YEARLY, INTERVAL, COUNT, UNTIL, BYDAY, BYMONTHDAY, BYMONTH,
// and EXDATE for the occurrences taken out) and the RadSchedulerRecurrenceEditor (the inputs that make such a rule).
// Times are wall-clock times, written with a Z suffix and read back unchanged.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// This stub's enum has no Hourly member, which Telerik's RecurrenceFrequency has, so a rule
    /// with FREQ=HOURLY fails TryParse here.
    /// </summary>
    public enum RecurrenceFrequency
    {
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    /// <summary>Where a series starts, how long each occurrence lasts and where it ends (by count or by date).</summary>
    public class RecurrenceRange
    {
        public DateTime Start { get; set; }
        public TimeSpan EventDuration { get; set; }
        public int MaxOccurrences { get; set; } = int.MaxValue;
        public DateTime RecursUntil { get; set; } = DateTime.MaxValue;
    }

    public class RecurrenceRule
    {
        private const string Stamp = "yyyyMMdd'T'HHmmss'Z'";
        private static readonly string[] Days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        public RecurrenceFrequency Frequency { get; set; }
        public int Interval { get; set; } = 1;
        public List<DayOfWeek> DaysOfWeek { get; } = new List<DayOfWeek>();
        public int DayOfMonth { get; set; }
        public int Month { get; set; }
        public RecurrenceRange Range { get; } = new RecurrenceRange();
        /// <summary>The starts of the occurrences left out of the series.</summary>
        public List<DateTime> Exceptions { get; } = new List<DateTime>();

        private static bool ParseStamp(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text.Trim().TrimEnd('Z'), new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        /// <summary>Reads a rule from its text; false (and no rule) when the text holds no valid RRULE.</summary>
        public static bool TryParse(string text, out RecurrenceRule rule)
        {
            rule = null;
            RecurrenceRule r = new RecurrenceRule();
            DateTime value, end = DateTime.MinValue;
            foreach (string line in (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string name = line.Substring(0, colon).Split(';')[0].Trim().ToUpperInvariant(), body = line.Substring(colon + 1);
                if (name == "DTSTART" && ParseStamp(body, out value)) r.Range.Start = value;
                else if (name == "DTEND" && ParseStamp(body, out value)) end = value;
                else if (name == "EXDATE")
                {
                    foreach (string stamp in body.Split(','))
                        if (ParseStamp(stamp, out value)) r.Exceptions.Add(value);
                }
                else if (name == "RRULE")
                    foreach (string part in body.Split(';'))
                    {
                        string[] pair = part.Split('=');
                        if (pair.Length != 2) return false;
                        string v = pair[1].Trim();
                        int number;
                        int.TryParse(v, out number);
                        // RRULE parts other than these, such as BYSETPOS and WKST, are skipped in
                        // this stub, while Telerik reads BYSETPOS for rules like the second Monday
                        // of every month.
                        switch (pair[0].Trim().ToUpperInvariant())
                        {
                            case "FREQ":
                                RecurrenceFrequency frequency;
                                if (!Enum.TryParse(v, true, out frequency)) return false;
                                r.Frequency = frequency;
                                break;
                            case "INTERVAL": r.Interval = Math.Max(1, number); break;
                            case "COUNT": r.Range.MaxOccurrences = number; break;
                            case "UNTIL": if (ParseStamp(v, out value)) r.Range.RecursUntil = value; break;
                            case "BYMONTHDAY": r.DayOfMonth = number; break;
                            case "BYMONTH": r.Month = number; break;
                            case "BYDAY":
                                foreach (string day in v.Split(','))
                                {
                                    int index = Array.IndexOf(Days, day.Trim().ToUpperInvariant());
                                    if (index >= 0) r.DaysOfWeek.Add((DayOfWeek)index);
                                }
                                break;
                        }
                    }
            }
            if (r.Frequency == RecurrenceFrequency.None) return false;
            if (end > r.Range.Start) r.Range.EventDuration = end - r.Range.Start;
            rule = r;
            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DTSTART:" + Range.Start.ToString(Stamp, CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("DTEND:" + (Range.Start + Range.EventDuration).ToString(Stamp, CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("RRULE:FREQ=" + Frequency.ToString().ToUpperInvariant());
            if (Range.MaxOccurrences != int.MaxValue) sb.Append(";COUNT=" + Range.MaxOccurrences);
            if (Range.RecursUntil != DateTime.MaxValue) sb.Append(";UNTIL=" + Range.RecursUntil.ToString(Stamp, CultureInfo.InvariantCulture));
            sb.Append(";INTERVAL=" + Interval);
            if (DaysOfWeek.Count > 0) sb.Append(";BYDAY=" + string.Join(",", DaysOfWeek.Select(d => Days[(int)d])));
            if (DayOfMonth > 0) sb.Append(";BYMONTHDAY=" + DayOfMonth);
            if (Month > 0) sb.Append(";BYMONTH=" + Month);
            sb.Append("\r\n");
            if (Exceptions.Count > 0) sb.Append("EXDATE:" + string.Join(",", Exceptions.Select(x => x.ToString(Stamp, CultureInfo.InvariantCulture))) + "\r\n");
            return sb.ToString();
        }

        /// <summary>The starts of the series' occurrences in order, its exceptions left out (they still count towards COUNT).</summary>
        public IEnumerable<DateTime> Occurrences
        {
            get
            {
                int count = 0;
                for (int period = 0; period < 100000; period++)
                    foreach (DateTime start in Candidates(period * Math.Max(1, Interval)))
                    {
                        if (start < Range.Start) continue;
                        if (start > Range.RecursUntil || count >= Range.MaxOccurrences) yield break;
                        count++;
                        if (!Exceptions.Any(x => x.Ticks == start.Ticks)) yield return start;
                    }
            }
        }

        /// <summary>The starts a period (a day, week, month or year, counted from the series start) may hold, in order.</summary>
        private IEnumerable<DateTime> Candidates(int step)
        {
            DateTime s = Range.Start;
            switch (Frequency)
            {
                case RecurrenceFrequency.Daily:
                    DateTime day = s.AddDays(step);
                    if (DaysOfWeek.Count == 0 || DaysOfWeek.Contains(day.DayOfWeek)) yield return day;
                    break;
                case RecurrenceFrequency.Weekly:
                    // Weeks always start on Monday in this stub, whereas Telerik's rule keeps a
                    // FirstDayOfWeek setting that decides where each week begins.
                    DateTime monday = s.AddDays(-(((int)s.DayOfWeek + 6) % 7) + 7 * step);
                    for (int i = 0; i < 7; i++)
                    {
                        DateTime d = monday.AddDays(i);
                        if (DaysOfWeek.Count == 0 ? d.DayOfWeek == s.DayOfWeek : DaysOfWeek.Contains(d.DayOfWeek)) yield return d;
                    }
                    break;
                case RecurrenceFrequency.Monthly:
                case RecurrenceFrequency.Yearly:
                    DateTime first = new DateTime(s.Year, s.Month, 1).AddMonths(Frequency == RecurrenceFrequency.Monthly ? step : 12 * step);
                    if (Frequency == RecurrenceFrequency.Yearly && Month > 0) first = first.AddMonths(Month - first.Month);
                    int dayOfMonth = DayOfMonth > 0 ? DayOfMonth : s.Day;
                    if (dayOfMonth <= DateTime.DaysInMonth(first.Year, first.Month)) yield return first.AddDays(dayOfMonth - 1) + s.TimeOfDay;
                    break;
            }
        }
    }

    /// <summary>
    /// The recurrence inputs of an appointment form: a "repeats" box, the frequency and interval, the weekdays and how the
    /// series ends. RecurrenceRule is null while the box is clear; a disabled editor posts nothing and keeps its rule.
    /// </summary>
    public class RadSchedulerRecurrenceEditor : WebControl, IPostBackDataHandler
    {
        public RecurrenceRule RecurrenceRule
        {
            get
            {
                RecurrenceRule rule;
                return RecurrenceRule.TryParse((string)ViewState["rule"], out rule) ? rule : null;
            }
            set { ViewState["rule"] = value == null ? null : value.ToString(); }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection post)
        {
            string key = UniqueID + "$";
            if (post[key + "on"] == null)
            {
                ViewState["rule"] = null;
                return false;
            }
            // The rule built here keeps Range.Start at DateTime.MinValue and a zero duration,
            // because this stub has no StartDate or EndDate to fill them from, unlike Telerik's
            // editor.
            RecurrenceRule rule = new RecurrenceRule();
            RecurrenceFrequency frequency;
            Enum.TryParse(post[key + "freq"], out frequency);
            int number;
            rule.Frequency = frequency == RecurrenceFrequency.None ? RecurrenceFrequency.Daily : frequency;
            rule.Interval = int.TryParse(post[key + "int"], out number) && number > 0 ? number : 1;
            // Only weekly rules take weekdays from the form, and this stub has no inputs for the
            // day of month, month or ordinal weekday that Telerik's editor offers for monthly and
            // yearly series. Those series therefore follow the day of the series start.
            if (rule.Frequency == RecurrenceFrequency.Weekly)
                rule.DaysOfWeek.AddRange((post.GetValues(key + "day") ?? new string[0]).Select(d => (DayOfWeek)int.Parse(d)));
            DateTime until;
            rule.Range.MaxOccurrences = post[key + "end"] == "count" && int.TryParse(post[key + "count"], out number) ? number : int.MaxValue;
            rule.Range.RecursUntil = post[key + "end"] == "until" && DateTime.TryParseExact(post[key + "until"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out until)
                ? until.AddDays(1).AddSeconds(-1) : DateTime.MaxValue;
            RecurrenceRule = rule;
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RecurrenceRule rule = RecurrenceRule;
            string key = UniqueID + "$", off = IsEnabled ? "" : " disabled=\"disabled\"";
            Func<bool, string> on = b => b ? " checked=\"checked\"" : "";
            StringBuilder sb = new StringBuilder();
            sb.Append("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"1\"" + off + " />");
            sb.Append("<label><input type=\"checkbox\" name=\"" + key + "on\"" + on(rule != null) + off + " /> Recurring</label> every ");
            sb.Append("<input type=\"number\" min=\"1\" name=\"" + key + "int\" value=\"" + (rule == null ? 1 : rule.Interval) + "\" style=\"width:4em\"" + off + " /> <select name=\"" + key + "freq\"" + off + ">");
            foreach (RecurrenceFrequency f in new[] { RecurrenceFrequency.Daily, RecurrenceFrequency.Weekly, RecurrenceFrequency.Monthly, RecurrenceFrequency.Yearly })
                sb.Append("<option value=\"" + f + "\"" + (rule != null && rule.Frequency == f ? " selected=\"selected\"" : "") + ">" + f + "</option>");
            sb.Append("</select><br />on ");
            for (int i = 0; i < 7; i++)
                sb.Append("<label><input type=\"checkbox\" name=\"" + key + "day\" value=\"" + i + "\"" + on(rule != null && rule.DaysOfWeek.Contains((DayOfWeek)i)) + off + " /> "
                    + CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames[i] + "</label> ");
            bool count = rule != null && rule.Range.MaxOccurrences != int.MaxValue, until = rule != null && rule.Range.RecursUntil != DateTime.MaxValue;
            sb.Append("<br />ends <select name=\"" + key + "end\"" + off + "><option value=\"never\">never</option><option value=\"count\"" + (count ? " selected=\"selected\"" : "")
                + ">after</option><option value=\"until\"" + (until ? " selected=\"selected\"" : "") + ">on</option></select> ");
            sb.Append("<input type=\"number\" name=\"" + key + "count\" value=\"" + (count ? rule.Range.MaxOccurrences.ToString() : "") + "\" style=\"width:4em\"" + off + " /> occurrences / ");
            sb.Append("<input type=\"date\" name=\"" + key + "until\" value=\"" + (until ? rule.Range.RecursUntil.ToString("yyyy-MM-dd") : "") + "\"" + off + " />");
            writer.Write(sb.ToString());
        }
    }
}
