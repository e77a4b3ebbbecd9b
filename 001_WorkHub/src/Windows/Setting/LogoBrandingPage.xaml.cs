/*
 * Edits and saves the company letterhead: four Arabic lines, four English lines, a footer line and
 * a logo, with a live preview of the header. The constructor checks permission, sets the language
 * and theme, then loads the first company_branding row, or falls back to company_info when no row
 * exists. The logo lives in two places: _logoPath, which may point to a server file, and
 * _logoBytes, which holds the image that is shown and saved. Saving writes the text and path
 * first, then the logo blob in a separate statement. It then copies the values into App-wide
 * fields and, when a SyncService exists, records the change for sync.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Windows.Setting
{
    public partial class LogoBrandingPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Either a local file path or a server path starting with "/". It is saved as logo_path
        /// and replaced after a successful upload.
        /// </summary>
        private string _logoPath = "";
        /// <summary>
        /// The image bytes currently shown. Null or empty means no logo, which makes SaveData clear
        /// logo_data on an existing row.
        /// </summary>
        private byte[]? _logoBytes;
        /// <summary>
        /// Null when there is no connection string or the SyncService constructor threw; SaveData
        /// then skips change tracking.
        /// </summary>
        private readonly SyncService? _syncService;

        public LogoBrandingPage()
        {
            InitializeComponent();
            // When access is denied the constructor returns at once, so language, theme and data
            // are never applied.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "settings", autoClose: true)) return;
            this.Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "settings");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }
            // ApplyLanguage runs before LoadData because it sets txtStatus to "Ready"; in the
            // other order it would overwrite the load result message.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        private void LoadData()
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM company_branding ");
                // With no branding row saved yet, the fields are prefilled from company_info
                // instead.
                if (dt.Rows.Count == 0) { LoadDefaults(); return; }

                DataRow r = dt.Rows[0];
                txtAr1.Text = r["line_ar1"]?.ToString() ?? "";
                txtAr2.Text = r["line_ar2"]?.ToString() ?? "";
                txtAr3.Text = r["line_ar3"]?.ToString() ?? "";
                txtAr4.Text = r["line_ar4"]?.ToString() ?? "";
                txtEn1.Text = r["line_en1"]?.ToString() ?? "";
                txtEn2.Text = r["line_en2"]?.ToString() ?? "";
                txtEn3.Text = r["line_en3"]?.ToString() ?? "";
                txtEn4.Text = r["line_en4"]?.ToString() ?? "";
                txtFooter.Text = r["line_footer"]?.ToString() ?? "";
                _logoPath = r["logo_path"]?.ToString() ?? "";

                // The stored blob wins over the local file; the file at logo_path is read only
                // when logo_data is NULL and the file exists.
                if (r["logo_data"] != DBNull.Value)
                {
                    _logoBytes = (byte[])r["logo_data"];
                    ShowLogo(_logoBytes);
                }
                else if (!string.IsNullOrEmpty(_logoPath) && File.Exists(_logoPath))
                {
                    _logoBytes = File.ReadAllBytes(_logoPath);
                    ShowLogo(_logoBytes);
                }
                // Server paths are downloaded without awaiting. If the download returns bytes,
                // they replace whatever the blob or file showed. Example: blob present and path
                // "/logo.png" shows the blob first, then the downloaded image.
                if (_logoPath.StartsWith("/"))
                    _ = LoadServerLogoAsync(_logoPath);

                UpdatePreview();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void LoadDefaults()
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 company_name_ar, company_name_en, phone, email, city, country FROM company_info");
                if (dt.Rows.Count > 0)
                {
                    DataRow r = dt.Rows[0];
                    txtAr1.Text = r["company_name_ar"]?.ToString() ?? "";
                    txtEn1.Text = r["company_name_en"]?.ToString() ?? "";

                    var phone = r["phone"]?.ToString() ?? "";
                    var email = r["email"]?.ToString() ?? "";
                    var city = r["city"]?.ToString() ?? "";

                    if (!string.IsNullOrEmpty(city))
                    {
                        txtAr3.Text = city;
                        txtEn3.Text = city;
                    }
                    if (!string.IsNullOrEmpty(phone) || !string.IsNullOrEmpty(email))
                    {
                        txtAr4.Text = (phone + "  " + email).Trim();
                        txtEn4.Text = (phone + "  " + email).Trim();
                    }
                }
                UpdatePreview();
            }
            catch { }
        }

        private void SaveData()
        {
            try
            {
                var ar1 = Safe(txtAr1.Text);
                var ar2 = Safe(txtAr2.Text);
                var ar3 = Safe(txtAr3.Text);
                var ar4 = Safe(txtAr4.Text);
                var en1 = Safe(txtEn1.Text);
                var en2 = Safe(txtEn2.Text);
                var en3 = Safe(txtEn3.Text);
                var en4 = Safe(txtEn4.Text);
                var footer = Safe(txtFooter.Text);

                var logoVal = Safe(_logoPath);

                var parameters = new[]
                {
                    DatabaseHelper.CreateParameter("@company_id", SqlDbType.Int, App.CompanyId),
                    DatabaseHelper.CreateParameter("@ar1", SqlDbType.NVarChar, ar1),
                    DatabaseHelper.CreateParameter("@ar2", SqlDbType.NVarChar, ar2),
                    DatabaseHelper.CreateParameter("@ar3", SqlDbType.NVarChar, ar3),
                    DatabaseHelper.CreateParameter("@ar4", SqlDbType.NVarChar, ar4),
                    DatabaseHelper.CreateParameter("@en1", SqlDbType.NVarChar, en1),
                    DatabaseHelper.CreateParameter("@en2", SqlDbType.NVarChar, en2),
                    DatabaseHelper.CreateParameter("@en3", SqlDbType.NVarChar, en3),
                    DatabaseHelper.CreateParameter("@en4", SqlDbType.NVarChar, en4),
                    DatabaseHelper.CreateParameter("@footer", SqlDbType.NVarChar, footer),
                    DatabaseHelper.CreateParameter("@logo_path", SqlDbType.NVarChar, logoVal)
                };

                // This count is read before any write. It chooses UPDATE or INSERT here, and
                // TrackUpdate or TrackInsert further down.
                int count = Convert.ToInt32(DatabaseHelper.ExecuteScalar(
                    $"SELECT COUNT(*) FROM company_branding  "));

                if (count > 0)
                {
                    DatabaseHelper.ExecuteNonQuery(
                        @"UPDATE company_branding SET 
                        line_ar1 = @ar1, line_ar2 = @ar2, line_ar3 = @ar3, line_ar4 = @ar4,
                        line_en1 = @en1, line_en2 = @en2, line_en3 = @en3, line_en4 = @en4,
                        line_footer = @footer,
                        logo_path = @logo_path, updated_date = GETDATE()
                        ", parameters);

                    // تحديث الـ BLOB منفصلاً (parameterized)
                    if (_logoBytes != null && _logoBytes.Length > 0)
                        SaveLogoBytes();
                    else
                        DatabaseHelper.ExecuteNonQuery(
                            "UPDATE company_branding SET logo_data = NULL");
                }
                else
                {
                    // On insert, logo_data is written only when bytes exist; otherwise the new
                    // row's column keeps its default.
                    DatabaseHelper.ExecuteNonQuery(
                        @"INSERT INTO company_branding 
                        (company_id, line_ar1, line_ar2, line_ar3, line_ar4, line_en1, line_en2, line_en3, line_en4, line_footer, logo_path)
                        VALUES (@company_id, @ar1, @ar2, @ar3, @ar4, @en1, @en2, @en3, @en4, @footer, @logo_path)", parameters);

                    if (_logoBytes != null && _logoBytes.Length > 0)
                        SaveLogoBytes();
                }

                // comp1 to comp4 hold the English lines, comp5 to comp8 the Arabic lines and comp9
                // the footer. These are the raw text box values, not trimmed.
                App.comp1 = txtEn1.Text;
                App.comp2 = txtEn2.Text;
                App.comp3 = txtEn3.Text;
                App.comp4 = txtEn4.Text;
                App.comp5 = txtAr1.Text;
                App.comp6 = txtAr2.Text;
                App.comp7 = txtAr3.Text;
                App.comp8 = txtAr4.Text;
                App.comp9 = txtFooter.Text;
                // An empty array stands in for "no logo" so readers of App.logofile get an array
                // rather than null.
                App.logofile = _logoBytes ?? new byte[0];

                // Success is reported before sync tracking. If tracking throws, the catch then
                // replaces this message with the error.
                UpdateStatus(_language == 0 ? "✅ تم الحفظ بنجاح" : "✅ Saved successfully", true);

                if (_syncService != null)
                {
                    // The sync payload carries the path only, not the logo bytes.
                    var data = new
                    {
                        CompanyId = App.CompanyId,
                        line_ar1 = txtAr1.Text.Trim(),
                        line_ar2 = txtAr2.Text.Trim(),
                        line_ar3 = txtAr3.Text.Trim(),
                        line_ar4 = txtAr4.Text.Trim(),
                        line_en1 = txtEn1.Text.Trim(),
                        line_en2 = txtEn2.Text.Trim(),
                        line_en3 = txtEn3.Text.Trim(),
                        line_en4 = txtEn4.Text.Trim(),
                        line_footer = txtFooter.Text.Trim(),
                        logo_path = _logoPath
                    };
                    // The highest Id in the table is used as the row id for tracking.
                    int id = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(Id), 0) FROM company_branding  ");
                    // The same payload object is passed as both arguments of TrackUpdate.
                    if (count > 0) _syncService.TrackUpdate("company_branding", id, data, data);
                    else _syncService.TrackInsert("company_branding", id, data);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Runs after the row's text has been written. Its exceptions are swallowed, so SaveData
        /// still reports success if the blob write fails.
        /// </summary>
        private void SaveLogoBytes()
        {
            try
            {
                if (_logoBytes == null || _logoBytes.Length == 0) return;
                string sql = $"UPDATE company_branding SET logo_data = @logo  ";
                var param = DatabaseHelper.CreateParameter("@logo", SqlDbType.VarBinary, _logoBytes);
                DatabaseHelper.ExecuteNonQuery(sql, param);
            }
            catch { }
        }

        /// <summary>
        /// Both the button and a click on the logo image open the same picker.
        /// </summary>
        private async void BtnUploadLogo_Click(object s, RoutedEventArgs e)
            => await PickLogo();

        private async void Logo_Click(object s, System.Windows.Input.MouseButtonEventArgs e)
            => await PickLogo();

        /// <summary>
        /// Nothing is written to the database here; the chosen logo is stored only when the user
        /// saves.
        /// </summary>
        private async Task PickLogo()
        {
            try
            {
                var result = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.ImagesFilter(),
                    FileUploadHelper.PickerTitle("اختر شعار الشركة", "Select Company Logo"),
                    category: "logo",
                    entityId: App.CompanyId.ToString(),
                    maxSizeBytes: 2L * 1024 * 1024);

                // Cancel or failure returns without any status message and keeps the previous
                // logo.
                if (result.Cancelled || !result.Success) return;

                // The path changes even if the download below fails. In that case the status still
                // says "Logo selected" while the older bytes stay shown and would be saved.
                _logoPath = result.ServerPath;

                try
                {
                    var svc = new FileCacheService();
                    var logoBytes = await svc.GetOrDownloadAsync(result.ServerPath);
                    _logoBytes = logoBytes;
                    ShowLogo(_logoBytes);
                }
                catch { }
                UpdateStatus(_language == 0 ? "تم اختيار الشعار" : "Logo selected", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Called without awaiting from LoadData. An empty or null result keeps the logo that is
        /// already shown. Errors appear in the status bar.
        /// </summary>
        private async Task LoadServerLogoAsync(string serverPath)
        {
            try
            {
                var svc = new FileCacheService();
                var logoBytes = await svc.GetOrDownloadAsync(serverPath);
                if (logoBytes == null || logoBytes.Length == 0) return;
                _logoBytes = logoBytes;
                ShowLogo(logoBytes);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Clears the logo in memory and in App.logofile at once. The database changes only on
        /// save, when logo_data is set to NULL and logo_path to "" for an existing row.
        /// </summary>
        private void BtnRemoveLogo_Click(object s, RoutedEventArgs e)
        {
            _logoBytes = null;
            _logoPath = "";
            App.logofile = new byte[0];
            imgLogoPreview.Source = null;
            imgLogoLarge.Source = null;
            logoPlaceholder.Visibility = Visibility.Visible;
            logoPlaceholderLarge.Visibility = Visibility.Visible;
            UpdateStatus(_language == 0 ? "تم إزالة الشعار" : "Logo removed", true);
        }

        private void ShowLogo(byte[] bytes)
        {
            // Empty input leaves the current image and placeholders unchanged.
            if (bytes == null || bytes.Length == 0) return;
            try {
                var img = new BitmapImage();
                // OnLoad decodes the whole stream during EndInit, so the MemoryStream is not
                // needed afterwards. Freeze makes the bitmap read-only so one instance can feed
                // both image controls.
                img.BeginInit(); img.StreamSource = new MemoryStream(bytes);
                img.CacheOption = BitmapCacheOption.OnLoad; img.EndInit(); img.Freeze();
                imgLogoPreview.Source = img;
                imgLogoLarge.Source = img;
                logoPlaceholder.Visibility = Visibility.Collapsed;
                logoPlaceholderLarge.Visibility = Visibility.Collapsed;
            } catch { }
        }

        /// <summary>
        /// Each keystroke rebuilds the whole preview, not only the edited line.
        /// </summary>
        private void TxtAr_TextChanged(object s, TextChangedEventArgs e) => UpdatePreview();
        private void TxtEn_TextChanged(object s, TextChangedEventArgs e) => UpdatePreview();
        private void TxtFooter_TextChanged(object s, TextChangedEventArgs e) => UpdatePreview();

        private void UpdatePreview()
        {
            // Empty Arabic lines show a placeholder in the UI language; empty English lines always
            // show English placeholders.
            prevLineAr1.Text = string.IsNullOrEmpty(txtAr1.Text) ? (_language == 0 ? "السطر #1" : "Line #1") : txtAr1.Text;
            prevLineAr2.Text = string.IsNullOrEmpty(txtAr2.Text) ? (_language == 0 ? "السطر #2" : "Line #2") : txtAr2.Text;
            prevLineAr3.Text = string.IsNullOrEmpty(txtAr3.Text) ? (_language == 0 ? "السطر #3" : "Line #3") : txtAr3.Text;
            prevLineAr4.Text = string.IsNullOrEmpty(txtAr4.Text) ? (_language == 0 ? "السطر #4" : "Line #4") : txtAr4.Text;
            prevLineEn1.Text = string.IsNullOrEmpty(txtEn1.Text) ? "Line #1" : txtEn1.Text;
            prevLineEn2.Text = string.IsNullOrEmpty(txtEn2.Text) ? "Line #2" : txtEn2.Text;
            prevLineEn3.Text = string.IsNullOrEmpty(txtEn3.Text) ? "Line #3" : txtEn3.Text;
            prevLineEn4.Text = string.IsNullOrEmpty(txtEn4.Text) ? "Line #4" : txtEn4.Text;
            prevLineFooter.Text = string.IsNullOrEmpty(txtFooter.Text) ? "Line Footer" : txtFooter.Text;

            // تمييز اسم الشركة بصرياً
            prevLineAr1.FontSize = !string.IsNullOrEmpty(txtAr1.Text) ? 14 : 12;
            prevLineAr1.FontWeight = !string.IsNullOrEmpty(txtAr1.Text) ? FontWeights.Bold : FontWeights.Normal;
            prevLineEn1.FontSize = !string.IsNullOrEmpty(txtEn1.Text) ? 14 : 12;
            prevLineEn1.FontWeight = !string.IsNullOrEmpty(txtEn1.Text) ? FontWeights.Bold : FontWeights.Normal;
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) { SaveData(); }
        /// <summary>
        /// Only hides the page; its fields and logo state remain in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page. Under a plain
            // ContentControl, the content is cleared. In any other host nothing happens.
            if (Window.GetWindow(this) is desktop desk)
            {
                desk.CloseCurrentPage();
            }
            else if (Parent is ContentControl cc)
            {
                cc.Content = null;
            }
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the inline status text and indicator are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Turns null into an empty string and trims surrounding whitespace.
        /// </summary>
        private string Safe(string t) => (t ?? "").Trim();

        /// <summary>
        /// Public through IThemeable, so it can be called again at runtime. It replaces the brush
        /// resources in this control's own Resources, and sets the card and preview backgrounds
        /// directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
                previewBorder.Background = ToBrush("#1E293B");
                previewBorder.BorderBrush = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                previewBorder.Background = Brushes.White;
                previewBorder.BorderBrush = ToBrush("#E2E8F0");
            }

            // Each card gets the same background as CardBackgroundBrush for the mode.
            var cardBg = isDarkMode ? ToBrush("#1E293B") : Brushes.White;
            cardPreview.Background = cardBg;
            cardArabic.Background = cardBg;
            cardEnglish.Background = cardBg;
            cardFooter.Background = cardBg;
            cardLogo.Background = cardBg;
        }

        /// <summary>
        /// Builds a new brush on each call from a "#RRGGBB" string.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the page direction and all static captions. The Arabic line labels stay in Arabic
        /// in both modes, and the English line labels stay in English.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الشعار والعلامة التجارية";
                txtSubTitle.Text = "تخصيص شعار الشركة وبيانات الترويسة";
                txtSaveBtn.Text = "حفظ";
                lblPreviewTitle.Text = "معاينة الترويسة";
                lblArabicTitle.Text = "النصوص العربية (يمين)";
                lblAr1.Text = "السطر #1"; lblAr2.Text = "السطر #2";
                lblAr3.Text = "السطر #3"; lblAr4.Text = "السطر #4";
                lblEnglishTitle.Text = "النصوص الإنجليزية (يسار)";
                lblEn1.Text = "Line #1"; lblEn2.Text = "Line #2";
                lblEn3.Text = "Line #3"; lblEn4.Text = "Line #4";
                lblFooterTitle.Text = "سطر الفوتر (أسفل الورقة)";
                lblFooter.Text = "Line Footer";
                lblLogoTitle.Text = "شعار الشركة";
                txtUploadBtn.Text = "رفع شعار";
                txtRemoveBtn.Text = "إزالة";
                txtLogoHint.Text = "شعار";
                txtLogoHintLarge.Text = "لا يوجد شعار";
                txtLogoInfo.Text = "PNG, JPG — حد أقصى 2 ميجا";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Logo & Branding";
                txtSubTitle.Text = "Customize company logo and letterhead";
                txtSaveBtn.Text = "Save";
                lblPreviewTitle.Text = "Letterhead Preview";
                lblArabicTitle.Text = "Arabic Text (Right Side)";
                lblAr1.Text = "السطر #1"; lblAr2.Text = "السطر #2";
                lblAr3.Text = "السطر #3"; lblAr4.Text = "السطر #4";
                lblEnglishTitle.Text = "English Text (Left Side)";
                lblEn1.Text = "Line #1"; lblEn2.Text = "Line #2";
                lblEn3.Text = "Line #3"; lblEn4.Text = "Line #4";
                lblFooterTitle.Text = "Footer Line (Bottom of Page)";
                lblFooter.Text = "Line Footer";
                lblLogoTitle.Text = "Company Logo";
                txtUploadBtn.Text = "Upload Logo";
                txtRemoveBtn.Text = "Remove";
                txtLogoHint.Text = "Logo";
                txtLogoHintLarge.Text = "No logo";
                txtLogoInfo.Text = "PNG, JPG — Max 2 MB";
                txtStatus.Text = "Ready";
            }
        }
    }
}
