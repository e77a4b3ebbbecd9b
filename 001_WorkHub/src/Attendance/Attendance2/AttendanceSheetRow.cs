namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>
    /// One employee's row of a monthly attendance sheet. The daily arrays have 32 slots so a day
    /// number indexes them directly. The accessors never read slot 0 and treat any day outside
    /// 1..31 as empty or not in service.
    /// </summary>
    public class AttendanceSheetRow
    {
        // ---- Identity ----
        public string EeNo { get; set; } = "";   // 'EE NO'
        public int Sn { get; set; }   // Sl NO.
        public string EmpCode { get; set; } = "";   // 'EMP CODE'
        public string EmpStatus { get; set; } = "";   // 'EMP STATUS'
        public string EmpName { get; set; } = "";   // Employee Name
        public string Designation { get; set; } = "";   // Designation
        public string Department { get; set; } = "";   // Department
        public string WorkLocation { get; set; } = "";   // Work Location

        // ---- Daily cells (d = 1..31) ----
        public string[] Work { get; } = new string[32];   // Work
        /// <summary>
        /// The daily arrays are get-only with a fixed size, so cells are filled in place. Unset
        /// cells stay null, and the Day accessors return "" for them.
        /// </summary>
        public string[] OtNormal { get; } = new string[32];   // OT Normal
        public string[] OtHoliday { get; } = new string[32];   // OT Holiday
        public bool[] InService { get; } = new bool[32];   // EMP IN SERVICE flag

        /// Text of a day's Work cell.
        /// Returns "" for an out-of-range day or an empty cell.
        public string DayWork(int d) => d < 1 || d > 31 ? "" : Work[d] ?? "";

        /// Whether the EMP IN SERVICE flag is set for a day (false out of range).
        public bool IsInService(int d) => d >= 1 && d <= 31 && InService[d];

        /// A day's Normal OT text ("" when out of range or empty).
        public string DayOtNormal(int d) => d < 1 || d > 31 ? "" : OtNormal[d] ?? "";

        /// A day's Holiday OT text ("" when out of range or empty).
        public string DayOtHoliday(int d) => d < 1 || d > 31 ? "" : OtHoliday[d] ?? "";

        // ---- Summary columns ----
        public decimal NormalDayOt { get; set; }   // NORMAL DAY OT
        public decimal HolidayFridayOt { get; set; }   // HOLIDAY/FRIDAY OT
        public int AbsentDays { get; set; }   // ABSENT DAYS
        public int SickDays { get; set; }   // SICK DAYS
        public int VacEmergDays { get; set; }   // VAC. + EMERG. DAYS

        // ---- Totals ----
        public decimal TotalWorkDays { get; set; }   // TOTAL WORK DAYS

        // ---- Remarks ----
        /// <summary>Remarks text for the row.</summary>
        public string Remarks { get; set; } = "";
        public bool RemarksOverridden { get; set; } = false;
    }
}
