/*
 * Edits one company's presence-verification settings row: it loads the newest non-deleted row for
 * the current company into check boxes and text boxes, or shows built-in defaults when none
 * exists. Every edit reads the controls back into a Vals snapshot, runs Validate on it and redraws
 * a coloured preview that describes what the settings would do or why they are invalid. Save
 * repeats that read and validation, then updates the row when _rowId is known or inserts one and
 * captures its Id, so later saves update it. After a successful write the saved values are
 * reported to the sync service when one exists.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance5
{
    /// <summary>
    /// الإعدادات العالمية للتحقق من التواجد — صف واحد لكل شركة.
    /// الشاشة *محرِّر صريح*، فلا تحفظ قيمة إلا بضغط «حفظ». ويُسجَّل كل حفظ لدى
    /// خدمة المزامنة لأنه تغيير على بيانات مرجعية رئيسية.
    /// </summary>
    public partial class PresenceSettingsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used in the SELECT, UPDATE and INSERT statements and as the table key passed
        /// to the sync service; the query that reads back a new row's Id spells the name out
        /// instead.
        /// </summary>
        private const string TABLE_NAME = "attendance_liveness_settings";
        /// <summary>يطابق نوع الفعل المصرَّح به في \`permissions\` تحت شاشة «الحضور» (attendance).</summary>
        private const string FEATURE = "presence_verification";

        /// <summary>
        /// 0 selects Arabic with right-to-left layout; any other value selects English.
        /// </summary>
        private int _language = 0;
        /// <summary>
        /// Read by UpdatePreview and ApplyTheme to pick dark or light colours, so ApplyTheme must
        /// set it before it redraws the preview.
        /// </summary>
        private bool _isDarkMode = false;
        /// <summary>null إن رُفض الوصول أو لم يتوفر نص الاتصال.</summary>
        private SyncService _syncService;
        /// <summary>
        /// Id of the row being edited; 0 means no saved row is known, so Save takes the insert path
        /// and needs add permission instead of edit permission.
        /// </summary>
        private int _rowId = 0;

        public PresenceSettingsPage()
        {
            InitializeComponent();

            // When access is refused the constructor stops here, leaving the sync service null,
            // the language and theme unapplied and no data loaded.
            if (!PermissionGate.RequireAccess(this, "attendance", FEATURE, true)) return;
            // Button permissions are reapplied each time the page raises Loaded, after its buttons
            // exist in the visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance", FEATURE);

            _language  = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A failure while building the sync service is ignored, so the page still works and
            // Save just skips change tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language and theme go first so the status text and colours exist before loading.
            // Handlers are wired before LoadData, so each value LoadData writes into a box also
            // refreshes the preview.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            WireLivePreview();
            LoadData();
        }

        // =====================================================
        // تحويل آمن للأرقام
        // =====================================================
        private static int NumI(string t, int fallback)
        {
            // Null becomes empty and surrounding spaces are removed before parsing.
            var s = (t ?? "").Trim();
            // Invariant parsing with NumberStyles.Any comes first, so "1,000" yields 1000. If it
            // fails, parsing is retried with the current culture. Empty or unreadable text returns
            // the fallback, but a parsed 0 or negative value is returned as is and left for
            // Validate to reject.
            if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v)) return v;
            return int.TryParse(s, out v) ? v : fallback;
        }

        private static int IntOf(object o, int fallback = 0)
        {
            // Both a null object and a database NULL return the fallback, so a missing column
            // value falls back to the screen default.
            if (o == null || o == DBNull.Value) return fallback;
            // Any conversion failure returns the fallback instead of throwing.
            try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); } catch { return fallback; }
        }

        private static bool BoolOf(object o, bool fallback = false)
        {
            // A NULL bit column returns the fallback; LoadData passes true for the rule and
            // approval switches, so NULL reads as on.
            if (o == null || o == DBNull.Value) return fallback;
            try { return Convert.ToBoolean(o); } catch { return fallback; }
        }

        /// <summary>
        /// Formats a flag as the 1 or 0 literal written into the bit columns of the SQL text.
        /// </summary>
        private static string B(bool v) => v ? "1" : "0";

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call; a malformed string throws from
        /// the converter.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // =====================================================
        // الرسائل والحالة
        // =====================================================
        private void UpdateStatus(string msg, bool ok)
        {
            // The toast runs inside its own try so that if it fails, the status bar text and
            // indicator still update.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // =====================================================
        // تحميل — يقرأ من الجدول مباشرة ويُظهر الافتراضي إن لم يوجد صف
        // =====================================================
        private void LoadData()
        {
            // Any database or conversion error is shown in the status bar. The preview is still
            // redrawn afterwards, whatever the boxes hold.
            try
            {
                // نقرأ الأعمدة بالأسماء لا بالأرقام.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 * FROM {TABLE_NAME}
                    WHERE is_deleted = 0 AND ISNULL(company_id, {App.CompanyId}) = {App.CompanyId} ORDER BY Id DESC");

                // No matching row: _rowId is reset to 0 so the next Save inserts, and the defaults
                // are shown but not written until Save.
                if (dt.Rows.Count == 0)
                {
                    _rowId = 0;
                    ApplyDefaults();
                    UpdateStatus(_language == 0
                        ? "لا توجد إعدادات محفوظة — معروضة القيم الافتراضية"
                        : "No saved settings — showing defaults", true);
                    UpdatePreview();
                    return;
                }

                // ISNULL(company_id, X) = X also matches rows whose company_id is NULL. ORDER BY
                // Id DESC with TOP 1 picks the newest matching row.
                var r = dt.Rows[0];
                _rowId = IntOf(r["Id"]);

                // Each read falls back to the same value ApplyDefaults uses when the column is
                // NULL or unreadable; only the master switch falls back to off.
                chkEnabled.IsChecked        = BoolOf(r["is_enabled"]);
                chkRuleStill.IsChecked      = BoolOf(r["rule_still_enabled"], true);
                chkRuleOutside.IsChecked    = BoolOf(r["rule_outside_enabled"], true);
                chkRuleHeartbeat.IsChecked  = BoolOf(r["rule_heartbeat_enabled"], true);
                chkRequireApproval.IsChecked = BoolOf(r["require_manager_approval"], true);

                // Numbers are formatted with the invariant culture so that NumI's first, invariant
                // parse reads them back unchanged.
                txtStillMinutes.Text     = IntOf(r["rule_still_minutes"], 10).ToString(CultureInfo.InvariantCulture);
                txtOutsideMinutes.Text   = IntOf(r["rule_outside_minutes"], 30).ToString(CultureInfo.InvariantCulture);
                txtHeartbeatMinutes.Text = IntOf(r["heartbeat_minutes"], 5).ToString(CultureInfo.InvariantCulture);
                txtGapAndroid.Text       = IntOf(r["gap_threshold_android_minutes"], 15).ToString(CultureInfo.InvariantCulture);
                txtGapIos.Text           = IntOf(r["gap_threshold_ios_minutes"], 30).ToString(CultureInfo.InvariantCulture);
                txtMaxChecks.Text        = IntOf(r["max_checks_per_shift"], 4).ToString(CultureInfo.InvariantCulture);
                txtMinGapChecks.Text     = IntOf(r["min_gap_between_checks_minutes"], 90).ToString(CultureInfo.InvariantCulture);
                txtAlertCount.Text       = IntOf(r["alert_count"], 3).ToString(CultureInfo.InvariantCulture);
                txtAlertInterval.Text    = IntOf(r["alert_interval_minutes"], 2).ToString(CultureInfo.InvariantCulture);
                txtGrace.Text            = IntOf(r["response_grace_minutes"], 15).ToString(CultureInfo.InvariantCulture);
                txtSkipUsed.Text         = IntOf(r["skip_if_device_used_minutes"], 5).ToString(CultureInfo.InvariantCulture);
                txtDailyGrace.Text       = IntOf(r["daily_grace_minutes"], 0).ToString(CultureInfo.InvariantCulture);
                // Notes come back trimmed, and a NULL column becomes empty text.
                txtNotes.Text            = r["notes"]?.ToString()?.Trim() ?? "";

                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
            UpdatePreview();
        }

        /// <summary>القيم الافتراضية المصرَّح بها — تُطبَّق في الذاكرة فقط حتى يضغط المستخدم حفظ.</summary>
        private void ApplyDefaults()
        {
            // These values match the fallbacks in LoadData and ReadValues, so an empty box, a NULL
            // column and a reset all give the same number; the master switch starts off.
            chkEnabled.IsChecked         = false;
            chkRuleStill.IsChecked       = true;
            chkRuleOutside.IsChecked     = true;
            chkRuleHeartbeat.IsChecked   = true;
            chkRequireApproval.IsChecked = true;

            txtStillMinutes.Text     = "10";
            txtOutsideMinutes.Text   = "30";
            txtHeartbeatMinutes.Text = "5";
            txtGapAndroid.Text       = "15";
            txtGapIos.Text           = "30";
            txtMaxChecks.Text        = "4";
            txtMinGapChecks.Text     = "90";
            txtAlertCount.Text       = "3";
            txtAlertInterval.Text    = "2";
            txtGrace.Text            = "15";
            txtSkipUsed.Text         = "5";
            txtDailyGrace.Text       = "0";
            txtNotes.Text            = "";
        }

        /// <summary>
        /// Resetting only changes the controls; nothing is written until Save.
        /// </summary>
        private void BtnReset_Click(object s, RoutedEventArgs e)
        {
            // A negative answer to the confirmation leaves every control unchanged.
            if (!msk_ask.Show(_language == 0
                ? "إرجاع كل القيم للافتراضي؟ (لن يُحفظ إلا بالضغط على حفظ)"
                : "Reset every value to its default? (nothing is saved until you press Save)"))
                return;

            ApplyDefaults();
            UpdatePreview();
            UpdateStatus(_language == 0 ? "↺ رجعت للافتراضي — اضغط حفظ للتطبيق" : "↺ Defaults restored — press Save to apply", true);
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The branch is chosen from _rowId: a known row needs edit permission on the
            // attendance screen feature, a new one needs add permission.
            bool isEdit = _rowId > 0;
            if (isEdit ? !PermissionGate.CanEditScreen("attendance", FEATURE)
                       : !PermissionGate.CanAddScreen("attendance", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            // Values are read and checked before any SQL runs, so an invalid form never reaches
            // the database.
            var v = ReadValues();
            var error = Validate(v);
            // Only the first failing rule is shown; fixing it may reveal the next.
            if (error != null) { msgs.Show(error); return; }

            try
            {
                // The notes text goes through DatabaseHelper.SafeString before it is embedded in
                // the N'...' literal; the numbers come from int fields and the flags from B.
                string noteSafe = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                string setClause = $@"is_enabled={B(v.Enabled)}, rule_still_enabled={B(v.StillOn)}, rule_still_minutes={v.StillMin},
                    rule_outside_enabled={B(v.OutsideOn)}, rule_outside_minutes={v.OutsideMin},
                    rule_heartbeat_enabled={B(v.HeartbeatOn)}, heartbeat_minutes={v.HeartbeatMin},
                    gap_threshold_android_minutes={v.GapAndroid}, gap_threshold_ios_minutes={v.GapIos},
                    max_checks_per_shift={v.MaxChecks}, min_gap_between_checks_minutes={v.MinGapChecks},
                    alert_count={v.AlertCount}, alert_interval_minutes={v.AlertInterval},
                    response_grace_minutes={v.Grace}, skip_if_device_used_minutes={v.SkipUsed},
                    daily_grace_minutes={v.DailyGrace}, require_manager_approval={B(v.RequireApproval)}, notes=N'{noteSafe}'";

                // Update path: the SET clause gets the modifying user and GETDATE(), and only the
                // row held in _rowId is changed.
                if (isEdit)
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET {setClause},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={_rowId}");
                else
                {
                    // Insert path: the row is stored as not deleted for the current company, with
                    // the current user in both created_by and Iding and the machine name in pc_nm,
                    // the same three values the next query filters on.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                        (is_enabled, rule_still_enabled, rule_still_minutes, rule_outside_enabled, rule_outside_minutes,
                         rule_heartbeat_enabled, heartbeat_minutes, gap_threshold_android_minutes, gap_threshold_ios_minutes,
                         max_checks_per_shift, min_gap_between_checks_minutes, alert_count, alert_interval_minutes,
                         response_grace_minutes, skip_if_device_used_minutes, daily_grace_minutes, require_manager_approval,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({B(v.Enabled)}, {B(v.StillOn)}, {v.StillMin}, {B(v.OutsideOn)}, {v.OutsideMin},
                         {B(v.HeartbeatOn)}, {v.HeartbeatMin}, {v.GapAndroid}, {v.GapIos},
                         {v.MaxChecks}, {v.MinGapChecks}, {v.AlertCount}, {v.AlertInterval},
                         {v.Grace}, {v.SkipUsed}, {v.DailyGrace}, {B(v.RequireApproval)},
                         N'{noteSafe}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // نقرأ معرّف الصف المُدرج للتو.
                    _rowId = DatabaseHelper.ExecuteScalar<int>(
                        $@"SELECT ISNULL(MAX(Id),0) FROM attendance_liveness_settings
                        WHERE company_id={App.CompanyId} AND created_by={App.UserCode} AND pc_nm=N'{Environment.MachineName}'");
                }

                // ---- تسجيل التغيير لدى خدمة المزامنة بالقيم المحفوظة دون المعرّف وحقول التدقيق.
                if (_syncService != null)
                {
                    // The tracked object carries the raw trimmed notes, not the escaped text used
                    // in SQL. The tracking calls are skipped when there is no sync service or when
                    // the SQL above throws.
                    var pk = new
                    {
                        is_enabled = v.Enabled,
                        rule_still_enabled = v.StillOn, rule_still_minutes = v.StillMin,
                        rule_outside_enabled = v.OutsideOn, rule_outside_minutes = v.OutsideMin,
                        rule_heartbeat_enabled = v.HeartbeatOn, heartbeat_minutes = v.HeartbeatMin,
                        gap_threshold_android_minutes = v.GapAndroid, gap_threshold_ios_minutes = v.GapIos,
                        max_checks_per_shift = v.MaxChecks, min_gap_between_checks_minutes = v.MinGapChecks,
                        alert_count = v.AlertCount, alert_interval_minutes = v.AlertInterval,
                        response_grace_minutes = v.Grace, skip_if_device_used_minutes = v.SkipUsed,
                        daily_grace_minutes = v.DailyGrace, require_manager_approval = v.RequireApproval,
                        notes = txtNotes.Text?.Trim() ?? ""
                    };
                    // An edit passes the same snapshot as both arguments of TrackUpdate; a new row
                    // is tracked as an insert with the Id just read.
                    if (isEdit) _syncService.TrackUpdate(TABLE_NAME, _rowId, pk, pk);
                    else        _syncService.TrackInsert(TABLE_NAME, _rowId, pk);
                }

                // The success message and preview refresh are reached only when the write and
                // tracking calls did not throw.
                UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                UpdatePreview();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // =====================================================
        // القراءة والتحقق
        // =====================================================
        private Vals ReadValues() => new Vals
        {
            Enabled         = chkEnabled.IsChecked == true,
            StillOn         = chkRuleStill.IsChecked == true,
            OutsideOn       = chkRuleOutside.IsChecked == true,
            HeartbeatOn     = chkRuleHeartbeat.IsChecked == true,
            RequireApproval = chkRequireApproval.IsChecked == true,
            StillMin        = NumI(txtStillMinutes.Text, 10),
            OutsideMin      = NumI(txtOutsideMinutes.Text, 30),
            HeartbeatMin    = NumI(txtHeartbeatMinutes.Text, 5),
            GapAndroid      = NumI(txtGapAndroid.Text, 15),
            GapIos          = NumI(txtGapIos.Text, 30),
            MaxChecks       = NumI(txtMaxChecks.Text, 4),
            MinGapChecks    = NumI(txtMinGapChecks.Text, 90),
            AlertCount      = NumI(txtAlertCount.Text, 3),
            AlertInterval   = NumI(txtAlertInterval.Text, 2),
            Grace           = NumI(txtGrace.Text, 15),
            SkipUsed        = NumI(txtSkipUsed.Text, 5),
            DailyGrace      = NumI(txtDailyGrace.Text, 0),
        };

        /// <summary>يرجع رسالة الخطأ أو null لو كانت القيم صالحة.</summary>
        private string Validate(Vals v)
        {
            // Checks run in a fixed order and the first failure wins. Minute values are checked
            // even when their rule's switch is off.
            bool ar = _language == 0;
            if (v.StillMin < 1)      return ar ? "مدة السكون يجب أن تكون دقيقة على الأقل" : "Still duration must be at least 1 minute";
            if (v.OutsideMin < 1)    return ar ? "مدة الخروج من النطاق يجب أن تكون دقيقة على الأقل" : "Outside duration must be at least 1 minute";
            if (v.HeartbeatMin < 1)  return ar ? "فترة النبضة يجب أن تكون دقيقة على الأقل" : "Heartbeat interval must be at least 1 minute";
            if (v.AlertCount < 1)    return ar ? "عدد التنبيهات يجب أن يكون 1 على الأقل" : "Alert count must be at least 1";
            if (v.AlertInterval < 1) return ar ? "الفاصل بين التنبيهات يجب أن يكون دقيقة على الأقل" : "Alert interval must be at least 1 minute";
            if (v.MaxChecks < 1)     return ar ? "أقصى عدد فحوص يجب أن يكون 1 على الأقل" : "Max checks must be at least 1";
            // These four may be zero but not negative; a daily grace of 0, for example, is
            // allowed.
            if (v.MinGapChecks < 0 || v.Grace < 0 || v.SkipUsed < 0 || v.DailyGrace < 0)
                return ar ? "لا يجوز إدخال قيم سالبة" : "Negative values are not allowed";

            // ---- العتبة يجب أن تتجاوز فترة النبضة وإلا سُجِّلت فجوة مزعومة لكل موظف
            if (v.GapAndroid <= v.HeartbeatMin)
                return ar ? $"عتبة أندرويد ({v.GapAndroid}) يجب أن تكون أكبر من فترة النبضة ({v.HeartbeatMin}) وإلا سُجّلت فجوة على كل موظف."
                          : $"The Android threshold ({v.GapAndroid}) must exceed the heartbeat interval ({v.HeartbeatMin}), otherwise every employee records a gap.";
            if (v.GapIos <= v.HeartbeatMin)
                return ar ? $"عتبة iOS ({v.GapIos}) يجب أن تكون أكبر من فترة النبضة ({v.HeartbeatMin})."
                          : $"The iOS threshold ({v.GapIos}) must exceed the heartbeat interval ({v.HeartbeatMin}).";
            // Equal thresholds pass, for example 15 and 15; an iOS threshold of 10 with Android at
            // 15 fails.
            if (v.GapIos < v.GapAndroid)
                return ar ? "عتبة iOS يجب أن تكون مساوية لعتبة أندرويد أو أطول — النظام يعلّق التطبيق تلقائياً على iOS."
                          : "The iOS threshold must be greater than or equal to the Android one — iOS suspends the app on its own.";

            // ---- مهلة الرد لا يجب أن تكون أقصر من زمن التنبيهات نفسها
            int seqSpan = (v.AlertCount - 1) * v.AlertInterval;
            if (v.Grace < seqSpan)
                return ar ? $"مهلة الرد ({v.Grace} د) أقصر من زمن التنبيهات نفسها ({seqSpan} د) — فستُسجَّل الفجوة قبل أن يرن آخر تنبيه."
                          : $"The response grace ({v.Grace} min) is shorter than the alert sequence itself ({seqSpan} min) — the gap would be recorded before the last alert rings.";

            // Null means every rule passed; Save and UpdatePreview both depend on this.
            return null;
        }

        // =====================================================
        // المعاينة الحية — وصف نصي لما ستفعله الإعدادات بالحالة الحالية
        // =====================================================
        private void WireLivePreview()
        {
            // Every numeric box redraws the preview on each keystroke. The notes box is not wired
            // because the preview does not use it.
            foreach (var tb in new[] { txtStillMinutes, txtOutsideMinutes, txtHeartbeatMinutes,
                txtGapAndroid, txtGapIos, txtMaxChecks, txtMinGapChecks,
                txtAlertCount, txtAlertInterval, txtGrace, txtSkipUsed, txtDailyGrace })
                tb.TextChanged += (s, e) => UpdatePreview();

            // Both Checked and Unchecked are handled, so switching a box either way refreshes the
            // preview.
            foreach (var cb in new[] { chkEnabled, chkRuleStill, chkRuleOutside, chkRuleHeartbeat, chkRequireApproval })
            {
                cb.Checked   += (s, e) => UpdatePreview();
                cb.Unchecked += (s, e) => UpdatePreview();
            }
        }

        /// <summary>
        /// Routes a change event from the markup to the same preview refresh.
        /// </summary>
        private void Master_Changed(object s, RoutedEventArgs e) => UpdatePreview();

        private void UpdatePreview()
        {
            // Returns without doing anything when either preview element is null.
            if (txtPreview == null || brdPreview == null) return;
            try
            {
                // Validation is checked before the master switch, so invalid values show the red
                // error panel even while the feature is off.
                var v = ReadValues();
                string error = Validate(v);
                bool ar = _language == 0;

                if (error != null)
                {
                    brdPreview.Background   = TB(_isDarkMode ? "#3B1417" : "#FEF2F2");
                    brdPreview.BorderBrush  = TB(_isDarkMode ? "#7F1D1D" : "#FECACA");
                    txtPreview.Foreground   = TB(_isDarkMode ? "#FCA5A5" : "#991B1B");
                    txtPreview.Text         = "❌ " + error;
                    return;
                }

                // Valid but switched off: a neutral grey panel states that nothing will run.
                if (!v.Enabled)
                {
                    brdPreview.Background   = TB(_isDarkMode ? "#1E293B" : "#F1F5F9");
                    brdPreview.BorderBrush  = TB(_isDarkMode ? "#334155" : "#CBD5E1");
                    txtPreview.Foreground   = TB(_isDarkMode ? "#94A3B8" : "#475569");
                    txtPreview.Text         = ar
                        ? "⏸️ الميزة معطَّلة — لن يُرسل أي تحدٍ ولن تُسجَّل أي فجوة."
                        : "⏸️ The feature is off — no challenge is sent and no gap is recorded.";
                    return;
                }

                brdPreview.Background  = TB(_isDarkMode ? "#0F2A1A" : "#F0FDF4");
                brdPreview.BorderBrush = TB(_isDarkMode ? "#166534" : "#BBF7D0");
                txtPreview.Foreground  = TB(_isDarkMode ? "#86EFAC" : "#166534");

                // Same alert-span formula as Validate; with defaults it is (3 − 1) × 2 = 4, so the
                // text reads "the last at 4 min".
                int seqSpan = (v.AlertCount - 1) * v.AlertInterval;
                // The last sentence depends on the approval switch: with approval off the panel
                // shows a warning that deduction is automatic.
                txtPreview.Text = ar
                    ? $"✅ الموظف المؤهَّل (سكون {v.StillMin} د داخل النطاق) يتلقى حتى {v.MaxChecks} فحوص في الوردية، بينها {v.MinGapChecks} د على الأقل.\n" +
                      $"عند كل فحص: {v.AlertCount} تنبيهات كل {v.AlertInterval} د (آخرها بعد {seqSpan} د)، وأمامه {v.Grace} د للرد قبل تسجيل فجوة.\n" +
                      $"يُلغى الفحص لو استخدم جهازه خلال آخر {v.SkipUsed} د. النبضة كل {v.HeartbeatMin} د، والانقطاع يُرصد بعد {v.GapAndroid} د على أندرويد و{v.GapIos} د على iOS.\n" +
                      (v.RequireApproval ? "الوقت لا يُخصم إلا باعتماد المدير." : "⚠️ الخصم تلقائي بلا اعتماد — راجع هذا الخيار.")
                    : $"✅ An eligible employee (still {v.StillMin} min inside the site) gets up to {v.MaxChecks} checks per shift, at least {v.MinGapChecks} min apart.\n" +
                      $"Each check: {v.AlertCount} alerts every {v.AlertInterval} min (the last at {seqSpan} min), with {v.Grace} min to respond before a gap is recorded.\n" +
                      $"The check is skipped if the device was used in the last {v.SkipUsed} min. Heartbeat every {v.HeartbeatMin} min; a break is detected after {v.GapAndroid} min on Android and {v.GapIos} min on iOS.\n" +
                      (v.RequireApproval ? "No time is deducted without manager approval." : "⚠️ Deduction is automatic with no approval — review this option.");
            }
            catch { }
        }

        // =====================================================
        // تنقّل وثيم ولغة
        // =====================================================
        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => ProjectsHelp.Show(this, "PresenceSettingsPage", _language);

        /// <summary>
        /// Only hides the page; its state and loaded values stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Inside the desktop window the page is closed through that window. Otherwise, when the
        /// parent is a ContentControl, the page removes itself by clearing its parent's content;
        /// with neither, nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this) as desktop;
            if (window != null) { window.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Stores the mode first because UpdatePreview reads it. It then swaps the brushes stored
        /// in the page's own resources under fixed keys, sets the four cards directly, and redraws
        /// the preview in matching colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                this.mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"]     = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"]        = TB("#1E293B");
                Resources["GridAltRowBrush"]     = TB("#273548");
                Resources["GridTextBrush"]       = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                this.mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"]     = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"]        = Brushes.White;
                Resources["GridAltRowBrush"]     = TB("#F8FAFC");
                Resources["GridTextBrush"]       = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }

            // The card colour matches the value stored under CardBackgroundBrush for the same
            // mode.
            var card = isDarkMode ? TB("#1E293B") : Brushes.White;
            cardMaster.Background   = card;
            cardRules.Background    = card;
            cardPace.Background     = card;
            cardApproval.Background = card;
            UpdatePreview();
        }

        /// <summary>
        /// Sets layout direction and every label, hint and button caption for the chosen language,
        /// then redraws the preview so its text switches language too. Language 0 gets Arabic
        /// right-to-left text; any other value gets English.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text       = "إعدادات التحقق من التواجد";
                txtPageSubtitle.Text    = "الافتراضات على مستوى الشركة — كل وظيفة يمكنها تجاوزها";
                chkEnabled.Content      = "تفعيل التحقق من التواجد الحي";
                txtMasterHint.Text      = "المفتاح العام للشركة. حتى مع تفعيله لا تعمل الميزة إلا على الوظائف المفعَّلة في شاشة «تفعيل التحقق حسب الوظيفة».";
                lblRulesTitle.Text      = "📐 قواعد إطلاق الفحص";
                chkRuleStill.Content    = "أ · السكون داخل النطاق";
                lblStillMin.Text        = "المدة (دقيقة):";
                lblStillNote.Text       = "شرط أهلية لا إطلاق — الفحص يُطلق عشوائياً ضمن الحدود أدناه";
                chkRuleOutside.Content  = "ب · خارج النطاق";
                lblOutsideMin.Text      = "المدة (دقيقة):";
                lblOutsideNote.Text     = "يعتمد على نطاق موقع العمل المسجَّل للموظف";
                chkRuleHeartbeat.Content = "ج · انقطاع النبضة";
                lblHeartbeat.Text       = "النبضة كل:";
                lblGapAndroid.Text      = "عتبة أندرويد:";
                lblGapIos.Text          = "عتبة iOS:";
                lblIosNote.Text         = "⚠️ عتبة iOS يجب أن تكون أطول — النظام يعلّق التطبيق تلقائياً";
                lblPaceTitle.Text       = "🔔 سقف الفحص وإيقاع التنبيه";
                lblMaxChecks.Text       = "🎯 أقصى فحوص/وردية:";
                lblMinGap.Text          = "⏳ أقل فاصل بينها:";
                lblAlertCount.Text      = "🔔 عدد التنبيهات:";
                lblAlertInterval.Text   = "⏱️ الفاصل بينها:";
                lblGrace.Text           = "🕒 مهلة الرد (دقيقة):";
                lblSkipUsed.Text        = "📱 إلغاء لو استُخدم الجهاز خلال:";
                lblDailyGrace.Text      = "🎁 سماح يومي (دقيقة):";
                chkRequireApproval.Content = "لا يُخصم وقت إلا باعتماد المدير";
                txtApprovalHint.Text    = "الفجوة قد يكون سببها بطارية فارغة أو إعادة تشغيل أو محسّن بطارية — والنظام لا يفرّق بيقين. وإلغاء هذا الخيار يجعل الخصم تلقائياً.";
                lblNotes.Text           = "🗒️ ملاحظات:";
                txtSaveBtn.Text         = "حفظ";
                txtResetBtn.Text        = "القيم الافتراضية";
                // This status text stays until LoadData overwrites it.
                txtStatusBar.Text       = "جاهز";
                txtHint.Text            = "💡 هذه افتراضات الشركة — التفعيل الفعلي يتم لكل وظيفة على حدة";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text       = "Presence Verification Settings";
                txtPageSubtitle.Text    = "Company-wide defaults — each job title can override them";
                chkEnabled.Content      = "Enable live presence verification";
                txtMasterHint.Text      = "The company master switch. Even when on, the feature only applies to job titles enabled in the \"Presence Verification by Job\" screen.";
                lblRulesTitle.Text      = "📐 Check trigger rules";
                chkRuleStill.Content    = "A · Stationary inside the site";
                lblStillMin.Text        = "Minutes:";
                lblStillNote.Text       = "An eligibility condition, not a trigger — checks fire randomly within the limits below";
                chkRuleOutside.Content  = "B · Outside the site";
                lblOutsideMin.Text      = "Minutes:";
                lblOutsideNote.Text     = "Based on the work location radius assigned to the employee";
                chkRuleHeartbeat.Content = "C · Heartbeat lost";
                lblHeartbeat.Text       = "Heartbeat every:";
                lblGapAndroid.Text      = "Android threshold:";
                lblGapIos.Text          = "iOS threshold:";
                lblIosNote.Text         = "⚠️ The iOS threshold must be longer — iOS suspends the app on its own";
                lblPaceTitle.Text       = "🔔 Check cap and alert cadence";
                lblMaxChecks.Text       = "🎯 Max checks/shift:";
                lblMinGap.Text          = "⏳ Min gap between:";
                lblAlertCount.Text      = "🔔 Alert count:";
                lblAlertInterval.Text   = "⏱️ Alert interval:";
                lblGrace.Text           = "🕒 Response grace (min):";
                lblSkipUsed.Text        = "📱 Skip if device used within:";
                lblDailyGrace.Text      = "🎁 Daily grace (min):";
                chkRequireApproval.Content = "No time is deducted without manager approval";
                txtApprovalHint.Text    = "A gap may be caused by a dead battery, a reboot or a battery optimiser — the system cannot tell for certain. Clearing this makes deduction automatic.";
                lblNotes.Text           = "🗒️ Notes:";
                txtSaveBtn.Text         = "Save";
                txtResetBtn.Text        = "Defaults";
                txtStatusBar.Text       = "Ready";
                txtHint.Text            = "💡 These are company defaults — actual activation happens per job title";
            }
            // Redraws the preview so its text follows the language just applied.
            UpdatePreview();
        }

        /// <summary>قيم الشاشة مجمَّعة في كائن واحد لتقليل تمرير معاملات بالجملة.</summary>
        private sealed class Vals
        {
            /// <summary>
            /// Mirrors the master switch: when false the preview reports the feature as off, though
            /// the value is still saved.
            /// </summary>
            public bool Enabled;
            public bool StillOn, OutsideOn, HeartbeatOn;
            public bool RequireApproval;
            /// <summary>
            /// All durations are whole minutes, as ReadValues parses them and as the columns store
            /// them.
            /// </summary>
            public int StillMin, OutsideMin, HeartbeatMin;
            public int GapAndroid, GapIos;
            /// <summary>
            /// Upper limit on checks per shift and the minimum minutes between them; Validate
            /// requires at least 1 check and a gap that is not negative.
            /// </summary>
            public int MaxChecks, MinGapChecks;
            public int AlertCount, AlertInterval;
            /// <summary>
            /// Response grace, the device-use skip window and the daily grace, all in minutes;
            /// Validate only requires them to be non-negative, and Grace must also cover the alert
            /// span.
            /// </summary>
            public int Grace, SkipUsed, DailyGrace;
        }
    }
}
