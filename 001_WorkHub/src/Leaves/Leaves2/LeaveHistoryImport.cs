/*
 * Turns a leave-history spreadsheet, given as rows of cell strings with a header row, into Row
 * objects for import. Parse finds each column by matching the header against English and Arabic
 * names, reads one Row per non-blank line, fills in missing days taken from the travel dates, and
 * then runs Check. Check attaches at most one error message per row. Rows with an error stay in
 * the list and are marked by Ok, so the caller can show every line together with its problem.
 */
using System;
using System.Collections.Generic;
using Work_Hub.Helpers;

namespace Work_Hub.Leaves.Leaves2
{
    /// <summary>
    /// The rows of a leave-history sheet for leave_history. History mode: one row per period of a
    /// series (work from/to, accrued days, travel from/to, days taken, over-vacation days); records
    /// mode: one row per leave (type, from, to, days). Days taken default to the travel dates
    /// counted inclusively, as the employee file counts them.
    /// </summary>
    public static class LeaveHistoryImport
    {
        /// <summary>
        /// One sheet line after parsing. Blank or non-numeric cells leave the nullable fields null.
        /// Code builds the row's key from EmpCode, which Parse itself does not set.
        /// </summary>
        public sealed class Row
        {
            public int Line { get; set; }
            public string EmpKey { get; set; } = "";
            public string EmpCode { get; set; } = "";
            public int? SeriesNo { get; set; }
            public string SeriesLabel { get; set; } = "";
            public string LeaveType { get; set; } = "";
            public DateTime? WorkFrom { get; set; }
            public DateTime? WorkTo { get; set; }
            public decimal? Accrued { get; set; }
            public DateTime? TravelFrom { get; set; }
            public DateTime? TravelTo { get; set; }
            public decimal? Taken { get; set; }
            public decimal? Over { get; set; }
            public string Remarks { get; set; } = "";
            public string Error { get; set; } = "";
            /// <summary>
            /// True when Check found nothing wrong. Error is empty exactly then.
            /// </summary>
            public bool Ok => Error.Length == 0;
            /// <summary>The row's key in leave_history: the same employee and start re-imports in place.</summary>
            public string Code => $"LH-{EmpCode}-IMP-{(TravelFrom ?? WorkFrom):yyyyMMdd}" + (SeriesNo.HasValue ? "-" + SeriesNo : "");
        }

        /// <summary>Days from one date to another, both counted.</summary>
        public static decimal InclusiveDays(DateTime from, DateTime to) => (decimal)(to.Date - from.Date).TotalDays + 1;

        /// <summary>Reads the sheet's rows (row 0 = header); null when the sheet has no employee column.</summary>
        public static List<Row>? Parse(List<string[]> sheet, bool recordsMode, bool ar)
        {
            // A sheet holding only its header row also gives null, not an empty list.
            if (sheet == null || sheet.Count < 2) return null;
            var h = sheet[0];
            int cEmp = ExcelImportHelper.Col(h, "Employee No", "EE No", "Emp No", "Employee Code", "Emp Code", "Code", "رقم الموظف", "الرقم الوظيفي", "الرقم الوظيفى", "كود الموظف");
            if (cEmp < 0) return null;
            int cSeries = ExcelImportHelper.Col(h, "Series No", "Series", "S.No", "المسلسل", "رقم السلسلة");
            int cType = ExcelImportHelper.Col(h, "Leave Type", "Type", "Vacation Type", "نوع الإجازة", "النوع");
            int cWf = ExcelImportHelper.Col(h, "Work From", "Working From", "العمل من");
            int cWt = ExcelImportHelper.Col(h, "Work To", "Working To", "العمل إلى", "العمل الى");
            int cAcc = ExcelImportHelper.Col(h, "Accrued Days", "Accrued", "الأيام المستحقة", "المستحق");
            int cTf = ExcelImportHelper.Col(h, "Travel From", "Leave From", "Start Date", "السفر من", "بداية الإجازة");
            int cTt = ExcelImportHelper.Col(h, "Travel To", "Leave To", "End Date", "السفر إلى", "نهاية الإجازة");
            int cDays = ExcelImportHelper.Col(h, "Total Days Taken", "Days Taken", "Days", "Total Days", "عدد الأيام", "الأيام المأخوذة");
            int cOver = ExcelImportHelper.Col(h, "Over Vacation Days", "Over Vacation", "Over Days", "أيام زائدة", "الأيام الزائدة");
            int cRem = ExcelImportHelper.Col(h, "Remarks", "Notes", "ملاحظات");

            var rows = new List<Row>();
            for (int i = 1; i < sheet.Count; i++)
            {
                var f = sheet[i];
                // Blank lines are skipped but still counted, so the Line values of later rows keep
                // matching their spreadsheet row numbers.
                if (ExcelImportHelper.IsBlank(f)) continue;
                var r = new Row
                {
                    Line = i + 1,
                    EmpKey = ExcelImportHelper.Cell(f, cEmp),
                    LeaveType = ExcelImportHelper.Cut(ExcelImportHelper.Cell(f, cType), 50),
                    WorkFrom = ExcelImportHelper.Date(ExcelImportHelper.Cell(f, cWf)),
                    WorkTo = ExcelImportHelper.Date(ExcelImportHelper.Cell(f, cWt)),
                    Accrued = ExcelImportHelper.Num(ExcelImportHelper.Cell(f, cAcc)),
                    TravelFrom = ExcelImportHelper.Date(ExcelImportHelper.Cell(f, cTf)),
                    TravelTo = ExcelImportHelper.Date(ExcelImportHelper.Cell(f, cTt)),
                    Taken = ExcelImportHelper.Num(ExcelImportHelper.Cell(f, cDays)),
                    Over = ExcelImportHelper.Num(ExcelImportHelper.Cell(f, cOver)),
                    Remarks = ExcelImportHelper.Cut(ExcelImportHelper.Cell(f, cRem), 200)
                };
                // The series cell is kept twice: once as a number truncated by the int cast (a
                // cell of 2.7 gives SeriesNo 2), and once as its original text cut to 30
                // characters for SeriesLabel. A non-numeric series cell leaves both unset.
                var sn = ExcelImportHelper.Num(ExcelImportHelper.Cell(f, cSeries));
                if (sn.HasValue) { r.SeriesNo = (int)sn.Value; r.SeriesLabel = ExcelImportHelper.Cut(ExcelImportHelper.Cell(f, cSeries), 30); }
                // Taken is filled only when the days cell gave no number and both travel dates
                // exist. For example, travel from the 1st to the 5th gives 5. A typed days value
                // always wins, even when it disagrees with the dates.
                if (!r.Taken.HasValue && r.TravelFrom.HasValue && r.TravelTo.HasValue) r.Taken = InclusiveDays(r.TravelFrom.Value, r.TravelTo.Value);
                // The default for Taken is computed before Check. A reversed travel range is
                // therefore still reported as an end date before the start, because that test runs
                // before the negative-days test.
                r.Error = Check(r, recordsMode, ar);
                rows.Add(r);
            }
            return rows;
        }

        /// <summary>
        /// Rules are tested in order and the first failure is returned. In either mode an Ok row
        /// has TravelFrom or WorkFrom, so Code always contains a date.
        /// </summary>
        private static string Check(Row r, bool recordsMode, bool ar)
        {
            if (r.EmpKey.Length == 0) return ar ? "رقم الموظف فارغ" : "Employee number is empty";
            if (r.TravelFrom.HasValue && r.TravelTo.HasValue && r.TravelTo < r.TravelFrom) return ar ? "تاريخ النهاية قبل البداية" : "The end date is before the start";
            if (r.WorkFrom.HasValue && r.WorkTo.HasValue && r.WorkTo < r.WorkFrom) return ar ? "نهاية فترة العمل قبل بدايتها" : "Work To is before Work From";
            // A lifted comparison with null is false, so empty Taken, Accrued or Over cells pass
            // this test. Only values below zero fail it.
            if (r.Taken < 0 || r.Accrued < 0 || r.Over < 0) return ar ? "عدد أيام سالب" : "Negative days";
            // Records mode needs a leave type and both travel dates. History mode only needs one
            // start date, so a WorkTo without a WorkFrom is accepted.
            if (recordsMode)
            {
                if (r.LeaveType.Length == 0) return ar ? "نوع الإجازة فارغ" : "Leave type is empty";
                if (!r.TravelFrom.HasValue || !r.TravelTo.HasValue) return ar ? "تاريخ البداية والنهاية مطلوبان" : "Start and end dates are required";
            }
            else if (!r.TravelFrom.HasValue && !r.WorkFrom.HasValue)
                return ar ? "لا يوجد تاريخ (العمل من أو السفر من)" : "No date (Work From or Travel From)";
            return "";
        }
    }
}
