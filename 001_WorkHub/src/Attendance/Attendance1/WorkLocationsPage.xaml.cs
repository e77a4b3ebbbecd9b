using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>Work locations (work_locations): names, address, map link, coordinates, the geofence
    /// radius for mobile check-in, the project the site belongs to. A site whose geofence overlaps a
    /// site of another project is flagged. Enter saves and moves on; Delete removes the row.</summary>
    public partial class WorkLocationsPage : UserControl, IThemeable
    {
        private const string TABLE_NAME = "work_locations";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        private readonly ObservableCollection<WorkLocationItem> _items = new ObservableCollection<WorkLocationItem>();
        private readonly List<ProjectOption> _projects = new List<ProjectOption>();

        public WorkLocationsPage()
        {
            InitializeComponent();
            DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is WorkLocationItem item) DeleteItem(item); });

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Without access the constructor stops here, so no data is loaded and the grid stays
            // unbound.
            if (!PermissionGate.RequireAccess(this, "attendance", true)) return;
            // If the sync service cannot be created, it stays null and saves and deletes skip
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadProjects();
            LoadData();
            dgItems.ItemsSource = _items;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");
        }

        private void LoadProjects()
        {
            _projects.Clear();
            // The empty-code option comes first so a site can be left without a project.
            _projects.Add(new ProjectOption { Code = "", Display = _language == 0 ? "— بدون مشروع —" : "— No project —" });
            try
            {
                string nm = _language == 0 ? "aname" : "ename";
                // The English name falls back to the Arabic one when it is empty. An is_deleted of
                // NULL counts as not deleted.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL(NULLIF({nm}, ''), aname) AS nm FROM projects
                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY code").Rows)
                {
                    string code = r["code"]?.ToString() ?? "";
                    _projects.Add(new ProjectOption { Code = code, Display = code + " — " + r["nm"] });
                }
            }
            catch { }
            colProject.ItemsSource = _projects;
        }

        private void LoadData()
        {
            _items.Clear();
            try
            {
                // NULL radius loads as 200 and NULL active loads as 1. A NULL project loads as an
                // empty string, because later code reads ProjectCode.Length.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT code, aname, ename, address, map_link, latitude, longitude,
                        ISNULL(geofence_radius, 200) AS radius, ISNULL(is_active, 1) AS active, ISNULL(project_code, '') AS project_code
                        FROM {TABLE_NAME} ORDER BY code").Rows)
                {
                    _items.Add(new WorkLocationItem
                    {
                        Code = Convert.ToInt32(r["code"]),
                        ArabicName = r["aname"]?.ToString() ?? "",
                        EnglishName = r["ename"]?.ToString() ?? "",
                        Address = r["address"]?.ToString() ?? "",
                        MapLink = r["map_link"]?.ToString() ?? "",
                        Latitude = r["latitude"] == DBNull.Value ? 0 : Convert.ToDouble(r["latitude"]),
                        Longitude = r["longitude"] == DBNull.Value ? 0 : Convert.ToDouble(r["longitude"]),
                        GeofenceRadius = Convert.ToInt32(r["radius"]),
                        IsActive = Convert.ToBoolean(r["active"]),
                        ProjectCode = r["project_code"]?.ToString() ?? ""
                    });
                }
                // Overlaps are computed before the blank row is added. The blank row has no
                // coordinates, so it could never be flagged anyway.
                ComputeOverlaps();
                AddEmptyRow();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void AddEmptyRow() => _items.Add(new WorkLocationItem { Code = GetNextCode() });

        private int GetNextCode()
        {
            int db = 0;
            try { db = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code), 0) FROM {TABLE_NAME}"); } catch { }
            // Takes the larger of the database maximum and the grid maximum, so a code already in
            // the grid is not handed out again. With a database maximum of 12 and a grid maximum
            // of 13, the result is 14. If the query fails, only the grid is used.
            return Math.Max(db, _items.Count == 0 ? 0 : _items.Max(x => x.Code)) + 1;
        }

        /// <summary>
        /// A latitude and longitude of 0,0 means "no coordinates". A site exactly at 0,0 therefore
        /// counts as unset.
        /// </summary>
        private static bool HasCoords(WorkLocationItem w) => w.Latitude != 0 || w.Longitude != 0;

        /// <summary>Metres between two points (haversine).</summary>
        private static double Distance(WorkLocationItem a, WorkLocationItem b)
        {
            // Mean Earth radius in metres. Two points 0.001° of latitude apart give 6371000 ×
            // 0.001 × π/180 ≈ 111 m.
            const double R = 6371000;
            double dLat = (b.Latitude - a.Latitude) * Math.PI / 180, dLng = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(a.Latitude * Math.PI / 180) * Math.Cos(b.Latitude * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * R * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>Active sites whose geofences overlap an active site of another project.</summary>
        private void ComputeOverlaps()
        {
            foreach (var a in _items)
            {
                // Each pair is tested from both sides, so both sites of an overlapping pair are
                // flagged. Two sites overlap when their centres are closer than the sum of their
                // radii. With radii 200 and 150, centres 300 m apart overlap (300 < 350), while
                // centres exactly 350 m apart do not. Project codes are compared ignoring case. A
                // site with no project, no coordinates, or set inactive is never flagged.
                var hits = _items.Where(b => b != a && a.IsActive && b.IsActive && HasCoords(a) && HasCoords(b)
                                             && a.ProjectCode.Length > 0 && b.ProjectCode.Length > 0
                                             && !string.Equals(a.ProjectCode, b.ProjectCode, StringComparison.OrdinalIgnoreCase)
                                             && Distance(a, b) < a.GeofenceRadius + b.GeofenceRadius).ToList();
                a.OverlapsOtherProject = hits.Count > 0;
                a.Overlap = hits.Count == 0 ? "" : "⚠ " + string.Join(", ", hits.Select(h =>
                    (_language == 0 ? h.ArabicName : h.EnglishName) + " (" + h.ProjectCode + ")"));
            }
        }

        private object BuildSync(WorkLocationItem i) => new
        {
            code = i.Code, aname = i.ArabicName, ename = i.EnglishName, address = i.Address, map_link = i.MapLink,
            latitude = i.Latitude, longitude = i.Longitude, geofence_radius = i.GeofenceRadius, is_active = i.IsActive,
            project_code = i.ProjectCode.Length > 0 ? i.ProjectCode : null
        };

        private void SaveItem(WorkLocationItem item)
        {
            // A row with no name in either language is never saved, so the blank entry row stays
            // out of the database.
            if (string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName)) return;
            try
            {
                // The link is read only when no coordinates are set. Coordinates already present
                // are not replaced when the link changes.
                if (!HasCoords(item) && item.MapLink.Length > 0)
                {
                    var (lat, lng) = ExcelImportHelper.CoordsFromLink(item.MapLink);
                    if (lat.HasValue && lng.HasValue) { item.Latitude = (double)lat.Value; item.Longitude = (double)lng.Value; }
                }
                // A radius of zero or less becomes 200, the same default used when loading a NULL
                // radius.
                if (item.GeofenceRadius <= 0) item.GeofenceRadius = 200;
                bool exists = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE code = {item.Code}") > 0;
                string S(string v) => DatabaseHelper.SafeString(v ?? "");
                // An empty project is stored as NULL, matching the null sent to the sync service.
                string proj = item.ProjectCode.Length > 0 ? $"N'{S(item.ProjectCode)}'" : "NULL";
                // Invariant culture always gives '.' as the decimal separator. A culture that
                // writes 24,5 would break the SQL statement.
                string lat1 = item.Latitude.ToString(Inv), lng1 = item.Longitude.ToString(Inv);
                if (exists)
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET aname = N'{S(item.ArabicName)}', ename = N'{S(item.EnglishName)}',
                        address = N'{S(item.Address)}', map_link = N'{S(item.MapLink)}', latitude = {lat1}, longitude = {lng1},
                        geofence_radius = {item.GeofenceRadius}, is_active = {(item.IsActive ? 1 : 0)}, project_code = {proj},
                        Iding = {App.UserCode}, pc_nm = N'{S(Environment.MachineName)}' WHERE code = {item.Code}");
                else
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, address, map_link, latitude, longitude, geofence_radius, is_active, project_code, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({item.Code}, N'{S(item.ArabicName)}', N'{S(item.EnglishName)}', N'{S(item.Address)}', N'{S(item.MapLink)}', {lat1}, {lng1},
                                {item.GeofenceRadius}, {(item.IsActive ? 1 : 0)}, {proj}, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
                if (_syncService != null)
                {
                    if (exists) _syncService.TrackUpdate(TABLE_NAME, item.Code, new { code = item.Code }, BuildSync(item));
                    else _syncService.TrackInsert(TABLE_NAME, item.Code, BuildSync(item));
                }
                // Overlaps are recomputed for every site, because editing one site can flag or
                // clear others.
                ComputeOverlaps();
                UpdateRecordsCount();
                // The save has succeeded, but the status shows as not ok while the site overlaps
                // another project.
                UpdateStatus(item.OverlapsOtherProject
                    ? (_language == 0 ? "تم الحفظ — ⚠ النطاق يتداخل مع موقع لمشروع آخر" : "Saved — ⚠ the geofence overlaps another project's site")
                    : (_language == 0 ? "تم الحفظ بنجاح" : "Saved successfully"), !item.OverlapsOtherProject);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DeleteItem(WorkLocationItem item)
        {
            // The permission check is made here because both the delete column and the Delete key
            // call this method.
            if (item == null || !PermissionGate.CanEdit("attendance")) return;
            try
            {
                // A row that was never saved is only removed from the grid. At least one blank row
                // is kept.
                if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE code = {item.Code}") == 0)
                { _items.Remove(item); if (_items.Count == 0) AddEmptyRow(); return; }
                // A location that employees point to through work_location_id cannot be deleted.
                // Deactivating it is the way out.
                int used = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM employees WHERE work_location_id = {item.Code}");
                if (used > 0)
                {
                    msgs.Show(_language == 0 ? $"لا يمكن حذف الموقع — مرتبط بـ {used} موظف. يمكنك إلغاء تفعيله بدلاً من ذلك."
                                             : $"The location cannot be deleted — {used} employee(s) use it. Deactivate it instead.");
                    return;
                }
                if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا الموقع؟" : "Do you want to delete this location?")) return;
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = {item.Code}");
                _syncService?.TrackDelete(TABLE_NAME, item.Code, new { code = item.Code });
                // Reloading rebuilds the overlap flags, the trailing blank row and the count.
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== EVENTS ====================

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }

        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // Without permission the commit is cancelled. Cancelled edits need no save.
            if (e.EditAction == DataGridEditAction.Commit && !PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction != DataGridEditAction.Commit) return;
            // The save is queued at Background priority so it runs after the edit has been written
            // into the item. Saving straight away would store the value from before the edit.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Row.Item is not WorkLocationItem item) return;
                // An empty English name is filled from the Arabic one, so English displays have a
                // name to show.
                if (!string.IsNullOrWhiteSpace(item.ArabicName) && string.IsNullOrWhiteSpace(item.EnglishName))
                    item.EnglishName = item.ArabicName;
                SaveItem(item);
                // A new blank row is added only once the last row has a name, so there is always
                // exactly one entry row at the end.
                if (_items.IndexOf(item) == _items.Count - 1 && !string.IsNullOrWhiteSpace(item.ArabicName + item.EnglishName))
                    AddEmptyRow();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private int FirstEditableColumn(int after = -1)
        {
            for (int i = after + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible && dgItems.Columns[i] != colOverlap) return i;
            return -1;
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Inside a TextBox, Delete edits the text instead of removing the row.
            if (e.Key == Key.Delete && e.OriginalSource is not TextBox)
            {
                if (dgItems.CurrentItem is WorkLocationItem w) DeleteItem(w);
                e.Handled = true;
                return;
            }
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            var cell = dgItems.CurrentCell;
            if (cell.Column == null) return;
            // The cell is committed, then the row, so CellEditEnding queues the save before the
            // focus moves.
            dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
            dgItems.CommitEdit(DataGridEditingUnit.Row, true);

            int row = dgItems.Items.IndexOf(dgItems.CurrentItem);
            int next = FirstEditableColumn(dgItems.Columns.IndexOf(cell.Column));
            // Past the last editable column, focus wraps to the first editable column of the next
            // row. On the last row it stays where it is.
            if (next < 0) { row++; next = FirstEditableColumn(); }
            if (row < 0 || row >= dgItems.Items.Count || next < 0) return;
            dgItems.SelectedIndex = row;
            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[row], dgItems.Columns[next]);
            dgItems.ScrollIntoView(dgItems.Items[row]);
            // BeginEdit is deferred until the new current cell has been applied.
            Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e)
        {
            string q = (txtSearch.Text ?? "").Trim().ToLowerInvariant();
            // Rows with no name always pass the filter, so the entry row stays visible while
            // searching.
            CollectionViewSource.GetDefaultView(_items).Filter = q.Length == 0 ? null : o =>
                o is WorkLocationItem w && ((w.ArabicName + " " + w.EnglishName + " " + w.Address + " " + w.ProjectCode + " " + w.Code).ToLowerInvariant().Contains(q)
                                            || string.IsNullOrWhiteSpace(w.ArabicName + w.EnglishName));
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            if (_items.Count == 0) AddEmptyRow();
            var last = _items[_items.Count - 1];
            int col = FirstEditableColumn();
            dgItems.SelectedItem = last;
            dgItems.ScrollIntoView(last);
            dgItems.Focus();
            if (col >= 0) dgItems.CurrentCell = new DataGridCellInfo(last, dgItems.Columns[col]);
            Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadProjects(); LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var helpWindow = new Work_Hub.Windows.WorkLocationsHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// The page is only collapsed, so its grid and state are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mainWindow) mainWindow.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateRecordsCount()
        {
            // Only named rows are counted, so the blank entry row is excluded.
            int count = _items.Count(x => !string.IsNullOrWhiteSpace(x.ArabicName + x.EnglishName));
            txtRecordsCount.Text = _language == 0 ? $"{count} موقع" : $"{count} locations";
        }

        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["GridEditBrush"] = TB("#FFFFFF");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["GridEditBrush"] = TB("#1E293B");
            }
            // The rows are rebuilt so they pick up the new brushes.
            dgItems.Items.Refresh();
        }

        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "مواقع العمل" : "Work Locations";
            txtPageSubtitle.Text = ar ? "مواقع العمل والنطاق الجغرافي لتسجيل الحضور من الجوال" : "Work sites and the geofence for mobile check-in";
            lblGridTitle.Text = ar ? "قائمة مواقع العمل" : "Work Locations List";
            txtSearch.ToolTip = ar ? "بحث بالاسم أو العنوان أو المشروع" : "Search by name, address or project";
            txtNewBtn.Text = ar ? "جديد" : "New";
            txtRefreshBtn.Text = ar ? "تحديث" : "Refresh";
            txtStatus.Text = ar ? "جاهز" : "Ready";
            txtHint.Text = ar ? "💡 Enter = حفظ والانتقال · Delete = حذف السطر · الصق رابط خرائط جوجل لتُقرأ الإحداثيات منه"
                              : "💡 Enter = save and move on · Delete = delete row · paste a Google Maps link to read its coordinates";
            colCode.Header = ar ? "الكود" : "Code";
            colArabicName.Header = ar ? "الاسم العربي" : "Arabic Name";
            colEnglishName.Header = ar ? "الاسم الإنجليزي" : "English Name";
            colAddress.Header = ar ? "العنوان" : "Address";
            colMapLink.Header = ar ? "رابط الخريطة" : "Map Link";
            colLatitude.Header = ar ? "خط العرض" : "Latitude";
            colLongitude.Header = ar ? "خط الطول" : "Longitude";
            colRadius.Header = ar ? "النطاق (م)" : "Radius (m)";
            colProject.Header = ar ? "المشروع" : "Project";
            colActive.Header = ar ? "نشط" : "Active";
            colOverlap.Header = ar ? "تداخل مع مشروع آخر" : "Overlaps another project";
        }
    }
}
