/*
 * Defines data items for the approval workflow editor: a plain row for a workflow and a bindable
 * step that raises PropertyChanged from every setter. Step condition lists and extra approvers are
 * comma- or semicolon-separated code strings. Their setters turn null into an empty trimmed string
 * and also raise the derived summary property, so bound summary text refreshes whenever a list
 * changes.
 */
using Work_Hub.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Work_Hub.Organization
{
    /// <summary>مسار موافقات: صف واحد (dbId / كود / اسمان / فعّال / عرض)</summary>
    public class WorkflowItem
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";
    }

    /// <summary>خطوة في مسار موافقات: رقم الترتيب / الاسم / المعتمد / الرفض / الإرجاع</summary>
    public class StepItem : INotifyPropertyChanged
    {
        private int _stepOrder;
        /// <summary>
        /// Every setter raises the change event unconditionally, even when the value is the same.
        /// </summary>
        public int StepOrder { get => _stepOrder; set { _stepOrder = value; OnChanged(nameof(StepOrder)); } }
        private string _name = "";
        public string Name { get => _name; set { _name = value; OnChanged(nameof(Name)); } }
        /// <summary>
        /// Unlike most string properties here, ApproverKey is stored exactly as given and starts
        /// out null.
        /// </summary>
        private string _approverKey;
        public string ApproverKey { get => _approverKey; set { _approverKey = value; OnChanged(nameof(ApproverKey)); } }
        private bool _allowReject = true;
        public bool AllowReject { get => _allowReject; set { _allowReject = value; OnChanged(nameof(AllowReject)); } }
        private bool _allowReturn = true;
        public bool AllowReturn { get => _allowReturn; set { _allowReturn = value; OnChanged(nameof(AllowReturn)); } }
        private string _routes = "";
        /// <summary>
        /// Null becomes empty, but the value is not trimmed.
        /// </summary>
        public string Routes { get => _routes; set { _routes = value ?? ""; OnChanged(nameof(Routes)); } }

        // شرطيّة الخطوة: تظهر/تُخفى بحسب خصائص طلب الموظف
        private string _projects = "";
        /// <summary>
        /// Each condition setter also raises ConditionsText, because that summary is computed from
        /// these fields on every read.
        /// </summary>
        public string Projects { get => _projects; set { _projects = (value ?? "").Trim(); OnChanged(nameof(Projects)); OnChanged(nameof(ConditionsText)); } }
        private string _titles = "";
        public string Titles { get => _titles; set { _titles = (value ?? "").Trim(); OnChanged(nameof(Titles)); OnChanged(nameof(ConditionsText)); } }
        private string _grades = "";
        public string Grades { get => _grades; set { _grades = (value ?? "").Trim(); OnChanged(nameof(Grades)); OnChanged(nameof(ConditionsText)); } }
        // موظفون بعينهم (أكواد مفصولة بفواصل) — الشرط الأدقّ: يقصر الخطوة على طلب هؤلاء وحدهم
        private string _emps = "";
        public string Emps { get => _emps; set { _emps = (value ?? "").Trim(); OnChanged(nameof(Emps)); OnChanged(nameof(ConditionsText)); } }
        /// <summary>
        /// Counts non-empty pieces without trimming them, so 'P1,P2;P3' gives 3, and 'a, ,b' also
        /// gives 3 because the single-space piece is kept.
        /// </summary>
        private static int Cnt(string csv) => csv.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Length;
        /// <summary>ملخّص الشرط للعمود/الزرّ: بلا قيود = تنطبق على الجميع</summary>
        public string ConditionsText
        {
            get
            {
                // Reads App.Language on each get; 0 means Arabic.
                bool ar = App.Language == 0;
                var parts = new System.Collections.Generic.List<string>();
                if (_projects.Length > 0) parts.Add((ar ? "مشاريع " : "Projects ") + Cnt(_projects));
                if (_titles.Length > 0) parts.Add((ar ? "وظائف " : "Titles ") + Cnt(_titles));
                if (_grades.Length > 0) parts.Add((ar ? "درجات " : "Grades ") + Cnt(_grades));
                if (_emps.Length > 0) parts.Add((ar ? "موظفون " : "Employees ") + Cnt(_emps));
                // For example, projects 'P1,P2' and employees 'E9', with the other lists empty,
                // give '⚙ Projects 2 · Employees 1' in English. All lists empty give '⚙ Everyone'.
                return "⚙ " + (parts.Count == 0 ? (ar ? "الكل" : "Everyone") : string.Join(" · ", parts));
            }
        }

        // موافقون إضافيون (أكواد مفصولة بفواصل)
        private string _extra = "";
        /// <summary>
        /// Also raises ExtraText so the button label follows the list.
        /// </summary>
        public string ExtraApprovers { get => _extra; set { _extra = (value ?? "").Trim(); OnChanged(nameof(ExtraApprovers)); OnChanged(nameof(ExtraText)); } }

        /// <summary>نصّ زرّ الموافقين الإضافيين: ➕ فارغ / 👥 به موظفون</summary>
        public string ExtraText
        {
            get
            {
                if (_extra.Length == 0) return App.Language == 0 ? "➕ إضافة" : "➕ Add";
                return App.Language == 0 ? $"👥 {Cnt(_extra)} موظف" : $"👥 {Cnt(_extra)} employees";
            }
        }
        private bool _optional;
        public bool Optional { get => _optional; set { _optional = value; OnChanged(nameof(Optional)); } }
        private bool _reliever;
        public bool Reliever { get => _reliever; set { _reliever = value; OnChanged(nameof(Reliever)); } }
        private int _slaHours;
        /// <summary>
        /// Negative input is stored as 0, so -5 becomes 0.
        /// </summary>
        public int SlaHours { get => _slaHours; set { _slaHours = Math.Max(0, value); OnChanged(nameof(SlaHours)); } }
        private string _escalateTo = "";
        public string EscalateTo { get => _escalateTo; set { _escalateTo = (value ?? "").Trim(); OnChanged(nameof(EscalateTo)); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising with no listeners attached does nothing.
        /// </summary>
        private void OnChanged(string p) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
    }
}
