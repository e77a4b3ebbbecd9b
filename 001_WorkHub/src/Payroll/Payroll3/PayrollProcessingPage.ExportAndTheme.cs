/*
 * Export, navigation, status and appearance handlers for the payroll processing page, with Arabic
 * text when _language is 0 and English otherwise. The Excel export works on the rows the page
 * already holds: _filteredRows for the displayed department and _allRows for everything. It asks
 * which set to use, names the file from the selected period and department, hands the rows to
 * PayrollExcelExport and reports the result through UpdateStatus. ApplyTheme and ApplyLanguage
 * restyle and relabel the named controls and grid columns in place. ApplyOvertimeTip rebuilds the
 * overtime column's cell and header styles so both carry the same tooltip.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class PayrollProcessingPage : UserControl
    {
        private void BtnExport_Click(object s,RoutedEventArgs e)
        {
            // The language flag is read once here, so the prompt, the file name parts and every
            // status message in this click use one language.
            bool ar=_language==0;
            try
            {
                // The check is on _allRows rather than _filteredRows, so a department filter that
                // shows nothing still reaches the prompt below.
                if(_allRows.Count==0){UpdateStatus(ar?"لا توجد بيانات للتصدير — شغّل المسير أو اختر الفترة":"Nothing to export — run payroll or select a period",false);return;}
                var rows=_filteredRows;
                // A missing selection gives an empty name, which SanitizeFileName turns into an
                // empty file-name part.
                string deptName=(cmbDepartment.SelectedItem as ComboBoxItem)?.Content?.ToString()??"";
                // UX: exporting while a department is displayed silently produced a
                // department-only file.
                if(_filteredRows.Count<_allRows.Count)
                {
                    // The prompt appears only when a filter hides some rows. For example, with 40
                    // of 120 employees shown, Yes exports the 40 under the department's name and
                    // No exports all 120 under "ALL".
                    var pick=MessageBox.Show(ar
                        ? $"تصدير القسم المعروض فقط «{deptName}» ({_filteredRows.Count} موظف)؟\n\nنعم = القسم المعروض\nلا = كل الموظفين ({_allRows.Count})"
                        : $"Export only the displayed department \"{deptName}\" ({_filteredRows.Count} employees)?\n\nYes = displayed department\nNo = all employees ({_allRows.Count})",
                        ar?"تصدير Excel":"Export Excel",MessageBoxButton.YesNoCancel,MessageBoxImage.Question);
                    // Cancel or closing the box ends the export before any file dialog opens.
                    if(pick==MessageBoxResult.Cancel)return;
                    if(pick==MessageBoxResult.No){rows=_allRows;deptName=ar?"الكل":"ALL";}
                }
                else deptName=ar?"الكل":"ALL";
                string period=(cmbPeriod.SelectedItem as ComboBoxItem)?.Content?.ToString()??"";
                var sfd=new Microsoft.Win32.SaveFileDialog{
                    Filter="Excel (*.xlsx)|*.xlsx",
                    FileName=($"Payroll_{SanitizeFileName(period)}_{SanitizeFileName(deptName)}.xlsx").Replace(' ','_')};
                // ShowDialog returns null or false when the user cancels, and the check below
                // treats both as "do nothing".
                bool? got=sfd.ShowDialog(Window.GetWindow(this));
                if(got != true)return;

                // Canonical writer: it also saves a reference snapshot of the export.
                var r=PayrollExcelExport.Export(sfd.FileName,rows.OrderBy(x=>x.dept_name).ToList(),GetPeriodId(),period,deptName,ar,_syncService);
                // The ok flag comes from SnapshotSaved. If the workbook was written but the
                // snapshot was not, the indicator shows failure and the status ends with the
                // snapshot error.
                UpdateStatus((ar?$"✅ تم التصدير ({r.Rows} موظف) — كود {r.ExportCode}: ":$"✅ Exported ({r.Rows} employees) — code {r.ExportCode}: ")+sfd.FileName
                    +(r.SnapshotSaved?"":(ar?" ⚠ تعذّر حفظ النسخة المرجعية: ":" ⚠ Reference snapshot not saved: ")+r.SnapshotError),r.SnapshotSaved);
                // Opens the saved workbook in its default application. A failure here is ignored,
                // so the export status already shown stays as it is.
                try{System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sfd.FileName){UseShellExecute=true});}catch{}
            }
            // UX: the raw "file is being used by another process" IOException told
            // finance nothing useful.
            catch(System.IO.IOException ioe){UpdateStatus(ar?"تعذّر الحفظ — الملف مفتوح فى Excel؟ أغلقه وأعد المحاولة. "+ioe.Message
                    :"Could not save — is the file open in Excel? Close it and try again. "+ioe.Message,false);}
            catch(Exception ex){UpdateStatus(ex.Message,false);}
        }

        // اسم صالح للملف: يُستبدل كل حرف ممنوع فى أسماء الملفات بشرطة سفلية
        private static string SanitizeFileName(string name)
        {
            // Each character that the platform forbids in file names becomes '_'. A null name is
            // treated as empty, and surrounding spaces are trimmed after the replacement.
            var bad=System.IO.Path.GetInvalidFileNameChars();
            return new string((name??"").Select(c=>bad.Contains(c)?'_':c).ToArray()).Trim();
        }

        private void BtnExportCsv(object s,RoutedEventArgs e)
        {
            try
            {
                // Writes a plain CSV of the displayed rows only, with no department prompt and no
                // file dialog.
                var sb=new StringBuilder();
                sb.AppendLine("Code,Employee,Department,Basic,Allowances,Overtime,Gross,Deductions,Loans,Advances,Penalty,Absence,Bonuses,Net");
                // The Code column uses the cached employee number when it is non-empty and falls
                // back to emp_code otherwise. Only the name and department fields are quoted.
                foreach(var r in _filteredRows)
                    sb.AppendLine($"{(Work_Hub.Helpers.EmployeeNoCache.Get(r.emp_code) is {Length:>0}n?n:r.emp_code)},\"{r.emp_name}\",\"{r.dept_name}\",{r.basic_salary},{r.total_allowances},{r.overtime_amount},{r.gross_salary},{r.total_deductions},{r.loan_deduction},{r.advance_deduction},{r.penalty_deduction},{r.absence_deduction},{r.bonus_amount},{r.net_salary}");
                // The file goes to the desktop under a name that changes only by day, so a second
                // export on the same day replaces the first.
                string path=System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),$"Payroll_{DateTime.Now:yyyyMMdd}.csv");
                // Encoding.UTF8 writes a byte-order mark, which lets spreadsheet programs detect
                // UTF-8 and show Arabic names correctly.
                System.IO.File.WriteAllText(path,sb.ToString(),Encoding.UTF8);
                UpdateStatus(_language==0?$"✅ تم التصدير: {path}":$"✅ Exported: {path}",true);
            }
            catch(Exception ex)
            {
                UpdateStatus(ex.Message,false);
            }
        }

        private void BtnRefresh_Click(object s,RoutedEventArgs e)
        {
            // Updates the QuickBooks button's state before the payroll data is reloaded.
            RefreshQuickBooksButton();
            LoadPayrollData();
        }

        // Opens the payroll-hold list.
        private void BtnHold_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                new Windows.PayrollHoldWindow{Owner=Window.GetWindow(this)}.ShowDialog();
            }
            catch(Exception ex){Tools.msgs.Show(ex.Message);}
        }

        private void BtnHelp_Click(object s,RoutedEventArgs e)
        {
            // The help window receives the page's language and current theme before it is shown.
            // ShowDialog blocks until the window closes.
            var w = new Work_Hub.Windows.PayrollProcessingHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the page. It stays loaded with its data and can be shown again.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When hosted in the desktop window, closing goes through that host. Otherwise the
            // page detaches itself by clearing its parent's content.
            if (Window.GetWindow(this) is Work_Hub.desktop d)
                d.CloseCurrentPage();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// Every status message goes both to a toast and to the persistent status line.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // UX audit: transient line + toast (the persistent line remains the record).
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text=msg;
            // ok selects the first colour and failure the second.
            statusIndicator.Fill=new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok?"#22C55E":"#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The stored flag is later used by the help window and by the filter card below.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Setting these keys in the page's own Resources replaces the brushes for any
                // element that looks them up dynamically by key.
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#0F172A");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }

            // The filter card gets its background directly rather than through a resource key.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Regenerating the grid rows makes the row and text brushes take effect on rows that
            // already exist.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Each call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex)=>new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // "How is overtime calculated?" is the #1 HR confusion: a tooltip on every overtime
        // cell and its header explains the calculation and why the figure may be zero.
        private void ApplyOvertimeTip()
        {
            try
            {
                bool ar = _language==0;
                string tip = ar
                    ? "طريقة الحساب: عدد الساعات × سعر الساعة × مُعامل العمل الإضافي.\n"
                      + "سعر الساعة = الراتب الأساسي ÷ 30 ÷ ساعات العمل اليومية (من وردية الموظف أو «ساعات العمل اليومية القياسية»)،\n"
                      + "أو سعر الساعة الخاص بالموظف، أو السعر الثابت من الإعدادات الإقليمية.\n\n"
                      + "إذا ظهر العمل الإضافي صفراً:\n"
                      + "1. الإعدادات ← النظام ← الإعدادات الإقليمية: حدّد «ساعات العمل اليومية القياسية» (مثلاً 8).\n"
                      + "2. الحضور والانصراف ← الإعدادات ← قواعد العمل الإضافي: راجع مُعامل العادي والجمعة والعطلات.\n"
                      + "3. تأكّد أن ساعات العمل الإضافي معتمدة (إدخال العمل الإضافي أو استيراد كشف الحضور الشهري).\n"
                      + "4. أعد «تشغيل المسير» للفترة قبل قفلها."
                    : "How it is calculated: hours × hourly rate × overtime multiplier.\n"
                      + "Hourly rate = basic salary ÷ 30 ÷ daily working hours (from the employee's shift or \"Standard daily working hours\"),\n"
                      + "or the employee's own hourly rate, or the fixed rate in Regional Settings.\n\n"
                      + "If overtime shows zero:\n"
                      + "1. Settings → System → Regional Settings: set \"Standard daily working hours\" (e.g. 8).\n"
                      + "2. Attendance → Settings → Overtime Rules: review the normal and Friday/holiday multipliers.\n"
                      + "3. Make sure the overtime hours are approved (Overtime Entry or the monthly attendance sheet import).\n"
                      + "4. Run the payroll again for the period before locking it.";
                // Basing the new style on the current ElementStyle keeps the column's existing
                // cell setters and adds the tooltip on top.
                var cellStyle = new Style(typeof(TextBlock), colOvertime.ElementStyle);
                cellStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tip));
                // ShowDuration is in milliseconds, so the long tooltip stays up for 60 seconds.
                cellStyle.Setters.Add(new Setter(ToolTipService.ShowDurationProperty, 60000));
                colOvertime.ElementStyle = cellStyle;
                // The header style is based on the grid's explicit header style if there is one.
                // Otherwise it uses the implicit header style found by type, and if neither exists
                // it has no base.
                var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader),
                    dgMain.ColumnHeaderStyle ?? dgMain.TryFindResource(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)) as Style);
                headerStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tip));
                headerStyle.Setters.Add(new Setter(ToolTipService.ShowDurationProperty, 60000));
                colOvertime.HeaderStyle = headerStyle;
            }
            catch { }
        }

        private void ApplyLanguage()
        {
            // Rebuilding the tooltip first makes its text follow the current _language.
            ApplyOvertimeTip();
            if(_language==0)
            {
                // Arabic switches the whole page to right-to-left layout, and the else branch
                // switches it back.
                this.FlowDirection=FlowDirection.RightToLeft;
                txtPageTitle.Text="مسير الرواتب";
                txtPageSubtitle.Text="معالجة وتشغيل مسير الرواتب الشهري";
                lblPeriod.Text="📅 الفترة:";
                lblDepartment.Text="🏢";
                cmbDepartment.ToolTip="القسم (عرض فقط — التشغيل من «تشغيل المسير»)";
                deptAll.Content="كل الأقسام";txtGenerateBtn.Text="تشغيل المسير";txtLockBtn.Text="قفل";txtUnlockBtn.Text="فك الترحيل";txtPrintBtn.Text="طباعة";txtExportBtn.Text="تصدير Excel";txtHoldBtn.Text="إيقاف الصرف";
                lblStatEmp.Text="الموظفين";lblStatBasic.Text="الأساسي";lblStatAllow.Text="البدلات";lblStatDeduct.Text="الخصومات";lblStatLoans.Text="أقساط/سلف";lblStatNet.Text="صافي الرواتب";
                lblGridTitle.Text="سجلات المسير";txtPaySearchHint.Text="🔍 بحث بالكود أو الرقم الوظيفى أو الاسم";
                colEmpCode.Header="كود";colEmpName.Header="الموظف";colDept.Header="القسم";colSubsidiary.Header="الشركة";colBasic.Header="الأساسي";colAllow.Header="البدلات";colOvertime.Header="الإضافي";colGross.Header="الإجمالي";colDeduct.Header="الخصومات";colLoans.Header="القروض";colAdvance.Header="السلف";colPenalty.Header="العقوبات";colBonus.Header="المكافآت";colLeaveSettle.Header="صُرف بالتسوية";colNet.Header="الصافي";
                txtStatus.Text="جاهز";
                // The hint states the net-salary formula that the grid columns add up to.
                txtHint.Text="💡 أساسي + بدلات + إضافي + مكافآت - خصومات - قروض - سلف - عقوبات - غياب = صافي";
            }
            else
            {
                this.FlowDirection=FlowDirection.LeftToRight;
                txtPageTitle.Text="Payroll Processing";
                txtPageSubtitle.Text="Monthly payroll run and processing";
                lblPeriod.Text="📅 Period:";
                lblDepartment.Text="🏢";
                cmbDepartment.ToolTip="Department (view only — run from \"Run Payroll\")";
                deptAll.Content="All Departments";txtGenerateBtn.Text="Run Payroll";txtLockBtn.Text="Lock";txtUnlockBtn.Text="Unlock";txtPrintBtn.Text="Print";txtExportBtn.Text="Export Excel";txtHoldBtn.Text="Payroll hold";
                lblStatEmp.Text="Employees";lblStatBasic.Text="Basic";lblStatAllow.Text="Allowances";lblStatDeduct.Text="Deductions";lblStatLoans.Text="Loans/Adv";lblStatNet.Text="Net Salaries";
                lblGridTitle.Text="Payroll Records";txtPaySearchHint.Text="🔍 Search by code, EE No or name";
                colEmpCode.Header="Code";colEmpName.Header="Employee";colDept.Header="Dept";colSubsidiary.Header="Company";colBasic.Header="Basic";colAllow.Header="Allow";colOvertime.Header="OT";colGross.Header="Gross";colDeduct.Header="Deduct";colLoans.Header="Loans";colAdvance.Header="Advances";colPenalty.Header="Penalty";colBonus.Header="Bonus";colLeaveSettle.Header="Paid in settlement";colNet.Header="Net";
                txtStatus.Text="Ready";
                txtHint.Text="💡 Basic + Allow + OT + Bonus - Deduct - Loans - Advances - Penalty - Absence = Net";
            }
            // These two labels are set outside the branches, with their own language check.
            chkAutoSync.Content = _language==0 ? "مزامنة بعد التشغيل" : "Sync after run";
            btnQuickBooksExport.ToolTip = _language==0
                ? "تصدير قيد رواتب الفترة المقفلة إلى QuickBooks (ملف لكل شركة)"
                : "Export the locked period's payroll journal to QuickBooks (one file per company)";
        }
    }
}
