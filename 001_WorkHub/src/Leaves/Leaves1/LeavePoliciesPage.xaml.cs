/*
 * Lets a user browse, search, create, edit, print and delete rows of the leave_policies table,
 * each linked to a leave type by that type's code. The constructor checks access, applies language
 * and theme, fills the three combo boxes and then loads data. LoadData first rewrites policies
 * whose leave_type_id still holds a leave type's Id, then reads every policy into _allRows;
 * UpdateKPIs counts that list, and ApplyFilter narrows it into _filtered, which feeds the grid and
 * printing. Selecting a grid row fills the form and sets _editId. Save updates when _editId is
 * positive and inserts otherwise, reports the change to the optional sync service, then clears the
 * form and reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
using msgs = Work_Hub.Tools.msgs;

namespace Work_Hub.Leaves.Leaves1
{
    public partial class LeavePoliciesPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and the aname column everywhere on the page; any other value
        /// selects English and ename.
        /// </summary>
        private int    _language;
        private bool   _isDarkMode;
        /// <summary>
        /// Numeric code of the policy being edited, or 0 when the form describes a new policy.
        /// FillForm sets it, ClearForm resets it, and BtnSave_Click uses it both to choose UPDATE
        /// or INSERT and to pick the required permission.
        /// </summary>
        private int    _editId    = 0;
        /// <summary>
        /// Every policy from the last LoadData. _filtered is the subset matching the search box,
        /// and it is what the grid shows and what printing outputs.
        /// </summary>
        private List<PolicyRow> _allRows  = new List<PolicyRow>();
        private List<PolicyRow> _filtered = new List<PolicyRow>();
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every sync call
        /// checks for null first, so saves and deletes still reach the local database without it.
        /// </summary>
        private SyncService _syncService;

        public LeavePoliciesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If RequireAccess returns false, the constructor stops here and language, theme,
            // combos and data are never loaded.
            if (!PermissionGate.RequireAccess(this, "leaves", true)) return;
            // Button permissions are applied on Loaded, once the page's buttons exist in the
            // visual tree.
            Loaded += (_, __) => PermissionGate.ApplyToButtons(this, "leaves");
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Combos are filled before LoadData so that FillForm can match stored values against
            // their items.
            LoadCombos();
            LoadData();
        }

        // ══════════════════════════════════════════
        // LOAD COMBOS
        // ══════════════════════════════════════════
        private void LoadCombos()
        {
            // Leave types combo
            try
            {
                // The chosen column drives both the displayed name and the sort order.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as nm FROM leave_types WHERE is_active=1 ORDER BY {nameCol}");
                // The placeholder has Id 0. BtnSave_Click stores 0 as leave_type_id when it is
                // still selected, and ClearForm returns to it through SelectedIndex 0.
                var items = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— اختر —" : "— Select —" } };
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                // SelectedValue is the leave type's code as an int, which is what
                // PolicyRow.leave_type_id holds after RepairTypeIds. If this query fails, the
                // empty catch leaves this combo unfilled, while the accrual combos below still
                // load.
                cmbLeaveType.DisplayMemberPath = "Name"; cmbLeaveType.SelectedValuePath = "Id";
                cmbLeaveType.ItemsSource = items; cmbLeaveType.SelectedIndex = 0;
            }
            catch { }

            // Accrual method
            var methods = new List<object>
            {
                new LookupOption { Val = "",        Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "Annual",  Name = _language == 0 ? "سنوي"      : "Annual"     },
                new LookupOption { Val = "Monthly", Name = _language == 0 ? "شهري"      : "Monthly"    },
                new LookupOption { Val = "Immediate",Name= _language == 0 ? "فوري"      : "Immediate"  },
                new LookupOption { Val = "ProRata", Name = _language == 0 ? "نسبي"      : "Pro-Rata"   }
            };
            // Val is the string stored in accrual_method and Name is only the label. The empty
            // placeholder saves as an empty method.
            cmbAccrualMethod.DisplayMemberPath = "Name"; cmbAccrualMethod.SelectedValuePath = "Val";
            cmbAccrualMethod.ItemsSource = methods; cmbAccrualMethod.SelectedIndex = 0;

            // Accrual frequency
            var freqs = new List<object>
            {
                new LookupOption { Val = "",         Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "Yearly",   Name = _language == 0 ? "سنوياً"    : "Yearly"     },
                new LookupOption { Val = "Monthly",  Name = _language == 0 ? "شهرياً"    : "Monthly"    },
                new LookupOption { Val = "Quarterly",Name = _language == 0 ? "ربع سنوي"  : "Quarterly"  }
            };
            // Val is the string stored in accrual_frequency. FillForm matches the stored text
            // exactly, so a value outside this list leaves no item selected.
            cmbAccrualFreq.DisplayMemberPath = "Name"; cmbAccrualFreq.SelectedValuePath = "Val";
            cmbAccrualFreq.ItemsSource = freqs; cmbAccrualFreq.SelectedIndex = 0;
        }

        // ── Repair policies whose leave_type_id holds the leave type's Id
        //    instead of its code. After this, leave_type_id holds the type code.
        private void RepairTypeIds()
        {
            // Failures are caught here and shown in the status bar, so LoadData still goes on to
            // read the policies.
            try
            {
                // Every comparison casts both sides to NVARCHAR(20), so Id, code and leave_type_id
                // compare as text. Only policies whose leave_type_id matches no type code but does
                // match a type Id are picked. Example: leave_type_id 5, the type with Id 5 has
                // code 12, and no type has code 5, so the row becomes 12. If some type has code 5,
                // the row is left alone.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT p.Id, p.code, CAST(lt.code AS NVARCHAR(20)) AS lt_code
                    FROM leave_policies p
                    JOIN leave_types lt ON CAST(lt.Id AS NVARCHAR(20)) = CAST(p.leave_type_id AS NVARCHAR(20))
                    WHERE NOT EXISTS (SELECT 1 FROM leave_types x WHERE CAST(x.code AS NVARCHAR(20)) = CAST(p.leave_type_id AS NVARCHAR(20)))");
                foreach (DataRow d in dt.Rows)
                {
                    string newCode = d["lt_code"]?.ToString() ?? "";
                    int polId = Convert.ToInt32(d["Id"]);
                    DatabaseHelper.ExecuteNonQuery($"UPDATE leave_policies SET leave_type_id = N'{DatabaseHelper.SafeString(newCode)}' WHERE Id = {polId}");
                    // The policy code becomes the sync key, or 0 when it is not an integer. The
                    // data object carries that code together with the new leave_type_id.
                    var key = new { code = int.TryParse(d["code"]?.ToString(), out var pc) ? pc : 0 };
                    _syncService?.TrackUpdate("leave_policies", polId, key, new { key.code, leave_type_id = newCode });
                }
            }
            catch (Exception ex) { UpdateStatus((_language == 0 ? "تعذّر تصحيح أنواع السياسات: " : "Could not repair policy types: ") + ex.Message, false); }
        }

        // ══════════════════════════════════════════
        // LOAD DATA
        // ══════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // The repair runs before the read so that the join below on type code finds each
                // policy's type name.
                RepairTypeIds();
                // The LEFT JOIN keeps policies whose type is not found, and ISNULL gives them an
                // empty lt_name. TRY_CAST sorts numeric codes as numbers, so 2 comes before 10.
                // Non-numeric codes cast to NULL, sort first, and are then ordered by their text.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT p.*, ISNULL(lt.{nameCol},'') as lt_name
                    FROM leave_policies p
                    LEFT JOIN leave_types lt ON CAST(lt.code AS NVARCHAR(20)) = CAST(p.leave_type_id AS NVARCHAR(20))
                    ORDER BY TRY_CAST(p.code AS INT), p.code");

                _allRows = new List<PolicyRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string method = r["accrual_method"]?.ToString() ?? "";
                    // Any method outside the four known values, including an empty one, is shown
                    // as stored.
                    string methodDisplay = method switch
                    {
                        "Annual"    => _language == 0 ? "سنوي"  : "Annual",
                        "Monthly"   => _language == 0 ? "شهري"  : "Monthly",
                        "Immediate" => _language == 0 ? "فوري"  : "Immediate",
                        "ProRata"   => _language == 0 ? "نسبي"  : "Pro-Rata",
                        _ => method
                    };

                    // NULL columns default differently: encashment to false, is_active to true,
                    // and the numeric columns to 0.
                    bool encash = r["encashment_allowed"] != DBNull.Value && Convert.ToBoolean(r["encashment_allowed"]);
                    bool isActive = r["is_active"] != DBNull.Value ? Convert.ToBoolean(r["is_active"]) : true;
                    decimal ent = r["annual_entitlement"] != DBNull.Value ? Convert.ToDecimal(r["annual_entitlement"]) : 0;

                    // Display fields feed the grid columns, while the raw fields are what FillForm
                    // copies back into the form.
                    _allRows.Add(new PolicyRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        policy_name = _language == 0 ? (r["aname"]?.ToString() ?? "") : (r["ename"]?.ToString() ?? ""),
                        leave_type_name = r["lt_name"]?.ToString() ?? "",
                        entitlement_display = ent > 0 ? ent.ToString("N1") : "—",
                        accrual_display = methodDisplay,
                        encash_icon = encash ? "💰" : "",
                        active_icon = isActive ? "✅" : "⬜",
                        // Raw
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        leave_type_id = int.TryParse(r["leave_type_id"]?.ToString(), out var ltid) ? ltid : 0,
                        annual_entitlement = ent,
                        accrual_method = method,
                        accrual_frequency = r["accrual_frequency"]?.ToString() ?? "",
                        probation_allowed = r["probation_allowed"] != DBNull.Value && Convert.ToBoolean(r["probation_allowed"]),
                        carry_forward_max = r["carry_forward_max"] != DBNull.Value ? Convert.ToDecimal(r["carry_forward_max"]) : 0,
                        encashment_allowed = encash,
                        encashment_max_days = r["encashment_max_days"] != DBNull.Value ? Convert.ToDecimal(r["encashment_max_days"]) : 0,
                        min_service_months = r["min_service_months"] != DBNull.Value ? Convert.ToInt32(r["min_service_months"]) : 0,
                        is_active = isActive,
                        notes = r.Table.Columns.Contains("notes") ? (r["notes"]?.ToString() ?? "") : ""
                    });
                }

                // The KPIs count all rows, not only the ones matching the search.
                UpdateKPIs();
                ApplyFilter();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} سياسة" : $"{_allRows.Count} policies", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the highest code cast to INT plus one, or 1 for an empty table. Codes 1, 2 and 7
        /// give 8. Any query failure also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM leave_policies");
            }
            catch { return 1; }
        }

        private void UpdateKPIs()
        {
            txtKTotal.Text = _allRows.Count.ToString();
            txtKActive.Text = _allRows.Count(r => r.is_active).ToString();
            // Only the Monthly and ProRata methods count as accrual-based; Annual and Immediate do
            // not.
            txtKAccrual.Text = _allRows.Count(r => r.accrual_method == "Monthly" || r.accrual_method == "ProRata").ToString();
            txtKEncash.Text = _allRows.Count(r => r.encashment_allowed).ToString();
        }

        private void ApplyFilter()
        {
            // The search text is trimmed and lower-cased, and it is matched as a substring of the
            // policy name, leave type name or code, also lower-cased. An empty search copies all
            // rows.
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filtered = string.IsNullOrEmpty(s) ? new List<PolicyRow>(_allRows)
                : _allRows.Where(r => (r.policy_name ?? "").ToLower().Contains(s) || (r.leave_type_name ?? "").ToLower().Contains(s) || (r.code ?? "").ToLower().Contains(s)).ToList();
            dgPolicies.ItemsSource = _filtered;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { ApplyFilter(); }

        private void DgPolicies_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A cleared selection gives null here, so the form keeps its contents.
            if (dgPolicies.SelectedItem is PolicyRow r) FillForm(r);
        }

        private void FillForm(PolicyRow r)
        {
            // A code that is not an integer gives 0, so saving that form would insert a new policy
            // instead of updating this one.
            _editId = int.TryParse(r.code, out var ec) ? ec : 0;
            txtCode.Text     = r.code;
            txtAName.Text    = r.aname;
            txtEName.Text    = r.ename;
            // Matches on leave type code. A type that is not among the loaded active types leaves
            // no item selected.
            cmbLeaveType.SelectedValue = r.leave_type_id;
            // Zero values appear as blank fields. Save parses a blank field back to 0, so an
            // unchanged form round-trips.
            txtEntitle.Text  = r.annual_entitlement > 0 ? r.annual_entitlement.ToString("N1") : "";
            cmbAccrualMethod.SelectedValue = r.accrual_method;
            cmbAccrualFreq.SelectedValue   = r.accrual_frequency;
            txtCarryMax.Text = r.carry_forward_max > 0 ? r.carry_forward_max.ToString("N1") : "";
            txtEncashMax.Text= r.encashment_max_days > 0 ? r.encashment_max_days.ToString("N1") : "";
            txtMinService.Text = r.min_service_months > 0 ? r.min_service_months.ToString() : "";
            chkProbation.IsChecked = r.probation_allowed;
            chkEncash.IsChecked    = r.encashment_allowed;
            chkActive.IsChecked    = r.is_active;
            txtNotes.Text   = r.notes;
        }

        private void ClearForm()
        {
            // Sets the new-policy state: _editId 0, placeholders selected, Active checked.
            _editId = 0;
            txtCode.Text = ""; txtAName.Text = ""; txtEName.Text = "";
            cmbLeaveType.SelectedIndex = 0;
            txtEntitle.Text = ""; cmbAccrualMethod.SelectedIndex = 0; cmbAccrualFreq.SelectedIndex = 0;
            txtCarryMax.Text = ""; txtEncashMax.Text = ""; txtMinService.Text = "";
            chkProbation.IsChecked = false; chkEncash.IsChecked = false; chkActive.IsChecked = true;
            txtNotes.Text = "";
            // Clearing the grid selection raises SelectionChanged with no PolicyRow, which
            // DgPolicies_SelectionChanged ignores.
            dgPolicies.SelectedItem = null;
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)   => ClearForm();
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing needs edit permission; a new policy needs add permission.
            if (!(_editId > 0 ? PermissionGate.CanEdit("leaves") : PermissionGate.CanAdd("leaves"))) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // At least one of the two names must be entered; either one alone is enough.
                string an = txtAName.Text.Trim(), en = txtEName.Text.Trim();
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en))
                { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // An edit keeps its code. A new policy gets GetNextCode, which is read just before
                // the insert.
                string code     = _editId > 0 ? _editId.ToString() : GetNextCode().ToString();
                // With the placeholder or no item selected, ltId is 0.
                int    ltId     = cmbLeaveType.SelectedValue is int ltVal ? ltVal : 0;
                // Blank or unparsable numbers become 0. Parsing uses the current culture, while
                // the SQL below formats decimals with InvariantCulture, so a decimal comma is
                // never written into the statement.
                decimal ent     = decimal.TryParse(txtEntitle.Text, out var et) ? et : 0;
                string method   = (cmbAccrualMethod.SelectedValue as string) ?? "";
                string freq     = (cmbAccrualFreq.SelectedValue as string) ?? "";
                decimal cfMax   = decimal.TryParse(txtCarryMax.Text, out var cm) ? cm : 0;
                decimal enMax   = decimal.TryParse(txtEncashMax.Text, out var em) ? em : 0;
                int minS        = int.TryParse(txtMinService.Text, out var ms) ? ms : 0;
                bool probation  = chkProbation.IsChecked == true;
                bool encash     = chkEncash.IsChecked == true;
                bool isActive   = chkActive.IsChecked == true;
                string notes    = txtNotes.Text.Trim();
                // Single quotes are doubled so the text can sit inside N'...' literals; for
                // example O'Neil becomes O''Neil.
                string notesSaf = notes.Replace("'", "''");
                string anSaf    = an.Replace("'", "''");
                string enSaf    = en.Replace("'", "''");

                if (_editId > 0)
                {
                    // The update matches rows by code = _editId. It also stamps the current user
                    // code and the machine name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE leave_policies SET
                            aname=N'{anSaf}', ename=N'{enSaf}', leave_type_id={ltId},
                            annual_entitlement={ent.ToString(CultureInfo.InvariantCulture)}, accrual_method=N'{method}', accrual_frequency=N'{freq}',
                            probation_allowed={(probation ? 1 : 0)}, carry_forward_max={cfMax.ToString(CultureInfo.InvariantCulture)},
                            encashment_allowed={(encash ? 1 : 0)}, encashment_max_days={enMax.ToString(CultureInfo.InvariantCulture)},
                            min_service_months={minS}, is_active={(isActive ? 1 : 0)}, notes=N'{notesSaf}',
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code={_editId}");

                    // Cloud sync — UPDATE
                    if (_syncService != null)
                    {
                        var syncData = BuildSyncData(code, an, en, ltId, ent, method, freq, probation, cfMax, encash, enMax, minS, isActive, notes);
                        // The row Id is read by code after the update, because the sync call is
                        // keyed by row Id. The same anonymous object is passed as both key and
                        // data.
                        int rowId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM leave_policies WHERE code={_editId}");
                        _syncService.TrackUpdate("leave_policies", rowId, syncData, syncData);
                    }
                }
                else
                {
                    // The code is written as an N'' text literal, and the row gets the current
                    // company id, user code and machine name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO leave_policies(
                            code, aname, ename, leave_type_id, annual_entitlement,
                            accrual_method, accrual_frequency, probation_allowed, carry_forward_max,
                            encashment_allowed, encashment_max_days, min_service_months,
                            is_active, notes, company_id, Iding, pc_nm)
                        VALUES(
                            N'{code}', N'{anSaf}', N'{enSaf}', {ltId}, {ent.ToString(CultureInfo.InvariantCulture)},
                            N'{method}', N'{freq}', {(probation ? 1 : 0)}, {cfMax.ToString(CultureInfo.InvariantCulture)},
                            {(encash ? 1 : 0)}, {enMax.ToString(CultureInfo.InvariantCulture)}, {minS},
                            {(isActive ? 1 : 0)}, N'{notesSaf}', {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");

                    // Cloud sync — INSERT
                    if (_syncService != null)
                    {
                        // The new row's Id is taken as the highest Id in the table after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_policies");
                        _syncService.TrackInsert("leave_policies", newId,
                            BuildSyncData(code, an, en, ltId, ent, method, freq, probation, cfMax, encash, enMax, minS, isActive, notes));
                    }
                }

                // Clearing and reloading refreshes the grid, KPIs and _filtered so they show the
                // saved row.
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // Row data for the sync layer.
        private object BuildSyncData(string code, string an, string en, int ltId, decimal ent, string am, string af, bool prob, decimal cfMax, bool enc, decimal enMax, int minS, bool act, string notes)
            => new
            {
                code      = int.TryParse(code, out var parsedCode) ? parsedCode : 0,
                aname     = an,
                ename     = en,
                leave_type_id     = ltId,
                annual_entitlement= ent,
                accrual_method    = am,
                accrual_frequency = af,
                probation_allowed   = prob,
                carry_forward_max   = cfMax,
                encashment_allowed  = enc,
                encashment_max_days = enMax,
                min_service_months  = minS,
                is_active           = act,
                notes               = notes
            };

        /// <summary>
        /// Works only with a selected row and a Yes answer.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgPolicies.SelectedItem is not PolicyRow r) return;
            if (System.Windows.MessageBox.Show(_language == 0 ? $"حذف '{r.policy_name}'؟" : $"Delete '{r.policy_name}'?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
            {
                try
                {
                    // The sync key uses the numeric code, or 0 when the code is not an integer.
                    // The sync row Id comes from the grid row.
                    int delCode = int.TryParse(r.code, out var dc) ? dc : 0;
                    // The delete matches code as text, with quotes doubled.
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_policies WHERE code='{(r.code ?? "").Replace("'", "''")}'");
                    _syncService?.TrackDelete("leave_policies", r.Id, new { code = delCode });
                    ClearForm(); LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help dialog is themed to the current mode and owned by the page's window, so it
            // opens modally over that window.
            var helpWin = new LeavePolicyHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }

        /// <summary>
        /// Only collapses the page; nothing is unloaded.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When the hosting window is a desktop, its CloseCurrentPage is called. Otherwise, if
            // the parent is a ContentControl, its content is cleared. In any other host nothing
            // happens.
            if (Window.GetWindow(this) is desktop dsk) dsk.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and indicator are still updated. ok
        /// chooses between two indicator colors.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Allows digits and a single decimal separator, either '.' or '٫'. Once either separator
        /// is present, typing another of either kind is blocked. char.IsDigit accepts any Unicode
        /// decimal digit, including Arabic-Indic ones, and only the first character of the input is
        /// checked.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (e.Text == "." || e.Text == "٫")
                    e.Handled = tb.Text.Contains('.') || tb.Text.Contains('٫');
                else
                    e.Handled = !char.IsDigit(e.Text[0]);
            }
        }

        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the typed text is checked, and it must be a Unicode
            // digit.
            e.Handled = !char.IsDigit(e.Text[0]);
        }

        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is kept only when it is text that parses as a decimal in the current
            // culture; anything else is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!decimal.TryParse(text, out _)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored so that dialogs opened later from this page are themed the same
            // way.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Brushes are stored under page resource keys and the main grid background is set
                // directly.
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list stops here, before any shared report state is touched.
                if (_filtered.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // Report titles, column settings and data are passed through static App fields.
                // They are reset first so values from an earlier report do not carry into this
                // one.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;

                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Only columns 1 to 6 are printed; the Active column is left out. The loop from 7
                // to 26 gives every other column width 0 and header value -10.
                int totalCols = 7;
                // Headers come from the grid columns, so the printout follows the language set in
                // ApplyLanguage.
                App.rep_cols[1] = ((System.Windows.Controls.DataGridColumn)colCode).Header?.ToString() ?? "";
                App.rep_cols[2] = ((System.Windows.Controls.DataGridColumn)colName).Header?.ToString() ?? "";
                App.rep_cols[3] = ((System.Windows.Controls.DataGridColumn)colType).Header?.ToString() ?? "";
                App.rep_cols[4] = ((System.Windows.Controls.DataGridColumn)colEntitle).Header?.ToString() ?? "";
                App.rep_cols[5] = ((System.Windows.Controls.DataGridColumn)colAccrual).Header?.ToString() ?? "";
                App.rep_cols[6] = ((System.Windows.Controls.DataGridColumn)colEncash).Header?.ToString() ?? "";
                App.rep_cols_w[1] = 1;
                // The policy name column gets 7, the code column gets 1 and the other printed
                // columns get 3 each.
                App.rep_cols_w[2] = 7;
                App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 3;

                for (int i = totalCols; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }

                int count = _filtered.Count;
                // Arrays are one longer than the row count: 4 rows give arrays of 5 with the last
                // slot left null. Only data1 to data6 are filled; the other arrays are allocated
                // empty.
                int total = count + 1;
                App.data1 = new string[total]; App.data2 = new string[total]; App.data3 = new string[total];
                App.data4 = new string[total]; App.data5 = new string[total]; App.data6 = new string[total];
                App.data7 = new string[total]; App.data8 = new string[total]; App.data9 = new string[total];
                App.data10 = new string[total]; App.data11 = new string[total]; App.data12 = new string[total];
                App.data13 = new string[total]; App.data14 = new string[total]; App.data15 = new string[total];
                App.data16 = new string[total]; App.data17 = new string[total]; App.data18 = new string[total];
                App.data19 = new string[total]; App.data20 = new string[total]; App.data21 = new string[total];
                App.data22 = new string[total]; App.data23 = new string[total]; App.data24 = new string[total];
                App.data25 = new string[total]; App.data26 = new string[total];

                App.datasignature1 = new string[total]; App.datasignature2 = new string[total];
                App.datasignature3 = new string[total]; App.datasignature4 = new string[total];
                App.datasignature5 = new string[total]; App.datasignature6 = new string[total];
                App.datasignature7 = new string[total]; App.datasignature8 = new string[total];
                App.datasignature9 = new string[total]; App.datasignature10 = new string[total];
                App.datasignature11 = new string[total]; App.datasignature12 = new string[total];
                App.datasignature13 = new string[total]; App.datasignature14 = new string[total];

                App.datalast1 = new string[total]; App.datalast2 = new string[total];
                App.datalast3 = new string[total]; App.datalast4 = new string[total];
                App.datalast5 = new string[total]; App.datalast6 = new string[total];
                App.datalast7 = new string[total]; App.datalast8 = new string[total];
                App.datalast9 = new string[total]; App.datalast10 = new string[total];
                App.datalast11 = new string[total]; App.datalast12 = new string[total];
                App.datalast13 = new string[total]; App.datalast14 = new string[total];

                App.data_back_color = new System.Drawing.Color[total];
                App.data_Fore_color = new System.Drawing.Color[total];

                // The filtered list is printed, so an active search narrows the printout.
                for (int i = 0; i < count; i++)
                {
                    var r = _filtered[i];
                    App.data1[i] = r.code;
                    App.data2[i] = r.policy_name;
                    App.data3[i] = r.leave_type_name.ToString();
                    App.data4[i] = r.entitlement_display;
                    App.data5[i] = r.accrual_display;
                    App.data6[i] = r.encash_icon;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview opens as a modal dialog, so the status message below appears only
                // after it is closed.
                var previewWin = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWin.ApplyTheme(_isDarkMode);
                previewWin.ShowDialog();

                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Builds a brush from a hex color string; a string that is not a valid color throws.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic also switches the whole page to right-to-left. The column headers set here
            // are the ones later copied into the printed report.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "سياسات الإجازات"; txtPageSubtitle.Text = "إعداد قواعد الاستحقاق والترحيل والصرف";
                lblGridTitle.Text = "قائمة السياسات";
                lblKTotal.Text = "إجمالي السياسات"; lblKActive.Text = "نشطة"; lblKAccrual.Text = "استحقاق تراكمي"; lblKEncash.Text = "قابلة للصرف";
                txtNewBtn.Text = "جديد"; txtDelBtn.Text = "حذف"; txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "مسح";
                lblFormTitle.Text = "📋 بيانات السياسة";
                lblAName.Text = "الاسم بالعربية"; lblEName.Text = "الاسم بالإنجليزية";
                lblLeaveType.Text = "نوع الإجازة"; lblEntitle.Text = "الاستحقاق السنوي (أيام)";
                lblAccrualMethod.Text = "طريقة الاستحقاق"; lblAccrualFreq.Text = "تكرار الاستحقاق";
                lblCarryMax.Text = "أقصى ترحيل (أيام)"; lblEncashMax.Text = "أقصى صرف (أيام)";
                lblMinService.Text = "أدنى خدمة (أشهر)"; lblNotes.Text = "ملاحظات";
                chkProbation.Content = "مسموح بالتجربة"; chkEncash.Content = "قابل للصرف"; chkActive.Content = "نشط";
                colCode.Header = "كود"; colName.Header = "السياسة"; colType.Header = "نوع الإجازة";
                colEntitle.Header = "الاستحقاق"; colAccrual.Header = "التراكم"; colEncash.Header = "صرف"; colActive.Header = "نشط";
                txtSearch.ToolTip = "بحث"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Leave Policies"; txtPageSubtitle.Text = "Configure entitlement, carry-forward & encashment rules";
                lblGridTitle.Text = "Policies List";
                lblKTotal.Text = "Total Policies"; lblKActive.Text = "Active"; lblKAccrual.Text = "Accrual-Based"; lblKEncash.Text = "Encashable";
                txtNewBtn.Text = "New"; txtDelBtn.Text = "Delete"; txtSaveBtn.Text = "Save"; txtClearBtn.Text = "Clear";
                lblFormTitle.Text = "📋 Policy Details";
                lblAName.Text = "Arabic Name"; lblEName.Text = "English Name";
                lblLeaveType.Text = "Leave Type"; lblEntitle.Text = "Annual Entitlement (days)";
                lblAccrualMethod.Text = "Accrual Method"; lblAccrualFreq.Text = "Accrual Frequency";
                lblCarryMax.Text = "Max Carry Forward (days)"; lblEncashMax.Text = "Max Encashment (days)";
                lblMinService.Text = "Min Service (months)"; lblNotes.Text = "Notes";
                chkProbation.Content = "Allowed in Probation"; chkEncash.Content = "Encashable"; chkActive.Content = "Active";
                colCode.Header = "Code"; colName.Header = "Policy"; colType.Header = "Leave Type";
                colEntitle.Header = "Entitlement"; colAccrual.Header = "Accrual"; colEncash.Header = "Encash"; colActive.Header = "Active";
                txtSearch.ToolTip = "Search"; txtStatus.Text = "Ready";
            }
        }
    }
}
