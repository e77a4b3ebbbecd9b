/*
 * Provides one editable grid page for any simple lookup table that has a numeric code, an Arabic
 * name and an English name. The table name passed to the constructor picks which extra columns are
 * shown, selected, written, synced and printed. The per-table switches in ConfigureExtraColumns,
 * LoadExtraFields, BuildExtraInsertFields, BuildSyncData and FillPrintExtraData must therefore
 * list the same columns. LoadData fills _items with the stored rows plus one trailing blank row.
 * Committing a cell saves the row by deleting and re-inserting it, then records an insert or an
 * update with SyncService. For job_grades, an administrator can also scan active employees'
 * salaries against the grade ranges and reassign their grades in batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using System.Collections.ObjectModel;

namespace Work_Hub.Tools
{
    public partial class DefinitionPage : UserControl, IThemeable
    {
        /// <summary>
        /// The constructor overwrites these defaults. TABLE_NAME is placed straight into every
        /// query and drives every per-table switch. Those switches compare it case-sensitively:
        /// "leave_types" and "Leave_Types" both match, but "Departments" would match nothing.
        /// GetModuleForTable and GetScreenKeyForTable lower-case it first, so they are the
        /// exception.
        /// </summary>
        private string TABLE_NAME = "Client_Categories";
        private string PAGE_ICON = "📁";
        private string HEADER_COLOR = "#10B981";
        private string ARABIC_TITLE = "";
        private string ENGLISH_TITLE = "";
        private string ARABIC_SUB_TITLE = "";
        private string ENGLISH_SUB_TITLE = "";
        private string Arabic_GridTitle = "";
        private string English_GridTitle = "";
        /// <summary>
        /// Holds a comma-led list of the table's extra columns, such as ", min_salary, max_salary".
        /// It is appended after "code, aname, ename" in the SELECTs of LoadData and
        /// GetExistingRecord. It is empty for tables that have no extra columns, and only
        /// ConfigureExtraColumns sets it.
        /// </summary>
        private string _extraFieldsSql = "";

        /// <summary>
        /// A value of 0 selects Arabic in every text choice on this page, and any other value
        /// selects English. It is copied from App.Language once in the constructor, so a later
        /// change in App does not reach a page that is already open.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// This is the grid's ItemsSource. After a successful LoadData, its last element is a blank
        /// row that already carries the next free code. UpdateRecordsCount subtracts that row, and
        /// Page_Loaded and BtnNew_Click jump to it.
        /// </summary>
        private ObservableCollection<DefinitionItem> _items = new ObservableCollection<DefinitionItem>();
        /// <summary>
        /// Stays null when no connection string is set or when the constructor throws. Every
        /// tracking call checks for null first, so sync recording is simply skipped in that case.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Page_Loaded opens the blank row for editing only on the first Loaded event. This flag
        /// stops it from doing so again when the control is loaded a second time.
        /// </summary>
        private bool _shownOnce;
        /// <summary>
        /// HEADER_COLORS2 is used only for the second gradient stop and is not stored. The order of
        /// the steps below matters: columns are configured before data is loaded, and the language
        /// is applied before the first status message.
        /// </summary>
        public DefinitionPage(string TABLE_NAMES, string PAGE_ICONS, string HEADER_COLORS, string HEADER_COLORS2,
                             string ARABIC_TITLES, string ENGLISH_TITLES, string ARABIC_SUB_TITLES,
                             string ENGLISH_SUB_TITLES, string Arabic_GridTitles, string English_GridTitles)
        {
            InitializeComponent();
            // The delete column is added before the permission check, so it exists even if
            // construction stops early. Its callback acts only on DefinitionItem rows and hands
            // them to DeleteItem, which makes its own permission checks.
            Work_Hub.Helpers.DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is DefinitionItem it) DeleteItem(it); });
            TABLE_NAME = TABLE_NAMES;
            PAGE_ICON = PAGE_ICONS;
            HEADER_COLOR = HEADER_COLORS;
            ARABIC_TITLE = ARABIC_TITLES;
            ENGLISH_TITLE = ENGLISH_TITLES;
            ARABIC_SUB_TITLE = ARABIC_SUB_TITLES;
            ENGLISH_SUB_TITLE = ENGLISH_SUB_TITLES;
            Arabic_GridTitle = Arabic_GridTitles;
            English_GridTitle = English_GridTitles;
            // صلاحيات التعريفات — نحدد الوحدة والشاشة حسب الجدول
            string _module = GetModuleForTable(TABLE_NAME);
            // For tables that GetScreenKeyForTable does not list, such as leave_types or
            // allowance_types, _screen is null and is passed on as is. The module for those tables
            // is "settings" or the mapped value.
            string _screen = GetScreenKeyForTable(TABLE_NAME);
            // When access is refused, the rest of the constructor is skipped. No colors, data,
            // ItemsSource or edit handlers are set up after this point.
            if (!PermissionGate.RequireAccess(this, _module, _screen)) return;
            // Button permissions are applied on every Loaded event rather than once here. The
            // lambda captures _module and _screen as they were computed above.
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, _module, _screen);

            // ColorConverter.ConvertFromString throws for a string it cannot parse. An invalid
            // header color would therefore make the constructor throw.
            icon_bak.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(HEADER_COLOR));
            btnNew.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(HEADER_COLOR));

            page_icons.Text = PAGE_ICON;
            linear1.Color = (Color)ColorConverter.ConvertFromString(HEADER_COLOR);
            linear2.Color = (Color)ColorConverter.ConvertFromString(HEADER_COLORS2);

            // Language and theme are read here, before ConfigureExtraColumns runs. This matters
            // because LoadJobCategoryOptions, which it may call, already builds text that depends
            // on _language.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // FlowDirection يُضبط في ApplyLanguage مع باقي عناصر الصفحة

            ConfigureExtraColumns();

            // ConfigureExtraColumns, called just above, must run before LoadData so that the
            // SELECT includes the extra columns. A failure while creating SyncService is swallowed
            // and only turns sync tracking off.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch { }

            // ApplyLanguage sets the column headers, several of which depend on TABLE_NAME.
            // ApplyTheme fills the page brush resources before the first rows are shown.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadData fills _items before the collection is bound. Because the same
            // ObservableCollection instance is kept for the page's whole life, later calls to
            // Clear and Add update the grid directly.
            LoadData();

            dgItems.ItemsSource = _items;

            // زر "دمج قسم مكرر" لمدير النظام فقط — وعلى جدول الأقسام فقط
            if (TABLE_NAME == "departments" && PermissionGate.IsAdmin)
                btnMergeDept.Visibility = Visibility.Visible;

            // زر "تطبيق على الموظفين" لمدير النظام فقط — وعلى جدول الدرجات فقط
            if (TABLE_NAME == "job_grades" && PermissionGate.IsAdmin)
                btnApplyGrades.Visibility = Visibility.Visible;

            // Page_Loaded is added after the permission handler, and it defers its own work to
            // Background priority.
            Loaded += Page_Loaded;
            // Both edit hooks defer focusing and text selection through the dispatcher until the
            // editing element exists.
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        }

        #region إعدادات خاصة بكل جدول

        /// <summary>اسم وحدة الصلاحيات المقابلة لجدول التعريفات الحالي</summary>
        private static string GetModuleForTable(string tableName)
        {
            // Null becomes "", and the name is trimmed and lower-cased before matching. For
            // example, "Leave_Types" becomes "leave_types", which is not listed, so it falls
            // through to "settings".
            switch ((tableName ?? "").Trim().ToLowerInvariant())
            {
                case "departments": case "blood_types": case "job_titles": case "job_grades":
                case "qualifications": case "certifications": case "marital_status":
                case "skills": case "nationalities": case "countries":
                    return "employees";
                case "job_categories": case "employment_types":
                    return "recruitment";
                case "training_types": case "training_categories":
                    return "training";
                case "kpi_categories":
                    return "performance";
                default:
                    return "settings";
            }
        }

        /// <summary>رمز الشاشة لكل جدول تعريف، كي تعمل صلاحية شاشة الإعدادات</summary>
        private static string GetScreenKeyForTable(string tableName)
        {
            // Uses the same normalization as GetModuleForTable. Unlisted tables get null, which
            // callers pass unchanged to PermissionGate.
            switch ((tableName ?? "").Trim().ToLowerInvariant())
            {
                case "departments": return "DepartmentsForm";
                case "job_titles": return "JobTitlesForm";
                case "job_grades": return "JobGradesForm";
                case "qualifications": return "QualificationsForm";
                case "skills": return "SkillsForm";
                case "certifications": return "CertificationsForm";
                case "nationalities": return "NationalitiesForm";
                case "countries": return "CountriesForm";
                case "marital_status": return "MaritalStatusForm";
                case "blood_types": return "BloodTypesForm";
                case "job_categories": return "JobCategoriesForm";
                case "employment_types": return "EmploymentTypesForm";
                case "training_categories": return "TrainingCategoriesForm";
                case "training_types": return "TrainingTypesForm";
                case "kpi_categories": return "KPICategoriesForm";
                default: return null;
            }
        }

        /// <summary>
        /// Several grid columns are shared between tables. colParentCode holds a parent department,
        /// a job grade or a parent category. colCategory holds a skill category or a calculation
        /// type. colExtraBool1 and colExtraBool2 hold each table's flags. ApplyLanguage gives these
        /// shared columns their table-specific headers. This method only makes columns visible and
        /// never hides them, so calling it again, as BtnPrint_Click does, repeats the same
        /// settings.
        /// </summary>
        private void ConfigureExtraColumns()
        {
            // The reset means a table missing from the switch selects only code, aname and ename,
            // and leaves every extra column hidden.
            _extraFieldsSql = "";

            switch (TABLE_NAME)
            {
                case "Leave_Types":
                case "leave_types":
                    // LoadExtraFields reads columns by name, so the order in this list does not
                    // matter. The list must, however, include every column LoadExtraFields reads
                    // for the table. Otherwise row[...] throws, and LoadData reports the error in
                    // the status line.
                    _extraFieldsSql = ", default_days, is_paid";
                    colDefaultDays.Visibility = Visibility.Visible;
                    colIsPaid.Visibility = Visibility.Visible;
                    break;

                case "Tender_Sources":
                    _extraFieldsSql = ", url";
                    colURl.Visibility = Visibility.Visible;
                    break;

                case "Tender_Eval_Criteria":
                    _extraFieldsSql = ", max_score, criteria_type";
                    colmax_score.Visibility = Visibility.Visible;
                    colcriteria_type.Visibility = Visibility.Visible;
                    break;

                case "Proposal_Templates":
                case "Pricing_Templates":
                    _extraFieldsSql = ", description";
                    coldescription.Visibility = Visibility.Visible;
                    break;

                case "departments":
                    _extraFieldsSql = ", parent_dept_code, dept_phone, dept_email";
                    colParentCode.Visibility = Visibility.Visible;
                    colPhone.Visibility = Visibility.Visible;
                    colEmail.Visibility = Visibility.Visible;
                    break;

                case "job_titles":
                    // For job titles, job_grade_code is shown in colParentCode. Of the four
                    // columns, only job_grade_code is read in LoadExtraFields without a
                    // Columns.Contains guard.
                    _extraFieldsSql = ", job_grade_code, requires_passport_or_exit, job_category_id, requires_prof_license";
                    colParentCode.Visibility = Visibility.Visible;
                    colExtraBool1.Visibility = Visibility.Visible;
                    colExtraBool2.Visibility = Visibility.Visible;
                    colJobCategory.Visibility = Visibility.Visible;
                    // Fills the drop-down column before any row is loaded, so existing
                    // JobCategoryId values can be matched against the options.
                    LoadJobCategoryOptions();
                    break;

                case "job_grades":
                    _extraFieldsSql = ", min_salary, max_salary";
                    colMinSalary.Visibility = Visibility.Visible;
                    colMaxSalary.Visibility = Visibility.Visible;
                    break;

                case "qualifications":
                    _extraFieldsSql = ", qual_level";
                    colLevel.Visibility = Visibility.Visible;
                    break;

                case "skills":
                    _extraFieldsSql = ", skill_category";
                    colCategory.Visibility = Visibility.Visible;
                    break;

                case "certifications":
                    _extraFieldsSql = ", issuing_body";
                    colExtraText1.Visibility = Visibility.Visible;
                    break;

                case "nationalities":
                    _extraFieldsSql = ", country_code";
                    colExtraText1.Visibility = Visibility.Visible;
                    break;

                case "allowance_types":
                    _extraFieldsSql = ", calculation_type, default_amount, default_percentage, is_taxable, is_insurable";
                    colCategory.Visibility = Visibility.Visible;
                    colDefaultAmount.Visibility = Visibility.Visible;
                    colDefaultPercentage.Visibility = Visibility.Visible;
                    colExtraBool1.Visibility = Visibility.Visible;
                    colExtraBool2.Visibility = Visibility.Visible;
                    break;

                case "deduction_types":
                    _extraFieldsSql = ", calculation_type, default_amount, default_percentage, max_percentage, is_mandatory";
                    colCategory.Visibility = Visibility.Visible;
                    colDefaultAmount.Visibility = Visibility.Visible;
                    colDefaultPercentage.Visibility = Visibility.Visible;
                    colMaxPercentage.Visibility = Visibility.Visible;
                    colExtraBool1.Visibility = Visibility.Visible;
                    break;

                case "evaluation_criteria":
                    _extraFieldsSql = ", max_score, weight";
                    colmax_score.Visibility = Visibility.Visible;
                    colWeight.Visibility = Visibility.Visible;
                    break;

                case "training_types":
                    _extraFieldsSql = ", is_internal";
                    colExtraBool1.Visibility = Visibility.Visible;
                    break;

                case "training_categories":
                    _extraFieldsSql = ", parent_cat_id";
                    colParentCode.Visibility = Visibility.Visible;
                    break;

                case "user_roles":
                    _extraFieldsSql = ", description, is_system";
                    coldescription.Visibility = Visibility.Visible;
                    colExtraBool1.Visibility = Visibility.Visible;
                    break;

                case "user_groups":
                    _extraFieldsSql = ", description";
                    coldescription.Visibility = Visibility.Visible;
                    break;
            }
        }

        #endregion

        #region تحميل البيانات

        /// <summary>
        /// Rebuilds the list from scratch. It selects the base and extra columns ordered by code,
        /// maps each row, then appends the blank row. If any step throws, the message goes to the
        /// status line. _items then keeps only the rows added before the failure and gets no blank
        /// row, and the record count is not refreshed.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                // Names are trimmed here, but GetExistingRecord does not trim them. A NULL code
                // makes Convert.ToInt32 throw, and the catch below handles it.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename{_extraFieldsSql} FROM {TABLE_NAME} ORDER BY code");

                foreach (DataRow row in dt.Rows)
                {
                    var item = new DefinitionItem
                    {
                        Code = Convert.ToInt32(row["code"]),
                        ArabicName = row["aname"]?.ToString()?.Trim() ?? "",
                        EnglishName = row["ename"]?.ToString()?.Trim() ?? ""
                    };

                    // Must run after the base fields are set, because it only fills the
                    // table-specific properties of the same item.
                    LoadExtraFields(item, row);
                    _items.Add(item);
                }

                // The blank row's code comes from the database, not from _items. For example, with
                // stored codes 1, 2 and 5, the new row gets 6.
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Shares the per-table column lists with ConfigureExtraColumns. Nullable numeric columns
        /// become 0 when NULL. Columns read with a bare Convert, such as is_paid, default_days or
        /// is_system, make Convert throw on a NULL. LoadData then catches that and stops loading.
        /// </summary>
        private void LoadExtraFields(DefinitionItem item, DataRow row)
        {
            switch (TABLE_NAME)
            {
                case "Leave_Types":
                case "leave_types":
                    item.DefaultDays = Convert.ToInt32(row["default_days"]);
                    item.IsPaid = Convert.ToBoolean(row["is_paid"]);
                    break;

                case "Tender_Sources":
                    item.url = row["url"]?.ToString()?.Trim() ?? "";
                    break;

                case "Tender_Eval_Criteria":
                    item.max_score = Convert.ToDecimal(row["max_score"]);
                    item.criteria_type = Convert.ToInt32(row["criteria_type"]);
                    break;

                case "Proposal_Templates":
                case "Pricing_Templates":
                    item.description = row["description"]?.ToString()?.Trim() ?? "";
                    break;

                case "departments":
                    // A NULL parent department is loaded as 0. BuildExtraInsertFields later writes
                    // that 0 back as the number 0, not as NULL.
                    item.ParentCode = row["parent_dept_code"] != DBNull.Value ? Convert.ToInt32(row["parent_dept_code"]) : 0;
                    item.Phone = row["dept_phone"]?.ToString()?.Trim() ?? "";
                    item.Email = row["dept_email"]?.ToString()?.Trim() ?? "";
                    break;

                case "job_titles":
                    item.ParentCode = row["job_grade_code"] != DBNull.Value ? Convert.ToInt32(row["job_grade_code"]) : 0;
                    // Each Contains check turns a missing column into false or 0 instead of an
                    // exception. DatabaseHelper.ToBool supplies false as the fallback value.
                    item.ExtraBool1 = row.Table.Columns.Contains("requires_passport_or_exit") && DatabaseHelper.ToBool(row["requires_passport_or_exit"], false);
                    item.ExtraBool2 = row.Table.Columns.Contains("requires_prof_license") && DatabaseHelper.ToBool(row["requires_prof_license"], false);
                    // A JobCategoryId of 0 means "not set". It matches the placeholder option with
                    // Id 0, and BuildExtraInsertFields writes it back as NULL.
                    item.JobCategoryId = row.Table.Columns.Contains("job_category_id") && row["job_category_id"] != DBNull.Value ? Convert.ToInt32(row["job_category_id"]) : 0;
                    break;

                case "job_grades":
                    // Missing salary limits load as 0, and JobGradeBands.IsValidRange then
                    // receives them in SaveItem as they are.
                    item.MinSalary = row["min_salary"] != DBNull.Value ? Convert.ToDecimal(row["min_salary"]) : 0;
                    item.MaxSalary = row["max_salary"] != DBNull.Value ? Convert.ToDecimal(row["max_salary"]) : 0;
                    break;

                case "qualifications":
                    item.Level = row["qual_level"] != DBNull.Value ? Convert.ToInt32(row["qual_level"]) : 0;
                    break;

                case "skills":
                    item.Category = row["skill_category"]?.ToString()?.Trim() ?? "";
                    break;

                case "certifications":
                    item.ExtraText1 = row["issuing_body"]?.ToString()?.Trim() ?? "";
                    break;

                case "nationalities":
                    item.ExtraText1 = row["country_code"]?.ToString()?.Trim() ?? "";
                    break;

                case "allowance_types":
                    // Allowance and deduction types keep their calculation type in Category. That
                    // is why colCategory gets a different header for them than for skills.
                    item.Category = row["calculation_type"]?.ToString()?.Trim() ?? "";
                    item.DefaultAmount = row["default_amount"] != DBNull.Value ? Convert.ToDecimal(row["default_amount"]) : 0;
                    item.DefaultPercentage = row["default_percentage"] != DBNull.Value ? Convert.ToDecimal(row["default_percentage"]) : 0;
                    item.ExtraBool1 = Convert.ToBoolean(row["is_taxable"]);
                    item.ExtraBool2 = Convert.ToBoolean(row["is_insurable"]);
                    break;

                case "deduction_types":
                    item.Category = row["calculation_type"]?.ToString()?.Trim() ?? "";
                    item.DefaultAmount = row["default_amount"] != DBNull.Value ? Convert.ToDecimal(row["default_amount"]) : 0;
                    item.DefaultPercentage = row["default_percentage"] != DBNull.Value ? Convert.ToDecimal(row["default_percentage"]) : 0;
                    item.MaxPercentage = row["max_percentage"] != DBNull.Value ? Convert.ToDecimal(row["max_percentage"]) : 0;
                    item.ExtraBool1 = Convert.ToBoolean(row["is_mandatory"]);
                    break;

                case "evaluation_criteria":
                    item.max_score = Convert.ToDecimal(row["max_score"]);
                    item.Weight = row["weight"] != DBNull.Value ? Convert.ToDecimal(row["weight"]) : 0;
                    break;

                case "training_types":
                    item.ExtraBool1 = Convert.ToBoolean(row["is_internal"]);
                    break;

                case "training_categories":
                    item.ParentCode = row["parent_cat_id"] != DBNull.Value ? Convert.ToInt32(row["parent_cat_id"]) : 0;
                    break;

                case "user_roles":
                    item.description = row["description"]?.ToString()?.Trim() ?? "";
                    item.ExtraBool1 = Convert.ToBoolean(row["is_system"]);
                    break;

                case "user_groups":
                    item.description = row["description"]?.ToString()?.Trim() ?? "";
                    break;
            }
        }

        /// <summary>تحميل قائمة الفئات الوظيفية للقائمة المنسدلة في عمود «الفئة الوظيفية»</summary>
        private void LoadJobCategoryOptions()
        {
            // The first option always has Id 0 and is the "not set" choice. Each category's label
            // uses the page language, falling back to the other language when it is empty. For
            // example, with aname "" and ename "Technical", the Arabic page shows "Technical".
            var options = new List<LookupOption>
            {
                new LookupOption { Id = 0, Name = _language == 0 ? "— غير محدد —" : "— Not set —" }
            };
            try
            {
                // Only active categories are listed, and a NULL is_active counts as active. Rows
                // with a NULL code are skipped below.
                var dt = DatabaseHelper.ExecuteQuery("SELECT code, aname, ename FROM job_categories WHERE ISNULL(is_active,1) = 1 ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    if (r["code"] == DBNull.Value) continue;
                    string ar = r["aname"]?.ToString()?.Trim() ?? "";
                    string en = r["ename"]?.ToString()?.Trim() ?? "";
                    options.Add(new LookupOption
                    {
                        Id = Convert.ToInt32(r["code"]),
                        Name = _language == 0 ? (ar != "" ? ar : en) : (en != "" ? en : ar)
                    });
                }
            }
            catch { }
            colJobCategory.ItemsSource = options;
        }

        #endregion

        #region حفظ وحذف

        /// <summary>
        /// The blank row carries a real next code so the user can type straight into it. SaveItem
        /// ignores it while both names are empty, so it is never written on its own.
        /// </summary>
        private void AddEmptyRow()
        {
            _items.Add(new DefinitionItem { Code = GetNextCode(), ArabicName = "", EnglishName = "" });
        }

        private int GetNextCode()
        {
            try
            {
                // ISNULL turns the MAX of an empty table into 0, so the first code is 1. With
                // codes up to 41, this returns 42.
                return DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code), 0) + 1 FROM {TABLE_NAME}");
            }
            catch
            {
                // A query failure also yields 1, which may collide with an existing code on the
                // next save.
                return 1;
            }
        }

        /// <summary>
        /// The row is validated first. The stored version is read before anything is written, so an
        /// insert can be told apart from an update. The row is then replaced in one transaction,
        /// and the change is recorded with SyncService. Errors end up in the status line; nothing
        /// is rethrown.
        /// </summary>
        private void SaveItem(DefinitionItem item)
        {
            // Rows with both names blank, such as the trailing placeholder, are ignored without a
            // message. Editing only an extra column on the blank row therefore creates nothing.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                return;

            // درجة وظيفية بحدود رواتب ملغاة لا يُسمح بحفظها
            if (TABLE_NAME == "job_grades" && !JobGradeBands.IsValidRange(item.MinSalary, item.MaxSalary))
            {
                UpdateStatus(_language == 0
                    ? "❌ لم يُحفظ السجل: الحد الأدنى يجب ألا يتجاوز الحد الأقصى، وألا تكون القيم سالبة"
                    : "❌ Not saved: the minimum must not exceed the maximum, and values cannot be negative", false);
                return;
            }

            try
            {
                // This snapshot becomes the "old" value for TrackUpdate. GetExistingRecord also
                // returns null when its query fails, and in that case the save is recorded as an
                // insert.
                var existingData = GetExistingRecord(item);
                bool isUpdate = existingData != null;

                string extraFields = "";
                string extraValues = "";
                // Both strings start empty. A table that the switch does not list therefore
                // inserts only code, aname and ename.
                BuildExtraInsertFields(item, ref extraFields, ref extraValues);

                // The row is replaced with a DELETE followed by an INSERT in one transaction
                // instead of an UPDATE. The code stays the same, but any column not named in the
                // INSERT gets its default value or NULL on every save. Names are written as N''
                // Unicode literals after DatabaseHelper.SafeString. Code and numeric values are
                // interpolated directly.
                DatabaseHelper.ExecuteTransaction($@"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}", $@"INSERT INTO {TABLE_NAME} (code, aname, ename{extraFields})
                         VALUES ({item.Code}, N'{DatabaseHelper.SafeString(item.ArabicName)}', N'{DatabaseHelper.SafeString(item.EnglishName)}'{extraValues})");

                // Built from the item after the write, so it reflects what was just inserted.
                var newData = BuildSyncData(item);

                if (_syncService != null)
                {
                    if (isUpdate)
                    {
                        // Both objects come from BuildSyncData for the same TABLE_NAME, so their
                        // property names and order match. Their JSON strings differ only when a
                        // value changed. A commit that changed nothing is therefore not recorded.
                        string oldJson = JsonSerializer.Serialize(existingData);
                        string newJson = JsonSerializer.Serialize(newData);

                        if (oldJson != newJson)
                        {
                            _syncService.TrackUpdate(TABLE_NAME, item.Code, existingData, newData);
                        }
                    }
                    else
                    {
                        // Reached when no stored row existed before the save, for example on the
                        // first save of the blank row.
                        _syncService.TrackInsert(TABLE_NAME, item.Code, newData);
                    }
                }

                // رسالة توضح أن تغيير الحدود لا يغيّر درجات الموظفين إلا بعد التطبيق الصريح
                if (TABLE_NAME == "job_grades" && PermissionGate.IsAdmin)
                    UpdateStatus(_language == 0
                        ? "تم الحفظ بنجاح. لتحديث درجات الموظفين اضغط «تطبيق على الموظفين»"
                        : "Saved successfully. To update employee grades, press “Apply to Employees”", true);
                else
                    UpdateStatus(_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Each case must name the same columns as the matching case in ConfigureExtraColumns.
        /// Otherwise a save would drop or reject data. Decimals use InvariantCulture so the SQL
        /// always gets a dot: 1500.5 is written as 1500.5, never as "1500,5". Booleans become 1 or
        /// 0, and text is wrapped in N'' after SafeString.
        /// </summary>
        private void BuildExtraInsertFields(DefinitionItem item, ref string fields, ref string values)
        {
            switch (TABLE_NAME)
            {
                case "Leave_Types":
                case "leave_types":
                    fields = ", default_days, is_paid";
                    // IsPaid is written as 1 or 0, the same form the other boolean columns use
                    // below.
                    values = $", {item.DefaultDays}, {(item.IsPaid ? 1 : 0)}";
                    break;

                case "Tender_Sources":
                    fields = ", url";
                    values = $", N'{DatabaseHelper.SafeString(item.url)}'";
                    break;

                case "Tender_Eval_Criteria":
                    fields = ", max_score, criteria_type";
                    values = $", {item.max_score.ToString(CultureInfo.InvariantCulture)}, {item.criteria_type}";
                    break;

                case "Proposal_Templates":
                case "Pricing_Templates":
                    fields = ", description";
                    values = $", N'{DatabaseHelper.SafeString(item.description)}'";
                    break;

                case "departments":
                    fields = ", parent_dept_code, dept_phone, dept_email";
                    values = $", {item.ParentCode}, N'{DatabaseHelper.SafeString(item.Phone)}', N'{DatabaseHelper.SafeString(item.Email)}'";
                    break;

                case "job_titles":
                    fields = ", job_grade_code, requires_passport_or_exit, job_category_id, requires_prof_license";
                    // A JobCategoryId above 0 is written as the number, and 0 is written as SQL
                    // NULL. job_grade_code is written even when it is 0.
                    values = $", {item.ParentCode}, {(item.ExtraBool1 ? 1 : 0)}, {(item.JobCategoryId > 0 ? item.JobCategoryId.ToString() : "NULL")}, {(item.ExtraBool2 ? 1 : 0)}";
                    break;

                case "job_grades":
                    fields = ", min_salary, max_salary";
                    // An item holding MinSalary 3000 and MaxSalary 4500.75 produces ", 3000,
                    // 4500.75" here.
                    values = $", {item.MinSalary.ToString(CultureInfo.InvariantCulture)}, {item.MaxSalary.ToString(CultureInfo.InvariantCulture)}";
                    break;

                case "qualifications":
                    fields = ", qual_level";
                    values = $", {item.Level}";
                    break;

                case "skills":
                    fields = ", skill_category";
                    values = $", N'{DatabaseHelper.SafeString(item.Category)}'";
                    break;

                case "certifications":
                    fields = ", issuing_body";
                    values = $", N'{DatabaseHelper.SafeString(item.ExtraText1)}'";
                    break;

                case "nationalities":
                    fields = ", country_code";
                    values = $", N'{DatabaseHelper.SafeString(item.ExtraText1)}'";
                    break;

                case "allowance_types":
                    fields = ", calculation_type, default_amount, default_percentage, is_taxable, is_insurable";
                    values = $", N'{DatabaseHelper.SafeString(item.Category)}', {item.DefaultAmount.ToString(CultureInfo.InvariantCulture)}, {item.DefaultPercentage.ToString(CultureInfo.InvariantCulture)}, {(item.ExtraBool1 ? 1 : 0)}, {(item.ExtraBool2 ? 1 : 0)}";
                    break;

                case "deduction_types":
                    fields = ", calculation_type, default_amount, default_percentage, max_percentage, is_mandatory";
                    values = $", N'{DatabaseHelper.SafeString(item.Category)}', {item.DefaultAmount.ToString(CultureInfo.InvariantCulture)}, {item.DefaultPercentage.ToString(CultureInfo.InvariantCulture)}, {item.MaxPercentage.ToString(CultureInfo.InvariantCulture)}, {(item.ExtraBool1 ? 1 : 0)}";
                    break;

                case "evaluation_criteria":
                    fields = ", max_score, weight";
                    values = $", {item.max_score.ToString(CultureInfo.InvariantCulture)}, {item.Weight.ToString(CultureInfo.InvariantCulture)}";
                    break;

                case "training_types":
                    fields = ", is_internal";
                    values = $", {(item.ExtraBool1 ? 1 : 0)}";
                    break;

                case "training_categories":
                    fields = ", parent_cat_id";
                    values = $", {item.ParentCode}";
                    break;

                case "user_roles":
                    fields = ", description, is_system";
                    values = $", N'{DatabaseHelper.SafeString(item.description)}', {(item.ExtraBool1 ? 1 : 0)}";
                    break;

                case "user_groups":
                    fields = ", description";
                    values = $", N'{DatabaseHelper.SafeString(item.description)}'";
                    break;
            }
        }

        /// <summary>
        /// Builds an anonymous object whose property names equal the table's column names, so its
        /// JSON keys match the database. It is used for the new data in SaveItem and, through
        /// GetExistingRecord, for the old data. That shared shape is what makes their JSON
        /// comparable.
        /// </summary>
        private object BuildSyncData(DefinitionItem item)
        {
            // Holds the three base fields that every case repeats. The default case returns it
            // alone.
            var baseData = new
            {
                code = item.Code,
                aname = item.ArabicName,
                ename = item.EnglishName
            };

            switch (TABLE_NAME)
            {
                case "Leave_Types":
                case "leave_types":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        default_days = item.DefaultDays,
                        is_paid = item.IsPaid
                    };
                case "Tender_Sources":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        url = item.url
                    };

                case "Tender_Eval_Criteria":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        max_score = item.max_score,
                        criteria_type = item.criteria_type
                    };

                case "Proposal_Templates":
                case "Pricing_Templates":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        description = item.description
                    };

                case "departments":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        parent_dept_code = item.ParentCode,
                        dept_phone = item.Phone,
                        dept_email = item.Email
                    };

                case "job_titles":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        job_grade_code = item.ParentCode,
                        requires_passport_or_exit = item.ExtraBool1,
                        job_category_id = item.JobCategoryId > 0 ? (int?)item.JobCategoryId : null,
                        requires_prof_license = item.ExtraBool2
                    };

                case "job_grades":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        min_salary = item.MinSalary,
                        max_salary = item.MaxSalary
                    };

                case "qualifications":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        qual_level = item.Level
                    };

                case "skills":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        skill_category = item.Category
                    };

                case "certifications":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        issuing_body = item.ExtraText1
                    };

                case "nationalities":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        country_code = item.ExtraText1
                    };

                case "allowance_types":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        calculation_type = item.Category,
                        default_amount = item.DefaultAmount,
                        default_percentage = item.DefaultPercentage,
                        is_taxable = item.ExtraBool1,
                        is_insurable = item.ExtraBool2
                    };

                case "deduction_types":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        calculation_type = item.Category,
                        default_amount = item.DefaultAmount,
                        default_percentage = item.DefaultPercentage,
                        max_percentage = item.MaxPercentage,
                        is_mandatory = item.ExtraBool1
                    };

                case "evaluation_criteria":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        max_score = item.max_score,
                        weight = item.Weight
                    };

                case "training_types":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        is_internal = item.ExtraBool1
                    };

                case "training_categories":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        parent_cat_id = item.ParentCode
                    };

                case "user_roles":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        description = item.description,
                        is_system = item.ExtraBool1
                    };

                case "user_groups":
                    return new
                    {
                        baseData.code,
                        baseData.aname,
                        baseData.ename,
                        description = item.description
                    };

                // Tables with no extra columns are synced with code, aname and ename only.
                default:
                    return baseData;
            }
        }

        /// <summary>
        /// Runs the same SELECT as LoadData for a single code, rebuilds an item and passes it
        /// through LoadExtraFields and BuildSyncData. The result therefore has the same shape as
        /// the new data in SaveItem. It returns null when no row is found or when anything throws.
        /// </summary>
        private object GetExistingRecord(DefinitionItem item)
        {
            try
            {
                // Uses _extraFieldsSql, so ConfigureExtraColumns must already have run for the
                // current table.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename{_extraFieldsSql} FROM {TABLE_NAME} WHERE code = {item.Code}");

                if (dt.Rows.Count > 0)
                {
                    var tempItem = new DefinitionItem
                    {
                        Code = Convert.ToInt32(dt.Rows[0]["code"]),
                        ArabicName = dt.Rows[0]["aname"]?.ToString() ?? "",
                        EnglishName = dt.Rows[0]["ename"]?.ToString() ?? ""
                    };

                    LoadExtraFields(tempItem, dt.Rows[0]);
                    return BuildSyncData(tempItem);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Checks run in a fixed order: a non-zero code, then the administrator role, then screen
        /// delete permission, then DeleteGuard.CanDelete, and finally the user's confirmation. A
        /// null item throws on item.Code, and the Shift+Delete caller catches that.
        /// </summary>
        private void DeleteItem(DefinitionItem item)
        {
            // The blank trailing row has a real next code, so it passes this check. After
            // confirmation, it stops at the "Record not found" message below.
            if (item.Code == 0) return;
            if (!PermissionGate.IsAdmin)
            {
                msgs.Show(_language == 0 ? "❌ الحذف من هذه الشاشة متاح لمدير النظام فقط" : "❌ Deleting from this screen is restricted to the system administrator");
                return;
            }
            if (!PermissionGate.CanDeleteScreen(GetModuleForTable(TABLE_NAME), GetScreenKeyForTable(TABLE_NAME)))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف من هذه الشاشة" : "❌ You don't have permission to delete from this screen");
                return;
            }
            // DeleteGuard.CanDelete gets the table and code. When it returns false, this method
            // returns without a message of its own.
            if (!Work_Hub.Helpers.DeleteGuard.CanDelete(TABLE_NAME, item.Code)) return;
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Do you want to delete this record?"))
            {
                try
                {
                    // Read before deleting, both to detect a missing row and to give TrackDelete
                    // the values that were removed.
                    var deletedData = GetExistingRecord(item);

                    if (deletedData == null)
                    {
                        msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                        return;
                    }

                    // The delete runs on its own, outside any transaction with the tracking call
                    // that follows.
                    DatabaseHelper.ExecuteNonQuery($@"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");

                    _syncService?.TrackDelete(TABLE_NAME, item.Code, deletedData);

                    // The full reload rebuilds the list, including a new blank row and an updated
                    // record count.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
                }
                catch (Exception ex)
                {
                    UpdateStatus(ex.Message, false);
                }
            }
        }

        #endregion

        #region تحرير الخلايا

        /// <summary>
        /// Deferred to Input priority so the cell's editing template exists when the work runs. It
        /// searches below the cell content's parent for the first TextBox, focuses it and selects
        /// its text. PreparingCellForEdit also selects text, so the two overlap for text columns.
        /// </summary>
        private void DgItems_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // عند بدء التحرير، حدد محتوى الخلية
            Dispatcher.BeginInvoke(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var cellContent = cell.Column.GetCellContent(cell.Item);
                    if (cellContent != null)
                    {
                        var textBox = FindVisualChild<TextBox>(cellContent.Parent);
                        if (textBox != null)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// A TextBox editor gets focus with all its text selected. A ComboBox editor has its
        /// drop-down opened. Any other editor, such as a check box, is left alone. The closure
        /// captures e and reads EditingElement when the work runs later.
        /// </summary>
        private void DgItems_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var editTextBox = e.EditingElement as TextBox;
                if (editTextBox != null)
                {
                    editTextBox.Focus();
                    editTextBox.SelectAll();
                    return;
                }

                var editCombo = e.EditingElement as ComboBox;
                if (editCombo != null)
                    editCombo.IsDropDownOpen = true;
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// A depth-first search that returns the first match in child order, at any depth, or null.
        /// A null parent returns null immediately.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T dependencyObject)
                    return dependencyObject;

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Background priority runs this after loading and layout work. It selects and scrolls to
        /// the last row, which is normally the blank row. Editing starts only on the first load. If
        /// LoadData failed before adding anything, _items is empty and nothing happens.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);

                    int firstVisibleColumnIndex = FindFirstEditableColumn();
                    if (firstVisibleColumnIndex >= 0 && !_shownOnce)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstVisibleColumnIndex]);
                        dgItems.BeginEdit();
                    }
                    // Set even when no editable column was found, so later Loaded events never try
                    // again.
                    _shownOnce = true;
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns the index of the first visible, non-read-only column, or -1 when there is none.
        /// It is shared by Page_Loaded, BtnNew_Click and Enter navigation.
        /// </summary>
        private int FindFirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
            {
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            }
            return -1;
        }

        #endregion

        #region أحداث DataGrid

        /// <summary>
        /// Starts editing the current cell, but only when a current column exists.
        /// </summary>
        private void DgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null)
                dgItems.BeginEdit();
        }

        /// <summary>
        /// Rejecting a commit without edit permission sets e.Cancel, which keeps the cell in edit
        /// mode. A cancelled edit, meaning a non-commit action, is ignored.
        /// </summary>
        private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit && !PermissionGate.CanEditScreen(GetModuleForTable(TABLE_NAME), GetScreenKeyForTable(TABLE_NAME)))
            {
                e.Cancel = true;
                return;
            }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // When this event fires, the binding has not yet written the edited value into the
                // item. Deferring to Background priority lets SaveItem see the new value.
                Dispatcher.BeginInvoke(() =>
                {
                    var item = e.Row.Item as DefinitionItem;
                    if (item != null)
                    {
                        // Only the Arabic name is copied to the English one, never the reverse.
                        // For example, Arabic "مالية" with a blank English name saves both as
                        // "مالية".
                        if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                            item.EnglishName = item.ArabicName;

                        SaveItem(item);

                        // A new blank row is added only after the last editable column of the last
                        // row is committed and the row has a name. This runs whether or not
                        // SaveItem actually wrote the row.
                        bool isLastRow = _items.IndexOf(item) == _items.Count - 1;
                        if (isLastRow && IsLastEditableColumn(e.Column))
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArabicName) || !string.IsNullOrWhiteSpace(item.EnglishName))
                                AddEmptyRow();
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Returns false as soon as any later column is visible and editable. A column that is not
        /// found has index -1, so the scan starts at 0.
        /// </summary>
        private bool IsLastEditableColumn(DataGridColumn col)
        {
            int idx = dgItems.Columns.IndexOf(col);
            for (int i = idx + 1; i < dgItems.Columns.Count; i++)
            {
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            }
            return true;
        }

        #endregion

        #region أوامر لوحة المفاتيح

        /// <summary>
        /// Shift+Delete deletes the current row. Exceptions are swallowed, and the key is marked
        /// handled only when DeleteItem returns normally. Enter is always marked handled, which
        /// replaces the grid's default move-down behavior with the move-right logic below.
        /// </summary>
        private void DgItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                try
                {
                    DeleteItem(dgItems.CurrentCell.Item as DefinitionItem);
                    e.Handled = true;
                }
                catch { }
            }
            else if (e.Key == Key.Enter)
            {
                e.Handled = true;

                var currentCell = dgItems.CurrentCell;
                if (currentCell.Column == null) return;

                // The cell is committed before the row. The cell commit raises CellEditEnding,
                // which schedules the save.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                int currentRowIndex = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int currentColumnIndex = dgItems.Columns.IndexOf(currentCell.Column);

                int nextColIdx = -1;
                for (int i = currentColumnIndex + 1; i < dgItems.Columns.Count; i++)
                {
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    {
                        nextColIdx = i;
                        break;
                    }
                }

                // Moves to the next visible, editable column in the same row. Hidden per-table
                // columns and read-only ones are skipped.
                if (nextColIdx >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[currentRowIndex], dgItems.Columns[nextColIdx]);
                    dgItems.BeginEdit();
                }
                else
                {
                    int nextRowIdx = currentRowIndex + 1;

                    // On the last row, Enter stops here. A blank row added by the deferred
                    // CellEditEnding work is not entered automatically.
                    if (nextRowIdx >= dgItems.Items.Count)
                    {
                        return;
                    }

                    int firstEditCol = FindFirstEditableColumn();
                    if (firstEditCol >= 0)
                    {
                        dgItems.SelectedIndex = nextRowIdx;
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nextRowIdx], dgItems.Columns[firstEditCol]);
                        dgItems.ScrollIntoView(dgItems.Items[nextRowIdx]);
                        // BeginEdit is queued at Input priority so that it runs after the new
                        // current cell and scroll position have been processed.
                        Dispatcher.BeginInvoke(() => dgItems.BeginEdit(), System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }
        }

        #endregion

        #region تطبيق الدرجات على الموظفين

        /// <summary>نتيجة فحص رواتب الموظفين مقابل نطاقات الدرجات</summary>
        private sealed class GradeScan
        {
            /// <summary>
            /// Bands is the number of active grade ranges, and a value of 0 tells the caller that
            /// nothing could be checked. Matching, NoSalary and OutOfRange count employees that
            /// will not change. Each entry in Changes is an employee, the grade chosen for them,
            /// and whether they had a grade above 0 before.
            /// </summary>
            public int Bands;
            public int Matching;
            public int NoSalary;
            public int OutOfRange;
            public List<(string EmpCode, int GradeId, bool HadGrade)> Changes = new List<(string, int, bool)>();
        }

        /// <summary>
        /// فحص رواتب الموظفين النشطين ومعرفة الدرجة المناسبة لكلٍ منهم،
        /// دون كتابة في قاعدة البيانات.
        /// </summary>
        private static GradeScan ScanEmployeeGrades()
        {
            // Static and read-only, so BtnApplyGrades_Click can run it on a worker thread. Each
            // active employee's salary is classified as missing (0 or less), outside all ranges,
            // already matching, or needing a change.
            var scan = new GradeScan();
            var bands = JobGradeBands.LoadActive();
            scan.Bands = bands.Count;
            if (bands.Count == 0) return scan;

            // The salary is the first non-zero value among three sources. The first is the summed
            // active, non-deleted allowances with allowance_type_id 1. The second is the
            // basic_salary of the latest current salary row. The third is employees.basic_salary,
            // and 0 is used if all are missing. NULLIF lets a zero fall through: an allowance sum
            // of 0 with a salary row of 4000 gives 4000.
            var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT e.emp_code, e.job_grade_id,
                       ISNULL(NULLIF(a.amount, 0), ISNULL(NULLIF(s.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic_salary
                FROM employees e
                LEFT JOIN (SELECT emp_id, SUM(amount) AS amount FROM employee_allowances
                           WHERE allowance_type_id = 1 AND ISNULL(is_active, 1) = 1 AND ISNULL(is_deleted, 0) = 0
                           GROUP BY emp_id) a ON a.emp_id = e.emp_code
                LEFT JOIN (SELECT emp_id, basic_salary, ROW_NUMBER() OVER (PARTITION BY emp_id ORDER BY effective_date DESC) AS rn
                           FROM employee_salaries WHERE is_current = 1) s ON s.emp_id = e.emp_code AND s.rn = 1
                WHERE e.is_active = 1");

            foreach (DataRow r in dt.Rows)
            {
                string empCode = r["emp_code"]?.ToString() ?? "";
                // Rows without an employee code are skipped without being counted anywhere.
                if (string.IsNullOrWhiteSpace(empCode)) continue;

                decimal wage = r["basic_salary"] != DBNull.Value ? Convert.ToDecimal(r["basic_salary"]) : 0m;
                if (wage <= 0) { scan.NoSalary++; continue; }

                int currentGrade = r["job_grade_id"] != DBNull.Value ? Convert.ToInt32(r["job_grade_id"]) : 0;
                // The current grade is passed to JobGradeBands.Pick together with the salary. A
                // null result means no range was picked, and the employee is counted as out of
                // range.
                var band = JobGradeBands.Pick(bands, wage, currentGrade);
                if (band == null) { scan.OutOfRange++; continue; }

                if (band.Code == currentGrade) scan.Matching++;
                else scan.Changes.Add((empCode, band.Code, currentGrade > 0));
            }
            return scan;
        }

        /// <summary>
        /// تحديث job_grade_id لكل موظف مجموعة، مع تسجيل العملية في سجل المزامنة.
        /// </summary>
        private int ApplyGradeChanges(List<(string EmpCode, int GradeId, bool HadGrade)> changes)
        {
            // Changes are grouped by target grade, so each UPDATE sets a single grade for many
            // employees. Each group is split into batches of 200; for example, 450 employees
            // moving to grade 3 produce three statements of 200, 200 and 50. The updates are not
            // wrapped in a transaction. An exception leaves earlier batches written and propagates
            // to the caller.
            int updated = 0;
            foreach (var group in changes.GroupBy(c => c.GradeId))
            {
                foreach (var batch in group.Chunk(200))
                {
                    var inList = string.Join(",", batch.Select(c => "N'" + DatabaseHelper.SafeString(c.EmpCode) + "'"));
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET job_grade_id = {group.Key} WHERE emp_code IN ({inList})");

                    foreach (var c in batch)
                    {
                        var syncData = new Dictionary<string, object> { { "emp_code", c.EmpCode }, { "job_grade_id", group.Key } };
                        // Each employee is recorded as an update of the "employees" table with id
                        // 0, using the same dictionary as both old and new data. Tracking failures
                        // are ignored.
                        try { _syncService?.TrackUpdate("employees", 0, syncData, syncData); } catch { }
                    }
                    // Counts the employees in the batches that ran, not the rows the database
                    // reports as affected.
                    updated += batch.Length;
                }
            }
            return updated;
        }

        /// <summary>
        /// The button is disabled for the whole run and re-enabled in finally. The flow is: commit
        /// any open edit, scan on a worker thread, stop if there are no ranges, and optionally
        /// exclude employees who already have a grade. Then the user confirms, and the updates run
        /// on a worker thread. Any exception is shown in the status line.
        /// </summary>
        private async void BtnApplyGrades_Click(object sender, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            btnApplyGrades.IsEnabled = false;
            try
            {
                // حفظ أي خلية مفتوحة للتحرير قبل الفحص
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                // ContextIdle is a lower priority than Background. Awaiting it lets the save that
                // CellEditEnding queued at Background priority finish first, so the scan reads the
                // grade ranges just edited.
                await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                UpdateStatus(ar ? "جارٍ فحص رواتب الموظفين..." : "Checking employee salaries...", true);
                var scan = await System.Threading.Tasks.Task.Run(() => ScanEmployeeGrades());

                // The summary lists the employees who will not change, and it is appended to the
                // final messages below.
                string summary = ar
                    ? $"\n\nلن يتغير:\n• درجتهم مطابقة لرواتبهم: {scan.Matching}\n• رواتبهم خارج كل النطاقات: {scan.OutOfRange}\n• بلا راتب أساسي: {scan.NoSalary}"
                    : $"\n\nWill not change:\n• Grade already matches the salary: {scan.Matching}\n• Salary outside all ranges: {scan.OutOfRange}\n• No basic salary: {scan.NoSalary}";

                if (scan.Bands == 0)
                {
                    UpdateStatus(ar ? "لا توجد درجات محددة الحدود" : "No grades with salary ranges", false);
                    msgs.Show(ar ? "أدخل الحد الأدنى والحد الأقصى للراتب في الدرجات أولًا، ثم أعد المحاولة."
                                 : "Enter the minimum and maximum salary for the grades first, then try again.");
                    return;
                }

                var toApply = scan.Changes;
                // For example, with 10 changes of which 4 already have a grade, the user is asked
                // about those 4. Answering no keeps only the 6 employees who have no grade.
                int replacing = toApply.Count(c => c.HadGrade);
                if (replacing > 0)
                {
                    string q = ar
                        ? $"لدى {replacing} موظف درجة مسجلة لا تطابق راتبه.\nهل تريد استبدال درجاتهم أيضًا؟\n\nنعم: تحديثهم مع من ليست لهم درجة.\nلا: إبقاء درجاتهم الحالية."
                        : $"{replacing} employee(s) have a recorded grade that does not match their salary.\nReplace their grades as well?\n\nYes: update them together with employees who have no grade.\nNo: keep their current grades.";
                    if (!msk_ask.Show(q))
                        toApply = toApply.Where(c => !c.HadGrade).ToList();
                }

                if (toApply.Count == 0)
                {
                    UpdateStatus(ar ? "لا يوجد موظفون يحتاجون تحديثًا" : "No employees need updating", true);
                    msgs.Show((ar ? "لا يوجد موظفون يحتاجون تحديثًا." : "No employees need updating.") + summary);
                    return;
                }

                string q2 = ar
                    ? $"سيتم تحديث الدرجة الوظيفية لعدد {toApply.Count} موظف حسب الراتب الأساسي. هل تريد المتابعة؟"
                    : $"The job grade of {toApply.Count} employee(s) will be updated from the basic salary. Continue?";
                // Declining here changes nothing in the database and only reports the
                // cancellation.
                if (!msk_ask.Show(q2 + summary)) { UpdateStatus(ar ? "تم الإلغاء" : "Cancelled", true); return; }

                UpdateStatus(ar ? "جارٍ تحديث درجات الموظفين..." : "Updating employee grades...", true);
                int n = await System.Threading.Tasks.Task.Run(() => ApplyGradeChanges(toApply));
                UpdateStatus(ar ? $"✅ تم تحديث درجة {n} موظف" : $"✅ Updated the grade of {n} employee(s)", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
            finally { btnApplyGrades.IsEnabled = true; }
        }

        /// <summary>
        /// فتح نافذة دمج قسم مكرر — متاحة لمدير النظام فقط
        /// </summary>
        private void BtnMergeDept_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets this page's language and SyncService. The grid is reloaded only when
            // the dialog reports a merge.
            var dlg = new DepartmentMergeWindow(_language, _syncService) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
            if (dlg.Merged) LoadData();
        }

        #endregion

        #region أزرار الواجهة

        /// <summary>
        /// Adds no row. It jumps to the last row, which is normally the blank row, and starts
        /// editing there. The grid takes focus first so that the deferred BeginEdit applies to it.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);

                dgItems.Focus();
                int firstVisibleColumnIndex = FindFirstEditableColumn();
                if (firstVisibleColumnIndex >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstVisibleColumnIndex]);
                }

                Dispatcher.BeginInvoke(() => dgItems.BeginEdit(), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// زر الطباعة في هيدر الشاشة: تجهيز الأعمدة والبيانات ثم فتح معاينة التقرير.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Fills App's static report fields and then opens PrintPreviewWindow as a modal
            // dialog. Any exception is swallowed without a status message.
            try
            {
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // تصفير واسع يشمل الحقول الإضافية لكل الشاشات
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Indexes 0 to 20 of the secondary width, header and label arrays are reset before
                // this page writes its own values.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // أعمدة جدول التقرير تتبع أعمدة الجدول المرئية فعليًا
                App.rep_cols_w[1] = 4;
                // Report columns 1 to 3 start with widths 4, 8 and 8. reportColCount holds the
                // next free report column index, which later becomes the start of the loop that
                // hides unused columns.
                App.rep_cols_w[2] = 8;
                App.rep_cols_w[3] = 8;
                int reportColCount = 4; // كود + الأعمدة المرئية الثلاثة الأولى

                // The headers of the first three report columns are taken from grid columns 0 to 2
                // by position, whether or not those columns are visible.
                App.rep_cols[1] = dgItems.Columns[0].Header?.ToString() ?? "";
                App.rep_cols[2] = dgItems.Columns[1].Header?.ToString() ?? "";
                App.rep_cols[3] = dgItems.Columns[2].Header?.ToString() ?? "";

                int colIdx = 4;
                // Each visible grid column after index 2, except the delete column, is appended
                // from report index 4 on. Check box columns get width 3 and all others width 5.
                // For departments, parent, phone and email become report columns 4 to 6, and
                // reportColCount ends at 7.
                foreach (var col in dgItems.Columns)
                {
                    // تخطَّ عمود الإجراء (زر الحذف) نفسه إن وُجد
                    if (col.Visibility == Visibility.Visible && dgItems.Columns.IndexOf(col) > 2
                        && !Work_Hub.Helpers.DeleteGuard.IsDeleteColumn(col))
                    {
                        App.rep_cols[colIdx] = col.Header?.ToString() ?? "";
                        App.rep_cols_w[colIdx] = col is DataGridCheckBoxColumn ? 3 : 5;
                        colIdx++;
                        reportColCount++;
                    }
                }

                // عروض أعمدة خاصة ببعض الجداول
                switch (TABLE_NAME)
                {
                    case "Leave_Types":
                    case "leave_types":
                    case "departments":
                    case "Tender_Sources":
                    case "Tender_Eval_Criteria":
                    case "Proposal_Templates":
                    case "Pricing_Templates":
                        // These fixed widths replace the widths set by the loop for the listed
                        // tables.
                        App.rep_cols_w[1] = 1; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 5;
                        App.rep_cols_w[4] = 3.5; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3.5;
                        break;
                    case "qualifications":
                    case "job_titles":
                    case "skills":
                    case "nationalities":
                        App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 7; App.rep_cols_w[4] = 3;
                        break;
                    case "certifications":
                        App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 6; App.rep_cols_w[4] = 5;
                        break;
                    case "job_grades":
                        App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 6;
                        App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;
                        break;
                    case "training_types":
                    case "user_roles":
                    case "allowance_types":
                    case "deduction_types":
                    case "evaluation_criteria":
                    case "training_categories":
                    case "user_groups":
                        // For these tables no widths are set. ConfigureExtraColumns only repeats
                        // the same column visibility and SQL, so the widths from the loop stay in
                        // place.
                        ConfigureExtraColumns();
                        break;
                }

                // Every data array has one more slot than _items. Slots beyond the last printed
                // row stay null.
                int rowCount = _items.Count + 1;
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];

                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];

                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];

                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int i = 0; i < _items.Count; i++)
                {
                    // Printing stops at the first row with both names blank. Normally that is the
                    // trailing blank row, but a blank row in the middle would also end the
                    // printout there.
                    if (string.IsNullOrWhiteSpace(_items[i].ArabicName) && string.IsNullOrWhiteSpace(_items[i].EnglishName))
                        break;

                    App.data1[i] = _items[i].Code.ToString();
                    App.data2[i] = _items[i].ArabicName?.Trim() ?? "";
                    App.data3[i] = _items[i].EnglishName?.Trim() ?? "";

                    FillPrintExtraData(i);
                }

                // Every report column from reportColCount up to 26 gets header -10 and width 0. In
                // the departments example, columns 7 to 26 are cleared this way.
                for (int i = reportColCount; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }

                App.ReportName = txtPageTitle.Text;
                // The report key "Store_code" and the page title are passed to the preview window
                // as they are.
                var reportWin = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                reportWin.ApplyTheme(_isDarkMode);
                reportWin.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Slots 4 to 8 for row i are cleared first, so columns a table does not use print as empty
        /// text. Flags print as "True" or "False". Amounts formatted with "N2" follow the current
        /// culture; in en-US, 1500 prints as "1,500.00".
        /// </summary>
        private void FillPrintExtraData(int i)
        {
            App.data4[i] = ""; App.data5[i] = ""; App.data6[i] = "";
            App.data7[i] = ""; App.data8[i] = "";

            switch (TABLE_NAME)
            {
                case "Leave_Types":
                case "leave_types":
                    App.data4[i] = _items[i].DefaultDays.ToString();
                    App.data5[i] = _items[i].IsPaid.ToString();
                    break;
                case "Tender_Sources":
                    App.data4[i] = _items[i].url;
                    break;
                case "Tender_Eval_Criteria":
                    App.data4[i] = _items[i].max_score.ToString();
                    App.data5[i] = _items[i].criteria_type.ToString();
                    break;
                case "Proposal_Templates":
                case "Pricing_Templates":
                    App.data4[i] = _items[i].description;
                    break;
                case "departments":
                    App.data4[i] = _items[i].ParentCode.ToString();
                    App.data5[i] = _items[i].Phone;
                    App.data6[i] = _items[i].Email;
                    break;
                case "job_titles":
                    // Only the grade code is printed for job titles; the flags and category are
                    // not.
                    App.data4[i] = _items[i].ParentCode.ToString();
                    break;
                case "job_grades":
                    App.data4[i] = _items[i].MinSalary.ToString("N2");
                    App.data5[i] = _items[i].MaxSalary.ToString("N2");
                    break;
                case "qualifications":
                    App.data4[i] = _items[i].Level.ToString();
                    break;
                case "skills":
                    App.data4[i] = _items[i].Category;
                    break;
                case "certifications":
                    App.data4[i] = _items[i].ExtraText1;
                    break;
                case "nationalities":
                    App.data4[i] = _items[i].ExtraText1;
                    break;
                case "allowance_types":
                    App.data4[i] = _items[i].Category;
                    App.data5[i] = _items[i].DefaultAmount.ToString("N2");
                    App.data6[i] = _items[i].DefaultPercentage.ToString("N2");
                    App.data7[i] = _items[i].ExtraBool1.ToString();
                    App.data8[i] = _items[i].ExtraBool2.ToString();
                    break;
                case "deduction_types":
                    App.data4[i] = _items[i].Category;
                    App.data5[i] = _items[i].DefaultAmount.ToString("N2");
                    App.data6[i] = _items[i].DefaultPercentage.ToString("N2");
                    App.data7[i] = _items[i].MaxPercentage.ToString("N2");
                    App.data8[i] = _items[i].ExtraBool1.ToString();
                    break;
                case "evaluation_criteria":
                    App.data4[i] = _items[i].max_score.ToString();
                    App.data5[i] = _items[i].Weight.ToString();
                    break;
                case "training_types":
                    App.data4[i] = _items[i].ExtraBool1.ToString();
                    break;
                case "training_categories":
                    App.data4[i] = _items[i].ParentCode.ToString();
                    break;
                case "user_roles":
                    App.data4[i] = _items[i].description;
                    App.data5[i] = _items[i].ExtraBool1.ToString();
                    break;
                case "user_groups":
                    App.data4[i] = _items[i].description;
                    break;
            }
        }

        /// <summary>
        /// The two training tables open their own help windows. Every other table opens one shared
        /// window that is given the page title, icon and header color.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // شاشتا تصنيفات التدريب والدورات لديهما شاشة شرح خاصة باسميهما
            if (TABLE_NAME == "training_categories")
            {
                new Work_Hub.Windows.TrainingCatHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
                return;
            }
            if (TABLE_NAME == "training_types")
            {
                new Work_Hub.Windows.TrainingTypeHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
                return;
            }
            // باقي شاشات التعريفات البسيطة: شاشة شرح موحدة معبأة بالاسم والأيقونة واللون
            new Work_Hub.Windows.SimpleDefinitionHelpWindow(
                _language, txtPageTitle.Text, PAGE_ICON, HEADER_COLOR) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Only collapses this control; restoring it is left to whatever hosts the page.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// If the host window is a desktop, that window closes the page. Otherwise a ContentControl
        /// parent has its content cleared. Any other kind of host leaves the page open.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw)
            {
                mw.CloseCurrentPage();
            }
            else if (Parent is ContentControl cc)
            {
                cc.Content = null;
            }
        }

        #endregion

        #region دوال مساعدة

        private void UpdateRecordsCount()
        {
            // The blank row is not counted; for example, 5 saved rows plus 1 blank row show "5
            // records". LoadData is the only caller, so rows saved while editing appear in the
            // count only after a reload.
            int count = _items.Count > 0 ? _items.Count - 1 : 0;
            txtRecordsCount.Text = _language == 0 ? $"{count} سجل" : $"{count} records";
        }

        /// <summary>
        /// A failed toast is ignored. The status text and the indicator color are always updated,
        /// with one fill for success and another for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // موحد: رسالة مؤقتة بالبند المنبثق حسب إعداد المستخدم، ثم تعود إلى السطر الثابت
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #endregion

        #region IThemeable

        /// <summary>
        /// Stores the mode and sets the same named brush resources in both branches, then refreshes
        /// the grid items so existing rows pick up the new brushes. It is public through IThemeable
        /// and is also called once by the constructor.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["GridHeaderBrush"] = ToBrush("#334155");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["GridRowBrush"] = ToBrush("#1E293B");
                Resources["GridAltRowBrush"] = ToBrush("#273548");
                Resources["GridTextBrush"] = ToBrush("#E2E8F0");
                Resources["GridEditBrush"] = ToBrush("#FFFFFF");
                Resources["GridLineBrush"] = ToBrush("#334155");
                Resources["GridSelectedBrush"] = ToBrush("#1E3A5F");
                Resources["GridHoverBrush"] = ToBrush("#273548");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = ToBrush("#475569");
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = ToBrush("#F8FAFC");
                Resources["GridTextBrush"] = ToBrush("#1E293B");
                Resources["GridEditBrush"] = ToBrush("#1E293B");
                Resources["GridLineBrush"] = ToBrush("#E2E8F0");
                Resources["GridSelectedBrush"] = ToBrush("#DBEAFE");
                Resources["GridHoverBrush"] = ToBrush("#F1F5F9");
            }

            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush on every call and throws if the string cannot be parsed as a color.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        #endregion

        #region ApplyLanguage

        /// <summary>
        /// Language 0 gives Arabic text and right-to-left flow; any other value gives English and
        /// left-to-right. Shared columns get headers that depend on TABLE_NAME: colExtraBool1 reads
        /// "Needs Passport/Exit" for job titles and "Taxable" for allowance types. The constructor
        /// is the only caller, so a language change requires a new page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = ARABIC_TITLE;
                txtPageSubtitle.Text = ARABIC_SUB_TITLE;
                lblGridTitle.Text = Arabic_GridTitle;
                txtNewBtn.Text = "جديد";
                txtMergeDeptBtn.Text = "دمج قسم مكرر";
                txtDeleteBtn.Text = "طباعه";
                txtStatus.Text = "جاهز";
                txtApplyGradesBtn.Text = "تطبيق على الموظفين";
                btnApplyGrades.ToolTip = "تعيين درجة الموظفين النشطين حسب الراتب الأساسي والحدود المسجلة هنا";

                colCode.Header = "الكود";
                colArabicName.Header = "الاسم العربي";
                colEnglishName.Header = "الاسم الإنجليزي";
                colDefaultDays.Header = "الأيام";
                colIsPaid.Header = "مدفوعة";
                colURl.Header = "الرابط";
                colmax_score.Header = "الحد الأقصى للنقاط";
                colcriteria_type.Header = "نوع المعايير";
                coldescription.Header = "الوصف";
                // The same column is labeled as a grade for job titles, as a parent category for
                // training categories, and as a parent department otherwise.
                colParentCode.Header = TABLE_NAME == "job_titles" ? "الدرجة" :
                                       TABLE_NAME == "training_categories" ? "التصنيف الرئيسي" : "القسم الرئيسي";
                colPhone.Header = "الهاتف";
                colEmail.Header = "البريد الإلكتروني";
                colMinSalary.Header = "الحد الأدنى للراتب";
                colMaxSalary.Header = "الحد الأقصى للراتب";
                colLevel.Header = "المستوى";
                // Skills show their own category. Allowance and deduction types use this column
                // for their calculation type.
                colCategory.Header = TABLE_NAME == "skills" ? "التصنيف" : "طريقة الحساب";
                colExtraText1.Header = TABLE_NAME == "nationalities" ? "رمز الدولة" : "جهة الإصدار";
                colDefaultAmount.Header = "المبلغ الافتراضي";
                colDefaultPercentage.Header = "النسبة %";
                colExtraBool1.Header = TABLE_NAME == "deduction_types" ? "إلزامي" :
                                       TABLE_NAME == "training_types" ? "داخلي" :
                                       TABLE_NAME == "user_roles" ? "نظامي" :
                                       TABLE_NAME == "job_titles" ? "تحتاج جواز/خروجية" : "خاضع للضريبة";
                colExtraBool2.Header = TABLE_NAME == "allowance_types" ? "قابل للتأمين" :
                                       TABLE_NAME == "job_titles" ? "يتطلب ترخيصاً مهنياً" : "إلزامي";
                colJobCategory.Header = "الفئة الوظيفية";
                colMaxPercentage.Header = "أقصى نسبة %";
                colWeight.Header = "الوزن";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = ENGLISH_TITLE;
                txtPageSubtitle.Text = ENGLISH_SUB_TITLE;
                lblGridTitle.Text = English_GridTitle;
                txtNewBtn.Text = "New";
                txtMergeDeptBtn.Text = "Merge Duplicate";
                txtDeleteBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtApplyGradesBtn.Text = "Apply to Employees";
                btnApplyGrades.ToolTip = "Set the grade of active employees from their basic salary and the ranges entered here";

                colCode.Header = "Code";
                colArabicName.Header = "Arabic Name";
                colEnglishName.Header = "English Name";
                colDefaultDays.Header = "Days";
                colIsPaid.Header = "Paid";
                colURl.Header = "URL";
                colmax_score.Header = "Max Score";
                colcriteria_type.Header = "Criteria Type";
                coldescription.Header = "Description";
                // Uses the same table-based choice as the Arabic branch, so the two languages
                // label the shared column alike.
                colParentCode.Header = TABLE_NAME == "job_titles" ? "Grade" :
                                       TABLE_NAME == "training_categories" ? "Parent Category" : "Parent Dept";
                colPhone.Header = "Phone";
                colEmail.Header = "Email";
                colMinSalary.Header = "Min Salary";
                colMaxSalary.Header = "Max Salary";
                colLevel.Header = "Level";
                colCategory.Header = TABLE_NAME == "skills" ? "Category" : "Calc. Type";
                colExtraText1.Header = TABLE_NAME == "nationalities" ? "Country Code" : "Issuing Body";
                colDefaultAmount.Header = "Default Amount";
                colDefaultPercentage.Header = "Percentage %";
                // Evaluated in order, so the first matching table wins. Allowance types fall
                // through to the "Taxable" default.
                colExtraBool1.Header = TABLE_NAME == "deduction_types" ? "Mandatory" :
                                       TABLE_NAME == "training_types" ? "Internal" :
                                       TABLE_NAME == "user_roles" ? "System" :
                                       TABLE_NAME == "job_titles" ? "Needs Passport/Exit" : "Taxable";
                colExtraBool2.Header = TABLE_NAME == "allowance_types" ? "Insurable" :
                                       TABLE_NAME == "job_titles" ? "Requires Prof. License" : "Mandatory";
                colJobCategory.Header = "Job Category";
                colMaxPercentage.Header = "Max %";
                colWeight.Header = "Weight";
            }
        }

        #endregion
    }
}
