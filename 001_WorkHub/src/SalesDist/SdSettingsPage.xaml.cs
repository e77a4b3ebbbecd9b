/*
 * Lets a user with edit rights set how many hours an open order may stay open before it counts as
 * overdue, stored in sd_settings, and keep a list of employee-to-territory area-manager pairs in
 * sd_area_managers. The constructor reads language and theme from App, stops early if Sd.Guard
 * returns false, then fills the employee and area pickers, the hours box and the managers grid.
 * Each save first passes CanEdit, then writes to the database, then reports the same change to the
 * optional SyncService and shows the result through St. This page never deletes manager rows:
 * removing one sets is_deleted=1, and adding the pair again brings the row back.
 */
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.SalesDist
{
    public partial class SdSettingsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Screen key passed both to Sd.Guard and to the edit-permission check, so both refer to
        /// the same screen entry.
        /// </summary>
        private const string SCREEN = "SdSettingsForm";
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or SyncService construction throws; every Track
        /// call uses ?. so saves still reach the database, just untracked.
        /// </summary>
        private SyncService _sync;

        public SdSettingsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Language and theme are captured before this check; when it returns false the
            // constructor stops here, leaving texts, theme, pickers and grid unset.
            if (!Sd.Guard(this, SCREEN, _language)) return;

            // The empty catch keeps a failing sync setup from breaking the page; the field simply
            // stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            cmbEmp.ItemsSource = Sd.Employees(_language);
            cmbArea.ItemsSource = Sd.Territories(_language, false);

            txtOverdue.Text = Sd.OverdueHours().ToString();
            LoadManagers();
        }

        /// <summary>
        /// Forwards a message and success flag, together with this page's status bar and indicator,
        /// to Sd.Status; every handler reports its result and caught exception messages this way.
        /// </summary>
        void St(string m, bool ok) { Sd.Status(txtStatusBar, statusIndicator, m, ok); }

        /// <summary>
        /// Shows the localized no-permission message itself, so callers only need to return on
        /// false.
        /// </summary>
        bool CanEdit()
        {
            if (PermissionGate.CanEditScreen(Sd.Module, SCREEN)) return true;
            msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
            return false;
        }

        // ===================== General =====================
        void BtnSaveGeneral_Click(object s, RoutedEventArgs e)
        {
            if (!CanEdit()) return;
            // The int cast truncates toward zero, so 24.9 becomes 24 and 0.5 becomes 0, which the
            // range check below then rejects.
            int hours = (int)Sd.ParseDec(txtOverdue.Text);
            // The accepted range is 1 to 720 hours, which is up to 30 days.
            if (hours < 1 || hours > 720)
            {
                msgs.Show(_language == 0 ? "أدخل عدد ساعات من 1 إلى 720" : "Enter 1 to 720 hours");
                return;
            }
            try
            {
                // The row count picks between update and insert, so the table is handled as
                // holding a single setting.
                int exists = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM sd_settings");
                // The UPDATE has no WHERE clause, so it writes the value to every row and clears
                // is_deleted, keeping the setting consistent even if several rows exist.
                if (exists > 0)
                    DatabaseHelper.ExecuteNonQuery("UPDATE sd_settings SET overdue_hours=@h, is_deleted=0",
                        Sd.P("@h", hours));
                else
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO sd_settings (overdue_hours, is_deleted, company_id, Iding, pc_nm)
                        VALUES (@h, 0, {App.CompanyId}, {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')",
                        Sd.P("@h", hours));

                // Describes the written columns for the sync service; the same object is passed as
                // both old and new value, with 0 as the row key.
                var settingsRow = new { overdue_hours = hours, is_deleted = false };
                if (exists > 0) _sync?.TrackUpdate("sd_settings", 0, settingsRow, settingsRow);
                else _sync?.TrackInsert("sd_settings", 0, settingsRow);
                St(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        // ===================== Managers =====================
        void LoadManagers()
        {
            try
            {
                // NULLIF turns an empty name into NULL so ISNULL falls back to the other language:
                // with aname '' and ename 'North', language 0 shows 'North'.
                string areaCol = _language == 0 ? "ISNULL(NULLIF(t.aname,''), t.ename)" : "ISNULL(NULLIF(t.ename,''), t.aname)";
                // The LEFT JOINs keep manager rows whose employee or territory no longer matches,
                // showing blank names; ISNULL(is_deleted,0) treats a NULL flag as active.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT m.emp_code, {Sd.EmpNameCol(_language)} AS emp_name, m.territory_id, {areaCol} AS area
                    FROM sd_area_managers m
                    LEFT JOIN employees e ON e.emp_code = m.emp_code
                    LEFT JOIN territories t ON t.code = m.territory_id
                    WHERE ISNULL(m.is_deleted,0) = 0 ORDER BY emp_name, area");
                // Raw codes are kept beside the display text because BtnRemove_Click matches rows
                // by EmpCode and AreaCode, while Emp shows as 'code — name'.
                dgManagers.ItemsSource = dt.Rows.Cast<System.Data.DataRow>().Select(r => new MgrRow
                {
                    EmpCode = Sd.Str(r["emp_code"]),
                    Emp = Sd.Str(r["emp_code"]) + " — " + Sd.Str(r["emp_name"]),
                    AreaCode = Sd.Str(r["territory_id"]),
                    Area = Sd.Str(r["area"])
                }).ToList();
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        void BtnAdd_Click(object s, RoutedEventArgs e)
        {
            if (!CanEdit()) return;
            // A picker with nothing chosen gives an empty string, which the next check rejects.
            string emp = cmbEmp.SelectedValue?.ToString() ?? "";
            string area = cmbArea.SelectedValue?.ToString() ?? "";
            if (emp.Length == 0 || area.Length == 0)
            {
                msgs.Show(_language == 0 ? "اختر الموظف والمنطقة" : "Select the employee and area");
                return;
            }
            try
            {
                // The count ignores is_deleted, so adding a pair that is already active also takes
                // the update branch and no duplicate row is inserted.
                int exists = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM sd_area_managers WHERE emp_code=N'{DatabaseHelper.SafeString(emp)}' AND territory_id=N'{DatabaseHelper.SafeString(area)}'");
                if (exists > 0)
                    // was soft-removed — bring it back
                    DatabaseHelper.ExecuteNonQuery("UPDATE sd_area_managers SET is_deleted=0 WHERE emp_code=@e AND territory_id=@t",
                        Sd.P("@e", emp), Sd.P("@t", area));
                else
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO sd_area_managers (emp_code, territory_id, is_deleted, company_id, Iding, pc_nm)
                        VALUES (@e, @t, 0, {App.CompanyId}, {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')",
                        Sd.P("@e", emp), Sd.P("@t", area));

                // Same tracking shape as the settings save: one object serves as old and new
                // value, tracked as update or insert to match the branch taken.
                var managerRow = new { emp_code = emp, territory_id = area, is_deleted = false };
                if (exists > 0) _sync?.TrackUpdate("sd_area_managers", 0, managerRow, managerRow);
                else _sync?.TrackInsert("sd_area_managers", 0, managerRow);
                // Reloads from the database so the grid shows the revived or newly inserted row.
                LoadManagers();
                St(_language == 0 ? "✅ تمت الإضافة" : "✅ Added", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        void BtnRemove_Click(object s, RoutedEventArgs e)
        {
            // The selection test runs first, so with nothing selected the permission message is
            // never shown.
            if (!(dgManagers.SelectedItem is MgrRow row) || !CanEdit()) return;
            // A false answer from the confirmation cancels before the database is touched.
            if (!msk_ask.Show(_language == 0 ? $"إزالة {row.Emp} من إدارة منطقة {row.Area}؟" : $"Remove {row.Emp} from managing {row.Area}?")) return;
            try
            {
                // Soft removal: the row stays with is_deleted=1, which LoadManagers filters out
                // and BtnAdd_Click can later reset.
                DatabaseHelper.ExecuteNonQuery("UPDATE sd_area_managers SET is_deleted=1 WHERE emp_code=@e AND territory_id=@t",
                    Sd.P("@e", row.EmpCode), Sd.P("@t", row.AreaCode));
                var managerRow = new { emp_code = row.EmpCode, territory_id = row.AreaCode, is_deleted = true };
                _sync?.TrackUpdate("sd_area_managers", 0, managerRow, managerRow);
                LoadManagers();
                St(_language == 0 ? "تمت الإزالة" : "Removed", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        # region Header
        void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "SdSettingsPage", _language);
        /// <summary>
        /// Only hides the control; its state and loaded data remain.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        void BtnClose_Click(object s, RoutedEventArgs e) { Sd.Close(this); }
        # endregion

        # region Theme
        /// <summary>
        /// Part of IThemeable so the page can be re-themed after creation; the flag is stored
        /// before the cards are restyled.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardGeneral, cardManagers);
        }
        #endregion

        #region Language
        private void ApplyLanguage()
        {
            // Language 0 selects the Arabic texts; any other value gives English.
            bool ar = _language == 0;
            // Set on the control itself so its child elements inherit the right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "إعدادات المبيعات والتوزيع" : "Sales & Distribution Settings";
            txtPageSubtitle.Text = ar ? "مدة اعتبار الأوردر ساقطاً، ومديرو المناطق" : "When an order counts as overdue, and area managers";
            lblGeneralTitle.Text = ar ? "⏱️ متابعة التنفيذ" : "⏱️ Fulfilment follow-up";
            lblOverdue.Text = ar ? "يُعَدّ الأوردر «ساقطاً» إذا ظل مفتوحاً أكثر من" : "An order is \"overdue\" if it stays open longer than";
            lblHours.Text = ar ? "ساعة" : "hours";
            txtSaveGeneralBtn.Text = ar ? "💾 حفظ" : "💾 Save";
            txtGeneralHint.Text = ar ? "الأوردر الساقط يظهر بعلامة ⚠️ في شاشة الأوردرات ولوحة المدير على الجوال، حتى يُسند أو يُغلق." : "An overdue order is flagged ⚠️ on the orders screen and on the manager's mobile dashboard until it is assigned or closed.";

            lblManagersTitle.Text = ar ? "👔 مديرو المناطق" : "👔 Area managers";
            txtManagersHint.Text = ar ? "مدير المنطقة يرى على الجوال بيع منطقته وتحصيلها ومديونيتها وأوردراتها الساقطة. المنطقة الأم تشمل مناطقها الفرعية. المدير العام (Director/Admin أو «يرى كل الفرق» في إدارة المديرين) يرى الشركة كلها دون إضافته هنا." : "An area manager sees, on mobile, the area's sales, collections, outstanding and overdue orders. A parent area includes its sub-areas. A general manager (Director/Admin or \"view all teams\" in Managers) sees the whole company without being added here.";
            lblEmp.Text = ar ? "الموظف:" : "Employee:";
            lblArea.Text = ar ? "المنطقة:" : "Area:";
            txtAddBtn.Text = ar ? "➕ إضافة" : "➕ Add";
            txtRemoveBtn.Text = ar ? "🗑️ إزالة المحدد" : "🗑️ Remove selected";
            colEmp.Header = ar ? "الموظف" : "Employee";
            colArea.Header = ar ? "المنطقة" : "Area";

            // Called once from the constructor, so the status bar starts at Ready.
            txtStatusBar.Text = ar ? "جاهز" : "Ready";
            txtHint.Text = ar ? "💡 نوع المندوب (دعاية / توزيع) يُحدَّد من شاشة المندوبين" : "💡 The rep type (promo / delivery) is set on the Sales Reps screen";
        }
        #endregion

        /// <summary>
        /// One grid row per active manager pair; all fields default to empty strings rather than
        /// null.
        /// </summary>
        public class MgrRow
        {
            public string EmpCode { get; set; } = "";
            public string Emp { get; set; } = "";
            public string AreaCode { get; set; } = "";
            public string Area { get; set; } = "";
        }
    }
}
