/*
 * Provides a form for scheduling a new interview or editing an existing one. The constructor
 * checks the add or edit permission, fills every selection list, and then either generates a fresh
 * code or loads the stored interview row into the controls. Picking a candidate fills an info
 * card, and changing either time refreshes a duration label. Saving writes an INSERT or UPDATE
 * built from the control values and records it through the sync service when one exists. It then
 * promotes the candidate to the Interview status and either resets the form or closes the host.
 * _editingCode is the shared state that decides insert versus update, and it changes after an
 * insert and after Save & New.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Recruitment.Recruitment4
{
    public partial class ScheduleInterviewPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App; 0 selects Arabic text and right-to-left layout, and any other value
        /// selects English everywhere on the page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept in step with the last ApplyTheme call so the page knows its current theme.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; every use
        /// below goes through ?. or an explicit null check.
        /// </summary>
        private readonly SyncService _syncService;
        /// <summary>
        /// Cleared by Save &amp; New and set to the saved code after an insert, so one page
        /// instance can switch between insert and update mode.
        /// </summary>
        private string _editingCode = "";   // فارغة = جديد، تحتوي على كود المقابلة = تعديل

        /// <summary>
        /// Passing an empty code makes the page open in new-interview mode.
        /// </summary>
        public ScheduleInterviewPage() : this("") { }

        /// <summary>
        /// The order matters: named controls exist only after InitializeComponent, and LoadCombos
        /// must run before LoadExisting or InitNew because those set SelectedValue on combos that
        /// need their ItemsSource already in place.
        /// </summary>
        public ScheduleInterviewPage(string interviewCode)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A null code is treated like an empty one, which means new mode.
            _editingCode = interviewCode ?? "";

            // صلاحية: إضافة مقابلة / تعديل مقابلة
            var isEdit = !string.IsNullOrEmpty(_editingCode);
            // Editing needs the edit right on "recruitment", and creating needs the add right.
            bool allowed = isEdit
                ? PermissionGate.CanEdit("recruitment")
                : PermissionGate.CanAdd("recruitment");
            if (!allowed)
            {
                // On denial the constructor stops here, so no lists are loaded and no Loaded
                // handler is attached.
                PermissionGate.DenyAndClose(this, null);
                return;
            }
            // الأزرار تُفعَّل بعد تحميل الواجهة
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // Any failure while creating the sync service is ignored; the page still saves, but no
            // changes are tracked.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();
            if (isEdit) LoadExisting(_editingCode);
            else InitNew();
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so the candidate list is already filled
        /// (and any existing interview already loaded) before this preselection overrides the
        /// candidate.
        /// </summary>
        public ScheduleInterviewPage(string interviewCode, string candidateCode) : this(interviewCode)
        {
            if (!string.IsNullOrEmpty(candidateCode))
            {
                try
                {
                    cmbCandidate.SelectedValue = candidateCode;
                }
                catch { }
            }
        }

        // ══════ تحميل القوائم ══════
        private void LoadCombos()
        {
            // Stored codes are the same in both languages; only the Name shown to the user depends
            // on isAr.
            var isAr = _language == 0;

            // حالة المقابلة
            cmbStatus.DisplayMemberPath = "Name"; cmbStatus.SelectedValuePath = "Code";
            // Code is the value written to interviews.status, and Name is the label shown in the
            // combo.
            cmbStatus.ItemsSource = new[]
            {
                new LookupOption { Code = "Scheduled",  Name = isAr ? "مجدولة" : "Scheduled" },
                new LookupOption { Code = "Confirmed",  Name = isAr ? "مؤكدة" : "Confirmed" },
                new LookupOption { Code = "InProgress", Name = isAr ? "قيد التنفيذ" : "In Progress" },
                new LookupOption { Code = "Completed",  Name = isAr ? "مكتملة" : "Completed" },
                new LookupOption { Code = "Cancelled",  Name = isAr ? "ملغاة" : "Cancelled" },
                new LookupOption { Code = "NoShow",     Name = isAr ? "لم يحضر" : "No Show" },
                new LookupOption { Code = "Rescheduled", Name = isAr ? "أُعيد جدولتها" : "Rescheduled" },
            };
            // Index 0 is "Scheduled", the default for a blank form.
            cmbStatus.SelectedIndex = 0;

            // المرشحين
            try
            {
                // ISNULL picks the name in the page language and falls back to the other language
                // when that column is null.
                var nameField = isAr ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";
                // Only candidates still in the pipeline are listed, with the highest candidate
                // codes first.
                var cands = DatabaseHelper.ExecuteQuery(
                    $"SELECT candidate_code, {nameField} AS cname " +
                    $"FROM candidates " +
                    $"WHERE status NOT IN ('Hired','Rejected','Withdrawn') " +
                    $"ORDER BY candidate_code DESC");

                // The placeholder has an empty Code; SaveInterview rejects an empty candidate, and
                // CmbCandidate_Changed hides the info card for it.
                var candItems = new List<object> { new LookupOption { Code = "", Name = isAr ? "— اختر مرشح —" : "— Select Candidate —" } };
                foreach (DataRow r in cands.Rows)
                    candItems.Add(new { Code = r["candidate_code"]?.ToString() ?? "", Name = $"{r["candidate_code"]} — {r["cname"]}" });
                cmbCandidate.DisplayMemberPath = "Name"; cmbCandidate.SelectedValuePath = "Code";
                cmbCandidate.ItemsSource = candItems; cmbCandidate.SelectedIndex = 0;
            }
            catch { }

            // الإعلانات الوظيفية
            try
            {
                // Same language fallback as the candidate query, applied to the posting title
                // columns.
                var postField = isAr ? "ISNULL(job_title_ar, job_title)" : "ISNULL(job_title, job_title_ar)";
                // Only Open or Draft postings are listed, newest posting_date first.
                var posts = DatabaseHelper.ExecuteQuery(
                    $"SELECT posting_code, {postField} AS title " +
                    $"FROM job_postings " +
                    $"WHERE status IN ('Open','Draft') " +
                    $"ORDER BY posting_date DESC");

                // An empty Code here means "no posting"; ComboVal turns it into SQL NULL on save.
                var postItems = new List<object> { new LookupOption { Code = "", Name = isAr ? "— بدون ربط —" : "— No Posting —" } };
                foreach (DataRow r in posts.Rows)
                    postItems.Add(new { Code = r["posting_code"]?.ToString() ?? "", Name = $"{r["posting_code"]} — {r["title"]}" });
                cmbPosting.DisplayMemberPath = "Name"; cmbPosting.SelectedValuePath = "Code";
                cmbPosting.ItemsSource = postItems; cmbPosting.SelectedIndex = 0;
            }
            catch { }

            // نوع المقابلة
            cmbType.DisplayMemberPath = "Name"; cmbType.SelectedValuePath = "Code";
            // Code is stored in interviews.interview_type, and the labels differ per language.
            cmbType.ItemsSource = new[]
            {
                new LookupOption { Code = "InPerson",   Name = isAr ? "حضوري" : "In-Person" },
                new LookupOption { Code = "Phone",      Name = isAr ? "هاتفي" : "Phone" },
                new LookupOption { Code = "Video",      Name = isAr ? "فيديو (Zoom/Teams)" : "Video (Zoom/Teams)" },
                new LookupOption { Code = "Panel",      Name = isAr ? "لجنة" : "Panel" },
                new LookupOption { Code = "Technical",  Name = isAr ? "تقني" : "Technical" },
                new LookupOption { Code = "HR",         Name = isAr ? "موارد بشرية" : "HR Screening" },
                new LookupOption { Code = "Final",      Name = isAr ? "نهائي" : "Final" },
            };
            cmbType.SelectedIndex = 0;

            // الجولة
            cmbRound.DisplayMemberPath = "Name"; cmbRound.SelectedValuePath = "Code";
            // Round codes are digit strings because SaveInterview writes them unquoted into SQL,
            // and LoadExisting turns the stored integer back into the same text to match them.
            cmbRound.ItemsSource = new[]
            {
                new LookupOption { Code = "1", Name = isAr ? "الجولة الأولى" : "Round 1" },
                new LookupOption { Code = "2", Name = isAr ? "الجولة الثانية" : "Round 2" },
                new LookupOption { Code = "3", Name = isAr ? "الجولة الثالثة" : "Round 3" },
                new LookupOption { Code = "4", Name = isAr ? "الجولة الرابعة" : "Round 4" },
            };
            cmbRound.SelectedIndex = 0;

            // أوقات الفترة
            var times = new List<object>();
            // Builds half-hour slots from 07:00 to 21:00 inclusive: every hour adds ":00", and
            // every hour except 21 adds ":30", which gives 15 + 14 = 29 entries.
            for (int h = 7; h <= 21; h++)
            {
                var hStr = h.ToString("D2");
                times.Add(new LookupOption { Code = $"{hStr}:00", Name = $"{hStr}:00" });
                if (h < 21) times.Add(new LookupOption { Code = $"{hStr}:30", Name = $"{hStr}:30" });
            }
            cmbTimeFrom.DisplayMemberPath = "Name"; cmbTimeFrom.SelectedValuePath = "Code";
            // Index 6 is 10:00 (07:00, 07:30, 08:00, 08:30, 09:00, 09:30, 10:00) and index 8 is
            // 11:00, so a new form defaults to a 60-minute slot. Both combos share the same list
            // instance.
            cmbTimeFrom.ItemsSource = times; cmbTimeFrom.SelectedIndex = 6;
            cmbTimeTo.DisplayMemberPath = "Name"; cmbTimeTo.SelectedValuePath = "Code";
            cmbTimeTo.ItemsSource = times; cmbTimeTo.SelectedIndex = 8;

            // المحاورين (الموظفين)
            try
            {
                // Only active employees are listed, sorted by the name shown in the current
                // language.
                var nameF = isAr ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";
                var emps = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameF} AS ename FROM employees where is_active=1 ORDER BY {nameF}");
                // These items use emp_code instead of Code, so SelectedValuePath differs here;
                // SelectOrAdd checks that path to build a matching item.
                var empItems = new List<object> { new { emp_code = "", Name = isAr ? "— اختر محاور —" : "— Select Interviewer —" } };
                foreach (DataRow r in emps.Rows)
                    empItems.Add(new { emp_code = r["emp_code"]?.ToString() ?? "", Name = $"{r["emp_code"]} — {r["ename"]}" });
                cmbInterviewer.DisplayMemberPath = "Name"; cmbInterviewer.SelectedValuePath = "emp_code";
                cmbInterviewer.ItemsSource = empItems; cmbInterviewer.SelectedIndex = 0;
            }
            catch { }

            // قوالب المقابلات
            try
            {
                // Templates show only their name, without the code prefix used by the other lists.
                var tF = isAr ? "ISNULL(aname, ename)" : "ISNULL(ename, aname)";
                // Only active templates are listed, ordered by code.
                var temps = DatabaseHelper.ExecuteQuery($"SELECT code, {tF} AS tname FROM interview_templates WHERE is_active=1 ORDER BY code");
                var tmpItems = new List<object> { new LookupOption { Code = "", Name = isAr ? "— بدون قالب —" : "— No Template —" } };
                foreach (DataRow r in temps.Rows)
                    tmpItems.Add(new { Code = r["code"]?.ToString() ?? "", Name = r["tname"]?.ToString() ?? "" });
                cmbTemplate.DisplayMemberPath = "Name"; cmbTemplate.SelectedValuePath = "Code";
                cmbTemplate.ItemsSource = tmpItems; cmbTemplate.SelectedIndex = 0;
            }
            catch { }

            // التاريخ الافتراضي = غداً
            dpDate.SelectedDate = DateTime.Today.AddDays(1);
        }

        // عند اختيار مرشح: يعرض تقييمه وخبرته وحالته
        private void CmbCandidate_Changed(object sender, SelectionChangedEventArgs e)
        {
            // An empty value (the placeholder or no selection) hides the card and skips the query.
            var candCode = cmbCandidate.SelectedValue as string ?? "";
            if (string.IsNullOrEmpty(candCode)) { candidateInfoCard.Visibility = Visibility.Collapsed; return; }
            try
            {
                // Single quotes are doubled so the code can sit inside the N'...' literal.
                var safe = candCode.Replace("'", "''");
                var isAr = _language == 0;
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT ISNULL(rating,0) AS rating, ISNULL(experience_years,0) AS exp, status FROM candidates WHERE candidate_code = N'{safe}'");
                // When no row matches, the card keeps whatever visibility it already had.
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    int rating = Convert.ToInt32(row["rating"]);
                    int exp = Convert.ToInt32(row["exp"]);
                    string status = row["status"]?.ToString() ?? "";
                    // A rating of 3 gives "★★★☆☆", and 0 gives "—". A rating above 5 makes the
                    // empty-star count negative, which throws and lands in the catch that hides
                    // the card.
                    txtCandRating.Text = rating > 0 ? new string('★', rating) + new string('☆', 5 - rating) : "—";
                    // For example, 4 becomes "4 yrs" in English; 0 shows a dash.
                    txtCandExp.Text = exp > 0 ? (isAr ? $"{exp} سنة" : $"{exp} yrs") : "—";
                    // Only four statuses have translations; any other value is shown exactly as
                    // stored.
                    txtCandStatus.Text = status switch
                    {
                        "New" => isAr ? "جديد" : "New",
                        "Screening" => isAr ? "فرز" : "Screening",
                        "Interview" => isAr ? "مقابلة" : "Interview",
                        "ShortListed" => isAr ? "قائمة قصيرة" : "Short Listed",
                        _ => status
                    };
                    candidateInfoCard.Visibility = Visibility.Visible;
                }
            }
            catch { candidateInfoCard.Visibility = Visibility.Collapsed; }
        }

        // ══════ حالة جديد ══════
        private void InitNew()
        {
            // The code comes from the database maximum, so it depends on the interviews table
            // being readable.
            txtCode.Text = GenerateCode();
            cmbStatus.SelectedValue = "Scheduled";
            txtPageTitle.Text = _language == 0 ? "جدولة مقابلة" : "Schedule Interview";
        }

        // ══════ تحميل مقابلة موجودة ══════
        private void LoadExisting(string code)
        {
            // Any failure while reading or applying the row is caught below; the form then falls
            // back to new mode.
            try
            {
                int cid = App.CompanyId;
                var safe = code.Replace("'", "''");
                var isAr = _language == 0;

                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT interview_code, candidate_id, posting_id, interviewer_id, template_id,
                           interview_date, start_time, end_time,
                           interview_type, round_number, location, meeting_link,
                           panel_members, notes, status
                    FROM   interviews
                    WHERE  interview_code = N'{safe}'");

                // The form falls back to new mode, but _editingCode is still set, so a later save
                // runs an UPDATE against the requested code rather than an insert.
                if (dt.Rows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "المقابلة غير موجودة" : "Interview not found", false);
                    InitNew();
                    return;
                }

                var row = dt.Rows[0];
                txtCode.Text = row["interview_code"]?.ToString() ?? "";
                // The database-backed lists filter out hired candidates, closed postings and
                // inactive employees, so SelectOrAdd adds the stored value as an item when it is
                // missing.
                SelectOrAdd(cmbCandidate, row["candidate_id"]?.ToString() ?? "");
                SelectOrAdd(cmbPosting, row["posting_id"]?.ToString() ?? "");
                SelectOrAdd(cmbInterviewer, row["interviewer_id"]?.ToString() ?? "");
                SelectOrAdd(cmbTemplate, row["template_id"]?.ToString() ?? "");
                cmbStatus.SelectedValue = row["status"]?.ToString() ?? "Scheduled";
                cmbType.SelectedValue = row["interview_type"]?.ToString() ?? "InPerson";
                // The stored integer round is turned back into text such as "2" to match the round
                // codes; a null round selects "1".
                cmbRound.SelectedValue = row["round_number"] != DBNull.Value
                    ? Convert.ToInt32(row["round_number"]).ToString() : "1";
                dpDate.SelectedDate = row["interview_date"] == DBNull.Value
                    ? (DateTime?)null : Convert.ToDateTime(row["interview_date"]);
                // This first assignment uses the raw stored text; the lines under "المدة" reassign
                // both combos with text cut to HH:mm.
                cmbTimeFrom.SelectedValue = row["start_time"]?.ToString() ?? "";
                cmbTimeTo.SelectedValue = row["end_time"]?.ToString() ?? "";
                txtLocation.Text = row["location"]?.ToString() ?? "";
                txtMeetLink.Text = row["meeting_link"]?.ToString() ?? "";
                txtPanel.Text = row["panel_members"]?.ToString() ?? "";
                txtNotes.Text = row["notes"]?.ToString() ?? "";

                // المدة
                var ts = row["start_time"]?.ToString() ?? "";
                // For example, "10:30:00" becomes "10:30", which matches a list slot. A stored
                // time that is not a half-hour slot between 07:00 and 21:00 leaves the combo
                // unmatched.
                if (ts.Length > 5) ts = ts.Substring(0, 5);
                cmbTimeFrom.SelectedValue = ts;
                var te = row["end_time"]?.ToString() ?? "";
                if (te.Length > 5) te = te.Substring(0, 5);
                cmbTimeTo.SelectedValue = te;

                // The values are read back from the combos, so the duration is only computed when
                // both stored times matched a slot; otherwise the label is left unchanged.
                var startVal = cmbTimeFrom.SelectedValue as string ?? "";
                var endVal = cmbTimeTo.SelectedValue as string ?? "";
                if (TimeSpan.TryParse(startVal, out var st) && TimeSpan.TryParse(endVal, out var et))
                {
                    // 10:00 to 11:30 gives 90 minutes; an end equal to or before the start shows
                    // the invalid-time text.
                    var dur = (int)(et - st).TotalMinutes;
                    txtDuration.Text = dur > 0 ? $"{dur} {(isAr ? "دقيقة" : "min")}" : (isAr ? "وقت غير صالح" : "Invalid time");
                }

                txtPageTitle.Text = isAr ? "تعديل المقابلة" : "Edit Interview";
                UpdateStatus(isAr ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex)
            {
                // The exception text goes to the status bar, and the form is reset to new mode
                // with a fresh code.
                UpdateStatus(ex.Message, false);
                InitNew();
            }
        }

        // ══════ توليد الكود ══════
        private string GenerateCode()
        {
            // The next code follows the highest stored code that starts with "INT".
            try
            {
                string prefix = "INT";
                // MAX compares the codes as text, which matches numeric order only while every
                // suffix has the same five-digit width.
                var r = DatabaseHelper.ExecuteQuery($"SELECT MAX(interview_code) FROM interviews WHERE interview_code LIKE N'{prefix}%'");
                if (r.Rows.Count > 0 && r.Rows[0][0] != DBNull.Value)
                {
                    var last = r.Rows[0][0].ToString() ?? "";
                    // "INT00042" gives 42 and returns "INT00043". A non-numeric suffix skips this
                    // branch and returns "INT00001".
                    if (int.TryParse(last.Substring(prefix.Length), out int n))
                        return prefix + (n + 1).ToString("D5");
                }
                // Reached when no INT code exists yet or the suffix did not parse.
                return prefix + "00001";
            }
            catch { return "INT" + DateTime.Now.ToString("yyMMddHHmm"); }
        }

        // ══════ حساب المدة عند تغيير الوقت ══════
        private void CmbTime_Changed(object sender, SelectionChangedEventArgs e)
        {
            // When either combo has no selection yet, for example while LoadCombos is still
            // filling them, the handler does nothing.
            if (cmbTimeFrom?.SelectedValue == null || cmbTimeTo?.SelectedValue == null) return;
            var startStr = cmbTimeFrom.SelectedValue as string ?? "";
            var endStr = cmbTimeTo.SelectedValue as string ?? "";
            if (TimeSpan.TryParse(startStr, out var st) && TimeSpan.TryParse(endStr, out var et))
            {
                // Same rule as in LoadExisting: 09:00 to 10:30 gives "90 min", and zero or
                // negative gives the invalid-time text.
                var dur = (int)(et - st).TotalMinutes;
                bool isAr = _language == 0;
                txtDuration.Text = dur > 0 ? $"{dur} {(isAr ? "دقيقة" : "min")}" : (isAr ? "وقت غير صالح" : "Invalid time");
            }
        }

        // ══════ حفظ ══════
        private void BtnSave_Click(object sender, RoutedEventArgs e) => SaveInterview(false);
        /// <summary>
        /// Save &amp; New saves the interview and then clears the form for another entry instead of
        /// closing the page.
        /// </summary>
        private void BtnSaveNew_Click(object sender, RoutedEventArgs e) => SaveInterview(true);

        /// <summary>
        /// Turns a value already formatted for SQL back into a plain number for the sync payload:
        /// "N'5'" gives 5, while "NULL", empty or non-numeric text gives 0.
        /// </summary>
        private static int CleanInt(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return 0;
            var clean = val.Replace("N'", "").Replace("'", "").Trim();
            return int.TryParse(clean, out var n) ? n : 0;
        }
        /// <summary>
        /// Turns an SQL literal back into plain text for the sync payload, for example "N'10:00'"
        /// gives "10:00". Every apostrophe is removed, including doubled ones inside the value.
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Validates the form, builds SQL literals from the controls, writes the row, tracks it,
        /// promotes the candidate, and then resets or closes depending on addNew.
        /// </summary>
        private void SaveInterview(bool addNew)
        {
            try
            {
                // The text box code is used only for inserts; updates locate the row by
                // _editingCode.
                var code = txtCode.Text.Trim();
                var cand = (cmbCandidate.SelectedValue as string ?? "");
                int cid = App.CompanyId;

                // Candidate and date are the only required fields; each failure shows a message
                // and writes nothing.
                if (string.IsNullOrEmpty(cand))
                {
                    UpdateStatus(_language == 0 ? "اختر مرشحاً" : "Select a candidate", false);
                    return;
                }
                if (dpDate.SelectedDate == null)
                {
                    UpdateStatus(_language == 0 ? "حدد تاريخ المقابلة" : "Select interview date", false);
                    return;
                }

                var safeCode = code.Replace("'", "''");
                var safeCand = cand.Replace("'", "''");
                // Each of these is already an SQL literal: N'...' with quotes doubled, or the bare
                // word NULL.
                var posting = ComboVal(cmbPosting);
                var interv = ComboVal(cmbInterviewer);
                var template = ComboVal(cmbTemplate);
                var status = cmbStatus.SelectedValue as string ?? "Scheduled";
                var type = cmbType.SelectedValue as string ?? "InPerson";
                var round = cmbRound.SelectedValue as string ?? "1";
                // The date becomes a quoted yyyy-MM-dd literal, independent of the machine's
                // culture.
                var date = $"'{dpDate.SelectedDate.Value:yyyy-MM-dd}'";
                var tFrom = cmbTimeFrom.SelectedValue as string ?? "";
                var tTo = cmbTimeTo.SelectedValue as string ?? "";
                var location = txtLocation.Text.Trim().Replace("'", "''");
                var meetLink = txtMeetLink.Text.Trim().Replace("'", "''");
                var panel = txtPanel.Text.Trim().Replace("'", "''");
                var notes = txtNotes.Text.Trim().Replace("'", "''");
                // An empty time is stored as NULL; otherwise it is stored as an HH:mm text
                // literal.
                var timeFromSql = string.IsNullOrEmpty(tFrom) ? "NULL" : $"N'{tFrom}'";
                var timeToSql = string.IsNullOrEmpty(tTo) ? "NULL" : $"N'{tTo}'";

                // The mode comes from _editingCode, not from the code text box.
                var isEdit = !string.IsNullOrEmpty(_editingCode);

                // Holds plain values (SQL quoting removed by CleanStr/CleanInt) for the sync
                // service; the SQL statements below use the quoted forms instead.
                var interviewData = new
                {
                    InterviewCode = safeCode,
                    CandidateId = CleanStr(safeCand),
                    PostingId = CleanStr(posting),
                    InterviewerId = CleanStr(interv),
                    TemplateId = CleanInt(template),
                    InterviewDate = CleanStr(date),
                    StartTime = CleanStr(timeFromSql),
                    EndTime = CleanStr(timeToSql),
                    InterviewType = type,
                    RoundNumber = CleanInt(round),
                    Location = location,
                    MeetingLink = meetLink,
                    PanelMembers = panel,
                    Notes = notes,
                    Status = status,
                };

                if (isEdit)
                {
                    // The row is located by the code that was loaded, and interview_code is not in
                    // the SET list, so edits to the code box do not reach the database on update.
                    var oldCode = _editingCode.Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE interviews SET
                            candidate_id   = N'{safeCand}',
                            posting_id     = {posting},
                            interviewer_id = {interv},
                            template_id    = {template},
                            interview_date = {date},
                            start_time     = {timeFromSql},
                            end_time       = {timeToSql},
                            interview_type = N'{type}',
                            round_number   = {round},
                            location       = N'{location}',
                            meeting_link   = N'{meetLink}',
                            panel_members  = N'{panel}',
                            notes          = N'{notes}',
                            status         = N'{status}',
                            Iding          = {App.UserCode},
                            pc_nm          = N'{Environment.MachineName}'
                        WHERE interview_code = N'{oldCode}'  ");
                    // The same object is passed as both the old and new data, with 0 as the row
                    // id.
                    _syncService?.TrackUpdate("interviews", 0,
                        oldData: interviewData, newData: interviewData);
                    PromoteCandidate(safeCand);
                }
                else
                {
                    // Only inserts set company_id and created_by; updates leave them as they were.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO interviews
                            (interview_code, candidate_id, posting_id, interviewer_id, template_id,
                             interview_date, start_time, end_time,
                             interview_type, round_number, location, meeting_link,
                             panel_members, notes, status,
                             company_id, created_by, Iding, pc_nm)
                        VALUES
                            (N'{safeCode}', N'{safeCand}', {posting}, {interv}, {template},
                             {date}, {timeFromSql}, {timeToSql},
                             N'{type}', {round}, N'{location}', N'{meetLink}',
                             N'{panel}', N'{notes}', N'{status}',
                             {cid}, {App.UserCode}, {App.UserCode}, N'{Environment.MachineName}')");
                    // After an insert the page switches to edit mode on the new code, so pressing
                    // Save again updates this row instead of inserting another.
                    _editingCode = code;
                    if (_syncService != null)
                    {
                        // The id sent to the sync service is the highest Id in interviews read
                        // right after the insert.
                        var nid = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM interviews");
                        _syncService.TrackInsert("interviews", nid, interviewData);
                    }
                    // Runs after the interview row is written in both modes; its own failures show
                    // in the status bar without undoing the save.
                    PromoteCandidate(safeCand);
                }

                var isAr = _language == 0;
                UpdateStatus(isAr ? (isEdit ? "تم التعديل" : "تم الحفظ") : (isEdit ? "Updated" : "Saved"), true);

                // Save & New resets _editingCode so the next save inserts, clears every field, and
                // generates a fresh code. A plain Save closes the host instead.
                if (addNew)
                {
                    _editingCode = "";
                    ClearForm();
                    InitNew();
                }
                else
                {
                    CloseParentWindow();
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // يختار القيمة المحفوظة، ويضيفها للقائمة إن لم تكن ضمن العناصر المعروضة
        private static void SelectOrAdd(ComboBox cmb, string code)
        {
            // Tries the value first; when it matches an existing item, or the code is empty,
            // nothing else happens.
            cmb.SelectedValue = code;
            if (string.IsNullOrEmpty(code) || cmb.SelectedValue as string == code) return;
            // Only the database-backed lists are List<object>; the fixed arrays cannot grow, so an
            // unmatched value leaves them unselected.
            if (!(cmb.ItemsSource is List<object> items)) return;
            // The new item must expose the same value property as its siblings, emp_code for
            // interviewers and Code for the others, and it is labelled with the raw code, for
            // example "C017".
            items.Add(cmb.SelectedValuePath == "emp_code"
                ? new { emp_code = code, Name = code }
                : (object)new LookupOption { Code = code, Name = code });
            // List<object> raises no change notification, so the view is refreshed before the
            // value is selected again.
            cmb.Items.Refresh();
            cmb.SelectedValue = code;
        }

        private string ComboVal(ComboBox cmb)
        {
            // "P01" gives N'P01', a value with a quote such as O'Neil gives N'O''Neil', and empty
            // gives NULL.
            var v = cmb.SelectedValue as string ?? "";
            return string.IsNullOrEmpty(v) ? "NULL" : $"N'{v.Replace("'", "''")}'";
        }

        /// <summary>
        /// Restores the same defaults LoadCombos sets: placeholders at index 0, 10:00–11:00, and
        /// tomorrow's date. The code box is left for InitNew to refill.
        /// </summary>
        private void ClearForm()
        {
            cmbCandidate.SelectedIndex = 0;
            cmbPosting.SelectedIndex = 0;
            cmbInterviewer.SelectedIndex = 0;
            cmbTemplate.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            cmbType.SelectedIndex = 0;
            cmbRound.SelectedIndex = 0;
            txtDuration.Text = "";
            cmbTimeFrom.SelectedIndex = 6;
            cmbTimeTo.SelectedIndex = 8;
            dpDate.SelectedDate = DateTime.Today.AddDays(1);
            txtLocation.Text = "";
            txtMeetLink.Text = "";
            txtPanel.Text = "";
            txtNotes.Text = "";
            candidateInfoCard.Visibility = Visibility.Collapsed;
        }

        // ══════ أنظمة ══════
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window opens modally; if the owner cannot be set, it opens without one.
            var w = new Work_Hub.Windows.ScheduleInterviewHelpWindow(_language);
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides this control; the hosting window stays open.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => CloseParentWindow();
        // ═════ PROMOTE CANDIDATE ═════
        private void PromoteCandidate(string safeCand)
        {
            // Receives the candidate code with quotes already doubled, so it can go straight into
            // the literal.
            try
            {
                // Only New or Screening candidates (a null status counts as New) move to
                // Interview; candidates already further along keep their status.
                var rows = DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE candidates SET status = N'Interview', modified_date = GETDATE(), " +
                    $"Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
                    $"WHERE candidate_code = N'{safeCand}' AND ISNULL(status,'New') IN ('New','Screening')");
                // The change is tracked only when a row actually changed, with the doubled quotes
                // turned back into single ones for the payload.
                if (rows > 0)
                {
                    _syncService?.TrackUpdate("candidates", 0,
                        oldData: new { CandidateCode = safeCand.Replace("''","'") },
                        newData: new { CandidateCode = safeCand.Replace("''","'"), Status = "Interview" });
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Shows the message as a toast, ignoring toast failures, and also in the status bar, with
        /// the indicator green for success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                    ok ? "#22C55E" : "#EF4444"));
        }

        private void CloseParentWindow()
        {
            // A window passed through Tag takes priority; next a desktop host closes just this
            // page, then any other containing window closes, and as a last resort the control is
            // removed from a ContentControl parent.
            var parentWindow = Tag as Window;
            if (parentWindow != null) { parentWindow.Close(); return; }
            var win = Window.GetWindow(this);
            if (win is desktop dw) { dw.CloseCurrentPage(); return; }
            if (win != null) { win.Close(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ══════ ثيم ══════
        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the brushes stored under fixed keys in this control's own resource
            // dictionary and sets the main grid background directly.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a solid brush; an unparsable string throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        // ══════ ترجمة ══════
        private void ApplyLanguage()
        {
            // Arabic also flips the whole page to right-to-left layout.
            bool isAr = _language == 0;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // This title is overwritten later by InitNew or LoadExisting, which pick the new or
            // edit title.
            txtPageTitle.Text = isAr ? "جدولة مقابلة" : "Schedule Interview";
            txtPageSubtitle.Text = isAr ? "تحديد موعد مقابلة لمرشح" : "Schedule an interview for a candidate";

            lblSec1.Text = isAr ? "بيانات المقابلة" : "Interview Details";
            lblCode.Text = isAr ? "كود المقابلة" : "Interview Code";
            lblStatus.Text = isAr ? "الحالة" : "Status";
            lblCandidate.Text = isAr ? "المرشح" : "Candidate";
            lblPosting.Text = isAr ? "الإعلان الوظيفي" : "Job Posting";
            lblType.Text = isAr ? "نوع المقابلة" : "Interview Type";
            lblRound.Text = isAr ? "الجولة" : "Round";
            lblCandRating.Text = isAr ? "التقييم" : "Rating";
            lblCandExp.Text = isAr ? "الخبرة" : "Experience";
            lblCandStatus.Text = isAr ? "الحالة" : "Status";

            lblSec2.Text = isAr ? "الموعد والمكان" : "Schedule & Location";
            lblDate.Text = isAr ? "التاريخ" : "Date";
            lblTimeFrom.Text = isAr ? "من الساعة" : "From";
            lblTimeTo.Text = isAr ? "إلى الساعة" : "To";
            lblDuration.Text = isAr ? "المدة (دقيقة)" : "Duration (min)";
            lblLocation.Text = isAr ? "المكان" : "Location";
            lblMeetLink.Text = isAr ? "رابط الاجتماع (Zoom/Teams)" : "Meeting Link (Zoom/Teams)";

            lblSec3.Text = isAr ? "لجنة المقابلة والقالب" : "Panel & Template";
            lblInterviewer.Text = isAr ? "المحاور الرئيسي" : "Lead Interviewer";
            lblTemplate.Text = isAr ? "قالب المقابلة" : "Interview Template";
            lblPanel.Text = isAr ? "أعضاء إضافيون (اختياري)" : "Additional Panel (optional)";
            lblNotes.Text = isAr ? "ملاحظات المقابلة" : "Interview Notes";

            txtSaveBtn.Text = isAr ? "💾 حفظ" : "💾 Save";
            txtSaveNewBtn.Text = isAr ? "💾 حفظ وجديد" : "💾 Save & New";
            // "Ready" stays until the first UpdateStatus call replaces it.
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
