/*
 * Lists active employees with their exit-permit state, lets the user filter them, upload and
 * preview permit files, and edit or clear each employee's permit flag and number. LoadData reads
 * one flat DataTable into _all. UpdateStats counts that table, and ApplyFilters turns it into
 * ExitPermitRow items in _rows, the collection the grid is bound to. Every write path (upload,
 * save details, delete details) ends by calling LoadData, so the cards and the grid are rebuilt
 * from the database. PermitStatusWord is the shared rule that tells status words such as "yes" or
 * "not required" apart from real permit numbers in the exit_permit column; display, counting, the
 * edit dialog and saving all use it. Each write goes to the database first and is then reported to
 * the optional SyncService, and errors from the sync step are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// تصاريح الخروج لكل موظف — إظهار الموظفين اللي محتاجين خروجية + إدخال نوع التصريح
    /// ومعها زرار رفع ملف التصريح (يتسجل ضمن مستندات الموظف) مع ليستة أرقام كل التصاريح.
    /// ملفات التصاريح تتخزن في employee_documents بـ doc_type = 'ExitPermit'.
    /// </summary>
    public partial class ExitPermitListPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text everywhere on the page; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Unfiltered query result; the summary cards are counted from this table, so search and
        /// filter never change them.
        /// </summary>
        private DataTable _all = new DataTable();
        /// <summary>
        /// ItemsSource of the grid; ApplyFilters clears and refills this same instance, so the
        /// binding set in the constructor stays valid.
        /// </summary>
        private readonly ObservableCollection<ExitPermitRow> _rows = new();
        /// <summary>
        /// Stays null when there is no connection string or the service cannot be built; each sync
        /// call checks for null first.
        /// </summary>
        private SyncService? _syncService;

        public ExitPermitListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so the grid is never bound and no
            // data is loaded.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // Errors are swallowed here so the page still works against the local database without
            // sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound before LoadData so the first fill of _rows appears at once.
            dgItems.ItemsSource = _rows;
            LoadData();
            // Button permissions are applied on Loaded, after the visual tree exists, not in the
            // constructor.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>تحميل كل الموظفين مع حالة تصريح الخروج (نوع الإدخال + عدد/آخر ملف مرفوع).</summary>
        private void LoadData()
        {
            try
            {
                // For each employee the query counts non-deleted ExitPermit documents, takes the
                // newest file path by highest Id, and takes the newest ExitPermit request status,
                // reporting an empty status as Pending. Employees whose is_active is null count as
                // active. The subqueries give NULL when no row matches, and ApplyFilters turns
                // that into empty text.
                string sql = @"
                    SELECT e.emp_code,
                           ISNULL(e.ee_no,'')             AS ee_no,
                           ISNULL(e.full_name_ar,'')      AS name_ar,
                           ISNULL(e.full_name_en,'')      AS name_en,
                           ISNULL(j.aname,'')             AS job_ar,
                           ISNULL(j.ename,'')             AS job_en,
                           ISNULL(e.exit_permit,'')       AS exit_permit,
                           ISNULL(e.requires_exit_permit,0) AS requires_exit_permit,
                           (SELECT COUNT(*) FROM employee_documents d
                              WHERE d.emp_id = e.emp_code AND d.doc_type = 'ExitPermit'
                                AND ISNULL(d.is_deleted,0) = 0) AS doc_count,
                           (SELECT TOP 1 file_path FROM employee_documents d
                              WHERE d.emp_id = e.emp_code AND d.doc_type = 'ExitPermit'
                                AND ISNULL(d.is_deleted,0) = 0 ORDER BY d.Id DESC) AS doc_path,
                           (SELECT TOP 1 ISNULL(NULLIF(er.status,''),'Pending') FROM employee_requests er
                              WHERE er.emp_id = e.emp_code AND er.request_type = 'ExitPermit'
                                AND ISNULL(er.is_deleted,0) = 0 ORDER BY er.Id DESC) AS exit_request_status
                    FROM employees e
                    LEFT JOIN job_titles j ON e.job_title_id = j.code
                    WHERE ISNULL(e.is_active,1) = 1
                    ORDER BY e.full_name_ar";
                // Replaces the whole cached table on every load; nothing is merged.
                _all = DatabaseHelper.ExecuteQuery(sql);
                UpdateStats();
                ApplyFilters();
                // The count reported is every loaded employee, not the filtered rows shown.
                UpdateStatus(_language == 0 ? $"تم تحميل {_all.Rows.Count} موظف" : $"Loaded {_all.Rows.Count} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>عرض الصفوف حسب البحث والفلتر (محتاج خروجية / غير محتاج / الكل) مع إحصائيات.</summary>
        private void ApplyFilters()
        {
            // The search text is trimmed and lowercased, then matched with Contains against
            // lowercased code, employee number and display name. Job title is not searched.
            string search = (txtSearch.Text ?? "").Trim().ToLower();
            // The filter comes from the Tag of the selected combo item. With no selection it falls
            // back to "all", which passes every check below.
            string filter = (cmbFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "all";

            _rows.Clear();
            foreach (DataRow r in _all.Rows)
            {
                string code = r["emp_code"]?.ToString() ?? "";
                string eeNo = r["ee_no"]?.ToString() ?? "";
                string name = _language == 0 ? (r["name_ar"]?.ToString() ?? "") : (r["name_en"]?.ToString() ?? "");
                // When the name in the chosen language is blank, the Arabic name column is used
                // instead.
                if (string.IsNullOrWhiteSpace(name)) name = r["name_ar"]?.ToString() ?? r["name_en"]?.ToString() ?? "";
                string job = _language == 0 ? (r["job_ar"]?.ToString() ?? "") : (r["job_en"]?.ToString() ?? "");
                // The job title falls back to the other language's column, so an English-only
                // title still shows to Arabic users and the reverse.
                if (string.IsNullOrWhiteSpace(job)) job = _language != 0 ? (r["job_ar"]?.ToString() ?? "") : (r["job_en"]?.ToString() ?? "");

                string rawPermit = r["exit_permit"]?.ToString() ?? "";
                // عرف قديم سجّل "Not required" بدل "لا" — ليست رقم تصريح فى أى حال
                string permit = PermitStatusWord(rawPermit) != 0 ? "" : rawPermit.Trim();
                bool requires = RowRequires(r);
                string reqStatus = r["exit_request_status"]?.ToString() ?? "";

                int dc;
                // A null count is treated as zero documents.
                if (r["doc_count"] == DBNull.Value) dc = 0;
                else dc = Convert.ToInt32(r["doc_count"]);
                bool hasDoc = dc > 0;
                string docPath = r["doc_path"]?.ToString() ?? ""; // أحدث تصريح مرفوع (لزر العرض)

                // Each known tag drops rows that don't match it; an unknown tag, such as "all",
                // drops nothing. The search check runs after the filter checks.
                if (filter == "requires" && !requires) continue;
                if (filter == "notrequires" && requires) continue;
                if (filter == "haspermit" && string.IsNullOrWhiteSpace(permit)) continue;
                if (filter == "uploaded" && !hasDoc) continue;
                if (filter == "notuploaded" && hasDoc) continue;
                // This is an exact match on "Pending", which the query also returns for a request
                // whose status is blank.
                if (filter == "pendingreq" && reqStatus != "Pending") continue;
                if (!string.IsNullOrEmpty(search) &&
                    !(code.ToLower().Contains(search) || eeNo.ToLower().Contains(search) || name.ToLower().Contains(search))) continue;

                // A row counts as having details when it is flagged or has a permit number. Such a
                // row shows Edit and a visible Delete button; any other row shows Add with Delete
                // hidden.
                _rows.Add(new ExitPermitRow
                {
                    EmpCode = code,
                    EeNo = eeNo,
                    Name = name,
                    JobTitle = job,
                    ExitPermit = permit,
                    Requires = requires,
                    RequiresText = requires ? (_language == 0 ? "نعم" : "Yes") : "—",
                    HasDoc = hasDoc,
                    StatusText = hasDoc ? (_language == 0 ? "مرفوع ✓" : "Uploaded ✓") : (_language == 0 ? "غير مرفوع" : "Not uploaded"),
                    DocPath = docPath,
                    UploadText = _language == 0 ? "⬆ رفع" : "⬆ Upload",
                    ViewText = _language == 0 ? "👁 عرض" : "👁 View",
                    RawPermit = rawPermit,
                    RequestStatus = reqStatus,
                    RequestText = RequestStatusText(reqStatus),
                    DetailsText = requires || permit.Length > 0
                        ? (_language == 0 ? "✏️ تعديل" : "✏️ Edit")
                        : (_language == 0 ? "➕ إضافة" : "➕ Add"),
                    DeleteText = _language == 0 ? "🗑 حذف" : "🗑 Delete",
                    DeleteVisibility = (requires || permit.Length > 0) ? Visibility.Visible : Visibility.Collapsed
                });
            }
        }

        /// <summary>محتاج خروجية: العلامة المنفصلة أو حالة التصريح «يحتاج خروجية».</summary>
        private static bool RowRequires(DataRow r)
        {
            // Returns true when the flag column is set; otherwise it reads exit_permit as a status
            // word. Examples: flag 0 with "Exit Required" gives 1 and so true; "Not required"
            // gives -1 and so false; "EP-5" gives 0 and so false.
            if (r["requires_exit_permit"] != DBNull.Value && DatabaseHelper.ToBool(r["requires_exit_permit"]))
                return true;
            return PermitStatusWord(r["exit_permit"]?.ToString()) > 0;
        }

        private void UpdateStats()
        {
            int total = _all.Rows.Count;
            // Uses the same RowRequires test as the "requires" filter, so a card's count matches
            // the rows its filter shows.
            int requires = _all.Rows.Cast<DataRow>().Count(RowRequires);
            // Derived by subtraction, so the two cards always add up to the total.
            int not = total - requires;
            txtStatTotal.Text = total.ToString("N0");
            txtStatRequires.Text = requires.ToString("N0");
            // Example: 3 of 8 employees gives "(37.5%)".
            txtStatRequiresPct.Text = Pct(requires, total);
            txtStatNotRequires.Text = not.ToString("N0");
            txtStatNotRequiresPct.Text = Pct(not, total);
        }

        /// <summary>ضغط بطاقة الملخص ← يختار الفلتر المطابق ويتركّز المستخدم على هؤلاء.</summary>
        private void StatCard_Click(object sender, MouseButtonEventArgs e)
        {
            // Each card's Tag holds a filter tag; a card without a Tag maps to "all".
            string tag = (sender as FrameworkElement)?.Tag?.ToString() ?? "all";
            var item = cmbFilter.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == tag);
            // When no combo item carries that tag, the selection is left unchanged.
            if (item != null) cmbFilter.SelectedItem = item;
        }

        /// <summary>هل النص يعنى «يحتاج خروجية» (1) أو «لا يحتاج» (-1)؟ غير ذلك 0.</summary>
        private static int PermitStatusWord(string? text)
        {
            // The comparison ignores case and surrounding spaces, so "  YES " gives 1, "Required"
            // gives 1 and "no" gives -1. Any other text, including empty text or a real permit
            // number, gives 0.
            string v = (text ?? "").Trim().ToLowerInvariant();
            return v is "exit required" or "required" or "yes" or "نعم" or "مطلوب" or "مطلوبة"
                ? 1
                : v is "not required" or "no" or "لا" or "غير مطلوب" or "غير مطلوبة" ? -1 : 0;
        }

        /// <summary>عرض حالة طلب الموظف للتصريح (مترجمة).</summary>
        private string RequestStatusText(string status)
        {
            // Any other value, including the empty string for an employee with no request, shows
            // as a dash.
            return status switch
            {
                "Pending" => _language == 0 ? "معلّق" : "Pending",
                "Approved" => _language == 0 ? "معتمد" : "Approved",
                "Rejected" => _language == 0 ? "مرفوض" : "Rejected",
                _ => "—",
            };
        }

        /// <summary>رفع ملف التصريح للموظف الصادر فيه الزرار (يصبح جزء من مستنداته).</summary>
        private async void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the grid row's item, which identifies the
            // employee.
            var row = (sender as Button)?.DataContext as ExitPermitRow;
            if (row == null) return;
            // Uploading checks only the add permission for employees.
            if (!PermissionGate.CanAdd("employees"))
            {
                msgs.Show(_language == 0 ? "ليس لديك صلاحية لرفع المستندات" : "You don't have permission to upload");
                return;
            }
            try
            {
                // The file is stored under the "employee_document" category for this employee
                // code, with a size limit of 50 × 1024 × 1024 = 52,428,800 bytes.
                var result = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.DocumentsFilter(),
                    _language == 0 ? "اختر ملف تصريح الخروج" : "Select Exit Permit File",
                    "employee_document", row.EmpCode, 50 * 1024 * 1024);

                // A cancelled pick ends silently; a failure shows its message only when the helper
                // supplied one.
                if (result.Cancelled || !result.Success)
                {
                    if (!result.Cancelled && !string.IsNullOrEmpty(result.ErrorMessage))
                        UpdateStatus(result.ErrorMessage, false);
                    return;
                }

                // The document record is written only after the helper reports success, using the
                // server path and size it returned.
                SaveExitPermitDoc(row, result.ServerPath, result.SizeBytes);
                UpdateStatus(_language == 0 ? "تم رفع التصريح بنجاح ✓" : "Exit permit uploaded ✓", true);
                // Reloading refreshes doc_count and doc_path, so the status column and the View
                // button pick up the new file.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>حفظ المستند في جدول employee_documents بنوع ExitPermit (+ تتبّع المزامنة).</summary>
        private void SaveExitPermitDoc(ExitPermitRow row, string filePath, long fileSize)
        {
            // The next doc_code is the current maximum plus one, for example 41 gives 42. If the
            // query throws, it stays at 1.
            int code = 1;
            try { code = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(doc_code),0)+1 FROM employee_documents"); } catch { }

            // Single quotes are doubled because these values are placed inside SQL string
            // literals, so O'Neil becomes O''Neil.
            string empCode = (row.EmpCode ?? "").Replace("'", "''");
            string docName = _language == 0 ? "تصريح خروج" : "Exit Permit";
            // The document number is the permit number shown in the row, which is empty when
            // exit_permit held only a status word.
            string docNumber = (row.ExitPermit ?? "").Replace("'", "''");
            string pathSafe = (filePath ?? "").Replace("'", "''");

            // New documents start unverified and visible to the employee. The current user code
            // fills both created_by and Iding, and pc_nm records the machine name.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_documents (
                    doc_code, emp_id, doc_type, doc_name, doc_number,
                    file_path, file_size, is_verified, visible_to_employee,
                    company_id, created_by, created_date, Iding, pc_nm
                ) VALUES (
                    {code}, N'{empCode}', N'ExitPermit', N'{docName}', N'{docNumber}',
                    N'{pathSafe}', {fileSize}, 0, 1,
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'
                )");

            // المزامنة مع السيرفر الرئيسي
            if (_syncService != null)
            {
                try
                {
                    // The new record's Id is read as the highest Id in the table after the insert.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employee_documents");
                    // The sync payload repeats the inserted document fields but leaves out the
                    // company and audit columns.
                    var doc = new
                    {
                        doc_code = code,
                        emp_id = row.EmpCode,
                        doc_type = "ExitPermit",
                        doc_name = docName,
                        doc_number = row.ExitPermit ?? "",
                        file_path = filePath,
                        file_size = fileSize,
                        is_verified = false,
                        visible_to_employee = true
                    };
                    // Sync errors are ignored, so the local insert stands even when tracking
                    // fails.
                    _syncService.TrackInsert("employee_documents", newId, doc);
                }
                catch { }
            }
        }

        /// <summary>عرض آخر تصريح مرفوع للموظف.</summary>
        private void BtnView_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as Button)?.DataContext as ExitPermitRow;
            if (row == null) return;
            // DocPath is the newest non-deleted file found by the last LoadData.
            if (string.IsNullOrWhiteSpace(row.DocPath))
            {
                msgs.Show(_language == 0 ? "لا يوجد تصريح مرفوع لهذا الموظف" : "No exit permit uploaded for this employee");
                return;
            }
            try
            {
                // The preview opens as a modal window owned by the page's window.
                new FilePreviewWindow(row.DocPath, _language == 0 ? "تصريح خروج" : "Exit Permit") { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>نافذة إدخال/تعديل بيانات الخروجية للموظف: يحتاج خروجية + رقم التصريح (اختياري).</summary>
        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as Button)?.DataContext as ExitPermitRow;
            if (row == null) return;
            if (!PermissionGate.CanEdit("employees"))
            {
                msgs.Show(_language == 0 ? "ليس لديك صلاحية لتعديل بيانات الموظفين" : "You don't have permission to edit employees");
                return;
            }
            bool ar = _language == 0;

            // The dialog is built in code with a fixed width of 420 and a height that fits its
            // content; its text direction follows the language.
            var win = new Window
            {
                Title = ar ? "بيانات الخروجية" : "Exit Permit Details",
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this),
                ResizeMode = ResizeMode.NoResize,
                FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
            };

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock
            {
                Text = row.Name,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 10)
            });
            var chkRequires = new CheckBox
            {
                Content = ar ? "يحتاج خروجية" : "Needs exit permit",
                IsChecked = row.Requires,
                Margin = new Thickness(0, 0, 0, 10)
            };
            panel.Children.Add(chkRequires);
            panel.Children.Add(new TextBlock { Text = ar ? "رقم التصريح (اختياري):" : "Permit No (optional):", Margin = new Thickness(0, 0, 0, 4) });
            // The permit number input accepts at most 50 characters.
            var txt = new TextBox { Text = row.ExitPermit, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, MaxLength = 50 };
            panel.Children.Add(txt);

            var err = new TextBlock { Foreground = Brushes.Firebrick, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
            panel.Children.Add(err);

            var btns = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 14, 0, 0) };
            var btnOk = new Button { Content = ar ? "حفظ" : "Save", Width = 90, Height = 32, Margin = new Thickness(6, 0, 6, 0), IsDefault = true };
            // IsCancel lets Escape or this button close the dialog without a true result.
            var btnCancel = new Button { Content = ar ? "إلغاء" : "Cancel", Width = 90, Height = 32, Margin = new Thickness(6, 0, 6, 0), IsCancel = true };
            // An empty number gives 0 and is accepted. A status word such as "no" keeps the dialog
            // open and shows the error; only a true DialogResult closes it for saving.
            btnOk.Click += (s, a) =>
            {
                // حقل رقم التصريح لا يقبل كلمة حالة بدل الرقم
                if (PermitStatusWord(txt.Text) != 0)
                {
                    err.Text = ar ? "أدخل رقم التصريح نفسه، وحدّد الحاجة إلى الخروجية من الخانة أعلاه."
                                  : "Enter the permit number itself; use the tick box above for whether it is needed.";
                    err.Visibility = Visibility.Visible;
                    return;
                }
                win.DialogResult = true;
            };
            btns.Children.Add(btnOk);
            btns.Children.Add(btnCancel);
            panel.Children.Add(btns);

            win.Content = panel;
            // Any result other than true, such as Cancel or closing the window, returns without
            // saving.
            if (win.ShowDialog() != true) return;

            try
            {
                // Passes the checkbox state and the trimmed number; an empty number is allowed.
                SaveDetails(row, chkRequires.IsChecked == true, (txt.Text ?? "").Trim());
                LoadData();
                UpdateStatus(ar ? "تم حفظ بيانات الخروجية ✓" : "Exit permit details saved ✓", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>حذف بيانات الخروجية للموظف: العلامة + أى رقم تصريح لازق → يخرج من قوائم المطلوب لهم خروجية.</summary>
        private void BtnDeleteDetails_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as Button)?.DataContext as ExitPermitRow;
            if (row == null) return;
            if (!PermissionGate.CanDelete("employees"))
            {
                msgs.Show(_language == 0 ? "ليس لديك صلاحية الحذف" : "You don't have permission to delete");
                return;
            }
            string msg = _language == 0
                ? "حذف بيانات الخروجية للموظف «" + row.Name + "»؟ سيُزال من قائمة المطلوب لهم خروجية ويُمسح رقم التصريح."
                : "Delete exit permit details for \"" + row.Name + "\"? The employee will be removed from the exit-required list and the permit number cleared.";
            // The note about the file is added only when the employee has an uploaded document,
            // because deleting details clears employee fields and leaves documents alone.
            if (row.HasDoc)
                msg += _language == 0
                    ? "\nالملف المرفوع يبقى، ويمكن حذفه من شاشة المستندات."
                    : "\nThe uploaded file stays and can be deleted from the Documents screen.";
            // Continues only when msk_ask.Show returns true.
            if (!msk_ask.Show(msg)) return;

            try
            {
                // Deleting reuses SaveDetails with the flag cleared and no number.
                SaveDetails(row, false, "");
                LoadData();
                UpdateStatus(_language == 0 ? "تم حذف بيانات الخروجية ✓" : "Exit permit details deleted ✓", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>حفظ بيانات الخروجية (العلامة + رقم التصريح) فى جدول الموظفين + تتبّع المزامنة.</summary>
        private void SaveDetails(ExitPermitRow row, bool requires, string number)
        {
            // A typed number is stored as given, for example "EP-7". With no number, a stored
            // status word such as "yes" is rewritten as "Exit Required" or "Not required" to match
            // the checkbox. Otherwise the column is emptied. So deleting a row whose raw value was
            // "yes" stores "Not required", and RowRequires then reads it as false.
            string stored = number.Length > 0 ? number : (PermitStatusWord(row.RawPermit) != 0 ? (requires ? "Exit Required" : "Not required") : "");
            // Sets the flag to 1 or 0 and replaces exit_permit for the matching emp_code, with
            // quotes doubled as in SaveExitPermitDoc.
            DatabaseHelper.ExecuteNonQuery(
                $"UPDATE employees SET requires_exit_permit = {(requires ? 1 : 0)}, exit_permit = N'{stored.Replace("'", "''")}' WHERE emp_code = N'{row.EmpCode.Replace("'", "''")}'");
            if (_syncService != null)
            {
                try
                {
                    var changes = new { emp_code = row.EmpCode, requires_exit_permit = requires, exit_permit = stored };
                    // The payload names the employee by emp_code and carries the new flag and
                    // text; the same object is passed as both change arguments, with 0 as the id.
                    // Sync errors are ignored.
                    _syncService.TrackUpdate("employees", 0, changes, changes);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reloads from the database; the current search and filter are applied again to the fresh
        /// data.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        private void BtnInbox_Click(object sender, RoutedEventArgs e)
        {
            // Opens the employee requests form only when the page is hosted in a desktop window;
            // otherwise nothing happens.
            if (Window.GetWindow(this) is desktop dsk)
                dsk.OpenFormByKey("EmployeeRequestsInboxForm", "طلبات الموظفين", "Employee Requests", "📥");
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            // Each entry pairs a heading with its text in the current language and becomes one
            // section of the help window.
            var sections = new List<(string Heading, string Text)>
            {
                (ar ? "الغرض" : "Purpose", ar
                    ? "إدارة تصاريح الخروج لكل موظف: عرض الحالة ورفع/فتح ملف التصريح."
                    : "Manage each employee's exit permit: view status and upload/open the permit file."),
                (ar ? "الفلترة والبحث" : "Filter & Search", ar
                    ? "ابحث بالاسم أو الكود أو الرقم الوظيفي، واستخدم الفلتر: محتاج خروجية / عنده تصريح / مرفوع / غير مرفوع."
                    : "Search by name, code or employee no, and filter: needs permit / has permit / uploaded / not uploaded."),
                (ar ? "الأعداد والنسب" : "Counts & Percentages", ar
                    ? "بطاقات أعلى الشاشة تعرض عدد الموظفين النشطين، ومن يحتاج خروجية ومن لا يحتاجها مع نسبة كل منهما من الإجمالي. لا تتأثر بالبحث أو الفلتر، والضغط على البطاقة يعرض موظفيها."
                    : "The cards at the top show the number of active employees, and how many need an exit permit and how many do not, each with its share of the total. They ignore search and filter; click a card to list its employees."),
                (ar ? "الرفع والعرض" : "Upload & View", ar
                    ? "زر ⬆ رفع يرفع ملف التصريح (يتسجّل ضمن مستندات الموظف)، وزر 👁 عرض يفتح آخر تصريح مرفوع."
                    : "⬆ Upload saves the permit file (stored in the employee's documents); 👁 View opens the latest uploaded permit."),
                (ar ? "بيانات الخروجية" : "Exit Permit Details", ar
                    ? "زر ➕ إضافة أو ✏️ تعديل يحدد حاجة الموظف إلى الخروجية ورقم التصريح، وزر 🗑 حذف يزيله من قائمة المطلوب لهم."
                    : "➕ Add or ✏️ Edit sets whether the employee needs an exit permit and the permit number; 🗑 Delete removes the employee from the exit-required list."),
                (ar ? "طلبات الموظفين" : "Employee Requests", ar
                    ? "يرسل الموظف طلب تصريح خروج من تطبيقه ويظهر حاله فى عمود «طلب الموظف». يُعتمد الطلب من زر 📥 طلبات الموظفين بعد فحص العهد والسلف والقروض."
                    : "The employee sends an exit permit request from the app and its state appears under \"Employee Request\". Approve it from 📥 Employee Requests, after the check for assets, advances and loans."),
            };
            // The help window receives the language, title, icon, accent colour and sections, and
            // opens modally over the page's window.
            new InfoHelpWindow(
                _language,
                ar ? "تصاريح الخروج" : "Exit Permits",
                "🛂",
                "#0D9488",
                sections)
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the page; the control and its loaded data stay in place.
            Visibility = Visibility.Collapsed;
        }

        /// <summary>زر × فى الهيدر: إغلاق الشاشة وإظهار واجهة الاستقبال (مثل Employee Statement).</summary>
        private void BtnHdrClose_Click(object sender, RoutedEventArgs e)
        {
            // Prefers the host window's CloseCurrentPage. When there is no such host, the page
            // detaches itself from a ContentControl parent, and any other parent is left
            // unchanged.
            if (Window.GetWindow(this) is desktop dsk)
            {
                dsk.CloseCurrentPage();
                return;
            }
            if (Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// The IsLoaded check means change events raised before the page has loaded do not run
        /// ApplyFilters; LoadData has already filtered once by then.
        /// </summary>
        private void Filter_Changed(object sender, RoutedEventArgs e) { if (IsLoaded) ApplyFilters(); }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            txtTitle.Text = ar ? "تصاريح الخروج" : "Exit Permits";
            txtSubtitle.Text = ar ? "رفع وعرض تصاريح الخروج لكل موظف" : "Upload & view each employee's exit permit";
            // Arabic sets right-to-left flow on the root grid, and the children inherit it.
            rootGrid.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            btnRefresh.Content = ar ? "🔄 تحديث" : "🔄 Refresh";
            fltAll.Content = ar ? "الكل" : "All";
            fltRequires.Content = ar ? "محتاج خروجية فقط" : "Needs exit permit only";
            fltNotRequires.Content = ar ? "لا يحتاج خروجية" : "Exit permit not needed";

            lblStatTotal.Text = ar ? "إجمالي الموظفين" : "Total employees";
            lblStatRequires.Text = ar ? "محتاج خروجية" : "Needs exit permit";
            lblStatNotRequires.Text = ar ? "لا يحتاج خروجية" : "Not needed";

            // تلميح البطاقة أنها تفلتر القائمة
            string cardTip = ar ? "اضغط لعرض هؤلاء الموظفين" : "Click to show these employees";
            cardTotal.ToolTip = cardTip;
            cardRequires.ToolTip = cardTip;
            cardNotRequires.ToolTip = cardTip;

            fltHasPermit.Content = ar ? "عنده رقم تصريح" : "Has permit number";
            fltUploaded.Content = ar ? "مرفوع التصريح" : "Uploaded";
            fltNotUploaded.Content = ar ? "غير مرفوع" : "Not uploaded";
            fltPendingReq.Content = ar ? "طلب موظف معلّق" : "Pending employee request";
            btnInbox.Content = ar ? "📥 طلبات الموظفين" : "📥 Employee Requests";
            colEpCode.Header = ar ? "كود" : "Code";
            colEpEeNo.Header = ar ? "الرقم الوظيفي" : "Employee No";
            colEpName.Header = ar ? "الاسم" : "Name";
            colEpJob.Header = ar ? "المسمى الوظيفي" : "Job Title";
            colEpRequires.Header = ar ? "محتاج خروجية" : "Needs Exit";
            colEpPermit.Header = ar ? "رقم التصريح" : "Permit No";
            colEpStatus.Header = ar ? "الحالة" : "Status";
            colEpRequest.Header = ar ? "طلب الموظف" : "Employee Request";
            colEpActions.Header = ar ? "إجراءات" : "Actions";
        }

        /// <summary>
        /// Replaces the named brushes in the page's Resources by key and remembers the mode. Being
        /// public, it can be called again later to switch themes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["PageBackgroundBrush"] = Hex("#0F172A");
                Resources["CardBackgroundBrush"] = Hex("#1E293B");
                Resources["ValueForegroundBrush"] = Hex("#E2E8F0");
                Resources["LabelForegroundBrush"] = Hex("#94A3B8");
                Resources["GridRowBrush"] = Hex("#1E293B");
                Resources["GridAltRowBrush"] = Hex("#273548");
                Resources["GridTextBrush"] = Hex("#E2E8F0");
                Resources["GridHeaderBrush"] = Hex("#334155");
                Resources["BorderBrush"] = Hex("#334155");
            }
            else
            {
                Resources["PageBackgroundBrush"] = Hex("#F8FAFC");
                Resources["CardBackgroundBrush"] = Hex("#FFFFFF");
                Resources["ValueForegroundBrush"] = Hex("#1E293B");
                Resources["LabelForegroundBrush"] = Hex("#64748B");
                Resources["GridRowBrush"] = Hex("#FFFFFF");
                Resources["GridAltRowBrush"] = Hex("#F8FAFC");
                Resources["GridTextBrush"] = Hex("#1E293B");
                Resources["GridHeaderBrush"] = Hex("#475569");
                Resources["BorderBrush"] = Hex("#E2E8F0");
            }
            // Refreshing the grid items makes existing rows render again; errors from the refresh
            // are ignored.
            try { dgItems.Items.Refresh(); } catch { }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush; an invalid string throws.
        /// </summary>
        private static SolidColorBrush Hex(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Invariant culture keeps a dot as the decimal sign, and "0.#" keeps at most one decimal.
        /// Examples: 1 of 3 gives "(33.3%)", 2 of 4 gives "(50%)", and a total of 0 gives "(0%)".
        /// </summary>
        private string Pct(int n, int total) => "(" + (total > 0 ? (n * 100.0 / total).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) : "0") + "%)";

        private void UpdateStatus(string message, bool ok)
        {
            // A toast error is ignored, so the status bar text below is still updated.
            try { Helpers.Toast.Status(this, message, ok); } catch { }
            txtStatus.Text = message;
            // Green is used when ok is true and red when it is false.
            txtStatus.Foreground = ok
                ? new SolidColorBrush(Color.FromRgb(22, 158, 110))
                : new SolidColorBrush(Color.FromRgb(220, 38, 38));
        }
    }
}
