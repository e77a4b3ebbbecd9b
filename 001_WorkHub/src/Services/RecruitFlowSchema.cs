/*
 * Creates and reads four local tables that extend recruitment data: advertising channels per
 * posting, recruitment agencies, offer approval state and per-offer document checklists. The save
 * methods first ensure the tables exist. When no row exists for the code, they insert a bare row
 * holding only the shared metadata columns. They then fill it with an UPDATE and push the row
 * through the sync service. Offer approval works with ApprovalFlow: SubmitOffer starts a request
 * and stores its code, DecideOffer either acts on that request or, when no request code is stored,
 * applies the decision directly, and Reconcile copies decisions made elsewhere back. The read
 * methods return DataTables joining these tables to postings, offers, candidates, interviews and
 * onboarding; Board condenses each posting's pipeline into one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Work_Hub.Services
{
    /// <summary>Offer and onboarding document tracking plus the recruitment hub board.</summary>
    public static class RecruitFlowSchema
    {
        /// <summary>
        /// Each CREATE runs only when OBJECT_ID finds no table, so the script can run again without
        /// touching existing data. All four tables share the trailing metadata columns that
        /// MetaCols and MetaVals fill. Every lookup goes through the `code` column; the identity Id
        /// is used only for ordering in Docs.
        /// </summary>
        public const string Sql = @"
IF OBJECT_ID(N'rec_postings') IS NULL
    CREATE TABLE rec_postings (
        code NVARCHAR(20) NOT NULL, scope NVARCHAR(10) NULL, channels NVARCHAR(200) NULL, agencies NVARCHAR(300) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_agencies') IS NULL
    CREATE TABLE rec_agencies (
        code NVARCHAR(30) NOT NULL, name NVARCHAR(150) NULL, country NVARCHAR(80) NULL, scope NVARCHAR(10) NULL, contact NVARCHAR(150) NULL,
        email NVARCHAR(150) NULL, phone NVARCHAR(40) NULL, is_active BIT DEFAULT 1, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_offer_approvals') IS NULL
    CREATE TABLE rec_offer_approvals (
        code NVARCHAR(20) NOT NULL, status NVARCHAR(12) NULL, route NVARCHAR(12) NULL, request_code NVARCHAR(30) NULL, submitted_by NVARCHAR(100) NULL,
        submitted_date DATE NULL, decided_by NVARCHAR(100) NULL, decided_date DATE NULL, comment NVARCHAR(500) NULL, is_technician BIT NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'rec_offer_docs') IS NULL
    CREATE TABLE rec_offer_docs (
        code NVARCHAR(40) NOT NULL, offer_code NVARCHAR(20) NULL, candidate_code NVARCHAR(20) NULL, doc_type NVARCHAR(20) NULL, required BIT NULL,
        status NVARCHAR(10) NULL, received_date DATE NULL, verified_by NVARCHAR(100) NULL, expiry_date DATE NULL, notes NVARCHAR(300) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

        /// <summary>
        /// SaveChannels discards any channel not in this list, and ChannelLabel maps exactly these
        /// values.
        /// </summary>
        public static readonly string[] Channels =
            { "LinkedIn", "Indeed", "Agency", "Website", "Referral", "Newspaper" };

        /// <summary>Documents an offer collects; the technician documents only from a technician.</summary>
        public static readonly string[] DocTypes = { "QID", "Passport", "Certificates", "Photo", "TradeCertificate", "TradeTest" };
        /// <summary>
        /// A subset of DocTypes; EnsureDocs skips these entries unless the offer is flagged as a
        /// technician's.
        /// </summary>
        public static readonly string[] TechnicianDocs = { "TradeCertificate", "TradeTest" };

        /// <summary>
        /// Numbers and generated codes are formatted with the invariant culture, so the result does
        /// not depend on the machine's regional settings.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Set only after the script succeeds, so later calls skip the database round trip.
        /// </summary>
        private static bool _done;

        // ------------------------------------------------------------- schema
        public static void EnsureLocal()
        {
            if (_done) return;
            // Any exception is swallowed and leaves _done false, so the next call tries the
            // creation again instead of failing the caller.
            try { Data.DatabaseHelper.ExecuteNonQuery(Sql); _done = true; }
            catch { }
        }

        // ---------------------------------------------------------- helpers
        public static string S(string v) => Data.DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// Null and DBNull both give "", and any other value is trimmed, so callers can test
        /// `Length == 0` for "missing".
        /// </summary>
        public static string T(object o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
        /// <summary>
        /// Null, DBNull or an unconvertible value gives 0, so "abc" reads as 0. Callers therefore
        /// treat missing and zero alike, as in SubmitOffer's `total &lt;= 0` check.
        /// </summary>
        public static decimal D(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToDecimal(o, Inv); } catch { return 0; } }
        /// <summary>
        /// Same rule as D: a missing or unconvertible value gives 0.
        /// </summary>
        public static int I(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, Inv); } catch { return 0; } }
        /// <summary>
        /// Unlike D and I, this conversion uses the current culture; failure yields null rather
        /// than throwing.
        /// </summary>
        public static DateTime? Dt(object o) { if (o == null || o == DBNull.Value) return null; try { return Convert.ToDateTime(o); } catch { return null; } }
        /// <summary>
        /// Gives a quoted SQL literal in yyyy-MM-dd form, or the bare keyword NULL, so the result
        /// is spliced in without extra quotes.
        /// </summary>
        public static string DS(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";
        /// <summary>
        /// The argument is a table alias including its dot, such as "d.". A NULL flag counts as not
        /// deleted. Converting to text and lowercasing matches both a bit value of 1 and the text
        /// 'true'.
        /// </summary>
        public static string NotDel(string a = "") => "ISNULL(LOWER(CONVERT(VARCHAR(10), " + a + "is_deleted)), '0') NOT IN ('1','true')";
        /// <summary>
        /// The name written into submitted_by, decided_by and verified_by. When the user name is
        /// blank it becomes "U" followed by the user code.
        /// </summary>
        private static string Who => string.IsNullOrWhiteSpace(App.UserName) ? "U" + App.UserCode : App.UserName;
        /// <summary>
        /// Truncates to n characters and turns null into "", keeping values within the column
        /// widths declared in Sql.
        /// </summary>
        private static string Cut(string s, int n) => (s ?? "").Length <= n ? (s ?? "") : s.Substring(0, n);

        /// <summary>
        /// Shared counter that adds a per-call suffix to codes created within the same millisecond.
        /// </summary>
        private static int _seq;
        /// <summary>
        /// Builds the prefix, a "D", a millisecond timestamp (15 digits) and the counter's last
        /// three digits. For "RAG" that is 22 characters, which fits rec_agencies.code at
        /// NVARCHAR(30).
        /// </summary>
        public static string NewCode(string p) => p + "D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv) + (System.Threading.Interlocked.Increment(ref _seq) % 1000).ToString("D3", Inv);
        /// <summary>
        /// Must list columns in the same order as MetaVals.
        /// </summary>
        private static string MetaCols => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
        /// <summary>
        /// New rows start undeleted, stamped with company, creator and machine name (cut to the 35
        /// characters of pc_nm); created_date comes from the server clock.
        /// </summary>
        private static string MetaVals => $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";

        /// <summary>
        /// Sends one row, identified by its code, to the sync service; isNew is passed along so an
        /// insert can be told apart from an update.
        /// </summary>
        public static void Push(Services.SyncService sync, string table, string code, bool isNew)
        {
            // With no sync service or no code, nothing is pushed, while the local write has
            // already happened.
            if (sync == null || String.IsNullOrEmpty(code)) return;
            Helpers.ExcelImportHelper.PushRow(sync, table, "code = N'" + S(code) + "'", isNew,
                new Dictionary<string, object> { ["code"] = code });
        }

        /// <summary>
        /// SQL expression preferring the Arabic name when ar is set and falling back to the English
        /// one when it is NULL or empty, and the reverse otherwise; the alias defaults to the
        /// candidates table "c.".
        /// </summary>
        private static string CandName(bool ar, string a = "c.")
        {
            return ar ? $"ISNULL(NULLIF({a}full_name_ar,''), {a}full_name_en)"
                      : $"ISNULL(NULLIF({a}full_name_en,''), {a}full_name_ar)";
        }

        public static string ChannelLabel(string c, bool ar)
        {
            // Unknown values come back unchanged, so stored channels outside Channels still
            // display.
            return c switch
            {
                "LinkedIn" => "LinkedIn",
                "Indeed" => "Indeed",
                "Agency" => ar ? "مكاتب التوظيف" : "Agencies",
                "Website" => ar ? "موقع الشركة" : "Company website",
                "Referral" => ar ? "ترشيح الموظفين" : "Employee referral",
                "Newspaper" => ar ? "الصحف" : "Newspaper",
                _ => c
            };
        }

        public static string ScopeLabel(string s, bool ar)
        {
            // Anything other than "Overseas" or "Both", including null or empty, shows as Local.
            // This matches the `ISNULL(x.scope,'Local')` default in the queries.
            return s == "Overseas" ? (ar ? "🌍 خارجى" : "🌍 Overseas")
                 : s == "Both" ? (ar ? "محلى وخارجى" : "Local & overseas")
                 : (ar ? "🏠 محلى" : "🏠 Local");
        }

        public static string DocLabel(string d, bool ar)
        {
            // Unknown document types are shown as stored.
            return d switch
            {
                "QID" => ar ? "البطاقة الشخصية (QID)" : "QID",
                "Passport" => ar ? "جواز السفر" : "Passport",
                "Certificates" => ar ? "الشهادات الدراسية والخبرة" : "Certificates",
                "Photo" => ar ? "الصورة الشخصية" : "Photo",
                "TradeCertificate" => ar ? "شهادة المهنة (فنى)" : "Trade certificate (technician)",
                "TradeTest" => ar ? "نتيجة اختبار المهارة (فنى)" : "Trade test result (technician)",
                _ => d
            };
        }

        public static string DocStatusLabel(string s, bool ar)
        {
            // Unknown statuses are shown as stored.
            return s switch
            {
                "Pending" => ar ? "⏳ مطلوب" : "⏳ Pending",
                "Received" => ar ? "📥 مُستلَم" : "📥 Received",
                "Verified" => ar ? "✅ مُتحقَّق" : "✅ Verified",
                "Waived" => ar ? "— معفى" : "— Waived",
                _ => s
            };
        }

        public static string ApprovalLabel(string s, bool ar)
        {
            // The empty string stands for "no approval row", which the queries produce with
            // `ISNULL(a.status,'')`; any other unknown value, such as a reconciled "Cancelled", is
            // shown as stored.
            return s switch
            {
                "Pending" => ar ? "⏳ قيد الاعتماد" : "⏳ Pending",
                "Approved" => ar ? "✅ معتمد" : "✅ Approved",
                "Rejected" => ar ? "❌ مرفوض" : "❌ Rejected",
                "Returned" => ar ? "↩ أُعيد" : "↩ Returned",
                "" => ar ? "لم يُقدَّم" : "Not submitted",
                _ => s
            };
        }

        // ------------------------------------------------ posting channels
        public static DataTable Postings(bool ar)
        {
            // Requisition tables are ensured too because the query reads job_requisitions.
            EnsureLocal();
            Services.RequisitionSchema.EnsureLocal();
            // One row per job posting. The LEFT JOIN keeps postings without a channel row, which
            // then show scope Local and empty channels. The title falls back to the English title
            // when the Arabic one is empty. `apps` counts applications, and `requisition` takes
            // one linked, undeleted requisition code.
            return Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT p.posting_code, ISNULL(NULLIF({(ar ? "p.job_title_ar" : "p.job_title")},''), p.job_title) AS title, p.status, p.vacancies, p.posting_date, p.closing_date,
                    p.salary_from, p.salary_to, p.description, p.requirements, ISNULL(p.published_channels,'') AS published_channels,
                    ISNULL(x.scope,'Local') AS scope, ISNULL(x.channels,'') AS channels, ISNULL(x.agencies,'') AS agencies,
                    (SELECT COUNT(*) FROM job_applications a WHERE a.posting_id = p.posting_code) AS apps,
                    (SELECT TOP 1 r.code FROM job_requisitions r WHERE r.posting_code = p.posting_code AND {NotDel("r.")}) AS requisition
                FROM job_postings p LEFT JOIN rec_postings x ON x.code = p.posting_code AND {NotDel("x.")}
                ORDER BY p.posting_date DESC, p.posting_code DESC");
        }

        /// <summary>Saves where a posting will be advertised and mirrors a readable list of the
        /// channels onto the posting row.</summary>
        public static (string msg, bool ok) SaveChannels(Services.SyncService sync, string posting,
            string scope, IEnumerable<string> channels, IEnumerable<string> agencies, bool ar)
        {
            EnsureLocal();
            // An empty posting code is rejected before any write.
            if (posting.Length == 0) return (ar ? "اختر الإعلان." : "Choose the posting.", false);
            // Keeps only names from Channels and drops repeats, preserving the caller's order.
            var chs = channels.Where(c => Array.Exists(Channels, x => x == c)).Distinct().ToList();
            var ags = agencies.Where(a => a.Length > 0).Distinct().ToList();
            // Naming any agency forces the Agency channel: channels {LinkedIn} with one agency
            // saves "LinkedIn,Agency".
            if (ags.Count > 0 && !chs.Contains("Agency")) chs.Add("Agency");
            // Lists are stored comma-joined and cut to the column widths of 200 and 300.
            string cList = Cut(string.Join(",", chs), 200);
            string aList = Cut(string.Join(",", ags), 300);

            // The count ignores is_deleted, so a soft-deleted row is revived by the UPDATE below
            // (`is_deleted = 0`) rather than inserted a second time.
            bool isNew = Data.DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM rec_postings WHERE code = N'" + S(posting) + "'") == 0;
            // A new row gets only its code and metadata; the UPDATE that follows fills the data
            // for new and existing rows alike.
            if (isNew)
                Data.DatabaseHelper.ExecuteNonQuery($"INSERT INTO rec_postings (code, {MetaCols}) VALUES (N'{S(posting)}', {MetaVals})");
            Data.DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE rec_postings SET scope = N'{S(scope)}', channels = N'{S(cList)}', agencies = N'{S(aList)}', is_deleted = 0,
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(posting)}'");
            Push(sync, "rec_postings", posting, isNew);

            // The posting's own published-channels column gets the readable Arabic list.
            string readable = Cut(string.Join("، ", chs.Select(c => ChannelLabel(c, true))) +
                (scope == "Overseas" ? " — خارجى" : scope == "Both" ? " — محلى وخارجى" : ""), 200);
            // The labels are in Arabic whatever `ar` says, joined by an Arabic comma, with a
            // suffix only for Overseas or Both. The job_postings row is then pushed as an update
            // keyed by posting_code.
            Data.DatabaseHelper.ExecuteNonQuery($"UPDATE job_postings SET published_channels = N'{S(readable)}' WHERE posting_code = N'{S(posting)}'");
            Helpers.ExcelImportHelper.PushRow(sync, "job_postings", "posting_code = N'" + S(posting) + "'", false,
                new Dictionary<string, object> { ["posting_code"] = posting });

            return (ar ? "✅ حُفظت قنوات الإعلان" : "✅ Posting channels saved", true);
        }

        /// <summary>The text an HR user pastes into LinkedIn / a newspaper / a group.</summary>
        public static string ShareText(DataRow p, bool ar)
        {
            // Expects a row shaped like Postings' output; empty sections are left out, and
            // description and requirements are each capped at 1200 characters.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine((ar ? "📢 وظيفة شاغرة: " : "📢 We are hiring: ") + T(p["title"]));
            int vac = I(p["vacancies"]);
            // A vacancy count of 0 or an unreadable one omits this line.
            if (vac > 0) sb.AppendLine((ar ? "عدد الشواغر: " : "Vacancies: ") + vac);
            string desc = T(p["description"]);
            if (desc.Length > 0) { sb.AppendLine(); sb.AppendLine(Cut(desc, 1200)); }
            string req = T(p["requirements"]);
            if (req.Length > 0) { sb.AppendLine(); sb.AppendLine(ar ? "المتطلبات:" : "Requirements:"); sb.AppendLine(Cut(req, 1200)); }
            DateTime? close = Dt(p["closing_date"]);
            if (close.HasValue) { sb.AppendLine(); sb.AppendLine((ar ? "آخر موعد للتقديم: " : "Apply by: ") + close.Value.ToString("yyyy-MM-dd")); }
            sb.AppendLine((ar ? "رقم الإعلان: " : "Ref: ") + T(p["posting_code"]));
            sb.AppendLine(ar ? "#وظائف #قطر" : "#hiring #jobs #Qatar");
            return sb.ToString();
        }

        /// <summary>Indeed's XML feed format: one block per open posting whose channels include Indeed.</summary>
        public static string IndeedXml(DataTable postings, string companyName)
        {
            // Escapes XML special characters for element text; free text elsewhere goes inside
            // CDATA instead.
            string X(string s) => System.Security.SecurityElement.Escape(s ?? "") ?? "";
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<source>");
            sb.AppendLine($"  <publisher>{X(companyName)}</publisher>");
            // "R" produces the RFC 1123 date form.
            sb.AppendLine($"  <lastBuildDate>{DateTime.UtcNow:R}</lastBuildDate>");
            foreach (DataRow p in postings.Rows)
            {
                // Channels are split on commas and matched exactly, so only the stored value
                // "Indeed" qualifies.
                bool includesIndeed = T(p["channels"]).Split(',').Contains("Indeed");
                if (!includesIndeed) continue;
                string st = T(p["status"]);
                // Closed, cancelled and draft postings are skipped; any other status, empty
                // included, is published.
                if (st == "Closed" || st == "Cancelled" || st == "Draft") continue;
                sb.AppendLine("  <job>");
                sb.AppendLine($"    <title><![CDATA[{T(p["title"])}]]></title>");
                // A missing posting date is replaced by today.
                sb.AppendLine($"    <date>{Dt(p["posting_date"])?.ToString("R") ?? DateTime.Today.ToString("R")}</date>");
                sb.AppendLine($"    <referencenumber>{X(T(p["posting_code"]))}</referencenumber>");
                sb.AppendLine($"    <company><![CDATA[{companyName}]]></company>");
                sb.AppendLine("    <country>QA</country>");
                sb.AppendLine($"    <description><![CDATA[{T(p["description"])}\n\n{T(p["requirements"])}]]></description>");
                // Salary appears only when salary_to is positive, with no decimals: from 8000 to
                // 12000 gives "8000-12000 QAR"; a missing salary_from prints as 0.
                if (D(p["salary_to"]) > 0) sb.AppendLine($"    <salary><![CDATA[{D(p["salary_from"]):0}-{D(p["salary_to"]):0} QAR]]></salary>");
                sb.AppendLine("  </job>");
            }
            sb.AppendLine("</source>");
            return sb.ToString();
        }

        // --------------------------------------------------------- agencies
        public static DataTable Agencies(bool activeOnly)
        {
            EnsureLocal();
            // With activeOnly, a NULL is_active counts as active.
            return Data.DatabaseHelper.ExecuteQuery(
                $"SELECT * FROM rec_agencies WHERE {NotDel()}" + (activeOnly ? " AND ISNULL(is_active,1) = 1" : "") + " ORDER BY name");
        }

        public static (string code, string msg) SaveAgency(Services.SyncService sync, string code,
            string name, string country, string scope, string contact, string email, string phone, bool active,
            string notes, bool ar)
        {
            EnsureLocal();
            // A name that is blank after trimming is rejected.
            if (name.Trim().Length == 0) return ("", ar ? "اكتب اسم المكتب." : "Enter the agency name.");
            // The agency's own code is excluded, so saving an agency under its unchanged name
            // passes. For a new agency the code is empty, so its name is compared with every
            // undeleted agency.
            int dup = Data.DatabaseHelper.ExecuteScalar<int>(
                $"SELECT COUNT(*) FROM rec_agencies WHERE {NotDel()} AND name = N'{S(name.Trim())}' AND code <> N'{S(code)}'");
            if (dup > 0) return ("", ar ? "المكتب مسجَّل من قبل." : "The agency already exists.");
            // An empty code means a new agency: a "RAG" code is generated and a bare row inserted
            // for the UPDATE to fill.
            bool isNew = code.Length == 0;
            if (isNew)
            {
                code = NewCode("RAG");
                Data.DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO rec_agencies (code, {MetaCols}) VALUES (N'{code}', {MetaVals})");
            }
            // Each text field is cut to its column width before saving.
            Data.DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE rec_agencies SET name = N'{S(Cut(name.Trim(), 150))}', country = N'{S(Cut(country, 80))}', scope = N'{S(scope)}', contact = N'{S(Cut(contact, 150))}',
                email = N'{S(Cut(email, 150))}', phone = N'{S(Cut(phone, 40))}', is_active = {(active ? 1 : 0)}, notes = N'{S(Cut(notes, 500))}',
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "rec_agencies", code, isNew);
            // Success returns the code with an empty message; failure returns an empty code with
            // the message.
            return (code, "");
        }

        /// <summary>Interviews from the last week onward on postings this agency recruits for.</summary>
        public static DataTable AgencySchedule(string agency, bool ar)
        {
            EnsureLocal();
            string ivName = ar ? "e.full_name_ar" : "e.full_name_en";
            // Keeps interviews on postings whose agencies list contains this entry. Wrapping both
            // the list and the pattern in commas matches whole entries: for "A1,A12", searching
            // "A12" matches but "A" does not. The interviewer falls back from the localized
            // employee name to the English name, then the panel text, then the raw interviewer id.
            return Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT i.interview_code, i.interview_date, i.start_time, i.end_time, {CandName(ar)} AS cand, c.nationality,
                    ISNULL(NULLIF({(ar ? "p.job_title_ar" : "p.job_title")},''), p.job_title) AS position, i.interview_type, i.location, i.meeting_link,
                    ISNULL(NULLIF({ivName},''), ISNULL(e.full_name_en, ISNULL(NULLIF(CAST(i.panel_members AS NVARCHAR(200)),''), i.interviewer_id))) AS interviewer, i.status
                FROM interviews i
                JOIN rec_postings x ON x.code = i.posting_id AND (',' + ISNULL(x.agencies,'') + ',') LIKE N'%,{S(agency)},%'
                LEFT JOIN job_postings p ON p.posting_code = i.posting_id
                LEFT JOIN candidates c ON c.candidate_code = i.candidate_id
                LEFT JOIN employees e ON e.emp_code = i.interviewer_id
                WHERE ISNULL(i.status,'') NOT IN ('Cancelled') AND i.interview_date >= DATEADD(DAY, -7, CAST(GETDATE() AS DATE))
                ORDER BY i.interview_date, i.start_time");
        }

        // ------------------------------------------------------ approvals
        public static bool ApprovalRequired() => Services.ApprovalFlow.WorkflowFor("Offer").Length > 0;

        public static string ApprovalStatus(string offer)
        {
            EnsureLocal();
            // Returns "" when there is no row, the row is deleted or its status is NULL.
            return Data.DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 ISNULL(status,'') FROM rec_offer_approvals WHERE code = N'" + S(offer) + "' AND " + NotDel()) ?? "";
        }

        /// <summary>Every offer with its technician flag, the approval state and how many of its
        /// required documents are still open — the approver needs that to decide.</summary>
        public static DataTable Offers(string filter, bool ar)
        {
            EnsureLocal();
            // `filter` is raw SQL appended after `WHERE 1 = 1`, so it must begin with AND.
            // docs_open counts required documents (NULL required counts as required) still Pending
            // or Received; Verified and Waived count as done. salary_to from the posting serves as
            // the budget cap.
            return Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT o.offer_code, {CandName(ar)} AS cand, o.candidate_id, o.job_title, o.posting_id, o.offer_date, o.start_date, ISNULL(o.total_package,0) AS total_package,
                    o.currency, o.status AS offer_status, ISNULL(p.salary_to,0) AS salary_to, ISNULL(a.status,'') AS appr, ISNULL(a.route,'') AS route, ISNULL(a.request_code,'') AS request_code,
                    a.decided_by, a.decided_date, a.comment, ISNULL(a.is_technician,0) AS is_technician,
                    (SELECT COUNT(*) FROM rec_offer_docs d WHERE d.offer_code = o.offer_code AND ISNULL(d.required,1) = 1 AND d.status IN ('Pending','Received') AND {NotDel("d.")}) AS docs_open,
                    (SELECT COUNT(*) FROM rec_offer_docs d WHERE d.offer_code = o.offer_code AND {NotDel("d.")}) AS docs_total
                FROM job_offers o LEFT JOIN candidates c ON c.candidate_code = o.candidate_id LEFT JOIN job_postings p ON p.posting_code = o.posting_id
                LEFT JOIN rec_offer_approvals a ON a.code = o.offer_code AND {NotDel("a.")}
                WHERE 1 = 1 {filter} ORDER BY o.offer_date DESC, o.offer_code DESC");
        }

        /// <summary>Routes an offer for approval. A total above the posting's salary ceiling
        /// takes the over-budget route and is flagged in the request note.</summary>
        public static (string msg, bool ok) SubmitOffer(Services.SyncService sync, string offer, bool technician, bool ar)
        {
            EnsureLocal();
            // Reuses the Offers query, which supplies the cap, the approval state and the
            // candidate name in one row.
            DataTable o = Offers("AND o.offer_code = N'" + S(offer) + "'", ar);
            if (o.Rows.Count == 0) return (ar ? "العرض غير موجود." : "Offer not found.", false);
            DataRow r = o.Rows[0];
            // Pending or Approved blocks resubmission, while Rejected, Returned or no approval row
            // may submit.
            if (T(r["appr"]) is "Pending" or "Approved") return (ar ? "العرض مُقدَّم أو معتمد بالفعل." : "The offer is already submitted or approved.", false);
            string st = T(r["offer_status"]);
            if (st is "Accepted" or "Declined" or "Withdrawn" or "Expired")
                return (ar ? "لا يُقدَّم عرض مُنتهٍ أو مقبول." : "A closed or accepted offer cannot be submitted.", false);
            decimal total = D(r["total_package"]), cap = D(r["salary_to"]);
            // A missing or zero total is rejected, since D reads missing values as 0.
            if (total <= 0) return (ar ? "أدخل إجمالى العرض أولاً." : "Enter the offer total first.", false);

            // A cap of 0 means no ceiling. A total of 15000 against a cap of 12000 takes
            // OverBudget; 12000 against 12000 stays InBudget.
            bool overBudget = cap > 0 && total > cap;
            string route = overBudget ? "OverBudget" : "InBudget";
            string note = $"{T(r["cand"])} — {T(r["job_title"])} — {total:N0} {T(r["currency"])}" +
                (overBudget ? (ar ? " (فوق سقف الإعلان)" : " (above posting cap)") : "");

            // Starts an "Offer" request for this offer with the submitter's employee code, the
            // note and the route; it returns the outcome, the request code and the current step
            // name.
            var (status, req, stepName) = Services.ApprovalFlow.Start("Offer", offer, Services.ApprovalFlow.MyEmpCode(),
                note, "", route, null);
            string apprStatus; string msg;
            switch (status)
            {
                // Pending keeps the request code so that DecideOffer can act on it.
                case Services.ApprovalFlow.Outcome.Pending:
                    apprStatus = "Pending"; msg = (ar ? "✅ قُدِّم العرض للاعتماد — بانتظار: " : "✅ Submitted — awaiting: ") + stepName; break;
                case Services.ApprovalFlow.Outcome.Final:
                    // Final marks the offer approved at once, with the submitter recorded as
                    // decider below.
                    apprStatus = "Approved"; msg = ar ? "✅ اعتُمد العرض (لا توجد خطوة منطبقة)." : "✅ Approved (no step applies)."; break;
                case Services.ApprovalFlow.Outcome.NotConfigured:
                    // The request code is cleared, which makes DecideOffer take its manual path
                    // gated by screen edit permission.
                    apprStatus = "Pending"; req = ""; msg = ar ? "✅ قُدِّم العرض — لا يوجد سير معرَّف، فيعتمده من له صلاحية التعديل على هذه الشاشة." : "✅ Submitted — no workflow is defined, so anyone with edit permission on this screen approves it."; break;
                // Any other outcome returns before anything is written.
                default: return (ar ? "تعذّر بدء سير الاعتماد." : "Could not start the approval workflow.", false);
            }

            // A resubmitted offer reuses its row: the UPDATE overwrites route, request code and
            // submitter, and clears decided fields unless approved. The existing comment text is
            // kept.
            bool isNew = Data.DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM rec_offer_approvals WHERE code = N'" + S(offer) + "'") == 0;
            if (isNew) Data.DatabaseHelper.ExecuteNonQuery($"INSERT INTO rec_offer_approvals (code, {MetaCols}) VALUES (N'{S(offer)}', {MetaVals})");
            Data.DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE rec_offer_approvals SET status = N'{apprStatus}', route = N'{route}', request_code = N'{S(req)}', submitted_by = N'{S(Cut(Who, 100))}',
                submitted_date = CAST(GETDATE() AS DATE), is_technician = {(technician ? 1 : 0)}, is_deleted = 0,
                decided_by = {(apprStatus == "Approved" ? "N'" + S(Cut(Who, 100)) + "'" : "NULL")}, decided_date = {(apprStatus == "Approved" ? "CAST(GETDATE() AS DATE)" : "NULL")},
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(offer)}'");
            Push(sync, "rec_offer_approvals", offer, isNew);
            // The budget warning is only added to the message; the route and note already carry
            // the over-budget flag.
            if (overBudget) msg += "\n" + (ar
                ? $"⚠️ إجمالى العرض {total:N0} فوق «الراتب إلى» فى الإعلان {cap:N0}."
                : $"⚠️ The offer total {total:N0} is above the posting cap {cap:N0}.");
            return (msg, true);
        }

        public static (string msg, bool ok) DecideOffer(Services.SyncService sync, string offer, string action,
            string comment, bool canEditScreen, bool ar)
        {
            EnsureLocal();
            DataTable a = Data.DatabaseHelper.ExecuteQuery("SELECT TOP 1 status, ISNULL(request_code,'') AS rc FROM rec_offer_approvals WHERE code = N'" + S(offer) + "' AND " + NotDel());
            // Only a Pending row can be decided; a missing or deleted row gets the same answer.
            if (a.Rows.Count == 0 || T(a.Rows[0]["status"]) != "Pending")
                return (ar ? "العرض ليس قيد الاعتماد." : "The offer is not pending approval.", false);
            string rc = T(a.Rows[0]["rc"]);
            string newStatus; string msg;
            // No request code means submission found no workflow, so the caller's edit permission
            // decides and the action is mapped directly.
            if (rc.Length == 0)
            {
                if (!canEditScreen) return (ar ? "لا تملك صلاحية اعتماد العروض." : "You do not have permission to approve offers.", false);
                // Only "Approve", "Reject" and "Return" map to a status; anything else is refused.
                newStatus = action == "Approve" ? "Approved" : action == "Reject" ? "Rejected" : action == "Return" ? "Returned" : "";
                if (newStatus.Length == 0) return (ar ? "إجراء غير متاح." : "Action not available.", false);
                msg = ar ? "✅ تم" : "✅ Done";
            }
            else
            {
                // With a request code, ApprovalFlow applies the action and reports the outcome
                // plus a detail text.
                var (outcome, detail) = Services.ApprovalFlow.Act(rc, action, comment);
                switch (outcome)
                {
                    case Services.ApprovalFlow.Outcome.Final: newStatus = "Approved"; msg = ar ? "✅ اعتُمد العرض نهائياً — يمكن إرساله للمرشح" : "✅ Finally approved — the offer can be sent"; break;
                    // A step advanced but the request is not final, so the row stays Pending and
                    // is left unchanged.
                    case Services.ApprovalFlow.Outcome.Pending: return ((ar ? "✅ انتقل العرض إلى: " : "✅ Moved to: ") + detail, true);
                    case Services.ApprovalFlow.Outcome.Rejected: newStatus = "Rejected"; msg = ar ? "تم الرفض" : "Rejected"; break;
                    case Services.ApprovalFlow.Outcome.Returned: newStatus = "Returned"; msg = ar ? "أُعيد العرض للتعديل" : "Returned for changes"; break;
                    // Other outcomes report ApprovalFlow's detail when present.
                    default: return (detail.Length > 0 ? detail : (ar ? "تعذّر التنفيذ" : "Could not complete"), false);
                }
            }
            // The decider and date are set for every final status, rejection and return included.
            // A non-empty comment is appended with " | ", so "ok" plus "fix salary" gives "ok |
            // fix salary", capped at 500 characters; an empty comment leaves the text as it was.
            Data.DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE rec_offer_approvals SET status = N'{newStatus}', decided_by = N'{S(Cut(Who, 100))}', decided_date = CAST(GETDATE() AS DATE),
                comment = LEFT(ISNULL(comment,'') + CASE WHEN N'{S(comment)}' = '' THEN '' ELSE CASE WHEN ISNULL(comment,'') = '' THEN '' ELSE ' | ' END + N'{S(comment)}' END, 500),
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(offer)}'");
            Push(sync, "rec_offer_approvals", offer, false);
            return (msg, true);
        }

        /// <summary>Copies the final status of approval requests that were decided elsewhere
        /// back into the pending offer approval rows.</summary>
        public static void Reconcile(Services.SyncService sync)
        {
            // Every failure is swallowed, so callers can run this as background housekeeping.
            try
            {
                EnsureLocal();
                // Picks undeleted Pending rows whose linked request has reached Approved,
                // Rejected, Returned or Cancelled.
                DataTable d = Data.DatabaseHelper.ExecuteQuery(
                    "SELECT a.code, ri.status FROM rec_offer_approvals a JOIN request_instances ri ON ri.request_code = a.request_code\n" +
                    "                    WHERE a.status = 'Pending' AND ISNULL(a.request_code,'') <> '' AND ri.status IN ('Approved','Rejected','Returned','Cancelled') AND " + NotDel("a."));
                foreach (DataRow r in d.Rows)
                {
                    // The request's status is copied verbatim, so "Cancelled" can land here.
                    // decided_by and decided_date are not set on this path.
                    Data.DatabaseHelper.ExecuteNonQuery($"UPDATE rec_offer_approvals SET status = N'{S(T(r["status"]))}', modified_date = GETDATE() WHERE code = N'{S(T(r["code"]))}'");
                    Push(sync, "rec_offer_approvals", T(r["code"]), false);
                }
            }
            catch { }
        }

        // ---------------------------------------------- offer documents
        /// <summary>Creates the fixed document checklist for an offer. The technician's two
        /// extra documents appear only for a technician, so nobody is asked for what does not apply.</summary>
        public static int EnsureDocs(Services.SyncService sync, string offer, string candidate, bool technician)
        {
            // Existing undeleted document types for the offer are collected first, so repeated
            // calls only add what is missing.
            EnsureLocal();
            var have = new HashSet<string>(Data.DatabaseHelper.ExecuteQuery(
                "SELECT doc_type FROM rec_offer_docs WHERE offer_code = N'" + S(offer) + "' AND " + NotDel())
                .Rows.Cast<DataRow>().Select(r => T(r["doc_type"])));
            int made = 0;
            foreach (string dt in DocTypes)
            {
                // Trade documents are skipped for non-technicians. A later call with technician
                // true adds only those two, and turning the flag off removes nothing.
                if (Array.Exists(TechnicianDocs, x => x == dt) && !technician) continue;
                if (have.Contains(dt)) continue;
                // The document code is the offer code plus the type, cut to 40 characters, for
                // example "OF1-Passport".
                string code = Cut(offer + "-" + dt, 40);
                Data.DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO rec_offer_docs (code, offer_code, candidate_code, doc_type, required, status, {MetaCols})
                    VALUES (N'{S(code)}', N'{S(offer)}', N'{S(candidate)}', N'{dt}', 1, N'Pending', {MetaVals})");
                Push(sync, "rec_offer_docs", code, true);
                made++;
            }
            // Returns how many rows were created; 0 means the checklist was already complete.
            return made;
        }

        public static DataTable Docs(string offer)
        {
            EnsureLocal();
            return Data.DatabaseHelper.ExecuteQuery(
                $"SELECT * FROM rec_offer_docs WHERE offer_code = N'{S(offer)}' AND {NotDel()} ORDER BY Id");
        }

        public static (string msg, bool ok) SetDoc(Services.SyncService sync, string code, string status,
            DateTime? expiry, string notes, bool ar)
        {
            string[] valid = { "Pending", "Received", "Verified", "Waived" };
            // Only the four statuses DocStatusLabel knows are accepted.
            if (!Array.Exists(valid, x => x == status)) return (ar ? "حالة غير صالحة." : "Invalid status.", false);
            // A waiver needs a written reason.
            if (status == "Waived" && notes.Trim().Length == 0) return (ar ? "اكتب سبب الإعفاء." : "Enter the reason for the waiver.", false);
            // received_date is stamped with today the first time a document becomes Received or
            // Verified. It is cleared on Pending and otherwise kept. verified_by changes only on
            // Verified. The expiry is overwritten on every call, so null clears it, and the notes
            // are replaced.
            Data.DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE rec_offer_docs SET status = N'{status}',
                received_date = CASE WHEN N'{status}' IN ('Received','Verified') AND received_date IS NULL THEN CAST(GETDATE() AS DATE) WHEN N'{status}' = 'Pending' THEN NULL ELSE received_date END,
                verified_by = {(status == "Verified" ? "N'" + S(Cut(Who, 100)) + "'" : "verified_by")}, expiry_date = {DS(expiry)}, notes = N'{S(Cut(notes, 300))}',
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "rec_offer_docs", code, false);
            return (ar ? "✅ حُدِّث المستند" : "✅ Document updated", true);
        }

        // ----------------------------------------------------------- board
        /// <summary>One row per posting carrying every stage's count, so HR sees where each
        /// campaign has reached without opening four screens.</summary>
        public static DataTable Board(bool ar)
        {
            EnsureLocal();
            // Requisition and IT asset tables are ensured because the query reads job_requisitions
            // and it_requests.
            Services.RequisitionSchema.EnsureLocal();
            Services.ItAssetsSchema.EnsureLocal();
            // One row per posting except Cancelled ones. The screening, shortlisted and hired
            // counts use each candidate's current status, so a candidate who applied to two
            // postings counts in both. interviewed counts distinct candidates with a non-cancelled
            // interview. IT requests are reached through onboarding and the offer. Closed and
            // Filled postings sort last, newest first within each group.
            return Data.DatabaseHelper.ExecuteQuery(
                $@"SELECT p.posting_code, ISNULL(NULLIF({(ar ? "p.job_title_ar" : "p.job_title")},''), p.job_title) AS title, p.status, p.vacancies,
                    ISNULL(x.scope,'Local') AS scope, ISNULL(x.channels,'') AS channels,
                    (SELECT TOP 1 r.code + ' — ' + ISNULL(r.status,'') FROM job_requisitions r WHERE r.posting_code = p.posting_code AND {NotDel("r.")}) AS requisition,
                    (SELECT COUNT(*) FROM job_applications a WHERE a.posting_id = p.posting_code) AS applied,
                    (SELECT COUNT(*) FROM job_applications a JOIN candidates c ON c.candidate_code = a.candidate_id WHERE a.posting_id = p.posting_code AND c.status = 'Screening') AS screening,
                    (SELECT COUNT(DISTINCT i.candidate_id) FROM interviews i WHERE i.posting_id = p.posting_code AND ISNULL(i.status,'') <> 'Cancelled') AS interviewed,
                    (SELECT COUNT(*) FROM job_applications a JOIN candidates c ON c.candidate_code = a.candidate_id WHERE a.posting_id = p.posting_code AND c.status = 'ShortListed') AS shortlisted,
                    (SELECT COUNT(*) FROM job_offers o JOIN rec_offer_approvals ap ON ap.code = o.offer_code WHERE o.posting_id = p.posting_code AND ap.status = 'Pending' AND {NotDel("ap.")}) AS offers_pending,
                    (SELECT COUNT(*) FROM job_offers o WHERE o.posting_id = p.posting_code AND o.status IN ('Sent','Negotiating')) AS offers_sent,
                    (SELECT COUNT(*) FROM job_offers o WHERE o.posting_id = p.posting_code AND o.status = 'Accepted') AS offers_accepted,
                    (SELECT COUNT(*) FROM rec_offer_docs d JOIN job_offers o ON o.offer_code = d.offer_code WHERE o.posting_id = p.posting_code AND ISNULL(d.required,1) = 1 AND d.status IN ('Pending','Received') AND {NotDel("d.")}) AS docs_open,
                    (SELECT COUNT(*) FROM onboarding ob JOIN job_offers o ON o.offer_code = ob.offer_id WHERE o.posting_id = p.posting_code) AS onboarding,
                    (SELECT COUNT(*) FROM it_requests q JOIN onboarding ob ON ob.onboard_code = q.onboard_code JOIN job_offers o ON o.offer_code = ob.offer_id
                       WHERE o.posting_id = p.posting_code AND q.status = 'Open' AND {NotDel("q.")}) AS it_open,
                    (SELECT COUNT(*) FROM job_applications a JOIN candidates c ON c.candidate_code = a.candidate_id WHERE a.posting_id = p.posting_code AND c.status = 'Hired') AS hired
                FROM job_postings p LEFT JOIN rec_postings x ON x.code = p.posting_code AND {NotDel("x.")}
                WHERE ISNULL(p.status,'') NOT IN ('Cancelled')
                ORDER BY CASE WHEN p.status IN ('Closed','Filled') THEN 1 ELSE 0 END, p.posting_date DESC");
        }
    }
}
