/*
 * Provides a page for maintaining rating scale levels: each has bilingual labels, a numeric scale
 * value, a min/max score band, a color and an active flag. All rows are read into `_allItems`,
 * which `ApplySearch` filters into the list. Selecting a row re-reads it from the database and
 * switches the form into edit mode (`_isEditing` and `_editingCode`). Save then updates that row
 * or inserts a new one, Delete removes it, and `ClearForm` returns to add mode. Every write is
 * reported to the optional `SyncService` and followed by a full reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance1
{
    public partial class RatingScalesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Captured once in the constructor, so a language change made later does not reach this
        /// page until it is recreated.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws; every tracking
        /// call below checks for null and is skipped in that case.
        /// </summary>
        private SyncService? _syncService;
        private List<RatingScaleItem> _allItems = new();
        /// <summary>
        /// When true, Save runs an UPDATE on `_editingCode` and Delete is enabled; when false, Save
        /// inserts a row with a fresh code.
        /// </summary>
        private bool _isEditing;
        private int _editingCode;

        public RatingScalesPage()
        {
            InitializeComponent();
            // If access is denied, the constructor stops here, so no data, language or theme is
            // applied and `_language` keeps its default.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "performance")) return;
            this.Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "performance");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Construction failures are swallowed, so the page still works without change
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
            // `ClearForm` runs after `LoadData` so the page opens in add mode with the default
            // color and no selection.
            ClearForm();
        }

        // ==================== تحميل ====================

        private void LoadData()
        {
            try
            {
                // Ordering by `scale_value` gives the list its display order; `ApplySearch` keeps
                // that order because `Where` preserves sequence.
                var table = DatabaseHelper.ExecuteQuery("SELECT code, scale_value, label_ar, label_en, min_score, max_score, color_code, is_active FROM rating_scales ORDER BY scale_value");
                _allItems.Clear();
                foreach (DataRow row in table.Rows)
                {
                    var ar = row["label_ar"]?.ToString() ?? "";
                    var en = row["label_en"]?.ToString() ?? "";
                    // Accepts both "1" and "True", because a bit column converts to "True"/"False"
                    // while a numeric column gives "1"/"0".
                    bool isAct = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";
                    // Null `code`, `scale_value` and score columns become 0. `DisplayName` prefers
                    // the label in the UI language and falls back to the other one, e.g. an empty
                    // Arabic label with English "Good" shows "Good" in Arabic mode.
                    _allItems.Add(new RatingScaleItem
                    {
                        Code = row["code"] is DBNull ? 0 : Convert.ToInt32(row["code"]),
                        ScaleValue = row["scale_value"] is DBNull ? 0 : Convert.ToInt32(row["scale_value"]),
                        ArLabel = ar, EnLabel = en,
                        MinScore = row["min_score"] is DBNull ? 0 : Convert.ToDecimal(row["min_score"]),
                        MaxScore = row["max_score"] is DBNull ? 0 : Convert.ToDecimal(row["max_score"]),
                        ColorCode = row["color_code"]?.ToString() ?? "#94A3B8",
                        IsActive = isAct,
                        DisplayName = _language == SettingsService.Lang.Arabic
                            ? (string.IsNullOrEmpty(ar) ? en : ar) : (string.IsNullOrEmpty(en) ? ar : en),
                    });
                }
                // Reapplies the current search text, so a reload after save or delete keeps the
                // user's filter.
                ApplySearch();
                UpdateStatus(_language == SettingsService.Lang.Arabic
                    ? $"تم تحميل {_allItems.Count} مقياس" : $"Loaded {_allItems.Count} scales", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplySearch()
        {
            // The search is case-insensitive: both the search text and each label are lowercased,
            // and a match on either the Arabic or the English label is enough.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var filtered = string.IsNullOrEmpty(search) ? _allItems
                : _allItems.Where(i => i.ArLabel.ToLower().Contains(search) || i.EnLabel.ToLower().Contains(search)).ToList();
            // A new collection is assigned on each call; the count text below reflects the
            // filtered number, not the total.
            lstItems.ItemsSource = new ObservableCollection<RatingScaleItem>(filtered);
            txtItemCount.Text = _language == SettingsService.Lang.Arabic ? $"{filtered.Count} مقياس" : $"{filtered.Count} scales";
        }

        // ==================== حفظ ====================
        private static int GetNextCode()
        {
            // The next code is the current maximum plus one, e.g. existing codes 1, 2, 5 give 6.
            // An empty table yields 0+1 = 1, and any query failure also returns 1.
            try { return Convert.ToInt32(DatabaseHelper.ExecuteScalar("SELECT ISNULL(MAX(code), 0) FROM rating_scales")) + 1; }
            catch { return 1; }
        }

        private void LstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also fires when `ClearForm` sets `SelectedItem` to null; the pattern check returns
            // early in that case.
            if (lstItems.SelectedItem is not RatingScaleItem item) return;
            try
            {
                // Re-reads the row by code instead of using the cached item, so the form shows the
                // current database values. If the row no longer exists, the method returns without
                // entering edit mode.
                var table = DatabaseHelper.ExecuteQuery($"SELECT * FROM rating_scales WHERE code = {item.Code}");
                if (table.Rows.Count == 0) return;
                var row = table.Rows[0];
                _isEditing = true; _editingCode = item.Code;
                txtArLabel.Text = row["label_ar"]?.ToString() ?? "";
                txtEnLabel.Text = row["label_en"]?.ToString() ?? "";
                txtScaleValue.Text = row["scale_value"]?.ToString() ?? "";
                txtMinScore.Text = row["min_score"]?.ToString() ?? "";
                txtMaxScore.Text = row["max_score"]?.ToString() ?? "";
                txtColorCode.Text = row["color_code"]?.ToString() ?? "#94A3B8";
                bool isAct = row["is_active"]?.ToString() == "1" || row["is_active"]?.ToString() == "True";
                // Index 0 is the active entry and index 1 the inactive one; `ClearForm` uses the
                // same mapping.
                cmbActive.SelectedIndex = isAct ? 0 : 1;
                UpdatePreview();
                UpdateStatus(_language == SettingsService.Lang.Arabic ? "تم تحميل: " + item.DisplayName : "Loaded: " + item.DisplayName, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs edit permission and adding needs add permission, chosen by the current
            // form mode.
            bool allowed = _isEditing ? PermissionGate.CanEdit("performance") : PermissionGate.CanAdd("performance");
            if (!allowed) { Tools.msgs.Show(_language != SettingsService.Lang.Arabic ? "❌ You don't have permission" : "❌ ليس لديك صلاحية"); return; }

            // Only one of the two labels is required; the scale value must parse as an integer,
            // while the score fields are optional.
            if (string.IsNullOrWhiteSpace(txtArLabel.Text) && string.IsNullOrWhiteSpace(txtEnLabel.Text))
            { UpdateStatus(_language == SettingsService.Lang.Arabic ? "أدخل تسمية المقياس" : "Enter scale label", false); return; }
            if (!int.TryParse(txtScaleValue.Text, out int scaleValue))
            { UpdateStatus(_language == SettingsService.Lang.Arabic ? "أدخل قيمة المقياس (رقم)" : "Enter scale value (number)", false); return; }

            try
            {
                var ar = Safe(txtArLabel.Text);
                var en = Safe(txtEnLabel.Text);
                // An empty or unparsable min or max score silently becomes 0.
                decimal.TryParse(txtMinScore.Text, out decimal minScore);
                decimal.TryParse(txtMaxScore.Text, out decimal maxScore);
                var color = Safe(txtColorCode.Text?.Trim() ?? "#94A3B8");
                // The active value comes from the selected item's `Tag` and is inserted unquoted
                // into the SQL, defaulting to "1" when no tag is present.
                var active = (cmbActive.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1";

                if (_isEditing)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE rating_scales SET
                            scale_value = {scaleValue}, label_ar = N'{ar}', label_en = N'{en}',
                            min_score = {minScore.ToString(CultureInfo.InvariantCulture)}, max_score = {maxScore.ToString(CultureInfo.InvariantCulture)},
                            color_code = N'{color}', is_active = {active}
                        WHERE code = {_editingCode}");

                    if (_syncService != null)
                    {
                        // Sync tracking uses the table's `Id` column, which is looked up by `code`
                        // after the write.
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM rating_scales WHERE code = {_editingCode}");
                        var row = new { Code = _editingCode, ScaleValue = scaleValue, LabelEn = en, LabelAr = ar,
                            MinScore = minScore, MaxScore = maxScore, ColorCode = color, IsActive = active == "1" };
                        // The same object is passed as both the previous and the new state of the
                        // row.
                        _syncService.TrackUpdate("rating_scales", newId, row, row);
                    }

                    UpdateStatus(_language == SettingsService.Lang.Arabic ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The code is computed just before the insert, and the insert sets company,
                    // user and machine columns that an update leaves untouched.
                    int NewCode = GetNextCode();
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO rating_scales
                            (code, scale_value, label_ar, label_en, min_score, max_score,
                             color_code, is_active, company_id, Iding, pc_nm)
                        VALUES
                            ({NewCode}, {scaleValue}, N'{ar}', N'{en}', {minScore.ToString(CultureInfo.InvariantCulture)}, {maxScore.ToString(CultureInfo.InvariantCulture)},
                             N'{color}', {active}, {App.CompanyId}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");

                    if (_syncService != null)
                    {
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM rating_scales WHERE code = {NewCode}");
                        var row = new { Code = NewCode, ScaleValue = scaleValue, LabelEn = en, LabelAr = ar,
                            MinScore = minScore, MaxScore = maxScore, ColorCode = color, IsActive = active == "1" };
                        _syncService.TrackInsert("rating_scales", newId, row);
                    }

                    UpdateStatus(_language == SettingsService.Lang.Arabic ? "✅ تم الإضافة" : "✅ Added", true);
                }
                // Neither branch clears the form, so after an insert `_isEditing` stays false and
                // the entered values remain in the fields.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete only works on a row loaded through list selection.
            if (!_isEditing) { UpdateStatus(_language == SettingsService.Lang.Arabic ? "اختر مقياس للحذف" : "Select a scale to delete", false); return; }
            bool ar = _language == SettingsService.Lang.Arabic;
            // The confirmation shows the label in the UI language, read from the form fields
            // rather than the database.
            if (MessageBox.Show(ar ? "هل تريد حذف '" + txtArLabel.Text + "'؟" : "Delete '" + txtEnLabel.Text + "'?",
                ar ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                if (_syncService != null)
                {
                    // The `Id` is read and the delete tracked before the DELETE runs, since the
                    // row is needed to look up its `Id`.
                    int deleteId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM rating_scales WHERE code = {_editingCode}");
                    _syncService.TrackDelete("rating_scales", deleteId, new { Code = _editingCode });
                }
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM rating_scales WHERE code = {_editingCode}");
                UpdateStatus(_language == SettingsService.Lang.Arabic ? "✅ تم الحذف" : "✅ Deleted", true);

                // Clearing first leaves add mode active; `LoadData` then refreshes the list
                // without the removed row.
                ClearForm(); LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e) { ClearForm(); txtArLabel.Focus(); }
        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();

        private void ClearForm()
        {
            _isEditing = false; _editingCode = 0;
            txtArLabel.Text = ""; txtEnLabel.Text = ""; txtScaleValue.Text = "";
            txtMinScore.Text = ""; txtMaxScore.Text = ""; txtColorCode.Text = "#94A3B8";
            cmbActive.SelectedIndex = 0; lstItems.SelectedItem = null;
            UpdatePreview();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplySearch();

        /// <summary>
        /// The color buttons only set the hex text; the preview follows through
        /// `TxtColorCode_TextChanged`.
        /// </summary>
        private void SetColor(string hex) => txtColorCode.Text = hex;
        private void ColorGreen_Click(object sender, MouseButtonEventArgs e) => SetColor("#22C55E");
        private void ColorBlue_Click(object sender, MouseButtonEventArgs e) => SetColor("#3B82F6");
        private void ColorAmber_Click(object sender, MouseButtonEventArgs e) => SetColor("#F59E0B");
        private void ColorOrange_Click(object sender, MouseButtonEventArgs e) => SetColor("#F97316");
        private void ColorRed_Click(object sender, MouseButtonEventArgs e) => SetColor("#EF4444");
        private void ColorPurple_Click(object sender, MouseButtonEventArgs e) => SetColor("#8B5CF6");
        private void ColorGray_Click(object sender, MouseButtonEventArgs e) => SetColor("#64748B");

        private void TxtColorCode_TextChanged(object sender, TextChangedEventArgs e) => UpdatePreview();

        private void UpdatePreview()
        {
            try
            {
                string hex = txtColorCode.Text?.Trim() ?? "#94A3B8";
                // Allows hex entered without the leading '#', e.g. "22C55E" becomes "#22C55E".
                if (!hex.StartsWith("#")) hex = "#" + hex;
                // Throws on text that is not a valid color; the catch then applies the default
                // brush, and the value, label and range preview texts are left as they were.
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
                colorPreview.Background = brush; previewBadge.Background = brush;
                txtColorPreviewValue.Text = txtScaleValue.Text ?? "?";
                txtPreviewValue.Text = txtScaleValue.Text ?? "0";
                // Shows the label in the UI language only, even if that label is empty.
                txtPreviewLabel.Text = _language == SettingsService.Lang.Arabic ? (txtArLabel.Text ?? "—") : (txtEnLabel.Text ?? "—");
                txtPreviewRange.Text = (txtMinScore.Text ?? "0") + " - " + (txtMaxScore.Text ?? "0");
            }
            catch { colorPreview.Background = ToBrush("#94A3B8"); previewBadge.Background = ToBrush("#94A3B8"); }
        }

        // ==================== مساعدات ====================
        private static string Safe(string? text) => (text ?? "").Replace("'", "''").Trim();
        private static SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // Toast failures are ignored so that the inline status text and indicator are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            // The indicator color depends only on `isSuccess`, regardless of the message text.
            statusIndicator.Fill = new SolidColorBrush(isSuccess
                ? (Color)ColorConverter.ConvertFromString("#22C55E")
                : (Color)ColorConverter.ConvertFromString("#EF4444"));
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            new RatingScalesHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; nothing is reloaded or reset, so the form state remains when it is
        /// shown again.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the main desktop window the page is closed through that window; otherwise it
            // detaches itself from its parent content control. If neither applies, nothing
            // happens.
            if (Window.GetWindow(this) is Work_Hub.desktop md)
            {
                md.CloseCurrentPage();
            }
            else if (this.Parent is ContentControl cc)
            {
                cc.Content = null;
            }
        }
        public void ApplyTheme(bool isDarkMode)
        {
            // Sets both the page resources, used by resource-bound XAML, and the named card
            // backgrounds directly.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }

            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            // The card backgrounds repeat the card resource color so that these named elements
            // match the theme even when they are not bound to the resource.
            cardList.Background = cardBg; cardForm.Background = cardBg; cardColor.Background = cardBg;
            cardPreview.Background = cardBg; cardActions.Background = cardBg;
        }

        private void ApplyLanguage()
        {
            bool ar = _language == SettingsService.Lang.Arabic;
            // Arabic switches the whole page to right-to-left layout.
            this.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "مقاييس التقييم" : "Rating Scales";
            txtSubTitle.Text = ar ? "تعريف مستويات التقييم وألوانها ونطاقاتها" : "Define rating levels, colors, and score ranges";
            txtAddBtn.Text = ar ? "مقياس جديد" : "New Scale";

            lblListTitle.Text = ar ? "المقاييس" : "Scales";
            lblFormTitle.Text = ar ? "بيانات المقياس" : "Scale Details";
            lblArLabel.Text = ar ? "التسمية بالعربي" : "Arabic Label";
            lblEnLabel.Text = ar ? "التسمية بالإنجليزي" : "English Label";
            lblScaleValue.Text = ar ? "قيمة المقياس" : "Scale Value";
            lblActive.Text = ar ? "الحالة" : "Status";
            lblMinScore.Text = ar ? "أقل درجة" : "Min Score";
            lblMaxScore.Text = ar ? "أعلى درجة" : "Max Score";
            activeYes.Content = ar ? "✅ فعّال" : "✅ Active";
            activeNo.Content = ar ? "❌ غير فعّال" : "❌ Inactive";
            lblColorTitle.Text = ar ? "اللون" : "Color";
            lblColorCode.Text = ar ? "كود اللون (Hex)" : "Color Code (Hex)";
            lblPreviewTitle.Text = ar ? "معاينة" : "Preview";

            txtSaveBtn.Text = ar ? "حفظ" : "Save";
            txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            txtClearBtn.Text = ar ? "تنظيف" : "Clear";
            // Resets the status text to "Ready"; the constructor then calls `LoadData`, which
            // replaces it with the load result.
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
