/*
 * Defines a mutable record of text, flag, number and optional timestamp properties for one row,
 * with no behavior of its own; every string starts as an empty string rather than null.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace Work_Hub.Employee.Employee4 {
    public class AppActRow {
        public string EmpCode { get; set; } = "";
        public string EmpNo { get; set; } = "";
        public string Name { get; set; } = "";
        public string Dept { get; set; } = "";
        public string DeptId { get; set; } = "";
        public string Project { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string Mobile { get; set; } = "";
        /// <summary>
        /// Activated and HasCode are set independently, and nothing in this class keeps them
        /// consistent.
        /// </summary>
        public bool Activated { get; set; }
        public bool HasCode { get; set; }
        public string VersionText { get; set; } = "";
        public int Build { get; set; }
        /// <summary>
        /// Stays null until assigned; LastSeen and the other text fields are separate strings that
        /// this class never derives from it.
        /// </summary>
        public DateTime? LastMobile { get; set; }
        public string LastSeen { get; set; } = "";
        public string StatusText { get; set; } = "";
        public string LastPunch { get; set; } = "";
        public string LastAny { get; set; } = "";
    }
}
