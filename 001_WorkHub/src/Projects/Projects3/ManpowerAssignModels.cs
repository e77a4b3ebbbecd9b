using System;

namespace Work_Hub.Projects.Projects3
{
    /// <summary>
    /// A selectable employee option: the employee code and its display text.
    /// </summary>
    public class EmpOption
    {
        public string Code { get; set; } = "";
        public string Display { get; set; } = "";
    }

    /// <summary>
    /// One budgeted slot + the employee assigned to it.
    /// </summary>
    public class ManpowerAssignRow : System.ComponentModel.INotifyPropertyChanged
    {
        private decimal _actual_salary, _actual_allowances;
        private decimal? _own_hours;    // this employee's own hours; null = follow the position's hours
        private bool _is_selected;       // the "+/−" checkbox in the grid

        /// <summary>Normal day for double-shift OT extraction: a 10h day is 8 normal + 2 OT.</summary>
        public static decimal NormalHours = 8m;

        /// <summary>True when the texts are shown in Arabic.</summary>
        public static bool Ar = true;

        // ── binding-safe string fields + bool-backed combos ──
        private string _emp_name = "", _emp_code = "", _start_date = "";
        // Sites are MULTI per slot (primavera manpower locations, hub_manpower_slot_sites)
        // and independent of the slot's project — the row just carries the codes; the
        // matcher/display live at the page level (unified source: the manpower plan).
        public System.Collections.Generic.HashSet<int> site_codes { get; set; } = new();
        public bool has_sites => site_codes.Count > 0;
        private string _location_name = "";
        public string plan_jt { get; set; } = "";
        private string _emp_jt = "", _actual_position = "";

        public int Id { get; set; }
        public string plan_code { get; set; } = "";
        public int slot_no { get; set; }
        public string position_desc { get; set; } = "";
        public decimal budgeted_total { get; set; }

        /// <summary>
        /// Null is stored as "", so the Length checks elsewhere never meet null.
        /// </summary>
        public string emp_name { get => _emp_name; set { _emp_name = value ?? ""; OnP(nameof(emp_name)); } }
        /// <summary>
        /// The position-related properties read _emp_code, so they are raised here as well as by
        /// SetActualPosition.
        /// </summary>
        public string emp_code { get => _emp_code; set { _emp_code = value ?? ""; OnP(nameof(emp_code)); OnP(nameof(actual_position)); OnP(nameof(position_mismatch)); OnP(nameof(actual_position_tip)); } }

        // ── EDITABLE actual cost (salary + allowances) → recomputes variance live ──
        // plan = per-employee expected (= budget when fully staffed);
        // actual = salary + allowances, driven by the employee's salary IncreaseHistory.
        public decimal actual_salary { get => _actual_salary; set { _actual_salary = value; OnP(nameof(actual_salary)); OnP(nameof(actual_total)); OnP(nameof(variance_display)); } }
        public decimal actual_allowances { get => _actual_allowances; set { _actual_allowances = value; OnP(nameof(actual_allowances)); OnP(nameof(actual_total)); OnP(nameof(variance_display)); } }
        public decimal actual_total => _actual_salary + _actual_allowances;
        /// <summary>
        /// Budget 5000 and actual 5500 give -500, which means the slot is over budget.
        /// </summary>
        public decimal variance => budgeted_total - actual_total;            // negative = over

        /// <summary>
        /// Negative variances use accounting parentheses under the current culture's N0 format, so
        /// -1500 shows as "(1,500)" in an English culture.
        /// </summary>
        public string variance_display => variance >= 0 ? variance.ToString("N0") : $"({Math.Abs(variance):N0})";

        public string start_date { get => _start_date; set { _start_date = value ?? ""; OnP(nameof(start_date)); } }
        public int location_code { get; set; }
        public string location_name { get => _location_name; set { _location_name = value ?? ""; OnP(nameof(location_name)); } }

        /// <summary>The position's hours (primavera manpower.hours), display-only.</summary>
        public decimal? plan_hours { get; set; }

        /// <summary>THIS employee's own hours (employee_manpower_hr — the employee's
        /// own hours override the position's). Null = no own value: screens fall back
        /// to the position hours, and eff_hours shows that.</summary>
        public decimal? own_hours
        {
            get => _own_hours;
            // Every property derived from own_hours is raised here. A new dependent property must
            // be added to this list or the grid will show a stale value.
            set { _own_hours = value; OnP(nameof(own_hours)); OnP(nameof(has_own_hours)); OnP(nameof(eff_hours)); OnP(nameof(hours_text)); OnP(nameof(ot_hours)); OnP(nameof(ot_text)); OnP(nameof(hours_tip)); }
        }

        public bool has_own_hours => _own_hours.HasValue;

        /// <summary>The hours the screens use: own hours, else this position's plan hours.</summary>
        public decimal? eff_hours => _own_hours ?? plan_hours;

        /// <summary>Double-shift OT: the hours above the normal day (zero when the day
        /// is no longer than that). Null when no hours are known.</summary>
        public decimal? ot_hours
        {
            get
            {
                var h = this.eff_hours;
                // NormalHours is static and shared by every row. With the default 8, a 10h day
                // gives 2 OT and a 6h day gives 0, never a negative value.
                return h is null ? null : Math.Max(0m, h.Value - NormalHours);
            }
        }

        public string ot_text
            => ot_hours is decimal v
                ? v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)
                : "";

        public bool hours_invalid { get; set; }   // last hours entry failed to parse — shows the red border

        /// <summary>Editable: blank = no own hours (follow the
        /// position's), a value that coincides with the position's rule = no own
        /// hours either (nothing to store beside what's already on the position).</summary>
        public string hours_text
        {
            // With no own hours this shows the position's hours, so the cell is never blank while
            // a plan value exists. The "0.##" format shows 9.50 as "9.5".
            get => eff_hours is decimal h ? h.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
            set
            {
                // A comma becomes the decimal point so that "9,5" parses as 9.5 under the
                // invariant culture. Blank input clears the override.
                var t = (value ?? "").Trim().Replace(',', '.');
                if (t.Length == 0) { own_hours = null; return; }
                // Only values above 0 and at most 24 are accepted, so "0" and "25" are both
                // rejected. After the comma swap there are no group separators left, so "1,5"
                // means 1.5.
                if (!decimal.TryParse(t, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d)
                    || d <= 0m || d > 24m)
                {
                    // On a rejected entry own_hours stays unchanged. Only the red-border flag is
                    // set.
                    hours_invalid = true;
                    // Re-raising hours_text makes the cell re-read the getter and show the last
                    // valid value instead of the rejected text.
                    OnP(nameof(hours_text));   // revert the grid cell too, past OnEditEnded
                    return;
                }
                // Rounding happens before the plan comparison, so "10.004" counts as equal to a
                // plan of 10 and is not stored.
                d = Math.Round(d, 2);
                // Typing the position's own value stores nothing, so the row keeps following the
                // position if its hours change later. With plan 10, typing "10" or "10.00" clears
                // own_hours, while typing "9.5" stores 9.5.
                own_hours = (plan_hours is decimal p && p == d) ? null : (decimal?)d;
            }
        }

        public string hours_tip
            => !has_own_hours
                ? (plan_hours is decimal p
                    ? (Ar ? $"ساعات الوظيفة من «تخطيط العمالة» — اكتب قيمة لتخصيص ساعات هذا الموظف"
                          : $"Position hours from «Manpower Planning» — type a value to set this employee's own hours")
                    : (Ar ? "لا ساعات معتمدة — اكتب ساعات هذا الموظف يومياً"
                          : "No contract hours — type this employee's daily hours"))
                : (Ar ? $"ساعات هذا الموظف{(plan_hours is decimal pp ? $" (ساعات الوظيفة {pp:0.##})" : "")} — امسح القيمة ليتبع ساعات الوظيفة"
                      : $"This employee's hours{(plan_hours is decimal pe ? $" (position hours {pe:0.##})" : "")} — clear the value to follow the position");

        /// <summary>The employee's ACTUAL current job title (empDet.JT → desc) — shown
        /// next to the planned position to spot who fills which slot; tinted red on a mismatch.</summary>
        public string actual_position => !string.IsNullOrEmpty(_emp_code) ? (_actual_position.Length > 0 ? _actual_position : (Ar ? "غير محدد" : "Not set")) : "";

        /// <summary>Called from the page once fill computes the fresh JT + its Arabic name.</summary>
        public void SetActualPosition(string jtId, string jtName)
        {
            // Both values are trimmed and null becomes "". An empty name then shows as "not set"
            // instead of producing a mismatch.
            _emp_jt = (jtId ?? "").Trim();
            _actual_position = (jtName ?? "").Trim();
            OnP(nameof(actual_position)); OnP(nameof(position_mismatch)); OnP(nameof(actual_position_tip));
        }

        /// <summary>True when the employee's current job title differs from the planned position.
        /// Same JT ID = no mismatch (that one comparison is authoritative); otherwise a loose
        /// containment match covers near-works when the JT lookup missed.</summary>
        public bool position_mismatch
        {
            get
            {
                // With no employee, or no title in the employee's file, no mismatch is reported.
                // The tip explains that case instead.
                if (string.IsNullOrEmpty(_emp_code) || _actual_position.Length == 0) return false;
                // Matching JT IDs settle the question. Different or missing IDs do not prove a
                // mismatch, so the description checks below still run.
                if (_emp_jt.Length > 0 && plan_jt.Length > 0
                    && string.Equals(_emp_jt, plan_jt, StringComparison.OrdinalIgnoreCase)) return false;
                var planned = position_desc ?? "";
                if (string.Equals(planned, _actual_position, StringComparison.OrdinalIgnoreCase)) return false;
                // Containment only applies when both texts have at least 3 characters, so very
                // short titles cannot match almost anything. For example, "Engineer" and "Site
                // Engineer" count as a match.
                if (_actual_position.Length >= 3 && planned.Length >= 3
                    && (planned.IndexOf(_actual_position, StringComparison.OrdinalIgnoreCase) >= 0
                        || _actual_position.IndexOf(planned, StringComparison.OrdinalIgnoreCase) >= 0)) return false;
                return true;
            }
        }

        public string actual_position_tip
            => !string.IsNullOrEmpty(_emp_code)
                ? (_actual_position.Length == 0 ? (Ar ? "لم يُحدَّد المسمى الوظيفى فى ملف الموظف" : "No job title in the employee's file")
                   : position_mismatch ? (Ar ? $"خانة «{position_desc}» يشغلها موظف مسماه «{_actual_position}»" : $"«{position_desc}» slot filled by a «{_actual_position}»") : (Ar ? "مطابق للوظيفة المعتمدة" : "Matches the budgeted position"))
                : "";   // no employee yet — no opinion

        private string _status_display = "";
        public string status_display { get => _status_display; set { _status_display = value; OnP(nameof(status_display)); } }   // "Vacant" or employee Status — carries the tone
        private System.Windows.Media.SolidColorBrush _status_bg = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush status_bg { get => _status_bg; set { _status_bg = value; OnP(nameof(status_bg)); } }
        public string status { get; set; } = "";   // employee Status — drives the closed-employee warning on Save
        private System.Windows.Media.SolidColorBrush _status_fg = System.Windows.Media.Brushes.White;
        public System.Windows.Media.SolidColorBrush status_fg { get => _status_fg; set { _status_fg = value; OnP(nameof(status_fg)); } }

        /// <summary>Can this row still be selected for a move? Only an active employee
        /// that already has an assignment — vacant slots and inactive staff are left out.</summary>
        public bool can_select => Id > 0 && !string.IsNullOrEmpty(_emp_code) && status == "Active";

        public bool is_selected { get => _is_selected; set { _is_selected = value; OnP(nameof(is_selected)); } }

        /// <summary>Re-evaluate after a row is added (new rows start blank).</summary>
        public void RaiseSelectable() => OnP(nameof(can_select));

        public System.Windows.Media.SolidColorBrush variance_brush { get; set; } = System.Windows.Media.Brushes.Gray;   // kept for compat; row tint is the single cue now

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}
