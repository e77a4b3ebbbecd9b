/*
 * Maintains the notification_settings table, where each row holds an event code, Arabic and
 * English names, four channel flags (email, push, SMS, in-app), a subject and body template, and
 * an active flag. LoadSettings reads every row into an observable collection that is bound to the
 * grid. Selecting a grid row copies it into the form and stores its Id in _selectedId, which
 * Update and Delete then act on. Add, Update and Delete each run one parameterized SQL statement
 * built from the form, record the change through SyncService when one exists, report the result
 * through ShowStatus, and reload the grid. Language and theme are read from App during
 * construction, and the status banner uses brushes that ApplyTheme writes into Resources.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Helpers;

namespace Work_Hub.Windows
{
    public partial class NotificationSettingsWindow : UserControl, IThemeable
    {
        /// <summary>
        /// Language code taken from App: 1 selects English labels; 0 selects Arabic labels with
        /// right-to-left layout.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws, so every
        /// Track call below first checks it.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// One collection instance is reused for the life of the control; LoadSettings clears and
        /// refills it rather than replacing it, so the grid binding is kept.
        /// </summary>
        private ObservableCollection<NotifSettingRow> _settings = new ObservableCollection<NotifSettingRow>();
        /// <summary>
        /// A value of -1 means no record is selected; Update and Delete refuse to run unless this
        /// is greater than zero.
        /// </summary>
        private int _selectedId = -1;

        public NotificationSettingsWindow()
        {
            InitializeComponent();
            // If the permission gate returns false, construction stops here, and language, theme
            // and data are never applied or loaded.
            if (!Services.PermissionGate.RequireAccess(this, "settings", true)) return;
            // Button gating waits for Loaded, when the button controls are part of the loaded
            // visual tree.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "settings");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any failure while creating the sync service is swallowed, so the screen still works
            // for local editing, just without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            // Theme is applied before LoadSettings because LoadSettings may call ShowStatus on an
            // error, and ShowStatus casts the Success and Danger resources that this sets.
            ApplyTheme(_isDarkMode);
            LoadSettings();
        }

        /// <summary>
        /// Swaps every named brush in this control's Resources for a dark or light palette. The
        /// header gradient is assigned directly, with angle 0 meaning it runs horizontally. Calling
        /// the method again with the other flag fully replaces the palette.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["FooterBackgroundBrush"] = Brush("#162032");
                Resources["CardBorderBrush"] = Brush("#334155");
                Resources["BorderMainBrush"] = Brush("#334155");
                Resources["TitleForegroundBrush"] = Brush("#E2E8F0");
                Resources["TextForegroundBrush"] = Brush("#94A3B8");
                Resources["MutedForegroundBrush"] = Brush("#64748B");
                Resources["AccentBrush"] = Brush("#FB923C");   // orange for notifications
                Resources["IconBg1"] = Brush("#431407");
                Resources["IconBg2"] = Brush("#1E3A5F");
                Resources["InputBackgroundBrush"] = Brush("#0F172A");
                Resources["InputBorderBrush"] = Brush("#475569");
                Resources["InputForegroundBrush"] = Brush("#E2E8F0");
                Resources["RowBgNormal"] = Brush("#1E293B");
                Resources["RowBgAlt"] = Brush("#162032");
                Resources["RowBgHover"] = Brush("#2D1F0E");
                Resources["GridHeaderBg"] = Brush("#0F172A");
                Resources["GridHeaderFg"] = Brush("#94A3B8");
                Resources["GridLineBrush"] = Brush("#334155");
                Resources["SuccessBg"] = Brush("#14532D");
                Resources["SuccessBorder"] = Brush("#166534");
                Resources["SuccessFg"] = Brush("#86EFAC");
                Resources["DangerBg"] = Brush("#450A0A");
                Resources["DangerBorder"] = Brush("#991B1B");
                Resources["DangerFg"] = Brush("#FCA5A5");
                Resources["DangerBtnBg"] = Brush("#DC2626");
                headerBorder.Background = new LinearGradientBrush(Color("#C2410C"), Color("#9A3412"), 0);
            }
            else
            {
                Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBorderBrush"] = Brush("#E2E8F0");
                Resources["BorderMainBrush"] = Brush("#CBD5E1");
                Resources["TitleForegroundBrush"] = Brush("#1E293B");
                Resources["TextForegroundBrush"] = Brush("#475569");
                Resources["MutedForegroundBrush"] = Brush("#94A3B8");
                Resources["AccentBrush"] = Brush("#F97316");
                Resources["IconBg1"] = Brush("#FFF7ED");
                Resources["IconBg2"] = Brush("#EFF6FF");
                Resources["InputBackgroundBrush"] = Brush("#FFFFFF");
                Resources["InputBorderBrush"] = Brush("#CBD5E1");
                Resources["InputForegroundBrush"] = Brush("#1E293B");
                Resources["RowBgNormal"] = Brush("#FFFFFF");
                Resources["RowBgAlt"] = Brush("#F8FAFC");
                Resources["RowBgHover"] = Brush("#FFF7ED");
                Resources["GridHeaderBg"] = Brush("#F1F5F9");
                Resources["GridHeaderFg"] = Brush("#475569");
                Resources["GridLineBrush"] = Brush("#E2E8F0");
                Resources["SuccessBg"] = Brush("#F0FDF4");
                Resources["SuccessBorder"] = Brush("#86EFAC");
                Resources["SuccessFg"] = Brush("#166534");
                Resources["DangerBg"] = Brush("#FEF2F2");
                Resources["DangerBorder"] = Brush("#FCA5A5");
                Resources["DangerFg"] = Brush("#991B1B");
                Resources["DangerBtnBg"] = Brush("#EF4444");
                headerBorder.Background = new LinearGradientBrush(Color("#F97316"), Color("#EA580C"), 0);
            }
        }

        private void ApplyLanguage()
        {
            // Only language 0 switches to right-to-left layout; any other value keeps
            // left-to-right.
            FlowDirection = (_language == 0) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Only language 1 gets English text; every other value, including 0, falls through to
            // the Arabic labels.
            if (_language == 1)
            {
                txtHeaderTitle.Text = "Notification Settings";
                txtHeaderSubtitle.Text = "Add and edit notification events and channels";
                txtCard1Title.Text = "Event Details";
                lblEventType.Text = "Event Code:"; lblNameAr.Text = "Name (Arabic):"; lblNameEn.Text = "Name (English):";
                lblSubject.Text = "Template Subject:"; lblBody.Text = "Template Body:";
                txtChkEmail.Text = "📧 Email"; txtChkPush.Text = "🔔 Push"; txtChkSms.Text = "📱 SMS"; txtChkInApp.Text = "💬 In-App"; txtChkActive.Text = "✅ Active";
                txtGridTitle.Text = "Notification Events List";
                colEventType.Header = "Code"; colName.Header = "Event"; colActive.Header = "✅";
                btnAdd.Content = "➕ Add"; btnUpdate.Content = "✏️ Update"; btnDelete.Content = "🗑️ Delete"; btnClear.Content = "🔄 Clear";
                btnOK.Content = "✓ Close";
            }
            else
            {
                txtHeaderTitle.Text = "إعدادات الإشعارات";
                txtHeaderSubtitle.Text = "إضافة وتعديل أحداث الإشعارات وقنوات الاستلام";
                txtCard1Title.Text = "بيانات الحدث";
                lblEventType.Text = "رمز الحدث:"; lblNameAr.Text = "الاسم عربي:"; lblNameEn.Text = "الاسم إنجليزي:";
                lblSubject.Text = "عنوان القالب (Subject):"; lblBody.Text = "نص القالب (Body):";
                txtChkEmail.Text = "📧 بريد"; txtChkPush.Text = "🔔 إشعار فوري"; txtChkSms.Text = "📱 SMS"; txtChkInApp.Text = "💬 داخلي"; txtChkActive.Text = "✅ مفعّل";
                txtGridTitle.Text = "قائمة أحداث الإشعارات";
                colEventType.Header = "الرمز"; colName.Header = "الحدث"; colActive.Header = "✅";
                btnAdd.Content = "➕ إضافة"; btnUpdate.Content = "✏️ تعديل"; btnDelete.Content = "🗑️ حذف"; btnClear.Content = "🔄 مسح";
                btnOK.Content = "✓ إغلاق";
            }
        }

        // ===== DATA =====
        private void LoadSettings()
        {
            // The collection is cleared before the query runs, so if the read fails partway the
            // grid shows only the rows read before the exception, and the count matches them.
            _settings.Clear();
            try
            {
                using (SqlConnection conn = new SqlConnection(App.ConnectionString))
                {
                    conn.Open();
                    // Fetches every row in the table ordered by Id; the query has no company
                    // filter even though inserts store company_id.
                    string sql = @"SELECT Id, event_type, aname, ename, notify_email, notify_push, notify_sms, notify_inapp, template_subject, template_body, is_active FROM notification_settings  ORDER BY Id";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var row = new NotifSettingRow
                            {
                                Id = r.GetInt32(0),
                                EventType = r.IsDBNull(1) ? "" : r.GetString(1),
                                NameAr = r.IsDBNull(2) ? "" : r.GetString(2),
                                NameEn = r.IsDBNull(3) ? "" : r.GetString(3),
                                NotifyEmail = !r.IsDBNull(4) && r.GetBoolean(4),
                                NotifyPush = !r.IsDBNull(5) && r.GetBoolean(5),
                                NotifySms = !r.IsDBNull(6) && r.GetBoolean(6),
                                NotifyInApp = !r.IsDBNull(7) && r.GetBoolean(7),
                                TemplateSubject = r.IsDBNull(8) ? "" : r.GetString(8),
                                TemplateBody = r.IsDBNull(9) ? "" : r.GetString(9),
                                IsActive = !r.IsDBNull(10) && r.GetBoolean(10),
                            };
                            // English mode prefers NameEn and falls back to NameAr; the other
                            // modes prefer NameAr and fall back to NameEn. For example, with
                            // NameEn "", NameAr "X" and language 1, DisplayName is "X"; if both
                            // names are empty, the next line uses the event code, such as
                            // "leave_request".
                            row.DisplayName = _language == 1 ? (string.IsNullOrEmpty(row.NameEn) ? row.NameAr : row.NameEn) : (string.IsNullOrEmpty(row.NameAr) ? row.NameEn : row.NameAr);
                            if (string.IsNullOrEmpty(row.DisplayName)) row.DisplayName = row.EventType;
                            _settings.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex) { ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false); }
            // The same collection is reassigned on every load, and the count label is refreshed
            // even after an error.
            dgSettings.ItemsSource = _settings;
            txtGridCount.Text = $"({_settings.Count})";
        }

        /// <summary>
        /// Adds ten sample rows with Ids counting up from 1, without clearing the collection or
        /// updating the grid count. Email is enabled only for codes containing "payroll" or
        /// "contract", which here are payroll_processed and contract_expiry. Push and in-app are
        /// on, SMS is off, and the body is a greeting followed by the Arabic name.
        /// </summary>
        private void LoadDemoSettings()
        {
            var demoData = new[]
            {
                ("leave_request",    "طلب إجازة جديد",    "New Leave Request",    "طلب إجازة من {employee}"),
                ("leave_approved",   "اعتماد إجازة",       "Leave Approved",       "تم اعتماد إجازتك"),
                ("leave_rejected",   "رفض إجازة",          "Leave Rejected",        "تم رفض طلب الإجازة"),
                ("attendance_absent","تنبيه غياب",         "Absence Alert",         "تنبيه غياب: {employee}"),
                ("attendance_late",  "تنبيه تأخير",        "Late Arrival Alert",    "تنبيه تأخير: {employee}"),
                ("payroll_processed","معالجة الرواتب",     "Payroll Processed",     "تمت معالجة رواتب شهر {month}"),
                ("contract_expiry",  "انتهاء عقد قريب",    "Contract Expiry Soon",  "عقد {employee} ينتهي خلال {days} يوم"),
                ("document_expiry",  "انتهاء مستند",       "Document Expiry",       "مستند {document} ينتهي قريباً"),
                ("backup_completed", "نسخة احتياطية ناجحة","Backup Completed",     "تمت النسخة الاحتياطية بنجاح"),
                ("system_update",    "تحديث النظام",       "System Update",         "تحديث جديد متاح"),
            };
            int id = 1;
            foreach (var (et, ar, en, sub) in demoData)
            {
                _settings.Add(new NotifSettingRow
                {
                    Id = id++, EventType = et, NameAr = ar, NameEn = en,
                    DisplayName = _language == 1 ? en : ar,
                    NotifyEmail = et.Contains("payroll") || et.Contains("contract"),
                    NotifyPush = true, NotifySms = false, NotifyInApp = true,
                    IsActive = true, TemplateSubject = sub,
                    TemplateBody = "مرحباً {employee_name},\n" + ar + ".\nفريق العمل - WorkHub HR"
                });
            }
        }

        // ===== EVENTS =====
        private void DgSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection becomes null, as happens when LoadSettings clears the collection,
            // the form and _selectedId are left unchanged, so after an update the same record
            // stays targeted.
            var row = dgSettings.SelectedItem as NotifSettingRow;
            if (row != null)
            {
                _selectedId = row.Id;
                txtEventType.Text = row.EventType;
                txtNameAr.Text = row.NameAr;
                txtNameEn.Text = row.NameEn;
                txtSubject.Text = row.TemplateSubject;
                txtBody.Text = row.TemplateBody;
                chkEmail.IsChecked = row.NotifyEmail;
                chkPush.IsChecked = row.NotifyPush;
                chkSms.IsChecked = row.NotifySms;
                chkInApp.IsChecked = row.NotifyInApp;
                chkActive.IsChecked = row.IsActive;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Every write handler first checks ReadOnlyUi and does nothing when it reports the
            // screen as blocked.
            if (ReadOnlyUi.Blocked(this)) return;
            if (string.IsNullOrWhiteSpace(txtEventType.Text) || string.IsNullOrWhiteSpace(txtNameAr.Text))
            { ShowStatus(_language == 1 ? "Please fill Event Code and Arabic Name" : "يرجى ملء رمز الحدث والاسم العربي", false); return; }
            // Duplicates are checked case-insensitively against the trimmed input, but only
            // against rows already loaded into the collection. For example, "Leave_Request" is
            // rejected when "leave_request" is present.
            if (_settings.Any(r => string.Equals(r.EventType, txtEventType.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            { ShowStatus(_language == 1 ? "This event code already exists" : "رمز الحدث موجود بالفعل", false); return; }
            try
            {
                using (SqlConnection conn = new SqlConnection(App.ConnectionString))
                {
                    conn.Open();
                    string sql = @"INSERT INTO notification_settings (event_type, aname, ename, notify_email, notify_push, notify_sms, notify_inapp, template_subject, template_body, is_active, company_id, Iding, pc_nm) VALUES (@et, @an, @en, @email, @push, @sms, @inapp, @subj, @body, @active, @cid, @iding, @pcnm)";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        // The command has no @id parameter, so AddParams also attaches the
                        // company, user and machine parameters this INSERT needs.
                        AddParams(cmd);
                        cmd.ExecuteNonQuery();
                        if (_syncService != null)
                        {
                            // The new Id is read afterwards as the table's largest Id, through a
                            // separate helper call rather than the command above.
                            int newId = Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM notification_settings");
                            // The sync payload repeats the trimmed form values that AddParams sent
                            // to the database.
                            _syncService.TrackInsert("notification_settings", newId, new { event_type = txtEventType.Text.Trim(), aname = txtNameAr.Text.Trim(), ename = txtNameEn.Text.Trim(), notify_email = chkEmail.IsChecked ?? false, notify_push = chkPush.IsChecked ?? false, notify_sms = chkSms.IsChecked ?? false, notify_inapp = chkInApp.IsChecked ?? false, template_subject = txtSubject.Text.Trim(), template_body = txtBody.Text.Trim(), is_active = chkActive.IsChecked ?? false });
                        }
                        ShowStatus(_language == 1 ? "✅ Event added successfully!" : "✅ تمت إضافة الحدث بنجاح!", true);
                        // ClearForm collapses the status banner that ShowStatus just made visible,
                        // so after an add the success message remains only in the toast.
                        ClearForm(); LoadSettings();
                    }
                }
            }
            catch (Exception ex) { ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false); }
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (ReadOnlyUi.Blocked(this)) return;
            // This relies on _selectedId, not the grid selection, so a record stays editable after
            // the reload that follows an update.
            if (_selectedId <= 0)
            {
                ShowStatus(_language == 1 ? "Please select an event from the list" : "يرجى اختيار حدث من القائمة", false);
                return;
            }
            var origRow = dgSettings.SelectedItem as NotifSettingRow;
            // The event code is treated as immutable. The comparison ignores case, so changing
            // "leave_request" to "Leave_Request" passes and is saved. If the grid has no selected
            // row, this check is skipped.
            if (origRow != null && !string.Equals(origRow.EventType, txtEventType.Text.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                ShowStatus(_language == 1 ? "The event code cannot be changed — add a new event instead" : "لا يمكن تغيير رمز الحدث — أضف حدثاً جديداً بدلاً من ذلك", false);
                return;
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(App.ConnectionString))
                {
                    conn.Open();
                    string sql = @"UPDATE notification_settings SET event_type=@et, aname=@an, ename=@en, notify_email=@email, notify_push=@push, notify_sms=@sms, notify_inapp=@inapp, template_subject=@subj, template_body=@body, is_active=@active WHERE Id=@id";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        AddParams(cmd);
                        // The @id parameter is added after AddParams and matches the WHERE Id=@id
                        // clause.
                        cmd.Parameters.AddWithValue("@id", _selectedId);
                        cmd.ExecuteNonQuery();
                        if (_syncService != null)
                        {
                            // The selected row still holds the values from before the edit,
                            // because LoadSettings has not run yet. The old snapshot carries only
                            // the code and the two names, while the new snapshot carries all ten
                            // fields.
                            var currentRow = dgSettings.SelectedItem as NotifSettingRow;
                            _syncService.TrackUpdate("notification_settings", _selectedId, new { event_type = currentRow?.EventType ?? "", aname = currentRow?.NameAr ?? "", ename = currentRow?.NameEn ?? "" }, new { event_type = txtEventType.Text.Trim(), aname = txtNameAr.Text.Trim(), ename = txtNameEn.Text.Trim(), notify_email = chkEmail.IsChecked ?? false, notify_push = chkPush.IsChecked ?? false, notify_sms = chkSms.IsChecked ?? false, notify_inapp = chkInApp.IsChecked ?? false, template_subject = txtSubject.Text.Trim(), template_body = txtBody.Text.Trim(), is_active = chkActive.IsChecked ?? false });
                        }
                        ShowStatus(_language == 1 ? "✅ Event updated successfully!" : "✅ تم تعديل الحدث بنجاح!", true);
                        LoadSettings();
                    }
                }
            }
            catch (Exception ex) { ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (ReadOnlyUi.Blocked(this)) return;
            if (_selectedId <= 0)
            {
                ShowStatus(_language == 1 ? "Please select an event to delete" : "يرجى اختيار حدث للحذف", false);
                return;
            }
            string confirmMsg = _language == 1 ? "Are you sure you want to delete this event?" : "هل أنت متأكد من حذف هذا الحدث؟";
            string btnText = _language == 1 ? "Confirm Delete" : "تأكيد الحذف";
            // Any answer other than Yes, including closing the dialog, cancels the delete.
            if (MessageBox.Show(confirmMsg, btnText, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                using (SqlConnection conn = new SqlConnection(App.ConnectionString))
                {
                    conn.Open();
                    // The row is captured before the DELETE so its values can still be passed to
                    // TrackDelete. With no selected row, the delete still runs but is not tracked.
                    var delRow = dgSettings.SelectedItem as NotifSettingRow;
                    string sql = "DELETE FROM notification_settings WHERE Id=@id";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", _selectedId);
                        cmd.ExecuteNonQuery();
                        if (_syncService != null && delRow != null)
                            _syncService.TrackDelete("notification_settings", _selectedId, new { event_type = delRow.EventType, aname = delRow.NameAr, ename = delRow.NameEn, is_active = delRow.IsActive });
                        ShowStatus(_language == 1 ? "✅ Event deleted!" : "✅ تم حذف الحدث!", true);
                        ClearForm(); LoadSettings();
                    }
                }
            }
            catch (Exception ex) { ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false); }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) { ClearForm(); }

        /// <summary>
        /// Resets the form to its defaults for a new event: push, in-app and active are on, and
        /// email and SMS are off. _selectedId is reset before the grid selection is cleared, and
        /// the selection handler ignores a null item, so it cannot restore the old values.
        /// </summary>
        private void ClearForm()
        {
            _selectedId = -1;
            txtEventType.Text = ""; txtNameAr.Text = ""; txtNameEn.Text = "";
            txtSubject.Text = ""; txtBody.Text = "";
            chkEmail.IsChecked = false; chkPush.IsChecked = true; chkSms.IsChecked = false; chkInApp.IsChecked = true; chkActive.IsChecked = true;
            dgSettings.SelectedItem = null;
            statusBorder.Visibility = Visibility.Collapsed;
            txtEventType.Focus();
        }

        private void AddParams(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@et", txtEventType.Text.Trim());
            cmd.Parameters.AddWithValue("@an", txtNameAr.Text.Trim());
            cmd.Parameters.AddWithValue("@en", txtNameEn.Text.Trim());
            cmd.Parameters.AddWithValue("@email", chkEmail.IsChecked ?? false);
            cmd.Parameters.AddWithValue("@push", chkPush.IsChecked ?? false);
            cmd.Parameters.AddWithValue("@sms", chkSms.IsChecked ?? false);
            cmd.Parameters.AddWithValue("@inapp", chkInApp.IsChecked ?? false);
            cmd.Parameters.AddWithValue("@subj", txtSubject.Text.Trim());
            cmd.Parameters.AddWithValue("@body", txtBody.Text.Trim());
            cmd.Parameters.AddWithValue("@active", chkActive.IsChecked ?? false);
            if (!cmd.Parameters.Contains("@id"))
            {
                cmd.Parameters.AddWithValue("@cid", App.CompanyId);
                cmd.Parameters.AddWithValue("@iding", App.UserCode);
                cmd.Parameters.AddWithValue("@pcnm", Environment.MachineName);
            }
        }

        /// <summary>
        /// Reports a message twice: as a toast, where any exception is swallowed, and in the inline
        /// banner. The banner colours are cast from Resources as SolidColorBrush, which matches
        /// what ApplyTheme's Brush helper produces.
        /// </summary>
        private void ShowStatus(string message, bool success)
        {
            try { Toast.Status(this, message, success); } catch { }
            statusBorder.Visibility = Visibility.Visible; txtStatus.Text = message;
            if (success)
            {
                statusBorder.Background = (SolidColorBrush)Resources["SuccessBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["SuccessBorder"];
                txtStatus.Foreground = (SolidColorBrush)Resources["SuccessFg"];
            }
            else
            {
                statusBorder.Background = (SolidColorBrush)Resources["DangerBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["DangerBorder"];
                txtStatus.Foreground = (SolidColorBrush)Resources["DangerFg"];
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) { ScreenHelp.Show(this, null); }
        private void BtnClose_Click(object sender, RoutedEventArgs e) { ClosePage(); }
        private void BtnOK_Click(object sender, RoutedEventArgs e) { ClosePage(); }

        private void ClosePage()
        {
            // When hosted in the desktop window, the page is closed through that window. Otherwise
            // the control removes itself by clearing its parent ContentControl's content.
            if (Window.GetWindow(this) is desktop mainWindow) { mainWindow.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string to an opaque colour; the cast throws if the string cannot be
        /// parsed.
        /// </summary>
        private static SolidColorBrush Brush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private static Color Color(string hex) => (Color)ColorConverter.ConvertFromString(hex);

        // ===== MODEL =====
        public class NotifSettingRow : INotifyPropertyChanged
        {
            /// <summary>
            /// A plain data snapshot of one notification_settings record; its auto-properties do
            /// not raise PropertyChanged, so displayed values change only when LoadSettings
            /// rebuilds the collection.
            /// </summary>
            public event PropertyChangedEventHandler? PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = null!)
                => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

            public int Id { get; set; }
            public string EventType { get; set; } = "";
            public string NameAr { get; set; } = "";
            public string NameEn { get; set; } = "";
            /// <summary>
            /// DisplayName is not a table column; the loaders compute it from the names and the
            /// current language.
            /// </summary>
            public string DisplayName { get; set; } = "";
            public bool NotifyEmail { get; set; }
            public bool NotifyPush { get; set; }
            public bool NotifySms { get; set; }
            public bool NotifyInApp { get; set; }
            public string TemplateSubject { get; set; } = "";
            public string TemplateBody { get; set; } = "";
            public bool IsActive { get; set; }
        }
    }
}
