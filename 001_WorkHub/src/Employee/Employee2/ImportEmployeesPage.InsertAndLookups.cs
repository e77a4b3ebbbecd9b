/*
 * Inserts one processed import row into employees and resolves the lookup values it refers to. A
 * row that DedupeHit matches is skipped before anything else happens. When only one language of
 * the full name is given, the other is filled from EmployeeImportAI or copied across. Lookup codes
 * are then found by matching either name in either column, and missing ones are created with the
 * next code. The employee INSERT keeps only the columns HasEmpCol accepts, and afterwards the
 * insert is tracked for sync, allowances are imported and dedupe keys are registered. Sponsor and
 * insurer names read _bilingualCache, which PreTranslateLookupAsync must fill beforehand;
 * otherwise each name is used unchanged in both languages.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2;

/// <summary>
/// Imports employees: processed rows are dedup-checked against the database and
/// inserted, with lookup values resolved or created in both languages.
/// </summary>
public partial class ImportEmployeesPage : UserControl, IThemeable
{
    /// <summary>
    /// Returns the emp_code written for this row, or null when the row is skipped as a duplicate or
    /// EmployeeLimitAllows refuses it. Lookup ids are resolved before the INSERT because they
    /// become column values, and allowances come after it because they are keyed by the new code.
    /// </summary>
    private async Task<string?> InsertProcessedEmployeeAsync(ProcessedEmployee emp)
    {
        // Checked first, so a duplicate row makes no translator call and creates no lookup rows.
        if (DedupeHit(emp.EeNo, emp.FullNameAr, emp.FullNameEn))
        {
            // Only duplicates are counted here; a refusal by the limit check further down returns
            // null without touching this counter.
            _skippedRows++;
            AppendLog(_language == 0
                ? $"   ⏭️ تخطّي (موجود مسبقاً بعد التنضيف): {emp.FullNameAr ?? emp.FullNameEn}"
                : $"   ⏭️ Skipped (already exists after cleaning): {emp.FullNameEn ?? emp.FullNameAr}");
            // Null tells the caller that no employee was written.
            return null;
        }
        // Only one language given for the name: split it and translate it into
        // the other language.
        if (string.IsNullOrWhiteSpace(emp.FullNameAr) ^ string.IsNullOrWhiteSpace(emp.FullNameEn))
        {
            // The missing side goes in as an empty string; if the call returns null, only the
            // copy-across fallback below fills the name.
            var nm = await EmployeeImportAI.SplitAndTranslateNameAsync(emp.FullNameAr ?? "", emp.FullNameEn ?? "");
            if (nm != null)
            {
                if (string.IsNullOrWhiteSpace(emp.FullNameAr))
                {
                    // English given: Arabic was translated from it.
                    emp.FullNameAr = nm.FullNameAr;
                    // Name parts are filled only when the sheet gave no first name in that
                    // language, so parts from the sheet are never overwritten.
                    if (string.IsNullOrWhiteSpace(emp.FirstNameAr))
                    {
                        emp.FirstNameAr = nm.FirstAr; emp.SecondNameAr = nm.SecondAr;
                        // The table has four Arabic name columns, so a fourth part is folded into
                        // the third one: third "Ali" and fourth "Hassan" become "Ali Hassan".
                        emp.ThirdNameAr = string.IsNullOrEmpty(nm.FourthAr) ? nm.ThirdAr : $"{nm.ThirdAr} {nm.FourthAr}".Trim();
                        emp.LastNameAr = nm.LastAr;
                    }
                }
                else
                {
                    // Arabic given: English name + name parts were translated from it.
                    emp.FullNameEn = nm.FullNameEn;
                    if (string.IsNullOrWhiteSpace(emp.FirstNameEn))
                    {
                        // Mirrors the Arabic branch: a fourth English part is appended to the
                        // third with a space.
                        emp.FirstNameEn = nm.FirstEn; emp.SecondNameEn = nm.SecondEn;
                        emp.ThirdNameEn = string.IsNullOrEmpty(nm.FourthEn) ? nm.ThirdEn : $"{nm.ThirdEn} {nm.FourthEn}".Trim();
                        emp.LastNameEn = nm.LastEn;
                    }
                }
            }
            // Fallback when translation returned null or an empty name: with only FullNameEn "John
            // Smith" given, FullNameAr also becomes "John Smith", so both full-name columns are
            // filled.
            if (string.IsNullOrWhiteSpace(emp.FullNameAr)) emp.FullNameAr = emp.FullNameEn;
            if (string.IsNullOrWhiteSpace(emp.FullNameEn)) emp.FullNameEn = emp.FullNameAr;
        }
        // The status also decides is_active below, where only the exact text "Active" gives 1.
        if (string.IsNullOrWhiteSpace(emp.EmpStatus)) emp.EmpStatus = "Active";
        // Uses the regional currency when one is set, otherwise "QAR".
        if (string.IsNullOrWhiteSpace(emp.CurrencyCode)) emp.CurrencyCode = Helpers.RegionalHelper.CurrencyCode ?? "QAR";

        // Resolve / auto-create lookup values (Department, Job Title, Subsidiary …),
        // bilingual: a column given in only one language gets the other language from
        // the batch translator, so each lookup row carries BOTH names.
        int? deptId     = ResolveOrCreateLookupBilingual("departments",    emp.Department);
        // With autoCreate false, an unknown subsidiary name leaves subsidiary_id NULL instead of
        // creating a row.
        int? subId      = ResolveOrCreateLookupStringBilingual("subsidiaries", emp.Subsidiary, autoCreate: false);
        int? posId      = ResolveOrCreateLookupBilingual("job_titles",     emp.JobTitle);
        int? gradeId    = ResolveOrCreateLookupBilingual("job_grades",     emp.JobGrade);
        int? qualId     = ResolveOrCreateLookupBilingual("qualifications", emp.Qualification);
        int? natId      = ResolveOrCreateLookupBilingual("nationalities",  emp.Nationality);
        int? marId      = ResolveOrCreateLookupBilingual("marital_status", emp.MaritalStatus);
        int? countryId  = ResolveOrCreateLookupBilingual("countries",      emp.Country);
        int? cityId     = ResolveOrCreateLookupBilingual("cities",         emp.City);
        // Sponsor names are looked up in _bilingualCache rather than taken from a tuple in the
        // row.
        int? sponsorId  = ResolveOrCreateSponsor(emp.SponsorCode);
        // The insurer's code is not kept; employees.insurance still receives the raw sheet text
        // further down.
        ResolveOrCreateInsuranceCompany(emp.Insurance);

        // Fresh EMP CODE, then INSERT
        string empCode = GenerateNextEmpCode();
        // Regenerates the code while it already exists in employees, at most 10 times. If the
        // tenth new code still clashes, the loop ends and that code is used anyway.
        for (int retry = 0; DatabaseHelper.ExecuteScalar<int>(
                 $"SELECT COUNT(*) FROM employees WHERE emp_code = N'{S(empCode)}'") > 0 && retry < 10; retry++)
            empCode = GenerateNextEmpCode();

        // Each pair is a column name and ready-made SQL text. Quoted text uses N'…', while
        // numbers, GETDATE() and NULL are spliced in as they are. basic_salary uses the invariant
        // culture, so 4500.5 is written as 4500.5 and never 4500,5. A null AnnualLeaveDays becomes
        // NULL. subsidiary_id is rebuilt from the numeric id with D4 padding, so 3 becomes
        // 'SUB-0003'.
        var cols = new (string col, string val)[]
        {
            ("emp_code",            $"N'{ST(empCode, 20)}'"),
            ("ee_no",               $"N'{ST(emp.EeNo, 30)}'"),
            ("first_name_ar",       $"N'{ST(emp.FirstNameAr, 50)}'"),
            ("second_name_ar",      $"N'{ST(emp.SecondNameAr, 50)}'"),
            ("third_name_ar",       $"N'{ST(emp.ThirdNameAr, 50)}'"),
            ("last_name_ar",        $"N'{ST(emp.LastNameAr, 50)}'"),
            ("first_name_en",       $"N'{ST(emp.FirstNameEn, 50)}'"),
            ("second_name_en",      $"N'{ST(emp.SecondNameEn, 50)}'"),
            ("third_name_en",       $"N'{ST(emp.ThirdNameEn, 50)}'"),
            ("last_name_en",        $"N'{ST(emp.LastNameEn, 50)}'"),
            ("full_name_ar",        $"N'{ST(emp.FullNameAr, 200)}'"),
            ("full_name_en",        $"N'{ST(emp.FullNameEn, 200)}'"),
            ("gender",              $"N'{ST(emp.Gender, 1)}'"),
            ("birth_date",          DateSql(emp.BirthDate)),
            ("nationality_id",      NullInt(natId)),
            ("marital_status_id",   NullInt(marId)),
            ("religion",            $"N'{ST(emp.Religion, 30)}'"),
            ("national_id",         $"N'{ST(emp.NationalId, 20)}'"),
            ("national_id_expiry",  DateSql(emp.NationalIdExpiry)),
            ("phone",               $"N'{ST(emp.Phone, 20)}'"),
            ("mobile",              $"N'{ST(emp.Mobile, 20)}'"),
            ("email",               $"N'{ST(emp.Email, 100)}'"),
            ("address",             $"N'{ST(emp.Address, 500)}'"),
            ("city",                NullInt(cityId)),
            ("country",             NullInt(countryId)),
            ("dept_id",             NullInt(deptId)),
            ("job_title_id",        NullInt(posId)),
            ("job_grade_id",        NullInt(gradeId)),
            ("manager_id",          $"N'{ST(emp.ManagerEmpCode, 20)}'"),
            ("hire_date",           DateSql(emp.HireDate)),
            ("contract_type",       $"N'{ST(emp.ContractType, 20)}'"),
            ("contract_start",      DateSql(emp.ContractStart)),
            ("contract_end",        DateSql(emp.ContractEnd)),
            ("labor_contract_type", $"N'{ST(NormalizeLaborContractType(emp.LaborContractType), 50)}'"),
            ("qualification_id",    NullInt(qualId)),
            ("basic_salary",        emp.BasicSalary.ToString(CultureInfo.InvariantCulture)),
            ("currency_code",       $"N'{ST(emp.CurrencyCode, 5)}'"),
            ("payment_method",      $"N'{ST(emp.PaymentMethod, 20)}'"),
            ("bank_account_no",     $"N'{ST(emp.BankAccountNo, 30)}'"),
            ("iban",                $"N'{ST(emp.Iban, 40)}'"),
            ("bank_short_name",     $"N'{ST(emp.BankShortName, 10)}'"),
            ("passport_no",         $"N'{ST(emp.PassportNo, 20)}'"),
            ("passport_issue_date", DateSql(emp.PassportIssueDate)),
            ("passport_expiry",     DateSql(emp.PassportExpiry)),
            ("visa_no",             $"N'{ST(emp.VisaNo, 30)}'"),
            ("sponsor_id",          NullInt(sponsorId)),
            ("eid_wps",             $"N'{ST(emp.EidWps, 30)}'"),
            ("profession_qid",      $"N'{ST(emp.ProfessionQid?.Item2 ?? string.Empty, 100)}'"),
            ("health_card_no",      $"N'{ST(emp.HealthCardNo, 30)}'"),
            ("health_card_expiry",  DateSql(emp.HealthCardExpiry)),
            ("insurance",           $"N'{ST(emp.Insurance, 50)}'"),
            ("exit_permit",         $"N'{ST(emp.ExitPermit, 50)}'"),
            ("annual_leave_days",   emp.AnnualLeaveDays?.ToString() ?? "NULL"),
            ("remarks",             $"N'{ST(emp.Remarks, RemarksMaxLen)}'"),
            ("emp_status",          $"N'{ST(emp.EmpStatus, 20)}'"),
            ("is_active",           emp.EmpStatus == "Active" ? "1" : "0"),
            ("subsidiary_id",       subId.HasValue ? $"'SUB-{subId.Value:D4}'" : "NULL"),
            ("company_id",          App.CompanyId.ToString()),
            ("created_by",          App.UserCode.ToString()),
            ("created_date",        "GETDATE()"),
            ("Iding",               App.UserCode.ToString()),
            ("pc_nm",               $"N'{ST(Environment.MachineName, 35)}'"),
        };

        // The full list is filtered by HasEmpCol, so one list serves tables that lack some of
        // these columns. Columns and values are appended together, which keeps the two lists in
        // the same order.
        var usedCols = new List<string>();
        var usedVals = new List<string>();
        foreach (var (col, val) in cols)
        {
            if (!HasEmpCol(col)) continue;
            usedCols.Add(col);
            usedVals.Add(val);
        }

        // This check runs after the lookups above, so any lookup rows created for this employee
        // stay when it returns null.
        if (!EmployeeLimitAllows(emp.FullNameEn ?? emp.FullNameAr)) return null;

        // Column names and values are joined positionally into a single INSERT.
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employees ({string.Join(", ", usedCols)})
                            VALUES ({string.Join(", ", usedVals)})");

        // The sync record passes 0 as the id and carries emp_code in the payload. Its values are
        // the raw row values: for example, labor_contract_type is not normalized and texts are not
        // cut to length as in the INSERT. subsidiary_id is the SUB- string or null.
        if (_syncService != null)
            _syncService.TrackInsert("employees", 0, new {
                emp_code = empCode,
                ee_no = emp.EeNo,
                first_name_ar = emp.FirstNameAr, second_name_ar = emp.SecondNameAr,
                third_name_ar = emp.ThirdNameAr, last_name_ar = emp.LastNameAr,
                first_name_en = emp.FirstNameEn, second_name_en = emp.SecondNameEn,
                third_name_en = emp.ThirdNameEn, last_name_en = emp.LastNameEn,
                full_name_ar = emp.FullNameAr, full_name_en = emp.FullNameEn,
                gender = emp.Gender, birth_date = emp.BirthDate,
                nationality_id = natId, marital_status_id = marId, religion = emp.Religion,
                national_id = emp.NationalId, national_id_expiry = emp.NationalIdExpiry,
                phone = emp.Phone, mobile = emp.Mobile, email = emp.Email, address = emp.Address,
                city = cityId, country = countryId,
                dept_id = deptId, job_title_id = posId, job_grade_id = gradeId,
                manager_id = emp.ManagerEmpCode, hire_date = emp.HireDate,
                contract_type = emp.ContractType, contract_start = emp.ContractStart,
                contract_end = emp.ContractEnd,
                labor_contract_type = emp.LaborContractType,
                qualification_id = qualId,
                basic_salary = emp.BasicSalary, currency_code = emp.CurrencyCode,
                payment_method = emp.PaymentMethod, bank_account_no = emp.BankAccountNo,
                iban = emp.Iban, bank_short_name = emp.BankShortName,
                passport_no = emp.PassportNo, passport_issue_date = emp.PassportIssueDate,
                passport_expiry = emp.PassportExpiry, visa_no = emp.VisaNo,
                sponsor_id = sponsorId,
                eid_wps = emp.EidWps, profession_qid = emp.ProfessionQid?.Item2 ?? "",
                health_card_no = emp.HealthCardNo, health_card_expiry = emp.HealthCardExpiry,
                insurance = emp.Insurance,
                exit_permit = emp.ExitPermit, annual_leave_days = emp.AnnualLeaveDays,
                remarks = emp.Remarks, emp_status = emp.EmpStatus,
                is_active = emp.EmpStatus == "Active",
                subsidiary_id = subId.HasValue ? $"SUB-{subId.Value:D4}" : (string?)null,
            });

        // Runs after the employee row exists, keyed by the code that was actually used.
        ImportProcessedAllowances(empCode, emp);
        // Registering only after a successful insert lets DedupeHit catch later rows of the same
        // batch that repeat this employee.
        RegisterDedupeKeys(emp.EeNo, emp.FullNameAr, emp.FullNameEn);

        // The log shows the Arabic name when present. When both names exist, the other one follows
        // ⇄, for example "✓ code — Arabic ⇄ English".
        var shown = !string.IsNullOrEmpty(emp.FullNameAr) ? emp.FullNameAr : emp.FullNameEn;
        var bilingualHint = (!string.IsNullOrEmpty(emp.FullNameAr) && !string.IsNullOrEmpty(emp.FullNameEn))
            ? " ⇄ " + (shown == emp.FullNameAr ? emp.FullNameEn : emp.FullNameAr) : "";
        AppendLog($"✓ {empCode} — {shown}{bilingualHint}");
        return empCode;
    }

    // ─── Resolve lookup values, auto-creating missing ones ──────────────

    /// <summary>
    /// Resolves a lookup value by either-language name (aname OR ename), otherwise
    /// INSERTs a new row with the next code, storing both names, and tracks it for sync.
    /// Returns the lookup code.
    /// </summary>
    private int? ResolveOrCreateLookupBilingual(string tableName, (string ar, string en)? bilingual)
    {
        // A null tuple, or both names blank, yields null without any query.
        if (bilingual == null) return null;
        var (ar, en) = bilingual.Value;
        if (string.IsNullOrWhiteSpace(ar) && string.IsNullOrWhiteSpace(en)) return null;

        string arEsc = S(ar);
        string enEsc = S(en);
        // Each value is tested against both columns, so a sheet that put English text in the
        // Arabic column still matches the existing row.
        int existing = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT ISNULL(code, 0) FROM {tableName} WHERE " +
            $"(aname = N'{arEsc}' OR ename = N'{enEsc}' OR aname = N'{enEsc}' OR ename = N'{arEsc}')");
        // Only a positive code counts as found; 0 falls through to creating a row.
        if (existing > 0) return existing;

        // The next code is MAX + 1, so an empty table gives 1. The guard below keeps the code
        // positive.
        int code = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(code), 0) + 1 FROM {tableName}");
        if (code <= 0) code = 1;

        // The field list is a superset; the table's own column list from GetLookupColumns goes
        // into BuildDynamicInsert alongside it.
        var cols = GetLookupColumns(tableName);
        string arSql = ST(ar, 200), enSql = ST(en, 200);
        var fields = new (string col, string val)[]
        {
            ("code",          code.ToString()),
            ("aname",         $"N'{arSql}'"),
            ("ename",         $"N'{enSql}'"),
            ("is_active",     "1"), ("is_deleted", "0"),
            ("company_id",    App.CompanyId.ToString()),
            ("created_by",    App.UserCode.ToString()),
            ("created_date",  "GETDATE()"),
            ("Iding",         App.UserCode.ToString()),
            ("pc_nm",         $"N'{ST(Environment.MachineName, 35)}'"),
        };
        DatabaseHelper.ExecuteNonQuery(BuildDynamicInsert(tableName, cols, fields));

        // One counter for newly created lookup rows of every type, including sponsors, insurers
        // and subsidiaries.
        _newLookups++;
        AppendLog($"  🆕 {tableName} ← ar:'{ar}' / en:'{en}' (code: {code})");

        // The numeric code doubles as the sync id.
        if (_syncService != null)
            _syncService.TrackInsert(tableName, code, new { code, aname = ar, ename = en, is_active = true });

        return code;
    }

    /// <summary>String-code variant (e.g. subsidiaries.code = 'SUB-0001'). When
    /// <paramref name="autoCreate"/> is false (subsidiary) an unknown name resolves to
    /// null rather than inventing a row; bilingual: stores both names as given.</summary>
    private int? ResolveOrCreateLookupStringBilingual(string tableName, (string ar, string en)? bilingual, bool autoCreate = true)
    {
        // Same early exits as the numeric variant: a null tuple or two blank names give null.
        if (bilingual == null) return null;
        var (ar, en) = bilingual.Value;
        if (string.IsNullOrWhiteSpace(ar) && string.IsNullOrWhiteSpace(en)) return null;

        string arEsc = S(ar), enEsc = S(en);
        // SUBSTRING from position 5 skips the four-character "SUB-" prefix, so "SUB-0012" yields
        // 12. TRY_CAST gives NULL for a non-numeric tail, and only codes starting with SUB- are
        // considered, whatever tableName is.
        var existing = DatabaseHelper.ExecuteScalar<int>(
            $@"SELECT TRY_CAST(SUBSTRING(code, 5, 10) AS INT)
                   FROM {tableName}
                   WHERE (aname = N'{arEsc}' OR ename = N'{enEsc}' OR aname = N'{enEsc}' OR ename = N'{arEsc}')
                       AND code LIKE 'SUB-%'");
        // The number returned here, not the string code, is what the caller turns back into
        // 'SUB-0012'.
        if (existing > 0) return existing;
        // Lookup-only mode: nothing is created, and the caller stores NULL.
        if (!autoCreate) return null;

        // The next number comes from the largest numeric tail: if the highest is SUB-0041, the new
        // code is SUB-0042. D4 pads to at least four digits, so 10000 gives SUB-10000.
        var nextNum = DatabaseHelper.ExecuteScalar<int>(
            $@"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(code, 5, 10) AS INT)), 0) + 1
                   FROM {tableName} WHERE code LIKE 'SUB-%'");
        if (nextNum <= 0) nextNum = 1;
        var stringCode = $"SUB-{nextNum:D4}";
        var cols = GetLookupColumns(tableName);
        string arSql = ST(ar, 200), enSql = ST(en, 200);
        var fields = new (string col, string val)[]
        {
            ("code",          $"N'{stringCode}'"),
            ("aname",         $"N'{arSql}'"),
            ("ename",         $"N'{enSql}'"),
            ("is_active",     "1"), ("is_deleted", "0"), ("sort_order", "0"),
            ("company_id",    App.CompanyId.ToString()),
            ("created_by",    App.UserCode.ToString()),
            ("created_date",  "GETDATE()"),
            ("Iding",         App.UserCode.ToString()),
            ("pc_nm",         $"N'{ST(Environment.MachineName, 35)}'"),
        };
        // The new row also gets sort_order 0.
        DatabaseHelper.ExecuteNonQuery(BuildDynamicInsert(tableName, cols, fields));

        _newLookups++;
        AppendLog($"  🆕 {tableName} ← ar:'{ar}' / en:'{en}' ({stringCode})");

        // The sync id is the number, while the payload carries the string code.
        if (_syncService != null)
            _syncService.TrackInsert(tableName, nextNum, new { code = stringCode, aname = ar, ename = en,
                                     is_active = true, is_deleted = false });

        return nextNum;
    }

    /// <summary>
    /// Batch-translates the distinct names of one lookup type into (ar, en) pairs
    /// before the rows are processed; results land in _bilingualCache. A name the
    /// translator gives nothing for maps to itself. No-op without an API key.
    /// </summary>
    private async Task PreTranslateLookupAsync(string lookupType, IEnumerable<string> names)
    {
        // Without an API key the cache stays as it is, and Bilingual returns each name unchanged
        // for both languages.
        if (!EmployeeImportAI.HasApiKey) return;

        // Blank names and "N/A" are dropped, and the rest are trimmed. Names already cached under
        // this type are skipped, and duplicates differing only in case collapse to one request.
        var wanted = names.Where(n => !string.IsNullOrWhiteSpace(n)
                                      && !n.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                          .Select(n => n.Trim())
                          .Where(n => !_bilingualCache.ContainsKey(lookupType + ":" + n))
                          .Distinct(StringComparer.OrdinalIgnoreCase)
                          .ToList();
        if (wanted.Count == 0) return;

        // The Arabic message names only two types: "sponsor" gets its own word, and every other
        // type uses the insurance-company word.
        AppendLog(_language == 0
            ? $"  🌐 ترجمة {wanted.Count} {(lookupType == "sponsor" ? "كفيل" : "شركة تأمين")}..."
            : $"  🌐 Translating {wanted.Count} {lookupType}(s)...");

        // Names are sent in chunks of 60, so 130 names take three calls: 60, 60 and 10.
        const int chunk = 60;
        for (int i = 0; i < wanted.Count; i += chunk)
        {
            var ns = wanted.Skip(i).Take(chunk).ToList();
            var ts = await EmployeeImportAI.TranslateLookupsBilingualAsync(lookupType, ns);
            // Every requested name gets a cache entry. A blank side is filled with the source
            // name, and a missing or empty result stores the identity pair, so that name is not
            // requested again.
            foreach (var n in ns)
            {
                if (ts != null && ts.TryGetValue(n, out var pair)
                    && (!string.IsNullOrWhiteSpace(pair.ar) || !string.IsNullOrWhiteSpace(pair.en)))
                    _bilingualCache[lookupType + ":" + n] = (
                        string.IsNullOrWhiteSpace(pair.ar) ? n : pair.ar,
                        string.IsNullOrWhiteSpace(pair.en) ? n : pair.en);
                else
                    _bilingualCache[lookupType + ":" + n] = (n, n);
            }
        }
    }

    /// <summary>The (ar, en) pair for a sheet name; falls back to identity.</summary>
    private (string ar, string en) Bilingual(string lookupType, string name)
    {
        // Trimming matches the trimmed cache keys, and a null name becomes an empty key.
        var key = (name ?? "").Trim();
        return _bilingualCache.TryGetValue(lookupType + ":" + key, out var pair) ? pair : (key, key);
    }

    private int? ResolveOrCreateSponsor(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Any exception while matching or inserting a sponsor returns null, so the employee is
        // still inserted with a NULL sponsor_id.
        try
        {
            // The lookup type string "sponsor" must match the one passed to
            // PreTranslateLookupAsync, or the cache misses and both names equal the raw text.
            var (ar, en) = Bilingual("sponsor", name);
            string arE = S(ar), enE = S(en), rawE = S(name.Trim());
            // Match any of the two renderings OR exactly how this name was stored
            // before translation — otherwise a re-import creates a duplicate sponsor.
            var existing = DatabaseHelper.ExecuteScalar<int>(
                $@"SELECT ISNULL(MAX(code), 0) FROM sponsors
                       WHERE (aname IN (N'{arE}', N'{enE}', N'{rawE}')
                           OR ename IN (N'{arE}', N'{enE}', N'{rawE}'))
                       AND COALESCE(is_deleted, 0) = 0");
            // MAX(code) picks the highest of several matches, and 0 means none. Deleted rows are
            // excluded, so a name that matches only a deleted sponsor gets a new row.
            if (existing > 0) return existing;
            // MAX runs over every row, deleted ones included, so a new code never reuses a deleted
            // sponsor's code.
            int code = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM sponsors");
            if (code <= 0) code = 1;
            string aSql = ST(ar, 200), eSql = ST(en, 200);
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO sponsors (code, aname, ename, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                       VALUES ({code}, N'{aSql}', N'{eSql}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{ST(Environment.MachineName, 35)}')");
            _newLookups++;
            AppendLog($"  🆕 sponsors ← ar:'{ar}' / en:'{en}' (code: {code})");
            if (_syncService != null)
                _syncService.TrackInsert("sponsors", code, new { code, aname = ar, ename = en, is_active = true, is_deleted = false });
            return code;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Resolves the sheet's medical-insurance company to insurance_companies
    /// (creates it when unknown), matching its Arabic, English and raw renderings
    /// so a re-import never duplicates it. The employees.insurance column is not
    /// touched here.
    /// </summary>
    private void ResolveOrCreateInsuranceCompany(string name)
    {
        // A blank name creates nothing.
        if (string.IsNullOrWhiteSpace(name)) return;
        // "N/A" means no company — never create a row for it.
        if (name.Equals("N/A", StringComparison.OrdinalIgnoreCase)) return;
        // Exceptions are swallowed, so the caller carries on to the employee INSERT whatever
        // happens here.
        try
        {
            // The key "insurance company" must equal the lookup type used when pre-translating, or
            // the cache misses and the raw name is stored in both columns.
            var (ar, en) = Bilingual("insurance company", name);
            string arE = S(ar), enE = S(en), rawE = S(name.Trim());
            // Only existence matters here, so a count of non-deleted matches is enough.
            var existing = DatabaseHelper.ExecuteScalar<int>(
                $@"SELECT COUNT(*) FROM insurance_companies
                       WHERE (aname IN (N'{arE}', N'{enE}', N'{rawE}')
                           OR ename IN (N'{arE}', N'{enE}', N'{rawE}'))
                       AND COALESCE(is_deleted, 0) = 0");
            if (existing > 0) return;
            // As with sponsors, MAX over all rows including deleted ones gives the next code, and
            // an empty table gives 1.
            int code = DatabaseHelper.ExecuteScalar<int>(
                "SELECT ISNULL(MAX(code), 0) + 1 FROM insurance_companies");
            if (code <= 0) code = 1;
            string aSql = ST(ar, 200), eSql = ST(en, 200);
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO insurance_companies (code, aname, ename, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                       VALUES ({code}, N'{aSql}', N'{eSql}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{ST(Environment.MachineName, 35)}')");
            // Counts toward the same new-lookup total as the other lookup types.
            _newLookups++;
            AppendLog($"  🆕 insurance_companies ← ar:'{ar}' / en:'{en}' (code: {code})");
            if (_syncService != null)
                _syncService.TrackInsert("insurance_companies", code,
                    new { code, aname = ar, ename = en, is_active = true, is_deleted = false });
        }
        catch (Exception) { /* a failed insurer never blocks the employee */ }
    }
}
