using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// Program-wide switch for how employee numbers are displayed.
    ///
    /// The internal employee code stays the real identifier. When the company setting
    /// selects "ee_no", grids that bind through <see cref="EmpNoDisplayConverter"/> show
    /// the employee's company number instead. Their column headers are renamed when the
    /// grid loads.
    /// </summary>
    public static class EmpNoDisplay
    {
        public const string SettingKey = "employee_no_display";
        private static bool? _enabled;
        private static DateTime _at = DateTime.MinValue;

        /// <summary>True when the company number column is "ee_no" (cached for 5 minutes
        /// so a changed setting applies without a restart).</summary>
        public static bool Enabled
        {
            get
            {
                if (!_enabled.HasValue || DateTime.Now - _at > TimeSpan.FromMinutes(5))
                {
                    _enabled = string.Equals(
                        GridColumnLayout.GetCompany(SettingKey), "ee_no",
                        StringComparison.OrdinalIgnoreCase);
                    _at = DateTime.Now;
                }
                return _enabled.Value;
            }
        }

        public static void Invalidate() { _enabled = null; }

        /// <summary>Company number of an employee, or the code itself when not switched on
        /// or when the employee has no number of their own.</summary>
        public static string Display(string empCode)
        {
            string code = (empCode ?? "").Trim();
            if (code.Length == 0 || !Enabled) return code;
            string no = EmployeeNoCache.Get(code);
            return no.Length > 0 ? no : code;
        }

        /// <summary>A typed company number resolved back to its code, so a lookup box or
        /// search that now shows numbers can still drill in by the real employee.</summary>
        public static string ResolveInput(string text)
        {
            string q = (text ?? "").Trim();
            if (q.Length == 0) return q;
            string code = EmployeeNoCache.FindCodeByNo(q);
            return code.Length > 0 ? code : q;
        }

        public static string HeaderText => App.Language == 0 ? "رقم الموظف" : "EE No";

        /// <summary>Registers a Loaded handler for every DataGrid in the program.</summary>
        public static void Register()
        {
            EventManager.RegisterClassHandler(typeof(DataGrid), FrameworkElement.LoadedEvent,
                new RoutedEventHandler(OnGridLoaded));
        }

        private static void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is DataGrid dg) || !Enabled) return;
                foreach (DataGridColumn c in dg.Columns)
                {
                    if (!(c is DataGridBoundColumn bc) || !(bc.Binding is System.Windows.Data.Binding b)) continue;
                    if (b.Converter is EmpNoDisplayConverter) c.Header = HeaderText;
                }
            }
            catch { }
        }
    }

    public sealed class EmpNoDisplayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => EmpNoDisplay.Display(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Windows.Data.Binding.DoNothing;
    }
}
