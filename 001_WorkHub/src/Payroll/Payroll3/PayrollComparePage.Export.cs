using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class PayrollComparePage
    {
        /// <summary>تصدير نتيجة المقارنة المعروضة إلى Excel: سطر الملخص ثم عناوين الجدول ثم السطور.</summary>
        private void ExportReport()
        {
            // With no rows there is nothing to write, so the user is sent back to run a comparison
            // instead of getting a workbook with only a title and headers.
            if (_rows.Count == 0) { Status(Ar ? "لا توجد نتائج للتصدير — قارن أولاً" : "Nothing to export — compare first", false); return; }
            // The default name carries the time to the minute, so exports made in different
            // minutes do not share a name.
            var dlg = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = $"PayrollCompare_{DateTime.Now:yyyyMMdd_HHmm}.xlsx" };
            if (dlg.ShowDialog(System.Windows.Window.GetWindow(this)) != true) return;
            try
            {
                using (var doc = SpreadsheetDocument.Create(dlg.FileName, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    var wb = doc.AddWorkbookPart();
                    wb.Workbook = new Workbook();
                    var ws = wb.AddNewPart<WorksheetPart>();
                    // Spreadsheet rows are 1-based. AppendRow advances Row through a ref
                    // parameter, because ReportSheet is a struct and a copy would lose the
                    // increment.
                    var sheet = new ReportSheet { Row = 1, Data = new SheetData() };
                    AppendRow(new[] { (Ar ? "مطابقة كشف الرواتب — " : "Payroll comparison — ") + (_lblFile.Text ?? "") }, ref sheet);
                    // The summary line is written only when it has text, so the header row can be
                    // the second or the third row.
                    if (!string.IsNullOrWhiteSpace(_lblSummary.Text)) AppendRow(new[] { _lblSummary.Text }, ref sheet);
                    // Headers come from the grid, so they follow the mode-specific names. Their
                    // order must match the eight values written for each row below.
                    AppendRow(_grid.Columns.Select(c => c.Header?.ToString() ?? "").ToArray(), ref sheet);
                    foreach (var r in _rows)
                        AppendRow(new[] { r.Code, r.Ee, r.Name, r.Field, r.Reference, r.FileValue, r.Diff, r.Note }, ref sheet);
                    var view = new SheetView { WorkbookViewId = 0 };
                    // Arabic reports open right-to-left, matching the on-screen layout.
                    if (Ar) view.RightToLeft = true;
                    ws.Worksheet = new Worksheet(new SheetViews(view), sheet.Data);
                    // The workbook's single sheet points at the worksheet part by its relationship
                    // id.
                    wb.Workbook.Append(new Sheets(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Compare" }));
                    wb.Workbook.Save();
                }
                // The file is already saved at this point, so a failure to open it below is
                // ignored and does not change the success status.
                Status((Ar ? "✅ تم التصدير: " : "✅ Exported: ") + dlg.FileName, true);
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
            }
            catch (IOException ex) { Status((Ar ? "تعذّر الحفظ — الملف مفتوح؟ " : "Could not save — is the file open? ") + ex.Message, false); }
            catch (Exception ex) { Status(ex.Message, false); }
        }
    }
}
