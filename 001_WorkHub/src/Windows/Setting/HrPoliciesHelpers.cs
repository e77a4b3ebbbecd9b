/*
 * Defines plain data shapes for HR policies, per-employee acknowledgement rows and an internal
 * employee record, with no behaviour of their own.
 */
using System;
using System.Windows;
using Work_Hub.Windows.Setting;

namespace Work_Hub.Windows.Setting
{
    public class PolicyRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Strings start as empty text rather than null, so readers of a fresh row get "" unless
        /// null is assigned explicitly.
        /// </summary>
        public string policy_code { get; set; } = "";
        public string title_ar { get; set; } = "";
        public string title_en { get; set; } = "";
        public string policy_type { get; set; } = "";
        public string version { get; set; } = "";
        public string summary_ar { get; set; } = "";
        public string summary_en { get; set; } = "";
        public string file_path { get; set; } = "";
        public string file_name { get; set; } = "";
        /// <summary>
        /// Nullable, so a policy may carry no effective or expiry date; the int targets below
        /// default to 0 instead.
        /// </summary>
        public DateTime? effective_date { get; set; }
        public DateTime? expiry_date { get; set; }
        public int target_dept_id { get; set; }
        public int target_job_title_id { get; set; }
        public bool requires_ack { get; set; }
        public bool is_active { get; set; }

        /// <summary>
        /// These label properties are independent of the fields above; nothing here derives them,
        /// so they stay empty until set.
        /// </summary>
        public string Title    { get; set; } = "";
        public string Summary  { get; set; } = "";
        public string TypeLabel   { get; set; } = "";
        public string TargetLabel { get; set; } = "";
        public string AckSummary  { get; set; } = "";
        public bool IsAcknowledged { get; set; }
        public string AckLabel { get; set; } = "";
    }

    public class PolicyAckRow
    {
        public string emp_code  { get; set; } = "";
        public string emp_name  { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string job_name  { get; set; } = "";
        public string StatusLabel  { get; set; } = "";
        public string AckDateLabel { get; set; } = "";
        public bool   IsAcknowledged { get; set; }
    }

    /// <summary>
    /// Uses public fields rather than properties and is internal, so it is visible only inside this
    /// assembly.
    /// </summary>
    internal class PolEmp
    {
        public string emp_code  = "";
        public string name      = "";
        public int    dept_id, job_id;
        public string dept_name = "", job_name = "";
    }
}
