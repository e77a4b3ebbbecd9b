/*
 * A WPF window that previews a Stimulsoft report in an embedded viewer, so the user can print it
 * or export it to PDF, Excel or Word. A report comes either ready-made through the StiReport
 * constructor or from a name. For a name, LoadReport maps the name to a report class, registers
 * the Data business object, renders it on a worker thread, drops rendered pages with no
 * components, and passes the result to SetReport. Printing and exporting both act on the _report
 * field that SetReport fills. Language and theme are read from App when the window is built, and
 * the loading overlay and status helpers are shared by the loading, printing and exporting paths.
 */
using System;
using System.Windows;
using Stimulsoft.Report;
using Stimulsoft.Report.Viewer;
using Work_Hub.Declaretion;
using System.Diagnostics;
using Work_Hub.Interfaces;
using System.Threading.Tasks;

namespace Work_Hub.Tools
{
    public partial class PrintPreviewWindow : Window, IThemeable
    {
        /// <summary>
        /// Zero selects Arabic text and right-to-left layout in ApplyLanguage, and the Arabic
        /// status messages elsewhere; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the report being shown. It stays null until SetReport runs, and the print and
        /// export paths return without doing anything while it is null.
        /// </summary>
        private StiReport _report;
        private string _reportName = "";
        private string _documentTitle = "";
        private int _currentPage = 1;
        /// <summary>
        /// Set by SetReport from the rendered page count. On the name path this count is taken
        /// after empty pages have been removed.
        /// </summary>
        private int _totalPages = 1;

        public PrintPreviewWindow()
        {
            // Must run first, because ApplyLanguage and ApplyTheme write to named XAML elements
            // such as txtTitle and mainGrid, which do not exist before this call.
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // منع 'تقرير جديد' / خيارات 'فتح تقرير' داخل المعاينة (تقارير الطباعة المدمجة فقط)
            viewerControl.ShowReportOpen   = false;
            viewerControl.TabIndex = 2;

            // ApplyLanguage sets a default subtitle here, and SetReport later replaces it only
            // when a title was supplied.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the viewer, language and theme are set up
        /// before loading starts. LoadReport is async void, so the constructor returns while the
        /// report is still loading behind the overlay.
        /// </summary>
        public PrintPreviewWindow(string reportName, string title = "") : this()
        {
            _reportName = reportName;
            _documentTitle = title;
            LoadReport(reportName);
        }

        /// <summary>
        /// The report is expected to be rendered already, because SetReport reads its RenderedPages
        /// count straight away and does not render it.
        /// </summary>
        public PrintPreviewWindow(StiReport report, string title = "") : this()
        {
            _report = report;
            _documentTitle = title;
            SetReport(_report);
        }

        #region Report Loading

        /// <summary>
        /// Building and rendering happen inside Task.Run. After the await, execution resumes on the
        /// UI thread, so SetReport can touch the viewer. Because the method is async void, callers
        /// cannot await it, and errors are handled only by its own catch block.
        /// </summary>
        public async void LoadReport(string reportName)
        {
            // The finally block hides this overlay whether loading succeeds or throws.
            ShowLoading(_language == 0 ? "جاري تحميل التقرير..." : "Loading report...");

            try
            {
                StiReport report = null;
                await Task.Run(() =>
                {
                    // GetReport turns an unknown name into a blank StiReport instead of failing.
                    report = GetReport(reportName);
                    RegData(report);
                    report.Render();

                    // إزالة الصفحات الفارغة من RenderedPages
                    if (report.RenderedPages != null)
                    {
                        // The loop walks backwards so that RemoveAt never shifts a page that has
                        // not been checked yet. For example, with three pages where index 1 is
                        // empty, index 2 is checked first, then index 1 is removed, and the old
                        // page 2 moves into a slot that has already been checked.
                        for (int i = report.RenderedPages.Count - 1; i >= 0; i--)
                        {
                            var page = report.RenderedPages[i];
                            // A page counts as empty when it is null, has no component collection,
                            // or has zero components.
                            if (page == null || page.Components == null || page.Components.Count == 0)
                                report.RenderedPages.RemoveAt(i);
                        }
                    }
                });

                if (report != null)
                {
                    SetReport(report);
                }
                else
                {
                    ShowError(_language == 0 ? "فشل تحميل التقرير" : "Failed to load report");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from GetReport, RegData or Render are raised here after the await and
                // shown as their raw message.
                ShowError(ex.Message);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Must be called on the UI thread because it sets the viewer and text controls. An empty
        /// _documentTitle leaves the subtitle set by ApplyLanguage unchanged.
        /// </summary>
        public void SetReport(StiReport report)
        {
            _report = report;
            viewerControl.Report = report;
            _totalPages = report.RenderedPages.Count;
            _currentPage = 1;

            if (!string.IsNullOrEmpty(_documentTitle))
            {
                txtSubtitle.Text = _documentTitle;
            }

            UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
        }

        #endregion

        #region Report Registration

        /// <summary>
        /// Maps fixed report names to report types. Some names create a report with new, while
        /// others call a static Build or BuildConverted method.
        /// </summary>
        private StiReport GetReport(string reportName)
        {
            switch (reportName)
            {
                case "Store_code":
                    return new Work_Hub.Reports.Observer.Observers();
                case "Image_print":
                    return new global::Reports.WorkHub();
                case "AttendanceCalendar":
                    return new Observer.AttendanceCalendarrep();
             case "AttendanceSheet":
                    return Observer.AttendanceSheetReport.BuildConverted();

                  case "SettlementForms":
                    return new global::Reports.SettlementForms();
                case "FinalSettlement":
                    return global::Reports.FinalSettlementReport.Build();
                case "DeclarationForms":
                    return new global::Reports.DeclarationForms();
                default:
                    return new StiReport();
            }
        }

        private void RegData(StiReport report)
        {
            // Registers a fresh Data instance under the name and alias "Data" so the report's
            // fields can bind to it. On the name path this runs on the worker thread.
            report.RegBusinessObject("Data", "Data", new Work_Hub.Declaretion.Data());
        }

        private void RegisterDataSources(StiReport report)
        {
        }

        #endregion

        #region Event Handlers

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintReport(true);
        }

        private void BtnPrintDirect_Click(object sender, RoutedEventArgs e)
        {
            PrintReport(false);
        }

        /// <summary>
        /// When showDialog is true the printer dialog is shown first; when it is false, printing
        /// starts without the dialog. The setting is written on each call, so one button never
        /// leaves its choice behind for the other.
        /// </summary>
        private void PrintReport(bool showDialog)
        {
            if (_report == null) return;

            try
            {
                _report.PrinterSettings.ShowDialog = showDialog;
                _report.Print();
                UpdateStatus(_language == 0 ? "تمت الطباعة" : "Printed", true);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        private async void BtnExportPdf_Click(object sender, RoutedEventArgs e)
        {
            await ExportReport(Stimulsoft.Report.StiExportFormat.Pdf, "PDF Files|*.pdf", ".pdf");
        }

        private async void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            await ExportReport(Stimulsoft.Report.StiExportFormat.Excel2007, "Excel Files|*.xlsx", ".xlsx");
        }

        private async void BtnExportWord_Click(object sender, RoutedEventArgs e)
        {
            await ExportReport(Stimulsoft.Report.StiExportFormat.Word2007, "Word Files|*.docx", ".docx");
        }

        /// <summary>
        /// The suggested file name is the title, or "Report" when the title is empty, followed by
        /// an underscore, a yyyyMMdd_HHmmss timestamp and the extension. For example, the title
        /// "Invoice" with a PDF export gives "Invoice_" plus the timestamp plus ".pdf".
        /// </summary>
        private async Task ExportReport(Stimulsoft.Report.StiExportFormat format, string filter, string extension)
        {
            if (_report == null) return;

            var saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = filter,
                FileName = $"{(string.IsNullOrEmpty(_documentTitle) ? "Report" : _documentTitle)}_{DateTime.Now:yyyyMMdd_HHmmss}{extension}"
            };

            // ShowDialog returns a nullable bool, so both a cancel and a null result skip the
            // export entirely.
            if (saveDialog.ShowDialog() == true)
            {
                ShowLoading(_language == 0 ? "جاري التصدير..." : "Exporting...");

                try
                {
                    // The export runs off the UI thread while the overlay stays visible until the
                    // finally block runs.
                    await Task.Run(() =>
                    {
                        _report.ExportDocument(format, saveDialog.FileName);
                    });

                    // The success status is set before the shell opens the file. If opening the
                    // file throws, the catch block replaces that status with the error state.
                    UpdateStatus(_language == 0 ? "تم التصدير بنجاح" : "Exported successfully", true);

                    // Open file after export
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = saveDialog.FileName,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
                finally
                {
                    HideLoading();
                }
            }
        }

        #endregion

        #region UI Helpers

        private void ShowLoading(string message)
        {
            txtLoading.Text = message;
            loadingOverlay.Visibility = Visibility.Visible;
        }

        private void HideLoading()
        {
            loadingOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The toast call sits inside an empty catch so that a failing toast cannot stop the status
        /// text and the indicator from updating. The indicator turns green (#22C55E) on success and
        /// red (#EF4444) on failure.
        /// </summary>
        private void UpdateStatus(string message, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, message, isSuccess); } catch { }
            txtStatus.Text = message;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                    isSuccess ? "#22C55E" : "#EF4444"));
        }

        private void ShowError(string message)
        {
            // The failure status is set before the message is passed to msgs.Show.
            UpdateStatus(_language == 0 ? "حدث خطأ" : "Error occurred", false);
            msgs.Show(message);
        }

        #endregion

        #region Window Controls

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Sets App.doc_orin to "1" before closing the window.
            App.doc_orin = "1";
            this.Close();
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Apply theme to the UI (IThemeable)
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored, and mainGrid's background is set directly. Both branches replace
            // the same six brush keys in the window's own Resources, so switching either way
            // overwrites every one of them.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Dark theme (default in XAML)
                mainGrid.Background = ToBrush("#0F172A");
                this.Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                this.Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                this.Resources["HeaderBackgroundBrush"] = ToBrush("#334155");
                this.Resources["BorderBrush"] = ToBrush("#475569");
                this.Resources["TextPrimaryBrush"] = System.Windows.Media.Brushes.White;
                this.Resources["TextSecondaryBrush"] = ToBrush("#94A3B8");
            }
            else
            {
                // Light theme colors
                mainGrid.Background = ToBrush("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                this.Resources["HeaderBackgroundBrush"] = ToBrush("#E2E8F0");
                this.Resources["BorderBrush"] = ToBrush("#CBD5E1");
                this.Resources["TextPrimaryBrush"] = ToBrush("#1E293B");
                this.Resources["TextSecondaryBrush"] = ToBrush("#64748B");
            }
        }

        /// <summary>
        /// Helper: Convert hex color to Brush
        /// </summary>
        private System.Windows.Media.SolidColorBrush ToBrush(string hex)
        {
            // ColorConverter parses strings such as "#0F172A" and throws on text it cannot parse.
            // A new brush is created on every call.
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection is set on the window itself, so its child elements inherit
                // right-to-left layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "معاينة الطباعة";
                txtSubtitle.Text = "معاينة المستند";
                txtPrintBtn.Text = "طباعة";
                txtStatus.Text = "جاهز";
                txtLoading.Text = "جاري التحميل...";
                btnClose.ToolTip = "إغلاق";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Print Preview";
                txtSubtitle.Text = "Document Preview";
                txtPrintBtn.Text = "Print";
                txtStatus.Text = "Ready";
                txtLoading.Text = "Loading...";
                btnClose.ToolTip = "Close";
            }
        }

        #endregion
    }
}
