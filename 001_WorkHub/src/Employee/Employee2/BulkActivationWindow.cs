/*
 * Lets a user pick active employees in a filterable grid, give them app activation codes with an
 * expiry, save the result to an Excel file and push the changed employee rows to a server.
 * Window_Loaded fills the combos and loads every active employee into _all once, and ApplyFilter
 * then copies the matching rows into a separate table that the grid shows. Generating writes new
 * codes to the employees table, copies the results back into _all, writes the workbook and then
 * calls PushToServerAsync. That method sends rows in batches of 400 through SyncEngine and marks
 * the devices of employees with new codes to be cleared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee2
{
    public partial class BulkActivationWindow : Window
    {
        /// <summary>
        /// Read once when the window is built; 0 selects Arabic text and right-to-left layout, and
        /// any other value selects English.
        /// </summary>
        private readonly int _language = App.Language;
        /// <summary>
        /// Holds the full unfiltered employee list; the grid is bound to filtered copies of its
        /// rows, never to this table.
        /// </summary>
        private DataTable _all = new DataTable();
        private SyncService _syncService;
        /// <summary>
        /// Set while the combos are being filled so that their selection events do not run
        /// ApplyFilter before the data is ready.
        /// </summary>
        private bool _loading;

        public BulkActivationWindow()
        {
            InitializeComponent();
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
        }

        // ==================================================================== تحميل

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplyLanguage and LoadData set SelectedIndex on several combos, which raises
            // Filter_Changed; the flag blocks those calls, and the grid is filled by the single
            // ApplyFilter call below.
            _loading = true;
            ApplyLanguage();
            LoadData();
            _loading = false;
            ApplyFilter();
        }

        private void ApplyLanguage()
        {
            // The same flag decides every caption below, the sheet direction in WriteExcel and the
            // name columns preferred in LoadData.
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Title = ar ? "أكواد التفعيل الجماعية" : "Bulk Activation Codes";

            lblTitle.Text = ar ? "🔑 أكواد التفعيل الجماعية" : "🔑 Bulk Activation Codes";
            lblHint.Text = ar
                ? "حدّد الموظفين كما في Excel: نقرة لموظف واحد، Ctrl + نقرة لإضافة موظف، Shift + نقرة لتحديد نطاق، Ctrl + A لتحديد الكل. ثم اضغط «توليد وتصدير»."
                : "Select employees as in Excel: click for one, Ctrl + click to add, Shift + click for a range, Ctrl + A for all. Then press \"Generate & Export\".";
            lblSearch.Text = ar ? "بحث" : "Search";
            lblDept.Text = ar ? "القسم" : "Department";
            lblLocation.Text = ar ? "موقع العمل / المشروع" : "Work Location / Project";
            lblCodeState.Text = ar ? "حالة الكود" : "Code Status";
            lblValidity.Text = ar ? "صلاحية الكود" : "Code Validity";
            chkRegenerate.Content = ar ? "إعادة التوليد حتى للأكواد السارية" : "Regenerate even valid codes";
            btnGenerate.Content = ar ? "🔑 توليد وتصدير" : "🔑 Generate & Export";
            btnClose.Content = ar ? "إغلاق" : "Close";
            btnPushServer.Content = ar ? "☁ ترحيل الأكواد للخادم" : "☁ Push codes to server";

            colCode.Header = ar ? "الكود" : "Code";
            colEeNo.Header = ar ? "رقم الموظف" : "EE No.";
            colName.Header = ar ? "الاسم" : "Name";
            colDept.Header = ar ? "القسم" : "Department";
            colLocation.Header = ar ? "موقع العمل" : "Work Location";
            colMobile.Header = ar ? "الجوال" : "Mobile";
            colActCode.Header = ar ? "كود التفعيل" : "Activation Code";
            colExpiry.Header = ar ? "ينتهي في" : "Expires At";

            // The Tag strings are what ApplyFilter switches on: "None" keeps rows without a valid
            // code, "Valid" keeps rows with one, and "All" applies no code filter.
            cmbCodeState.Items.Clear();
            cmbCodeState.Items.Add(new ComboBoxItem { Content = ar ? "الكل" : "All", Tag = "All" });
            cmbCodeState.Items.Add(new ComboBoxItem { Content = ar ? "بدون كود / منتهي" : "No code / expired", Tag = "None" });
            cmbCodeState.Items.Add(new ComboBoxItem { Content = ar ? "كود ساري" : "Valid code", Tag = "Valid" });
            cmbCodeState.SelectedIndex = 0;

            // Each Tag is a number of days that BtnGenerate_Click adds to the current time; index
            // 2 makes 7 days the default.
            cmbValidity.Items.Clear();
            cmbValidity.Items.Add(new ComboBoxItem { Content = ar ? "24 ساعة" : "24 hours", Tag = 1 });
            cmbValidity.Items.Add(new ComboBoxItem { Content = ar ? "3 أيام" : "3 days", Tag = 3 });
            cmbValidity.Items.Add(new ComboBoxItem { Content = ar ? "7 أيام" : "7 days", Tag = 7 });
            cmbValidity.Items.Add(new ComboBoxItem { Content = ar ? "30 يوماً" : "30 days", Tag = 30 });
            cmbValidity.SelectedIndex = 2;
        }

        private void LoadData()
        {
            try
            {
                // Each expression prefers the name in the current language and falls back to the
                // other one when it is NULL or empty, so an Arabic user sees an English name only
                // when no Arabic name exists.
                string nameExpr = _language == 0 ? "ISNULL(NULLIF(e.full_name_ar,''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en,''), e.full_name_ar)";
                string deptExpr = _language == 0 ? "ISNULL(NULLIF(d.aname,''), d.ename)" : "ISNULL(NULLIF(d.ename,''), d.aname)";
                string locExpr = _language == 0 ? "ISNULL(NULLIF(wl.aname,''), wl.ename)" : "ISNULL(NULLIF(wl.ename,''), wl.aname)";

                // Only active employees are loaded, and a NULL status counts as Active. Every text
                // column is wrapped in ISNULL so the later ToString and Contains calls get empty
                // strings, and the ids default to 0, which the combos treat as "no department or
                // location".
                _all = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, ISNULL(e.ee_no,'') AS ee_no,
                           {nameExpr} AS full_name,
                           ISNULL(e.full_name_ar,'') AS full_name_ar, ISNULL(e.full_name_en,'') AS full_name_en,
                           ISNULL(e.dept_id,0) AS dept_id, ISNULL({deptExpr},'') AS dept_name,
                           ISNULL(e.work_location_id,0) AS work_location_id, ISNULL({locExpr},'') AS location_name,
                           ISNULL(e.mobile,'') AS mobile,
                           ISNULL(e.app_activation_code,'') AS app_activation_code, e.app_activation_expiry
                    FROM employees e
                    LEFT JOIN departments d ON e.dept_id = d.code
                    LEFT JOIN work_locations wl ON e.work_location_id = wl.code
                    WHERE ISNULL(e.emp_status,'Active') = 'Active'
                    ORDER BY e.emp_code");

                // Adds a text copy of the expiry for display, formatted to the minute; the check
                // keeps a second load from adding the column twice.
                if (!_all.Columns.Contains("expiry_disp")) _all.Columns.Add("expiry_disp", typeof(string));
                foreach (DataRow r in _all.Rows)
                    r["expiry_disp"] = ExpiryText(r["app_activation_expiry"]);

                // Builds one combo entry per distinct department id above 0, named after the first
                // row with that id; employees with id 0 can only be seen under "All".
                FillCombo(cmbDept, _all.AsEnumerable().Where(r => Convert.ToInt32(r["dept_id"]) > 0)
                    .GroupBy(r => Convert.ToInt32(r["dept_id"]))
                    .Select(g => (Key: g.Key, Name: g.First()["dept_name"]?.ToString() ?? "")));
                FillCombo(cmbLocation, _all.AsEnumerable().Where(r => Convert.ToInt32(r["work_location_id"]) > 0)
                    .GroupBy(r => Convert.ToInt32(r["work_location_id"]))
                    .Select(g => (Key: g.Key, Name: g.First()["location_name"]?.ToString() ?? "")));
            }
            catch (Exception ex) { SetStatus(ex.Message); }
        }

        /// <summary>
        /// Puts "All" first with Tag 0, which ApplyFilter reads as no filter, then the entries
        /// sorted by name; a blank name shows its numeric id instead.
        /// </summary>
        private void FillCombo(ComboBox cmb, IEnumerable<(int Key, string Name)> items)
        {
            cmb.Items.Clear();
            cmb.Items.Add(new ComboBoxItem { Content = _language == 0 ? "الكل" : "All", Tag = 0 });
            foreach (var i in items.OrderBy(i => i.Name))
                cmb.Items.Add(new ComboBoxItem { Content = string.IsNullOrWhiteSpace(i.Name) ? i.Key.ToString() : i.Name, Tag = i.Key });
            cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// NULL or DBNull gives an empty string; any other value becomes, for example, "2024-03-05
        /// 14:30", independent of the user's culture.
        /// </summary>
        private static string ExpiryText(object v)
            => v == null || v == DBNull.Value ? "" : Convert.ToDateTime(v).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        /// <summary>
        /// A code counts as valid only when it is not blank, has an expiry, and that expiry is
        /// later than the local clock; a code whose expiry has just passed counts as having no
        /// code.
        /// </summary>
        private static bool HasValidCode(DataRow r)
            => !string.IsNullOrWhiteSpace(r["app_activation_code"]?.ToString())
               && r["app_activation_expiry"] != DBNull.Value
               && Convert.ToDateTime(r["app_activation_expiry"]) > DateTime.Now;

        // ==================================================================== التصفية

        private void Filter_Changed(object sender, EventArgs e)
        {
            // IsLoaded also blocks events raised by InitializeComponent before the window is
            // shown.
            if (!_loading && IsLoaded) ApplyFilter();
        }

        private void ApplyFilter()
        {
            // The search text is trimmed and lower-cased once, and each field below is lower-cased
            // before comparing, so the match ignores case; the mobile number is compared as it is.
            string q = (txtSearch.Text ?? "").Trim().ToLowerInvariant();
            int dept = (cmbDept.SelectedItem as ComboBoxItem)?.Tag is int d ? d : 0;
            int loc = (cmbLocation.SelectedItem as ComboBoxItem)?.Tag is int l ? l : 0;
            string state = (cmbCodeState.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

            // A row is kept only if it passes every active filter: department, location, code
            // state and then the search, which matches a substring of either name, emp_code, ee_no
            // or mobile.
            var rows = _all.AsEnumerable().Where(r =>
            {
                if (dept != 0 && Convert.ToInt32(r["dept_id"]) != dept) return false;
                if (loc != 0 && Convert.ToInt32(r["work_location_id"]) != loc) return false;
                switch (state)
                {
                    case "None": if (HasValidCode(r)) return false; break;
                    case "Valid": if (!HasValidCode(r)) return false; break;
                }
                if (q != "")
                {
                    bool hit = (r["full_name_ar"]?.ToString() ?? "").ToLowerInvariant().Contains(q)
                        || (r["full_name_en"]?.ToString() ?? "").ToLowerInvariant().Contains(q)
                        || (r["emp_code"]?.ToString() ?? "").ToLowerInvariant().Contains(q)
                        || (r["ee_no"]?.ToString() ?? "").ToLowerInvariant().Contains(q)
                        || (r["mobile"]?.ToString() ?? "").Contains(q);
                    if (!hit) return false;
                }
                return true;
            });

            // Clone copies only the columns, and ImportRow copies each matching row, so grid rows
            // are copies of _all's rows and edits to them do not reach _all.
            DataTable view = _all.Clone();
            foreach (var r in rows) view.ImportRow(r);
            dgEmployees.ItemsSource = view.DefaultView;
            UpdateCounts();
        }

        private void DgEmployees_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateCounts();

        private void UpdateCounts()
        {
            // Counts the rows after filtering and the rows the user has selected; it runs again on
            // every filter change and every selection change.
            int shown = (dgEmployees.ItemsSource as DataView)?.Count ?? 0;
            int sel = dgEmployees.SelectedItems.Count;
            txtCounts.Text = _language == 0
                ? $"المعروض: {shown:N0}   |   المحدد: {sel:N0}"
                : $"Shown: {shown:N0}   |   Selected: {sel:N0}";
        }

        private void SetStatus(string msg) => txtStatus.Text = msg;

        // ==================================================================== التوليد

        private async void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Uses the rows behind the grid's selection, which belong to the filtered copy table
            // and not to _all.
            var sel = dgEmployees.SelectedItems.OfType<DataRowView>().Select(v => v.Row).ToList();
            if (sel.Count == 0)
            {
                msgs.Show(_language == 0 ? "حدّد موظفاً واحداً على الأقل" : "Select at least one employee");
                return;
            }

            // Falls back to 7 days if no validity entry is selected.
            int validityDays = (cmbValidity.SelectedItem as ComboBoxItem)?.Tag is int vd ? vd : 7;
            bool regenerateAll = chkRegenerate.IsChecked == true;

            var sfd = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel (*.xlsx)|*.xlsx",
                FileName = $"Activation_Codes_{DateTime.Now:yyyyMMdd_HHmm}",
                Title = _language == 0 ? "حفظ أكواد التفعيل" : "Save activation codes"
            };
            // Nothing is generated or written to the database if the user cancels the save dialog.
            if (sfd.ShowDialog(this) != true) return;

            btnGenerate.IsEnabled = false;
            pbProgress.Visibility = Visibility.Visible;
            pbProgress.Maximum = sel.Count;
            pbProgress.Value = 0;

            int created = 0, kept = 0, failed = 0;
            var outRows = new List<string[]>();
            // Collects the employee codes that received a new code; only these have their device
            // cleared during the push.
            var updatedCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // الأكواد المستخدَمة حاليًا لا تتكرر
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Loads every code already stored for any employee, active or not, so a new code
                // never repeats one that is in use; the comparison ignores case.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT app_activation_code FROM employees WHERE ISNULL(app_activation_code,'') <> ''").Rows)
                    used.Add(r[0]?.ToString() ?? "");

                for (int i = 0; i < sel.Count; i++)
                {
                    var row = sel[i];
                    string empCode = row["emp_code"]?.ToString() ?? "";

                    try
                    {
                        string code;
                        DateTime expiry;
                        // Unless the checkbox asks for regeneration, an employee whose code is
                        // still valid keeps the same code and expiry, the database is not touched,
                        // and the row is still exported and pushed.
                        if (!regenerateAll && HasValidCode(row))
                        {
                            code = row["app_activation_code"].ToString();
                            expiry = Convert.ToDateTime(row["app_activation_expiry"]);
                            kept++;
                        }
                        else
                        {
                            // The expiry counts from this moment; with the 7-day option a code
                            // made at 2024-03-01 10:00 expires at 2024-03-08 10:00.
                            code = NewCode(empCode, used);
                            DateTime now = DateTime.Now;
                            expiry = now.AddDays(validityDays);
                            var inv = CultureInfo.InvariantCulture;

                            // Stores the new code with its issue time and expiry as
                            // invariant-format text, so the server parses the same date whatever
                            // the PC's culture.
                            DatabaseHelper.ExecuteNonQuery($@"UPDATE employees
                                SET app_activation_code = N'{code}',
                                    app_activation_date = '{now.ToString("yyyy-MM-dd HH:mm:ss", inv)}',
                                    app_activation_expiry = '{expiry.ToString("yyyy-MM-dd HH:mm:ss", inv)}'
                                WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");

                            updatedCodes.Add(empCode);
                            // Updates the copy row shown in the grid; _all is updated separately
                            // after the loop.
                            row["app_activation_code"] = code;        // تحديث الصف المحمَّل
                            row["app_activation_expiry"] = expiry;
                            row["expiry_disp"] = ExpiryText(expiry);
                            created++;
                        }

                        // Column order matters: index 1 (emp_code), 7 (code) and 8 (expiry text)
                        // are read back by position when _all is updated and when the server list
                        // is built.
                        outRows.Add(new[]
                        {
                            row["ee_no"]?.ToString() ?? "",
                            empCode,
                            row["full_name_ar"]?.ToString() ?? "",
                            row["full_name_en"]?.ToString() ?? "",
                            row["dept_name"]?.ToString() ?? "",
                            row["location_name"]?.ToString() ?? "",
                            row["mobile"]?.ToString() ?? "",
                            code,
                            expiry.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                        });
                    }
                    catch (Exception ex)
                    {
                        // One employee's failure does not stop the loop; the status line keeps
                        // only the last error and the count goes into the final message.
                        failed++;
                        SetStatus(empCode + ": " + ex.Message);
                    }

                    // Refreshes progress on items 0, 20, 40 and so on, and yields to the
                    // dispatcher so the window can repaint during a long run on the UI thread.
                    if (i % 20 == 0)
                    {
                        pbProgress.Value = i + 1;
                        SetStatus($"{i + 1:N0} / {sel.Count:N0}");
                        await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                pbProgress.Value = sel.Count;

                // تحديث الجدول المحمَّل
                var codesByEmp = outRows.ToDictionary(o => o[1], o => o);
                foreach (DataRow r in _all.Rows)
                {
                    if (codesByEmp.TryGetValue(r["emp_code"]?.ToString() ?? "", out var o))
                    {
                        r["app_activation_code"] = o[7];
                        r["app_activation_expiry"] = DateTime.ParseExact(o[8], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                        r["expiry_disp"] = o[8];
                    }
                }

                // The file is written before the push, so the workbook exists even if the server
                // push fails.
                WriteExcel(sfd.FileName, outRows);
                ApplyFilter();

                // ترحيل الأكواد للخادم فورًا (يُصفّر الجهاز أيضًا للأكواد الجديدة — الموظف يسجّل ويفعّل من جديد)
                var serverEmpCodes = outRows.Select(o => o[1]).ToList();
                var (pushOk, pushFail, pushFirstErr) = await PushToServerAsync(serverEmpCodes, updatedCodes);

                // When some rows fail, the first error is shown together with a hint to retry with
                // the separate push button.
                string pushLine = _language == 0
                    ? $"☁ الترحيل للخادم: ✅ {pushOk:N0}   ❌ {pushFail:N0}" + (pushFail > 0 ? $"\n{pushFirstErr}\nأعد المحاولة بزر «ترحيل الأكواد للخادم»" : "")
                    : $"☁ Server push: ✅ {pushOk:N0}   ❌ {pushFail:N0}" + (pushFail > 0 ? $"\n{pushFirstErr}\nRetry with «Push codes to server»" : "");

                string msg = _language == 0
                    ? $"✅ تم\n\nأكواد جديدة: {created:N0}\nأكواد سارية أُبقيت كما هي: {kept:N0}\nتعذّر: {failed:N0}\n\n{pushLine}\n\nالملف:\n{sfd.FileName}"
                    : $"✅ Done\n\nNew codes: {created:N0}\nValid codes kept: {kept:N0}\nFailed: {failed:N0}\n\n{pushLine}\n\nFile:\n{sfd.FileName}";
                SetStatus(_language == 0 ? $"تم — {outRows.Count:N0} موظف في الملف" : $"Done — {outRows.Count:N0} employees in file");
                msgs.Show(msg);
            }
            catch (Exception ex) { SetStatus(ex.Message); msgs.Show(ex.Message); }
            finally { btnGenerate.IsEnabled = true; pbProgress.Visibility = Visibility.Collapsed; }
        }

        // ترحيل فوري للخادم للموظفين المحددين ذوي الأكواد السارية
        private async void BtnPushServer_Click(object sender, RoutedEventArgs e)
        {
            // Only selected rows with a currently valid code are pushed; rows whose code is
            // missing or expired are skipped without notice.
            var empCodes = dgEmployees.SelectedItems.OfType<DataRowView>().Select(v => v.Row)
                .Where(r => HasValidCode(r)).Select(r => r["emp_code"]?.ToString() ?? "").Where(s => s != "").ToList();
            if (empCodes.Count == 0)
            {
                msgs.Show(_language == 0 ? "حدّد موظفين لديهم أكواد سارية" : "Select employees with valid codes");
                return;
            }
            btnPushServer.IsEnabled = btnGenerate.IsEnabled = false;
            try
            {
                // The empty set means no device is cleared, so this button sends the current codes
                // without forcing employees to activate again.
                var (ok, fail, firstErr) = await PushToServerAsync(empCodes, new HashSet<string>());
                string msg = _language == 0
                    ? $"☁ الترحيل للخادم\n\n✅ نجح: {ok:N0}\n❌ فشل: {fail:N0}" + (fail > 0 ? $"\n\n{firstErr}" : "")
                    : $"☁ Server push\n\n✅ OK: {ok:N0}\n❌ Failed: {fail:N0}" + (fail > 0 ? $"\n\n{firstErr}" : "");
                msgs.Show(msg);
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
            finally { btnPushServer.IsEnabled = btnGenerate.IsEnabled = true; pbProgress.Visibility = Visibility.Collapsed; }
        }

        // يرحّل صفوف الموظفين المحددين للخادم (إدخال/تحديث) ويعلّم أجهزة الموظفين في clearDevice بـ __CLEAR__
        private async Task<(int ok, int fail, string firstErr)> PushToServerAsync(List<string> empCodes, HashSet<string> clearDevice)
        {
            // baseDone counts the employees in batches already sent and is used to turn per-batch
            // progress into overall progress.
            int total = empCodes.Count, ok = 0, fail = 0, baseDone = 0;
            string firstErr = "";
            if (total == 0) return (0, 0, "");

            pbProgress.Visibility = Visibility.Visible;
            pbProgress.Maximum = total;
            pbProgress.Value = 0;
            string lbl = _language == 0 ? "☁ ترحيل إلى الخادم" : "☁ Pushing to server";
            SetStatus($"{lbl} 0 / {total:N0}");

            // Sends at most 400 employees per call, which keeps each IN list bounded; 900 codes go
            // as batches of 400, 400 and 100.
            for (int i = 0; i < total; i += 400)
            {
                var part = empCodes.Skip(i).Take(400).ToList();
                // Each code goes through SafeString and is wrapped as an N'' literal to build the
                // SQL filter that picks the rows to push.
                string filter = "emp_code IN (" + string.Join(",", part.Select(c => "N'" + DatabaseHelper.SafeString(c) + "'")) + ")";
                // Copies the running total for this batch, because the progress lambda may run
                // after baseDone has already moved on.
                int offset = baseDone;

                // Called for each row being pushed; for employees with a new code it puts the
                // "__CLEAR__" marker in app_device_id within the data that is sent.
                void MarkClear(DataRow row, Dictionary<string, object> data)
                {
                    if (clearDevice.Contains(row["emp_code"]?.ToString() ?? "")) data["app_device_id"] = "__CLEAR__";
                }
                // Keeps the first message that starts with "❌" as the error shown to the user;
                // later errors are only counted.
                void Report(string s) { if (firstErr == "" && s.StartsWith("❌")) firstErr = s; }
                var (o, f) = await SyncEngine.Instance.ForcePushRowsAsync("employees", filter,
                    MarkClear, Report,
                    (d, t) => Dispatcher.Invoke(() =>
                    {
                        pbProgress.Value = Math.Min(total, offset + d);
                        SetStatus($"{lbl} {offset + d:N0} / {total:N0}");
                    }));
                ok += o; fail += f; baseDone += part.Count;
            }
            pbProgress.Value = total;
            SetStatus(_language == 0
                ? $"☁ تم الترحيل: ✅ {ok:N0}  ❌ {fail:N0}"
                : $"☁ Pushed: ✅ {ok:N0}  ❌ {fail:N0}");
            return (ok, fail, firstErr);
        }

        /// <summary>
        /// The predicate passed in returns true for a candidate already in the set, and otherwise
        /// adds it, so codes handed out earlier in the same run count as used too.
        /// </summary>
        private static string NewCode(string empCode, HashSet<string> used)
            => ActivationCodeHelper.New(c => !used.Add(c));

        private void WriteExcel(string path, List<string[]> rows)
        {
            bool ar = _language == 0;
            // The header order matches the order of the exported arrays built in
            // BtnGenerate_Click.
            string[] headers = ar
                ? new[] { "رقم الموظف", "الكود", "الاسم العربي", "الاسم الإنجليزي", "القسم", "موقع العمل", "الجوال", "كود التفعيل", "ينتهي في" }
                : new[] { "EE No.", "Code", "Arabic Name", "English Name", "Department", "Work Location", "Mobile", "Activation Code", "Expires At" };

            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wbPart = doc.AddWorkbookPart();
                wbPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                var wsPart = wbPart.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();

                var sheetData = new DocumentFormat.OpenXml.Spreadsheet.SheetData();
                var worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                // Arabic workbooks open with the sheet laid out right to left.
                if (ar)
                    worksheet.Append(new DocumentFormat.OpenXml.Spreadsheet.SheetViews(
                        new DocumentFormat.OpenXml.Spreadsheet.SheetView { RightToLeft = true, WorkbookViewId = 0 }));
                // Widths cover all nine columns in pairs: numbers, the two names, department and
                // location, mobile, then code and expiry.
                worksheet.Append(new DocumentFormat.OpenXml.Spreadsheet.Columns(
                    new DocumentFormat.OpenXml.Spreadsheet.Column { Min = 1, Max = 2, Width = 14, CustomWidth = true },
                    new DocumentFormat.OpenXml.Spreadsheet.Column { Min = 3, Max = 4, Width = 34, CustomWidth = true },
                    new DocumentFormat.OpenXml.Spreadsheet.Column { Min = 5, Max = 6, Width = 26, CustomWidth = true },
                    new DocumentFormat.OpenXml.Spreadsheet.Column { Min = 7, Max = 7, Width = 14, CustomWidth = true },
                    new DocumentFormat.OpenXml.Spreadsheet.Column { Min = 8, Max = 9, Width = 18, CustomWidth = true }));
                worksheet.Append(sheetData);
                wsPart.Worksheet = worksheet;

                var sheets = wbPart.Workbook.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Sheets());
                sheets.Append(new DocumentFormat.OpenXml.Spreadsheet.Sheet
                {
                    Id = wbPart.GetIdOfPart(wsPart),
                    SheetId = 1,
                    Name = ar ? "أكواد التفعيل" : "Activation Codes"
                });

                // Row 1 holds the headers and data starts at row 2, and each row sets RowIndex
                // explicitly.
                uint r = 1;
                var hr = new DocumentFormat.OpenXml.Spreadsheet.Row { RowIndex = r++ };
                foreach (var hd in headers) hr.Append(Txt(hd));
                sheetData.Append(hr);

                foreach (var row in rows)
                {
                    var wr = new DocumentFormat.OpenXml.Spreadsheet.Row { RowIndex = r++ };
                    foreach (var v in row) wr.Append(Txt(v));
                    sheetData.Append(wr);
                }
                wbPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Every cell is stored as a string, so codes, numbers and dates keep exactly the text they
        /// were given; null becomes an empty cell.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Cell Txt(string v) => new DocumentFormat.OpenXml.Spreadsheet.Cell
        {
            CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(v ?? ""),
            DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String
        };

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }
}
