/*
 * Shows a monthly attendance sheet for a chosen year and month, filtered by department, company,
 * project and employee, as a grid with three lines per employee (working status, normal overtime,
 * Friday/holiday overtime) and one column per day. The constructor checks access and fills the
 * filter lists, then LoadCalendar builds the sheet with AttendanceSheetBuilder.Build on the thread
 * pool. The first build takes the first 150 employees, and the rest arrive in background batches
 * that are merged into the grid once. _loadSeq lets only the latest load touch the UI. _sheet and
 * _lines feed the grid, the summary, the double-click details and printing, and printing is
 * refused while _restLoading is set. Remarks typed on a working-status line are written to
 * attendance_remarks at once and also recorded in the sync service when one exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class AttendanceCalendarPage : UserControl, IThemeable
    {
        /// <summary>
        /// Copied from App once; 0 selects the Arabic texts, the Arabic SQL name columns and
        /// right-to-left layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private int _currentYear;
        private int _currentMonth;
        /// <summary>
        /// 0 means all departments and matches the Id of the first entry that LoadDepartments adds.
        /// </summary>
        private int _filterDeptId = 0;
        /// <summary>
        /// "All" matches the Id of the first subsidiary entry, and CmbSubsidiary_SelectionChanged
        /// falls back to it when nothing is selected.
        /// </summary>
        private string _filterSubsidiary = "All";
        /// <summary>
        /// "" means no project filter; the all-projects search entry carries "" as its code, and
        /// SearchProject_ItemSelected stores the chosen code here.
        /// </summary>
        private string _filterProject = "";

        /// <summary>
        /// Same convention as the project filter: "" is the all-employees entry and a code limits
        /// the sheet to that one employee.
        /// </summary>
        private string _filterEmp = "";
        // شاشة مشمولة بالصلاحيات
        private readonly SyncService _syncService;
        /// <summary>
        /// Key passed to every PermissionGate call for access, edit rights and button rules.
        /// </summary>
        private const string SCREEN_KEY = "AttendanceCalendarForm";
        /// <summary>
        /// Each LoadCalendar call increments this and keeps its own copy. After every await the
        /// copy is compared with the field, and a mismatch makes the older call return without
        /// touching the grid. Example: two quick filter changes take 5 and 6, so when load 5
        /// resumes it sees 6 and stops.
        /// </summary>
        private int _loadSeq;                 // لمنع ارتداد الاستجابات عند تغيّر الفلاتر سريعاً
        /// <summary>
        /// Starts as an empty Result so code that reads it before the first load completes does not
        /// meet a null _sheet.
        /// </summary>
        private AttendanceSheetBuilder.Result _sheet = new AttendanceSheetBuilder.Result();
        /// <summary>
        /// Grid source holding three SheetLineItem entries per sheet row, in row order. Each load
        /// replaces the list and re-binds it rather than editing it in place.
        /// </summary>
        private List<SheetLineItem> _lines = new List<SheetLineItem>();
        /// <summary>
        /// Read from PermissionGate in the constructor. When false, import, the weekly-rest option
        /// and remark editing are blocked.
        /// </summary>
        private bool _canEdit = true;

        // التحميل يبدأ بدفعة أولى لأوائل الموظفين ثم يُكمِل الباقي بالخلفية على دفعات.
        private const int FirstChunk = 150;
        /// <summary>
        /// True while the background batches after the first chunk are running; BtnPrint_Click
        /// refuses to print during that time, and only the current load clears it.
        /// </summary>
        private bool _restLoading;
        /// <summary>
        /// Take for every batch after the first. With 1000 employees the batches use Skip 150 and
        /// Skip 750, each with Take 600.
        /// </summary>
        private const int RestChunk = 600;
        private bool _restW;                  // خيار المستخدم: اعتبار الراحة الأسبوعية W بدل الفارغ

        /// <summary>
        /// Reads the global language and theme and creates the sync service. It returns before
        /// loading anything when the access gate refuses; otherwise it fills the filters, applies
        /// texts and theme and starts the first load.
        /// </summary>
        public AttendanceCalendarPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // خدمة التزامن
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { _syncService = null; }

            // بوابة الصلاحيات — لا يُحمَّل شىء قبل التحقق
            if (!PermissionGate.RequireAccess(this, "attendance", SCREEN_KEY, true)) return;
            // Edit rights are read once here; the Loaded handler, ChkRestW_Click,
            // BtnImportSheet_Click and DgCalendar_BeginningEdit all rely on this cached value.
            _canEdit = PermissionGate.CanEditScreen("attendance", SCREEN_KEY);
            // Button rules are applied on Loaded, once the visual tree exists. For read-only users
            // the import button is collapsed and the weekly-rest checkbox is disabled.
            Loaded += (s, e) =>
            {
                PermissionGate.ApplyToButtons(this, "attendance", SCREEN_KEY);
                if (!_canEdit)
                {
                    btnImportSheet.Visibility = Visibility.Collapsed;           // استيراد = تحرير
                    chkRestW.IsEnabled = false;                                   // خيار عام → إداري فقط
                }
            };

            // The page opens on the current month; the navigation handlers change these two fields
            // and reload.
            _currentYear = DateTime.Today.Year;
            _currentMonth = DateTime.Today.Month;

            // Filters are filled before the first load so that their 'all' entries are current.
            // The selection handlers check IsLoaded, so selections made here do not start extra
            // loads.
            LoadDepartments();
            LoadSubsidiaryFilter();
            LoadProjectFilter();
            LoadEmployeeFilter();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadCalendar is async void, so the constructor returns while the first batch is
            // still being built.
            LoadCalendar();
        }

        #region Load

        /// <summary>
        /// Fills the department combo with an 'all' entry of Id 0 followed by the active
        /// departments, ordered by the localized name. Any error leaves the combo as it was.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                var list = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                // The column name comes from a fixed pair, so only aname or ename is placed into
                // the query text.
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} AS dname FROM departments WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    list.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = list;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                // Index 0 is the 'all' entry, which agrees with the initial _filterDeptId of 0.
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Each text is used both as the first search entry and as the label shown when that filter
        /// is cleared.
        /// </summary>
        private string AllProjectsText => _language == 0 ? "— كل المشاريع —" : "— All projects —";
        private string AllEmployeesText => _language == 0 ? "— كل الموظفين —" : "— All employees —";

        // فلتر المشروع — من جدول projects؛ يظهر الكود مع الاسم إن وُجد.
        private void LoadProjectFilter()
        {
            // Uses the localized project name, falling back to aname when it is null or empty.
            // Rows whose is_deleted reads 1 or true in any letter case are excluded, and a null is
            // treated as '0'.
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS pname FROM projects
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY pname");
                if (dt.Rows.Count == 0) return;    // لا مشاريع — يبقى الفلتر مخفياً ولا يقيّد شيئاً

                searchProject.Language = _language;
                searchProject.ApplyTheme(_isDarkMode);
                // Clearing first keeps a repeated call from duplicating entries.
                searchProject.Clear();
                searchProject.AddItem(AllProjectsText, "");
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["code"]?.ToString()?.Trim() ?? "";
                    var name = r["pname"]?.ToString()?.Trim() ?? "";
                    // Example: code P7 with name Tower shows "P7 — Tower"; an empty name, or one
                    // equal to the code, shows just P7. The value passed is always the bare code.
                    searchProject.AddItem(name == code || name.Length == 0 ? code : code + " — " + name, code);   // ← تحديد الموظف/المشروع: الكود والاسم
                }
                // Whenever the list is filled, the filter is reset to all projects before the
                // panel is shown.
                _filterProject = "";
                txtProjectFilter.Text = AllProjectsText;
                pnlFilterProject.Visibility = Visibility.Visible;
            }
            catch { }
        }

        // فلتر «الشركة» — من جدول subsidiaries.
        private void LoadSubsidiaryFilter()
        {
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                // Only active, non-deleted subsidiaries, sorted by sort_order and then by name.
                // The localized name falls back to aname only when it is null, not when it is
                // empty.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, aname) AS Name FROM subsidiaries " +
                    "WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') " +
                    "AND is_active=1 ORDER BY sort_order, " + nameCol);
                // With no rows, the combo and its label keep the visibility set in the markup, and
                // _filterSubsidiary stays "All".
                if (dt.Rows.Count >= 1)
                {
                    // The Ids are strings, and the first entry's "All" matches the field default;
                    // CmbSubsidiary_SelectionChanged converts SelectedValue to text.
                    var list = new List<object> { new LookupOption
                        { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All —" } };
                    foreach (DataRow r in dt.Rows)
                        list.Add(new LookupOption
                            { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                    cmbSubsidiary.DisplayMemberPath = "Name";
                    cmbSubsidiary.SelectedValuePath = "Id";
                    cmbSubsidiary.ItemsSource = list;
                    cmbSubsidiary.SelectedIndex = 0;
                    cmbSubsidiary.Visibility = Visibility.Visible;
                    lblFilterSub.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        // شريط التقدم — done < 0 يعنى «جارٍ التحميل» (تقدم لا محدد)
        private void ShowProgress(int done, int total)
        {
            // A negative done shows an indeterminate bar and hides the percentage; it is used
            // while the first batch has no count yet.
            if (done < 0) { pbLoad.IsIndeterminate = true; pbLoad.Visibility = Visibility.Visible; txtLoadPct.Visibility = Visibility.Collapsed; return; }
            // A total of zero or less hides both elements; LoadCalendar calls ShowProgress(0, 0)
            // to close the bar.
            if (total <= 0) { pbLoad.Visibility = Visibility.Collapsed; txtLoadPct.Visibility = Visibility.Collapsed; return; }
            // done is capped at total. Example: done 300 of 1000 gives 30 and the text "30%
            // (300/1,000)", grouped by the current culture.
            var pct = (int)Math.Round(100.0 * Math.Min(done, total) / total);
            pbLoad.IsIndeterminate = false;
            pbLoad.Value = pct;
            pbLoad.Visibility = Visibility.Visible;
            txtLoadPct.Text = $"{pct}% ({Math.Min(done, total):N0}/{total:N0})";
            txtLoadPct.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends to the grid list _lines; the background loop uses the two-argument overload with
        /// its own buffer instead.
        /// </summary>
        private void AppendLines(AttendanceSheetBuilder.Result sh) => AppendLines(sh, _lines);

        // بناء سطور الموظف الثلاثة (حالة العمل / ع / 2ع) بنسق مستقر ليُستخدم
        // فى الدفعة الأولى وفى كل دفعة إضافية على حد سواء
        private void AppendLines(AttendanceSheetBuilder.Result sh, List<SheetLineItem> target)
        {
            var wLine = _language == 0 ? "حالة العمل" : "WORKING STATUS";
            var n1Line = _language == 0 ? "إضافى عادى" : "NORMAL OT";
            var n2Line = _language == 0 ? "إضافى جمعة/عطلة" : "FRIDAY / HOLIDAY OT";
            var holidayDays = _sheet.HolidayDays;
            foreach (var row in sh.Rows)
            {
                target.Add(new SheetLineItem { Row = row, LineIndex = 0, LineLabel = wLine, HolidayDays = holidayDays });
                target.Add(new SheetLineItem { Row = row, LineIndex = 1, LineLabel = n1Line });
                target.Add(new SheetLineItem { Row = row, LineIndex = 2, LineLabel = n2Line });
            }
        }

        #endregion

        #region Calendar

        // خيار الشركة: إظهار الراحة الأسبوعية بالرمز W — يُحفظ ثم يُعاد تحميل الكشف.
        private void ChkRestW_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the disabled-checkbox rule for read-only users.
            if (!_canEdit) return;
            var on = chkRestW.IsChecked == true;
            // The option is stored for the whole company, as "1" when checked and null when
            // unchecked. If storing fails, the checkbox is flipped back, the returned message is
            // shown and nothing reloads.
            if (!GridColumnLayout.SetCompany(AttendanceSheetBuilder.RestWKey, on ? "1" : null, _syncService, out var m))
            { chkRestW.IsChecked = !on; UpdateStatus(m, false); return; }
            // The reload reads the stored option again through RestAsW, so the sheet and the
            // legend follow what was saved.
            LoadCalendar();
        }

        /// <summary>
        /// Depth-first search that returns the first ScrollViewer in the grid's visual tree, or
        /// null when there is none yet.
        /// </summary>
        private static ScrollViewer FindScroll(DependencyObject d)
        {
            if (d is ScrollViewer sv) return sv;
            var n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(d);
            for (var i = 0; i < n; i++)
            { var r = FindScroll(System.Windows.Media.VisualTreeHelper.GetChild(d, i)); if (r != null) return r; }
            return null;
        }

        /// <summary>
        /// Loads the sheet for the current period and filters: first a FirstChunk batch shown at
        /// once, then background batches merged in a single re-bind. Each await is followed by a
        /// _loadSeq check, so a load that has been overtaken stops quietly.
        /// </summary>
        private async void LoadCalendar()
        {
            try
            {
                // خيار الشركة: الراحة الأسبوعية W
                _restW = AttendanceSheetBuilder.RestAsW();
                chkRestW.IsChecked = _restW;
                ApplyLanguage();   // يحدّث نص وسيلة الإيضاح
            }
            catch { }

            // إبطال أى تحميل قديم تجاوزه الزمن قبل الانتهاء
            int seq = ++_loadSeq;
            // The stopwatch covers data, first render and full load; the timings are reported in
            // the final status line.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                UpdateMonthDisplay();
                UpdateStatus(_language == 0 ? "⏳ جارٍ تحميل الكشف…" : "⏳ Loading sheet…", true);
                Mouse.OverrideCursor = Cursors.AppStarting;

                // دفعة أولى سريعة ثم يُستكمل الباقى بالخلفية.
                // التحميل والحساب يُؤديان خارج واجهة المستخدم حتى لا تتجمّد
                var opt = new AttendanceSheetBuilder.Options
                {
                    Year = _currentYear,
                    Month = _currentMonth,
                    Language = _language,
                    DeptCode = _filterDeptId,
                    Subsidiary = _filterSubsidiary,
                    ProjectCode = _filterProject,
                    EmpCode = _filterEmp   // فلتر موظف واحد (أو الكل)
                };
                // Only the first build is limited to FirstChunk. It leaves Skip and
                // SkipAutoOvertime at their defaults, unlike the background batches.
                opt.Take = FirstChunk;

                // شريط تقدم لا محدد أثناء الدفعة الأولى
                ShowProgress(-1, 0);
                // Build runs on the thread pool, and opt is captured and read there.
                var sheet = await Task.Run(() => AttendanceSheetBuilder.Build(opt));
                var msData = sw.ElapsedMilliseconds;
                if (seq != _loadSeq) return;                 // تجاوزه طلب أحدث

                _sheet = sheet;
                // Columns depend on the new sheet's DaysInMonth, WeekendDows and HolidayDays, so
                // they are rebuilt only after _sheet is replaced.
                BuildColumns(_sheet.DaysInMonth);

                // ثلاثة سطور لكل موظف
                _lines = new List<SheetLineItem>(Math.Max(sheet.TotalEmployees, sheet.Rows.Count) * 3);
                AppendLines(sheet);

                // A plain List raises no change notifications, so the grid is detached and given
                // the list again to pick up the new items.
                dgCalendar.ItemsSource = null;
                dgCalendar.ItemsSource = _lines;
                UpdateRecordsCount();
                UpdateSummary();

                // أعطِ الواجهة فرصة للرسم قبل قياس زمن أول دفعة
                await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
                if (seq != _loadSeq) return;
                var msFirst = sw.ElapsedMilliseconds;

                // باقى الموظفين على دفعات بالخلفية
                if (sheet.TotalEmployees > FirstChunk)
                {
                    _restLoading = true;
                    // الدفعة الأولى ظاهرة — لا يُمنَع المستخدم من التنقل
                    Mouse.OverrideCursor = null;
                    UpdateStatus(_language == 0
                        ? $"⏳ ظهر أول {FirstChunk:N0} موظف — جارٍ تحميل الباقى ({sheet.TotalEmployees - FirstChunk:N0})…"
                        : $"⏳ First {FirstChunk:N0} employees shown — loading the rest ({sheet.TotalEmployees - FirstChunk:N0})…", true);
                    var total = sheet.TotalEmployees;
                    ShowProgress(FirstChunk, total);
                    // Background results collect in these buffers rather than in the grid, so the
                    // visible list changes only once, after the last batch.
                    var pendingRows = new List<AttendanceSheetRow>();
                    var pendingLines = new List<SheetLineItem>(Math.Max(0, total - FirstChunk) * 3);
                    var skip = FirstChunk;
                    // With total 1000, skip takes the values 150 and 750 and then 1350, which ends
                    // the loop. Progress after each batch is min(total, skip + 600): first 750,
                    // then 1000.
                    while (skip < total)
                    {
                        // A new variable is created on each pass, so each Progress callback adds
                        // its own batch start rather than a later value of skip.
                        var baseDone = skip;   // تقدم هذه الدفعة يُضاف إلى ما سبقها
                        // Copies every filter from opt so that each batch covers the same
                        // employees; only Skip, Take, SkipAutoOvertime and Progress differ.
                        // Progress is called off the UI thread, is marshalled through BeginInvoke,
                        // and is ignored once a newer load has started.
                        var rest = new AttendanceSheetBuilder.Options
                        {
                            Year = opt.Year, Month = opt.Month, Language = opt.Language,
                            DeptCode = opt.DeptCode, Subsidiary = opt.Subsidiary,
                            ProjectCode = opt.ProjectCode,
                            EmpCode = opt.EmpCode,   // كل دفعة تحترم الفلتر
                            IncludeInactive = opt.IncludeInactive,
                            Skip = skip, Take = RestChunk,
                            SkipAutoOvertime = true,
                            // يُنفَّذ على الخلفية ويُمرَّر عبر Dispatcher فى الخيط الرئيسى
                            Progress = (d, t) => Dispatcher.BeginInvoke(new Action(() =>
                            { if (seq == _loadSeq) ShowProgress(baseDone + d, total); }))
                        };
                        var more = await Task.Run(() => AttendanceSheetBuilder.Build(rest));
                        if (seq != _loadSeq) return;
                        pendingRows.AddRange(more.Rows);
                        AppendLines(more, pendingLines);
                        // The bar moves forward per finished batch, whatever the builder itself
                        // reported.
                        ShowProgress(Math.Min(total, skip + RestChunk), total);
                        skip += RestChunk;
                    }

                    // دمج الدفعات فى قائمة واحدة تُعرض مرة واحدة مع حفظ موضع التمرير
                    var topFirst = FindScroll(dgCalendar);
                    var vBefore = topFirst?.VerticalOffset ?? 0;
                    var hBefore = topFirst?.HorizontalOffset ?? 0;
                    // The merged order is the first batch, then the background batches in skip
                    // order, the same order in which pendingRows are appended to _sheet.Rows.
                    var merged = new List<SheetLineItem>(_lines.Count + pendingLines.Count);
                    merged.AddRange(_lines);
                    merged.AddRange(pendingLines);
                    dgCalendar.ItemsSource = null;
                    // Rows join _sheet here, so the record count and summary below cover every
                    // loaded employee.
                    _sheet.Rows.AddRange(pendingRows);
                    _lines = merged;
                    dgCalendar.ItemsSource = _lines;
                    if (topFirst != null) topFirst.ScrollToVerticalOffset(vBefore);
                    if (topFirst != null) topFirst.ScrollToHorizontalOffset(hBefore);
                    UpdateRecordsCount();
                    UpdateSummary();

                    // أعطِ الواجهة فرصة للرسم قبل قياس الزمن الكلى
                    await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
                    if (seq != _loadSeq) return;
                }

                var sFirst = msFirst / 1000.0;
                var sAll = sw.ElapsedMilliseconds / 1000.0;
                var sData = msData / 1000.0;
                var tm = _language == 0
                    ? $"  ⏱ أول دفعة {sFirst:0.0} ث (بيانات {sData:0.0}) · الكل {sAll:0.0} ث"
                    : $"  ⏱ first batch {sFirst:0.0}s (data {sData:0.0}) · all {sAll:0.0}s";
                // With a project filter, the message explains the "—" mark.
                // AutoOvertimeProcessor.LastNote is appended only when it is not empty.
                UpdateStatus((_filterProject.Length == 0
                    ? (_language == 0 ? "تم تحميل الكشف" : "Sheet loaded")
                    : (_language == 0 ? "تم تحميل كشف المشروع — «—» يوم حضره الموظف فى مشروع آخر ولا يُحتسب"
                                      : "Project sheet loaded — '—' = a day worked on another project, not counted"))
                    + tm + (AutoOvertimeProcessor.LastNote.Length > 0 ? "  · " + AutoOvertimeProcessor.LastNote : ""), true);
            }
            catch (Exception ex)
            {
                // Errors from loads that have been overtaken are dropped, so they cannot overwrite
                // the newer load's status.
                if (seq == _loadSeq) UpdateStatus(ex.Message, false);
            }
            finally
            {
                // Only the current load clears the cursor, _restLoading and the bar; a load that
                // has been overtaken leaves them to the newer one.
                if (seq == _loadSeq)
                {
                    Mouse.OverrideCursor = null;
                    _restLoading = false;
                    ShowProgress(0, 0);   // انتهى وأغلقت شريط التقدم
                }
            }
        }

        /// <summary>
        /// Builds eight fixed columns at indexes 0–7, one template column per day from index 8, six
        /// totals columns and an editable remarks column. DgCalendar_MouseDoubleClick depends on
        /// this order.
        /// </summary>
        private void BuildColumns(int daysInMonth)
        {
            dgCalendar.Columns.Clear();
            var bgConv = new SheetCellBackgroundConverter();
            var fgConv = new SheetCellForegroundConverter();

            bool isAr = _language == 0;

            // Each text column binds by name to a property of SheetLineItem.
            dgCalendar.Columns.Add(TextCol(isAr ? "م" : "S.N.", "Sn", 40, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "رقم الموظف" : "EE NO.", "EeNo", 70, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "الحالة" : "STATUS", "EmpStatus", 95, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "الاسم كما فى البطاقة" : "EMPLOYEE NAME", "EmpName", 210, TextAlignment.Left));
            dgCalendar.Columns.Add(TextCol(isAr ? "المسمّى الوظيفى" : "DESIGNATION", "Designation", 140, TextAlignment.Left));
            dgCalendar.Columns.Add(TextCol(isAr ? "القسم" : "DEPARTMENT", "Department", 140, TextAlignment.Left));
            dgCalendar.Columns.Add(TextCol(isAr ? "موقع العمل" : "WORK LOCATION", "WorkLocation", 120, TextAlignment.Left));
            dgCalendar.Columns.Add(TextCol(isAr ? "البيان" : "DETAILS", "LineLabel", 130, TextAlignment.Left));

            var dayNamesAr = new[] { "أحد", "إثنين", "ثلاثاء", "أربعاء", "خميس", "جمعة", "سبت" };
            var dayNamesEn = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

            for (int d = 1; d <= daysInMonth; d++)
            {
                // Uses the page's year and month, which LoadCalendar passed to the builder, so the
                // weekday lines up with the sheet.
                var date = new DateTime(_currentYear, _currentMonth, d);
                // DayOfWeek numbers Sunday as 0, which matches index 0 in both name arrays and the
                // values checked in WeekendDows.
                var dow = (int)date.DayOfWeek;
                // Weekend days and public holidays get the alternate header colours.
                var isHoliday = _sheet.WeekendDows.Contains(dow) || _sheet.HolidayDays.Contains(d);

                // رأس العمود — اسم اليوم فوق رقمه
                var hdrPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch, Width = 32, Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isHoliday ? "#B91C1C" : "#334155")) };
                hdrPanel.Children.Add(new TextBlock
                {
                    Text = isAr ? dayNamesAr[dow] : dayNamesEn[dow],
                    FontSize = 9,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isHoliday ? "#FECACA" : "#CBD5E1")),
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                hdrPanel.Children.Add(new TextBlock
                {
                    Text = d.ToString(),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                // The tooltip appears only for days that have a name in HolidayNames; an unnamed
                // holiday still gets the colour.
                if (_sheet.HolidayNames.TryGetValue(d, out var holidayName))
                    hdrPanel.ToolTip = isAr ? "عطلة رسمية: " + holidayName : "Public holiday: " + holidayName;

                var col = new DataGridTemplateColumn
                {
                    Header = hdrPanel,
                    Width = new DataGridLength(34),
                    CanUserSort = false
                };

                // A factory is used because the binding path D1…D31 changes per column. Text,
                // background and foreground all bind the same day value, and the two converters
                // derive the colours from it.
                var factory = new FrameworkElementFactory(typeof(TextBlock));
                factory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding($"D{d}"));
                factory.SetBinding(TextBlock.BackgroundProperty, new System.Windows.Data.Binding($"D{d}") { Converter = bgConv });
                factory.SetBinding(TextBlock.ForegroundProperty, new System.Windows.Data.Binding($"D{d}") { Converter = fgConv });
                factory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                factory.SetValue(TextBlock.FontSizeProperty, 11.0);
                factory.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
                factory.SetValue(TextBlock.PaddingProperty, new Thickness(0, 4, 0, 4));
                // The column has no editing template, so day cells show values only.
                col.CellTemplate = new DataTemplate { VisualTree = factory };
                dgCalendar.Columns.Add(col);
            }

            dgCalendar.Columns.Add(TextCol(isAr ? "إضافى عادى" : "NORMAL DAY OT", "NormalDayOt", 70, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "إضافى عطلة" : "HOLIDAY/FRIDAY OT", "HolidayFridayOt", 70, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "أيام الغياب" : "ABSENT DAY/S", "AbsentDays", 60, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "أيام المرضى" : "SICK LEAVE DAY/S", "SickDays", 60, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "إجازة/طارئ" : "VACATION / EMERGENCY", "VacEmergDays", 70, TextAlignment.Center));
            dgCalendar.Columns.Add(TextCol(isAr ? "أيام العمل" : "TOTAL WORK DAYS", "TotalWorkDays", 70, TextAlignment.Center));

            // The only column with IsReadOnly false. Its binding writes Remarks on focus loss, and
            // DgCalendar_CellEditEnding also stores the trimmed text itself.
            var remarksCol = new DataGridTextColumn
            {
                Header = isAr ? "ملاحظات" : "REMARKS",
                Binding = new System.Windows.Data.Binding("Remarks") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus },
                Width = 200,
                IsReadOnly = false
            };
            dgCalendar.Columns.Add(remarksCol);
        }

        /// <summary>
        /// Read-only text column with a fixed pixel width. Every call creates its own TextBlock
        /// style with wrapping, padding and font size 11.
        /// </summary>
        private static DataGridTextColumn TextCol(string header, string path, double width, TextAlignment align)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, align));
            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(4, 3, 4, 3)));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, 11.0));

            return new DataGridTextColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(path),
                Width = width,
                IsReadOnly = true,
                ElementStyle = style
            };
        }

        /// <summary>
        /// Read-only users never enter edit mode. Other users can edit only the working-status line
        /// (IsFirst), so each employee has one editable remark.
        /// </summary>
        private void DgCalendar_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (!_canEdit) { e.Cancel = true; return; }
            if (e.Row?.Item is SheetLineItem li && !li.IsFirst) e.Cancel = true;
        }

        private void DgCalendar_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits change nothing; only a commit on a first line with a TextBox editor
            // is saved.
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (e.Row?.Item is not SheetLineItem li || !li.IsFirst) return;

            if (e.EditingElement is not TextBox tb) return;
            var text = (tb.Text ?? "").Trim();
            // After trimming, text over 300 characters is cut to 300.
            if (text.Length > 300) text = text.Substring(0, 300);
            li.Row.Remarks = text;
            li.Row.RemarksOverridden = true;

            // Saved straight away on each commit. A failure is only shown in the status bar, and
            // the in-memory row keeps the new text.
            SaveRemark(li.Row.EmpCode, text);
        }

        /// <summary>
        /// Writes one remark per employee and month: it looks up remark_code, inserts a row when
        /// none exists and otherwise updates the text and flag.
        /// </summary>
        private void SaveRemark(string empCode, string text)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(empCode)) return;
                // Example: month 3 gives "AR-", the four-digit year, "03-" and empCode. The prefix
                // takes 10 characters, so employee codes longer than 20 characters are cut to fit
                // the 30-character limit.
                var code = $"AR-{_currentYear:D4}{_currentMonth:D2}-{empCode}";
                if (code.Length > 30) code = code.Substring(0, 30);
                var safeCode = DatabaseHelper.SafeString(code);
                var safeEmp = DatabaseHelper.SafeString(empCode);
                var safeText = DatabaseHelper.SafeString(text);
                // Blank text stores is_overridden as 0, and any other text as 1.
                var overridden = string.IsNullOrWhiteSpace(text) ? 0 : 1;

                // This one lookup result decides both the SQL statement and whether sync records
                // an insert or an update.
                var existing = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 Id FROM attendance_remarks WHERE remark_code = N'{safeCode}'");

                if (existing.Rows.Count == 0)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
INSERT INTO attendance_remarks
    (remark_code, emp_code, period_year, period_month, remark_text, is_overridden, is_deleted,
     company_id, created_by, created_date,
     Iding, pc_nm)
VALUES
    (N'{safeCode}', N'{safeEmp}', {_currentYear}, {_currentMonth}, N'{safeText}', {overridden}, 0,
     {App.CompanyId}, {App.UserCode}, GETDATE(),
     {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
UPDATE attendance_remarks
   SET remark_text = N'{safeText}', is_overridden = {overridden},
       modified_by = {App.UserCode}, modified_date = GETDATE()
 WHERE remark_code = N'{safeCode}'");
                }

                // The sync record carries the same shortened code and values as the row, with id
                // 0. For updates, the same object is given as both old and new values.
                if (_syncService != null)
                {
                    var rec = new
                    {
                        remark_code = code,
                        emp_code = empCode,
                        period_year = _currentYear,
                        period_month = _currentMonth,
                        remark_text = text,
                        is_overridden = overridden == 1,
                        is_deleted = false
                    };
                    if (existing.Rows.Count == 0)
                        _syncService.TrackInsert("attendance_remarks", 0, rec);
                    else
                        _syncService.TrackUpdate("attendance_remarks", 0, rec, rec);
                }

                UpdateStatus(_language == 0 ? "تم حفظ الملاحظة" : "Remark saved", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        #endregion

        #region Event Handlers

        private void BtnPrevMonth_Click(object s, RoutedEventArgs e)
        {
            // Example: going back from month 1 gives month 12 of the previous year.
            _currentMonth--;
            if (_currentMonth < 1) { _currentMonth = 12; _currentYear--; }
            LoadCalendar();
        }

        private void BtnNextMonth_Click(object s, RoutedEventArgs e)
        {
            // Example: going forward from month 12 gives month 1 of the next year.
            _currentMonth++;
            if (_currentMonth > 12) { _currentMonth = 1; _currentYear++; }
            LoadCalendar();
        }

        private void BtnToday_Click(object s, RoutedEventArgs e)
        {
            _currentYear = DateTime.Today.Year;
            _currentMonth = DateTime.Today.Month;
            LoadCalendar();
        }

        private void CmbDepartment_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Ignores selection changes raised during construction, such as SelectedIndex = 0 in
            // LoadDepartments.
            if (!IsLoaded) return;
            // Only int values are accepted; department Ids are ints, with 0 for all.
            if (cmbDepartment.SelectedValue is int id)
            {
                _filterDeptId = id;
                LoadCalendar();
            }
        }

        /// <summary>
        /// Fills the employee search with an 'all' entry and every employee that has a code, shown
        /// as the number and name.
        /// </summary>
        private void LoadEmployeeFilter()
        {
            try
            {
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, ISNULL(NULLIF(LTRIM(RTRIM(ee_no)), ''), emp_code) AS ee_no,
                           ISNULL(NULLIF({nameCol}, ''), ISNULL(full_name_en, full_name_ar)) AS n
                      FROM employees WHERE emp_code IS NOT NULL
                     ORDER BY TRY_CONVERT(INT, ISNULL(ee_no, emp_code)), emp_code");
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchEmployee.AddItem(AllEmployeesText, "");
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (code.Length == 0) continue;
                    // When EmpNoDisplay is off, emp_code is shown instead of ee_no; either way the
                    // value stored for the entry is emp_code.
                    var ee = Helpers.EmpNoDisplay.Enabled ? (r["ee_no"]?.ToString()?.Trim() ?? code) : code;
                    var name = r["n"]?.ToString()?.Trim() ?? "";
                    searchEmployee.AddItem(name.Length == 0 ? ee : ee + " — " + name, code);   // ← تحديد الموظف/المشروع: الكود والاسم
                }
            }
            catch { }
            // This runs even when the query throws, so the filter always falls back to all
            // employees.
            _filterEmp = "";
            txtEmployeeFilter.Text = AllEmployeesText;
        }

        private void EmployeeFilter_Click(object s, MouseButtonEventArgs e)
        {
            popupEmployeeSearch.IsOpen = true;
            searchEmployee.Open();
        }

        private void SearchEmployee_SearchClosed(object s, EventArgs e) => popupEmployeeSearch.IsOpen = false;

        /// <summary>
        /// The 'all' entry has an empty code, so the label shows the all text rather than the item
        /// name.
        /// </summary>
        private void SearchEmployee_ItemSelected(object s, Controls.SearchItemSelectedEventArgs e)
        {
            popupEmployeeSearch.IsOpen = false;
            _filterEmp = e.Code ?? "";
            txtEmployeeFilter.Text = _filterEmp.Length == 0 ? AllEmployeesText : e.Name;
            // Like the combo handlers, it does not reload before the page has loaded.
            if (IsLoaded) LoadCalendar();
        }

        private void ProjectFilter_Click(object s, MouseButtonEventArgs e)
        {
            popupProjectSearch.IsOpen = true;
            searchProject.Open();
        }

        private void SearchProject_SearchClosed(object s, EventArgs e) => popupProjectSearch.IsOpen = false;

        private void SearchProject_ItemSelected(object s, Controls.SearchItemSelectedEventArgs e)
        {
            popupProjectSearch.IsOpen = false;
            _filterProject = e.Code ?? "";
            txtProjectFilter.Text = _filterProject.Length == 0 ? AllProjectsText : e.Name;
            if (IsLoaded) LoadCalendar();
        }

        private void CmbSubsidiary_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // A null SelectedValue falls back to "All".
            _filterSubsidiary = cmbSubsidiary.SelectedValue?.ToString() ?? "All";
            LoadCalendar();
        }

        private void DgCalendar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Works from the grid's current cell, not the mouse position.
            if (dgCalendar.CurrentCell.Item is not SheetLineItem it ||
                dgCalendar.CurrentCell.Column == null) return;

            // Day columns start at index 8 after the eight fixed columns, so subtracting 7 turns
            // index 8 into day 1. Fixed columns give values below 1 and totals columns give values
            // above DaysInMonth, and both are ignored.
            int dayCol = dgCalendar.Columns.IndexOf(dgCalendar.CurrentCell.Column) - 7;
            if (dayCol < 1 || dayCol > _sheet.DaysInMonth) return;

            var date = new DateTime(_currentYear, _currentMonth, dayCol);
            // Adds an explanation only for blank, H or W cells on the working-status line.
            var reason = BlankReason(it, dayCol, date);
            Tools.msgs.Show(_language == 0
                ? $"الموظف: {it.Row.EmpName}\nالتاريخ: {date:yyyy-MM-dd}\nحالة العمل: {it.Row.DayWork(dayCol)}\nإضافى عادى: {it.Row.DayOtNormal(dayCol)}\nإضافى جمعة/عطلة: {it.Row.DayOtHoliday(dayCol)}{reason}"
                : $"Employee: {it.Row.EmpName}\nDate: {date:yyyy-MM-dd}\nWorking status: {it.Row.DayWork(dayCol)}\nNormal OT: {it.Row.DayOtNormal(dayCol)}\nFriday/Holiday OT: {it.Row.DayOtHoliday(dayCol)}{reason}");
        }

        // يكشف لماذا الخانة فارغة (أو عطلة/راحة).
        private string BlankReason(SheetLineItem it, int day, DateTime date)
        {
            // Returns "" for lines other than working status and for any day code other than
            // blank, H or W. It then checks, in order, the service period, public holiday, weekly
            // rest and future day, and the first match wins. Example: a blank day that is both a
            // holiday and a weekend day reports the holiday.
            if (!it.IsFirst || !string.IsNullOrEmpty(it.Row.DayWork(day)) && it.Row.DayWork(day) != "H" && it.Row.DayWork(day) != "W") return "";
            var ar = _language == 0;
            if (!it.Row.IsInService(day))
                return ar ? "\nالسبب: خارج مدة الخدمة" : "\nReason: outside service period";
            if (_sheet.HolidayDays.Contains(day))
                return _sheet.HolidayNames.TryGetValue(day, out var holidayName)
                    ? (ar ? "\nالسبب: عطلة رسمية — " + holidayName : "\nReason: public holiday — " + holidayName)
                    : (ar ? "\nالسبب: عطلة رسمية" : "\nReason: public holiday");
            if (_sheet.WeekendDows.Contains((int)date.DayOfWeek))
                return ar ? "\nالسبب: راحة أسبوعية" : "\nReason: weekly rest day";
            if (date.Date > DateTime.Today)
                return ar ? "\nالسبب: يوم لم يأتِ بعد" : "\nReason: future day";
            return "";
        }

        private void BtnSheetTemplate_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The window is created only to call DownloadTemplate with the current period and
                // filters, and is closed without being shown.
                var win = new ImportAttendanceSheetWindow(_currentYear, _currentMonth, _language, _filterDeptId, _filterSubsidiary, _filterProject);
                var ok = win.DownloadTemplate();   // لا مربع حوار — تنزيل مباشر
                // ok chooses the green or red status indicator for the message.
                if (!string.IsNullOrEmpty(win.LastMessage)) UpdateStatus(win.LastMessage, ok);
                win.Close();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnImportSheet_Click(object s, RoutedEventArgs e)
        {
            if (!_canEdit) return;   // زر الاستيراد مخفى لمن بلا تحرير — حارس داخلى أيضاً
            try
            {
                var win = new ImportAttendanceSheetWindow(_currentYear, _currentMonth, _language, _filterDeptId, _filterSubsidiary, _filterProject)
                { Owner = Window.GetWindow(this) };
                win.ShowDialog();
                // The sheet reloads only when the dialog reports that an import happened.
                if (win.Imported) LoadCalendar();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Guard flag: the layout changes below can raise SizeChanged again, and this stops the
        /// handler from running inside itself.
        /// </summary>
        bool _arrangingToolbar = false;

        private void Toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_arrangingToolbar || gridToolbar == null || pnlToolbarActions == null) return;
            if (gridToolbar.ActualWidth <= 0) return;

            _arrangingToolbar = true;
            try
            {
                // Adds the widths of every column except index 1 and the last one, which is the
                // actions panel's usual slot.
                double usedWidth = 0;
                for (int i = 0; i < gridToolbar.ColumnDefinitions.Count - 1; i++)
                {
                    if (i == 1) continue;
                    usedWidth += gridToolbar.ColumnDefinitions[i].ActualWidth;
                }

                // Measuring with unlimited space gives the panel's natural width regardless of the
                // slot it sits in.
                pnlToolbarActions.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var actionsWidth = pnlToolbarActions.DesiredSize.Width;

                // Keeps 20 px of slack. Example: toolbar 900 wide, 500 used and actions 400 gives
                // 920 > 900, so the actions wrap to row 1 across all columns, right-aligned with a
                // top margin.
                if (usedWidth + actionsWidth + 20 > gridToolbar.ActualWidth)
                {
                    Grid.SetRow(pnlToolbarActions, 1);
                    Grid.SetColumn(pnlToolbarActions, 0);
                    Grid.SetColumnSpan(pnlToolbarActions, gridToolbar.ColumnDefinitions.Count);
                    pnlToolbarActions.HorizontalAlignment = HorizontalAlignment.Right;
                    pnlToolbarActions.Margin = new Thickness(0, 10, 0, 0);
                }
                else
                {
                    // Otherwise they return to the last column of row 0.
                    Grid.SetRow(pnlToolbarActions, 0);
                    Grid.SetColumn(pnlToolbarActions, gridToolbar.ColumnDefinitions.Count - 1);
                    Grid.SetColumnSpan(pnlToolbarActions, 1);
                    pnlToolbarActions.HorizontalAlignment = HorizontalAlignment.Stretch;
                    pnlToolbarActions.Margin = new Thickness(0);
                }
            }
            catch { }
            finally
            {
                _arrangingToolbar = false;
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // لا تطبع بيانات ناقصة أثناء تحميل باقى الموظفين
                if (_restLoading)
                {
                    UpdateStatus(_language == 0 ? "⏳ انتظر اكتمال تحميل كل الموظفين ثم اطبع"
                                                : "⏳ Wait until all employees are loaded, then print", false);
                    return;
                }
                // An empty sheet is reported instead of opening an empty preview.
                if (_sheet.Rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // طباعة: A3 واحدة أو A4 مقسومة إلى ورقتين متجاورتين
                Observer.AttendanceSheetReport.UseA3 =
                    msk_ask.Show(_language == 0
                        ? "اطبع على مقاس A3 فى ورقة واحدة؟\n(اختر «لا» للطباعة على A4 فى ورقتين متجاورتين)"
                        : "Print on A3 as a single sheet?\n(Choose No to print on A4 across two side-by-side sheets)");
                // The report reads its input from static members of AttendanceSheetReport, so they
                // must be set before the preview opens.
                Observer.AttendanceSheetReport.Source = _sheet;
                Observer.AttendanceSheetReport.Language = _language;
                // The English title uses the invariant culture and upper case; the Arabic title
                // uses the current culture's month names.
                Observer.AttendanceSheetReport.PeriodTitle = _language == 0
                    ? $"كشف الحضور للفترة من {_sheet.PeriodStart:dd MMMM yyyy} إلى {_sheet.PeriodEnd:dd MMMM yyyy}"
                    : "ATTENDANCE SUMMARY PERIOD FROM " + _sheet.PeriodStart.ToString("MMMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant() +
                      " TO " + _sheet.PeriodEnd.ToString("MMMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant();
                App.ReportName = txtPageTitle.Text;   // عنوان النافذة يجب أن يُطابق عنوان التقرير
                var preview = new PrintPreviewWindow("AttendanceSheet", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.AttendanceCalendarHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        {
            // Only collapses the page; the loaded sheet and filters stay in memory.
            Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // A desktop host closes the page through CloseCurrentPage; any other ContentControl
            // parent has its content cleared.
            if (Window.GetWindow(this) is desktop d)
                d.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc)
                cc.Content = null;
        }

        #endregion

        #region UI Update
        private void UpdateMonthDisplay()
        {
            // Index 0 is empty so that _currentMonth from 1 to 12 indexes the month name directly.
            string[] monthsAr = { "", "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
                                  "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
            string[] monthsEn = { "", "January", "February", "March", "April", "May", "June",
                                  "July", "August", "September", "October", "November", "December" };
            txtCurrentMonth.Text = _language == 0
                ? $"{monthsAr[_currentMonth]} {_currentYear}"
                : $"{monthsEn[_currentMonth]} {_currentYear}";
        }

        private void UpdateRecordsCount()
        {
            // Counts sheet rows, which are employees, not grid lines (three per employee).
            txtRecordsCount.Text = _language == 0
                ? $"{_sheet.Rows.Count} موظف"
                : $"{_sheet.Rows.Count} employees";
        }

        private void UpdateSummary()
        {
            // Totals over _sheet.Rows. While background batches run, only the first batch is
            // counted until the merge.
            var absent = _sheet.Rows.Sum(r => r.AbsentDays);
            var sick = _sheet.Rows.Sum(r => r.SickDays);
            var vac = _sheet.Rows.Sum(r => r.VacEmergDays);
            var ot1 = _sheet.Rows.Sum(r => r.NormalDayOt);
            var ot2 = _sheet.Rows.Sum(r => r.HolidayFridayOt);
            var days = _sheet.Rows.Sum(r => r.TotalWorkDays);
            // Overtime and work days show up to two decimals, so 7.50 appears as 7.5.
            txtSummary.Text = _language == 0
                ? $"غياب: {absent} | مرضى: {sick} | إجازة/طارئ: {vac} | إضافى عادى: {ot1:0.##} | إضافى عطلة: {ot2:0.##} | أيام عمل: {days:0.##}"
                : $"Absent: {absent} | Sick: {sick} | Vac/Emerg: {vac} | Normal OT: {ot1:0.##} | Holiday OT: {ot2:0.##} | Work days: {days:0.##}";
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so that the status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }   // فقّاعة عائمة
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        #endregion

        #region Theme & Language
        /// <summary>
        /// Stores the mode, themes both search controls and replaces the brush resources under
        /// fixed keys. Items.Refresh regenerates the rows so they pick up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            searchProject?.ApplyTheme(isDarkMode);
            searchEmployee?.ApplyTheme(isDarkMode);
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
            }
            dgCalendar.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every label for the current language. The H/W legend depends
        /// on _restW, which is why LoadCalendar calls this after reading the option. The status is
        /// reset to ready, and the next UpdateStatus call overwrites it.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                lblFilterSub.Text = "🏬 الشركة:";
                txtPageTitle.Text = "كشف الحضور الشهرى";
                txtPageSubtitle.Text = "حالة العمل والأوفر تايم لكل موظف خلال الشهر";
                lblGridTitle.Text = "كشف الحضور الشهرى";
                txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtImportBtn.Text = "استيراد";
                txtSheetTemplateBtn.Text = "تنزيل القالب";
                lblFilterDept.Text = "🏢 القسم:";
                lblFilterProject.Text = "🏗️ المشروع:";
                lblFilterEmployee.Text = "👤 الموظف:";
                txtHint.Text = "💡 انقر مرتين على خانة يوم لعرض تفاصيله · عمود الملاحظات قابل للتحرير";

                lgdPresent.Text = "ساعات عمل · P حضور";
                lgdAbsent.Text = "A غياب";
                lgdLate.Text = "S مرضى";
                lgdLeave.Text = "V إجازة";
                lgdHoliday.Text = "E طارئ";
                lgdHalf.Text = _restW ? "H عطلة رسمية · W راحة أسبوعية" : "H عطلة رسمية · فارغ = راحة أسبوعية";
                lgdOff.Text = "أيام العمل = ٣٠ ناقص الخصومات";

                chkRestW.Content = "W للراحة الأسبوعية";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                lblFilterSub.Text = "🏬 Company:";
                txtPageTitle.Text = "Attendance Summary";
                txtPageSubtitle.Text = "Working status and overtime per employee";
                lblGridTitle.Text = "Monthly Attendance Summary";
                txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtImportBtn.Text = "Import";
                txtSheetTemplateBtn.Text = "Download template";
                lblFilterDept.Text = "🏢 Dept:";
                lblFilterProject.Text = "🏗️ Project:";
                lblFilterEmployee.Text = "👤 Employee:";
                txtHint.Text = "💡 Double-click a day cell for details · REMARKS is editable";

                lgdPresent.Text = "Hours worked · P present";
                lgdAbsent.Text = "A Absent";
                lgdLate.Text = "S Sick";
                lgdLeave.Text = "V Vacation";
                lgdHoliday.Text = "E Emergency";
                lgdHalf.Text = _restW ? "H Public holiday · W weekly rest" : "H Public holiday · Blank = weekly rest";
                lgdOff.Text = "Work days = 30 minus deductions";

                chkRestW.Content = "W for weekly rest";
            }

            // The record count text depends on the language, so it is rebuilt here.
            UpdateRecordsCount();
        }
        #endregion
    }
}
