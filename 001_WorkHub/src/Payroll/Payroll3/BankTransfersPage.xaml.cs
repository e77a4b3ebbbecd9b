/*
 * Builds bank salary-transfer files for a chosen pay period and lets the user filter, print or
 * export the rows. The constructor checks edit rights on payroll, then fills the period,
 * department and bank lists and the saved country choice. Once the control is loaded, it applies
 * the company bank default and runs LoadData. LoadData reads one payslip per employee into
 * _allRows, and ApplyFilters narrows that list by department and transfer bank into _filteredRows.
 * That filtered list is what the grid shows and what every file builder, the CSV export and the
 * print report read, so its contents decide what leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;
using Work_Hub.Tools;
using Microsoft.Win32;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class BankTransfersPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Selects the language branch throughout: 0 picks the Arabic name columns, Arabic texts
        /// and right-to-left layout; any other value picks English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Created only when App.dbConns is non-empty, and any error while creating it is
        /// swallowed, so the field can stay null.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Every row LoadData read for the selected period, before the department and bank filters
        /// are applied; the total-count label shows its size.
        /// </summary>
        private List<BankTransferRow> _allRows = new();
        /// <summary>
        /// The subset of _allRows that passes the current filters. ApplyFilters replaces it with a
        /// new list, and the grid, statistics, file builders, CSV export and print all read it.
        /// </summary>
        private List<BankTransferRow> _filteredRows = new();
        /// <summary>
        /// Stays false while the constructor fills the combo boxes, so the selection changes made
        /// during setup do not trigger LoadData, filtering or a registry write.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER where the selected WPS country index is kept
        /// between sessions.
        /// </summary>
        private const string REG_KEY = @"SOFTWARE\WorkHub";

        public BankTransfersPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // 🔒 الصفحة دى بتتعامل مع بيانات الرواتب/التحويلات البنكية (حساسة): لازم يكون عنده صلاحية تعديل payroll
            if (!Work_Hub.Services.PermissionGate.CanEdit("payroll")) { Work_Hub.Services.PermissionGate.DenyAndClose(this, null); return; }
            // Registered before the async Loaded handler below, so button permissions are applied
            // before the data load starts.
            this.Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "payroll");
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language runs first so column headers and the "all" items carry their texts before
            // any data is bound.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCountryFromRegistry();
            LoadPeriods();
            LoadDepartments();
            LoadBanks();
            // Set only after all combos are filled. LoadPeriods selects index 0, which raises
            // CmbPeriod_Changed, but that handler does nothing until this flag is true.
            _loaded = true;

            // default التحويل اتنقل لجوّه الـ Loaded أدناه (await فور الفتح) — بدون استعلام مكرّر.
            this.Loaded += async (s, e) =>
            {
                // A failure in the default step is ignored, so LoadData still runs.
                try { await Work_Hub.Services.CompanyBankDefault.ApplyAsync(); } catch { }
                // This is the first data load; the constructor itself never calls LoadData.
                LoadData();
            };
        }

        /// <summary>
        /// Restores the country combo from the stored index. A missing value reads as "0", a value
        /// that does not parse leaves ci at 0, and an index outside the item range leaves the
        /// selection untouched.
        /// </summary>
        private void LoadCountryFromRegistry()
        {
            try
            {
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REG_KEY);
                if (key != null)
                {
                    int ci = 0;
                    // The index is stored as a string, so it is read back with ToString and
                    // TryParse.
                    int.TryParse(key.GetValue("WPSCountry", "0")?.ToString(), out ci);
                    if (ci >= 0 && ci < cmbCountry.Items.Count) cmbCountry.SelectedIndex = ci;
                    key.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves the country combo's index, not its tag, so reordering the combo's items changes
        /// which country a stored value selects.
        /// </summary>
        private void SaveCountryToRegistry()
        {
            try
            {
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REG_KEY);
                key?.SetValue("WPSCountry", cmbCountry.SelectedIndex.ToString());
                key?.Close();
            }
            catch { }
        }

        /// <summary>
        /// Only periods in Processed, Approved or Closed status are listed, newest year and month
        /// first. Each item's Tag holds the period code, which LoadData and GetPeriodYearMonth
        /// parse back to an int.
        /// </summary>
        private void LoadPeriods()
        {
            try
            {
                string pn = _language == 0 ? "aname" : "ename";
                // ISNULL falls back to the Arabic name when the English name is null.
                var dt_perds = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({pn}, aname) AS pname FROM pay_periods WHERE   period_status IN (N'Processed',N'Approved',N'Closed') ORDER BY pay_year DESC, pay_month DESC");
                foreach (DataRow r in dt_perds.Rows)
                {
                    var i = new ComboBoxItem();
                    i.Content = r["pname"]?.ToString() ?? "";
                    i.Tag = r["code"].ToString();
                    cmbPeriod.Items.Add(i);
                }
                // Selecting the newest period raises the selection event, which does nothing yet
                // because _loaded is still false.
                if (cmbPeriod.Items.Count > 0) cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Appends active departments after the items already in the combo. ApplyFilters compares
        /// each Tag's parsed code with the row's dept_id.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                string n = _language == 0 ? "aname" : "ename";
                var dt_depts = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({n}, aname) AS dname FROM departments WHERE is_active=1 ORDER BY {n}");
                foreach (DataRow r in dt_depts.Rows)
                {
                    var i = new ComboBoxItem();
                    i.Content = r["dname"]?.ToString() ?? "";
                    i.Tag = r["code"].ToString();
                    cmbDept.Items.Add(i);
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills the transfer-bank filter with active company accounts. The display name prefers
        /// short_name, then the language name, then aname. The Tag code is what ApplyFilters
        /// matches against transfer_bank_id and what GetCompanyBankInfo uses to pick the paying
        /// account.
        /// </summary>
        private void LoadBanks()
        {
            try
            {
                string n = _language == 0 ? "aname" : "ename";
                // 🔒 bank_accounts اتعيد كتابته بالكامل (أعمدة جديدة) — الاستعلامان القديمان كانا بيفشلوا صامتين
                //   فالفلتر كان فاضي كل الصفحة («كل البنوك» فقط) ويستحيل اختيار بنك فيها.
                var dt_bk = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(short_name, ISNULL({n}, aname)) AS bname FROM bank_accounts WHERE  is_active=1 ORDER BY {n}");
                foreach (DataRow r in dt_bk.Rows)
                {
                    var i = new ComboBoxItem();
                    i.Content = r["bname"]?.ToString() ?? "";
                    i.Tag = r["code"].ToString();
                    cmbBank.Items.Add(i);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the period change reloads from the database. Department and bank changes just
        /// refilter the rows already in memory, and a country change only affects the file format
        /// and the saved setting.
        /// </summary>
        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) LoadData(); }
        private void CmbCountry_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) SaveCountryToRegistry(); }
        private void CmbDept_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) ApplyFilters(); }
        private void CmbBank_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) ApplyFilters(); }

        /// <summary>
        /// Reloads _allRows for the selected period and then refilters. If no period is selected,
        /// or its tag parses to 0, it returns early and the previous rows and grid stay as they
        /// were.
        /// </summary>
        private void LoadData()
        {
            int periodCode = 0;
            if (cmbPeriod.SelectedItem is ComboBoxItem pi)
                int.TryParse(pi.Tag?.ToString(), out periodCode);
            if (periodCode == 0) return;

            try
            {
                // n and dn choose the display-name columns by language, while emp_name_en is
                // always read separately because the transfer files use it.
                string n = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string dn = _language == 0 ? "d.aname" : "d.ename";
                // The inner query numbers the non-deleted payslips of the period within each
                // employee and subsidiary pair, newest payslip_code and Id first, and the WHERE
                // keeps rn = 1, so an employee gets one row per subsidiary. Rows with a net salary
                // of zero or less are dropped. The account number uses the employee's value unless
                // it is empty, then the payslip's. The food_allowance column is read from the
                // payslip's phone_allowance, and other_income from bonus_amount. all_ded adds
                // total, loan, advance and penalty deductions, and working_days defaults to 30.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code,
                        ISNULL(e.full_name_en, ISNULL(e.full_name_ar,'')) AS emp_name_en,
                        ISNULL({n}, ISNULL(e.full_name_ar,'')) AS emp_name_display,
                        ISNULL(e.national_id,'') AS national_id,
                        ISNULL(e.passport_no,'') AS passport_no,
                        ISNULL(e.dept_id, 0) AS dept_id,
                        ISNULL({dn}, '') AS dept_name,
                        ISNULL(e.bank_short_name, ISNULL(eb.short_name, ISNULL(eb.ename,''))) AS bank_short_name,
                        ISNULL(eb.swift_code,'') AS bank_swift,
                        COALESCE(NULLIF(e.bank_account_no,''), ps.bank_account_no, '') AS bank_account_no,
                        ISNULL(e.iban, '') AS iban,
                        ISNULL(e.bank_id, 0) AS bank_id,
                        ISNULL(e.transfer_bank_id, 0) AS transfer_bank_id,
                        ISNULL(ps.net_salary, 0) AS net_salary,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.housing_allowance, 0) AS housing_allowance,
                        ISNULL(ps.transport_allowance, 0) AS transport_allowance,
                        ISNULL(ps.phone_allowance, 0) AS food_allowance,
                        ISNULL(ps.overtime_amount, 0) AS overtime_amount,
                        ISNULL(ps.bonus_amount, 0) AS other_income,
                        -- 🔴 خصم الغياب مش هنا: الأساسى فى الكشف مدفوع بأيام الحضور أصلاً ⇒ جمعه كان بيخصم الغياب مرتين فى ملف البنك
                        --    (الأساسى + البدلات + الإضافى + الدخل الآخر − الخصومات = الصافى بعد التصحيح)
                        (ISNULL(ps.total_deductions,0)+ISNULL(ps.loan_deduction,0)+ISNULL(ps.advance_deduction,0)
                        +ISNULL(ps.penalty_deduction,0)) AS all_ded,
                        ISNULL(ps.working_days, 30) AS working_days
                    -- 🔴 #71: قسيمة واحدة لكل موظف (الأحدث) — كشوف تشغيل سابق متسرّبة كانت بتطلع سطرين تحويل لنفس الموظف فى ملف WPS
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                            FROM payslips p WHERE p.pay_period_id = {periodCode} AND ISNULL(p.is_deleted, 0) = 0) ps
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN bank_accounts eb ON e.bank_id = eb.code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    WHERE ps.pay_period_id={periodCode} AND ps.rn = 1 AND ISNULL(ps.net_salary, 0) > 0
                    ORDER BY e.emp_code");

                // Cleared only after the query succeeds. If the query throws, the catch below
                // shows the message and the old rows remain.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // Text fields are trimmed and become "" when null. Numeric fields fall back to
                    // 0 on DBNull, except working_days, which falls back to 30, matching the SQL
                    // defaults.
                    _allRows.Add(new BankTransferRow
                    {
                        emp_code = (r["emp_code"]?.ToString() ?? "").Trim(),
                        emp_name_en = (r["emp_name_en"]?.ToString() ?? "").Trim(),
                        emp_name_display = (r["emp_name_display"]?.ToString() ?? "").Trim(),
                        national_id = (r["national_id"]?.ToString() ?? "").Trim(),
                        passport_no = (r["passport_no"]?.ToString() ?? "").Trim(),
                        dept_id = r["dept_id"] != DBNull.Value ? Convert.ToInt32(r["dept_id"]) : 0,
                        dept_name = (r["dept_name"]?.ToString() ?? "").Trim(),
                        bank_short_name = (r["bank_short_name"]?.ToString() ?? "").Trim(),
                        bank_swift = (r["bank_swift"]?.ToString() ?? "").Trim(),
                        bank_account_no = (r["bank_account_no"]?.ToString() ?? "").Trim(),
                        iban = (r["iban"]?.ToString() ?? "").Trim(),
                        bank_id = r["bank_id"] != DBNull.Value ? Convert.ToInt32(r["bank_id"]) : 0,
                        transfer_bank_id = r["transfer_bank_id"] != DBNull.Value ? Convert.ToInt32(r["transfer_bank_id"]) : 0,
                        net_salary = r["net_salary"] != DBNull.Value ? Convert.ToDecimal(r["net_salary"]) : 0,
                        basic_salary = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0,
                        housing_allowance = r["housing_allowance"] != DBNull.Value ? Convert.ToDecimal(r["housing_allowance"]) : 0,
                        transport_allowance = r["transport_allowance"] != DBNull.Value ? Convert.ToDecimal(r["transport_allowance"]) : 0,
                        food_allowance = r["food_allowance"] != DBNull.Value ? Convert.ToDecimal(r["food_allowance"]) : 0,
                        overtime_amount = r["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(r["overtime_amount"]) : 0,
                        other_income = r["other_income"] != DBNull.Value ? Convert.ToDecimal(r["other_income"]) : 0,
                        total_deductions = r["all_ded"] != DBNull.Value ? Convert.ToDecimal(r["all_ded"]) : 0,
                        working_days = r["working_days"] != DBNull.Value ? Convert.ToInt32(r["working_days"]) : 30,
                    });
                }

                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} تحويل" : $"Loaded {_allRows.Count} transfers", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A filter value of 0 means no filter; an item whose Tag is missing or does not parse also
        /// gives 0. The bank filter matches transfer_bank_id (the paying company account), not the
        /// employee's own bank.
        /// </summary>
        private void ApplyFilters()
        {
            int deptF = 0, bankF = 0;
            if (cmbDept.SelectedItem is ComboBoxItem di) int.TryParse(di.Tag?.ToString(), out deptF);
            if (cmbBank.SelectedItem is ComboBoxItem bi) int.TryParse(bi.Tag?.ToString(), out bankF);

            _filteredRows = _allRows.Where(r =>
                (deptF == 0 || r.dept_id == deptF) &&
                (bankF == 0 || r.transfer_bank_id == bankF)
            ).ToList();

            // Binds the new list instance; the rows themselves are not copied.
            dgMain.ItemsSource = _filteredRows;

            txtStatEmp.Text = _filteredRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatTotal.Text = _filteredRows.Sum(r => r.net_salary).ToString("N0");
            // Counts distinct non-empty employee bank names in the filtered rows, so this
            // statistic is about receiving banks, not the transfer-bank filter.
            txtStatBanks.Text = _filteredRows.Select(r => r.bank_short_name).Where(b => !string.IsNullOrEmpty(b)).Distinct().Count().ToString();
            // Average throws on an empty sequence, so the empty case shows "0" instead.
            txtStatAvg.Text = _filteredRows.Any() ? _filteredRows.Average(r => r.net_salary).ToString("N0") : "0";
            txtRecordsCount.Text = _language == 0 ? $"{_filteredRows.Count} تحويل" : $"{_filteredRows.Count} transfers";
        }

        /// <summary>
        /// Reads the paying company account. If a bank is selected in the filter, that account code
        /// is used; otherwise the first active account marked is_default is used. When no row is
        /// found or the query fails, all four values come back empty. The file builders then write
        /// empty fields.
        /// </summary>
        private (string eid, string bankName, string iban, string swift) GetCompanyBankInfo()
        {
            string eid = "", bankName = "", iban = "", swift = "";
            try
            {
                int selFilter = 0;
                if (cmbBank.SelectedItem is ComboBoxItem selItem)
                    int.TryParse(selItem.Tag?.ToString(), out selFilter);
                // TOP 1 without ORDER BY means that, if several accounts are marked default, which
                // one is returned is not fixed by this query.
                string bw = selFilter > 0 ? $"code={selFilter} " : " is_default=1 AND is_active=1";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1\r\n                    ISNULL(short_name, ISNULL(ename, aname)) AS bshort,\r\n                    ISNULL(swift_code,'') AS sw,\r\n                    ISNULL(iban,'') AS ib,\r\n                    ISNULL(employer_eid,'') AS eid\r\n                    FROM bank_accounts WHERE {bw}");
                if (dt.Rows.Count > 0)
                {
                    bankName = dt.Rows[0]["bshort"]?.ToString() ?? "";
                    swift = dt.Rows[0]["sw"]?.ToString() ?? "";
                    iban = dt.Rows[0]["ib"]?.ToString() ?? "";
                    eid = dt.Rows[0]["eid"]?.ToString() ?? "";
                }
            }
            catch { }
            return (eid, bankName, iban, swift);
        }

        /// <summary>
        /// Returns the selected period's year and month from pay_periods. With no period, no
        /// matching row or a failure, it falls back to the current year and month, so file names
        /// and dates can show the current month instead of the period's.
        /// </summary>
        private (int year, int month) GetPeriodYearMonth()
        {
            try
            {
                int pc = 0;
                if (cmbPeriod.SelectedItem is ComboBoxItem i) int.TryParse(i.Tag?.ToString(), out pc);
                if (pc > 0)
                {
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT pay_year, pay_month FROM pay_periods WHERE code={pc}");
                    if (dt.Rows.Count > 0) return (Convert.ToInt32(dt.Rows[0]["pay_year"]), Convert.ToInt32(dt.Rows[0]["pay_month"]));
                }
            }
            catch { }
            return (DateTime.Now.Year, DateTime.Now.Month);
        }

        // ✅ Build file based on country
        private void BtnGenerate_Click(object s, RoutedEventArgs e)
        {
            // The check is on the filtered rows, so a period with data but a filter that matches
            // nothing is also reported as no data.
            if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            // The country combo's Tag holds a two-letter code; with no selection or no tag, Qatar
            // is assumed.
            string cc = (cmbCountry.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "QA";

            try
            {
                var (eid, bankName, iban, swift) = GetCompanyBankInfo();
                var (pYear, pMonth) = GetPeriodYearMonth();
                // Date and time are taken once here so the Qatar file name and its header row show
                // the same creation time.
                string fileDate = DateTime.Now.ToString("yyyyMMdd");
                string fileTime = DateTime.Now.ToString("HHmm");

                // Determine file name and filter
                string filter;
                string defFile = "";
                // Only the file name and dialog filter come from this switch; the content is
                // chosen separately below, so an unknown code gets a WPS_ file name but
                // Qatar-format content.
                switch (cc)
                {
                    case "QA": defFile = $"SIF_{bankName}_{eid}_{fileDate}_{fileTime}.csv"; filter = "CSV Files (*.csv)|*.csv"; break;
                    case "SA": defFile = $"WPS_{bankName}_{pYear}{pMonth:D2}.txt"; filter = "Text Files (*.txt)|*.txt"; break;
                    case "AE": defFile = $"SIF_{bankName}_{pYear}{pMonth:D2}.sif"; filter = "SIF Files (*.sif)|*.sif"; break;
                    case "KW": defFile = $"KW_Salary_{pYear}{pMonth:D2}.csv"; filter = "CSV Files (*.csv)|*.csv"; break;
                    case "OM": defFile = $"OM_WPS_{pYear}{pMonth:D2}.csv"; filter = "CSV Files (*.csv)|*.csv"; break;
                    case "BH": defFile = $"BH_WPS_{pYear}{pMonth:D2}.csv"; filter = "CSV Files (*.csv)|*.csv"; break;
                    default: defFile = $"WPS_{fileDate}.csv"; filter = "CSV Files (*.csv)|*.csv"; break;
                }

                var sfd = new SaveFileDialog
                {
                    FileName = defFile,
                    Filter = filter,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Title = _language == 0 ? "حفظ ملف WPS" : "Save WPS File"
                };

                if (sfd.ShowDialog() == true)
                {
                    // Content is built only after the user confirms the dialog. Each builder reads
                    // the company bank and period again from the database instead of reusing the
                    // values above.
                    string content = cc switch
                    {
                        "QA" => BuildQatarSIF(fileDate, fileTime),
                        "SA" => BuildSaudiWPS(),
                        "AE" => BuildUAESIF(),
                        "KW" => BuildKuwaitCSV(),
                        "OM" => BuildOmanCSV(),
                        "BH" => BuildBahrainCSV(),
                        _ => BuildQatarSIF(fileDate, fileTime)
                    };

                    // Encoding.UTF8 writes a byte-order mark at the start of the file.
                    File.WriteAllText(sfd.FileName, content, Encoding.UTF8);
                    UpdateStatus(_language == 0 ? $"✅ تم إنشاء الملف: {sfd.FileName}" : $"✅ File created: {sfd.FileName}", true);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ✅ QATAR SIF (CSV with header row + detail rows)
        private string BuildQatarSIF(string fileDate, string fileTime)
        {
            // Header totals cover only the filtered rows, so a department or bank filter changes
            // Total Salaries and Total Records.
            var (eid, bankName, iban, swift) = GetCompanyBankInfo();
            var (pYear, pMonth) = GetPeriodYearMonth();
            decimal totalSalary = _filteredRows.Sum(r => r.net_salary);
            int totalRecords = _filteredRows.Count;

            var sb = new StringBuilder();

            // Header Row
            sb.AppendLine("Employer EID,File Creation Date,File Creation Time,Payer EID,Payer QID,Payer Bank Short Name,Payer IBAN,Salary Year and Month,Total Salaries,Total Records,SIF Version,,,,,,,,,,,");
            // The header line repeats eid as both Employer and Payer EID, leaves Payer QID blank,
            // and writes the salary month as year plus a two-digit month. For year 2024 and month
            // 3, for example, that is 202403. The trailing commas pad the row to the column count
            // of the detail header.
            sb.AppendLine($"{eid},{fileDate},{fileTime},{eid},,{bankName},{iban},{pYear}{pMonth:D2},{totalSalary:F0},{totalRecords},1,,,,,,,,,,,");

            // Column Headers
            sb.AppendLine("Record Sequence,Employee QID,Employee Visa ID,Employee Name,Employee Bank Short Name,Employee Account,Salary Frequency,Number of Working Days,Net Salary,Basic Salary,Extra hours,Extra Income,Deductions,Payment Type,Notes / Comments,Housing Allowance,Food Allowance,Transportation Allowance,Over Time Allowance,Deduction Reason Code,Extra Field 1,Extra Field 2");

            // Detail Rows
            for (int i = 0; i < _filteredRows.Count; i++)
            {
                // Amounts use F0 (no decimals). The Employee Account column takes the IBAN, the
                // sequence starts at 1, and the frequency is fixed to M.
                var r = _filteredRows[i];
                // Set to 4 when the row has any deductions, otherwise 0.
                int deductionCode = r.total_deductions > 0 ? 4 : 0;
                sb.AppendLine($"{i + 1},{r.national_id},,{r.emp_name_en},{r.bank_short_name},{r.iban},M,{r.working_days},{r.net_salary:F0},{r.basic_salary:F0},0,{r.other_income:F0},{r.total_deductions:F0},{r.payment_type},,{r.housing_allowance:F0},{r.food_allowance:F0},{r.transport_allowance:F0},{r.overtime_amount:F0},{deductionCode},,");
            }

            return sb.ToString();
        }

        // ✅ SAUDI WPS (Tab-separated text)
        private string BuildSaudiWPS()
        {
            // Fields are tab-separated, and every amount goes through SaudiWpsAmount.
            var (eid, bankName, iban, swift) = GetCompanyBankInfo();
            var (pYear, pMonth) = GetPeriodYearMonth();
            // The value date is the last day of the period's month, from DaysInMonth, so leap-year
            // February gives the 29th.
            string valueDate = new DateTime(pYear, pMonth, DateTime.DaysInMonth(pYear, pMonth)).ToString("yyyyMMdd");
            decimal totalSalary = _filteredRows.Sum(r => r.net_salary);

            // Get commercial registration of the default bank account
            string molId = "";
            try
            {
                // The MOL establishment id always comes from the default account, even when
                // another bank is selected in the filter and used for the other header fields.
                var dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 ISNULL(commercial_reg,'') AS cr FROM bank_accounts WHERE  is_default=1 AND is_active=1");
                if (dt.Rows.Count > 0) molId = dt.Rows[0]["cr"]?.ToString() ?? "";
            }
            catch { }

            var sb = new StringBuilder();
            // Header
            sb.AppendLine($"DEST-ID\tESTB-ID\tBANK-ACC\t32A-CCY\t32A-VAL\t32A-AMT\tD-DATE\tFILE-REF\tFILE-REJCDE\tMOL-ESTBID");
            // FILE-REF is "WPS", then the value date, then the row count padded with D4. With 37
            // rows the reference ends in 0037. A count above 9999 gets more digits.
            sb.AppendLine($"{bankName}\t{eid}\t{iban}\tSAR\t{valueDate}\t{SaudiWpsAmount(totalSalary)}\t{valueDate}\tWPS{valueDate}{_filteredRows.Count:D4}\t\t{molId}");

            // Columns
            sb.AppendLine("32B-AMT\t59-ACC\t59-NAME\t57-BANK\t70-DET\tRET-CODE\tMOL-BAS\tMOL-HAL\tMOL-OEA\tMOL-DED\tMOL-ID\tTRN-REF\tTRN-STATUS\tTRN-DATE");

            // Detail Rows
            foreach (var r in _filteredRows)
            {
                // Housing and basic have their own columns, so only overtime, other income,
                // transport and food are summed here.
                decimal totalAllow = r.overtime_amount + r.other_income + r.transport_allowance + r.food_allowance;
                sb.AppendLine($"{SaudiWpsAmount(r.net_salary)}\t{r.iban}\t{r.emp_name_en}\t{r.bank_short_name}\tSalary\t\t{SaudiWpsAmount(r.basic_salary)}\t{SaudiWpsAmount(r.housing_allowance)}\t{SaudiWpsAmount(totalAllow)}\t{SaudiWpsAmount(r.total_deductions)}\t{r.national_id}\t\t\t");
            }
            sb.AppendLine("-"); // End marker

            return sb.ToString();
        }

        // ✅ UAE SIF (CSV: EDR + SCR records)
        private string BuildUAESIF()
        {
            // Per-employee EDR lines come first, followed by one SCR summary line whose count and
            // total cover the filtered rows.
            var (eid, bankName, iban, swift) = GetCompanyBankInfo();
            var (pYear, pMonth) = GetPeriodYearMonth();
            string startDate = $"{pYear}-{pMonth:D2}-01";
            string endDate = $"{pYear}-{pMonth:D2}-{DateTime.DaysInMonth(pYear, pMonth):D2}";
            decimal totalSalary = _filteredRows.Sum(r => r.net_salary);

            // First 9 characters of the company bank SWIFT code
            string sEid = swift.Length >= 9 ? swift.Substring(0, 9) : swift;

            // Creation date
            string creationDate = DateTime.Now.ToString("yyyy-MM-dd");
            string creationTime = DateTime.Now.ToString("HHmm");

            var sb = new StringBuilder();

            // EDR Records (one per employee)
            foreach (var r in _filteredRows)
            {
                // The national id is left-padded with zeros to 15 characters. "784123" becomes
                // "000000000784123"; an id longer than 15 is left unchanged.
                string empVisa = r.national_id.PadLeft(15, '0');
                // The EDR line has period start and end, working days, fixed salary = net,
                // variable pay = overtime plus other income (two decimals), and a trailing 0 in
                // the last field.
                sb.AppendLine($"EDR,{empVisa},{sEid},{r.iban},{startDate},{endDate},{r.working_days},{r.net_salary:F2},{r.overtime_amount + r.other_income:F2},0");
            }

            // SCR Record (one at end)
            string paddedEid = eid.PadLeft(13, '0');
            // The eid is padded to 13 digits with zeros, and the salary month is written month
            // then year, so month 3 of 2024 gives 032024.
            sb.AppendLine($"SCR,{paddedEid},{sEid},{creationDate},{creationTime},{pMonth:D2}{pYear},{_filteredRows.Count},{totalSalary:F2},AED,Payroll-{pYear}-{pMonth:D2}");

            return sb.ToString();
        }

        // ✅ KUWAIT CSV
        private string BuildKuwaitCSV()
        {
            var (pYear, pMonth) = GetPeriodYearMonth();
            // The salary date is the last day of the period's month, written year-month-day.
            string effDate = $"{pYear}-{pMonth:D2}-{DateTime.DaysInMonth(pYear, pMonth):D2}";

            var sb = new StringBuilder();
            sb.AppendLine("Account No. / IBAN,Employee Name,Civil ID,Salary Amount,Bank ID,Bank Name,Salary Date,Remarks");

            foreach (var r in _filteredRows)
            {
                // The Bank ID column is left empty, and the amount has no decimals.
                sb.AppendLine($"{r.iban},{r.emp_name_en},{r.national_id},{r.net_salary:F0},,{r.bank_short_name},{effDate},Salary {pYear}-{pMonth:D2}");
            }

            return sb.ToString();
        }

        // ✅ OMAN CSV
        private string BuildOmanCSV()
        {
            var (pYear, pMonth) = GetPeriodYearMonth();

            var sb = new StringBuilder();
            sb.AppendLine("Employee ID,Employee Name,Bank SWIFT / Code,IBAN / Account No.,Salary Month,Working Days,Basic Salary,Housing Allowance,Other Earnings,Deductions,Net Salary,Narration");

            foreach (var r in _filteredRows)
            {
                // Same earnings split as the Saudi file: everything except basic and housing goes
                // into Other Earnings.
                decimal otherIncome = r.overtime_amount + r.other_income + r.transport_allowance + r.food_allowance;
                sb.AppendLine($"{r.national_id},{r.emp_name_en},{r.bank_swift},{r.iban},{pYear}-{pMonth:D2},{r.working_days},{r.basic_salary:F0},{r.housing_allowance:F0},{otherIncome:F0},{r.total_deductions:F0},{r.net_salary:F0},Salary {pYear}-{pMonth:D2}");
            }

            return sb.ToString();
        }

        // ✅ BAHRAIN CSV
        private string BuildBahrainCSV()
        {
            var (pYear, pMonth) = GetPeriodYearMonth();

            var sb = new StringBuilder();
            sb.AppendLine("CPR / ID,Employee Name,LMRA / Work Permit No.,IBAN / Account No.,Bank / Agent Code,Pay Month,Working Days,Basic Salary,Housing Allowance,Other Earnings,Deductions,Net Salary,Comments");

            foreach (var r in _filteredRows)
            {
                decimal otherIncome = r.overtime_amount + r.other_income + r.transport_allowance + r.food_allowance;
                // The work-permit column and the comments column are left empty, and the Bank /
                // Agent Code column takes the employee bank's SWIFT.
                sb.AppendLine($"{r.national_id},{r.emp_name_en},,{r.iban},{r.bank_swift},{pYear}-{pMonth:D2},{r.working_days},{r.basic_salary:F0},{r.housing_allowance:F0},{otherIncome:F0},{r.total_deductions:F0},{r.net_salary:F0},");
            }

            return sb.ToString();
        }

        // ✅ CSV Export
        private void BtnExportCSV_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The CSV is written straight to a fixed Desktop path without a dialog, so a
                // second export on the same day overwrites the first.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                var sb = new StringBuilder();
                sb.AppendLine("Code,Employee,National ID,Department,Bank,IBAN,Basic,Net Salary");
                foreach (var r in _filteredRows)
                    sb.AppendLine($"{r.emp_code},\"{r.emp_name_en}\",{r.national_id},\"{r.dept_name}\",{r.bank_short_name},{r.iban},{r.basic_salary},{r.net_salary}");

                string fp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"BankTransfers_{DateTime.Now:yyyyMMdd}.csv");
                File.WriteAllText(fp, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + fp : "✅ Exported: " + fp, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ✅ Print
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Print passes its data through App's static report fields, which
                // PrintPreviewWindow reads. So the reset and fill steps below must finish before
                // the window is created.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStatEmp.Text}: {txtStatEmp.Text} | {lblStatTotal.Text}: {txtStatTotal.Text} | {lblStatBanks.Text}: {txtStatBanks.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears widths and headers for columns 1–7 and resets columns 8–26 and the
                // secondary arrays, so values from an earlier report do not show through.
                for (int i = 1; i <= 7; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 7; i++) App.rep_cols_h[i] = 0;
                for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "1";
                // Relative widths of the seven printed columns; the name column is the widest at 6
                // and IBAN next at 4.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2;
                // Headers are copied from the grid columns, so the report follows the current
                // language.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colNationalId.Header?.ToString() ?? "";
                App.rep_cols[4] = colDept.Header?.ToString() ?? "";
                App.rep_cols[5] = colBankName.Header?.ToString() ?? "";
                App.rep_cols[6] = colIBAN.Header?.ToString() ?? "";
                App.rep_cols[7] = colAmount.Header?.ToString() ?? "";
                // Each array has one spare slot past the data rows. Only data1–data7 are filled;
                // the rest are allocated empty so the preview finds arrays of the same length.
                int rc = _filteredRows.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    App.data1[i] = _filteredRows[i].emp_code;
                    App.data2[i] = _filteredRows[i].emp_name_display;
                    App.data3[i] = _filteredRows[i].national_id;
                    App.data4[i] = _filteredRows[i].dept_name;
                    App.data5[i] = _filteredRows[i].bank_short_name;
                    App.data6[i] = _filteredRows[i].iban;
                    // The net amount is printed with two decimals, unlike the whole-number amounts
                    // in most transfer files.
                    App.data7[i] = _filteredRows[i].net_salary.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text;
                var pw = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new BankTransfersHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Minimising only collapses the control; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise it
            // detaches itself from the hosting ContentControl.
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows the message as a toast and in the status bar, with one indicator color for success
        /// and another for failure. A failing toast is ignored, so the status bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brush resources held on this control, which the XAML presumably reads through
        /// dynamic references. Items.Refresh then makes the grid rows pick up the new row and text
        /// brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#0C4A6E"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex color string; an invalid string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label, button, column header and hint in one language. It runs once in the
        /// constructor, so changing App.Language later does not update this page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التحويلات البنكية WPS"; txtPageSubtitle.Text = "إنشاء ملف WPS للتحويلات البنكية — قطر / السعودية / الإمارات / الكويت / عُمان / البحرين";
                lblPeriod.Text = "📅 الفترة:"; lblCountry.Text = "🌍 الدولة:"; lblDept.Text = "🏢 القسم:"; lblBank.Text = "🏦 بنك التحويل:";
                deptAll.Content = "كل الأقسام"; bankAll.Content = "كل البنوك";
                txtGenerateBtn.Text = "إنشاء ملف WPS"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير CSV";
                lblStatEmp.Text = "الموظفين"; lblStatTotal.Text = "إجمالي التحويلات"; lblStatBanks.Text = "بنوك الموظفين"; lblStatAvg.Text = "متوسط التحويل";
                lblGridTitle.Text = "قائمة التحويلات";
                colEmpCode.Header = "كود"; colEmpName.Header = "الموظف"; colNationalId.Header = "رقم الهوية";
                colDept.Header = "القسم"; colBankName.Header = "بنك الموظف"; colIBAN.Header = "IBAN"; colBasic.Header = "الأساسي"; colAmount.Header = "الصافي";
                txtStatus.Text = "جاهز"; txtHint.Text = "💡 اختر الفترة وبنك التحويل ← 'إنشاء ملف WPS' | بنك التحويل = بنك الشركة | بنك الموظف = بنك الاستلام";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Bank Transfers WPS"; txtPageSubtitle.Text = "Generate WPS salary file — Qatar / Saudi / UAE / Kuwait / Oman / Bahrain";
                lblPeriod.Text = "📅 Period:"; lblCountry.Text = "🌍 Country:"; lblDept.Text = "🏢 Dept:"; lblBank.Text = "🏦 Transfer Bank:";
                deptAll.Content = "All Depts"; bankAll.Content = "All Banks";
                txtGenerateBtn.Text = "Generate WPS"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export CSV";
                lblStatEmp.Text = "Employees"; lblStatTotal.Text = "Total Transfers"; lblStatBanks.Text = "Emp Banks"; lblStatAvg.Text = "Average";
                lblGridTitle.Text = "Transfers List";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colNationalId.Header = "National ID";
                colDept.Header = "Dept"; colBankName.Header = "Emp Bank"; colIBAN.Header = "IBAN"; colBasic.Header = "Basic"; colAmount.Header = "Net";
                txtStatus.Text = "Ready"; txtHint.Text = "💡 Select period & transfer bank → 'Generate WPS' | Transfer Bank = company | Emp Bank = receiving";
            }
        }

        // ✅ Helper for Saudi: money x1000 as 15-digit string
        internal static string SaudiWpsAmount(decimal amt) => ((long)(amt * 1000)).ToString("D15");
    }
}
