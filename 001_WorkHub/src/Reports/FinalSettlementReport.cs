/*
 * Builds a two-page Stimulsoft print of an employee's final or leave settlement entirely in code:
 * a statement page and a declaration letter page. A caller fills the shared Current object, using
 * FillEmployee for the identity block and allowances and computing the settlement amounts itself,
 * then calls Build. Build reads Current and places every text box at absolute centimetre
 * positions, moving a running y offset down the page. The IsLeave flag switches titles and labels
 * and hides the gratuity figures. Totals on both pages come only from the Earnings and Deductions
 * lists and the outstanding loan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Work_Hub;
using Work_Hub.Services;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Base.Drawing;

namespace Reports;

/// <summary>
/// Final Settlement / Leave Settlement print: an A4 settlement statement plus a separate Letter
/// page, rendered through a Stimulsoft StiReport built in code. Used when the company key
/// "settlement_print_layout" = "fsr". Layout in cm on A4 portrait.
/// </summary>
public static class FinalSettlementReport
{
    /// <summary>
    /// Company setting name, and the value of it that selects this layout.
    /// </summary>
    public const string LayoutKey = "settlement_print_layout";
    public const string LayoutFsr = "fsr";

    /// <summary>
    /// True only when the company setting equals "fsr"; any exception from the lookup is swallowed
    /// and reported as not enabled.
    /// </summary>
    public static bool Enabled
    {
        get { try { return GridColumnLayout.GetCompany(LayoutKey) == LayoutFsr; } catch { return false; } }
    }

    // ======================================================= Data model

    public sealed class Data
    {
        /// <summary>
        /// IsLeave switches between leave and final settlement wording and hides the gratuity
        /// figures on both pages.
        /// </summary>
        public bool IsLeave;
        /// <summary>
        /// When FromSponsor is set, Header supplies the logo and company line; when null, comp1's
        /// logo and name are used.
        /// </summary>
        public SettlementForms.PrintHeader? Header;
        public string EmpNo = "", EmpName = "", JobTitle = "", Nationality = "", ProjectCode = "";
        public string QidNo = "", PassportNo = "", PayCategory = "", ExitType = "";
        public string Currency = "QAR";
        public DateTime? JoinDate, LeavingDate;
        public decimal Basic;
        /// <summary>
        /// Basic is held separately; BuildReportPage puts it before these entries.
        /// </summary>
        public List<(string Name, decimal Amount)> Allowances = new();      // per-month allowances
        // Gratuity block
        public DateTime? GratFrom, GratTo;
        public decimal GratUnpaidDays, GratDays, GratAmount;
        // Leave block
        public DateTime? LeaveFrom, LeaveTo;
        public decimal LeaveUnpaidDays, LeaveBalanceDays, LeaveConsumedDays;
        public decimal LeaveAmount;
        /// <summary>
        /// Printed only, in the leave period label and the letter's note; nothing here calculates
        /// with it.
        /// </summary>
        public int LeavePerYear = 21;
        // Unpaid salary
        public DateTime? SalaryFrom, SalaryTo;
        /// <summary>
        /// Printed on the letter as separate due lines only when nonzero, and never added to Total
        /// Due.
        /// </summary>
        public decimal SalaryBasicPart, SalaryAllowPart;
        // Totals rows
        public List<(string Name, decimal Amount)> Earnings = new();         // other (Overtime/Notice) — shown as rows
        public List<(string Name, decimal Amount)> Deductions = new();
        /// <summary>
        /// Subtracted after the earnings minus deductions net on both pages.
        /// </summary>
        public decimal OutstandingLoan;
        public string Note = "";
    }

    /// <summary>
    /// Mutable state shared between the caller and Build: Build prints whatever is here when it
    /// runs, so it must be filled first, and values from a previous print stay unless replaced.
    /// </summary>
    public static Data Current = new Data();

    /// <summary>
    /// Page geometry in centimetres; with a 1 cm side margin the content width is 21 - 2 × 1.0 =
    /// 19, the span all x positions are measured within.
    /// </summary>
    private const double PW = 21, PH = 29.7;            // A4 portrait
    private const double ML = 1.0, CW = PW - 2 * ML;    // content width (19 cm)
    /// <summary>Print-page logo: the sponsor company's logo when its header prints the
    /// sponsor's name, otherwise comp1's logo.</summary>
    private static byte[]? LogoOf(Data d)
    { return d.Header != null && d.Header.FromSponsor ? d.Header.Logo : App.logofile; }
    /// <summary>
    /// The header's Line1 for sponsor headers, else comp1, or empty when comp1 is null.
    /// </summary>
    private static string CompLine(Data d)
    { return d.Header != null && d.Header.FromSponsor ? d.Header.Line1 : App.comp1 ?? ""; }

    /// <summary>
    /// Line is the border colour of every text box; Head fills the section header bands.
    /// </summary>
    private static readonly Color Line = Color.FromArgb(255, 60, 60, 60);
    private static readonly Color Head = Color.FromArgb(255, 226, 232, 240);
    /// <summary>
    /// Invariant culture keeps number and date text independent of the machine's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ======================================================= Data assembly (used by the caller)

    /// <summary>Fills the print header, the employee identity block and the per-month allowances
    /// from the employee's active allowance assigns, summed per allowance (basic excluded). The
    /// settlement calculations stay with the caller.</summary>
    public static void FillEmployee(Data d, string empCode, int language)
    {
        // Set before the try, so the header is kept even if the queries below fail.
        d.Header = SettlementForms.HeaderFor(empCode);
        try
        {
            // Doubles single quotes so the code can be embedded in the N'...' literals of both
            // queries.
            string e = (empCode ?? "").Replace("'", "''");
            // Language 0 selects the aname columns, any other value the ename columns; each lookup
            // falls back to aname when the chosen column is empty.
            string nProp = language == 0 ? "aname" : "ename";
            // Returns one row: the employee number falls back to emp_code when ee_no is empty; the
            // project is the first non-deleted assignment, Active before others, then latest start
            // date; is_deleted counts as deleted only for '1' or 'true' in any case, and NULL
            // counts as not deleted.
            DataTable emp = RawDb.ExecuteQuery($@"
                    SELECT ISNULL(NULLIF(e.ee_no, N''), e.emp_code) AS eno,
                           ISNULL((SELECT TOP 1 ISNULL(NULLIF({nProp}, N''), aname) FROM job_titles WHERE code = e.job_title_id), N'') AS jt,
                           ISNULL((SELECT TOP 1 ISNULL(NULLIF({nProp}, N''), aname) FROM nationalities WHERE code = e.nationality_id), N'') AS nat,
                           ISNULL((SELECT TOP 1 CONVERT(NVARCHAR(50), pa.project_code) FROM project_manpower_assign pa
                                    WHERE pa.emp_code = e.emp_code AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                    ORDER BY CASE WHEN pa.status = 'Active' THEN 0 ELSE 1 END, pa.start_date DESC), N'') AS proj,
                           ISNULL(CONVERT(NVARCHAR(50), e.national_id), N'') AS qid, ISNULL(CONVERT(NVARCHAR(50), e.passport_no), N'') AS pp,
                           ISNULL(e.employment_type, N'') AS et
                    FROM employees e WHERE e.emp_code = N'{e}'");
            // With no matching employee the identity fields keep their defaults.
            if (emp.Rows.Count > 0)
            {
                DataRow r = emp.Rows[0];
                // EmpName is not set here and stays with the caller.
                d.EmpNo = r["eno"]?.ToString() ?? empCode; d.JobTitle = r["jt"]?.ToString() ?? ""; d.Nationality = r["nat"]?.ToString() ?? "";
                d.ProjectCode = r["proj"]?.ToString() ?? ""; d.QidNo = r["qid"]?.ToString() ?? ""; d.PassportNo = r["pp"]?.ToString() ?? "";
                string et = r["et"]?.ToString() ?? "";
                // "Operative" and "Staff" map to fixed labels chosen by language; any other
                // employment type prints as stored.
                d.PayCategory = et == "Operative" ? (language == 0 ? "عمالة تشغيلية" : "Operatives") : (et == "Staff" ? (language == 0 ? "موظفون" : "Staff") : et);
            }
            // Sums amounts per display name, so two types with the same name merge into one row;
            // type 1 is left out, NULL is_active counts as active, nameless types show "#" plus
            // their id, zero sums are dropped by HAVING and rows come sorted by name. Rows are
            // appended, so a second call on the same Data adds them again.
            foreach (DataRow a in RawDb.ExecuteQuery($@"
                    SELECT ISNULL(NULLIF(t.{nProp}, N''), ISNULL(t.aname, N'#' + CONVERT(NVARCHAR(10), ea.allowance_type_id))) AS nm, SUM(ea.amount) AS amt
                    FROM employee_allowances ea LEFT JOIN allowance_types t ON t.code = ea.allowance_type_id
                    WHERE ea.emp_id = N'{e}' AND ea.allowance_type_id <> 1
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), ea.is_active)), '1') IN ('1','true')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), ea.is_deleted)), '0') NOT IN ('1','true')
                    GROUP BY ISNULL(NULLIF(t.{nProp}, N''), ISNULL(t.aname, N'#' + CONVERT(NVARCHAR(10), ea.allowance_type_id)))
                    HAVING SUM(ea.amount) <> 0 ORDER BY 1").Rows)
                d.Allowances.Add((a["nm"]?.ToString() ?? "", a["amt"] == DBNull.Value ? 0m : Convert.ToDecimal(a["amt"])));
        }
        catch { /* print resilience */ }
    }

    /// <summary>"3 Years, 11 Months and 11 Days" — exact civil calendar diff (Y/M/D).</summary>
    public static string Period(DateTime? from, DateTime? to)
    {
        // Missing dates or an end before the start print as an empty cell.
        if (from == null || to == null || to < from) return "";
        // One day is added to the end so the span is inclusive: from the 1st to the 31st of a
        // 31-day month, b becomes the 1st of the next month and the result is 0 Years, 1 Months
        // and 0 Days.
        DateTime a = from.Value.Date, b = to.Value.Date.AddDays(1);
        // Counts whole years, stepping back one when the anniversary falls after b: from the 15th
        // of March to the 9th of March three years later gives 3, reduced to 2.
        int years = b.Year - a.Year; if (a.AddYears(years) > b) years--; DateTime ay = a.AddYears(years);
        // Adds whole months while the next one does not pass b; AddMonths clamps to a month's last
        // day, so spans starting on the 31st step through the clamped dates.
        int months = 0; while (ay.AddMonths(months + 1) <= b) months++;
        // The days are what remains between the last whole month and b; the unit words always
        // print in plural.
        return $"{years} Years, {months} Months and {(int)(b - ay.AddMonths(months)).TotalDays} Days";
    }

    /// <summary>
    /// N2 in invariant culture: 1234.5 prints as 1,234.50.
    /// </summary>
    private static string N(decimal v) { return v.ToString("N2", Inv); }
    /// <summary>
    /// Two-digit day, English month abbreviation and four-digit year; null gives empty text.
    /// </summary>
    private static string D(DateTime? d) { return d.HasValue ? d.Value.ToString("dd-MMM-yyyy", Inv) : ""; }

    // ======================================================= Build (Stimulsoft)

    public static StiReport Build()
    {
        // Falls back to an empty Data, so a null Current still prints blank pages.
        Data d = Current ?? new Data();
        // NeedsCompiling is false and every value is set as literal text on the components, so no
        // report script is compiled.
        var report = new StiReport
        {
            ReportName = "FinalSettlement",
            ReportAlias = d.IsLeave ? "Leave Settlement" : "Final Settlement",
            ReportUnit = StiReportUnitType.Centimeters,
            EngineVersion = Stimulsoft.Report.Engine.StiEngineVersion.EngineV2,
            NeedsCompiling = false,
            ScriptLanguage = StiReportLanguageType.CSharp
        };
        // Clearing first leaves the report with just the two pages added below, statement first
        // and letter second.
        report.Pages.Clear();
        report.Pages.Add(BuildReportPage(d));
        report.Pages.Add(BuildLetterPage(d));
        return report;
    }

    private static StiPage NewPage(string name)
    {
        // PaperSize plus explicit width and height, in the centimetre unit Build sets, fix each
        // page at A4 portrait.
        var p = new StiPage { Name = name, PaperSize = System.Drawing.Printing.PaperKind.A4, Orientation = StiPageOrientation.Portrait, PageWidth = PW, PageHeight = PH };
        // Left and right margins of 1 cm, top and bottom of 0.8 cm; x = 0 on both pages is the
        // inner edge of the left margin.
        p.Margins = new StiMargins(ML, ML, 0.8, 0.8);
        p.Brush = new StiSolidBrush(System.Drawing.Color.Transparent);
        return p;
    }

    /// <summary>
    /// Places one text box at an absolute position and size in centimetres and returns it; every
    /// label, value, band and rule on both pages is drawn through here.
    /// </summary>
    private static StiText T(StiPage p, double x, double y, double w, double h, string text, float size = 8.5f,
        bool bold = false, StiTextHorAlignment align = StiTextHorAlignment.Left, StiBorderSides sides = StiBorderSides.None,
        Color? back = null, bool italic = false, bool underline = false)
    {
        // A random 12-character hex name gives each of the many boxes on a page its own component
        // name.
        var t = new StiText
        {
            Name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12),
            ClientRectangle = new RectangleD(x, y, w, h),
            HorAlignment = align,
            VertAlignment = StiVertAlignment.Center,
            WordWrap = true,
            Font = new System.Drawing.Font("Arial", size, (bold ? FontStyle.Bold : 0) | (italic ? FontStyle.Italic : 0) | (underline ? FontStyle.Underline : 0)),
            Text = text ?? "",
            Margins = new StiMargins(0.08, 0.08, 0, 0),
            TextBrush = new StiSolidBrush(Color.Black),
            Brush = back == null ? new StiEmptyBrush() : (StiBrush)new StiSolidBrush(back.Value),
            Border = new StiBorder(sides, Line, 0.75, StiPenStyle.Solid, false, 4, new StiSolidBrush(Color.Black), false)
        };
        p.Components.Add(t);
        return t;
    }

    /// <summary>
    /// Adds the logo scaled into the box with its aspect ratio kept and centred; an empty logo or
    /// any failure converting the bytes leaves the page without one.
    /// </summary>
    private static void Logo(StiPage p, Data d, double x, double y, double w, double h)
    {
        try
        {
            var logo = LogoOf(d);
            if (logo == null || logo.Length == 0) return;
            // The name is built from the page name, so the two pages' logos get different names.
            var img = new StiImage
            {
                Name = "logo" + p.Name,
                ClientRectangle = new RectangleD(x, y, w, h),
                Stretch = true,
                AspectRatio = true,
                HorAlignment = StiHorAlignment.Center,
                Image = StiImageConverter.BytesToImage(logo),
                Border = new StiBorder(StiBorderSides.None, Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(Color.Black), false),
                Brush = new StiEmptyBrush()
            };
            p.Components.Add(img);
        }
        catch { /* logo optional */ }
    }

    // ---------------- Page 1 : the Final Settlement Report ----------------

    private static StiPage BuildReportPage(Data d)
    {
        var p = NewPage("FsrPage");
        // Left amounts span lvx - 2.4 to lvx (4.8 to 7.2 cm); right labels run from R to vx (9.6
        // to 15.6) and right amounts from vx to W (15.6 to 19). y is the top of the next row, and
        // every block advances it after drawing.
        double L = 0, lvx = 7.2, R = 9.6, vx = 15.6, W = CW, y = 0;

        // Draws two label/value pairs in one 0.5 cm row: label 0–3.4, value 3.4–9.4, second label
        // 9.6–13.8 and second value right-aligned over 13.8–19. It captures p and y, so each call
        // moves the shared y down.
        void Pair(string l1, string v1, string l2, string v2)
        {
            T(p, L, y, 3.4, 0.5, l1, 8.5f, true);
            T(p, 3.4, y, R - 3.6, 0.5, v1, 8.5f);
            T(p, R, y, 4.2, 0.5, l2, 8.5f, true);
            T(p, R + 4.2, y, W - R - 4.2, 0.5, v2, 8.5f, false, StiTextHorAlignment.Right);
            y += 0.5;
        }

        // ===== Header: logo | right-aligned title + company line.
        Logo(p, d, 0, y, 4.5, 1.6);
        // Title and company line share the 14 cm to the right of the 4.5 cm logo box.
        T(p, 5, y, 14, 1.0, d.IsLeave ? "Leave Settlement Report" : "Final Settlement Report", 16f, true, StiTextHorAlignment.Right);
        T(p, 5, y + 1.0, 14, 0.6, CompLine(d), 9f, false, StiTextHorAlignment.Right);
        y += 1.8;
        // A 0.05 cm box with only a top border serves as a horizontal rule.
        T(p, 0, y, W, 0.05, "", 8.5f, false, StiTextHorAlignment.Left, StiBorderSides.Top);
        y += 0.15;

        Pair("Employee Number:", d.EmpNo, "QID / Visa No.:", d.QidNo);
        Pair("Employee Name:", d.EmpName, "Date of Joining:", D(d.JoinDate));
        // Leave settlements relabel the leaving date and exit type fields.
        Pair("Job Title:", d.JobTitle, d.IsLeave ? "Last Working Day:" : "Date of Leaving:", D(d.LeavingDate));
        Pair("Nationality:", d.Nationality, "Pay Category:", d.PayCategory);
        Pair("Project Code:", d.ProjectCode, d.IsLeave ? "Settlement Type:" : "Exit Type:", d.ExitType);
        y += 0.1;

        // === Earnings (Monthly) ===
        T(p, L, y, W, 0.5, "Earnings (Monthly)", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        // Drawn over the right end of the band just placed, so the currency heading appears inside
        // it.
        T(p, vx, y, W - vx, 0.5, d.Currency, 9f, true, StiTextHorAlignment.Right);
        y += 0.5;
        // Basic always comes first, so the list is never empty.
        var allow = new List<(string, decimal)> { ("Basic Salary", d.Basic) }; allow.AddRange(d.Allowances);
        // Splits into two columns, with the left taking the odd item: 5 entries give half = 3, so
        // left rows hold 0–2 and right rows 3–4; 4 entries give 2 and 2.
        int half = (allow.Count + 1) / 2;
        for (int i = 0; i < half; i++)
        {
            T(p, L, y, lvx - 2.4, 0.5, allow[i].Item1, 8.5f);
            T(p, lvx - 2.4, y, 2.4, 0.5, N(allow[i].Item2), 8.5f, false, StiTextHorAlignment.Right);
            int j = i + half;
            if (j < allow.Count)
            {
                T(p, R, y, vx - R, 0.5, allow[j].Item1, 8.5f);
                T(p, vx, y, W - vx, 0.5, N(allow[j].Item2), 8.5f, false, StiTextHorAlignment.Right);
            }
            y += 0.5;
        }
        // Gross is Basic plus the listed allowances; it is printed only and does not enter the
        // totals below.
        decimal gross = allow.Sum(x => x.Item2);
        T(p, R, y, vx - R, 0.5, "Gross Salary", 8.5f, true);
        T(p, vx, y, W - vx, 0.5, N(gross), 8.5f, true, StiTextHorAlignment.Right);
        y += 0.5;

        // === Gratuity ===
        T(p, L, y, W, 0.5, "Gratuity", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        T(p, R, y, vx - R, 0.5, "No. of Days", 9f, true);
        T(p, vx, y, W - vx, 0.5, d.Currency, 9f, true, StiTextHorAlignment.Right);
        y += 0.5;
        // Leave settlements keep the gratuity header but show one italic note instead of figures.
        if (d.IsLeave)
        { T(p, L, y, 9.6, 0.5, "Not applicable — leave settlement", 8.5f, false, StiTextHorAlignment.Left, StiBorderSides.None, null, true); y += 0.5; }
        else
        {
            T(p, L, y, R, 0.5, $"Gratuity Period ({D(d.GratFrom)} – {D(d.GratTo)})", 8.5f); T(p, R, y, vx - R, 0.5, Period(d.GratFrom, d.GratTo), 8.5f); y += 0.5;
            T(p, L, y, R, 0.5, "No of Unpaid Leave Days During Period of Service", 8.5f); T(p, R, y, vx - R, 0.5, d.GratUnpaidDays.ToString("0.##", Inv), 8.5f); y += 0.5;
            // Gratuity days print in N2 and unpaid days with up to two decimals and no trailing
            // zeros; the amount is the caller's value and is not derived here.
            T(p, L, y, R, 0.5, "Gratuity Days", 8.5f, true); T(p, R, y, vx - R, 0.5, d.GratDays.ToString("N2", Inv), 8.5f, true); T(p, vx, y, W - vx, 0.5, N(d.GratAmount), 8.5f, true, StiTextHorAlignment.Right); y += 0.5;
        }

        // === Leave Encashment / Deduction ===
        T(p, L, y, W, 0.5, "Leave Encashment / Deduction", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        T(p, R, y, vx - R, 0.5, "No. of Days", 9f, true);
        T(p, vx, y, W - vx, 0.5, d.Currency, 9f, true, StiTextHorAlignment.Right);
        y += 0.5;
        // The leave block prints for both settlement types.
        T(p, L, y, R, 0.5, $"Leave Period ({D(d.LeaveFrom)} – {D(d.LeaveTo)}) · {d.LeavePerYear} days/year", 8.5f);
        T(p, R, y, vx - R, 0.5, Period(d.LeaveFrom, d.LeaveTo), 8.5f); y += 0.5;
        T(p, L, y, R, 0.5, "No of Unpaid Leave Days During Period of Service", 8.5f);
        T(p, R, y, vx - R, 0.5, d.LeaveUnpaidDays.ToString("0.##", Inv), 8.5f); y += 0.5;
        T(p, L, y, R, 0.5, "Consumed Leave Days", 8.5f);
        T(p, R, y, vx - R, 0.5, d.LeaveConsumedDays.ToString("0.##", Inv), 8.5f); y += 0.5;
        T(p, L, y, R, 0.5, "Leave Eligibility - Balance Days", 8.5f, true);
        T(p, R, y, vx - R, 0.5, d.LeaveBalanceDays.ToString("N2", Inv), 8.5f, true);
        T(p, vx, y, W - vx, 0.5, N(d.LeaveAmount), 8.5f, true, StiTextHorAlignment.Right);
        y += 0.5;

        // === Earnings | Deductions ===
        T(p, L, y, lvx + 2.4 - L - 0.2, 0.5, "Earnings", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        T(p, R, y, W - R, 0.5, "Deductions", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        y += 0.5;
        T(p, L, y, lvx - 2.4, 0.5, "Description", 8.5f, true); T(p, lvx - 2.4, y, 2.4, 0.5, "Amount", 8.5f, true, StiTextHorAlignment.Right);
        T(p, R, y, vx - R, 0.5, "Description", 8.5f, true); T(p, vx, y, W - vx, 0.5, "Amount", 8.5f, true, StiTextHorAlignment.Right);
        y += 0.5;
        // At least one row is drawn, so empty lists still leave a blank line under the headings;
        // otherwise the longer list sets the count and the shorter side stays blank.
        int rows = Math.Max(d.Earnings.Count, Math.Max(d.Deductions.Count, 1));
        for (int i = 0; i < rows; i++)
        {
            if (i < d.Earnings.Count)
            { T(p, L, y, lvx - 2.4, 0.5, d.Earnings[i].Name, 8.5f); T(p, lvx - 2.4, y, 2.4, 0.5, N(d.Earnings[i].Amount), 8.5f, false, StiTextHorAlignment.Right); }
            if (i < d.Deductions.Count)
            { T(p, R, y, vx - R, 0.5, d.Deductions[i].Name, 8.5f); T(p, vx, y, W - vx, 0.5, N(d.Deductions[i].Amount), 8.5f, false, StiTextHorAlignment.Right); }
            y += 0.5;
        }
        // Net is earnings minus deductions only; gross salary, gratuity and leave amounts count
        // only if the caller also put them in Earnings. Earnings of 5,000 and deductions of 1,200
        // give 3,800.
        decimal te = d.Earnings.Sum(x => x.Amount), td = d.Deductions.Sum(x => x.Amount), net = te - td;
        T(p, L, y, lvx - 2.4, 0.5, "Total Earnings", 8.5f, true, StiTextHorAlignment.Left, StiBorderSides.Top);
        T(p, lvx - 2.4, y, 2.4, 0.5, N(te), 8.5f, true, StiTextHorAlignment.Right, StiBorderSides.Top);
        T(p, R, y, vx - R, 0.5, "Total Deductions", 8.5f, true, StiTextHorAlignment.Left, StiBorderSides.Top);
        T(p, vx, y, W - vx, 0.5, N(td), 8.5f, true, StiTextHorAlignment.Right, StiBorderSides.Top);
        y += 0.5;
        T(p, R, y, vx - R, 0.5, "Net Pay", 9f, true); T(p, vx, y, W - vx, 0.5, N(net), 9f, true, StiTextHorAlignment.Right);
        y += 0.6;

        // === Loans ===
        T(p, L, y, W, 0.5, "Loans / Expenses Recoverable", 9f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom, Head);
        T(p, vx, y, W - vx, 0.5, d.Currency, 9f, true, StiTextHorAlignment.Right);
        y += 0.5;
        T(p, L, y, R, 0.5, "Outstanding Loan", 8.5f); T(p, vx, y, W - vx, 0.5, N(d.OutstandingLoan), 8.5f, false, StiTextHorAlignment.Right);
        y += 0.5;
        T(p, L, y, vx - L, 0.6, "Net Amount Payable / (Receivable)", 10f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom);
        // The final figure subtracts the loan: a net of 3,800 with a 500 loan prints 3,300.00; a
        // negative result prints with a minus sign as an amount receivable.
        T(p, vx, y, W - vx, 0.6, N(net - d.OutstandingLoan), 10f, true, StiTextHorAlignment.Right, StiBorderSides.Top | StiBorderSides.Bottom);
        y += 0.8;
        // The note prints only when non-blank and takes a 0.9 cm box of its own.
        if (!string.IsNullOrWhiteSpace(d.Note)) { T(p, L, y, W, 0.9, "Note: " + d.Note, 8f, false, StiTextHorAlignment.Left, StiBorderSides.None, null, true); y += 0.9; }

        // === Signatures ===
        y = Math.Max(y + 1.4, PH - 4.6);
        string[] people = { "Payroll Officer", "HR & Admin Manager", "Finance Manager", "General Manager", "Received by Employee" };
        // Five equal 3.8 cm boxes across the 19 cm width; each signature line is inset 0.2 cm on
        // both sides.
        double bw = W / people.Length;
        for (int i = 0; i < people.Length; i++)
        {
            T(p, i * bw + 0.2, y, bw - 0.4, 0.05, "", 8.5f, false, StiTextHorAlignment.Left, StiBorderSides.Bottom);
            T(p, i * bw, y + 0.15, bw, 0.5, people[i], 8.5f, true, StiTextHorAlignment.Center);
        }
        return p;
    }

    // ---------------- Page 2 : the Letter form ----------------

    /// <summary>Whole number → English words, 0…999,999,999.</summary>
    private static readonly string[] U = { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven",
        "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
    /// <summary>
    /// Indexed by the tens digit; slots 0 and 1 stay empty because values below 20 come from U.
    /// </summary>
    private static readonly string[] TN = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
    /// <summary>
    /// Recursive, returning empty for 0 so zero parts vanish: 1,234 gives W(1) + " Thousand " +
    /// W(234) = "One Thousand Two Hundred Thirty Four". No "and" or hyphens are produced.
    /// </summary>
    private static string W(long n)
    {
        if (n == 0) return "";
        if (n < 20) return U[n];
        if (n < 100) return TN[n / 10] + (n % 10 > 0 ? " " + U[n % 10] : "");
        if (n < 1000) return U[n / 100] + " Hundred" + (n % 100 > 0 ? " " + W(n % 100) : "");
        if (n < 1000000) return W(n / 1000) + " Thousand" + (n % 1000 > 0 ? " " + W(n % 1000) : "");
        return W(n / 1000000) + " Million" + (n % 1000000 > 0 ? " " + W(n % 1000000) : "");
    }
    /// <summary>Amount in words for the letter; the hundredths are part of the amount and are
    /// shown as a fraction.</summary>
    public static string ToWords(decimal v)
    {
        // Works on the absolute value and adds "Minus" in front at the end.
        bool neg = v < 0; v = Math.Abs(v);
        long whole = (long)Math.Floor(v);
        // Cents come from rounding the remainder times 100; decimal Math.Round defaults to
        // round-half-to-even, so a remainder of 0.125 gives 12.
        int frac = (int)Math.Round((v - whole) * 100M);
        if (frac == 100) { whole++; frac = 0; }   // rounding carried into the unit
        // 1234.56 gives "One Thousand Two Hundred Thirty Four and 56/100" and 0.5 gives "Zero and
        // 50/100"; 2.999 rounds to 100 cents, so whole becomes 3 and "Three" prints with no
        // fraction.
        string s = whole == 0 ? "Zero" : W(whole);
        if (frac > 0) s += " and " + frac.ToString("00", Inv) + "/100";
        return (neg ? "Minus " : "") + s;
    }

    private static StiPage BuildLetterPage(Data d)
    {
        // The letter uses its own grid: logo at the top right (12 to 19 cm), a centred underlined
        // title, then fixed-height rows.
        var p = NewPage("LetterPage");
        double y = 0;
        Logo(p, d, 12, y, 7, 2.2);
        y += 2.8;
        T(p, 0, y, CW, 0.8, d.IsLeave ? "Leave Settlement" : "Final Settlement for End of Service", 14f, true, StiTextHorAlignment.Center, StiBorderSides.None, null, false, true);
        y += 1.4;
        // Two labelled fields per 0.65 cm row, each with its own colon column; values run 3.6–10.6
        // and 14.8–19.
        void Row(string l1, string v1, string l2, string v2)
        {
            T(p, 0, y, 3.2, 0.6, l1, 10f, true);
            T(p, 3.2, y, 0.4, 0.6, ":", 10f);
            T(p, 3.6, y, 7.0, 0.6, v1, 10f);
            T(p, 11.2, y, 3.2, 0.6, l2, 10f, true);
            T(p, 14.4, y, 0.4, 0.6, ":", 10f);
            T(p, 14.8, y, CW - 14.8, 0.6, v2, 10f);
            y += 0.65;
        }
        Row("Name", d.EmpName, "Nationality", d.Nationality);
        Row("Emp No", d.EmpNo, "Join Date", D(d.JoinDate));
        Row("Position", d.JobTitle, "Basic Salary", N(d.Basic));
        Row("Passport No", d.PassportNo, "QID No", d.QidNo);
        y += 0.6;

        // Falls back to "the company" when there is no company line, so the declaration still
        // reads as a sentence.
        string comp = string.IsNullOrWhiteSpace(CompLine(d)) ? "the company" : CompLine(d);
        // Leave wording names only the leaving date; final settlement wording names the join and
        // leaving dates and the exit type and adds a no-further-claims clause.
        string decl = d.IsLeave
            ? $"I, the undersigned, hereby declare that I have received my leave salary and all salaries, overtime and other allowances due up to {D(d.LeavingDate)} as per my employment contract with {comp}."
            : $"I, the undersigned, hereby declare that I have received all salaries, overtime and other allowances as per my employment contract with {comp} from {D(d.JoinDate)} up to my work end date {D(d.LeavingDate)} ({d.ExitType}). Hence, I declare that I have no further claims or outstanding amounts from the company.";
        T(p, 0, y, CW, 1.8, decl, 10f, false, StiTextHorAlignment.Left);
        y += 2.2;

        T(p, 0, y, CW, 0.6, "Due Payments", 10.5f, true, StiTextHorAlignment.Left, StiBorderSides.None, null, true, true);
        y += 0.8;
        // Draws one due-payment row: text in the first 15 cm and the amount right-aligned in the
        // last 4 cm.
        void Due(string txt, decimal amt, bool bold = false)
        {
            T(p, 0, y, 15.0, 0.6, txt, 10f, bold);
            T(p, 15.0, y, 4.0, 0.6, N(amt), 10f, bold, StiTextHorAlignment.Right);
            y += 0.62;
        }
        // Salary parts print only when nonzero, and they are not part of Total Due.
        if (d.SalaryBasicPart != 0) Due("Basic Salary for the period between " + D(d.SalaryFrom) + " to " + D(d.SalaryTo), d.SalaryBasicPart);
        if (d.SalaryAllowPart != 0) Due("Other Allowances for the period between " + D(d.SalaryFrom) + " to " + D(d.SalaryTo), d.SalaryAllowPart);
        // Only earnings whose names start with Overtime, Notice or Adjustment get their own lines;
        // other earnings are still counted in Total Due without being listed.
        foreach (var (n, a) in d.Earnings.Where(x => x.Name.StartsWith("Overtime") || x.Name.StartsWith("Notice") || x.Name.StartsWith("Adjustment")))
            Due(n, a);
        // The gratuity line prints only for final settlements; the leave salary line always
        // prints, even at zero.
        if (!d.IsLeave) Due("End of Service / Gratuity for the period between " + D(d.GratFrom) + " to " + D(d.GratTo), d.GratAmount);
        Due("Leave Salary for the period between " + D(d.LeaveFrom) + " to " + D(d.LeaveTo), d.LeaveAmount);
        // Total leave days are balance plus consumed: 10 balance and 11 consumed print as 21.
        T(p, 0.4, y, 18.6, 0.55, $"(Total Leave Days {(d.LeaveBalanceDays + d.LeaveConsumedDays).ToString("0.##", Inv)}   Consumed Days {d.LeaveConsumedDays.ToString("0.##", Inv)}   Balance Days {d.LeaveBalanceDays.ToString("0.##", Inv)})", 9f, false);
        y += 0.8;

        // Deductions and the loan print in parentheses as amounts taken off; a zero loan is left
        // out.
        foreach (var (n, a) in d.Deductions)
        {
            T(p, 0, y, 15.0, 0.6, "Deduction  -  " + n, 10f);
            T(p, 15.0, y, 4.0, 0.6, "(" + N(a) + ")", 10f, false, StiTextHorAlignment.Right);
            y += 0.62;
        }
        if (d.OutstandingLoan != 0)
        {
            T(p, 0, y, 15.0, 0.6, "Outstanding Loan", 10f);
            T(p, 15.0, y, 4.0, 0.6, "(" + N(d.OutstandingLoan) + ")", 10f, false, StiTextHorAlignment.Right);
            y += 0.62;
        }
        // "Total Due" is computed from the earnings, deductions and loan.
        decimal computedNet = d.Earnings.Sum(x => x.Amount) - d.Deductions.Sum(x => x.Amount) - d.OutstandingLoan;
        // Uses the same formula as the statement's Net Amount Payable, so both pages show the same
        // figure for the same Data.
        y += 0.2;
        T(p, 0, y, 15.0, 0.7, "Total Due", 11f, true, StiTextHorAlignment.Left, StiBorderSides.Top | StiBorderSides.Bottom);
        T(p, 15.0, y, 4.0, 0.7, N(computedNet) + " " + d.Currency, 11f, true, StiTextHorAlignment.Right, StiBorderSides.Top | StiBorderSides.Bottom);
        y += 1.0;
        // "QAR" is written out as "Qatari Riyals"; any other currency code prints as stored.
        T(p, 0, y, CW, 0.6, ToWords(computedNet) + " " + (d.Currency == "QAR" ? "Qatari Riyals" : d.Currency) + " Only", 10f, false, StiTextHorAlignment.Left, StiBorderSides.None, null, true);
        y += 1.0;
        // LeavePerYear appears only as text here; no calculation on this page uses it.
        T(p, 0, y, CW, 1.0, $"Note: End of Service Gratuity and Annual Leave Salary have been calculated as per Qatar Labour Law ({d.LeavePerYear} days per each year).", 9f, false, StiTextHorAlignment.Left, StiBorderSides.None, null, true);

        // Signatures at a fixed position near the page bottom.
        double sy = 24.9;
        // Four equal 4.75 cm boxes at the fixed 24.9 cm position; unlike the statement page, their
        // position does not depend on y.
        string[] people = { "Employee's Signature", "Payroll Accountant", "HR & Admin Manager", "Finance Manager" };
        double bw = CW / people.Length;
        for (int i = 0; i < people.Length; i++)
        {
            T(p, i * bw + 0.4, sy, bw - 0.8, 0.05, "", 8.5f, false, StiTextHorAlignment.Left, StiBorderSides.Bottom);
            T(p, i * bw, sy + 0.15, bw, 0.6, people[i], 9.5f, true, StiTextHorAlignment.Center);
        }
        return p;
    }
}
