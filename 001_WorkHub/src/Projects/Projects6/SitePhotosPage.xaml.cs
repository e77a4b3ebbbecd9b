/*
 * Keeps an archive of site photo records in the site_photos table, with a filtered grid, a summary
 * strip of counts, and an edit form. The constructor fills the project and engineer pick lists,
 * loads rows from the last 30 days into an observable collection bound to the grid, and clears the
 * form. Picking a row copies it into the form and sets _editId, which decides whether Save runs an
 * UPDATE or an INSERT and which row Delete marks. After every successful write the change is
 * passed to SyncService when one exists, then the list reloads and the form resets. Browse uploads
 * an image and fills the path fields; Open shows a local file directly or a storage file through a
 * decrypting cache; Print copies the loaded rows into App-level report arrays for the preview
 * window.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects6
{
    // ===================== الصورة الموقعية (PH) =====================
    // جداول من مصدر واحد: تسجيل → site_photos (أرشيف مصوّر).
    public partial class SitePhotosPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Used in every query and every sync tracking call, so renaming it changes both the
        /// database target and the table name recorded for sync.
        /// </summary>
        private const string TABLE_NAME="site_photos"; // جدول الصورة الموقعية (PH).
        /// <summary>
        /// Feature key passed to PermissionGate and FeatureGate for every access, add, edit and
        /// delete check on this page.
        /// </summary>
        private const string FEATURE = "site_management";
        /// <summary>
        /// 0 selects Arabic text and the Arabic name columns in queries; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to dgData once in the constructor; LoadData clears and refills this same instance
        /// so the binding stays in place.
        /// </summary>
        private readonly ObservableCollection<SitePhotoItem> _items = new ObservableCollection<SitePhotoItem>();
        /// <summary>
        /// Empty means the form holds a new record. Otherwise it holds the selected row's code, not
        /// its numeric Id, and Save and Delete use that code in their WHERE clauses.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; every tracking call checks
        /// for null, so saving still works without sync.
        /// </summary>
        private SyncService _syncService;

        public SitePhotosPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, leaving the combos empty and
            // the grid unbound.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // الأزرار تُخفى قبل العرض لا بعده — وإلا ترى ثم تُخفى كأنها تتطفّر.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language=App.Language; _isDarkMode=App.IsDarkMode;
            // Passes the language to SitePhotoItem before LoadData creates any items.
            SitePhotoItem.SetLanguage(_language);
            // Any failure creating the sync service is swallowed, and _syncService stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService=new SyncService(App.dbConns); } catch { }
            // LoadCombos must run before LoadData, because LoadData reads
            // cmbFilterProject.SelectedValue, which LoadCombos sets to the empty-key All entry, so
            // the first load is not filtered by project.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource=_items;
            // The date boxes are set before LoadData, so the first load covers the 30 days up to
            // and including today.
            dpFrom.Text=DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text=DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Called with null arguments because the handler never reads them; it leaves the form
            // in new-record state.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Chooses the name column by language; ISNULL falls back to ename when the chosen name
            // is null.
            string n=_language==0?"aname":"ename";
            try
            {
                var dt=DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({n},ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var list=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>>();
                // Each entry's key is the trimmed project code and its display text is "code -
                // name", for example "P-01 - Tower A".
                foreach(DataRow row in dt.Rows) list.Add(new System.Collections.Generic.KeyValuePair<string,string>(row["code"]?.ToString()?.Trim()??"", row["code"]?.ToString()?.Trim()+" - "+row["pname"]?.ToString()?.Trim()));
                // cmbProject gets its own list with no All entry, so a record can only be saved
                // against a real project.
                cmbProject.ItemsSource=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>>(list);
                cmbProject.DisplayMemberPath="Value"; cmbProject.SelectedValuePath="Key";
                // The filter list starts with an empty-key All entry; LoadData treats an empty key
                // as no project filter.
                var f=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>>{ new System.Collections.Generic.KeyValuePair<string,string>("", _language==0?"— الكل —":"— All —") };
                f.AddRange(list);
                cmbFilterProject.ItemsSource=f; cmbFilterProject.DisplayMemberPath="Value"; cmbFilterProject.SelectedValuePath="Key";
                cmbFilterProject.SelectedIndex=0;
            }
            catch { }
            // مهندسو المشروع — جدول project_engineers مرتبط بالموظفين
            try
            {
                string en=_language==0?"full_name_ar":"full_name_en";
                // Codes are trimmed on both sides of the join so padded values still match. Only
                // active, non-deleted engineer rows joined to active employees are listed, and
                // they are not limited to any one project.
                var ed=DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{en}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // A leading empty-key None entry lets a photo be saved with an empty
                // engineer_code.
                var list=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>>{ new System.Collections.Generic.KeyValuePair<string,string>("", _language==0?"— بدون —":"— None —") };
                foreach(DataRow row in ed.Rows) list.Add(new System.Collections.Generic.KeyValuePair<string,string>(row["emp_code"]?.ToString()?.Trim()??"", row["emp_code"]?.ToString()?.Trim()+" - "+row["ename"]?.ToString()?.Trim()));
                cmbEngineer.ItemsSource=list; cmbEngineer.DisplayMemberPath="Value"; cmbEngineer.SelectedValuePath="Key";
                // Index 0 is the None entry.
                cmbEngineer.SelectedIndex=0;
            }
            catch { }
        }

        /// <summary>
        /// The Load button simply re-runs LoadData with the current filter values.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // Cleared before the try block, so a failed query leaves the grid empty rather than
            // showing stale rows.
            _items.Clear();
            try
            {
                string n=_language==0?"aname":"ename", en=_language==0?"full_name_ar":"full_name_en";
                string proj=cmbFilterProject.SelectedValue?.ToString()?.Trim()??"";
                string where="WHERE h.is_deleted=0";
                // The project condition is added only when a real project is chosen, not the All
                // entry.
                if(!string.IsNullOrEmpty(proj)) where+=$" AND LTRIM(RTRIM(h.project_code)) = N'{DatabaseHelper.SafeString(proj)}'";
                // Unparseable From or To text adds no bound, so an empty box leaves that side of
                // the range open; both bounds are inclusive and written as yyyy-MM-dd.
                if(DateTime.TryParse(dpFrom.Text, out var f)) where+=$" AND h.photo_date >= '{f:yyyy-MM-dd}'";
                if(DateTime.TryParse(dpTo.Text, out var t)) where+=$" AND h.photo_date <= '{t:yyyy-MM-dd}'";
                // LEFT JOINs keep photos whose project or engineer code has no match; the joined
                // names are then null and become empty strings below. Rows come newest date first,
                // then highest Id first.
                var dt=DatabaseHelper.ExecuteQuery($@"
SELECT h.*, ISNULL(p.{n}, p.ename) AS prj_name,
       ISNULL(e.{en}, e.full_name_en) AS eng_name
FROM {TABLE_NAME} h
LEFT JOIN projects p ON LTRIM(RTRIM(h.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(h.engineer_code)) = LTRIM(RTRIM(e.emp_code))
{where} ORDER BY h.photo_date DESC, h.Id DESC");
                foreach(DataRow r in dt.Rows)
                {
                    // A null photo_date maps to a null PhotoDate and null coordinates map to 0;
                    // every text column is trimmed, and null becomes an empty string.
                    _items.Add(new SitePhotoItem {
                        DbId=Convert.ToInt32(r["Id"]), Code=r["code"]?.ToString()?.Trim()??"",
                        PhotoDate=r["photo_date"]!=DBNull.Value?Convert.ToDateTime(r["photo_date"]):(DateTime?)null,
                        ProjectCode=r["project_code"]?.ToString()?.Trim()??"", ProjectName=r["prj_name"]?.ToString()?.Trim()??"",
                        ActivityCode=r["activity_code"]?.ToString()?.Trim()??"", ItemDesc=r["item_desc"]?.ToString()?.Trim()??"",
                        Location=r["location"]?.ToString()?.Trim()??"", Description=r["description"]?.ToString()?.Trim()??"",
                        FileName=r["file_name"]?.ToString()?.Trim()??"", FilePath=r["file_path"]?.ToString()?.Trim()??"",
                        BlobUrl=r["blob_url"]?.ToString()?.Trim()??"",
                        EngineerCode=r["engineer_code"]?.ToString()?.Trim()??"", EngineerName=r["eng_name"]?.ToString()?.Trim()??"",
                        Latitude=r["latitude"]!=DBNull.Value?Convert.ToDecimal(r["latitude"]):0, Longitude=r["longitude"]!=DBNull.Value?Convert.ToDecimal(r["longitude"]):0,
                        Notes=r["notes"]?.ToString()?.Trim()??""
                    });
                }
                // The summary is computed from the loaded, filtered rows, not from the whole
                // table.
                UpdateDashboard();
                txtRecordsCount.Text=_language==0?$"{_items.Count} صورة":$"{_items.Count} photos";
            }
            catch(Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtCount.Text=_items.Count.ToString();
            // Counts rows dated in the current calendar month and year. A row from last month that
            // falls inside the filter range is not counted, and rows with no date are never
            // counted.
            txtMonth.Text=_items.Count(x=>x.PhotoDate.HasValue && x.PhotoDate.Value.Year==DateTime.Today.Year && x.PhotoDate.Value.Month==DateTime.Today.Month).ToString();
            // Counts the items whose HasGps property is true.
            txtGps.Text=_items.Count(x=>x.HasGps).ToString();
            // Counts distinct non-blank project codes; photos for P1, P1 and P2 give 2.
            txtProjects.Text=_items.Where(x=>!string.IsNullOrWhiteSpace(x.ProjectCode)).Select(x=>x.ProjectCode).Distinct().Count().ToString();
            // A photo counts as linked when its activity code is not blank.
            txtLinked.Text=_items.Count(x=>!string.IsNullOrWhiteSpace(x.ActivityCode)).ToString();
        }

        /// <summary>
        /// Tries the invariant culture first with NumberStyles.Any, so "24.7136" parses with a dot
        /// under any UI culture, then tries the current culture; text that fails both, such as
        /// "abc", gives 0.
        /// </summary>
        private static decimal Num(string t)
        {
            if(decimal.TryParse((t??"").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v)) return v;
            if(decimal.TryParse((t??"").Trim(), out v)) return v;
            return 0m;
        }
        /// <summary>
        /// Integer parse of trimmed text, returning 0 for null or invalid input.
        /// </summary>
        private static int NumI(string t) => int.TryParse((t??"").Trim(), out var v)?v:0;
        /// <summary>
        /// Always writes a dot decimal separator, so 24.5 becomes "24.5" in SQL even under a comma
        /// culture.
        /// </summary>
        private static string Inv(decimal v)=>v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit=!string.IsNullOrEmpty(_editId);
            // Editing an existing record needs edit permission; creating one needs add permission.
            if(isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The FeatureGate action check applies only to new records, and its out message is
            // shown as is.
            if(!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string __qmsg)) { msgs.Show(__qmsg); return; }
            try
            {
                string proj=cmbProject.SelectedValue?.ToString()?.Trim()??"";
                // The project is the only field required; every other field may be blank.
                if(string.IsNullOrEmpty(proj)) { msgs.Show(_language==0?"يرجى اختيار المشروع":"Select a project"); return; }
                string eng=cmbEngineer.SelectedValue?.ToString()?.Trim()??"";
                decimal lat=Num(txtLat.Text), lng=Num(txtLng.Text);
                // Values placed inside the N'' SQL literals go through SafeString first; the sync
                // payloads below use the trimmed text without it.
                string ac=DatabaseHelper.SafeString(txtActivity.Text?.Trim() ?? "");
                string it=DatabaseHelper.SafeString(txtItem.Text?.Trim() ?? "");
                string lo=DatabaseHelper.SafeString(txtLocation.Text?.Trim() ?? "");
                string dsc=DatabaseHelper.SafeString(txtDescription.Text?.Trim() ?? "");
                string fn=DatabaseHelper.SafeString(txtFileName.Text?.Trim() ?? "");
                string fp=DatabaseHelper.SafeString(txtFilePath.Text?.Trim() ?? "");
                string notes=DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // An unparseable photo date becomes an unquoted SQL NULL; a valid one becomes a
                // quoted yyyy-MM-dd literal.
                string sqlDate=DateTime.TryParse(dpPhotoDate.Text, out var pd)?$"'{pd:yyyy-MM-dd}'":"NULL";

                if(isEdit)
                {
                    // Updates by code, not Id, and stamps modified_by and modified_date; blob_url
                    // is left unchanged.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET photo_date={sqlDate}, project_code=N'{DatabaseHelper.SafeString(proj)}',
                        activity_code=N'{ac}', item_desc=N'{it}', location=N'{lo}', description=N'{dsc}',
                        file_name=N'{fn}', file_path=N'{fp}',
                        engineer_code=N'{DatabaseHelper.SafeString(eng)}', latitude={Inv(lat)}, longitude={Inv(lng)}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Records the update for sync as a snapshot keyed by code, built from the
                    // form's trimmed values; photo_date is not part of the snapshot.
                    if(_syncService!=null) _syncService.TrackUpdate(TABLE_NAME, 0,
                        new { code=_editId, project_code=proj, activity_code=txtActivity.Text?.Trim() ?? "", item_desc=txtItem.Text?.Trim() ?? "", location=txtLocation.Text?.Trim() ?? "", description=txtDescription.Text?.Trim() ?? "", file_name=txtFileName.Text?.Trim() ?? "", file_path=txtFilePath.Text?.Trim() ?? "", engineer_code=eng, latitude=lat, longitude=lng, notes=txtNotes.Text?.Trim() ?? "" },
                        new { code=_editId, project_code=proj, activity_code=txtActivity.Text?.Trim() ?? "", item_desc=txtItem.Text?.Trim() ?? "", location=txtLocation.Text?.Trim() ?? "", description=txtDescription.Text?.Trim() ?? "", file_name=txtFileName.Text?.Trim() ?? "", file_path=txtFilePath.Text?.Trim() ?? "", engineer_code=eng, latitude=lat, longitude=lng, notes=txtNotes.Text?.Trim() ?? "" });
                    UpdateStatus(_language==0?"✅ تم التحديث":"✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the prefix PH- and 4 together with an INSERT
                    // whose @code parameter it fills, and returns the code it used. New rows start
                    // with an empty blob_url, is_deleted 0, the current company and user, and the
                    // machine name in pc_nm.
                    string newCode=DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PH-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, photo_date, project_code, activity_code, item_desc, location, description, file_name, file_path,
                         blob_url, engineer_code, latitude, longitude, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {sqlDate}, N'{DatabaseHelper.SafeString(proj)}', N'{ac}', N'{it}', N'{lo}', N'{dsc}', N'{fn}', N'{fp}',
                         N'', N'{DatabaseHelper.SafeString(eng)}', {Inv(lat)}, {Inv(lng)}, N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The insert snapshot uses the generated code and marks the row as not
                    // deleted.
                    if(_syncService!=null) _syncService.TrackInsert(TABLE_NAME, 0,
                        new { code=newCode, project_code=proj, activity_code=txtActivity.Text?.Trim() ?? "", item_desc=txtItem.Text?.Trim() ?? "", location=txtLocation.Text?.Trim() ?? "", description=txtDescription.Text?.Trim() ?? "", file_name=txtFileName.Text?.Trim() ?? "", file_path=txtFilePath.Text?.Trim() ?? "", engineer_code=eng, latitude=lat, longitude=lng, notes=txtNotes.Text?.Trim() ?? "", is_deleted=false });
                    UpdateStatus(_language==0?"✅ تم الحفظ: "+newCode:"✅ Saved: "+newCode, true);
                }
                // Reloads so the grid shows the saved row, with the generated code for inserts,
                // then clears the form so the next Save inserts.
                LoadData(); BtnNew_Click(null, null);
            }
            catch(Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId makes the next Save an insert; the code box shows a placeholder
            // until the INSERT generates a code.
            _editId=""; txtCode.Text=_language==0?"(تلقائي)":"(Auto)";
            // No project is preselected, so Save will not go through until one is chosen.
            cmbProject.SelectedIndex=-1;
            // The guard covers an empty engineer list left by a failed LoadCombos.
            if(cmbEngineer.Items.Count>0) cmbEngineer.SelectedIndex=0;
            txtActivity.Text=""; txtItem.Text=""; txtLocation.Text=""; txtDescription.Text="";
            txtFileName.Text=""; txtFilePath.Text=""; txtNotes.Text="";
            // Coordinates reset to "0", which Num reads back as 0.
            txtLat.Text="0"; txtLng.Text="0";
            // Defaults the photo date to today.
            dpPhotoDate.Text=DateTime.Today.ToString("yyyy-MM-dd");
            cmbProject.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no record selected there is nothing to delete, so the button does nothing.
            if(_editId=="") return;
            if(!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The user must confirm before anything is changed.
            if(!msk_ask.Show(_language==0?"هل تريد حذف هذه الصورة؟":"Delete this photo?")) return;
            try
            {
                // A soft delete: the row stays in the table with is_deleted=1, and LoadData's
                // is_deleted=0 condition hides it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // Sync records the delete as an update that sets is_deleted to true.
                if(_syncService!=null) _syncService.TrackUpdate(TABLE_NAME, 0,
                    new { code=_editId, is_deleted=true }, new { code=_editId, is_deleted=true });
                UpdateStatus(_language==0?"✅ تم الحذف":"✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch(Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected item into the form. A null selection, which happens when LoadData
        /// clears the list, leaves the form and _editId unchanged.
        /// </summary>
        private void DgData_SelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var it = dgData.SelectedItem as SitePhotoItem;
            if (it != null)
            {
                _editId = it.Code;
                txtCode.Text = it.Code;
                // SelectedValue matches on the Key code; a code missing from the list leaves the
                // combo empty, and Save then asks for a project.
                cmbProject.SelectedValue = it.ProjectCode;
                cmbEngineer.SelectedValue = it.EngineerCode;
                txtActivity.Text = it.ActivityCode;
                txtItem.Text = it.ItemDesc;
                txtLocation.Text = it.Location;
                txtDescription.Text = it.Description;
                txtFileName.Text = it.FileName;
                txtFilePath.Text = it.FilePath;
                // Six decimals in the invariant culture: 24.7136 shows as "24.713600", which Num
                // parses back on its first, invariant attempt.
                txtLat.Text = it.Latitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
                txtLng.Text = it.Longitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
                txtNotes.Text = it.Notes;
                // A missing date gives empty text, which Save turns into SQL NULL.
                dpPhotoDate.Text = it.PhotoDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        /// <summary>
        /// An async void event handler; every exception is caught inside, so none escapes to the
        /// dispatcher.
        /// </summary>
        private async void BtnBrowse_Click(object s, RoutedEventArgs e)
        {
            // Returns with no upload when ReadOnlyUi reports the page as blocked.
            if (Helpers.ReadOnlyUi.Blocked(this)) return;
            // يرفع الصورة فعلاً إلى التخزين (FileUploadHelper) بدل المسار المحلي —
            // الصورة الموقعية دليل مادي يوثّق مكان الرفع لحظتها
            try
            {
                // The button is disabled during the upload so it cannot start twice; the finally
                // block enables it again on every path, including cancel and failure.
                btnBrowse.IsEnabled = false;
                UpdateStatus(_language == 0 ? "جارٍ رفع الصورة…" : "Uploading photo…", true);
                // Passes the image filter, the dialog title, the "site_photo" category and the
                // current record code, which is empty for a new record.
                var result = await FileUploadHelper.PickAndUploadAsync(
                    "Images|*.jpg;*.jpeg;*.png;*.bmp|All files|*.*",
                    _language == 0 ? "اختر صورة الموقع" : "Choose the site photo",
                    "site_photo", _editId ?? "");
                // Cancelling only resets the status text and leaves the form as it was.
                if (result.Cancelled) { UpdateStatus(_language == 0 ? "جاهز" : "Ready", true); return; }
                if (!result.Success)
                {
                    // Shows the helper's own error message when there is one, otherwise a generic
                    // failure text.
                    UpdateStatus(result.ErrorMessage ?? (_language == 0 ? "فشل الرفع" : "Upload failed"), false);
                    return;
                }
                // نحفظ مسار السيرفر في file_path (أبقى) واسم الملف كما هو على القرص
                txtFileName.Text = result.OriginalFileName;
                // Only the form fields change here; nothing reaches the database until the user
                // presses Save.
                txtFilePath.Text = result.ServerPath;
                UpdateStatus(_language == 0 ? "✅ تم رفع الصورة — احفظ السجل" : "✅ Photo uploaded — save the record", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnBrowse.IsEnabled = true; }
        }

        private async void BtnOpenPhoto_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var sel = dgData.SelectedItem as SitePhotoItem;
                // The selected grid row's stored path takes priority over the text box, which is
                // used only when no row is selected.
                string path = (sel?.FilePath ?? txtFilePath.Text)?.Trim() ?? "";
                if (string.IsNullOrWhiteSpace(path))
                {
                    Tools.msgs.Show(_language == 0 ? "❌ لا يوجد ملف مرفق" : "❌ No file attached");
                    return;
                }
                // مسار UNC/محلي مباشر: تحقق الوجود وافتح
                if (path.Contains(":\\") || path.StartsWith("\\\\"))
                {
                    // A missing direct path means the file exists only on some other machine, so
                    // the user is asked to attach it again.
                    if (!System.IO.File.Exists(path))
                    {
                        Tools.msgs.Show(_language == 0
                            ? "❌ هذا الملف محفوظ على جهاز آخر ولم يُرفع إلى السيرفر — أعد إرفاقه"
                            : "❌ This file is on another computer and was never uploaded — attach it again");
                        return;
                    }
                    // UseShellExecute opens the file with the program the system associates with
                    // its type.
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
                    return;
                }
                // تشفيري: فك عبر الخدمة إلى ملف مؤقت
                UpdateStatus(_language == 0 ? "جارٍ فتح الصورة…" : "Opening…", true);
                // A new cache and storage service are created on each click; the returned
                // temporary path must exist before it is opened.
                var cache = new Work_Hub.Services.FileCacheService(new Work_Hub.Services.FileStorageService());
                var opened = await cache.GetTempDecryptedPathAsync(path);
                if (string.IsNullOrWhiteSpace(opened) || !System.IO.File.Exists(opened))
                {
                    Tools.msgs.Show(_language == 0 ? "❌ تعذّر تحميل الملف" : "❌ Could not download the file");
                    UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
                    return;
                }
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(opened) { UseShellExecute = true });
                UpdateStatus(_language == 0 ? "✅ تم الفتح" : "✅ Opened", true);
            }
            catch (Exception ex) { Tools.msgs.Show(ex.Message); UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows loaded, no report is built.
                if(_items.Count==0) { UpdateStatus(_language==0?"لا توجد بيانات":"No data", false); return; }
                // The report settings are static App fields shared across the program, so the
                // loops below clear every slot before this report's values go in, and nothing from
                // an earlier report carries over.
                App.rep_hed1=txtPageTitle.Text;
                // The subtitle joins the summary labels and counts, for example "12 photos | This
                // Month: 3 | With GPS: 5 | Projects: 2".
                App.rep_sub_hed1=$"{txtRecordsCount.Text} | {lblMonth.Text}: {txtMonth.Text} | {lblGps.Text}: {txtGps.Text} | {lblProjects.Text}: {txtProjects.Text}";
                App.rep_sub_hed2=""; App.rep_sub_hed3=""; App.rep_sub_hed4="";
                for(int _i=1;_i<=9;_i++) App.rep_cols_w[_i]=0;
                for(int _i=0;_i<=20;_i++) { App.ssrep_cols_w[_i]=0; App.ssrep_cols_h[_i]=-30; App.srep_cols[_i]=""; }
                for(int _i=0;_i<=2;_i++) { App.rep_cols_l[_i]=0; App.rep_cols_wl[_i]=0; App.rep_cols_l2[_i]=0; App.rep_cols_wl2[_i]=0; }
                for(int _i=1;_i<=9;_i++) App.rep_cols_h[_i]=0;
                for(int _i=10;_i<=26;_i++) { App.rep_cols_h[_i]=-10; App.rep_cols_w[_i]=0; }
                App.doc_orin="2";
                // Only columns 1 to 8 get widths; column 9 has width 0 and an empty header.
                App.rep_cols_w[1]=2;
                App.rep_cols_w[2]=3;
                App.rep_cols_w[3]=5;
                App.rep_cols_w[4]=5;
                App.rep_cols_w[5]=4;
                App.rep_cols_w[6]=6;
                App.rep_cols_w[7]=5;
                App.rep_cols_w[8]=4;
                App.rep_cols_w[9]=0;
                // Headers come from the grid columns, so the report uses whatever language
                // ApplyLanguage set.
                App.rep_cols[1]=colCode.Header?.ToString()??"";
                App.rep_cols[2]=colDate.Header?.ToString()??"";
                App.rep_cols[3]=colProject.Header?.ToString()??"";
                App.rep_cols[4]=colItem.Header?.ToString()??"";
                App.rep_cols[5]=colLocation.Header?.ToString()??"";
                App.rep_cols[6]=colDesc.Header?.ToString()??"";
                App.rep_cols[7]=colFile.Header?.ToString()??"";
                App.rep_cols[8]=colEngineer.Header?.ToString()??"";
                App.rep_cols[9]="";
                // Each array is sized one longer than the item count; the loop fills indexes 0
                // through Count-1.
                int n=_items.Count+1;
                App.data1=new string[n]; App.data2=new string[n]; App.data3=new string[n]; App.data4=new string[n]; App.data5=new string[n];
                App.data6=new string[n]; App.data7=new string[n]; App.data8=new string[n]; App.data9=new string[n]; App.data10=new string[n];
                App.data11=new string[n]; App.data12=new string[n]; App.data13=new string[n]; App.data14=new string[n]; App.data15=new string[n];
                App.data16=new string[n]; App.data17=new string[n]; App.data18=new string[n]; App.data19=new string[n]; App.data20=new string[n];
                App.data21=new string[n]; App.data22=new string[n]; App.data23=new string[n]; App.data24=new string[n]; App.data25=new string[n];
                App.data26=new string[n];
                App.datasignature1=new string[n]; App.datasignature2=new string[n]; App.datasignature3=new string[n]; App.datasignature4=new string[n]; App.datasignature5=new string[n];
                App.datasignature6=new string[n]; App.datasignature7=new string[n]; App.datasignature8=new string[n]; App.datasignature9=new string[n]; App.datasignature10=new string[n];
                App.datasignature11=new string[n]; App.datasignature12=new string[n]; App.datasignature13=new string[n]; App.datasignature14=new string[n];
                App.datalast1=new string[n]; App.datalast2=new string[n]; App.datalast3=new string[n]; App.datalast4=new string[n]; App.datalast5=new string[n];
                App.datalast6=new string[n]; App.datalast7=new string[n]; App.datalast8=new string[n]; App.datalast9=new string[n]; App.datalast10=new string[n];
                App.datalast11=new string[n]; App.datalast12=new string[n]; App.datalast13=new string[n]; App.datalast14=new string[n];
                App.data_back_color=new System.Drawing.Color[n]; App.data_Fore_color=new System.Drawing.Color[n];
                // Copies each item's fields into column arrays 1 to 8, in the same order as the
                // headers, and leaves column 9 empty.
                for(int i=0;i<_items.Count;i++)
                {
                    App.data1[i]=_items[i].Code; App.data2[i]=_items[i].PhotoDateDisplay; App.data3[i]=_items[i].ProjectName;
                    App.data4[i]=_items[i].ItemDesc; App.data5[i]=_items[i].Location; App.data6[i]=_items[i].Description;
                    App.data7[i]=_items[i].FileName; App.data8[i]=_items[i].EngineerName; App.data9[i]="";
                }
                App.ReportName=txtPageTitle.Text;
                // Applies the current theme to the preview and shows it modally, so this handler
                // waits until the preview closes.
                var pv=new PrintPreviewWindow("Store_code", txtPageTitle.Text); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch(Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimizing only collapses the page, so the form, the grid and _editId are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility=Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "SitePhotosPage", _language); }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window; otherwise it is
            // removed from its parent ContentControl.
            if(Window.GetWindow(this) is desktop dsk) dsk.CloseCurrentPage();
            else if(Parent is ContentControl cc) cc.Content=null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored, so the status text and the indicator below still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text=msg;
            // The indicator turns green for success and red for failure.
            statusIndicator.Fill=new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok?"#22C55E":"#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode so later code, such as the print preview, uses the current theme.
            _isDarkMode=isDarkMode;
            if(isDarkMode)
            {
                // Sets the page's shared resource brushes for dark mode.
                mainGrid.Background=TB("#0F172A"); Resources["PageBackgroundBrush"]=TB("#0F172A"); Resources["CardBackgroundBrush"]=TB("#1E293B");
                Resources["GridHeaderBrush"]=TB("#334155"); Resources["LabelForegroundBrush"]=TB("#94A3B8"); Resources["ValueForegroundBrush"]=TB("#E2E8F0");
                Resources["GridRowBrush"]=TB("#1E293B"); Resources["GridAltRowBrush"]=TB("#273548"); Resources["GridTextBrush"]=TB("#E2E8F0");
                Resources["InputBackgroundBrush"]=TB("#334155"); Resources["InputBorderBrush"]=TB("#475569");
            }
            else
            {
                // Sets the page's shared resource brushes for light mode.
                mainGrid.Background=TB("#F1F5F9"); Resources["PageBackgroundBrush"]=TB("#F1F5F9"); Resources["CardBackgroundBrush"]=Brushes.White;
                Resources["GridHeaderBrush"]=TB("#475569"); Resources["LabelForegroundBrush"]=TB("#64748B"); Resources["ValueForegroundBrush"]=TB("#1E293B");
                Resources["GridRowBrush"]=Brushes.White; Resources["GridAltRowBrush"]=TB("#F8FAFC"); Resources["GridTextBrush"]=TB("#1E293B");
                Resources["InputBackgroundBrush"]=TB("#F8FAFC"); Resources["InputBorderBrush"]=TB("#CBD5E1");
            }
            // The form card's background is set directly, not through a resource brush.
            cardForm.Background=_isDarkMode?TB("#1E293B"):Brushes.White;
            // Refreshes the grid so existing rows redraw with the new brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a solid brush from a hex color string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if(_language==0)
            {
                // Arabic switches the whole page to right-to-left layout.
                FlowDirection=FlowDirection.RightToLeft;
                txtPageTitle.Text="صور الموقع";
                txtPageSubtitle.Text="أرشيف مصوّر لأعمال الموقع مربوط بالمشروع والنشاط والموقع الجغرافي";
                lblGridTitle.Text="أرشيف الصور"; txtStatus.Text="جاهز";
                lblFilterProject.Text="📁 المشروع:"; lblFrom.Text="📅 من:"; lblTo.Text="📅 إلى:"; txtGenerateBtn.Text="تحميل";
                lblCode.Text="🔢 الصورة:"; lblProject.Text="📁 المشروع *:"; lblPhotoDate.Text="📅 تاريخ الصورة:"; lblEngineer.Text="👨‍💼 المهندس:";
                lblActivity.Text="🔧 النشاط:"; lblItem.Text="📦 البند:"; lblLocation.Text="📍 الموقع:"; lblLat.Text="🌐 خط العرض:"; lblLng.Text="🌐 خط الطول:";
                lblDescription.Text="📝 الوصف:"; lblFileName.Text="🖼️ اسم الملف:"; lblFilePath.Text="🗂️ المسار:"; lblNotes.Text="🗒️ ملاحظات:";
                txtBrowseBtn.Text="استعراض"; txtOpenBtn.Text="فتح الصورة"; txtSaveBtn.Text="حفظ"; txtNewBtn.Text="جديد"; txtDeleteBtn.Text="حذف";
                lblCount.Text="عدد الصور"; lblMonth.Text="صور هذا الشهر"; lblGps.Text="بإحداثيات GPS"; lblProjects.Text="مشاريع"; lblLinked.Text="مرتبطة بنشاط";
                // These grid headers are also what BtnPrint_Click copies into the report column
                // titles.
                colCode.Header="الصورة"; colDate.Header="التاريخ"; colProject.Header="المشروع"; colItem.Header="البند"; colLocation.Header="الموقع";
                colDesc.Header="الوصف"; colFile.Header="اسم الملف"; colEngineer.Header="المهندس";
                txtHint.Text="💡 الصورة الموثّقة بتاريخ وموقع وإحداثيات هي أقوى دليل عند المطالبات والاعتماد";
            }
            else
            {
                FlowDirection=FlowDirection.LeftToRight;
                txtPageTitle.Text="Site Photos";
                txtPageSubtitle.Text="Photo archive of site works linked to project, activity and GPS location";
                lblGridTitle.Text="Photo Archive"; txtStatus.Text="Ready";
                lblFilterProject.Text="📁 Project:"; lblFrom.Text="📅 From:"; lblTo.Text="📅 To:"; txtGenerateBtn.Text="Load";
                lblCode.Text="🔢 Photo:"; lblProject.Text="📁 Project *:"; lblPhotoDate.Text="📅 Photo Date:"; lblEngineer.Text="👨‍💼 Engineer:";
                lblActivity.Text="🔧 Activity:"; lblItem.Text="📦 Item:"; lblLocation.Text="📍 Location:"; lblLat.Text="🌐 Latitude:"; lblLng.Text="🌐 Longitude:";
                lblDescription.Text="📝 Description:"; lblFileName.Text="🖼️ File Name:"; lblFilePath.Text="🗂️ Path:"; lblNotes.Text="🗒️ Notes:";
                txtBrowseBtn.Text="Browse"; txtOpenBtn.Text="Open Photo"; txtSaveBtn.Text="Save"; txtNewBtn.Text="New"; txtDeleteBtn.Text="Delete";
                lblCount.Text="Photos"; lblMonth.Text="This Month"; lblGps.Text="With GPS"; lblProjects.Text="Projects"; lblLinked.Text="Linked to Activity";
                colCode.Header="Photo"; colDate.Header="Date"; colProject.Header="Project"; colItem.Header="Item"; colLocation.Header="Location";
                colDesc.Header="Description"; colFile.Header="File Name"; colEngineer.Header="Engineer";
                txtHint.Text="💡 A photo stamped with date, location and coordinates is the strongest evidence for claims and approvals";
            }
        }
    }
}
