/*
 * Shows a dialog for adding or editing one row of project_manpower_plan for a given project code.
 * The constructor sets language and theme, fills the job-title list, hides the salary card when
 * amounts are hidden, and loads the row into the fields when an edit id above zero is passed.
 * Saving checks add or edit permission, validates the inputs and builds SQL text with
 * invariant-culture numbers and quote-doubled strings. It then runs an UPDATE keyed by the loaded
 * position code, or an INSERT with a generated code. After either write it re-reads the row for
 * the sync service when one exists, then closes with DialogResult true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects3
{
    public partial class ManpowerPlanWindow : Window
    {
        /// <summary>
        /// _language 0 selects the Arabic texts and name column, and any other value selects
        /// English; _editId 0 means a new row, while a positive value is the Id read by LoadRecord.
        /// </summary>
        private int _language, _editId;
        private bool _isDarkMode;
        private string _projectCode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws, and every
        /// sync step in BtnSave_Click is then skipped.
        /// </summary>
        private SyncService? _syncService;

        public ManpowerPlanWindow(string projectCode, int editId = 0, int language = 0)
        {
            InitializeComponent();
            _projectCode = projectCode;
            _editId = editId;
            _language = language;
            _isDarkMode = App.IsDarkMode;

            // A failure here is swallowed so the dialog still opens and saves without sync
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Job titles must be loaded before LoadRecord runs, because LoadRecord selects the
            // saved job title by searching these combo items.
            LoadJobTitles();

            // Collapses the grandparent element of the salary label, which holds the salary and
            // allowance inputs, so budget amounts are not shown; the save path still reads and
            // writes those text boxes.
            if (Services.PermissionGate.HideAmounts)
            {
                if (LogicalTreeHelper.GetParent(lblSalary) is FrameworkElement pnl)
                    if (LogicalTreeHelper.GetParent(pnl) is FrameworkElement card)
                        card.Visibility = Visibility.Collapsed;
            }

            if (_editId > 0) LoadRecord();
            // Permissions are applied on Loaded, after the visual tree exists; the last argument
            // tells the gate whether the form is in edit mode.
            Loaded += (s, e) => Services.PermissionGate.ApplyToForm(this, "projects", _editId > 0);
        }

        /// <summary>
        /// Fills cmbJobTitle with a leading placeholder tagged "0", then one item per job_titles
        /// row tagged with its code, and selects the placeholder. Any query error is swallowed and
        /// leaves the list partly filled or empty.
        /// </summary>
        private void LoadJobTitles()
        {
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                // For English, titles with no ename fall back to aname through ISNULL; the list is
                // sorted by the language's name column.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS jname FROM job_titles   ORDER BY {nameCol}");
                cmbJobTitle.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— اختر —" : "— Select —", Tag = "0" });
                foreach (DataRow r in dt.Rows)
                    cmbJobTitle.Items.Add(new ComboBoxItem { Content = r["jname"]?.ToString() ?? "", Tag = r["code"].ToString() });
                cmbJobTitle.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Position code of the row being edited, set by LoadRecord; the UPDATE and the sync lookup
        /// both match on it rather than on _editId, so it stays empty when no row was loaded.
        /// </summary>
        private string _editPositionCode = "";

        /// <summary>
        /// Reads the row by Id into the inputs. Missing values fall back to headcount 1 and salary
        /// or allowances 0, and the whole load stops silently on zero rows or any error.
        /// </summary>
        private void LoadRecord()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_plan WHERE Id={_editId}");
                if (dt.Rows.Count == 0) return;
                var r = dt.Rows[0];
                _editPositionCode = r["position_code"]?.ToString() ?? "";
                txtDesc.Text = r["position_desc"]?.ToString() ?? "";
                txtHeadcount.Text = (r["headcount"] != DBNull.Value ? Convert.ToInt32(r["headcount"]) : 1).ToString();
                // "F0" shows salary and allowances as whole numbers, for example 2500.40 appears
                // as 2500.
                txtSalary.Text = (r["budgeted_salary"] != DBNull.Value ? Convert.ToDecimal(r["budgeted_salary"]) : 0).ToString("F0");
                txtAllowances.Text = (r["budgeted_allowances"] != DBNull.Value ? Convert.ToDecimal(r["budgeted_allowances"]) : 0).ToString("F0");
                txtNotes.Text = r["notes"]?.ToString() ?? "";
                // The four contract and overtime columns are checked with Columns.Contains, so
                // tables without them load with defaults; "0.##" shows at most two decimals, for
                // example 12.50 appears as 12.5 and 10.00 as 10.
                try
                {
                    txtNormalOt.Text = r.Table.Columns.Contains("budgeted_normal_ot") && r["budgeted_normal_ot"] != DBNull.Value ? Convert.ToDecimal(r["budgeted_normal_ot"]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "0";
                    txtHolidayOt.Text = r.Table.Columns.Contains("budgeted_holiday_ot") && r["budgeted_holiday_ot"] != DBNull.Value ? Convert.ToDecimal(r["budgeted_holiday_ot"]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "0";
                    txtContractHours.Text = r.Table.Columns.Contains("contract_daily_hours") && r["contract_daily_hours"] != DBNull.Value ? Convert.ToDecimal(r["contract_daily_hours"]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
                    txtContractDays.Text = r.Table.Columns.Contains("contract_work_days") && r["contract_work_days"] != DBNull.Value ? Convert.ToInt32(r["contract_work_days"]).ToString() : "";
                }
                catch { }
                // The stored job_title_id is compared as text with each item's Tag; when nothing
                // matches, the placeholder set by LoadJobTitles stays selected.
                int jtId = r["job_title_id"] != DBNull.Value ? Convert.ToInt32(r["job_title_id"]) : 0;
                for (int i = 0; i < cmbJobTitle.Items.Count; i++)
                    if (cmbJobTitle.Items[i] is ComboBoxItem ci && ci.Tag?.ToString() == jtId.ToString()) { cmbJobTitle.SelectedIndex = i; break; }
                // The saved priority text is matched against item Tags; a null column value gives
                // the string "" here rather than "Normal".
                string pri = r["priority"]?.ToString() ?? "Normal";
                for (int i = 0; i < cmbPriority.Items.Count; i++)
                    if (cmbPriority.Items[i] is ComboBoxItem ci && ci.Tag?.ToString() == pri) { cmbPriority.SelectedIndex = i; break; }
            }
            catch { }
        }

        /// <summary>
        /// Validates, writes and tracks the record, then closes with DialogResult true; any
        /// exception from the writes is shown in a message and the dialog stays open.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit mode needs the edit right and add mode needs the add right on "projects".
            if (_editId > 0 ? !Services.PermissionGate.CanEdit("projects") : !Services.PermissionGate.CanAdd("projects"))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string desc = txtDesc.Text?.Trim() ?? "";
                if (string.IsNullOrEmpty(desc)) { msgs.Show(_language == 0 ? "أدخل الوصف الوظيفي" : "Enter position description"); return; }
                // Headcount must parse as a whole number of at least 1, so "0", "-2" or "1.5" are
                // rejected.
                if (!int.TryParse(txtHeadcount.Text?.Trim(), out int hc) || hc < 1) { msgs.Show(_language == 0 ? "أدخل العدد المطلوب (1 على الأقل)" : "Enter headcount (min 1)"); return; }
                // Salary and allowances parse with the current culture, and unparseable text
                // becomes 0; for example 3000 and 500 give a budgeted_total of 3500.
                decimal.TryParse(txtSalary.Text?.Trim(), out decimal salary);
                decimal.TryParse(txtAllowances.Text?.Trim(), out decimal allow);
                decimal total = salary + allow;
                // Overtime values parse with the invariant culture, so "12.5" is read the same on
                // any machine; unparseable text becomes 0 and negatives are clamped to 0.
                decimal.TryParse(txtNormalOt.Text?.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal normalOt);
                if (normalOt < 0) normalOt = 0;
                decimal.TryParse(txtHolidayOt.Text?.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal holidayOt);
                if (holidayOt < 0) holidayOt = 0;
                string normalOtSql = normalOt.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string holidayOtSql = holidayOt.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // Empty contract fields stay as the literal NULL so the columns are cleared;
                // filled fields must pass the range checks below or the save stops with a message.
                string contractHoursSql = "NULL";
                string contractDaysSql = "NULL";
                string chText = txtContractHours.Text?.Trim() ?? "";
                string cdText = txtContractDays.Text?.Trim() ?? "";
                if (chText.Length > 0)
                {
                    // Any value above 0 up to 24 is accepted, for example 8.5; "0", "25" or "abc"
                    // are rejected.
                    if (!decimal.TryParse(chText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal chVal) || chVal <= 0 || chVal > 24)
                    { msgs.Show(_language == 0 ? "الساعات المعتمدة يجب أن تكون بين 1 و24" : "Contract hours must be between 1 and 24"); return; }
                    contractHoursSql = chVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                if (cdText.Length > 0)
                {
                    if (!int.TryParse(cdText, out int cdVal) || cdVal < 1 || cdVal > 7)
                    { msgs.Show(_language == 0 ? "أيام العمل يجب أن تكون بين 1 و7" : "Work days must be between 1 and 7"); return; }
                    contractDaysSql = cdVal.ToString();
                }

                int jtId = 0;
                // The placeholder item, or a Tag that is not a number, leaves jtId at 0.
                if (cmbJobTitle.SelectedItem is ComboBoxItem jci) int.TryParse(jci.Tag?.ToString(), out jtId);
                string pri = "Normal";
                if (cmbPriority.SelectedItem is ComboBoxItem pci) pri = pci.Tag?.ToString() ?? "Normal";
                // Single quotes are doubled so each text can sit inside an N'...' SQL literal, for
                // example O'Neil becomes O''Neil.
                string notes = txtNotes.Text?.Trim().Replace("'", "''") ?? "";
                string descEsc = desc.Replace("'", "''");
                string priEsc = pri.Replace("'", "''");
                string projectCodeEsc = (_projectCode ?? "").Replace("'", "''");
                string posCodeEsc = _editPositionCode.Replace("'", "''");
                int _cmpId = App.CompanyId;

                if (_editId > 0)
                {
                    // Numbers are written with the invariant culture so the SQL always uses a dot
                    // as the decimal separator, whatever the user's locale.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_plan SET position_desc=N'{descEsc}', job_title_id={jtId}, headcount={hc},
                        budgeted_salary={salary.ToString(System.Globalization.CultureInfo.InvariantCulture)}, budgeted_allowances={allow.ToString(System.Globalization.CultureInfo.InvariantCulture)}, budgeted_total={total.ToString(System.Globalization.CultureInfo.InvariantCulture)}, priority=N'{priEsc}', notes=N'{notes}',
                        contract_daily_hours={contractHoursSql}, contract_work_days={contractDaysSql}, budgeted_normal_ot={normalOtSql}, budgeted_holiday_ot={holidayOtSql},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE position_code = N'{posCodeEsc}'");

                    if (_syncService != null)
                    {
                        // Re-reads the saved row so the sync record holds the values the database
                        // now stores, with the position code passed as the key object.
                        var dtU = DatabaseHelper.ExecuteQuery("SELECT * FROM project_manpower_plan WHERE position_code = N'" + posCodeEsc + "'");
                        if (dtU != null && dtU.Rows.Count > 0) { var rowU = dtU.Rows[0]; int recIdU = Convert.ToInt32(rowU["Id"]);
                            _syncService.TrackUpdate("project_manpower_plan", recIdU, new { position_code = rowU["position_code"] }, new {
                                project_code = rowU["project_code"], position_code = rowU["position_code"], job_title_id = rowU["job_title_id"], position_desc = rowU["position_desc"], headcount = rowU["headcount"], budgeted_salary = rowU["budgeted_salary"], budgeted_allowances = rowU["budgeted_allowances"], budgeted_total = rowU["budgeted_total"], priority = rowU["priority"], required_from = rowU["required_from"], required_to = rowU["required_to"], status = rowU["status"], notes = rowU["notes"],
                        contract_daily_hours = rowU.Table.Columns.Contains("contract_daily_hours") ? rowU["contract_daily_hours"] : (object)DBNull.Value,
                        contract_work_days = rowU.Table.Columns.Contains("contract_work_days") ? rowU["contract_work_days"] : (object)DBNull.Value,
                                budgeted_normal_ot = rowU.Table.Columns.Contains("budgeted_normal_ot") ? rowU["budgeted_normal_ot"] : (object)DBNull.Value,
                                budgeted_holiday_ot = rowU.Table.Columns.Contains("budgeted_holiday_ot") ? rowU["budgeted_holiday_ot"] : (object)DBNull.Value,
                                is_deleted = rowU["is_deleted"], company_id = rowU["company_id"]
                            }); } }
                }
                else
                {
                    // The INSERT text carries an @code placeholder; GenerateSequentialCode is
                    // given the table, the column, the "PMP-" prefix and 4, and the code it
                    // returns is used below to find the new row. New rows start with status Open,
                    // and both created_by and Iding take App.UserCode.
                    string newPosCode = DatabaseHelper.GenerateSequentialCode("project_manpower_plan", "position_code", "PMP-", 4, $@"
                        INSERT INTO project_manpower_plan (project_code, position_code, job_title_id, position_desc, headcount,
                            budgeted_salary, budgeted_allowances, budgeted_total, priority, status, notes, contract_daily_hours, contract_work_days, budgeted_normal_ot, budgeted_holiday_ot, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{projectCodeEsc}', @code, {jtId}, N'{descEsc}', {hc}, {salary.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {allow.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {total.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{priEsc}', N'Open', N'{notes}', {contractHoursSql}, {contractDaysSql}, {normalOtSql}, {holidayOtSql},
                            {_cmpId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        var dtI = DatabaseHelper.ExecuteQuery("SELECT * FROM project_manpower_plan WHERE position_code = N'" + newPosCode + "'");
                        if (dtI != null && dtI.Rows.Count > 0) { var rowI = dtI.Rows[0]; int recIdI = Convert.ToInt32(rowI["Id"]);
                            // Optional columns missing from the table are sent as DBNull so the
                            // tracked object always has the same shape as in the update path.
                            _syncService.TrackInsert("project_manpower_plan", recIdI, new {
                                project_code = rowI["project_code"], position_code = rowI["position_code"], job_title_id = rowI["job_title_id"], position_desc = rowI["position_desc"], headcount = rowI["headcount"], budgeted_salary = rowI["budgeted_salary"], budgeted_allowances = rowI["budgeted_allowances"], budgeted_total = rowI["budgeted_total"], priority = rowI["priority"], required_from = rowI["required_from"], required_to = rowI["required_to"], status = rowI["status"], notes = rowI["notes"],
                        contract_daily_hours = rowI.Table.Columns.Contains("contract_daily_hours") ? rowI["contract_daily_hours"] : (object)DBNull.Value,
                        contract_work_days = rowI.Table.Columns.Contains("contract_work_days") ? rowI["contract_work_days"] : (object)DBNull.Value,
                                budgeted_normal_ot = rowI.Table.Columns.Contains("budgeted_normal_ot") ? rowI["budgeted_normal_ot"] : (object)DBNull.Value,
                                budgeted_holiday_ot = rowI.Table.Columns.Contains("budgeted_holiday_ot") ? rowI["budgeted_holiday_ot"] : (object)DBNull.Value,
                                is_deleted = rowI["is_deleted"], company_id = rowI["company_id"]
                            }); } }
                }
                DialogResult = true; Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Closes without saving; DialogResult false tells the caller nothing changed.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// Replaces the window-level brush resources, so controls that refer to these keys change
        /// colour; it is public so the theme can also be switched after the window is open.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0"); Resources["InputBgBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["LabelBrush"] = TB("#475569");
                Resources["ValueBrush"] = TB("#1E293B"); Resources["InputBgBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
        }
        /// <summary>
        /// ColorConverter throws on text it cannot read as a colour, so only valid colour strings
        /// may be passed.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic turns the whole window right-to-left; other languages use left-to-right.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The title depends on _editId, which the constructor sets before calling this method.
            txtTitle.Text = _editId > 0 ? (ar ? "تعديل وظيفة" : "Edit Position") : (ar ? "إضافة وظيفة" : "Add Position");
            txtSubtitle.Text = ar ? $"المشروع: {_projectCode}" : $"Project: {_projectCode}";
            lblDesc.Text = ar ? "الوصف الوظيفي *" : "Position Description *";
            lblJobTitle.Text = ar ? "المسمى الوظيفي" : "Job Title";
            lblHeadcount.Text = ar ? "العدد المطلوب *" : "Headcount *";
            lblPriority.Text = ar ? "الأولوية" : "Priority";
            lblSalary.Text = ar ? "الراتب التقديري *" : "Budget Salary *";
            lblAllowances.Text = ar ? "البدلات التقديرية" : "Budget Allowances";
            lblNormalOt.Text = ar ? "الإضافي العادي التقديري (شهرياً)" : "Budget normal OT (monthly)";
            lblHolidayOt.Text = ar ? "إضافي العطلات التقديري (شهرياً)" : "Budget holiday OT (monthly)";
            lblContractHours.Text = ar ? "الساعات المعتمدة يومياً" : "Contract hours / day";
            lblContractDays.Text = ar ? "أيام العمل أسبوعياً" : "Work days / week";
            lblContractHint.Text = ar
                ? "ما يزيد عن الساعات المعتمدة يُسجَّل إضافياً معلَّقاً حتى يوافق عليه المدير المباشر. اتركه فارغاً لعدم التطبيق."
                : "Hours above the contract hours are recorded as pending overtime until the direct manager approves them. Leave empty to not apply.";
            lblNotes.Text = ar ? "ملاحظات" : "Notes";
            btnSave.Content = ar ? "💾 حفظ" : "💾 Save";
            btnCancel.Content = ar ? "إلغاء" : "Cancel";
        }
    }
}
