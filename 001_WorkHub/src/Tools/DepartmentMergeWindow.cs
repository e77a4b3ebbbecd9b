using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Tools
{
    /// <summary>
    /// دمج قسم مكرر في قسم آخر (لمدير النظام): كل ما يشير إلى القسم المكرر
    /// (الموظفون، النقل، الأقسام التابعة...) يُنقل إلى القسم الباقي ثم يُحذف المكرر.
    /// </summary>
    public sealed class DepartmentMergeWindow : Window
    {
        /// <summary>أعمدة تحمل كود القسم في جداول البرنامج</summary>
        private static readonly string[] DeptColumns =
            { "dept_id", "department_id", "old_dept_id", "new_dept_id", "target_dept_id", "parent_dept_code" };

        /// <summary>
        /// Set only after a merge commits, so the opener can tell whether to reload.
        /// </summary>
        public bool Merged { get; private set; }

        private readonly int _language;
        private readonly SyncService _sync;
        private readonly ComboBox _cmbFrom = new ComboBox { Height = 34, Margin = new Thickness(0, 4, 0, 12) };
        private readonly ComboBox _cmbTo = new ComboBox { Height = 34, Margin = new Thickness(0, 4, 0, 12) };
        private readonly TextBlock _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };

        /// <summary>
        /// Language 0 takes the first (Arabic) text; any other value takes the English one.
        /// </summary>
        private string T(string a, string e) => _language == 0 ? a : e;

        public DepartmentMergeWindow(int language, SyncService sync)
        {
            _language = language;
            _sync = sync;
            Title = T("دمج قسم مكرر", "Merge Duplicate Department");
            Width = 460; SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            FlowDirection = language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            bool dk = App.IsDarkMode;
            Background = B(dk ? "#0F172A" : "#F8FAFC");
            var fg = B(dk ? "#E2E8F0" : "#0F172A");

            var root = new StackPanel { Margin = new Thickness(18) };
            root.Children.Add(new TextBlock { Text = "🔀 " + Title, FontSize = 18, FontWeight = FontWeights.Bold, Foreground = fg, Margin = new Thickness(0, 0, 0, 12) });
            root.Children.Add(new TextBlock { Text = T("القسم المكرر (سيُحذف)", "Duplicate department (will be deleted)"), Foreground = fg });
            root.Children.Add(_cmbFrom);
            root.Children.Add(new TextBlock { Text = T("القسم الذي يبقى", "Department to keep"), Foreground = fg });
            root.Children.Add(_cmbTo);

            var foot = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var ok = Btn(T("🔀 دمج", "🔀 Merge"), "#F59E0B");
            ok.Click += (_, __) => Merge();
            var cancel = Btn(T("إلغاء", "Cancel"), "#64748B");
            cancel.IsCancel = true;
            cancel.Margin = new Thickness(8, 0, 0, 0);
            foot.Children.Add(ok); foot.Children.Add(cancel);
            root.Children.Add(foot);
            _status.Foreground = B("#DC2626");
            root.Children.Add(_status);
            Content = root;

            try
            {
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, aname, ename FROM departments ORDER BY code").Rows)
                {
                    string name = $"{r["code"]} — {(language == 0 ? r["aname"] : r["ename"])}";
                    // Tag holds the code as int, and Merge casts it straight back.
                    _cmbFrom.Items.Add(new ComboBoxItem { Content = name, Tag = Convert.ToInt32(r["code"]) });
                    _cmbTo.Items.Add(new ComboBoxItem { Content = name, Tag = Convert.ToInt32(r["code"]) });
                }
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        private void Merge()
        {
            if (_cmbFrom.SelectedItem is not ComboBoxItem f || _cmbTo.SelectedItem is not ComboBoxItem t)
            { _status.Text = T("اختر القسمين", "Choose both departments"); return; }
            int from = (int)f.Tag, to = (int)t.Tag;
            // Merging a department into itself would move nothing and then delete it.
            if (from == to) { _status.Text = T("اختر قسمين مختلفين", "Choose two different departments"); return; }
            if (!msk_ask.Show(T($"نقل كل ما يتبع القسم {from} إلى القسم {to} ثم حذف القسم {from}؟",
                                $"Move everything of department {from} to department {to}, then delete department {from}?")))
                return;
            try
            {
                var sqls = new List<string>();
                // Only base tables are listed, so views exposing these column names are left
                // alone. A table holding two of the columns yields two rows here and gets two
                // updates.
                var cols = DatabaseHelper.ExecuteQuery(
                    "SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMN_NAME IN ('" +
                    string.Join("','", DeptColumns) + "') AND TABLE_NAME IN (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE')");
                var moved = new List<(string Table, Dictionary<string, object> Row)>();
                foreach (DataRow c in cols.Rows)
                {
                    // The value is compared as NVARCHAR, so one filter works for integer code
                    // columns and text columns alike. With from = 12, the filter matches 12 and
                    // '12' the same way.
                    string tbl = c["TABLE_NAME"].ToString(), col = c["COLUMN_NAME"].ToString(), where = $" WHERE CONVERT(NVARCHAR(50), [{col}]) = N'{from}'";
                    sqls.Add($"UPDATE [{tbl}] SET [{col}] = {to}" + where);
                    // Affected rows are read before the transaction runs, because afterwards this
                    // filter no longer finds them. Each copy already holds the new code in the
                    // merged column, so sync receives the after-state.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT * FROM [{tbl}]" + where).Rows)
                        moved.Add((tbl, r.Table.Columns.Cast<DataColumn>().ToDictionary(k => k.ColumnName, k => k.ColumnName == col ? to : r[k] == DBNull.Value ? null : r[k])));
                }
                // The old names are read before the delete so the sync record of the deletion can
                // carry them.
                var old = DatabaseHelper.ExecuteQuery($"SELECT code, aname, ename FROM departments WHERE code = {from}");
                // The delete is queued last, after every update, so all references are moved
                // before the department row goes. All statements are handed together to
                // ExecuteTransaction.
                sqls.Add($"DELETE FROM departments WHERE code = {from}");
                DatabaseHelper.ExecuteTransaction(sqls.ToArray());
                // Sync tracking happens only after ExecuteTransaction returns. If it throws,
                // nothing is tracked, Merged stays false and the message is shown.
                if (old.Rows.Count > 0)
                    _sync?.TrackDelete("departments", from, new { code = from, aname = old.Rows[0]["aname"]?.ToString(), ename = old.Rows[0]["ename"]?.ToString() });
                // Each moved row is passed as both its old and new image, with id 0.
                foreach (var (tbl, row) in moved) _sync?.TrackUpdate(tbl, 0, row, row);
                Merged = true;
                msgs.Show(T("✅ تم الدمج", "✅ Merged"));
                Close();
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        private static Button Btn(string text, string color) => new Button
        {
            Content = text, Height = 34, Padding = new Thickness(16, 4, 16, 4), Foreground = Brushes.White,
            Background = B(color), BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
        };

        private static SolidColorBrush B(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
