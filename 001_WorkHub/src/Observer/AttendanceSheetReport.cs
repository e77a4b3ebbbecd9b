using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Work_Hub.Attendance.Attendance2;

namespace Observer
{
    /// <summary>
    /// طباعة كشف الحضور الشهرى: يحوّل الكشف المبنى (AttendanceSheetBuilder.Result) إلى مصدر البيانات «sheet»
    /// لتقرير AttendanceSheetA4rep — ثلاثة أسطر لكل موظف كما فى الشاشة — على A4 فى ورقتين متجاورتين،
    /// أو على A3 فى ورقة واحدة (الجزء الثانى بجانب الأول).
    /// </summary>
    public static class AttendanceSheetReport
    {
        public static AttendanceSheetBuilder.Result Source = new AttendanceSheetBuilder.Result();
        public static int Language = 1;
        public static bool UseA3;
        public static string PeriodTitle = "";

        /// <summary>The title's company line: the program's company header (App.comp1).</summary>
        public static string CompanyName => Work_Hub.App.comp1 ?? "";

        /// <summary>The weekday of a day of the period ("" past the month's last day).</summary>
        public static string Dow(int day)
        {
            if (Source == null || day < 1 || day > Source.DaysInMonth) return "";
            var date = Source.PeriodStart.AddDays(day - 1);
            return Language == 0
                ? CultureInfo.GetCultureInfo("ar").DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek)
                : date.ToString("ddd", CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        /// <summary>The sheet report over Source, on A4 (two pages) or, with UseA3, on one A3 page.</summary>
        public static StiReport BuildConverted()
        {
            var report = new global::Reports.AttendanceSheetA4rep();
            report.RegData("sheet", ToTable(report.sheet, Lines(Source ?? new AttendanceSheetBuilder.Result())));
            if (UseA3) ToA3(report);
            return report;
        }

        // سطور الموظف الثلاثة (حالة العمل / إضافى عادى / إضافى جمعة وعطلة) كما تبنيها شاشة الكشف
        private static List<SheetLineItem> Lines(AttendanceSheetBuilder.Result sheet)
        {
            var wLine = Language == 0 ? "حالة العمل" : "WORKING STATUS";
            var n1Line = Language == 0 ? "إضافى عادى" : "NORMAL OT";
            var n2Line = Language == 0 ? "إضافى جمعة/عطلة" : "FRIDAY / HOLIDAY OT";
            var lines = new List<SheetLineItem>();
            foreach (var row in sheet.Rows)
            {
                lines.Add(new SheetLineItem { Row = row, LineIndex = 0, LineLabel = wLine, HolidayDays = sheet.HolidayDays });
                lines.Add(new SheetLineItem { Row = row, LineIndex = 1, LineLabel = n1Line });
                lines.Add(new SheetLineItem { Row = row, LineIndex = 2, LineLabel = n2Line });
            }
            return lines;
        }

        // جدول «sheet» بأعمدة مصدر البيانات، كل عمود من خاصية السطر التى تحمل اسمه
        private static DataTable ToTable(Stimulsoft.Report.Dictionary.StiDataSource source, List<SheetLineItem> lines)
        {
            var table = new DataTable(source.Name);
            foreach (var column in source.Columns) table.Columns.Add(column.Name, typeof(string));
            foreach (var line in lines)
                table.Rows.Add(source.Columns
                    .Select(c => (object)Convert.ToString(typeof(SheetLineItem).GetProperty(c.Name)?.GetValue(line), CultureInfo.InvariantCulture))
                    .ToArray());
            return table;
        }

        // A3 أفقى = ورقتا A4 الطوليتان متجاورتين: مكونات الصفحة الثانية تنتقل إلى نطاقات الأولى بإزاحة عرض ورقة
        private static void ToA3(global::Reports.AttendanceSheetA4rep report)
        {
            double offset = report.Page1.PageWidth;
            Move(report.ReportTitle2, report.ReportTitle1, offset);
            Move(report.PageHeader2, report.PageHeader1, offset);
            Move(report.Data2, report.Data1, offset);
            Move(report.PageFooter2, report.PageFooter1, offset);
            report.Page1.PaperSize = System.Drawing.Printing.PaperKind.A3;
            report.Page1.Orientation = StiPageOrientation.Landscape;
            report.Page1.PageWidth = 2 * offset;
            report.Pages.Remove(report.Page2);
        }

        private static void Move(StiContainer from, StiContainer to, double offset)
        {
            foreach (var component in from.Components)
            {
                var r = component.ClientRectangle;
                component.ClientRectangle = new RectangleD(r.X + offset, r.Y, r.Width, r.Height);
                component.Page = to.Page;
                component.Parent = to;
                to.Components.Add(component);
            }
            from.Components.Clear();
            var b = to.ClientRectangle;
            to.ClientRectangle = new RectangleD(b.X, b.Y, b.Width + offset, b.Height);
        }
    }
}
