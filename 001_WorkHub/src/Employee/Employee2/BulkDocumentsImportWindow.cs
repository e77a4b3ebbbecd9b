/*
 * Imports many employee documents in one pass. SelectFiles matches each chosen file to an employee
 * from the start of its name and shows the result. ImportAsync then uploads each matched file,
 * inserts an employee_documents row with the chosen type, and records the insert for sync when a
 * sync service exists. _files is the state shared by the two steps, and the upload button stays
 * disabled until at least one file matches. Imported tells the caller whether anything was added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// رفع مستندات موظفين دفعة واحدة: اسم كل ملف يبدأ برقم الموظف الوظيفي أو كوده (مثل «DW0012_passport.pdf»)،
    /// فيُرفع ويُسجَّل مستنداً للموظف بالنوع المختار.
    /// </summary>
    public class BulkDocumentsImportWindow : Window
    {
        private readonly bool _ar;
        /// <summary>
        /// Null when there is no connection string or creating it fails; sync tracking is then
        /// skipped.
        /// </summary>
        private SyncService? _sync;
        private readonly ComboBox _cmbType = new ComboBox { Height = 30, Width = 220 };
        private readonly DataGrid _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, HeadersVisibility = DataGridHeadersVisibility.Column, Height = 300 };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };
        private readonly Button _btnImport;
        /// <summary>
        /// Each selected path with its matched emp_code, or an empty code when unmatched.
        /// </summary>
        private readonly List<(string Path, string Emp)> _files = new List<(string, string)>();

        /// <summary>أُضيف مستند واحد على الأقل.</summary>
        public bool Imported { get; private set; }

        public BulkDocumentsImportWindow(int language)
        {
            _ar = language == 0;
            Title = _ar ? "رفع مستندات الموظفين دفعة واحدة" : "Bulk import employee documents";
            Width = 760; SizeToContent = SizeToContent.Height; WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            // Tag holds the type key written to doc_type; Content is only the caption.
            foreach (var t in AddDocumentPage.DocTypeList)
                _cmbType.Items.Add(new ComboBoxItem { Content = _ar ? t.AR : t.EN, Tag = t.Key });

            var sp = new StackPanel { Margin = new Thickness(16) };
            sp.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, Foreground = Brushes.SlateGray, Margin = new Thickness(0, 0, 0, 10),
                Text = _ar ? "يبدأ اسم كل ملف برقم الموظف الوظيفي أو كوده متبوعاً بـ «_» أو مسافة، مثل: DW0012_passport.pdf"
                           : "Each file name starts with the employee number or code followed by «_» or a space, e.g. DW0012_passport.pdf"
            });
            var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            bar.Children.Add(new TextBlock { Text = _ar ? "نوع المستند:" : "Document type:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
            bar.Children.Add(_cmbType);
            var btnSelect = new Button { Content = _ar ? "📁 اختيار الملفات" : "📁 Select files", Height = 30, Padding = new Thickness(12, 0, 12, 0), Margin = new Thickness(8, 0, 0, 0) };
            btnSelect.Click += (_, _) => SelectFiles();
            _btnImport = new Button { Content = _ar ? "🚀 رفع" : "🚀 Upload", Height = 30, Padding = new Thickness(12, 0, 12, 0), Margin = new Thickness(8, 0, 0, 0), IsEnabled = false };
            _btnImport.Click += async (_, _) => await ImportAsync();
            bar.Children.Add(btnSelect); bar.Children.Add(_btnImport);
            sp.Children.Add(bar);
            sp.Children.Add(_dg);
            sp.Children.Add(_status);
            Content = sp;
        }

        private void SelectFiles()
        {
            var dlg = new OpenFileDialog { Multiselect = true, Filter = FileUploadHelper.DocumentsFilter() };
            if (dlg.ShowDialog() != true) return;
            // Case-insensitive map from both ee_no and emp_code to the employee's code and display
            // name.
            var emps = new Dictionary<string, (string Code, string Name)>(StringComparer.OrdinalIgnoreCase);
            string nameCol = _ar ? "full_name_ar" : "full_name_en";
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(ee_no,'') ee, ISNULL(NULLIF({nameCol},''), full_name_ar) nm FROM employees").Rows)
            {
                string code = r["emp_code"]?.ToString() ?? "", ee = (r["ee"]?.ToString() ?? "").Trim(), nm = r["nm"]?.ToString() ?? "";
                // An ee_no always overwrites, while a code is added only if no entry with that
                // text exists. Either way, an ee_no wins over an equal code of another employee.
                if (ee.Length > 0) emps[ee] = (code, nm);
                if (code.Length > 0 && !emps.ContainsKey(code)) emps[code] = (code, nm);
            }
            // A new selection replaces the previous list rather than adding to it.
            _files.Clear();
            var view = new DataTable();
            foreach (var h in _ar ? new[] { "الملف", "الموظف" } : new[] { "File", "Employee" }) view.Columns.Add(h);
            foreach (var path in dlg.FileNames)
            {
                string stem = Path.GetFileNameWithoutExtension(path).Trim();
                // The key is the text before the first underscore or space, e.g. DW0012_passport
                // gives DW0012.
                string key = stem.Split(new[] { '_', ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? stem;
                // If the key finds nothing, the whole stem is tried, so a number that contains
                // spaces or underscores can still match; otherwise the file is kept with an empty
                // code.
                var hit = emps.TryGetValue(key, out var e) ? e : emps.TryGetValue(stem, out e) ? e : (Code: "", Name: "");
                _files.Add((path, hit.Code));
                view.Rows.Add(Path.GetFileName(path), hit.Code.Length > 0 ? $"{hit.Code} — {hit.Name}" : (_ar ? "❓ غير موجود" : "❓ Not found"));
            }
            _dg.ItemsSource = view.DefaultView;
            int matched = _files.Count(f => f.Emp.Length > 0);
            // Upload is enabled only when at least one file matched.
            _btnImport.IsEnabled = matched > 0;
            _status.Text = _ar ? $"الملفات: {_files.Count} · مطابقة لموظفين: {matched}" : $"Files: {_files.Count} · matched to employees: {matched}";
        }

        private async System.Threading.Tasks.Task ImportAsync()
        {
            // The type is read at upload time, so a change made after selecting files applies to
            // all of them.
            string type = (_cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            if (type.Length == 0) { msgs.Show(_ar ? "اختر نوع المستند" : "Choose the document type"); return; }
            // The button stays disabled after the run; selecting files again re-enables it if
            // anything matches.
            _btnImport.IsEnabled = false;
            int ok = 0, failed = 0;
            // Unmatched files are skipped and are not counted as failed.
            foreach (var (path, emp) in _files.Where(f => f.Emp.Length > 0))
            {
                // Each file is handled on its own; an exception during upload or insert counts as
                // one failure and the loop goes on.
                try
                {
                    // Passes the employee code and a 50 MB limit (50 × 1024 × 1024 = 52,428,800
                    // bytes) to the upload helper. An unsuccessful result counts as a failure and
                    // nothing is inserted.
                    var res = await FileUploadHelper.UploadLocalFileAsync(path, "employee_document", emp, 50L * 1024 * 1024);
                    if (!res.Success) { failed++; continue; }
                    string name = Path.GetFileNameWithoutExtension(path);
                    // The next doc_code is one above the current maximum, or 1 when the table is
                    // empty.
                    int code = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(doc_code), 0) + 1 FROM employee_documents");
                    // Text values go through SafeString inside N'' literals. The document name is
                    // the file name without extension, the number and notes are blank, and the row
                    // starts unverified but visible to the employee.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_documents (doc_code, emp_id, doc_type, doc_name, doc_number, file_path, file_size,
                            is_verified, visible_to_employee, notes, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({code}, N'{DatabaseHelper.SafeString(emp)}', N'{DatabaseHelper.SafeString(type)}', N'{DatabaseHelper.SafeString(name)}', N'',
                            N'{DatabaseHelper.SafeString(res.ServerPath)}', {res.SizeBytes}, 0, 1, N'',
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                    if (_sync != null)
                    {
                        // The new row's Id is taken as the table's highest Id.
                        int id = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM employee_documents");
                        _sync.TrackInsert("employee_documents", id, new
                        {
                            DocCode = code, EmpId = emp, DocType = type, DocName = name, DocNumber = "", IssueDate = "", ExpiryDate = "",
                            IssuingAuthority = "", FilePath = res.ServerPath, IsVerified = false, VisibleToEmployee = true
                        });
                    }
                    ok++;
                }
                catch { failed++; }
            }
            // |= keeps Imported true after an earlier run in the same window, even if this run
            // adds nothing.
            Imported |= ok > 0;
            _status.Text = _ar ? $"🏁 رُفع: {ok} · تعذّر: {failed}" : $"🏁 Uploaded: {ok} · failed: {failed}";
        }
    }
}
