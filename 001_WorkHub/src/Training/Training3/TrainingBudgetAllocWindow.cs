/*
 * A WPF window built entirely in code lists, adds, edits and deletes training budget allocations
 * for one year, each tied to a department or, when the department is empty, to the whole company.
 * The constructor lays out the controls, then loads the department choices and the year's rows
 * from the database. Selecting a row copies its values into the form and stores its code in
 * _editCode. That field is the shared state that makes Save update instead of insert and tells
 * Delete which row to remove. After each successful write the list is reloaded, the form is
 * cleared, and the change is reported to the sync service when one was created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Training.Training3;

// ═══════════════════════════════════════════════════════════════════════════════
// Training Budget Allocations — per-department (or company-wide) budget for a year
// ═══════════════════════════════════════════════════════════════════════════════

public class TrainingBudgetAllocWindow : Window
{
    /// <summary>
    /// Fixed at construction; it filters the list query and the duplicate check and is written into
    /// each new row.
    /// </summary>
    private readonly int _year;
    /// <summary>
    /// True when App.Language is 0; it selects Arabic text, Arabic department names and
    /// right-to-left layout.
    /// </summary>
    private readonly bool _ar;
    /// <summary>
    /// Null when no connection string is set or creating the service threw; each tracking call is
    /// then skipped through the null-conditional operator.
    /// </summary>
    private readonly Services.SyncService? _sync;
    private readonly ListBox _list;
    private readonly ComboBox _dept, _cur;
    private readonly TextBox _amount, _notes;
    private readonly TextBlock _status;
    /// <summary>
    /// Code of the row being edited; an empty string means the form is in add mode.
    /// </summary>
    private string _editCode = "";

    /// <summary>
    /// One training_budget row as shown in the list; ToString gives the list text, so an amount of
    /// 1500 in QAR shows "1,500.00 QAR", with the notes appended after a dot when they are not
    /// empty.
    /// </summary>
    private sealed class Alloc
    {
        public string Code = "", Dept = "", DeptName = "", Cur = "", Notes = "";
        public decimal Amount;
        public override string ToString() => $"{DeptName}  —  {Amount.ToString("N2", CultureInfo.InvariantCulture)} {Cur}{(Notes.Length > 0 ? "  · " + Notes : "")}";
    }
    /// <summary>
    /// Department choice for the combo box, bound through DisplayMemberPath (Name) and
    /// SelectedValuePath (Code).
    /// </summary>
    private sealed class Opt { public string Code { get; set; } = ""; public string Name { get; set; } = ""; }

    /// <summary>
    /// Returns the Arabic or English string according to _ar.
    /// </summary>
    private string T(string ar, string en) => _ar ? ar : en;

    public TrainingBudgetAllocWindow(int year)
    {
        _ar = App.Language == 0;
        _year = year;
        _list = new ListBox { Height = 220, Margin = new Thickness(0, 6, 0, 6) };
        _dept = new ComboBox { Height = 30, DisplayMemberPath = "Name", SelectedValuePath = "Code" };
        _amount = new TextBox { Height = 30, FlowDirection = FlowDirection.LeftToRight };
        _cur = new ComboBox { Height = 30 };
        _notes = new TextBox { Height = 30, MaxLength = 300 };
        _status = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        // A failure to create the sync service is shown in the status line but does not stop the
        // window from opening.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new Services.SyncService(App.dbConns); } catch (Exception ex) { _status.Text = ex.Message; }

        Title = T($"مخصصات ميزانية التدريب — {year}", $"Training Budget Allocations — {year}");
        Width = 620; Height = 560;
        WindowStartupLocation = WindowStartupLocation.CenterOwner; ResizeMode = ResizeMode.NoResize;
        FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        // Index 0 (QAR) is the default that Clear restores and that Pick falls back to for a
        // currency outside this list.
        foreach (var c in new[] { "QAR", "SAR", "AED", "OMR", "KWD", "BHD", "USD", "EUR", "EGP" })
            _cur.Items.Add(c);
        _cur.SelectedIndex = 0;

        var p = new StackPanel { Margin = new Thickness(16) };
        p.Children.Add(new TextBlock { Text = T("المخصص للشركة كلها (بدون قسم) أو لكل قسم. اختر سطراً للتعديل أو الحذف.",
            "Allocate for the whole company (no department) or per department. Select a row to edit or delete."),
            TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Gray });
        p.Children.Add(_list);
        // Clearing the selection also raises this event, but Pick returns early when nothing is
        // selected.
        _list.SelectionChanged += (_, __) => Pick();

        Button B(string text, string color, RoutedEventHandler h)
        {
            var b = new Button { Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0),
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!, Foreground = Brushes.White };
            b.Click += h; return b;
        }

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());

        // Adds one 38-pixel grid row with the label in column 0 and the editor in column 1; r must
        // equal the number of rows already added.
        void Row(int r, string label, FrameworkElement el)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(38) });
            var lbl = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(lbl, r); grid.Children.Add(lbl); Grid.SetRow(el, r); Grid.SetColumn(el, 1); grid.Children.Add(el);
        }

        Row(0, T("القسم", "Department"), _dept);
        Row(1, T("المبلغ المخصص", "Allocated Amount"), _amount);
        Row(2, T("العملة", "Currency"), _cur);
        Row(3, T("ملاحظات", "Notes"), _notes);
        p.Children.Add(grid);

        var bp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        bp.Children.Add(B(T("💾 حفظ", "💾 Save"), "#22C55E", (_, __) => Save()));
        bp.Children.Add(B(T("➕ جديد", "➕ New"), "#3B82F6", (_, __) => Clear()));
        bp.Children.Add(B(T("🗑️ حذف", "🗑️ Delete"), "#EF4444", (_, __) => Delete()));
        bp.Children.Add(B(T("إغلاق", "Close"), "#64748B", (_, __) => Close()));
        p.Children.Add(bp);
        p.Children.Add(_status);
        Content = p;
        // Departments load first so the combo already holds its items before any row can be
        // picked.
        LoadDepts(); LoadList();
    }

    /// <summary>
    /// Status line text, shown green for success and red for errors.
    /// </summary>
    private void Msg(string text, bool ok)
    {
        _status.Text = text;
        _status.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed;
    }

    /// <summary>
    /// Starts with a whole-company entry whose code is empty, then adds departments whose is_active
    /// is 1 or null. The department name falls back to the Arabic name when the name in the chosen
    /// language is blank. On a query error only the whole-company entry remains.
    /// </summary>
    private void LoadDepts()
    {
        var items = new List<Opt> { new() { Code = "", Name = T("— الشركة كلها —", "— Whole company —") } };
        try
        {
            var nameExpr = _ar ? "aname" : "ename";
            foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                $"SELECT code, ISNULL(NULLIF({nameExpr},''), aname) AS nm FROM departments WHERE ISNULL(is_active,1) = 1 ORDER BY nm").Rows)
                items.Add(new Opt { Code = row["code"]?.ToString() ?? "", Name = row["nm"]?.ToString() ?? "" });
        }
        catch (Exception ex) { Msg(ex.Message, false); }
        _dept.ItemsSource = items;
        _dept.SelectedIndex = 0;
    }

    /// <summary>
    /// Rebuilds the list for _year; the left join keeps rows without a department, which are
    /// labelled as whole company. A null amount reads as 0, and a null currency or null notes read
    /// as empty.
    /// </summary>
    private void LoadList()
    {
        _list.Items.Clear();
        try
        {
            var nameExpr = _ar ? "d.aname" : "d.ename";
            foreach (DataRow row in DatabaseHelper.ExecuteQuery($@"
                    SELECT b.code, b.dept_id, ISNULL(NULLIF({nameExpr},''), d.aname) AS dn, ISNULL(b.allocated_amount,0) AS amt, ISNULL(b.currency_code,'') AS cur, ISNULL(b.notes,'') AS nt
                    FROM training_budget b LEFT JOIN departments d ON d.code = b.dept_id
                    WHERE b.budget_year = {_year} ORDER BY b.code").Rows)
            {
                _list.Items.Add(new Alloc
                {
                    Code = row["code"]?.ToString() ?? "", Dept = row["dept_id"] == DBNull.Value ? "" : row["dept_id"].ToString()!,
                    DeptName = row["dn"] == DBNull.Value || string.IsNullOrEmpty(row["dn"].ToString()) ? T("الشركة كلها", "Whole company") : row["dn"].ToString()!,
                    Amount = Convert.ToDecimal(row["amt"]), Cur = row["cur"].ToString()!, Notes = row["nt"].ToString()!
                });
            }
        }
        catch (Exception ex) { Msg(ex.Message, false); }
    }

    /// <summary>
    /// Amount is formatted with "0.##", so 1500.50 appears as "1500.5", which Save parses back
    /// unchanged.
    /// </summary>
    private void Pick()
    {
        if (_list.SelectedItem is not Alloc a) return;
        _editCode = a.Code;
        // Matched against Opt.Code, so an empty Dept selects the whole-company entry.
        _dept.SelectedValue = a.Dept;
        _amount.Text = a.Amount.ToString("0.##", CultureInfo.InvariantCulture);
        _cur.SelectedItem = _cur.Items.Contains(a.Cur) ? a.Cur : _cur.Items[0];
        _notes.Text = a.Notes;
    }

    /// <summary>
    /// Setting SelectedIndex to -1 raises SelectionChanged, and Pick ignores the empty selection.
    /// </summary>
    private void Clear()
    {
        _editCode = "";
        _list.SelectedIndex = -1;
        _dept.SelectedIndex = 0;
        _amount.Text = "";
        _notes.Text = "";
        _cur.SelectedIndex = 0;
        Msg("", true);
    }

    /// <summary>
    /// Edit or add permission is chosen by whether _editCode is set; then the amount is validated
    /// and the duplicate check runs before any write.
    /// </summary>
    private void Save()
    {
        var isEdit = _editCode.Length > 0;
        if (isEdit ? !PermissionGate.CanEditScreen("training", "TrainingBudgetForm") : !PermissionGate.CanAddScreen("training", "TrainingBudgetForm"))
        { Msg(T("لا توجد صلاحية", "No permission"), false); return; }
        // Parsed with the invariant culture, so "1,500.25" is read as 1500.25; negative amounts
        // are rejected and zero is accepted.
        if (!decimal.TryParse(_amount.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amt) || amt < 0)
        { Msg(T("أدخل مبلغاً صحيحاً", "Enter a valid amount"), false); return; }
        // The selected department code must parse as an integer; the whole-company entry's empty
        // code becomes SQL NULL.
        string deptSql = int.TryParse((_dept.SelectedValue as string) ?? "", out int did) ? did.ToString(CultureInfo.InvariantCulture) : "NULL";
        string cur = _cur.SelectedItem as string ?? "QAR";
        // Single quotes are doubled so the notes text stays inside its N'...' literal.
        string notes = _notes.Text.Trim().Replace("'", "''");
        string amtSql = amt.ToString(CultureInfo.InvariantCulture);
        try
        {
            // no duplicate for the same year + department (NULL = whole company)
            int dup = DatabaseHelper.ExecuteScalar<int>(
                $"SELECT COUNT(*) FROM training_budget WHERE budget_year = {_year} AND " + (deptSql == "NULL" ? "dept_id IS NULL" : "dept_id = " + deptSql) + (isEdit ? $" AND code <> {int.Parse(_editCode)}" : ""));
            // When editing, the row's own code is excluded from the count, so re-saving a row with
            // its department unchanged is not treated as a duplicate.
            if (dup > 0) { Msg(T("يوجد مخصص لهذا القسم في هذه السنة — عدّله بدل إضافة جديد", "An allocation already exists for this department this year — edit it instead"), false); return; }
            if (isEdit)
            {
                var code = int.Parse(_editCode);
                // Remaining is recomputed from the new allocation minus what is already spent: for
                // example, 5000 allocated with 1200 spent gives 3800.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE training_budget SET dept_id = {deptSql}, allocated_amount = {amtSql}, remaining_amount = {amtSql} - ISNULL(spent_amount,0),
                        currency_code = N'{cur}', notes = N'{notes}', Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' WHERE code = {code}");
                _sync?.TrackUpdate("training_budget", 0, code, code);
            }
            else
            {
                // The new code is one above the highest code in the table across all years, or 1
                // when the table is empty.
                int newCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM training_budget");
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO training_budget (code, budget_year, dept_id, allocated_amount, spent_amount, remaining_amount, currency_code, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({newCode}, {_year}, {deptSql}, {amtSql}, 0, {amtSql}, N'{cur}', N'{notes}', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                // The inserted row's Id is read back by its new code so the sync entry can
                // reference it.
                int lid = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM training_budget WHERE code = {newCode}");
                _sync?.TrackInsert("training_budget", lid, newCode);
            }
            // Clear also empties the status line, so the success message is written after it.
            LoadList(); Clear();
            Msg(T("✅ تم الحفظ", "✅ Saved"), true);
        }
        catch (Exception ex) { Msg(ex.Message, false); }
    }

    /// <summary>
    /// Requires a selected row, delete permission and a Yes confirmation, checked in that order
    /// before anything is removed.
    /// </summary>
    private void Delete()
    {
        if (_editCode.Length == 0) { Msg(T("اختر مخصصاً للحذف", "Select an allocation to delete"), false); return; }
        if (!PermissionGate.CanDeleteScreen("training", "TrainingBudgetForm")) { Msg(T("لا توجد صلاحية", "No permission"), false); return; }
        if (MessageBox.Show(T("حذف هذا المخصص؟", "Delete this allocation?"), "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        try
        {
            var code = int.Parse(_editCode);
            DatabaseHelper.ExecuteNonQuery($"DELETE FROM training_budget WHERE code = {code}");
            _sync?.TrackDelete("training_budget", 0, code);
            LoadList(); Clear();
            Msg(T("✅ تم الحذف", "✅ Deleted"), true);
        }
        catch (Exception ex) { Msg(ex.Message, false); }
    }
}
