/*
 * Checks whether a lookup value may be deleted and builds a grid delete button. CanDelete calls
 * Usage, which looks up the table's targets in Refs. Each target becomes a set of concrete tables
 * through TablesWith, which reads the column catalogue on first use and keeps it in a static
 * field. Usage then counts the live matching rows in each of those tables. CanDelete labels the
 * counts from Names in the language that App.Language selects. AddDeleteColumn hands the clicked
 * row to the caller's callback, and IsDeleteColumn finds that column again by its sort path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// Referential-integrity guard for lookup/master tables (leave types, job titles,
    /// departments, job grades, cities, ...).
    ///
    /// Before a value may be deleted, the guard counts how many records in each
    /// referencing table still use it. Values are compared as trimmed text, and
    /// soft-deleted rows are not counted. If any records use the value, the guard
    /// refuses with a clear message that lists where it is used. The count runs as
    /// one @k-parameterised query per referencing table, and only the non-zero
    /// results are reported.
    ///
    /// Caching: the column catalogue is read once from INFORMATION_SCHEMA and cached
    /// statically.
    ///
    /// Grids get a delete column that is not bound to any property. It carries a plain
    /// template button, and the row is taken from the button's DataContext when it is
    /// clicked.
    /// </summary>
    public static class DeleteGuard
    {
        /// <summary>
        /// Sort-path tag that marks the delete column. It is set as SortMemberPath only so that
        /// IsDeleteColumn can recognise the column later; no row property is read through it.
        /// </summary>
        private const string Marker = "__wh_delete__";

        // column name -> tables that carry it, read once from INFORMATION_SCHEMA.
        private static Dictionary<string, List<string>> _colTables;

        /// <summary>
        /// Name-pattern filter for tables that must never block a delete. The name is lower-cased
        /// first, so "Employee_Activity_Log" and "TMP_import" are both skipped.
        /// </summary>
        static bool Ignored(string t)
        {
            t = t.ToLowerInvariant();
            return t.StartsWith("sync") || t.EndsWith("_log") || t.Contains("activity_log")
                || t.Contains("audit") || t.Contains("_bak") || t.Contains("snapshot")
                || t.StartsWith("deleted_") || t.StartsWith("tmp_") || t.StartsWith("temp_");
        }

        /// <summary>
        /// Loads the catalogue lazily the first time any caller needs it. Every later call is then
        /// served from memory, including calls for columns that no table has, which get a new empty
        /// list.
        /// </summary>
        static List<string> TablesWith(string col)
        {
            if (_colTables == null)
            {
                // The keys are column names compared without case, so lookups for "Dept_ID" and
                // "dept_id" find the same list.
                _colTables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // The join with TABLES keeps only base tables, so views are never counted.
                    // Only the table name is stored, without the schema, so same-named tables from
                    // different schemas land in one list.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                        "SELECT c.TABLE_NAME, c.COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS c\n" +
                        "                        JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_NAME = c.TABLE_NAME AND t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_TYPE = 'BASE TABLE'").Rows)
                    {
                        string c = r["COLUMN_NAME"]?.ToString() ?? "";
                        string tbl = r["TABLE_NAME"]?.ToString() ?? "";
                        // Groups the rows by column name. A column found in three tables ends up
                        // as one key with a three-entry list.
                        if (!_colTables.TryGetValue(c, out var l)) _colTables[c] = l = new List<string>();
                        l.Add(tbl);
                    }
                }
                catch { _colTables = null; return new List<string>(); }
            }
            // This returns the cached list itself, not a copy. Callers here only filter it, so it
            // is never changed after loading.
            return _colTables.TryGetValue(col, out var x) ? x : new List<string>();
        }

        /// <summary>
        /// Used to decide whether the soft-delete filter applies to a table. It reuses the
        /// catalogue, so no extra query runs.
        /// </summary>
        static bool HasCol(string table, string col)
        {
            return TablesWith(col).Any(t => t.Equals(table, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Every table that still references <paramref name="table"/> by this key/alias/value,
        /// with the number of rows found. Tables with no matching rows are omitted.
        /// </summary>
        public static List<(string table, int rows)> Usage(string table, object key, string alt = null)
        {
            // Counts are keyed by table name without case, so two targets that resolve to the same
            // table add up under one entry.
            var hits = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // A table with no Refs entry has nothing to check, so the result is empty and
            // CanDelete allows the delete.
            if (!Refs.TryGetValue(table, out var targets)) return new List<(string, int)>();
            string kk = Convert.ToString(key, CultureInfo.InvariantCulture) ?? "";

            foreach (string tgt in targets)
            {
                // "overtime_entries.ot_type@alt" loses its four-character suffix and becomes
                // "overtime_entries.ot_type". It is then compared with the alt argument instead of
                // the key.
                bool usesAlt = tgt.EndsWith("@alt");
                string rt = usesAlt ? tgt.Substring(0, tgt.Length - 4) : tgt;
                string vv = usesAlt ? (alt ?? "") : kk;
                // An empty comparison value is skipped, so a missing alt argument never matches
                // blank cells in the referencing column.
                if (vv.Length == 0) continue;

                string col;
                IEnumerable<string> refTables;
                int dot = rt.IndexOf('.');
                // "training*.category_id" gives prefix "training" and column "category_id",
                // matching every training table except the one being deleted from.
                // "job_titles.job_grade_code" matches only job_titles. An explicit table may equal
                // the deleted table itself, as with departments.parent_dept_code.
                if (dot > 0)
                {
                    string tp = rt.Substring(0, dot);
                    col = rt.Substring(dot + 1);
                    refTables = tp.EndsWith("*")
                        ? TablesWith(col).Where(t => t.StartsWith(tp.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                                                  && !t.Equals(table, StringComparison.OrdinalIgnoreCase))
                        : TablesWith(col).Where(t => t.Equals(tp, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    // A bare column name means any base table that has that column, except the
                    // table being deleted from, since that table's own rows carry the key.
                    col = rt;
                    refTables = TablesWith(col).Where(t => !t.Equals(table, StringComparison.OrdinalIgnoreCase));
                }

                // The Ignored filter is applied, and duplicates are removed, before any query
                // runs.
                foreach (string rt2 in refTables.Where(t => !Ignored(t)).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                {
                    try
                    {
                        // Soft-deleted dependants are gone for the user, so they do not count.
                        string sd = HasCol(rt2, "is_deleted")
                            ? " AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')" : "";
                        // Table and column names come from Refs and the catalogue and are put into
                        // the SQL in brackets. The value is passed as @k, and both sides are
                        // trimmed, so " 5" matches "5".
                        var dt = DatabaseHelper.ExecuteQuery(
                            $"SELECT COUNT(*) AS cnt FROM [{rt2}] WHERE LTRIM(RTRIM(CONVERT(NVARCHAR(200), [{col}]))) = @k{sd}",
                            new SqlParameter("@k", vv.Trim()));
                        // COUNT(*) always returns one row; the row check only guards against an
                        // empty result.
                        int c = dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 0;
                        // Counts for the same table add up. For example, 3 rows through dept_id
                        // and 2 through department_id in one table are reported as 5.
                        if (c > 0) hits[rt2] = (hits.TryGetValue(rt2, out var x) ? x : 0) + c;
                    }
                    catch { }
                }
            }
            // Sorting by count, largest first, means the six lines CanDelete shows are the
            // heaviest users.
            return hits.Select(h => (h.Key, h.Value)).OrderByDescending(h => h.Value).ToList();
        }

        /// <summary>
        /// Returns true when nothing else uses the record and the delete may proceed;
        /// otherwise shows a blocking dialog and returns false.
        /// </summary>
        public static bool CanDelete(string table, object key, string alt = null)
        {
            List<(string table, int rows)> used;
            // If Usage throws, the guard allows the delete instead of blocking it.
            try { used = Usage(table, key, alt); }
            catch { return true; }
            if (used.Count == 0) return true;

            // Language 0 selects the Arabic message and labels; any other value selects English.
            bool ar = App.Language == 0;
            // Tables without a Names entry are shown by their raw table name.
            string Nm((string t, int r) u) => Names.TryGetValue(u.t, out var p) ? (ar ? p.ar : p.en) : u.t;
            // Only the first six tables are listed. N0 formats the count with the current
            // culture's group separator, for example 1,250.
            var lines = used.Take(6).Select(u => ar ? $"• {Nm(u)}: {u.rows:N0} سجل" : $"• {Nm(u)}: {u.rows:N0} record(s)");
            Tools.msgs.Show(ar
                ? "❌ لا يمكن حذف هذا البيان لأنه مستخدم فى:\n" + string.Join("\n", lines) + "\n\nعدّل هذه السجلات أولاً أو اترك البيان كما هو."
                : "❌ This record cannot be deleted because it is used in:\n" + string.Join("\n", lines) + "\n\nChange those records first, or keep this record.");
            return false;
        }

        /// <summary>
        /// Adds a dedicated delete column. Deliberately not bound to any property so
        /// the grid framework can never attach real bindings to the cell.
        /// </summary>
        public static DataGridTemplateColumn AddDeleteColumn(DataGrid dg, Action<object> onDelete)
        {
            bool ar = App.Language == 0;
            // The button is described by a factory, so WPF creates a new instance for each row's
            // cell from this one definition.
            var btn = new FrameworkElementFactory(typeof(Button));
            btn.SetValue(ContentControl.ContentProperty, "🗑\uFE0F");
            btn.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            btn.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            btn.SetValue(Control.PaddingProperty, new Thickness(0));
            btn.SetValue(Control.FontSizeProperty, 14.0);
            btn.SetValue(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand);
            btn.SetValue(FrameworkElement.ToolTipProperty, ar ? "حذف السطر (Shift+Delete)" : "Delete row (Shift+Delete)");
            // The button cannot take focus, so clicking it does not pull keyboard focus into the
            // cell.
            btn.SetValue(UIElement.FocusableProperty, false);
            // Resolve the row at click time from the button's DataContext; the new-item
            // placeholder and disconnected items are ignored.
            btn.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (!(s is FrameworkElement fe)) return;
                object item = fe.DataContext;
                if (item == null || item == CollectionView.NewItemPlaceholder || item.GetType().Name == "NamedObject") return;
                // Marking the click as handled stops it from bubbling further up to the grid.
                e.Handled = true;
                // Any open edit is cancelled before the callback runs, so the row is not left in
                // edit mode while it is deleted. Any error while cancelling is ignored.
                try { if (dg.IsInEditMode()) dg.CancelEdit(); } catch { }
                // The callback gets the row's data item. Checking with CanDelete and removing the
                // row are left to the caller.
                onDelete(item);
            }));
            // The column is read-only and cannot be resized, sorted or reordered. Its only tie to
            // data is the marker sort path.
            var col = new DataGridTemplateColumn
            {
                Header = "",
                Width = new DataGridLength(46),
                IsReadOnly = true,
                CanUserResize = false,
                CanUserSort = false,
                CanUserReorder = false,
                SortMemberPath = Marker,
                CellTemplate = new DataTemplate { VisualTree = btn },
            };
            // The column is added at the end of the grid's current columns.
            dg.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// Any column whose SortMemberPath equals the marker counts as a delete column, whoever
        /// created it.
        /// </summary>
        public static bool IsDeleteColumn(DataGridColumn col) => col.SortMemberPath == Marker;

        /// <summary>
        /// Finds the current cell's container through the Parent of its content and reports whether
        /// that cell is editing. Without a current cell, or on any exception, it returns false.
        /// </summary>
        static bool IsInEditMode(this DataGrid dg)
        {
            try
            {
                return dg.CurrentCell.Column != null
                    && dg.CurrentCell.Item != null
                    && dg.CurrentCell.Column.GetCellContent(dg.CurrentCell.Item)?.Parent is DataGridCell c
                    && c.IsEditing;
            }
            catch { return false; }
        }

        /// <summary>
        /// Referenced table -> columns that point at its key. A "table.column" target limits
        /// the column to that table, a "prefix*.column" target to tables with that prefix,
        /// and a target ending in "@alt" is compared with the alternate value instead of the key.
        /// Values are compared as text.
        /// </summary>
        static readonly Dictionary<string, string[]> Refs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["leave_types"] = new[] { "leave_type_id", "leave_type_code" },
            ["departments"] = new[] { "dept_id", "department_id", "departments.parent_dept_code" },
            ["job_titles"] = new[] { "job_title_id" },
            ["job_grades"] = new[] { "job_grade_id", "grade_id", "job_titles.job_grade_code" },
            ["qualifications"] = new[] { "qualification_id" },
            ["skills"] = new[] { "skill_id" },
            ["certifications"] = new[] { "cert_id", "certification_id" },
            ["nationalities"] = new[] { "nationality_id" },
            ["countries"] = new[] { "country_id", "cities.country_code" },
            ["marital_status"] = new[] { "marital_status_id" },
            ["blood_types"] = new[] { "blood_type_id" },
            ["job_categories"] = new[] { "job_category_id" },
            ["employment_types"] = new[] { "employment_type_id" },
            ["training_categories"] = new[] { "training_category_id", "training_categories.parent_cat_id", "training*.category_id" },
            ["training_types"] = new[] { "training_type_id" },
            ["kpi_categories"] = new[] { "kpi_category_id", "kpi*.category_id" },
            ["cities"] = new[] { "city_id" },
            ["attendance_devices"] = new[] { "device_id" },
            ["overtime_rules"] = new[] { "overtime_entries.ot_type@alt" },
            ["work_locations"] = new[] { "work_location_id", "location_id", "check_in_location_id", "check_out_location_id" },
            ["work_schedules"] = new[] { "schedule_id" },
            ["work_shifts"] = new[] { "shift_id", "work_shift_id" },
            ["project_categories"] = new[] { "projects.category_id" },
            ["project_statuses"] = new[] { "projects.status_id" },
            ["task_priorities"] = new[] { "project_tasks.priority_id" },
            ["engineer_roles"] = new[] { "project_engineers.role_code" },
            ["measurement_units"] = new[] { "site_daily_labor.unit_code", "site_work_progress.unit_code", "pricing_materials.unit_code", "pricing_boq.unit_code" },
            ["site_inspection_types"] = new[] { "site_inspection_requests.inspection_type" },
            ["site_obstacle_categories"] = new[] { "site_obstacles.category_code" },
            ["site_meeting_types"] = new[] { "site_meetings.meeting_type" },
            ["site_weather_types"] = new[] { "site_daily_reports.weather_code" },
            ["site_equipment_statuses"] = new[] { "site_daily_equipment.status_code" },
            ["cost_categories"] = new[] { "cost_budget_items.category_code", "cost_actuals.category_code", "cost_commitments.category_code" },
            ["pricing_categories"] = new[] { "pricing_materials.category_code", "pricing_boq.category_code" },
            ["schedule_activity_types"] = new[] { "schedule_activities.activity_type" },
            ["projects"] = new[] {
                "project_manpower_assign.project_code", "project_manpower_assign.transfer_to_project",
                "project_team.project_id", "work_locations.project_code",
                "employee_extra_sites.project_code", "site_daily_labor.project_code", "project_tasks.project_id"
            },
            ["allowance_types"] = new[] { "employee_allowances.allowance_type_id" },
            ["deduction_types"] = new[] { "employee_deductions.deduction_type_id" },
            ["salary_structure"] = new[] { "employee_salaries.salary_structure_id" },
            ["bank_accounts"] = new[] { "employees.transfer_bank_id", "employee_salaries.bank_id" },
            ["currencies"] = new[] { "employees.currency_code", "employee_salaries.currency_code", "project_receipt_vouchers.currency_code", "payslips.currency_code" },
        };

        // Human-readable table labels for the message.
        static readonly Dictionary<string, (string ar, string en)> Names = new Dictionary<string, (string ar, string en)>(StringComparer.OrdinalIgnoreCase)
        {
            // The keys are referencing table names as Usage reports them, and they are matched
            // without case. The Arabic label is shown when App.Language is 0, otherwise the
            // English one.
            ["employees"] = ("ملفات الموظفين", "Employee files"),
            ["leave_requests"] = ("طلبات الإجازات", "Leave requests"),
            ["leave_history"] = ("سجل الإجازات", "Leave history"),
            ["leave_balances"] = ("أرصدة الإجازات", "Leave balances"),
            ["employee_leave_info"] = ("بيانات إجازات الموظفين", "Employee leave info"),
            ["daily_attendance"] = ("سجلات الحضور", "Attendance records"),
            ["overtime_entries"] = ("سجلات الإضافى", "Overtime entries"),
            ["attendance_devices"] = ("أجهزة البصمة", "Attendance devices"),
            ["work_schedules"] = ("جداول الدوام", "Work schedules"),
            ["work_locations"] = ("مواقع العمل", "Work locations"),
            ["cities"] = ("المدن", "Cities"),
            ["job_titles"] = ("المسميات الوظيفية", "Job titles"),
            ["departments"] = ("الأقسام (أقسام فرعية)", "Departments (sub-departments)"),
            ["project_manpower_plan"] = ("خطة العمالة للمشاريع", "Project manpower plan"),
            ["project_manpower_assign"] = ("تسكين العمالة", "Manpower assignment"),
            ["payslips"] = ("قسائم الرواتب", "Payslips"),
            ["job_postings"] = ("إعلانات التوظيف", "Job postings"),
            ["applicants"] = ("المتقدمون", "Applicants"),
            ["projects"] = ("المشاريع", "Projects"),
            ["project_tasks"] = ("مهام المشاريع", "Project tasks"),
            ["project_team"] = ("فريق المشروع", "Project team"),
            ["employee_extra_sites"] = ("المواقع الإضافية للموظفين", "Employee extra sites"),
            ["project_engineers"] = ("مهندسو المشاريع", "Project engineers"),
            ["site_daily_labor"] = ("العمالة اليومية", "Daily labor"),
            ["site_work_progress"] = ("تقدم الأعمال", "Work progress"),
            ["site_daily_reports"] = ("التقارير اليومية", "Daily reports"),
            ["site_daily_equipment"] = ("المعدات اليومية", "Daily equipment"),
            ["site_inspection_requests"] = ("طلبات الفحص", "Inspection requests"),
            ["site_obstacles"] = ("العوائق والتأخيرات", "Obstacles and delays"),
            ["site_meetings"] = ("محاضر الموقع", "Site meetings"),
            ["pricing_materials"] = ("قاعدة المواد", "Materials database"),
            ["pricing_boq"] = ("بنود جدول الكميات", "BOQ items"),
            ["cost_budget_items"] = ("بنود الميزانية", "Budget items"),
            ["cost_actuals"] = ("التكاليف الفعلية", "Actual costs"),
            ["cost_commitments"] = ("الالتزامات", "Commitments"),
            ["schedule_activities"] = ("أنشطة البرنامج الزمني", "Schedule activities"),
            ["employee_allowances"] = ("بدلات الموظفين", "Employee allowances"),
            ["employee_deductions"] = ("خصومات الموظفين", "Employee deductions"),
            ["employee_salaries"] = ("رواتب الموظفين", "Employee salaries"),
            ["project_receipt_vouchers"] = ("سندات القبض", "Receipt vouchers"),
        };
    }
}
