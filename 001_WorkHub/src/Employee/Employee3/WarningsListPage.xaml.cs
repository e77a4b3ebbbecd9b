/*
 * Lists employee warnings with the state of each warning's automatic deduction penalty, filters
 * them in memory, and opens AddWarningPage modally to add or edit. LoadData joins warnings to
 * employees and to the penalty whose code is derived from the warning code. It stores the rows in
 * _allData and calls ApplyFilters, which builds WarningRow items with type, level and payroll
 * display values. Deletion is refused when the linked penalty is already in payroll. Otherwise it
 * removes the penalty and then the warning, recording each with the sync service when one exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>قائمة الإنذارات — الإضافة والتعديل عبر AddWarningPage (ومعها جزاء الخصم التلقائي).</summary>
    public partial class WarningsListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every warning from the last query; the type and text filters run over this copy only.
        /// </summary>
        private DataTable _allData = new DataTable();
        private List<WarningRow> _filtered = new List<WarningRow>();
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Null when no connection string exists or construction fails; deletes then go ahead
        /// without being tracked.
        /// </summary>
        private SyncService? _syncService;

        public WarningsListPage()
        {
            // Must run first so the named XAML controls exist before they are localized, themed
            // and filled.
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // On refused access the constructor returns before any data is loaded.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // Only the employee name follows the UI language; subjects and types are read as
                // stored.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // جزاء الإنذار التلقائي كوده PEN-W + كود الإنذار بعد البادئة (AddWarningPage.PenaltyCodeFor)
                _allData = DatabaseHelper.ExecuteQuery($@"SELECT w.Id, w.warning_code, w.emp_id, w.warning_date, ISNULL(w.warning_type,'') AS warning_type,
                        ISNULL(w.warning_level, 0) AS warning_level, ISNULL(w.subject,'') AS subject, ISNULL(w.acknowledged, 0) AS acknowledged,
                        ISNULL(e.{nameCol}, w.emp_id) AS emp_name, p.penalty_code, ISNULL(p.applied_to_payroll, 0) AS applied, p.payroll_month
                    FROM warnings w
                    LEFT JOIN employees e ON w.emp_id = e.emp_code
                    LEFT JOIN penalties p ON p.penalty_code = N'PEN-W' + SUBSTRING(w.warning_code, 5, 50)
                    ORDER BY w.warning_date DESC, w.Id DESC");
                // The status bar count is all loaded warnings, while txtTotalCount shows the
                // filtered number.
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} إنذار" : $"Loaded {_allData.Rows.Count} warnings", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplyFilters()
        {
            bool ar = _language == 0;
            // The search text is lowered once and compared with lowered fields, so matching
            // ignores case. No type selected means All.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string type = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _filtered = new List<WarningRow>();
            foreach (DataRow r in _allData.Rows)
            {
                string t = r["warning_type"]?.ToString() ?? "";
                // The type filter needs an exact match on the stored warning_type.
                if (type != "All" && t != type) continue;
                string name = r["emp_name"]?.ToString() ?? "", code = r["warning_code"]?.ToString() ?? "", emp = r["emp_id"]?.ToString() ?? "";
                string subject = r["subject"]?.ToString() ?? "";
                // The subject is searched as well as the name, code and employee id, so late
                // matches a subject containing Late.
                if (search.Length > 0 && !name.ToLower().Contains(search) && !code.ToLower().Contains(search)
                    && !emp.ToLower().Contains(search) && !subject.ToLower().Contains(search)) continue;
                // The level is never DBNull here because the query applies ISNULL with 0.
                int level = Convert.ToInt32(r["warning_level"]);
                bool ack = DatabaseHelper.ToBool(r["acknowledged"]);
                // A warning has a penalty exactly when the LEFT JOIN found one, that is, when
                // penalty_code is not DBNull.
                bool hasPenalty = r["penalty_code"] != DBNull.Value;
                bool applied = DatabaseHelper.ToBool(r["applied"]);
                var (tbg, tfg) = TypeColors(t);
                // Level 3 and above share the strongest pair, level 2 has its own, and 0, 1 or
                // lower use the mildest, so level 5 looks the same as level 3.
                var (lbg, lfg) = level >= 3 ? ("#FEE2E2", "#991B1B") : level == 2 ? ("#FEF3C7", "#92400E") : ("#E0F2FE", "#075985");
                // The payroll column shows a dash without a penalty, the deducted text plus
                // payroll_month once applied, and an awaiting message otherwise.
                _filtered.Add(new WarningRow
                {
                    Id = Convert.ToInt32(r["Id"]), warning_code = code, emp_name = name, subject = subject,
                    warning_type = t, type_display = TypeText(t), type_bg = TB(tbg), type_fg = TB(tfg),
                    warning_level = level, level_display = (ar ? "المستوى " : "Level ") + level, level_bg = TB(lbg), level_fg = TB(lfg),
                    warning_date = r["warning_date"] == DBNull.Value ? null : Convert.ToDateTime(r["warning_date"]),
                    payroll_display = !hasPenalty ? "—"
                        : applied ? (ar ? "✓ خُصم في المسير " : "✓ Deducted in payroll ") + (r["payroll_month"]?.ToString() ?? "")
                        : (ar ? "⏳ بانتظار المسير" : "⏳ Awaiting payroll"),
                    acknowledged = ack, ack_display = ack ? (ar ? "✓ تم الاستلام" : "✓ Received") : (ar ? "لم يُستلم" : "Not received")
                });
            }
            // A new list per call makes the grid rebind to the filtered items.
            dgWarnings.ItemsSource = _filtered;
            txtTotalCount.Text = _filtered.Count.ToString();
            txtEmpty.Visibility = _filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// English keeps stored type names except Suspended; unknown types pass through in both
        /// languages.
        /// </summary>
        private string TypeText(string t) => _language == 0
            ? t switch { "Verbal" => "شفهي", "Written" => "كتابي", "Final" => "نهائي", "Suspended" => "إيقاف عن العمل", _ => t }
            : t switch { "Suspended" => "Suspension", _ => t };

        /// <summary>
        /// Unknown and empty types fall to the default pair.
        /// </summary>
        private static (string, string) TypeColors(string t) => t switch
        {
            "Verbal" => ("#E0F2FE", "#075985"),
            "Written" => ("#FEF3C7", "#92400E"),
            "Final" => ("#FEE2E2", "#991B1B"),
            "Suspended" => ("#EDE9FE", "#5B21B6"),
            _ => ("#F1F5F9", "#64748B")
        };

        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Filtering waits for IsLoaded; the constructor's LoadData has already filled the grid
            // by then.
            if (IsLoaded) ApplyFilters();
        }
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenWarningWindow(null);
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgWarnings.SelectedItem is WarningRow r) OpenWarningWindow(r.warning_code);
            else msgs.Show(_language == 0 ? "الرجاء اختيار إنذار" : "Please select a warning");
        }
        /// <summary>
        /// A double click with no selected row is ignored silently.
        /// </summary>
        private void DgWarnings_DoubleClick(object s, MouseButtonEventArgs e) { if (dgWarnings.SelectedItem is WarningRow r) OpenWarningWindow(r.warning_code); }

        // الإنذار الذي دخل خصمه مسير رواتب لا يُحذف؛ غير ذلك يُحذف هو وجزاؤه التلقائي.
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgWarnings.SelectedItem is not WarningRow r) { msgs.Show(_language == 0 ? "الرجاء اختيار إنذار" : "Please select a warning"); return; }
            try
            {
                // The penalty code comes from AddWarningPage.PenaltyCodeFor, the same derivation
                // the query joins on, and is escaped once for the SQL text below.
                string pen = DatabaseHelper.SafeString(AddWarningPage.PenaltyCodeFor(r.warning_code));
                var p = DatabaseHelper.ExecuteQuery($"SELECT applied_to_payroll FROM penalties WHERE penalty_code = N'{pen}'");
                // Only the first matching penalty's applied flag is checked. The refusal comes
                // before the confirmation, so the user is never asked about a delete that cannot
                // go ahead.
                if (p.Rows.Count > 0 && DatabaseHelper.ToBool(p.Rows[0][0]))
                {
                    msgs.Show(_language == 0 ? "دخل خصم هذا الإنذار مسير الرواتب فلا يمكن حذفه. اعكس معالجة المسير أولاً."
                                             : "This warning's deduction is already in a payroll run, so it cannot be deleted. Reverse the payroll processing first.");
                    return;
                }
                if (MessageBox.Show(_language == 0 ? $"حذف إنذار {r.emp_name}؟" : $"Delete {r.emp_name}'s warning?", "⚠️", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
                // The penalty is removed before the warning, and only when the lookup found one.
                if (p.Rows.Count > 0)
                {
                    // The penalty delete is tracked with id 0 and keyed by penaltyCode using the
                    // unescaped code; the warning delete below uses its row Id and warning_code.
                    _syncService?.TrackDelete("penalties", 0, new { penaltyCode = AddWarningPage.PenaltyCodeFor(r.warning_code) });
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM penalties WHERE penalty_code = N'{pen}'");
                }
                _syncService?.TrackDelete("warnings", r.Id, new { warning_code = r.warning_code });
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM warnings WHERE warning_code = N'{DatabaseHelper.SafeString(r.warning_code)}'");
                // An exception in any earlier step jumps to the catch, so the reload runs only
                // after both deletes have succeeded.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void OpenWarningWindow(string? code)
        {
            try
            {
                // A null or empty code opens AddWarningPage in add mode with the add title.
                bool edit = !string.IsNullOrEmpty(code);
                var page = new AddWarningPage(code);
                var win = new Window
                {
                    Title = _language == 0 ? (edit ? "تعديل الإنذار" : "إضافة إنذار") : (edit ? "Edit Warning" : "Add Warning"),
                    Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                try { var owner = Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                page.Tag = win;
                // Blocks until the window closes, then re-queries whatever happened inside it.
                win.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ: " : "Error: ") + ex.Message); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Work_Hub.Windows.WarningHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Only collapses this page; nothing in this class makes it visible again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host when present, otherwise detaches from the parent
        /// ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status bar text and indicator still change.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; ColorConverter throws for a string it
        /// cannot parse.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Replaces the brushes stored under these keys in the page's resources; in light mode the
        /// card brush is the shared Brushes.White.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["PageBackgroundBrush"] = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["CardBackgroundBrush"] = isDarkMode ? TB("#1E293B") : Brushes.White;
            Resources["LabelForegroundBrush"] = TB(isDarkMode ? "#94A3B8" : "#64748B");
            Resources["ValueForegroundBrush"] = TB(isDarkMode ? "#E2E8F0" : "#1E293B");
            Resources["BorderBrush"] = TB(isDarkMode ? "#334155" : "#E2E8F0");
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "الإنذارات" : "Warnings";
            lblSearchHint.Text = ar ? "بحث بالموظف أو الكود أو الموضوع…" : "Search by employee, code or subject…";
            itemAll.Content = ar ? "كل الأنواع" : "All types";
            // Type items reuse TypeText, so in English they read as the stored names except
            // Suspension.
            itemVerbal.Content = TypeText("Verbal"); itemWritten.Content = TypeText("Written");
            itemFinal.Content = TypeText("Final"); itemSuspension.Content = TypeText("Suspended");
            txtAddBtn.Text = ar ? "إضافة" : "Add"; txtEditBtn.Text = ar ? "تعديل" : "Edit"; txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            colCode.Header = ar ? "الكود" : "Code"; colEmp.Header = ar ? "الموظف" : "Employee"; colDate.Header = ar ? "التاريخ" : "Date";
            colType.Header = ar ? "النوع" : "Type"; colLevel.Header = ar ? "المستوى" : "Level"; colSubject.Header = ar ? "الموضوع" : "Subject";
            colPayroll.Header = ar ? "الخصم" : "Deduction"; colAck.Header = ar ? "الاستلام" : "Receipt";
            txtEmpty.Text = ar ? "لا توجد إنذارات" : "No warnings found";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
