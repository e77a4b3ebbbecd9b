using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>One printed sheet line (Day-Work, normal-day O.T or holiday O.T) of an employee.</summary>
    public class SheetLineItem
    {
        /// <summary>0 = "title" (WORK). 1 = "normal day O.T". 2 = "holiday/Friday O.T".</summary>
        public int LineIndex { get; set; }

        /// <summary>Heading rows carry Sn/EeNo/etc.; O.T rows leave those empty.</summary>
        public bool IsFirst => LineIndex == 0;
        /// <summary>
        /// O.T lines return empty for the employee columns so each employee's details print once
        /// across its three lines.
        /// </summary>
        public string Sn => IsFirst ? Row.Sn.ToString() : "";
        public string EeNo => IsFirst ? Row.EeNo : "";
        public string EmpStatus => IsFirst ? Row.EmpStatus : "";
        public string EmpName => IsFirst ? Row.EmpName : "";
        public string Designation => IsFirst ? Row.Designation : "";
        public string Department => IsFirst ? Row.Department : "";
        public string WorkLocation => IsFirst ? Row.WorkLocation : "";

        /// <summary>
        /// Totals follow the same rule and show only on the title line.
        /// </summary>
        public string NormalDayOt => IsFirst ? Fmt(Row.NormalDayOt) : "";
        public string HolidayFridayOt => IsFirst ? Fmt(Row.HolidayFridayOt) : "";
        public string AbsentDays => IsFirst ? Row.AbsentDays.ToString() : "";
        public string SickDays => IsFirst ? Row.SickDays.ToString() : "";
        public string VacEmergDays => IsFirst ? Row.VacEmergDays.ToString() : "";
        public string TotalWorkDays => IsFirst ? Fmt(Row.TotalWorkDays) : "";
        // Remarks is a PER-EMPLOYEE field. Only the title line reads and writes
        // Row.Remarks; O.T lines leave it empty so the remark is entered once per employee.
        public string Remarks
        {
            get => IsFirst ? Row.Remarks : "";
            // A null remark is stored as an empty string. Writes through O.T lines are dropped.
            set { if (IsFirst) Row.Remarks = value ?? ""; }
        }

        public string LineLabel { get; set; } = "";
        public AttendanceSheetRow Row { get; set; } = new();

        /// <summary>Set of day-numbers that count as a holiday for this row's
        /// calendar. Empty Day-Work cells on these days within the service
        /// period render as "H".</summary>
        public HashSet<int>? HolidayDays { get; set; }

        /// <summary>Per-day cell for the row this SheetLineItem represents.</summary>
        public string Get(int d) => LineIndex switch
        {
            0 => WorkOrHoliday(d),               // Day-Work row
            1 => Row.DayOtNormal(d),             // normal-day O.T row
            _ => Row.DayOtHoliday(d),            // holiday O.T row
        };

        // Day-Work cells: fall back to "H" for empty in-service days flagged
        // in HolidayDays.
        private string WorkOrHoliday(int d)
        {
            var s = Row.DayWork(d);
            // "H" is only a fallback: any recorded Day-Work value wins. A null HolidayDays or an
            // out-of-service day leaves the cell empty.
            if (s.Length == 0 && Row.IsInService(d)
                && HolidayDays != null && HolidayDays.Contains(d))
                return "H";
            return s;
        }

        /// <summary>
        /// Fixed D1–D31 properties give the grid one bindable column per possible day.
        /// </summary>
        public string D1 => Get(1);
        public string D2 => Get(2);
        public string D3 => Get(3);
        public string D4 => Get(4);
        public string D5 => Get(5);
        public string D6 => Get(6);
        public string D7 => Get(7);
        public string D8 => Get(8);
        public string D9 => Get(9);
        public string D10 => Get(10);
        public string D11 => Get(11);
        public string D12 => Get(12);
        public string D13 => Get(13);
        public string D14 => Get(14);
        public string D15 => Get(15);
        public string D16 => Get(16);
        public string D17 => Get(17);
        public string D18 => Get(18);
        public string D19 => Get(19);
        public string D20 => Get(20);
        public string D21 => Get(21);
        public string D22 => Get(22);
        public string D23 => Get(23);
        public string D24 => Get(24);
        public string D25 => Get(25);
        public string D26 => Get(26);
        public string D27 => Get(27);
        public string D28 => Get(28);
        public string D29 => Get(29);
        public string D30 => Get(30);
        public string D31 => Get(31);

        /// <summary>
        /// Whole values print with no fraction and fractions keep at most two places, e.g. 8.00 →
        /// "8", 2.5 → "2.5", 1.234 → "1.23". InvariantCulture keeps "." as the separator on any
        /// locale.
        /// </summary>
        private static string Fmt(decimal v)
            => v == decimal.Truncate(v) ? decimal.Truncate(v).ToString(CultureInfo.InvariantCulture)
                                        : v.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public class SheetCellBackgroundConverter : IValueConverter
    {
        public object? Convert(object? value, System.Type t, object? p, CultureInfo c)
        {
            // Matching is exact after trimming, so "a" or any unlisted code takes the default
            // green.
            var s = (value?.ToString() ?? "").Trim();
            if (s.Length == 0) return Brushes.Transparent;
            return s switch
            {
                "A" => Br("#FEE2E2"),
                "H" => Br("#E5E7EB"),
                "W" => Br("#F1F5F9"),
                "V" => Br("#DBEAFE"),
                "S" => Br("#FFEDD5"),
                "E" => Br("#F3E8FF"),
                _   => Br("#DCFCE7"),   // IN / OT
            };
        }
        /// <summary>
        /// These converters are one-way only; ConvertBack just returns an empty string.
        /// </summary>
        public object? ConvertBack(object? v, System.Type t, object? p, CultureInfo c) => "";
        /// <summary>
        /// A new brush is built from the hex string on every call.
        /// </summary>
        private static SolidColorBrush Br(string h) => new((Color)ColorConverter.ConvertFromString(h));
    }

    public class SheetCellForegroundConverter : IValueConverter
    {
        public object? Convert(object? value, System.Type t, object? p, CultureInfo c)
        {
            var s = (value?.ToString() ?? "").Trim();
            // Empty cells get muted grey text here, while their background stays transparent.
            if (s.Length == 0) return Br("#94A3B8");
            return s switch
            {
                "A" => Br("#991B1B"),
                "H" => Br("#475569"),
                "W" => Br("#64748B"),
                "V" => Br("#1E40AF"),
                "S" => Br("#9A3412"),
                "E" => Br("#6B21A8"),
                _   => Br("#166534"),
            };
        }
        public object? ConvertBack(object? v, System.Type t, object? p, CultureInfo c) => "";
        private static SolidColorBrush Br(string h) => new((Color)ColorConverter.ConvertFromString(h));
    }
}
