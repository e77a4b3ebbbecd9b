/*
 * Lists presence-gap records for a date range, optionally narrowed to one employee and one review
 * status, and shows counts of pending, excused and deducted gaps. When a row is selected, an
 * evidence panel sorts that gap's indicators into those that favour an excuse and those that
 * favour evasion, without weighing one against the other. The manager then marks the gap Excused,
 * Deducted (with a number of minutes) or back to Pending. Each decision is a direct UPDATE,
 * tracked through SyncService when one exists, and is followed by a full reload that reselects the
 * same row. _items feeds the grid, the dashboard and the printout, and _editId holds the selected
 * row's Id between selection and decision.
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

namespace Work_Hub.Attendance.Attendance5;

/// <summary>
/// شاشة مراجعة فجوات التواجد على الموقع: كل فجوة مع أدلتها، والمدير هو من يحسمها —
/// عذر يُحسب لصالح الموظف أو خصم يظهر في الراتب.
/// </summary>
public partial class PresenceGapsPage : UserControl, IThemeable
{
    /// <summary>
    /// The same table is used for the SELECT, for the UPDATE, and as the table name handed to
    /// SyncService.TrackUpdate.
    /// </summary>
    private const string TABLE_NAME = "attendance_presence_gap";
    /// <summary>
    /// This feature key is passed to PermissionGate for page access, for the buttons, and for the
    /// edit check in GuardDecision.
    /// </summary>
    private const string FEATURE = "presence_verification";

    private int _language;
    private bool _isDarkMode;
    private SyncService? _syncService;
    /// <summary>
    /// This is the database Id of the selected gap, and 0 means nothing is selected. Selection sets
    /// it, LoadData resets it, and GuardDecision and Decide refuse to act while it is 0.
    /// </summary>
    private int _editId;

    /// <summary>
    /// This is the grid's ItemsSource. It is cleared and refilled in place, so the binding set in
    /// the constructor stays valid across reloads.
    /// </summary>
    private readonly ObservableCollection<PresenceGapRow> _items = new();
    /// <summary>
    /// An empty string means all employees. It is set only through SetEmp and read by LoadData when
    /// it builds the WHERE clause.
    /// </summary>
    private string _filterEmp = "";
    /// <summary>
    /// Maps employee code to display name. LoadCombos fills it and SetEmp reads it to show "code -
    /// name".
    /// </summary>
    private readonly Dictionary<string, string> _empNames = new();

    public PresenceGapsPage()
    {
        InitializeComponent();

        // When access is denied the constructor stops here, so no combos, theme, binding or data
        // query are set up for this instance.
        if (!PermissionGate.RequireAccess(this, "attendance", FEATURE, true))
            return;

        // لا تطبّق صلاحيات الأزرار إلا بعد اكتمال الربط
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance", FEATURE);

        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // The language is set on PresenceGapRow before any row is created, so the rows' display
        // properties use the page's language.
        PresenceGapRow.SetLanguage(_language);

        // A sync service is created only when a connection string exists. Any failure is
        // swallowed, which leaves _syncService null, and Decide checks for that before tracking.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

        LoadCombos();
        ApplyLanguage();
        ApplyTheme(_isDarkMode);

        // The grid is bound before LoadData runs so that rows appear as they are added.
        dgData.ItemsSource = _items;
        // The default range is the last 30 days. The same defaults come back as the SafeDate
        // fallbacks in LoadData when a box holds unparseable text.
        dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
        dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
        LoadData();
    }

    // ═══════════════════════════════════════════
    // Parse / Style
    // ═══════════════════════════════════════════
    private static int NumI(string? t, int fallback = 0)
    {
        // Invariant parsing is tried first, then the current culture, then the fallback. For
        // example, " 45 " gives 45 and "abc" gives the fallback.
        string s = (t ?? "").Trim();
        if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out int r)) return r;
        return int.TryParse(s, out int x) ? x : fallback;
    }
    /// <summary>
    /// SQL NULL, DBNull or any conversion failure returns the fallback, so a NULL minutes column
    /// reads as 0.
    /// </summary>
    private static int IntOf(object? o, int fallback = 0)
    { if (o == null || o == DBNull.Value) return fallback; try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); } catch { return fallback; } }
    /// <summary>
    /// Null is kept apart from 0 so that an unknown battery level is not treated as 0%. The battery
    /// checks in ShowEvidence skip null.
    /// </summary>
    private static int? NullIntOf(object? o)
    { if (o == null || o == DBNull.Value) return null; try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); } catch { return null; } }
    /// <summary>
    /// Coordinates stay null when missing. ShowEvidence then prints "—" instead of a zero position.
    /// </summary>
    private static decimal? NullDecOf(object? o)
    { if (o == null || o == DBNull.Value) return null; try { return Convert.ToDecimal(o, CultureInfo.InvariantCulture); } catch { return null; } }
    private static DateTime? DtOf(object? o)
    { if (o == null || o == DBNull.Value) return null; try { return Convert.ToDateTime(o); } catch { return null; } }
    /// <summary>
    /// A NULL or unconvertible was_rebooted value counts as false, so it never adds the reboot
    /// evidence.
    /// </summary>
    private static bool BoolOf(object? o, bool fallback = false)
    { if (o == null || o == DBNull.Value) return fallback; try { return Convert.ToBoolean(o); } catch { return fallback; } }

    /// <summary>
    /// Each call builds a new brush from a hex string such as "#1E293B". ConvertFromString throws
    /// on malformed input.
    /// </summary>
    private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    private void UpdateStatus(string msg, bool ok)
    {
        // A failure in the toast is ignored so that the status bar below is still updated.
        try { Helpers.Toast.Status(this, msg, ok); } catch { }
        txtStatusBar.Text = msg;
        // The indicator is green for success and red for failure.
        statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
    }

    /// <summary>تاريخ من حقل النص لا يفكّك بـ ISO صريح يُعاد السقوط للافتراضي —
    /// وإلا تنكسر المقارنة النصيّة في WHERE (g.gap_date BETWEEN '...' AND '...').</summary>
    private static string SafeDate(string? t, DateTime fallback)
        => (DateTime.TryParse(t, out DateTime d) ? d : fallback).ToString("yyyy-MM-dd");

    // ═══════════════════════════════════════════
    // أدوات
    // ═══════════════════════════════════════════
    private void LoadCombos()
    {
        // Key is the value stored in review_status and Value is the label shown. The empty key
        // means LoadData adds no status condition.
        cmbFilterStatus.ItemsSource = new List<KeyValuePair<string, string>>
        {
            new("", _language == 0 ? "— الكل —" : "— All —"),
            new("Pending", _language == 0 ? "بانتظار" : "Pending"),
            new("Excused", _language == 0 ? "معذورة" : "Excused"),
            new("Deducted", _language == 0 ? "مخصومة" : "Deducted"),
        };
        cmbFilterStatus.DisplayMemberPath = "Value";
        cmbFilterStatus.SelectedValuePath = "Key";
        // Index 0 is the empty-key "All" entry, so the first load is unfiltered by status.
        cmbFilterStatus.SelectedIndex = 0;

        try
        {
            // The map is cleared first so that a repeated call does not keep names of employees
            // that are no longer returned.
            _empNames.Clear();
            // The localized name column is chosen by language, and ISNULL falls back to the
            // English name when it is NULL.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // Only active employees are listed. A NULL is_active counts as active because of
            // ISNULL(is_active,1).
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_code, ISNULL({nameCol}, full_name_en) AS ename
                    FROM employees WHERE ISNULL(is_active,1) = 1 ORDER BY emp_code");
            searchEmp.Language = _language;
            searchEmp.ApplyTheme(_isDarkMode);
            // The search list is rebuilt from scratch, and its first entry carries an empty code
            // that SetEmp turns into "no employee filter".
            searchEmp.Clear();
            searchEmp.AddItem(_language == 0 ? "— الكل —" : "— All —", "");
            foreach (DataRow r in dt.Rows)
            {
                string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                string nm = r["ename"]?.ToString()?.Trim() ?? "";
                // Rows with a blank code are skipped, since an empty code would mean "All" when
                // selected.
                if (string.IsNullOrEmpty(code)) continue;
                // The indexer overwrites, so for a repeated code the last row's name is the one
                // kept.
                _empNames[code] = nm;
                searchEmp.AddItem($"{code} - {nm}", code);
            }
        }
        catch { }
    }

    private void SetEmp(string? code)
    {
        // A null code is stored as "", which LoadData treats as no employee filter.
        _filterEmp = code ?? "";
        txtEmpDisplay.Text = string.IsNullOrEmpty(_filterEmp)
            ? (_language == 0 ? "— الكل —" : "— All —")
            : (_empNames.TryGetValue(_filterEmp, out string? nm) ? $"{_filterEmp} - {nm}" : _filterEmp);
    }

    /// <summary>
    /// Clicking the employee box opens the popup and the search control inside it.
    /// </summary>
    private void EmpPicker_Click(object sender, MouseButtonEventArgs e) { popEmp.IsOpen = true; searchEmp.Open(); }
    /// <summary>
    /// Choosing an employee reloads right away. No press of the Load button is needed.
    /// </summary>
    private void searchEmp_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e) { SetEmp(e.Code ?? ""); popEmp.IsOpen = false; LoadData(); }
    private void searchEmp_SearchClosed(object sender, EventArgs e) => popEmp.IsOpen = false;
    private void BtnLoad_Click(object s, RoutedEventArgs e) => LoadData();

    // ═══════════════════════════════════════════
    // تحميل البيانات
    // ═══════════════════════════════════════════
    private void LoadData()
    {
        // Clearing _items drops the grid selection, so _editId is reset to match. Decide saves the
        // Id before it calls this.
        _items.Clear();
        _editId = 0;
        try
        {
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // job_titles has aname and ename columns. ISNULL in the query falls back to aname.
            string jname = _language == 0 ? "aname" : "ename";

            // For example, an empty From box becomes today minus 30 days and an empty To box
            // becomes today, both as yyyy-MM-dd.
            string from = SafeDate(dpFrom.Text, DateTime.Today.AddDays(-30));
            string to = SafeDate(dpTo.Text, DateTime.Today);
            // Soft-deleted rows are excluded, and BETWEEN includes both end dates.
            string where = $"WHERE g.is_deleted = 0 AND g.gap_date BETWEEN '{from}' AND '{to}'";
            // The stored code is trimmed before comparing, so codes saved with padding still match
            // the trimmed code from the picker.
            if (!string.IsNullOrEmpty(_filterEmp)) where += $" AND LTRIM(RTRIM(g.emp_code)) = N'{DatabaseHelper.SafeString(_filterEmp)}'";
            string status = cmbFilterStatus.SelectedValue?.ToString() ?? "";
            if (!string.IsNullOrEmpty(status)) where += $" AND g.review_status = N'{DatabaseHelper.SafeString(status)}'";

            // The LEFT JOINs keep a gap listed even when no employee or job title matches it. Rows
            // are ordered newest start first, with Id breaking ties.
            var dt = DatabaseHelper.ExecuteQuery($@"
SELECT g.*, ISNULL(e.{nameCol}, e.full_name_en) AS emp_name, ISNULL(t.{jname}, t.aname) AS job_name
FROM {TABLE_NAME} g
LEFT JOIN employees  e ON LTRIM(RTRIM(g.emp_code)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN job_titles t ON t.code = g.job_title_id
{where}
ORDER BY g.started_at DESC, g.Id DESC");

            foreach (DataRow r in dt.Rows)
            {
                // Each row keeps raw fields plus the evidence fields that ShowEvidence reads:
                // battery, platform, reboot, distance, challenge times, alerts and response.
                _items.Add(new PresenceGapRow
                {
                    DbId = IntOf(r["Id"]),
                    GapCode = r["gap_code"]?.ToString()?.Trim() ?? "",
                    EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                    EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                    JobName = r["job_name"]?.ToString()?.Trim() ?? "—",
                    StartedAt = DtOf(r["started_at"]),
                    EndedAt = DtOf(r["ended_at"]),
                    Minutes = IntOf(r["minutes"]),
                    TriggerRule = r["trigger_rule"]?.ToString()?.Trim() ?? "",
                    LastLat = NullDecOf(r["last_lat"]),
                    LastLng = NullDecOf(r["last_lng"]),
                    LastDistanceM = IntOf(r["last_distance_m"]),
                    BatteryPct = NullIntOf(r["battery_pct_at_last_beat"]),
                    DevicePlatform = r["device_platform"]?.ToString()?.Trim() ?? "",
                    WasRebooted = BoolOf(r["was_rebooted"]),
                    ChallengeSentAt = DtOf(r["challenge_sent_at"]),
                    ChallengeRespondedAt = DtOf(r["challenge_responded_at"]),
                    AlertsSent = IntOf(r["alerts_sent"]),
                    ResponseStatus = r["response_status"]?.ToString()?.Trim() ?? "Pending",
                    ReviewStatus = r["review_status"]?.ToString()?.Trim() ?? "Pending",
                    DeductedMinutes = IntOf(r["deducted_minutes"]),
                    ReviewNote = r["review_note"]?.ToString()?.Trim() ?? ""
                });
            }

            // The count shows the loaded rows, meaning those that passed the current filters.
            txtRecordsCount.Text = _language == 0 ? $"{_items.Count} فجوة" : $"{_items.Count} gaps";
            UpdateDashboard();
            // The panel returns to its placeholder because the reload has dropped the selection.
            ShowEvidence(null);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // ═══════════════════════════════════════════
    // Dashboard
    // ═══════════════════════════════════════════
    private void UpdateDashboard()
    {
        // Every count comes from the loaded rows, so the dashboard follows the active filters and
        // not the whole table.
        int pending = _items.Count(i => i.ReviewStatus == "Pending");
        int excused = _items.Count(i => i.ReviewStatus == "Excused");
        int deducted = _items.Count(i => i.ReviewStatus == "Deducted");
        // Only Deducted rows add to the minutes. An excused or reopened gap adds nothing, since
        // Decide writes 0 for it.
        int minutes = _items.Where(i => i.ReviewStatus == "Deducted").Sum(i => i.DeductedMinutes);

        txtKPending.Text = pending.ToString(CultureInfo.InvariantCulture);
        txtKExcused.Text = excused.ToString(CultureInfo.InvariantCulture);
        txtKDeducted.Text = deducted.ToString(CultureInfo.InvariantCulture);
        txtKMinutes.Text = minutes.ToString(CultureInfo.InvariantCulture);

        // المعذورة / (المعذورة + المخصومة) فقط: لو حسبناها على الإجمالي،
        // فجوات "بانتظار المراجعة" ستُدخل ضمن المقام وتعطي نسبة أقل مما يوحي به اللون.
        int decided = excused + deducted;
        // For example, 3 excused and 1 deducted give round(300/4) = 75%. When nothing is decided
        // yet the result is 0, which avoids a division by zero.
        int pct = decided > 0 ? (int)Math.Round(excused * 100.0 / decided) : 0;
        txtKExcusedPct.Text = $"{pct}%";
    }

    // ═══════════════════════════════════════════
    // الأدلة
    // ═══════════════════════════════════════════

    private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        // When the selection is cleared, _editId is reset, so the decision buttons refuse until a
        // row is picked again.
        if (dgData.SelectedItem is not PresenceGapRow it) { _editId = 0; ShowEvidence(null); return; }
        _editId = it.DbId;
        txtReviewNote.Text = it.ReviewNote;
        // The deduct box is prefilled with the minutes already deducted, or with the whole gap
        // when none were. For example, an undecided 25-minute gap shows 25.
        txtDeductMinutes.Text = (it.DeductedMinutes > 0 ? it.DeductedMinutes : it.Minutes).ToString(CultureInfo.InvariantCulture);
        ShowEvidence(it);
    }

    /// <summary>
    /// تعرض المؤشرات في الاتجاهين معاً دون دمجها أو الترجيح بينها — القرار للمدير.
    /// </summary>
    private void ShowEvidence(PresenceGapRow? it)
    {
        // During construction, before the named elements exist, both can be null, so the method
        // does nothing.
        if (txtEvidence == null || brdEvidence == null) return; // قبل أول رسم
        bool ar = _language == 0;

        if (it == null)
        {
            brdEvidence.Background = TB(_isDarkMode ? "#1E293B" : "#F1F5F9");
            brdEvidence.BorderBrush = TB(_isDarkMode ? "#334155" : "#CBD5E1");
            txtEvidence.Foreground = TB(_isDarkMode ? "#94A3B8" : "#475569");
            txtEvidence.Text = ar ? "اختر فجوة من الجدول لعرض أدلتها" : "Select a gap from the grid to see its evidence";
            return;
        }

        var evidence = new List<string>();  // ضدّ التحايل — في صالح العذر
        var suspicion = new List<string>(); // يقوّي التحايل

        // A battery at or below 15% counts toward an excuse and one above 40% toward suspicion. A
        // level from 16 to 40, or a null level, adds neither.
        if (it.BatteryPct is int b && b <= 15) evidence.Add(ar ? $"البطارية كانت {b}% عند آخر نبضة — الأرجح أن الجهاز انطفأ" : $"battery was {b}% at the last beat — the device probably died");
        if (it.WasRebooted) evidence.Add(ar ? "الجهاز عمل ريستارت" : "the device rebooted");
        // The iOS note is added only for NoHeartbeat gaps, and the platform match ignores case.
        if (string.Equals(it.DevicePlatform, "iOS", StringComparison.OrdinalIgnoreCase) && it.TriggerRule == "NoHeartbeat")
            evidence.Add(ar ? "الجهاز iOS — النظام يعلّق التطبيق من تلقاء نفسه" : "an iOS device — the OS suspends apps on its own");
        // This applies only when the distance is between 1 and 100 m and the rule is not Outside.
        // A distance of 0 adds nothing here.
        if (it.LastDistanceM > 0 && it.LastDistanceM <= 100 && it.TriggerRule != "Outside")
            evidence.Add(ar ? $"آخر موقع مسجَّل كان داخل النطاق (على بُعد {it.LastDistanceM} م)" : $"the last recorded position was inside the site ({it.LastDistanceM} m away)");

        // A missed response counts as suspicion only when at least one alert was actually sent.
        if (it.ResponseStatus == "Missed" && it.AlertsSent > 0)
            suspicion.Add(ar ? $"وصله {it.AlertsSent} تنبيه ولم يرد" : $"received {it.AlertsSent} alerts and did not respond");
        // For Outside gaps any positive last distance is listed as suspicion, whatever its size.
        if (it.TriggerRule == "Outside" && it.LastDistanceM > 0)
            suspicion.Add(ar ? $"كان على بُعد {it.LastDistanceM} م خارج النطاق" : $"was {it.LastDistanceM} m outside the site");
        if (it.BatteryPct is int b2 && b2 > 40 && it.TriggerRule == "NoHeartbeat")
            suspicion.Add(ar ? $"البطارية كانت {b2}% — انقطاع النبضة غير مبرَّر بنفاد الشحن" : $"battery was {b2}% — a dead battery does not explain the lost heartbeat");

        string platform = string.IsNullOrEmpty(it.DevicePlatform) ? "—" : it.DevicePlatform;
        // Coordinates are shown only when both are present, with up to six decimals and trailing
        // zeros dropped. For example, 24.5 prints as 24.5.
        string coords = it.LastLat.HasValue && it.LastLng.HasValue
            ? $"{it.LastLat.Value.ToString("0.######", CultureInfo.InvariantCulture)}, {it.LastLng.Value.ToString("0.######", CultureInfo.InvariantCulture)}" : "—";
        // Only the time of day is shown for the challenge and the reply.
        string challenge = it.ChallengeSentAt?.ToString("HH:mm") ?? "—";
        string response = it.ChallengeRespondedAt?.ToString("HH:mm") ?? "—";

        string header = ar
            ? $"📄 {it.GapCode} · {it.EmpName} ({it.EmpCode}) · {it.JobName}\n" +
              $"⏱️ من {it.StartDisplay} إلى {it.EndDisplay} — {it.Minutes} دقيقة · القاعدة: {it.RuleDisplay}\n" +
              $"📍 آخر إحداثيات: {coords} · المسافة: {it.LastDistanceM} م · 🔋 {it.BatteryDisplay} · 📱 {platform}" +
              (it.WasRebooted ? " · ♻️ حصل ريستارت" : "") + "\n" +
              $"🔔 التحدي: أُرسل {challenge} · {it.AlertsSent} تنبيه · الرد: {response} ({it.ResponseDisplay})"
            : $"📄 {it.GapCode} · {it.EmpName} ({it.EmpCode}) · {it.JobName}\n" +
              $"⏱️ From {it.StartDisplay} to {it.EndDisplay} — {it.Minutes} min · Rule: {it.RuleDisplay}\n" +
              $"📍 Last position: {coords} · distance: {it.LastDistanceM} m · 🔋 {it.BatteryDisplay} · 📱 {platform}" +
              (it.WasRebooted ? " · ♻️ rebooted" : "") + "\n" +
              $"🔔 Challenge: sent {challenge} · {it.AlertsSent} alerts · replied: {response} ({it.ResponseDisplay})";

        // The colour and verdict depend only on which of the two lists is empty. Green means only
        // excuse indicators, red only suspicion, amber both, and grey neither.
        string verdict; string bg, border, fg;
        if (evidence.Count > 0 && suspicion.Count == 0)
        {
            bg = _isDarkMode ? "#0F2A1A" : "#F0FDF4"; border = _isDarkMode ? "#166534" : "#BBF7D0"; fg = _isDarkMode ? "#86EFAC" : "#166534";
            verdict = (ar ? "\n✅ مؤشرات تُرجّح العذر: " : "\n✅ Points toward an excuse: ") + string.Join(ar ? " · " : " · ", evidence);
        }
        else if (suspicion.Count > 0 && evidence.Count == 0)
        {
            bg = _isDarkMode ? "#3B1417" : "#FEF2F2"; border = _isDarkMode ? "#7F1D1D" : "#FECACA"; fg = _isDarkMode ? "#FCA5A5" : "#991B1B";
            verdict = (ar ? "\n⚠️ مؤشرات تُرجّح التحايل: " : "\n⚠️ Points toward evasion: ") + string.Join(ar ? " · " : " · ", suspicion);
        }
        else if (suspicion.Count > 0 && evidence.Count > 0)
        {
            // لا نحسم — هنا يجب على المدير أن يكتب سبب قراره، وهو مسؤول عنه لا النظام.
            bg = _isDarkMode ? "#3A2A08" : "#FFFBEB"; border = _isDarkMode ? "#92400E" : "#FDE68A"; fg = _isDarkMode ? "#FCD34D" : "#92400E";
            // In the mixed case the "for" list is the suspicion list and the "against" list is the
            // evidence list.
            verdict = (ar ? "\n⚖️ الأدلة متعارضة — مع: " : "\n⚖️ Mixed evidence — for: ") + string.Join(" · ", suspicion) +
                      (ar ? "  |  ضد: " : "  |  against: ") + string.Join(" · ", evidence);
        }
        else
        {
            // With no indicators on either side, the panel shows a neutral note and no lists.
            bg = _isDarkMode ? "#1E293B" : "#F1F5F9"; border = _isDarkMode ? "#334155" : "#CBD5E1"; fg = _isDarkMode ? "#CBD5E1" : "#475569";
            verdict = ar ? "\nℹ️ لا توجد مؤشرات حاسمة في الاتجاهين — القرار تقديري." : "\nℹ️ No decisive indicators either way — this is a judgement call.";
        }

        brdEvidence.Background = TB(bg);
        brdEvidence.BorderBrush = TB(border);
        txtEvidence.Foreground = TB(fg);
        // The header always comes first, and the verdict starts on its own line because each
        // verdict string begins with a newline.
        txtEvidence.Text = header + verdict;
    }

    // ═══════════════════════════════════════════
    // القرار
    // ═══════════════════════════════════════════

    private bool GuardDecision()
    {
        // Permission is checked before selection, so a user without edit rights sees the
        // permission message even with no row selected.
        if (!PermissionGate.CanEditScreen("attendance", FEATURE))
        {
            Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
            return false;
        }
        if (_editId <= 0)
        {
            Tools.msgs.Show(_language == 0 ? "اختر فجوة من الجدول أولاً" : "Select a gap from the grid first");
            return false;
        }
        return true;
    }

    /// <summary>
    /// An excuse always writes 0 deducted minutes, so the gap adds nothing to the dashboard's
    /// minute total.
    /// </summary>
    private void BtnExcuse_Click(object s, RoutedEventArgs e) => Decide("Excused", 0);

    private void BtnDeduct_Click(object s, RoutedEventArgs e)
    {
        // With no selection this is null. The fallback then becomes 0, the upper-bound check is
        // skipped, and the guard in Decide stops the action.
        var it = _items.FirstOrDefault(i => i.DbId == _editId);
        // For example, on a 25-minute gap a blank box gives 25, "30" is rejected as more than the
        // gap, and "-5" is rejected as negative.
        int dedMin = NumI(txtDeductMinutes.Text, it?.Minutes ?? 0);
        if (dedMin < 0) { Tools.msgs.Show(_language == 0 ? "❌ لا يجوز إدخال دقائق سالبة" : "❌ Negative minutes are not allowed"); return; }
        if (it != null && dedMin > it.Minutes)
        { Tools.msgs.Show(_language == 0 ? $"❌ لا يمكن خصم {dedMin} دقيقة من فجوة مدتها {it.Minutes} دقيقة" : $"❌ Cannot deduct {dedMin} minutes from a {it.Minutes}-minute gap"); return; }
        // A written reason is required only for deductions. Excuse and reopen can save an empty
        // note.
        if (string.IsNullOrWhiteSpace(txtReviewNote.Text))
        { Tools.msgs.Show(_language == 0 ? "اكتب سبب الخصم — فهذا القرار يؤثر على أجر الموظف" : "Enter a reason for the deduction — this affects the employee's pay"); return; }
        Decide("Deducted", dedMin);
    }

    private void BtnReopen_Click(object s, RoutedEventArgs e)
    {
        // The guard runs before the confirmation so the question is never asked of a user who
        // cannot act. Decide then skips the repeat check.
        if (!GuardDecision()) return;
        if (!Tools.msk_ask.Show(_language == 0 ? "إعادة فتح الفجوة للمراجعة من جديد؟" : "Reopen this gap for review?")) return;
        Decide("Pending", 0, skipGuard: true);
    }

    private void Decide(string review, int deductMinutes, bool skipGuard = false)
    {
        if (!skipGuard && !GuardDecision()) return;
        // Even when the guard is skipped, nothing is written without a selected Id.
        if (skipGuard && _editId <= 0) return;
        try
        {
            // The escaped note goes into the SQL. The sync payload below takes the raw trimmed
            // text.
            string note = DatabaseHelper.SafeString(txtReviewNote.Text?.Trim() ?? "");

            // Every decision, a reopen included, overwrites the reviewer and review time as well
            // as the modification stamps.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET
                    review_status=N'{review}', deducted_minutes={deductMinutes},
                    review_note=N'{note}', reviewed_by={App.UserCode}, reviewed_at=GETDATE(),
                    modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE Id={_editId}");

            if (_syncService != null)
            {
                // The gap code is read from the list before the reload below. The same object is
                // passed as both arguments of TrackUpdate.
                var row = new { gap_code = _items.FirstOrDefault(i => i.DbId == _editId)?.GapCode ?? "", review_status = review,
                                deducted_minutes = deductMinutes, review_note = txtReviewNote.Text?.Trim() ?? "", UserCode = App.UserCode };
                _syncService.TrackUpdate(TABLE_NAME, _editId, row, row);
            }

            string msg = review switch
            {
                "Excused" => _language == 0 ? "✅ تم اعتبارها معذورة — لن يُخصم أي وقت" : "✅ Marked excused — no time deducted",
                "Deducted" => _language == 0 ? $"➖ تم خصم {deductMinutes} دقيقة" : $"➖ {deductMinutes} minutes deducted",
                _ => _language == 0 ? "↺ أُعيد فتحها للمراجعة" : "↺ Reopened for review",
            };
            UpdateStatus(msg, true);

            // The Id is kept because LoadData resets _editId. Setting SelectedItem again fires the
            // selection handler, which restores _editId, the note, the minutes box and the
            // evidence.
            int keep = _editId;
            LoadData();
            var again = _items.FirstOrDefault(i => i.DbId == keep);
            // When the row no longer matches the filters, for example a status filter of Pending
            // after a decision, it is not found and nothing is selected.
            if (again != null) { dgData.SelectedItem = again; dgData.ScrollIntoView(again); }
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // ═══════════════════════════════════════════
    // أزرار عامة + طباعة
    // ═══════════════════════════════════════════
    private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "PresenceGapsPage", _language);
    /// <summary>
    /// Minimize only collapses the page. It keeps its state and loaded data.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        // Inside the desktop window the host closes the page. Otherwise, when the parent is a
        // ContentControl, the page is detached from it.
        if (Window.GetWindow(this) is desktop ds) { ds.CloseCurrentPage(); return; }
        if (Parent is ContentControl cc) cc.Content = null;
    }

    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        try
        {
            // Printing an empty list is refused with a status message, and no report fields are
            // touched.
            if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

            // The report's titles, columns and rows are passed through static fields on App, which
            // the preview window reads.
            App.rep_hed1 = txtPageTitle.Text;
            App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblKMinutes.Text}: {txtKMinutes.Text}";
            App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";

            // The column arrays are reset before the eight used columns are filled, so settings
            // left by an earlier report do not carry over.
            for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
            for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

            App.doc_orin = "2";

            // Widths and headers are set for columns 1–8. The header texts come from the grid
            // columns, so they follow the current language.
            App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 5;
            App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 4;
            App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmp.Header?.ToString() ?? "";
            App.rep_cols[3] = colJob.Header?.ToString() ?? ""; App.rep_cols[4] = colStart.Header?.ToString() ?? "";
            App.rep_cols[5] = colMinutes.Header?.ToString() ?? ""; App.rep_cols[6] = colRule.Header?.ToString() ?? "";
            App.rep_cols[7] = colDeducted.Header?.ToString() ?? ""; App.rep_cols[8] = colReview.Header?.ToString() ?? "";

            // Each array has one more slot than there are rows. Only the first _items.Count
            // entries of data1–data8 are filled, and the rest stay null.
            int n = _items.Count + 1;
            App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
            App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
            App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
            App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
            App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
            App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
            App.data25 = new string[n]; App.data26 = new string[n];
            App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
            App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
            App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
            App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
            App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
            App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
            App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
            App.datalast13 = new string[n]; App.datalast14 = new string[n];
            App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

            // The rows are copied in the grid's current order, using the same display texts that
            // the grid shows.
            for (int i = 0; i < _items.Count; i++)
            {
                App.data1[i] = _items[i].GapCode; App.data2[i] = _items[i].EmpName; App.data3[i] = _items[i].JobName;
                App.data4[i] = _items[i].StartDisplay; App.data5[i] = _items[i].Minutes.ToString(CultureInfo.InvariantCulture);
                App.data6[i] = _items[i].RuleDisplay; App.data7[i] = _items[i].DeductedMinutes.ToString(CultureInfo.InvariantCulture);
                App.data8[i] = _items[i].ReviewDisplay;
            }

            App.ReportName = txtPageTitle.Text;
            var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
            preview.ApplyTheme(_isDarkMode);
            preview.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // ═══════════════════════════════════════════
    // الثيم / اللغة
    // ═══════════════════════════════════════════
    public void ApplyTheme(bool isDarkMode)
    {
        // The mode is stored first because ShowEvidence below reads _isDarkMode to pick its
        // colours.
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            // The brushes are replaced in the page's resource dictionary, so elements that refer
            // to these keys dynamically pick up the new colours.
            Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
            Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
            Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
            Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
            Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
            Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
            Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
        }
        // The form card is set directly instead of through a resource key.
        cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        searchEmp?.ApplyTheme(isDarkMode);
        ShowEvidence(dgData.SelectedItem as PresenceGapRow); // لوحة الأدلة لها ألوانها، والثيم يغيّر لونها
        // The grid rows are refreshed so their styles are applied again with the new brushes.
        dgData.Items.Refresh();
    }

    private void ApplyLanguage()
    {
        // Language 0 is Arabic with right-to-left layout. Any other value gives English with
        // left-to-right layout.
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "مراجعة فجوات التواجد";
            txtPageSubtitle.Text = "كل فجوة بأدلتها — القرار للمدير: عذر أو خصم";
            lblFilterEmp.Text = "👤 الموظف:"; lblFilterStatus.Text = "🚦 الحالة:";
            lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
            txtLoadBtn.Text = "تحميل";
            lblKPending.Text = "بانتظار المراجعة"; lblKExcused.Text = "معذورة";
            lblKDeducted.Text = "مخصومة"; lblKMinutes.Text = "دقائق مخصومة"; lblKExcusedPct.Text = "نسبة العذر";
            lblReviewNote.Text = "📝 سبب القرار:"; lblDeductMin.Text = "➖ دقائق الخصم:";
            txtExcuseBtn.Text = "عذر"; txtDeductBtn.Text = "خصم"; txtReopenBtn.Text = "إعادة فتح";
            lblGridTitle.Text = "فجوات التواجد"; txtStatusBar.Text = "جاهز";
            colCode.Header = "الكود"; colEmp.Header = "الموظف"; colJob.Header = "الوظيفة";
            colStart.Header = "من"; colMinutes.Header = "المدة (د)"; colRule.Header = "القاعدة";
            colResponse.Header = "الاستجابة"; colBattery.Header = "البطارية";
            colDeducted.Header = "مخصوم (د)"; colReview.Header = "القرار";
            txtHint.Text = "💡 لو نسبة العذر تجاوزت 30% فالعتبات ضيقة أكثر من اللازم — وسّعها من شاشة الإعدادات";
            // The employee box is reset only when no employee is chosen, so a selected "code -
            // name" stays visible.
            if (string.IsNullOrEmpty(_filterEmp)) txtEmpDisplay.Text = "— الكل —";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Presence Gap Review";
            txtPageSubtitle.Text = "Every gap with its evidence — the manager decides: excuse or deduct";
            lblFilterEmp.Text = "👤 Employee:"; lblFilterStatus.Text = "🚦 Status:";
            lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
            txtLoadBtn.Text = "Load";
            lblKPending.Text = "Awaiting review"; lblKExcused.Text = "Excused";
            lblKDeducted.Text = "Deducted"; lblKMinutes.Text = "Minutes deducted"; lblKExcusedPct.Text = "Excused rate";
            lblReviewNote.Text = "📝 Reason:"; lblDeductMin.Text = "➖ Minutes to deduct:";
            txtExcuseBtn.Text = "Excuse"; txtDeductBtn.Text = "Deduct"; txtReopenBtn.Text = "Reopen";
            lblGridTitle.Text = "Presence gaps"; txtStatusBar.Text = "Ready";
            colCode.Header = "Code"; colEmp.Header = "Employee"; colJob.Header = "Job";
            colStart.Header = "From"; colMinutes.Header = "Minutes"; colRule.Header = "Rule";
            colResponse.Header = "Response"; colBattery.Header = "Battery";
            colDeducted.Header = "Deducted"; colReview.Header = "Decision";
            txtHint.Text = "💡 If the excused rate passes 30% the thresholds are too tight — widen them in the settings screen";
            if (string.IsNullOrEmpty(_filterEmp)) txtEmpDisplay.Text = "— All —";
        }
        // The search control is told the language only once it exists.
        if (searchEmp != null) searchEmp.Language = _language;
    }
}
