/*
 * Shows one leave request read-only in a WPF window, in Arabic (language 0) or English, and lets
 * the user approve or reject it while it is pending. The constructor fills the fields from the
 * item, then sets the labels, then puts theme brushes into the window's resources. Approve and
 * Reject first check whether the request is pending inside the approval workflow, and stop there
 * if it is. Otherwise they gather extra input in a dialog and call the decision service. On
 * success they set ActionTaken and ActionResult, then close with DialogResult true so the caller
 * can read the outcome.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// شاشة عرض تفاصيل طلب الإجازة
    /// </summary>
    public partial class LeaveRequestDetailWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English
        /// left-to-right.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode;
        /// <summary>
        /// Set in the constructor before any method reads it, so it is never null in practice.
        /// </summary>
        private Leaves.Leaves2.LeaveRequestItem _item = null!;

        /// <summary>هل تم اتخاذ إجراء (موافقة/رفض)</summary>
        public bool ActionTaken { get; private set; } = false;

        /// <summary>نتيجة الإجراء: Approved أو Rejected:السبب</summary>
        public string ActionResult { get; private set; } = "";

        /// <summary>
        /// The item is kept as given and read again by the button handlers, so they act on the same
        /// request that was displayed.
        /// </summary>
        public LeaveRequestDetailWindow(Leaves.Leaves2.LeaveRequestItem item, int language = 0)
        {
            InitializeComponent();
            _item = item;
            _language = language;
            _isDarkMode = App.IsDarkMode;
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // PopulateData reads _language for the half-day text, so it runs after _language is
            // assigned.
            PopulateData();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void PopulateData()
        {
            txtSubtitle.Text = _item.RequestCode;
            txtRequestCode.Text = _item.RequestCode;
            txtEmployee.Text = _item.EmployeeName;
            txtDepartment.Text = _item.DepartmentName;
            txtLeaveType.Text = _item.LeaveTypeName;
            // A missing date shows "-" instead of an empty field.
            txtStartDate.Text = _item.StartDate?.ToString("yyyy-MM-dd") ?? "-";
            txtEndDate.Text = _item.EndDate?.ToString("yyyy-MM-dd") ?? "-";
            // The "0.#" format drops a zero fraction and keeps one decimal, so 2.0 shows "2" and
            // 0.5 shows "0.5".
            txtDays.Text = _item.TotalDays.ToString("0.#");
            txtReason.Text = string.IsNullOrWhiteSpace(_item.Reason) ? "-" : _item.Reason;
            txtDelegate.Text = string.IsNullOrWhiteSpace(_item.DelegateName) ? "-" : _item.DelegateName;
            txtContact.Text = string.IsNullOrWhiteSpace(_item.ContactDuringLeave) ? "-" : _item.ContactDuringLeave;
            txtNotes.Text = string.IsNullOrWhiteSpace(_item.Notes) ? "-" : _item.Notes;
            // Any HalfDayPeriod other than "AM", including null, is shown as the afternoon half.
            txtHalfDay.Text = _item.IsHalfDay ? (_language == 0 ? (_item.HalfDayPeriod == "AM" ? "نعم - صباحاً" : "نعم - مساءً") : (_item.HalfDayPeriod == "AM" ? "Yes - AM" : "Yes - PM")) : (_language == 0 ? "لا" : "No");

            // حالة الطلب
            txtStatusBadge.Text = _item.StatusText;
            // StatusColor must be text that ColorConverter can parse; otherwise TB throws here,
            // inside the constructor.
            statusBadge.Background = TB(_item.StatusColor);

            // سبب الرفض
            if (_item.Status == "Rejected" && !string.IsNullOrWhiteSpace(_item.RejectionReason))
            {
                // The rejection panel appears only for a Rejected request with a non-blank reason;
                // otherwise it keeps its XAML visibility.
                pnlRejection.Visibility = Visibility.Visible;
                txtRejectionReason.Text = _item.RejectionReason;
            }

            // أزرار الاعتماد — فقط للطلبات المعلقة
            bool isPending = _item.Status == "Pending";
            // Both buttons are hidden unless the status was "Pending" when the window opened, so
            // the handlers can only run for requests shown as pending.
            btnApprove.Visibility = isPending ? Visibility.Visible : Visibility.Collapsed;
            btnReject.Visibility = isPending ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Public so the caller can switch themes while the window is open. It replaces the named
        /// brushes in the window's own Resources, and LabelFg is the same in both modes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBg"] = TB("#0F172A");
                Resources["CardBg"] = TB("#1E293B");
                Resources["FooterBg"] = TB("#1E293B");
                Resources["LabelFg"] = TB("#94A3B8");
                Resources["ValueFg"] = TB("#E2E8F0");
            }
            else
            {
                Resources["WindowBg"] = TB("#F8FAFC");
                Resources["CardBg"] = new SolidColorBrush(Colors.White);
                Resources["FooterBg"] = TB("#F1F5F9");
                Resources["LabelFg"] = TB("#94A3B8");
                Resources["ValueFg"] = TB("#1E293B");
            }
        }

        /// <summary>
        /// Parses "#RRGGBB" hex, or a color name, into a new solid brush; text it cannot parse
        /// throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text = "تفاصيل طلب الإجازة";
                lblEmployeeLabel.Text = "الموظف";
                lblDeptLabel.Text = "القسم";
                lblCodeLabel.Text = "رقم الطلب";
                lblLeaveTypeLabel.Text = "نوع الإجازة";
                lblStartLabel.Text = "تاريخ البداية";
                lblEndLabel.Text = "تاريخ النهاية";
                lblDaysLabel.Text = "عدد الأيام";
                lblHalfDayLabel.Text = "نصف يوم";
                lblReasonLabel.Text = "السبب";
                lblDelegateLabel.Text = "الموظف البديل";
                lblContactLabel.Text = "رقم التواصل";
                lblNotesLabel.Text = "ملاحظات";
                lblRejectionLabel.Text = "سبب الرفض";
                txtApproveBtn.Text = "موافقة";
                txtRejectBtn.Text = "رفض";
                txtCloseBtn.Text = "✓ إغلاق";
            }
            else
            {
                txtTitle.Text = "Leave Request Details";
                lblEmployeeLabel.Text = "Employee";
                lblDeptLabel.Text = "Department";
                lblCodeLabel.Text = "Request Code";
                lblLeaveTypeLabel.Text = "Leave Type";
                lblStartLabel.Text = "Start Date";
                lblEndLabel.Text = "End Date";
                lblDaysLabel.Text = "Total Days";
                lblHalfDayLabel.Text = "Half Day";
                lblReasonLabel.Text = "Reason";
                lblDelegateLabel.Text = "Delegate";
                lblContactLabel.Text = "Contact";
                lblNotesLabel.Text = "Notes";
                lblRejectionLabel.Text = "Rejection Reason";
                txtApproveBtn.Text = "Approve";
                txtRejectBtn.Text = "Reject";
                txtCloseBtn.Text = "✓ Close";
            }
        }

        // طلب داخل سير الموافقات — يُعتمد/يُرفض من شاشة «الطلبات المعلقة» حسب خطوته الحالية
        private bool InWorkflow()
        {
            // Looks up the workflow record for this leave request by its code; null means the
            // request has no workflow record.
            var ap = Services.ApprovalFlow.Instance("Leave", _item.RequestCode);
            // A missing status counts as empty text, so only an explicit "Pending" blocks a direct
            // decision.
            if (ap != null && (ap["status"]?.ToString() ?? "") == "Pending")
            {
                // Returning true makes both button handlers exit without changing anything.
                Tools.msgs.Show(_language == 0 ? "هذا الطلب ضمن سير الموافقات — يُعتمد أو يُرفض من شاشة «الطلبات المعلقة» حسب خطوته الحالية" : "This request is in the approval workflow — approve or reject it from «Pending Approvals» at its current step");
                return true;
            }
            return false;
        }

        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (InWorkflow()) return;
            // The dialog receives the employee and the current delegate and phone, and the user
            // can change the delegate before confirming.
            var dlg = new Leaves.Leaves2.LeaveDelegateWindow(_language, _isDarkMode,
                _language == 0 ? "الموافقة على الطلب" : "Approve request",
                _language == 0 ? $"{_item.EmployeeName} · {_item.LeaveTypeName} · {_item.TotalDays:0.#} يوم" : $"{_item.EmployeeName} · {_item.LeaveTypeName} · {_item.TotalDays:0.#} days",
                _language == 0 ? "✓ موافقة" : "✓ Approve", _item.EmployeeId, _item.DelegateEmpId, _item.DelegatePhone);
            dlg.Owner = this;
            // If the dialog is cancelled or closed, nothing is saved and this window stays open.
            if (dlg.ShowDialog() != true) return;
            try
            {
                // A false result means the service did not approve; the user sees the "no longer
                // pending" message and ActionTaken stays false.
                if (!Services.LeaveDecision.Approve(_item, dlg.DelegateEmpId, dlg.DelegatePhone))
                { Tools.msgs.Show(_language == 0 ? "الطلب لم يعد معلقاً" : "The request is no longer pending"); return; }
                ActionTaken = true; ActionResult = "Approved";
                DialogResult = true; Close();
            }
            catch (Exception ex) { Tools.msgs.Show((_language == 0 ? "تعذّرت الموافقة: " : "Could not approve: ") + ex.Message); }
        }

        private void BtnReject_Click(object s, RoutedEventArgs e)
        {
            if (InWorkflow()) return;
            // False means no reason was confirmed, so the rejection is not attempted.
            if (!Services.LeaveDecision.AskRejectReason(this, _language, out string reason)) return;
            try
            {
                if (!Services.LeaveDecision.Reject(_item, reason))
                { Tools.msgs.Show(_language == 0 ? "الطلب لم يعد معلقاً" : "The request is no longer pending"); return; }
                // The reason follows a fixed prefix, for example "Rejected:Insufficient balance",
                // so the caller can separate the two parts.
                ActionTaken = true; ActionResult = "Rejected:" + reason;
                DialogResult = true; Close();
            }
            catch (Exception ex) { Tools.msgs.Show((_language == 0 ? "تعذّر الرفض: " : "Could not reject: ") + ex.Message); }
        }

        /// <summary>
        /// Closing this way leaves ActionTaken false and ActionResult empty.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    }
}
