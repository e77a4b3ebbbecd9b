/*
 * Shows a modal list of expiring company and employee documents and lets the user filter it by
 * kind and by a normalised document-type group. ShowIfNeeded opens the window only when
 * DocumentExpiryService returns items and, at startup, only when the per-company, per-user hide
 * flag in HKCU is not set. The constructor applies the language first and then loads the
 * documents. LoadDocuments turns each record into an ExpiringDocVM, rebuilds the type combo box
 * from those items, and then applies both filters. Acknowledging a document dismisses it through
 * the service, removes it from the shared _allItems list, refreshes both the type list and the
 * filters, and closes the window when nothing is left.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Services;

namespace Work_Hub.Windows.Setting;

/// <summary>
/// نافذة منبثقة تُعرض عند بدء البرنامج (إن كانت هناك مستندات قاربت على
/// الانتهاء) ويمكن إعادة فتحها من بطاقة لوحة التحكم. تعرض قائمة بجميع
/// المستندات، مع إمكانية فلترتها حسب النوع ونوع المستند.
/// </summary>
public partial class ExpiringDocumentsPopupWindow : Window
{
    /// <summary>
    /// Copied from App.Language at construction; 0 selects the Arabic right-to-left texts, and any
    /// other value selects English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Stays null if there is no connection string or if construction throws, and is passed as null
    /// to Dismiss in that case.
    /// </summary>
    private SyncService? _syncService;
    /// <summary>
    /// Set while RebuildDocTypes clears and refills cmbDocType, so the selection changes this
    /// causes do not trigger filtering on a half-built list.
    /// </summary>
    private bool _rebuildingTypes;

    public ExpiringDocumentsPopupWindow()
    {
        InitializeComponent();
        _language = App.Language;
        // Any failure here is swallowed so the window still opens without a sync service.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
        // Runs before LoadDocuments so that _language-dependent labels exist; a load error later
        // overwrites lblSubtitle with the exception message.
        ApplyLanguage();
        // Setting IsChecked from code does not raise Click, so this only reflects the stored flag
        // without writing it back.
        chkHideAtStartup.IsChecked = HiddenAtStartup;
        LoadDocuments();
    }

    // ============================================================
    // إخفاء النافذة عند بدء البرنامج — لكل (شركة + مستخدم) مفتاحه الخاص، مخزَّن في HKCU
    // ============================================================
    /// <summary>مفتاح السجل منفصل لكل شركة + مستخدم، كي لا يؤثر تبديل الفرع
    /// أو الشركة على خيار الآخر.</summary>
    private static string RegName => $"ExpDocsPopupHide_{App.CompanyId}_{App.UserCode}";

    /// <summary>مسار السجل الذي يُحفظ فيه خيار الإخفاء عند بدء البرنامج.</summary>
    private const string RegPath = @"Software\Northwind Labs\Work_Hub_HR.13\setting";

    /// <summary>
    /// Stored as the string "1" when hidden. Any read error counts as not hidden, so the popup
    /// still appears at startup.
    /// </summary>
    public static bool HiddenAtStartup
    {
        get
        {
            try
            {
                using var k = Registry.CurrentUser.OpenSubKey(RegPath);
                return k?.GetValue(RegName) as string == "1";
            }
            catch { return false; }
        }
        // Clearing the option deletes the value instead of writing "0", and a missing value is not
        // an error. Write failures are ignored.
        set
        {
            try
            {
                using var k = Registry.CurrentUser.CreateSubKey(RegPath);
                if (value) k.SetValue(RegName, "1");
                else k.DeleteValue(RegName, throwOnMissingValue: false);
            }
            catch { }
        }
    }

    private void ChkHideAtStartup_Click(object sender, RoutedEventArgs e)
    {
        HiddenAtStartup = chkHideAtStartup.IsChecked == true;
    }

    /// <summary>
    /// تُعرض النافذة <b>فقط إن كانت هناك مستندات فعلاً</b> — لا داعي لإلهاء
    /// المستخدم بنافذة فارغة. تُحسب القائمة عبر DocumentExpiryService.GetExpiring.
    /// </summary>
    public static void ShowIfNeeded(Window? owner = null, bool atStartup = false)
    {
        try
        {
            // عند بدء البرنامج تحديداً — يُحترم خيار "لا تعرض هذه النافذة تلقائياً"
            // إذا تم تفعيله سابقاً. الفتح اليدوي من كارت لوحة التحكم لا يتأثر به.
            if (atStartup && HiddenAtStartup) return;
            // The list is fetched here only to decide whether to show the window; the constructor
            // fetches it again through LoadDocuments.
            var items = DocumentExpiryService.GetExpiring(App.UserCode, false, null);
            if (items == null || items.Count == 0) return;   // لا شيء نعرضه → لا نزعج المستخدم
            var win = new ExpiringDocumentsPopupWindow();
            if (owner != null) win.Owner = owner;
            // Modal, and any exception while building or showing the window is swallowed so
            // startup is never interrupted.
            win.ShowDialog();
        }
        catch { }
    }

    // ============================================================
    // البيانات
    // ============================================================
    private List<ExpiringDocVM> _allItems = new();

    private void LoadDocuments()
    {
        try
        {
            // Cleared first so that reloading after the settings dialog does not duplicate
            // entries.
            _allItems.Clear();
            var list = DocumentExpiryService.GetExpiring(App.UserCode, false, null);
            foreach (var d in list)
                _allItems.Add(BuildVm(d));
            // Must precede ApplyKindFilter, which reads the selected group from cmbDocType.
            RebuildDocTypes();
            ApplyKindFilter();
        }
        catch (Exception ex)
        {
            lblSubtitle.Text = ex.Message;
        }
    }

    private ExpiringDocVM BuildVm(DocumentExpiryService.ExpiringDoc d)
    {
        // Any severity other than "expired" or "urgent", including null, falls to the amber alarm
        // style.
        var (si, bg, fg) = d.Severity switch
        {
            "expired" => ("⛔", TB("#FEE2E2"), TB("#991B1B")),
            "urgent"  => ("🔥", TB("#FFEDD5"), TB("#9A3412")),
            _         => ("⏰", TB("#FEF3C7"), TB("#92400E")),
        };

        // Negative DaysLeft means already expired. For example, -3 gives "Expired 3d ago" in
        // English, and 12 gives "12 days".
        string days = _language == 0
            ? (d.DaysLeft < 0 ? $"منتهي منذ {-d.DaysLeft} يوم" : $"{d.DaysLeft} يوم")
            : (d.DaysLeft < 0 ? $"Expired {-d.DaysLeft}d ago" : $"{d.DaysLeft} days");

        // Every DocKind other than "employee" is labelled as a company document.
        string kind = d.DocKind == "employee"
            ? (_language == 0 ? "موظف" : "Employee")
            : (_language == 0 ? "شركة" : "Company");

        // When an owner code exists it is prefixed, giving "E01 — name"; otherwise only the name
        // is shown.
        string owner = string.IsNullOrEmpty(d.OwnerCode) ? d.OwnerName : d.OwnerCode + " — " + d.OwnerName;
        string ownerDisp = _language == 0
            ? $"{d.DocType}  •  {owner}  •  رقم: {d.DocNumber}"
            : $"{d.DocType}  •  {owner}  •  No: {d.DocNumber}";

        return new ExpiringDocVM
        {
            Source = d,
            DocName = d.DocName,
            DocKindDisplay = kind,
            OwnerDisplay = ownerDisp,
            DaysDisplay = days,
            ExpiryDisplay = d.ExpiryDate?.ToString("yyyy-MM-dd") ?? "",
            SeverityIcon = si,
            SeverityBg = bg,
            SeverityFg = fg,
            CriticalIcon = d.IsCritical ? "🔴" : "",
            AckLabel = _language == 0 ? "تم الاطلاع" : "Acknowledge",
        };
    }

    private void ApplyKindFilter()
    {
        // A missing combo box, selection or tag falls back to "all", which keeps every item.
        string kind = (cmbKind?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "all";
        IEnumerable<ExpiringDocVM> q = kind switch
        {
            "employee" => _allItems.Where(x => x.Source.DocKind == "employee"),
            "company"  => _allItems.Where(x => x.Source.DocKind == "company"),
            _          => _allItems
        };
        // An empty tag is the "All types" entry and adds no group filter.
        string grp = (cmbDocType?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        if (grp.Length > 0)
            q = q.Where(x => DocGroup(x.Source.DocType) == grp);
        var list = q.ToList();
        icDocs.ItemsSource = list;
        lblCount.Text = _language == 0 ? $"{list.Count} مستند" : $"{list.Count} documents";
        // The empty message shows whenever the filters leave nothing, even if _allItems still has
        // documents.
        lblEmpty.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>تطبيع نوع المستند إلى مجموعة قانونية واحدة — يدمج المسميات
    /// القديمة (QID/NationalID/Iqama/RP…) والجديدة (Passport/HMC/HealthCard/
    /// ProfLicense) ليتطابق مع المسميات القانونية الثابتة، بدلاً من تكرارها
    /// في القائمة المنسدلة.</summary>
    private static string DocGroup(string? t)
    {
        // Matching is exact and case-sensitive after trimming. " Passport " maps to "Passport",
        // "Iqama" maps to "QID", null or blank maps to "Other", and an unlisted value such as
        // "Visa" keeps its own group name.
        var s = (t ?? "").Trim();
        return s switch
        {
            "QID" or "NationalID" or "National ID" or "Iqama" or "RP" or "ResidencePermit" => "QID",
            "Passport"                                                                      => "Passport",
            "HMC" or "HealthCard" or "Health Card"                                          => "HealthCard",
            "ProfLicense"                                                                   => "ProfLicense",
            ""                                                                              => "Other",
            _                                                                               => s
        };
    }

    /// <summary>
    /// Group keys with no translation are displayed as the key itself.
    /// </summary>
    private string DocGroupLabel(string g) => g switch
    {
        "QID"         => _language == 0 ? "البطاقة الشخصية / الإقامة" : "QID / Residence permit",
        "Passport"    => _language == 0 ? "جواز السفر" : "Passport",
        "HealthCard"  => _language == 0 ? "البطاقة الصحية" : "Health card",
        "ProfLicense" => _language == 0 ? "الترخيص المهنى" : "Professional licence",
        "Other"       => _language == 0 ? "أخرى" : "Other",
        _             => g
    };

    /// <summary>بناء قائمة نوع المستند من البيانات الحية نفسها (المجموعات الموجودة
    /// فعلاً فقط) مع حساب عدد كل نوع بجانبه — قانونياً مندمجة، بدلاً من قائمة
    /// ثابتة تتجاهل القيم الفعلية المكررة بأسماء مختلفة في قاعدة البيانات.
    /// يُعاد بناؤها عند تغيّر بيانات الشاشة ويحفظ الاختيار الحالي بقدر الإمكان.</summary>
    private void RebuildDocTypes()
    {
        // Remembers the current group tag. On the first build nothing is selected yet, so this is
        // "" (all types).
        var keep = (cmbDocType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        _rebuildingTypes = true;
        try
        {
            cmbDocType.Items.Clear();
            // The "All types" entry carries the total count of loaded items, not the filtered
            // count.
            cmbDocType.Items.Add(new ComboBoxItem { Content = _language == 0 ? $"كل الأنواع ({_allItems.Count})" : $"All types ({_allItems.Count})", Tag = "" });
            var order = new[] { "QID", "Passport", "HealthCard", "ProfLicense" };
            // The four known groups come first in the order of the array; every other group ranks
            // 99 and is then sorted by key. For example, QID, Passport, Other, Visa.
            var groups = _allItems.GroupBy(x => DocGroup(x.Source.DocType))
                                  .OrderBy(g => { int i = Array.IndexOf(order, g.Key); return i < 0 ? 99 : i; })
                                  .ThenBy(g => g.Key);
            foreach (var g in groups)
                cmbDocType.Items.Add(new ComboBoxItem { Content = $"{DocGroupLabel(g.Key)} ({g.Count()})", Tag = g.Key });
            var prevItem = cmbDocType.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (i.Tag?.ToString() ?? "") == keep);
            // If the previous group vanished, for example because its last document was
            // acknowledged, the selection falls back to "All types".
            cmbDocType.SelectedItem = prevItem ?? cmbDocType.Items[0];
        }
        finally { _rebuildingTypes = false; }
    }

    private void CmbDocType_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes during InitializeComponent or a rebuild are ignored; the callers run
        // ApplyKindFilter themselves afterwards.
        if (!IsLoaded || _rebuildingTypes) return;
        ApplyKindFilter();
    }

    private void CmbKind_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!IsLoaded) return;
        ApplyKindFilter();
    }

    private void BtnAcknowledge_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The button's Tag is expected to hold the row's view model; anything else is ignored.
            if (sender is not Button b || b.Tag is not ExpiringDocVM vm) return;
            // Without an expiry date nothing is dismissed in the service, so the document is only
            // hidden until the next load.
            if (vm.Source.ExpiryDate.HasValue)
                DocumentExpiryService.Dismiss(App.UserCode, vm.Source.DocKind, vm.Source.DocCode, vm.Source.ExpiryDate.Value, _syncService);
            _allItems.Remove(vm);
            RebuildDocTypes();
            ApplyKindFilter();
            // Closing when the list empties matches ShowIfNeeded, which never shows an empty
            // window.
            if (_allItems.Count == 0) Close();
        }
        catch { }
    }

    private void BtnSettings_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var win = new DocumentAlertSettingsWindow { Owner = this };
            if (win.ShowDialog() == true && win.Saved)
            {
                // The alert threshold may have changed in settings, so the subtitle is rebuilt and
                // the list is fetched again.
                ApplyLanguage();
                LoadDocuments();
            }
        }
        catch (Exception ex) { Work_Hub.Tools.msgs.Show(ex.Message); }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    // ============================================================
    // أدوات
    // ============================================================
    private SolidColorBrush TB(string hex)
        => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Read on every call so the subtitle reflects the current threshold.
        int threshold = DocumentExpiryService.GetAlertDaysThreshold();
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            lblTitle.Text = "مستندات قاربت على الانتهاء";
            lblSubtitle.Text = $"التنبيه مفعّل قبل {threshold} يوم من تاريخ الانتهاء";
            lblKind.Text = "🏷️ النوع:";
            lblDocType.Text = "📄 نوع المستند:";
            kindAll.Content = "الكل";
            kindEmployee.Content = "الموظفين";
            kindCompany.Content = "الشركة";
            lblHint.Text = "💡 يختفي المستند من القائمة إن ضغطت 'تم الاطلاع' — ويظهر مرة أخرى تلقائياً بعد التجديد";
            chkHideAtStartup.Content = "لا تعرض هذه النافذة تلقائياً عند بدء البرنامج (تبقى متاحة من كارت لوحة التحكم)";
            txtSettingsBtn.Text = "الإعدادات";
            txtDoneBtn.Text = "إغلاق";
            lblEmpty.Text = "🎉 لا توجد مستندات قاربت على الانتهاء";
            Title = "تنبيهات المستندات";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            lblTitle.Text = "Documents Expiring Soon";
            lblSubtitle.Text = $"Alerts shown {threshold} days before expiry";
            lblKind.Text = "🏷️ Type:";
            lblDocType.Text = "📄 Document type:";
            kindAll.Content = "All";
            kindEmployee.Content = "Employees";
            kindCompany.Content = "Company";
            lblHint.Text = "💡 Click 'Acknowledge' to hide — it'll reappear automatically after renewal";
            chkHideAtStartup.Content = "Don't show this window automatically at startup (still available from the dashboard card)";
            txtSettingsBtn.Text = "Settings";
            txtDoneBtn.Text = "Close";
            lblEmpty.Text = "🎉 No documents expiring soon";
            Title = "Document Alerts";
        }
    }

    // ============================================================
    // نموذج العرض
    // ============================================================
    public class ExpiringDocVM
    {
        /// <summary>
        /// Must be assigned by BuildVm; the filters and the acknowledge handler read DocKind,
        /// DocType, DocCode and ExpiryDate from it.
        /// </summary>
        public DocumentExpiryService.ExpiringDoc Source { get; set; } = default!;
        public string DocName { get; set; } = "";
        public string DocKindDisplay { get; set; } = "";
        public string OwnerDisplay { get; set; } = "";
        public string DaysDisplay { get; set; } = "";
        public string ExpiryDisplay { get; set; } = "";
        public string SeverityIcon { get; set; } = "";
        /// <summary>
        /// Gray background and white foreground apply only if BuildVm does not set the severity
        /// brushes.
        /// </summary>
        public SolidColorBrush SeverityBg { get; set; } = Brushes.Gray;
        public SolidColorBrush SeverityFg { get; set; } = Brushes.White;
        public string CriticalIcon { get; set; } = "";
        public string AckLabel { get; set; } = "";
    }
}
