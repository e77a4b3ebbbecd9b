/*
 * Closes out an overtime batch in the database and models one overtime row for data binding.
 * Finalize reads the batch's still-pending entries, writes each entry's new state one at a time,
 * reports each change to the optional sync service, and then stamps the batch itself with the
 * outcome. OvertimeItem keeps its hours and amount in step with its inputs: setting either time
 * recomputes hours, and changing hours, multiplier or rate recomputes the amount. A static
 * resolver and a language setting are shared by every item.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using static Work_Hub.Data.DatabaseHelper;

namespace Work_Hub.Attendance.Attendance3
{
    /// <summary>Finalize an overtime batch: approve/reject/unbatch each row (syncs).</summary>
    public static class OvertimeBatchService
    {
        /// <summary>
        /// Any outcome other than exactly "Approved" or "Rejected" (case-sensitive) detaches the
        /// pending entries from the batch instead of deciding them, yet the batch row still
        /// receives that outcome as its status. Entries whose status is not Pending are left
        /// untouched.
        /// </summary>
        public static void Finalize(string batchCode, string outcome, SyncService sync)
        {
            string b = SafeString(batchCode);
            DataTable rows = ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE batch_code = N'{b}' AND status = 'Pending'");
            foreach (DataRow r in rows.Rows)
            {
                // A null ot_code becomes an empty string before it is placed in the WHERE clause.
                string code = SafeString(r["ot_code"]?.ToString() ?? "");
                if (outcome == "Approved")
                {
                    ExecuteNonQuery($"UPDATE overtime_entries SET status = N'Approved', approved_by = {App.UserCode}, approval_date = GETDATE() WHERE ot_code = N'{code}'");
                    var key = new { ot_code = code, status = "Approved", approved_by = App.UserCode, approval_date = DateTime.Now };
                    // Tracking is skipped when sync is null, so the database update still happens
                    // without being recorded for sync.
                    sync?.TrackUpdate("overtime_entries", 0, key, key);
                }
                else if (outcome == "Rejected")
                {
                    ExecuteNonQuery($"UPDATE overtime_entries SET status = N'Rejected', approved_by = {App.UserCode}, approval_date = GETDATE() WHERE ot_code = N'{code}'");
                    var key = new { ot_code = code, status = "Rejected", approved_by = App.UserCode, approval_date = DateTime.Now };
                    sync?.TrackUpdate("overtime_entries", 0, key, key);
                }
                else
                {
                    // Unbatching only clears batch_code, so the entry keeps its Pending status.
                    ExecuteNonQuery("UPDATE overtime_entries SET batch_code = NULL WHERE ot_code = N'" + code + "'");
                    var key = new { ot_code = code, batch_code = "" };
                    sync?.TrackUpdate("overtime_entries", 0, key, key);
                }
            }
            // This runs after the loop, so the batch status changes even when the batch had no
            // pending entries.
            ExecuteNonQuery($"UPDATE overtime_batches SET status = N'{SafeString(outcome)}', modified_at = GETDATE() WHERE batch_code = N'{b}'");

            var bkey = new { batch_code = batchCode, status = outcome };
            sync?.TrackUpdate("overtime_batches", 0, bkey, bkey);
        }
    }

    public class OvertimeItem : System.ComponentModel.INotifyPropertyChanged
    {
        private DateTime _otDate = DateTime.Today;
        private TimeSpan? _startTime, _endTime;
        private decimal _totalHours;
        private string _otType = "Normal";
        private decimal _multiplier = 1.5m;
        private decimal _hourlyRate;
        private decimal _otAmount;
        private string _status = "Pending";
        private string _reason = "", _notes = "";
        /// <summary>
        /// Static hook shared by all items and invoked whenever OTType is set, letting outside code
        /// inspect or adjust the item before CalcAmount runs. It stays null until
        /// SetMultiplierResolver is called.
        /// </summary>
        private static Action<OvertimeItem> _multiplierResolver;

        public int DbId { get; set; }
        public string OTCode { get; set; } = "";
        public string EmpId { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string SubsidiaryId { get; set; }
        public string SubsidiaryName { get; set; } = "";
        /// <summary>
        /// Each setter raises PropertyChanged for its own name and for every derived display
        /// property, so bound views refresh together.
        /// </summary>
        public DateTime OTDate { get => _otDate; set { _otDate = value; OnP("OTDate"); OnP("OTDateDisplay"); } }
        public string OTDateDisplay => _otDate.ToString("yyyy-MM-dd");
        public TimeSpan? StartTime { get => _startTime; set { _startTime = value; OnP("StartTime"); OnP("StartTimeDisplay"); CalcHours(); } }
        /// <summary>
        /// Dots in typed text become colons, so "9.30" parses as 09:30. Blank text clears the time,
        /// and unparseable text leaves it unchanged.
        /// </summary>
        public string StartTimeDisplay { get => _startTime?.ToString(@"hh\:mm") ?? ""; set { if (string.IsNullOrWhiteSpace(value)) { StartTime = null; return; } var clean = value.Replace(".", ":").Trim(); if (TimeSpan.TryParse(clean, System.Globalization.CultureInfo.InvariantCulture, out var t)) StartTime = t; } }
        public TimeSpan? EndTime { get => _endTime; set { _endTime = value; OnP("EndTime"); OnP("EndTimeDisplay"); CalcHours(); } }
        public string EndTimeDisplay { get => _endTime?.ToString(@"hh\:mm") ?? ""; set { if (string.IsNullOrWhiteSpace(value)) { EndTime = null; return; } var clean = value.Replace(".", ":").Trim(); if (TimeSpan.TryParse(clean, System.Globalization.CultureInfo.InvariantCulture, out var t)) EndTime = t; } }
        public decimal TotalHours { get => _totalHours; set { _totalHours = value; OnP("TotalHours"); OnP("TotalHoursDisplay"); CalcAmount(); } }
        public string TotalHoursDisplay => _totalHours.ToString("F2");
        /// <summary>
        /// The resolver runs before CalcAmount. If it sets Multiplier, the amount is computed
        /// twice, and the last result reflects both the new type and the new multiplier.
        /// </summary>
        public string OTType { get => _otType; set { _otType = value; OnP("OTType"); OnP("OTTypeDisplay"); OnP("OTTypeBrush"); OnP("OTTypeTextBrush"); _multiplierResolver?.Invoke(this); CalcAmount(); } }
        public static void SetMultiplierResolver(Action<OvertimeItem> resolver) => _multiplierResolver = resolver;
        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Read once from App.Language when the type initializes and changed only through
        /// SetLanguage. A value of 0 selects the Arabic labels, and any other value shows English
        /// or the raw type.
        /// </summary>
        private static int _lang = App.Language;

        public string OTTypeDisplay => _lang == 0 ? _otType switch { "Normal" => "عادي", "Holiday" => "عطلة", "Night" => "ليلي", "Emergency" => "طوارئ", _ => _otType } : _otType;

        public SolidColorBrush OTTypeBrush => _otType switch
        {
            "Normal" => TB("#DBEAFE"), "Holiday" => TB("#F3E8FF"), "Night" => TB("#E0E7FF"),
            "Emergency" => TB("#FEE2E2"), _ => TB("#F1F5F9")
        };
        public SolidColorBrush OTTypeTextBrush => _otType switch
        {
            "Normal" => TB("#1E40AF"), "Holiday" => TB("#6B21A8"), "Night" => TB("#3730A3"),
            "Emergency" => TB("#991B1B"), _ => TB("#475569")
        };

        public decimal Multiplier { get => _multiplier; set { _multiplier = value; OnP("Multiplier"); OnP("MultiplierDisplay"); CalcAmount(); } }
        /// <summary>
        /// Invalid text is ignored, so the previous multiplier is kept.
        /// </summary>
        public string MultiplierDisplay { get => _multiplier.ToString("F2"); set { if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v)) Multiplier = v; } }
        public decimal HourlyRate { get => _hourlyRate; set { _hourlyRate = value; OnP("HourlyRate"); CalcAmount(); } }
        public decimal OTAmount { get => _otAmount; set { _otAmount = value; OnP("OTAmount"); OnP("OTAmountDisplay"); } }
        public string OTAmountDisplay => _otAmount.ToString("F2");

        public string Status { get => _status; set { _status = value; OnP("Status"); OnP("StatusDisplay"); OnP("StatusBrush"); OnP("StatusTextBrush"); OnP("IsEditable"); } }
        /// <summary>
        /// Only Approved rows are locked; Pending and Rejected rows remain editable.
        /// </summary>
        public bool IsEditable => _status != "Approved";
        public string StatusDisplay => _lang == 0 ? _status switch { "Pending" => "⏳ قيد الانتظار", "Approved" => "✅ معتمد", "Rejected" => "❌ مرفوض", _ => _status } : _status switch { "Pending" => "⏳ Pending", "Approved" => "✅ Approved", "Rejected" => "❌ Rejected", _ => _status };
        public SolidColorBrush StatusBrush => _status switch { "Pending" => TB("#FEF3C7"), "Approved" => TB("#DCFCE7"), "Rejected" => TB("#FEE2E2"), _ => TB("#F1F5F9") };
        public SolidColorBrush StatusTextBrush => _status switch { "Pending" => TB("#92400E"), "Approved" => TB("#166534"), "Rejected" => TB("#991B1B"), _ => TB("#475569") };

        public int ApprovedBy { get; set; }
        public DateTime? ApprovalDate { get; set; }
        public bool AppliedToPayroll { get; set; }
        public DateTime? PayrollMonth { get; set; }
        public string Reason { get => _reason; set { _reason = value; OnP("Reason"); } }
        public string Notes { get => _notes; set { _notes = value; OnP("Notes"); } }
        public int CompanyId { get; set; }

        private void CalcHours()
        {
            // Hours are recomputed only when both times are set, so clearing one time keeps the
            // last total.
            if (_startTime.HasValue && _endTime.HasValue)
            {
                var diff = _endTime.Value - _startTime.Value;
                // An end earlier than the start is treated as crossing midnight: 22:00 to 02:00
                // gives -20 hours, plus 24 gives 4.00.
                if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
                TotalHours = Math.Round((decimal)diff.TotalHours, 2);
            }
        }
        /// <summary>
        /// The amount is hours × multiplier × rate, rounded to 2 decimals, so 3 hours × 1.5 × 20
        /// gives 90.00. Math.Round on decimal uses banker's rounding, so 2.345 becomes 2.34.
        /// </summary>
        private void CalcAmount() => OTAmount = Math.Round(_totalHours * _multiplier * _hourlyRate, 2);
        /// <summary>
        /// Builds a new brush from a hex string on every call, so each read of a brush property
        /// returns a fresh instance.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}
