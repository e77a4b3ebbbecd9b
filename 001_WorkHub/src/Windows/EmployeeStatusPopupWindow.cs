/*
 * Shows a read-only, searchable list of active employees that match a caller-supplied SQL
 * condition, with a computed at-work or on-leave status and an optional reason column. The
 * constructor localizes the labels, binds the grid to _view and calls Load, which queries the
 * database into _all. ApplyFilter then copies the matching rows from _all into _view and renumbers
 * them. The search box re-runs ApplyFilter on each text change, and double-clicking a row opens
 * that employee's edit page in a modal window. Row status text depends on the static Row._lang,
 * which each new instance overwrites.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Windows
{
    /// <summary>بوب-أب قائمة موظفي فئة (إجازة / خروج نهائي) — عرض فقط + بحث + فتح ملف الموظف عند النقر.</summary>
    public partial class EmployeeStatusPopupWindow : UserControl
    {
        /// <summary>
        /// Language index read once from App.Language; 0 selects Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// _all holds every loaded row and is the basis for the summary counts; _view is the grid's
        /// source and holds only the rows that pass the current search.
        /// </summary>
        private readonly ObservableCollection<Row> _all = new();
        private readonly ObservableCollection<Row> _view = new();

        public EmployeeStatusPopupWindow(string titleAr, string titleEn, string whereCriteria)
        {
            _language = App.Language;
            InitializeComponent();
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Row._lang is static, so setting it here changes the status language for the rows of
            // every open instance, not just this one.
            Row._lang = _language; // للعمود المحسوب «في العمل / في إجازة»
            var title = _language == 0 ? titleAr : titleEn;
            txtTitle.Text = title;
            colName.Header = _language == 0 ? "الاسم" : "Name";
            colCode.Header = _language == 0 ? "الكود" : "Code";
            colStatus.Header = _language == 0 ? "الحالة" : "Status";
            btnClose.Content = _language == 0 ? "إغلاق" : "Close";
            txtSearch.Tag = _language == 0 ? "بحث بالاسم أو الكود..." : "Search by name or code...";
            grid.ItemsSource = _view;

            // Loads without a reason expression, so the reason field comes back as an empty
            // string.
            Load(whereCriteria, "");
        }

        /// <summary>نفس البوب-أب لكن مع عمود إضافى للسبب (يظهر بس فى «خروج نهائى») — reasonExprSql تعبير SQL يخرج السبب (ممكن يكون بالنص الكامل أو جدول ترجمة)، ورأس العمود بالعربي/الإنجليزي.</summary>
        public EmployeeStatusPopupWindow(string titleAr, string titleEn, string whereCriteria, string reasonExprSql, string reasonHeaderAr, string reasonHeaderEn) : this(titleAr, titleEn, whereCriteria)
        {
            // The chained constructor has already run Load once without a reason; the call below
            // reloads with the reason expression and replaces the contents of _all.
            colReason.Header = _language == 0 ? reasonHeaderAr : reasonHeaderEn;
            colReason.Visibility = Visibility.Visible;
            Load(whereCriteria, reasonExprSql);
        }

        private void Load(string whereCriteria, string reasonExprSql)
        {
            try
            {
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Today's date as yyyy-MM-dd text, embedded as a literal so that only leaves
                // starting on or before today count.
                var t = DateTime.Now.ToString("yyyy-MM-dd");
                // reasonExprSql is wrapped in parentheses and aliased, so any scalar SQL
                // expression can be passed; blank or null gives an empty N'' column instead.
                var reasonSelect = string.IsNullOrWhiteSpace(reasonExprSql) ? "N'' AS reason" : "(" + reasonExprSql + ") AS reason";
                // on_leave is 1 when the employee has an approved, started leave with no recorded
                // return, or when emp_status is OnLeave. DISTINCT in the subquery keeps an
                // employee with several such leaves to a single row. The name falls back to the
                // Arabic column when the selected one is null.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code,
                           ISNULL(e.{nameCol}, e.full_name_ar) AS nm,
                           {reasonSelect},
                           CASE WHEN lv.emp_id IS NOT NULL OR e.emp_status = N'OnLeave' THEN 1 ELSE 0 END AS on_leave
                    FROM employees e
                    -- ✅ «فى إجازة» = إجازة معتمدة بدأت ولسه مسجّلش رجوع (actual_return_date فاضى)
                    --    مش بس اللى النهاردة داخل مداها — عشان اللى تعدّى إجازته يفضل «فى إجازة».
                    LEFT JOIN (
                        SELECT DISTINCT emp_id FROM leave_requests
                        WHERE status = N'Approved' AND actual_return_date IS NULL
                          AND CAST(start_date AS DATE) <= '{t}'
                    ) lv ON lv.emp_id = e.emp_code
                    -- ✅ نفس سكوب كروت الداشبورد (نشط فقط، بدون فلتر شركة) عشان عدد الكارت = عدد البوب-أب
                    WHERE ISNULL(e.is_active, 1) = 1
                      AND ({whereCriteria})
                    ORDER BY nm");

                // Provisional sequence only; ApplyFilter renumbers every shown row.
                int no = 1;
                _all.Clear();
                foreach (DataRow r in dt.Rows)
                    _all.Add(new Row
                    {
                        No = no++,
                        Name = r["nm"]?.ToString()?.Trim() ?? "",
                        Code = r["emp_code"]?.ToString()?.Trim() ?? "",
                        Reason = r.Table.Columns.Contains("reason") ? (r["reason"]?.ToString()?.Trim() ?? "") : "",
                        OnLeave = r["on_leave"] != DBNull.Value && Convert.ToInt32(r["on_leave"]) == 1
                    });
                ApplyFilter("");
            }
            catch (Exception ex)
            {
                // The count line shows the error text in place of the totals.
                txtCount.Text = (_language == 0 ? "خطأ: " : "Error: ") + ex.Message;
            }
        }

        private void ApplyFilter(string q)
        {
            _view.Clear();
            // A null or whitespace query shows every row.
            q = (q ?? "").Trim();
            IEnumerable<Row> items = _all;
            if (!string.IsNullOrEmpty(q))
                items = _all.Where(r => r.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                                     || r.Code.Contains(q, StringComparison.OrdinalIgnoreCase));
            int n = 1;
            foreach (var it in items)
            {
                // No is written onto the shared Row objects, so the numbering always runs from 1
                // over the rows currently shown.
                it.No = n++;
                _view.Add(it);
            }
            // Totals come from _all rather than the filtered view, so searching never changes
            // them; for example, 10 loaded rows with 3 on leave always show Total 10, At work 7,
            // On leave 3.
            var leave = _all.Count(r => r.OnLeave);
            var work = _all.Count - leave;
            txtCount.Text = _language == 0
                ? $"الإجمالي: {_all.Count}  •  في العمل: {work}  •  في إجازة: {leave}"
                : $"Total: {_all.Count}  •  At work: {work}  •  On leave: {leave}";
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilter(txtSearch.Text);

        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();

        private void ClosePage()
        {
            // Closes in the first way that applies: the desktop host's current page, then the
            // containing window, then detaching from a ContentControl parent.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow is desktop mainWindow) mainWindow.CloseCurrentPage();
            else if (parentWindow != null) parentWindow.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ===== Double-click a row = open that employee's file =====
        private void Grid_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Ignores double-clicks when nothing is selected or the row has no code.
                if (grid.SelectedItem is not Row r || string.IsNullOrWhiteSpace(r.Code)) return;
                var addEmp = new Work_Hub.Employee.Employee2.AddEmployeePage(r.Code, 1); // 1 = edit
                var win = new Window
                {
                    Title = _language == 0 ? "تعديل بيانات الموظف" : "Edit Employee",
                    Content = addEmp,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // A failure to set the owner is ignored, so the dialog still opens without one.
                try { win.Owner = Window.GetWindow(this); } catch { }
                addEmp.Tag = win; // the file's X button closes this window (never the whole app)
                // Blocks until the edit window closes; the list is not reloaded afterwards.
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                // The inner try keeps a failure while writing the error message from escaping the
                // handler.
                try { txtCount.Text = (_language == 0 ? "خطأ: " : "Error: ") + ex.Message; } catch { }
            }
        }

        // أسطر البيانات (للعرض — Code اسمه مشغول بالكود الوظيفى)
        public class Row
        {
            public int No { get; set; }
            public string Name { get; set; } = "";
            public string Code { get; set; } = "";
            public bool OnLeave { get; set; }
            public string Reason { get; set; } = "";
            /// <summary>
            /// Set by the popup constructor and read by StatusText.
            /// </summary>
            internal static int _lang;
            public string StatusText => OnLeave
                ? (_lang == 0 ? "في إجازة" : "On leave")
                : (_lang == 0 ? "في العمل" : "At work");
            /// <summary>
            /// A new brush is built on each read, chosen by OnLeave.
            /// </summary>
            public Brush StatusBg => new SolidColorBrush((Color)ColorConverter.ConvertFromString(OnLeave ? "#F59E0B" : "#16A34A"));
        }
    }
}
