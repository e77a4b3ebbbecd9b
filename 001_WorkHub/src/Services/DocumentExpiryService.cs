using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// خدمة إدارة تنبيهات انتهاء صلاحية المستندات.
    /// تجمع المستندات التي على وشك الانتهاء (ضمن حدّ التنبيه، افتراضياً 30 يوماً) من:
    ///  - ملفات موظفي الشركة (employee_documents)
    ///  - مستندات الشركة (company_documents)
    /// </summary>
    public static class DocumentExpiryService
    {
        // ثوابت لتمييز نوع المستند
        public const string KIND_EMPLOYEE = "employee";
        public const string KIND_COMPANY  = "company";

        /// <summary>
        /// يحدّد إن كان النظام يدعم عمود emp_status في جدول employees (03/05/2026).
        /// يُخزّن في cache بعد أول استخدام لتجنّب استعلام في كل مرة.
        /// </summary>
        private static bool? _hasEmpStatus = null;
        /// <summary>
        /// يرجّع شرط SQL يحصر الموظفين النشطين (غير المفصولين).
        /// القيم الفارغة (NULL) تُعامَل كنشطة لأنظمة العملاء القدامى.
        ///
        /// <example><code>
        ///   string sql = "SELECT * FROM employees e WHERE " + ActiveEmpWhere("e");
        /// </code></example>
        /// </summary>
        public static string ActiveEmpWhere(string alias)
        {
            // ✅ فحص مرة واحدة + حفظ في cache (03/05/2026 — performance)
            if (!_hasEmpStatus.HasValue)
            {
                try
                {
                    _hasEmpStatus = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT CASE WHEN COL_LENGTH('employees','emp_status') IS NULL THEN 0 ELSE 1 END") == 1;
                }
                catch { _hasEmpStatus = false; }
            }

            string activeBase = $"ISNULL(LOWER(CONVERT(VARCHAR(10), {alias}.is_active)), '1') IN ('1','true')";

            if (_hasEmpStatus == true)
            {
                // ✅ الموظفون النشطون فقط (قيد العمل + المتوقفون مؤقتاً)
                return activeBase + $" AND ISNULL(NULLIF(LTRIM(RTRIM({alias}.emp_status)), ''), 'Active') IN ('Active','OnLeave')";
            }

            return activeBase;
        }

        /// <summary>
        /// (26/12/2026) يطبّع نوع المستند إلى فئة قياسية واحدة ليُطابق ما يعرضه
        ///  الكمبيوتر في «المستندات المنتهية»:
        ///   هوية/إقامة ← "QID" · جواز ← "Passport" · بطاقة صحية ← "HealthCard" · وإلا "Other".
        /// يُستخدم لحساب عدّادات الجوال لكل نوع على حدة بدل المجموع الكلّي.
        /// </summary>
        public static string DocGroupSql(string col)
        {
            return $@"CASE
                WHEN {col} IN ('QID','NationalID','National ID','Iqama','RP','ResidencePermit') THEN 'QID'
                WHEN {col} IN ('Passport') THEN 'Passport'
                WHEN {col} IN ('HealthCard','Health Card','HMC') THEN 'HealthCard'
                ELSE 'Other' END";
        }

        /// <summary>
        /// (26/12/2026) تفصيل عدد المستندات المنتهية/القريبة الانتهاء لكل نوع قياسي
        ///  (من ملف الموظف + منتهية مسجّلة) — يُخرج مفاتيح: QID و Passport و HealthCard و Other.
        ///  يُرجع صفراً لكلّ نوع عند عدم القدرة على قراءة البيانات (لا يطرح استثناءً).
        /// </summary>
        public static Dictionary<string, int> CountEmployeeExpiringByType()
        {
            var counts = new Dictionary<string, int> { ["QID"] = 0, ["Passport"] = 0, ["HealthCard"] = 0, ["Other"] = 0 };
            try
            {
                int days = GetAlertDaysThreshold();
                string threshold = DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

                foreach (DataRow r in EmployeeFileDocs($"AND f.expiry_date IS NOT NULL AND CAST(f.expiry_date AS DATE) <= '{threshold}'", true).Rows)
                {
                    string t = r["doc_type"]?.ToString() ?? "";
                    string grp = t == "QID" ? "QID" : t == "Passport" ? "Passport" : t == "HealthCard" ? "HealthCard" : "Other";
                    counts[grp]++;
                }

                // (26/12/2026) align with the PC ExpiredDocuments list: سجل
                //  employee_documents المنتهي لموظف قيد العمل أصبح يُعدّ في العدّاد (سابقاً
                //  كان يستثنيه شرط is_active فكان أقلّ من القائمة). يُطابق ActiveEmpWhere.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT {DocGroupSql("ed.doc_type")} AS grp, COUNT(*) AS cnt
                    FROM employee_documents ed
                    WHERE ed.expiry_date IS NOT NULL
                      AND CAST(ed.expiry_date AS DATE) <= '{threshold}'
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), ed.is_deleted)), '0') NOT IN ('1','true')   -- ✅ (03/11/2026) المحذوف ناعماً (من التوأم/السيرفر) ما يتعدّش
                      AND EXISTS (SELECT 1 FROM employees e WHERE e.emp_code = ed.emp_id AND {ActiveEmpWhere("e")})
                    GROUP BY {DocGroupSql("ed.doc_type")}").Rows)
                {
                    string grp = r["grp"]?.ToString() ?? "Other";
                    counts[grp] = counts.GetValueOrDefault(grp) + Convert.ToInt32(r["cnt"]);
                }
            }
            catch { /* (26/12/2026) لا نُفشل العدّاد — نُرجع الموجود أو الأصفار */ }
            return counts;
        }

        /// <summary>
        /// (18/06/2026) بيانات المستندات المنتهية من «ملف الموظف» مباشرةً:
        /// هوية/إقامة + جواز + بطاقة صحية + ترخيص مهني — هي ما يعرضه الـ EXE (تسجيل المستندات)
        /// ولا تكون مسجّلة في employee_documents. (نوع المستند هنا قيمة ثابتة QID لا صفة).
        /// (03/07/2026) يقبل أيضاً الترخيص المهنى لإظهاره في «المستندات القريبة» أسفل التحميل.
        /// </summary>
        public static string EmployeeFileDocsSql(bool withExtra, bool alertsOnly = false)
        {
            bool ar = App.Language == 0;
            string nm = ar ? "e.full_name_ar" : "e.full_name_en";
            // ✅ (23/06/2026) إنجليزي كامل للتقسيمة: «البطاقة الشخصية / الإقامة» و «(from employee file)»
            string src = ar ? N(" (من ملف الموظف)")
                            : N(" (from employee file)");

            string Part(string type, string t, string label, string noCol, string expCol)
            {
                // ✅ emp_code (الكود الرسمي) — شغّال محلياً ومع السيرفر
                return $@"
                SELECT e.emp_code AS emp_id, ISNULL({nm}, ISNULL(e.full_name_ar, e.full_name_en)) AS emp_name,
                       N'{type}' AS doc_type, N'{label}' + {src} AS doc_name, ISNULL(CONVERT(NVARCHAR(100), {noCol}), N'') AS doc_number,
                       {expCol} AS expiry_date, N'F-' + e.emp_code + N'-{t}' AS fcode
                  FROM employees e
                 WHERE {(alertsOnly ? ActiveEmpWhere("e") : "ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true')")}
                   AND ({expCol} IS NOT NULL OR ISNULL(CONVERT(NVARCHAR(100), {noCol}), N'') <> N'')";
            }

            var parts = new List<string>
            {
                Part("QID", "Q", ar ? "البطاقة الشخصية / الإقامة" : "QID / National ID", "e.national_id", "e.national_id_expiry"),
                Part("Passport", "P", ar ? "جواز السفر" : "Passport", "e.passport_no", "e.passport_expiry"),
            };
            if (withExtra)
            {
                parts.Add(Part("HealthCard", "H", ar ? "البطاقة الصحية" : "Health Card", "e.health_card_no", "e.health_card_expiry"));
                parts.Add(Part("ProfLicense", "L", ar ? "الترخيص المهنى" : "Professional License", "e.prof_license_no", "e.prof_license_expiry"));
            }

            return "SELECT x.* FROM (" + string.Join("\n UNION ALL ", parts) + @") x
                WHERE NOT EXISTS (SELECT 1 FROM employee_documents d
                                   WHERE d.emp_id = x.emp_id AND d.doc_type = x.doc_type
                                     AND ISNULL(LOWER(CONVERT(VARCHAR(10), d.is_deleted)), '0') NOT IN ('1','true')
                                     AND ((d.expiry_date IS NULL AND x.expiry_date IS NULL) OR CAST(d.expiry_date AS DATE) = CAST(x.expiry_date AS DATE)))";
        }

        private static string N(string s) { return "N'" + s.Replace("'", "''") + "'"; }

        public static DataTable EmployeeFileDocs(string extraWhere = "", bool alertsOnly = false)
        {
            // ✅ بعض البيئات تنقصها أعمدة → نجرّب الموسّع ثم الأبسط إن تعذّر
            foreach (bool withExtra in new[] { true, false })
                try { return DatabaseHelper.ExecuteQuery("SELECT * FROM (" + EmployeeFileDocsSql(withExtra, alertsOnly) + ") f WHERE 1 = 1 " + extraWhere); }
                catch { }
            return new DataTable();
        }

        // ── إعدادات تنبيه الانتهاء ──────────────────────────────────────────────
        private const string SETTING_KEY = "document_alert_days";
        private const int DEFAULT_ALERT_DAYS = 30;

        /// <summary>
        /// تحصل على عدد الأيام المتبقية قبل الانتهاء لإظهار التنبيه (الإعداد القابل للتعديل).
        /// </summary>
        public static int GetAlertDaysThreshold()
        {
            try
            {
                var val = DatabaseHelper.ExecuteScalar<object>(@"
                    SELECT TOP 1 setting_value FROM system_settings
                    WHERE setting_key = N'document_alert_days'  ");
                if (val != null && val != DBNull.Value && int.TryParse(val.ToString(), out int d) && d > 0)
                    return d;
            }
            catch { }
            return DEFAULT_ALERT_DAYS;
        }

        /// <summary>
        /// تحديث عدد الأيام المتبقية قبل الانتهاء (إعداد قابل للتعديل).
        /// </summary>
        public static bool SetAlertDaysThreshold(int days)
        {
            if (days < 1 || days > 365) return false;
            try
            {
                // Check if setting exists
                int count = DatabaseHelper.ExecuteScalar<int>(@"
                    SELECT COUNT(*) FROM system_settings
                    WHERE setting_key = N'document_alert_days'  ");

                if (count > 0)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE system_settings
                           SET setting_value = N'{days}',
                               modified_by = {App.UserCode}, modified_date = GETDATE()
                         WHERE setting_key = N'{SETTING_KEY}' ");
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO system_settings
                            (setting_key, setting_value, setting_type, category,
                             description_en, description_ar, is_editable,
                             company_id, modified_by, modified_date, Iding, pc_nm)
                        VALUES
                            (N'{SETTING_KEY}', N'{days}', N'int', N'documents',
                             N'Days before expiry to show alerts', N'عدد الأيام قبل الانتهاء لإظهار التنبيه', 1,
                             {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// جلب المستندات القريبة/المنتهية الصلاحية من الجداول المحلية (SQL Server محلي).
        /// </summary>
        /// <param name="userCode">كود المستخدم الحالي (لمعرفة المُصادَر)</param>
        /// <param name="includeDismissed">تضمين العناصر التي تم تصفيرها؟ (للتبويب)</param>
        public static List<ExpiringDoc> GetExpiring(int userCode, bool includeDismissed = false, int? customDays = null)
        {
            var result = new List<ExpiringDoc>();
            try
            {
                int alertDays = customDays ?? GetAlertDaysThreshold();
                string threshold = DateTime.Today.AddDays(alertDays).ToString("yyyy-MM-dd");

                // ── 1) من ملف الموظف في الشركة (employee_documents) ──
                // (14/11/2026) ✅ عرض اسم الموظف العربي/الإنجليزي حسب لغة المستخدم — لا العربي دائماً
                var empNameProjection = App.Language == 0
                    ? "e.full_name_ar"
                    : "e.full_name_en";
                string empDismissFilter = includeDismissed ? "" : $@"
                    AND NOT EXISTS (
                        SELECT 1 FROM document_dismissals dd
                        WHERE dd.user_code = {userCode}
                          AND dd.doc_kind = '{KIND_EMPLOYEE}'
                          AND dd.doc_code = ed.doc_code
                           
                          AND ISNULL(dd.is_deleted, 0) = 0
                          AND CAST(dd.last_expiry_date AS DATE) = CAST(ed.expiry_date AS DATE)
                    )";

                var empRows = DatabaseHelper.ExecuteQuery($@"
                    SELECT ed.doc_code, ed.doc_type, ed.doc_name, ed.doc_number,
                           ed.expiry_date, ed.issuing_authority, ed.emp_id,
                           ISNULL({empNameProjection}, ISNULL(e.full_name_ar, e.full_name_en)) AS emp_name
                    FROM employee_documents ed
                    LEFT JOIN employees e ON ed.emp_id = e.emp_code  
                    WHERE  ed.expiry_date IS NOT NULL
                      AND CAST(ed.expiry_date AS DATE) <= '{threshold}'
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), ed.is_deleted)), '0') NOT IN ('1','true')
                      AND {ActiveEmpWhere("e")}
                      {empDismissFilter}
                    ORDER BY ed.expiry_date ASC");

                foreach (DataRow r in empRows.Rows)
                {
                    result.Add(BuildExpiringDoc(r, KIND_EMPLOYEE, r["doc_code"]?.ToString() ?? "",
                                                r["emp_name"]?.ToString() ?? "",
                                                r["emp_id"]?.ToString() ?? "", isCritical: false));
                }

                // ── 1b) من «ملف الموظف» نفسه — نفس بيانات تسجيل المستندات في الـ EXE (18/06/2026) ──
                // الهوية/الإقامة + الجواز صلاحيتهم على ملف الموظف مش المستندات المسجّلة، فنُظهرهم هنا
                // مباشرةً (ويُستثنى ما هو مسجّل في employee_documents بنفس النوع وبنفس التاريخ).
                string fileDismissFilter = includeDismissed ? "" : $@"
                    AND NOT EXISTS (SELECT 1 FROM document_dismissals dd
                                     WHERE dd.user_code = {userCode} AND dd.doc_kind = '{KIND_EMPLOYEE}' AND dd.doc_code = f.fcode
                                       AND ISNULL(dd.is_deleted, 0) = 0
                                       AND CAST(dd.last_expiry_date AS DATE) = CAST(f.expiry_date AS DATE))";
                foreach (DataRow r in EmployeeFileDocs($"AND f.expiry_date IS NOT NULL AND CAST(f.expiry_date AS DATE) <= '{threshold}' {fileDismissFilter}", alertsOnly: true).Rows)
                {
                    result.Add(BuildExpiringDoc(r, KIND_EMPLOYEE, r["fcode"]?.ToString() ?? "",
                                                r["emp_name"]?.ToString() ?? "", r["emp_id"]?.ToString() ?? "", isCritical: false));
                }
                // مستندات الموظفين مُرتّبة حسب تاريخ الانتهاء (الأقرب أولاً) (03/07/2026)
                result = result.OrderBy(x => x.ExpiryDate ?? DateTime.MaxValue).ToList();

                // ── 2) من مستندات الشركة (company_documents) ──
                string compDismissFilter = includeDismissed ? "" : $@"
                    AND NOT EXISTS (
                        SELECT 1 FROM document_dismissals dd
                        WHERE dd.user_code = {userCode}
                          AND dd.doc_kind = '{KIND_COMPANY}'
                          AND dd.doc_code = cd.doc_code
                         
                          AND ISNULL(dd.is_deleted, 0) = 0
                          AND CAST(dd.last_expiry_date AS DATE) = CAST(cd.expiry_date AS DATE)
                    )";

                var compRows = DatabaseHelper.ExecuteQuery($@"
                    SELECT cd.doc_code, cd.doc_type, cd.doc_name, cd.doc_number,
                           cd.expiry_date, cd.issuing_authority,
                           ISNULL(cd.is_critical, 0) AS is_critical
                    FROM company_documents cd
                    WHERE  ISNULL(cd.is_deleted, 0) = 0
                      AND cd.expiry_date IS NOT NULL
                      AND CAST(cd.expiry_date AS DATE) <= '{threshold}'
                      {compDismissFilter}
                    ORDER BY cd.expiry_date ASC");

                foreach (DataRow r in compRows.Rows)
                {
                    bool isCritical = r["is_critical"] != DBNull.Value && Convert.ToBoolean(r["is_critical"]);
                    result.Add(BuildExpiringDoc(r, KIND_COMPANY, r["doc_code"]?.ToString() ?? "",
                                                App.Language == 0 ? "الشركة" : "Company",
                                                "", isCritical));
                }
            }
            catch { }
            return result;
        }

        private static ExpiringDoc BuildExpiringDoc(DataRow r, string kind, string docCode,
                                                    string ownerName, string ownerCode, bool isCritical)
        {
            DateTime? exp = r["expiry_date"] != DBNull.Value ? Convert.ToDateTime(r["expiry_date"]) : (DateTime?)null;
            int daysLeft = exp.HasValue ? (int)(exp.Value.Date - DateTime.Today).TotalDays : 0;
            string severity = daysLeft < 0 ? "expired" : (daysLeft <= 7 ? "urgent" : "soon");

            return new ExpiringDoc
            {
                DocKind = kind,
                DocCode = docCode,
                DocType = r["doc_type"]?.ToString() ?? "",
                DocName = r["doc_name"]?.ToString() ?? "",
                DocNumber = r["doc_number"]?.ToString() ?? "",
                OwnerName = ownerName,
                OwnerCode = ownerCode,
                ExpiryDate = exp,
                DaysLeft = daysLeft,
                IssuingAuthority = r.Table.Columns.Contains("issuing_authority") ? (r["issuing_authority"]?.ToString() ?? "") : "",
                IsCritical = isCritical,
                Severity = severity
            };
        }

        /// <summary>
        /// تصفير الإشعار — إضافة المستند إلى قائمة المُصفَّر.
        /// parameters: userCode (المستخدم الحالي), docKind ("employee"/"company"), docCode, expiryDate (التاريخ الذي تم المشاهدة فيه)
        /// </summary>
        public static bool Dismiss(int userCode, string docKind, string docCode, DateTime expiryDate, SyncService syncSvc = null)
        {
            try
            {
                string safeCode = docCode.Replace("'", "''");
                string safeKind = (docKind ?? "").Replace("'", "''");
                // (20/06/2026) تصفير المحذوف (soft) ثم إعادة الإدراج بعد خرق UQ — مرة أخرى شغّال + اتجاه التوأم/السيرفر
                int recActive = DatabaseHelper.ExecuteScalar<int>($@"
                    SELECT COUNT(*) FROM document_dismissals
                    WHERE user_code = {userCode}
                      AND doc_kind = '{safeKind}'
                      AND doc_code = N'{safeCode}'
                       ");

                if (recActive > 0)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE document_dismissals
                           SET last_expiry_date = '{expiryDate:yyyy-MM-dd}',
                               dismissed_at = GETDATE(),
                               is_deleted = 0,
                               Iding = {App.UserCode},
                               pc_nm = N'{Environment.MachineName}'
                         WHERE user_code = {userCode}
                           AND doc_kind = '{safeKind}'
                           AND doc_code = N'{safeCode}'
                             ");
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO document_dismissals
                            (user_code, doc_kind, doc_code, last_expiry_date, dismissed_at,
                             company_id, Iding, pc_nm)
                        VALUES
                            ({userCode}, '{safeKind}', N'{safeCode}', '{expiryDate:yyyy-MM-dd}', GETDATE(),
                             {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");
                }

                // (20/06/2026) تتبّع التصفير → يُرفع للسيرفر (كل شركة على نفس سكربت EXE المُحدَّث)
                if (syncSvc != null)
                {
                    var det = (userCode, docKind, docCode, expiryDate.ToString("yyyy-MM-dd"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    if (recActive > 0)
                        syncSvc.TrackUpdate("document_dismissals", 0, det, det);
                    else
                    {
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM document_dismissals");
                        syncSvc.TrackInsert("document_dismissals", newId, det);
                    }
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// عد فقط المستندات القريبة/المنتهية (لشارة التنبيه في الهيدر والـ badge).
        /// (03/07/2026) يعتمد نفس مصادر GetExpiring (ملف الموظف + المستندات المسجّلة + الترخيص المهني)
        ///  لكن دون استثناء ما هو مصفَّر، ويُرجع صفراً عند أي خطأ.
        /// </summary>
        public static int CountExpiringByKind(string kind)
        {
            try
            {
                int alertDays = GetAlertDaysThreshold();
                string threshold = DateTime.Today.AddDays(alertDays).ToString("yyyy-MM-dd");

                if (kind == KIND_EMPLOYEE)
                {
                    // (18/06/2026) مصدر واحد موحَّد مع قسم المستندات المنتهية في الشاشة الرئيسية
                    // = employee_documents + ملف الموظف (هوية/جواز) — بلا شرط التصفير هنا.
                    // (02/11/2026) إضافة فلتر ActiveEmpWhere — حتى العدّاد للمستندات القريبة ما يَعدّ الموظفين المفصولين
                    return EmployeeFileDocs($"AND f.expiry_date IS NOT NULL AND CAST(f.expiry_date AS DATE) <= '{threshold}'", alertsOnly: true).Rows.Count
                         + DatabaseHelper.ExecuteScalar<int>($@"
                        SELECT COUNT(*) FROM employee_documents ed
                        WHERE  ed.expiry_date IS NOT NULL
                          AND CAST(ed.expiry_date AS DATE) <= '{threshold}'
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), ed.is_deleted)), '0') NOT IN ('1','true')
                          AND EXISTS (
                              SELECT 1 FROM employees e
                              WHERE e.emp_code = ed.emp_id
                                AND {ActiveEmpWhere("e")}
                          )");
                }
                else
                {
                    return DatabaseHelper.ExecuteScalar<int>($@"
                        SELECT COUNT(*) FROM company_documents
                        WHERE  expiry_date IS NOT NULL
                          AND CAST(expiry_date AS DATE) <= '{threshold}'
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                }
            }
            catch { return 0; }
        }

        public class ExpiringDoc
        {
            public string DocKind { get; set; } = "";         // employee | company
            public string DocCode { get; set; } = "";
            public string DocType { get; set; } = "";         // Passport / QID / Health Card  / Other
            public string DocName { get; set; } = "";         // اسم النوع في اللغة الحالية
            public string DocNumber { get; set; } = "";
            public string OwnerName { get; set; } = "";       // اسم الموظف / "شركة"
            public string OwnerCode { get; set; } = "";       // كود الموظف (فارغ في حالة الشركة)
            public DateTime? ExpiryDate { get; set; }
            public int DaysLeft { get; set; }                 // سالب لو منتهي
            public string IssuingAuthority { get; set; } = "";
            public bool IsCritical { get; set; }              // مستند حرج من مستندات الشركة
            public string Severity { get; set; } = "";        // expired | urgent | soon
        }
    }
}
