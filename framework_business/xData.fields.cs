using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace framework_business
{
    /// <summary>Data of the surface form's field controls.</summary>
    public static partial class xData
    {
        /// <summary>All rows of a type's table, in order.</summary>
        public static DataTable GetDynamicTable(string key, Type t, string orderBy, string prefix = "pal_", bool central = false)
        {
            return GetTypedByCriteriaSpecificTable(key, t, "", "", orderBy, prefix, central);
        }

        /// <summary>An item's subjective scores by day: column "date", then a score column per subjective.</summary>
        public static DataTable GetSubjectivesBySurfaceItemId(int surfaceItemId, bool central = false)
        {
            return Subjectives(surfaceItemId, "date", false, central);
        }

        /// <summary>An item's subjective scores by day with the day's notes: column "Date", a column per subjective, "Notes".</summary>
        public static DataTable GetSubjectivesAndNotesBySurfaceItemId(int surfaceItemId, bool central = false)
        {
            return Subjectives(surfaceItemId, "Date", true, central);
        }

        private static DataTable Subjectives(int surfaceItemId, string dateColumn, bool notes, bool central)
        {
            List<oMedicalPatientSubjective> scores = GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientSubjective), "surfaceItemId", surfaceItemId.ToString(), "subjectiveDate,recId", "pal_", central)
                .Cast<oMedicalPatientSubjective>().ToList();
            DataTable dt = new DataTable();
            dt.Columns.Add(dateColumn, typeof(DateTime));
            foreach (string subjective in scores.Select(s => s.subjective).Distinct())
                dt.Columns.Add(subjective, typeof(int));
            if (notes)
                dt.Columns.Add("Notes");
            foreach (IGrouping<DateTime, oMedicalPatientSubjective> day in scores.GroupBy(s => s.subjectiveDate.Date))
            {
                DataRow row = dt.Rows.Add(day.Key);
                foreach (oMedicalPatientSubjective score in day)
                    row[score.subjective] = score.score;
                if (notes)
                    row["Notes"] = string.Join("; ", day.Select(s => s.note).Where(n => n != ""));
            }
            return dt;
        }
    }
}
