/*
 * Holds display rows for leave requests and calendar leaves. LeaveRequestItem carries the stored
 * request fields and the current approval step, and it derives its display text and colours from
 * Status, the Wf fields and App.Language each time they are read. Only IsSelected raises
 * PropertyChanged. The other properties, including the derived ones, send no notification when
 * their inputs change, so a binding shows new values only after it reads them again.
 * CalendarLeaveItem is a plain holder with non-nullable dates and a default colour.
 */
using System;
using System.ComponentModel;
using Work_Hub.Helpers;

namespace Work_Hub.Leaves.Leaves2
{
    /// <summary>A leave request row (leave_requests) in the leave pages, the calendar and the decision service.</summary>
    public class LeaveRequestItem : INotifyPropertyChanged
    {
        public int RequestId { get; set; }
        public string RequestCode { get; set; } = "";
        public string EmployeeId { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string EmployeeCode { get; set; } = "";
        public string DepartmentName { get; set; } = "";
        public string SubsidiaryId { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public string LeaveTypeId { get; set; } = "";
        public string LeaveTypeName { get; set; } = "";
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal TotalDays { get; set; }
        public bool IsHalfDay { get; set; }
        public string HalfDayPeriod { get; set; } = "";
        public string Reason { get; set; } = "";
        public string ContactDuringLeave { get; set; } = "";
        public string DelegateEmpId { get; set; } = "";
        public string DelegateName { get; set; } = "";
        public string DelegatePhone { get; set; } = "";
        public string AttachmentPath { get; set; } = "";
        /// <summary>
        /// A new item starts as "Pending". That is the one status for which WfPendingWith returns
        /// text.
        /// </summary>
        public string Status { get; set; } = "Pending";
        public string RejectionReason { get; set; } = "";
        public string Notes { get; set; } = "";
        public DateTime? RequestDate { get; set; }

        // approval workflow (request_instances): request code, current step, its approvers and the path
        public string WfCode { get; set; } = "";
        public string WfStep { get; set; } = "";
        public string WfApprover { get; set; } = "";
        public string WfApproverName { get; set; } = "";
        public string WfPath { get; set; } = "";
        /// <summary>
        /// Shows the step name, followed by the approver's name when one is known.
        /// </summary>
        public string WfDisplay => WfApproverName.Length > 0 ? $"{WfStep} — {WfApproverName}" : WfStep;
        /// <summary>
        /// Empty for every status except Pending. Otherwise it gives the approver's name, or falls
        /// back to the step name when no approver name is set.
        /// </summary>
        public string WfPendingWith => Status != "Pending" ? "" : (WfApproverName.Length > 0 ? WfApproverName : WfStep);

        /// <summary>The employee number as the company shows it (code or ee_no).</summary>
        public string EmployeeShown => EmpNoDisplay.Display(EmployeeCode.Length > 0 ? EmployeeCode : EmployeeId);

        private bool _isSelected;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change, so a selection checkbox in a list can stay in sync.
        /// </summary>
        public bool IsSelected { get => _isSelected; set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); } }

        /// <summary>
        /// Language 0 gives the Arabic labels and any other value gives English. An unknown status
        /// is shown as its raw text.
        /// </summary>
        public string StatusText => App.Language == 0
            ? Status switch { "Pending" => "⏳ معلق", "Approved" => "✅ معتمد", "Rejected" => "❌ مرفوض", "Draft" => "📝 مسودة", "Cancelled" => "🚫 ملغى", "Taken" => "✔ مأخوذة", _ => Status }
            : Status switch { "Pending" => "⏳ Pending", "Approved" => "✅ Approved", "Rejected" => "❌ Rejected", "Draft" => "📝 Draft", "Cancelled" => "🚫 Cancelled", "Taken" => "✔ Taken", _ => Status };

        /// <summary>
        /// Pending has no case of its own: it and any unknown status fall to the amber default.
        /// </summary>
        public string StatusColor => Status switch
        {
            "Approved" => "#22C55E", "Rejected" => "#EF4444", "Draft" => "#94A3B8",
            "Cancelled" => "#64748B", "Taken" => "#3B82F6", _ => "#F59E0B"
        };

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>A leave shown on the leave calendar.</summary>
    public class CalendarLeaveItem
    {
        public int RequestId { get; set; }
        public string RequestCode { get; set; } = "";
        public string EmployeeId { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string DepartmentName { get; set; } = "";
        public string LeaveTypeId { get; set; } = "";
        public string LeaveTypeName { get; set; } = "";
        /// <summary>
        /// The purple default is used unless the loader supplies the leave type's own colour.
        /// </summary>
        public string LeaveTypeColor { get; set; } = "#8B5CF6";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal TotalDays { get; set; }
        public string Status { get; set; } = "";
        public string Reason { get; set; } = "";
    }
}
