/*
 * Builds the blank Excel import template, reads one OpenXml sheet row straight into a
 * ProcessedEmployee and inserts it, and inserts AI-cleaned batches while keeping each inserted
 * employee's raw row for a later routing pass. It also adds missing employee columns and the
 * leave-info table, caches table column names for building INSERTs, turns values into SQL
 * literals, and updates the page's log, counters, progress bar, theme and language. The counters
 * _totalRows, _importedRows, _skippedRows, _errors and _newLookups are shared with the rest of the
 * page and shown by UpdateStats. EnsureEmployeesSchema clears the _empCols and _lookupCols caches,
 * so column checks made after it see any newly added columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;
using XRow = DocumentFormat.OpenXml.Spreadsheet.Row;
using XCell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using XSst = DocumentFormat.OpenXml.Spreadsheet.SharedStringTable;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>القالب، المعالجة المباشرة للصف، والأدوات المشتركة لشاشة استيراد الموظفين.</summary>
    public partial class ImportEmployeesPage : UserControl, IThemeable
    {
        // أعمدة القالب الرسمي بالترتيب — نفس مفاتيح الـ AI (workhub.import_batch) والأعمدة الموجّهة للوحدات الأخرى
        private static readonly string[] TemplateColumns =
        {
            "ee_no", "full_name_ar", "full_name_en", "gender", "birth_date", "nationality", "marital_status", "blood_type", "religion",
            "national_id", "national_id_expiry", "passport_no", "passport_issue_date", "passport_expiry", "visa_no", "sponsor_code",
            "eid_wps", "profession_qid", "health_card_no", "health_card_expiry", "insurance", "exit_permit",
            "phone", "mobile", "email", "address", "country", "city",
            "department", "subsidiary", "job_title", "job_grade", "qualification", "manager_emp_code", "work_location",
            "hire_date", "contract_type", "contract_start", "contract_end", "labor_contract_type", "emp_status",
            "basic_salary", "currency_code", "payment_method", "allow_housing", "allow_transport", "allow_food", "allow_incentive",
            "allow_mobile", "allow_fixed_ot", "allow_nature_duty", "allow_social", "allow_custody", "allow_others",
            "bank_account_no", "iban", "bank_short_name", "annual_leave_days", "ticket_entitlement",
            "applicable_labor_law", "worker_category", "employment_type", "accommodation_type", "accommodation_location",
            "original_gross_salary", "total_old_increments", "latest_increment_amount", "latest_increment_date",
            "increment_amount_1", "increment_date_1", "increment_amount_2", "increment_date_2", "increment_amount_3", "increment_date_3",
            "increment_amount_4", "increment_date_4", "increment_amount_5", "increment_date_5",
            "last_working_day", "leave_from", "leave_to", "latest_rejoining_paid_leave", "latest_rejoining_emergency_leave",
            "flight_departure_date", "flight_return_date", "leave_entitlement_days", "emergency_unaccrued_days", "over_vacation_unaccrued_days",
            "remarks"
        };

        // ═══ القالب ═══
        private void CreateTemplateFile(string path)
        {
            // صف الملاحظات تحت الرؤوس يبدأ بـ «اكتب»/«Write» فيتخطّاه الاستيراد (IsEmptyOrNoteRow)
            var hints = new Dictionary<string, string>
            {
                ["full_name_ar"] = "اكتب الاسم الكامل بالعربي", ["full_name_en"] = "Write the full name in English",
                ["gender"] = "M / F", ["birth_date"] = "yyyy-MM-dd", ["hire_date"] = "yyyy-MM-dd",
                ["emp_status"] = "Active", ["currency_code"] = "QAR", ["payment_method"] = "BankTransfer / Cash",
                ["employment_type"] = "Staff / Operatives", ["accommodation_type"] = "Company / Self",
                ["ticket_entitlement"] = "Yes / No", ["applicable_labor_law"] = "Qatar (QA)",
            };
            // Builds a note row aligned index by index with TemplateColumns: "gender" at index 3
            // gets "M / F", and every column without an entry in hints gets an empty string, so
            // the note row is as wide as the header row.
            var note = TemplateColumns.Select(c => hints.TryGetValue(c, out var h) ? h : "").ToArray();
            // Writes a single sheet named "Employees" whose header row is TemplateColumns,
            // followed by the one note row.
            ExcelImportHelper.WriteTemplate(path, new[] { ("Employees", TemplateColumns, new List<string[]> { note }) });
        }

        // ═══ المعالجة المباشرة (بدون AI) لصف من الشيت ═══
        private async Task<string?> ProcessRowAsync(XRow row, XSst? sst, Dictionary<string, int> headerMap, int rowNo,
                                                    bool useAi, Dictionary<string, Dictionary<string, string>>? aiLookupMaps)
        {
            // Keys cells by zero-based column index instead of position, so headerMap indexes
            // still match when a row leaves out its empty cells.
            var cells = BuildCellMap(row);
            // V returns "" when the column is not in the header map or the row has no cell at that
            // index; otherwise it returns the trimmed cell text.
            string V(string col) => headerMap.TryGetValue(col, out int i) && cells.TryGetValue(i, out var c) ? GetCellValue(c, sst).Trim() : "";
            // Dt turns the "NULL" result of DateSqlOrNull into "" and strips the single quotes
            // from any other result, leaving bare date text.
            string Dt(string col) { var s = DateSqlOrNull(V(col)); return s == "NULL" ? "" : s.Trim('\''); }
            decimal N(string col) => DecV(V(col));
            (string Ar, string En)? Lk(string col)
            {
                // The cell text is passed through ApplyAiMatch with aiLookupMaps, which may be
                // null. An empty result makes the lookup null, so no bilingual pair is built for
                // that column.
                string v = ApplyAiMatch(aiLookupMaps, col, V(col));
                if (v.Length == 0) return null;
                var (ar, en) = GetBilingual(col, v);
                return (ar, en);
            }

            // Gender is "F" when the text starts with F in any case or contains one of the two
            // Arabic female stems. Any other non-empty text becomes "M", and empty text stays "".
            // For example, "female" gives F and "x" gives M.
            string g = V("gender");
            // ProfessionQid reuses the same text for both halves of its pair, and EmpStatus falls
            // back to "Active" when the cell is empty.
            var emp = new ProcessedEmployee
            {
                EeNo = V("ee_no"), FullNameAr = V("full_name_ar"), FullNameEn = V("full_name_en"),
                Gender = g.StartsWith("F", StringComparison.OrdinalIgnoreCase) || g.Contains("أنث") || g.Contains("انث") ? "F" : g.Length > 0 ? "M" : "",
                BirthDate = Dt("birth_date"), NationalId = V("national_id"), NationalIdExpiry = Dt("national_id_expiry"),
                Phone = V("phone"), Mobile = V("mobile"), Email = V("email"), Address = V("address"),
                Country = Lk("country"), City = Lk("city"), Nationality = Lk("nationality"),
                Department = Lk("department"), Subsidiary = Lk("subsidiary"), JobTitle = Lk("job_title"),
                JobGrade = Lk("job_grade"), Qualification = Lk("qualification"), MaritalStatus = Lk("marital_status"),
                BloodType = V("blood_type"), Religion = V("religion"),
                HireDate = Dt("hire_date"), ContractType = V("contract_type"), ContractStart = Dt("contract_start"), ContractEnd = Dt("contract_end"),
                LaborContractType = V("labor_contract_type"),
                BasicSalary = N("basic_salary"), CurrencyCode = V("currency_code"), PaymentMethod = V("payment_method"),
                AllowHousing = N("allow_housing"), AllowTransport = N("allow_transport"), AllowFood = N("allow_food"),
                AllowIncentive = N("allow_incentive"), AllowMobile = N("allow_mobile"), AllowFixedOt = N("allow_fixed_ot"),
                AllowNatureDuty = N("allow_nature_duty"), AllowSocial = N("allow_social"), AllowCustody = N("allow_custody"),
                AllowOthers = N("allow_others"),
                BankAccountNo = V("bank_account_no"), Iban = V("iban"), BankShortName = V("bank_short_name"),
                PassportNo = V("passport_no"), PassportIssueDate = Dt("passport_issue_date"), PassportExpiry = Dt("passport_expiry"),
                VisaNo = V("visa_no"), SponsorCode = V("sponsor_code"), EidWps = V("eid_wps"),
                ProfessionQid = V("profession_qid") is { Length: > 0 } pq ? (pq, pq) : null,
                HealthCardNo = V("health_card_no"), HealthCardExpiry = Dt("health_card_expiry"),
                Insurance = V("insurance"), ExitPermit = V("exit_permit"), WorkLocation = V("work_location"),
                AnnualLeaveDays = IntN(V("annual_leave_days")), TicketEntitlement = V("ticket_entitlement"),
                ManagerEmpCode = V("manager_emp_code"), EmpStatus = V("emp_status") is { Length: > 0 } st ? st : "Active",
                Remarks = V("remarks"),
            };
            // A row with neither an Arabic nor an English name is rejected by throwing, so the
            // caller handles it as a failed row. The message is Arabic when _language is 0.
            if (string.IsNullOrWhiteSpace(emp.FullNameAr) && string.IsNullOrWhiteSpace(emp.FullNameEn))
                throw new Exception(_language == 0 ? "الاسم فارغ" : "The name is empty");
            // The row's result is whatever InsertProcessedEmployeeAsync returns for the built
            // employee.
            return await InsertProcessedEmployeeAsync(emp);
        }

        /// <summary>يُدخل موظفي الدفعة التي نظّفها الـ AI، ثم يوجّه أعمدتهم الإضافية (إجازات/علاوات/حقول) من صفوفهم الخام.</summary>
        private async Task ImportAcrossAllModulesAsync(List<Dictionary<string, string>> rawRows, List<ProcessedEmployee> result)
        {
            // _routeRows is rebuilt for each batch, so only rows from this call are routed.
            _routeRows.Clear();
            for (int i = 0; i < result.Count; i++)
            {
                var emp = result[i];
                // Each employee is counted in the total before the insert, so failed rows are
                // included.
                _totalRows++;
                try
                {
                    var code = await InsertProcessedEmployeeAsync(emp);
                    // A null or empty code is not counted as imported, and its raw row is not
                    // queued for routing.
                    if (string.IsNullOrEmpty(code)) continue;
                    _importedRows++;
                    // The raw row is found by the employee's RowId when it has one. Otherwise the
                    // loop position is used, but only when both lists have the same length; with
                    // 10 raw rows and 9 results, an employee without RowId gets -1 and is not
                    // routed.
                    int ri = emp.RowId is int r ? r : (rawRows.Count == result.Count ? i : -1);
                    // The range check also drops RowId values that fall outside rawRows.
                    if (ri >= 0 && ri < rawRows.Count) _routeRows.Add(rawRows[ri]);
                }
                catch (Exception ex)
                {
                    // A failure is counted and logged, and the loop moves on to the next employee.
                    // The log uses the Arabic name, or the English name when the Arabic one is
                    // empty.
                    _errors++;
                    AppendLog("❌ " + (string.IsNullOrEmpty(emp.FullNameAr) ? emp.FullNameEn : emp.FullNameAr) + ": " + ex.Message);
                }
            }
            // Routing runs once, after all inserts, over the raw rows collected in _routeRows.
            RouteExtraColumns();
            UpdateStats();
        }

        // ═══ المخطط ═══
        private void EnsureEmployeesSchema()
        {
            try
            {
                // Each column is added only when COL_LENGTH reports it missing, so this batch can
                // run again on an upgraded table without error.
                DatabaseHelper.ExecuteNonQuery(@"
                    IF COL_LENGTH('employees','remarks') IS NULL ALTER TABLE employees ADD remarks NVARCHAR(MAX) NULL;
                    IF COL_LENGTH('employees','annual_leave_days') IS NULL ALTER TABLE employees ADD annual_leave_days SMALLINT NULL;
                    IF COL_LENGTH('employees','ticket_entitlement') IS NULL ALTER TABLE employees ADD ticket_entitlement BIT DEFAULT 0;
                    IF COL_LENGTH('employees','labor_law') IS NULL ALTER TABLE employees ADD labor_law NVARCHAR(50) NULL;
                    IF COL_LENGTH('employees','law_country') IS NULL ALTER TABLE employees ADD law_country NVARCHAR(5) NULL;
                    IF COL_LENGTH('employees','worker_category') IS NULL ALTER TABLE employees ADD worker_category NVARCHAR(50) NULL;
                    IF COL_LENGTH('employees','original_gross_salary') IS NULL ALTER TABLE employees ADD original_gross_salary DECIMAL(18,2) NULL;
                    IF COL_LENGTH('employees','work_location_id') IS NULL ALTER TABLE employees ADD work_location_id INT NULL;
                    IF COL_LENGTH('employees','employment_type') IS NULL ALTER TABLE employees ADD employment_type NVARCHAR(20) NULL;
                    IF COL_LENGTH('employees','accommodation_type') IS NULL ALTER TABLE employees ADD accommodation_type NVARCHAR(20) NULL;
                    IF COL_LENGTH('employees','accommodation_location') IS NULL ALTER TABLE employees ADD accommodation_location NVARCHAR(100) NULL;");
            }
            catch (Exception ex) { AppendLog("⚠️ schema: " + ex.Message); }
            // The caches are cleared even when the ALTER batch failed, so the next HasEmpCol or
            // GetLookupColumns call reads the current columns again.
            ExcelImportHelper.ResetColumnCache();
            _empCols.Clear();
            _lookupCols.Clear();
        }

        private void EnsureImportSchema()
        {
            try
            {
                // The table is created only when it does not exist; an existing table is left as
                // it is.
                DatabaseHelper.ExecuteNonQuery(@"
                    IF OBJECT_ID('employee_leave_info','U') IS NULL
                        CREATE TABLE employee_leave_info (
                            Id INT IDENTITY(1,1) PRIMARY KEY, emp_code NVARCHAR(20) NULL,
                            last_working_day DATE NULL, leave_from DATE NULL, leave_to DATE NULL,
                            latest_rejoining_paid DATE NULL, latest_rejoining_emergency DATE NULL,
                            flight_departure_date DATE NULL, flight_return_date DATE NULL, leave_entitlement_days INT NULL,
                            emergency_unaccrued_days DECIMAL(18,2) NULL, over_vacation_unaccrued_days DECIMAL(18,2) NULL,
                            unaccrued_source NVARCHAR(10) NULL,
                            company_id INT NULL, created_by INT NULL, created_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(100) NULL);");
            }
            catch (Exception ex) { AppendLog("⚠️ schema: " + ex.Message); }
        }

        private bool HasEmpCol(string col)
        {
            // The column set is loaded on first use. If the read returns no columns, the set stays
            // empty and the read is retried on the next call.
            if (_empCols.Count == 0) _empCols.UnionWith(ExcelImportHelper.Columns("employees"));
            return _empCols.Contains(col);
        }

        private HashSet<string> GetLookupColumns(string table)
        {
            // Caches one case-insensitive column set per table name until EnsureEmployeesSchema
            // clears it.
            if (!_lookupCols.TryGetValue(table, out var set))
                _lookupCols[table] = set = new HashSet<string>(ExcelImportHelper.Columns(table), StringComparer.OrdinalIgnoreCase);
            return set;
        }

        /// <summary>INSERT بالأعمدة الموجودة فعلاً في الجدول فقط (كل الأعمدة لو تعذّر قراءتها).</summary>
        private static string BuildDynamicInsert(string table, HashSet<string> cols, (string col, string val)[] fields)
        {
            // Keeps only the fields whose column exists in cols, or keeps all of them when cols is
            // null or empty. Each val is inserted into the SQL text as is, so it must already be a
            // SQL literal such as the output of S, ST, NullInt or DateSql.
            var used = fields.Where(f => cols == null || cols.Count == 0 || cols.Contains(f.col)).ToList();
            return $"INSERT INTO {table} ({string.Join(", ", used.Select(f => f.col))}) VALUES ({string.Join(", ", used.Select(f => f.val))})";
        }

        private static string GenerateNextEmpCode()
        {
            // Takes the text after "EMP-" (SUBSTRING from position 5), drops codes whose suffix is
            // not numeric through TRY_CAST, and adds 1 to the maximum, or to 0 when there is none.
            // For example, EMP-00042 gives 43.
            int next = DatabaseHelper.ExecuteScalar<int>(
                "SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(emp_code, 5, 50) AS INT)), 0) + 1 FROM employees WHERE emp_code LIKE 'EMP-%'");
            // Math.Max keeps the number at 1 or above. D5 pads it to five digits, so 43 becomes
            // "EMP-00043", while 100000 is written with six digits.
            return $"EMP-{Math.Max(1, next):D5}";
        }

        // ═══ قيم SQL ═══
        private static string S(string text) => DatabaseHelper.SafeString(text ?? "");

        /// <summary>نص مقصوص على طول العمود ثم مُهرَّب لـ SQL.</summary>
        private static string ST(string text, int max)
        {
            // The text is trimmed and cut to max characters before escaping, so characters added
            // by escaping do not count toward max. For example, "  abcdefg " with max 5 becomes
            // "abcde".
            var t = (text ?? "").Trim();
            return S(t.Length > max ? t.Substring(0, max) : t);
        }

        /// <summary>
        /// Uses the invariant culture so that the number text has no culture-specific formatting.
        /// </summary>
        private static string NullInt(int? v) => v.HasValue ? v.Value.ToString(CultureInfo.InvariantCulture) : "NULL";

        /// <summary>
        /// Every slash, dash and dot form with the year last reads the day first, so "03/04/2024"
        /// means 3 April 2024.
        /// </summary>
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy/MM/dd", "dd/MM/yyyy", "d/M/yyyy",
            "dd-MM-yyyy", "d-M-yyyy", "dd.MM.yyyy", "dd-MMM-yyyy", "d-MMM-yyyy", "dd MMM yyyy", "d MMM yyyy"
        };

        /// <summary>تاريخ نصي (ISO أو يوم/شهر/سنة) → 'yyyy-MM-dd'، وإلا NULL.</summary>
        private static string DateSql(string v)
        {
            v = (v ?? "").Trim();
            // A date that matches none of the formats, or whose year is before 1900, gives NULL.
            // For example, "5-Mar-2024" matches "d-MMM-yyyy" and gives '2024-03-05'.
            if (v.Length > 0 && DateTime.TryParseExact(v, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d) && d.Year >= 1900)
                return "'" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            return "NULL";
        }

        // ═══ قراءة Excel ═══
        private static int ColLetterToIndex(string cellRef)
        {
            int result = 0;
            // Reads the leading letters as a base-26 number with A=1 and stops at the first
            // non-letter. For example, "AB12" gives 1*26+2 = 28, which becomes index 27. An empty
            // reference gives -1.
            foreach (var ch in cellRef) { if (!char.IsLetter(ch)) break; result = result * 26 + (char.ToUpperInvariant(ch) - 'A' + 1); }
            return result - 1;
        }

        private static Dictionary<int, XCell> BuildCellMap(XRow row)
        {
            var map = new Dictionary<int, XCell>();
            int autoIdx = 0;
            foreach (var c in row.Elements<XCell>())
            {
                int ci = ColLetterToIndex(c.CellReference?.Value ?? "");
                // A cell without a usable reference takes the index after the previous cell.
                if (ci < 0) ci = autoIdx;
                // When two cells map to the same index, the first one is kept.
                if (!map.ContainsKey(ci)) map[ci] = c;
                autoIdx = ci + 1;
            }
            return map;
        }

        private static string GetCellValue(XCell c, XSst? sst)
        {
            if (c == null) return "";
            // Inline-string cells keep their text in the cell itself, not in CellValue.
            if (c.DataType?.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString) return c.InlineString?.InnerText ?? "";
            if (c.CellValue == null) return "";
            string v = c.CellValue.InnerText;
            // For a shared-string cell, the stored value is an index into the table. When the
            // table is missing or the index is out of range, the raw index text is returned
            // instead.
            if (c.DataType?.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString && sst != null
                && int.TryParse(v, out int idx) && idx < sst.ChildElements.Count)
                return sst.ChildElements[idx].InnerText;
            // Any other cell type returns its stored text unchanged; for example, a date cell
            // gives Excel's serial number, not a formatted date.
            return v;
        }

        // ═══ الواجهة ═══
        private void AppendLog(string m) { txtLog.AppendText(m + Environment.NewLine); txtLog.ScrollToEnd(); }

        private void UpdateStats()
        {
            // The total shown is processed rows plus skipped rows.
            txtStatTotal.Text = (_totalRows + _skippedRows).ToString(); txtStatImported.Text = _importedRows.ToString();
            txtStatSkipped.Text = _skippedRows.ToString(); txtStatLookups.Text = _newLookups.ToString(); txtStatErrors.Text = _errors.ToString();
        }

        private void UpdateStatus(string m, bool ok)
        {
            // A failing toast is ignored so that the status text and indicator still update.
            try { Toast.Status(this, m, ok); } catch { }
            txtStatus.Text = m;
            // The indicator is green for success and red otherwise.
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// The progress text is cleared whenever the bar is shown or hidden.
        /// </summary>
        private void ShowProgress(bool show) { pbProgress.Visibility = show ? Visibility.Visible : Visibility.Collapsed; txtProgress.Text = ""; }

        private void SetProgress(int done, int total)
        {
            // The maximum is at least 1 and the value is capped at total, so with a total of 0 the
            // bar shows 0 of 1 while the text reads "0 / 0".
            pbProgress.Maximum = Math.Max(1, total);
            pbProgress.Value = Math.Min(done, total);
            txtProgress.Text = $"{done:N0} / {total:N0}";
        }

        /// <summary>
        /// Builds the help sections in Arabic or English to match _language and shows them in a
        /// modal window owned by the page's window.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            var sections = new List<GenericHelpWindow.HelpSection>
            {
                new() { Icon = "📌", Title = ar ? "خطوات الاستيراد" : "Import steps",
                        Content = ar ? "1. حمّل القالب واملأ صفاً لكل موظف.\n2. اختر الملف ثم اضغط «بدء»." : "1. Download the template and fill one row per employee.\n2. Select the file, then press «Start»." },
                new() { Icon = "🤖", Title = ar ? "الذكاء الاصطناعي" : "AI",
                        Content = ar ? "يترجم الأسماء ويوحّد التواريخ ويطابق الأقسام والمسميات مع الموجود. «ملف مُجهّز» يعالج الصفوف مباشرة بدون AI." : "Translates names, normalizes dates and matches departments and titles with existing ones. «Prepared file» processes rows directly, without AI." },
                new() { Icon = "⏭️", Title = ar ? "منع التكرار" : "Duplicates",
                        Content = ar ? "الموظف الموجود (بالرقم الوظيفي أو الاسم) يُتخطّى، والبيانات الأساسية المفقودة تُكوَّد تلقائياً." : "An existing employee (by employee number or name) is skipped; missing lookups are coded automatically." },
                new() { Icon = "🔒", Title = ar ? "الاشتراك" : "Subscription",
                        Content = ar ? "متاح لباقة Business فما فوق، ولا يُضاف موظف بعد بلوغ حد الباقة." : "Available from the Business plan; no employee is added past the plan limit." },
            };
            new GenericHelpWindow(_language, ar ? "مساعدة — استيراد الموظفين" : "Help — Import Employees",
                ar ? "دليل استخدام شاشة الاستيراد" : "Import screen user guide", "📥", "#0EA5E9", sections) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page closes through that window; otherwise, when it
            // is hosted in a ContentControl, it clears that control's content.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode, then swaps the page brushes that the resources provide.
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            // Replacing these resource entries restyles the elements that use them, beyond the
            // main grid.
            Resources["PageBackgroundBrush"] = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["CardBackgroundBrush"] = isDarkMode ? TB("#1E293B") : Brushes.White;
            Resources["LabelForegroundBrush"] = TB(isDarkMode ? "#94A3B8" : "#64748B");
            Resources["ValueForegroundBrush"] = TB(isDarkMode ? "#E2E8F0" : "#1E293B");
        }
        /// <summary>
        /// Parses a hex color string and returns a new brush on each call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic, where _language is 0, lays out the page right to left; any other value uses
            // left to right.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "استيراد الموظفين" : "Import Employees";
            txtPageSubtitle.Text = ar ? "رفع ملف Excel — ترجمة الأسماء وتوحيد التواريخ وتكويد البيانات الأساسية المفقودة تلقائياً"
                                      : "Upload Excel — names translated, dates normalized and missing lookups coded automatically";
            txtDownloadBtn.Text = ar ? "تحميل القالب" : "Template";
            txtSelectBtn.Text = ar ? "اختيار Excel" : "Select File";
            txtImportBtn.Text = ar ? "بدء" : "Start";
            lblSelectedFile.Text = ar ? "لم يتم اختيار ملف" : "No file selected";
            chkPreparedFile.Content = ar ? "ملف مُجهّز (بدون ذكاء اصطناعي)" : "Prepared file (no AI)";
            chkDeleteAll.Content = ar ? "حذف كل البيانات قبل الاستيراد" : "Delete all data before import";
            lblStatTotal.Text = ar ? "إجمالي الصفوف" : "Total";
            lblStatImported.Text = ar ? "تم" : "Imported";
            lblStatSkipped.Text = ar ? "متخطّى" : "Skipped";
            lblStatLookups.Text = ar ? "بيانات أساسية جديدة" : "New lookups";
            lblStatErrors.Text = ar ? "أخطاء" : "Errors";
            lblLogTitle.Text = ar ? "السجل" : "Log";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
