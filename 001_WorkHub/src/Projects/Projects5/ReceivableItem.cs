/*
 * Holds one receivable record's stored amounts, dates and status, and turns them into display text
 * and colours for the UI; the status label language comes from a static setting that every
 * instance shares.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects5
{
    #region Data Model

    /// <summary>نموذج ارتباط المستحقات (يطابق الحقول في قاعدة البيانات)</summary>
    public class ReceivableItem
    {
        public int      DbId       { get; set; }
        public string   Code       { get; set; } = "";
        public string   ProjectCode{ get; set; } = "";
        public string   ProjectName{ get; set; } = "";
        public string   ClientName { get; set; } = "";
        public DateTime? DueDate   { get; set; }
        public decimal  CertificateAmount { get; set; }
        public decimal  Retention         { get; set; }
        public decimal  Deductions        { get; set; }
        public decimal  NetDue            { get; set; }
        public decimal  Collected         { get; set; }
        public decimal  Remaining         { get; set; }
        /// <summary>
        /// Any value other than Collected, Partial or Overdue falls through to the Pending label
        /// and amber colour below.
        /// </summary>
        public string   Status            { get; set; } = "Pending";
        public string   InvoiceNo         { get; set; } = "";
        public DateTime? CollectionDate   { get; set; }
        public string   Responsible       { get; set; } = "";
        public string   Notes             { get; set; } = "";

        // ── عرض (للواجهة) ──
        private static int _lang = App.Language;
        /// <summary>
        /// Changes the label language for all instances at once; already bound views only change if
        /// their bindings are read again.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        /// <summary>
        /// A null date shows as a dash; otherwise the year-month-day pattern keeps dates sortable
        /// as text.
        /// </summary>
        public string DueDateDisplay       => DueDate?.ToString("yyyy-MM-dd") ?? "—";
        public string CollectionDateDisplay=> CollectionDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// N0 rounds to whole units and adds group separators for the current culture, e.g.
        /// 1234567.6 becomes 1,234,568 under en-US.
        /// </summary>
        public string NetDueDisplay        => NetDue.ToString("N0");
        public string CollectedDisplay     => Collected.ToString("N0");
        public string RemainingDisplay     => Remaining.ToString("N0");

        /// <summary>
        /// A language value of 0 gives the Arabic label; any other value gives English.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Collected"  => _lang == 0 ? "محصّل"   : "Collected",
            "Partial"    => _lang == 0 ? "جزئي"    : "Partial",
            "Overdue"    => _lang == 0 ? "متأخر"   : "Overdue",
            _            => _lang == 0 ? "معلّق"   : "Pending",
        };

        public string StatusColor => Status switch
        {
            "Collected"  => "#22C55E",
            "Partial"    => "#3B82F6",
            "Overdue"    => "#EF4444",
            _            => "#F59E0B"
        };

        public SolidColorBrush StatusColorBrush
        {
            get
            {
                // A brush is built on each read; if the hex string fails to convert, gray is
                // returned instead of throwing.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }
    }

    #endregion
}
