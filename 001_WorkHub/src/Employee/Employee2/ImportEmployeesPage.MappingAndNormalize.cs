/*
 * Imports processed employee data. Spreadsheet headers are mapped to internal column names,
 * free-text contract, law-country and worker-category values are normalized to fixed keys, remarks
 * are copied, and empty or instruction rows are detected. Each employee's salary and allowances
 * are written to employee_allowances inside one transaction, and each delete and insert is
 * reported to the sync service when one is present. BuildAiLookupMapsAsync gathers distinct lookup
 * values from the sheet, fills _bilingualCache with translations and returns matches against
 * existing table names. It must run before GetBilingual and ApplyAiMatch, which only read what it
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// 📥 شاشة استيراد الموظفين من Excel
    /// </summary>
    public partial class ImportEmployeesPage : UserControl, IThemeable
    {
        /// <summary>استيراد بدلات الموظف المعالَج إلى employee_allowances:
        /// لكل نوع بدل بقيمة موجبة يُحذف السجل السابق ثم يُدرج سجل جديد.</summary>
        private void ImportProcessedAllowances(string empCode, ProcessedEmployee emp)
        {
            // Type ids 1 to 11 are paired with the amounts by position, and basic salary is stored
            // as type 1. Reordering this array changes which type each amount is saved under.
            var allowances = new (int typeId, decimal amount)[]
            {
                (1, emp.BasicSalary), (2, emp.AllowHousing), (3, emp.AllowTransport), (4, emp.AllowFood),
                (5, emp.AllowIncentive), (6, emp.AllowMobile), (7, emp.AllowFixedOt), (8, emp.AllowNatureDuty),
                (9, emp.AllowSocial), (10, emp.AllowCustody), (11, emp.AllowOthers)
            };

            try
            {
                // All deletes and inserts for this employee share one ambient transaction.
                // Connections that DatabaseHelper opens inside the scope enlist in it, so an
                // exception before Complete rolls the set back on dispose, and the outer catch
                // then ends the method quietly.
                using (var scope = new TransactionScope())
                {
                foreach (var (typeId, amount) in allowances)
                {
                    // Zero or negative amounts are skipped entirely, so an earlier row of that
                    // type is neither deleted nor replaced. For example, AllowFood = 0 leaves a
                    // prior food allowance in place.
                    if (amount <= 0) continue;

                    // Old codes are read before the delete so each removed row can be reported to
                    // the sync service by its code. After the delete they could no longer be
                    // found.
                    if (_syncService != null)
                    {
                        var old = DatabaseHelper.ExecuteQuery($@"SELECT code FROM employee_allowances
                               WHERE emp_id = N'{S(empCode)}' AND allowance_type_id = {typeId}
                                 ");
                        foreach (DataRow r in old.Rows)
                            _syncService.TrackDelete("employee_allowances", 0,
                                new { code = Convert.ToInt32(r["code"]) });
                    }

                    // Existing rows for this employee and type are removed first, so importing the
                    // same file twice still leaves one row per type rather than duplicates.
                    DatabaseHelper.ExecuteNonQuery($@"DELETE FROM employee_allowances
                           WHERE emp_id = N'{S(empCode)}' AND allowance_type_id = {typeId}
                             ");

                    // The next code is MAX(code)+1 over the whole table, or 1 when the table is
                    // empty or the query throws. For example, a current maximum of 40 gives 41.
                    int newCode = 1;
                    try
                    {
                        newCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM employee_allowances ");
                    }
                    catch { }

                    // The amount is formatted with the invariant culture so the decimal separator
                    // is always a dot. A comma locale would otherwise turn 1500.5 into "1500,5",
                    // which SQL reads as two values.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_allowances
                           (code, emp_id, allowance_type_id, amount, is_recurring, is_active,
                            effective_from, company_id, created_by, created_date, Iding, pc_nm)
                           VALUES ({newCode}, N'{S(empCode)}', {typeId},
                                   {amount.ToString(CultureInfo.InvariantCulture)},
                                   1, 1, GETDATE(), {App.CompanyId}, {App.UserCode}, GETDATE(),
                                   {App.UserCode}, N'{Environment.MachineName}')");

                    // The sync record reuses newCode so it matches the inserted row.
                    // effective_from is sent as today's date string, while the row itself gets
                    // GETDATE().
                    if (_syncService != null)
                    {
                        _syncService.TrackInsert("employee_allowances", 0, new
                        {
                            code = newCode,
                            emp_id = empCode,
                            allowance_type_id = typeId,
                            amount = amount,
                            is_recurring = true,
                            is_active = true,
                            effective_from = DateTime.Today.ToString("yyyy-MM-dd"),
                            company_id = App.CompanyId
                        });
                    }
                }
                // Complete is called once, after every type has been processed, so the whole set
                // commits together or not at all.
                scope.Complete();
                }
            }
            catch (Exception) { }
        }

        /// <summary>تطبيع رأس عمود من ملف المستخدم إلى اسم العمود الداخلي.
        /// يتحمل اختلافات محتوى الخلية: أسطر جديدة مدمجة، نصوص ثنائية اللغة
        /// (Sponsor/كفيل) وأسماء مختلفة للأعمدة المكررة (increment/leave).
        /// <paramref name="incAmt"/> <paramref name="incDate"/> يُزادان عند القراءة من اليسار لليمين
        /// ليطابقا ترويسة القالب.</summary>
        private string MapUserHeader(string raw, ref int incAmt, ref int incDate,
                                     ref int lvFrom, ref int lvTo)
        {
            // Embedded line breaks become spaces and runs of whitespace collapse to one space. For
            // example, "Latest Increment\r\nAmount" becomes "Latest Increment Amount" before any
            // comparison.
            var clean = System.Text.RegularExpressions.Regex.Replace(
                (raw ?? "").Replace("\r", " ").Replace("\n", " "), @"\s+", " ").Trim();

            if (clean.Length == 0) return clean;
            // A header that already equals a template column, ignoring case, is returned as
            // written before any prefix rule can remap it.
            if (TemplateColumns.Contains(clean, StringComparer.OrdinalIgnoreCase))
                return clean;

            // نصوص ثنائية اللغة شائعة: "Sponsor/ الكفيل" → sponsor_code
            int slash = clean.IndexOf('/');
            // slash > 0 requires text before the first slash. If that text alone is a template
            // column name, it is used and the translated part after the slash is ignored.
            if (slash > 0)
            {
                var before = clean.Substring(0, slash).Trim();
                if (TemplateColumns.Contains(before, StringComparer.OrdinalIgnoreCase))
                    return before;
            }

            // Prefix tests run on an invariant-uppercased copy. Arabic prefixes are tested against
            // clean, because uppercasing does not change them.
            var up = clean.ToUpperInvariant();

            // أسماء مختلفة الصياغة ولكن معناها نفسه عمود القالب
            if (up.StartsWith("SPONSOR")) return "sponsor_code";
            if (up.StartsWith("LAST WORKING DAY")) return "last_working_day";
            // This test must stay before the shorter "LATEST REJOINING FROM" prefix, or paid-leave
            // headers would match it first and map to the emergency-leave column.
            if (up.StartsWith("LATEST REJOINING FROM PAID")) return "latest_rejoining_paid_leave";
            if (up.StartsWith("LATEST REJOINING FROM")) return "latest_rejoining_emergency_leave";
            if (up.StartsWith("FLIGHT DETAIL: DEPARTURE")) return "flight_departure_date";
            if (up.StartsWith("FLIGHT DETAIL: RETURN")) return "flight_return_date";
            if (up.StartsWith("LEAVE ENTITLEMENT")) return "leave_entitlement_days";
            if (up.StartsWith("ORIGINAL GROSS")) return "original_gross_salary";
            if (up.StartsWith("TOTAL OLD INCREMENTS")) return "total_old_increments";
            if (up.StartsWith("LATEST INCREMENT AMOUNT")) return "latest_increment_amount";
            if (up.StartsWith("LATEST INCREMENT DATE")) return "latest_increment_date";
            if (up.StartsWith("TOTAL EMERGENCY UNACCRUED")) return "emergency_unaccrued_days";
            if (up.StartsWith("TOTAL OVER VACATION")) return "over_vacation_unaccrued_days";
            if (up.StartsWith("APPLICABLE LABOR LAW")) return "applicable_labor_law";
            if (up.StartsWith("WORKER CATEGORY")) return "worker_category";
            // عقد العمل
            if (up.StartsWith("CONTRACT START") || clean.StartsWith("بداية العقد")) return "contract_start";
            if (up.StartsWith("CONTRACT END") || up.StartsWith("CONTRACT EXPIR") ||
                clean.StartsWith("نهاية العقد") || clean.StartsWith("انتهاء العقد")) return "contract_end";
            if (up.StartsWith("EMPLOYMENT TYPE") || clean.StartsWith("نوع التوظيف"))
                return "employment_type";
            // نظام الدفع الثنائي: PAY CAT (A..F) هو نفس المفهوم المعياري «فئة الدفع الشهري»
            if (up.StartsWith("PAY CAT") || up.StartsWith("PAYROLL CATEGORY") || clean.StartsWith("فئة الدفع"))
                return "employment_type";
            // ACCOMMODATION STATUS (Yes/No) = أعمدة السكن الثلاثة = نفس المفهوم المعياري
            if (up.StartsWith("ACCOMMODATION STATUS") || up.StartsWith("ACCOMMODATION TYPE") ||
                clean == "السكن") return "accommodation_type";
            // Runs after the accommodation status/type test, so only the remaining ACCOMMODATION
            // headers reach here. Headers containing ALLOW are excluded, so an accommodation
            // allowance column is not taken as the location.
            if ((up.StartsWith("ACCOMMODATION") && !up.Contains("ALLOW")) ||
                up.StartsWith("CAMP") || clean.StartsWith("موقع السكن"))
                return "accommodation_location";

            // أعمدة مكررة — تُقسَّم بالترتيب من اليسار
            if (up.StartsWith("INCREMENT AMOUNT"))
            {
                // The counter counts matching headers in the order the caller reads them. The
                // third "Increment Amount" becomes increment_amount_3, and the sixth onward keeps
                // its cleaned text. The caller must start the counters at zero for each header row
                // and pass the same variables for every cell.
                incAmt++;
                return incAmt <= 5 ? $"increment_amount_{incAmt}" : clean;
            }
            if (up.StartsWith("INCREMENT DATE"))
            {
                incDate++;
                return incDate <= 5 ? $"increment_date_{incDate}" : clean;
            }
            if (up.StartsWith("LEAVE FROM"))
            {
                lvFrom++;
                // Only the first LEAVE FROM header gets the internal name. Later copies keep their
                // cleaned text, so they match no internal column.
                return lvFrom == 1 ? "leave_from" : clean;  // النسخة الأحدث أولاً
            }
            if (up.StartsWith("LEAVE TO"))
            {
                lvTo++;
                return lvTo == 1 ? "leave_to" : clean;
            }
            // Unrecognised headers come back as cleaned text, never null.
            return clean;
        }

        /// <summary>
        /// Cuts to max characters and appends an ellipsis, so the result is max+1 characters long;
        /// for example, ("abcdef", 3) gives "abc…". Null, empty and short strings are returned
        /// unchanged.
        /// </summary>
        private static string Truncate(string s, int max)
        {
            if (!string.IsNullOrEmpty(s) && s.Length > max)
                return s.Substring(0, max) + "…";
            return s;
        }

        /// <summary>تطبيع نوع العقد إلى قيم القوائم الأربع المعتمدة في النظام:
        /// محدد المدة / غير محدد المدة / مشروع / جزئى. يقبل أشكالاً من ملفات
        /// مختلفة: "Unlimited"، "Limited"، "(2 Years)"، "ثابت"، "مؤقت" إلخ.</summary>
        private static string NormalizeLaborContractType(string v)
        {
            // Null and whitespace-only input both produce "", so the column stays empty rather
            // than defaulting.
            v = (v ?? "").Trim();
            if (v.Length == 0) return "";
            // قيم عربية معتمدة تمر كما هي
            if (v == "غير محدد" || v == "محدد المدة" || v == "غير محدد المدة" ||
                v == "مشروع" || v == "جزئى")
                return v;

            var up = v.ToUpperInvariant();
            // غير محدد: Unlimited / Open / Permanent / 'غير محدد' / 'مدة غير محدودة'
            if (up.Contains("UNLIMITED") || up.Contains("OPEN"))
                return "غير محدد المدة";
            // محدد المدة: أي ذكر لمدة (سنة/Years/Limited/Fixed/Temporary)
            if (System.Text.RegularExpressions.Regex.IsMatch(up, @"\d+\s*(YEAR|YR)") ||
                up.Contains("LIMITED") || up.Contains("FIXED"))
                return "محدد المدة";
            // PROJECT and PART are tested only after the duration checks, so "Project (2 Years)"
            // is classified as fixed-term.
            if (up.Contains("PROJECT")) return "مشروع";
            if (up.Contains("PART")) return "جزئى";
            // Any unrecognised non-empty value falls back to the open-ended Arabic value accepted
            // above.
            return "غير محدد";   // قيمة SAFE — تجنب الخطأ 547
        }

        /// <summary>كود دولة العمل المعتمد في النظام (QA/SA/AE/KW/OM/BH/EG)،
        /// أو "" عند تعذر التحديد (يُطبَّق القانون الافتراضي للدولة المختارة).</summary>
        private static string NormalizeLawCountry(string v)
        {
            var up = (v ?? "").Trim().ToUpperInvariant();
            // Blank input or any value mentioning DEFAULT gives "", which leaves the choice of law
            // to the selected country.
            if (up.Length == 0 || up.Contains("DEFAULT")) return "";
            // A two-letter code in parentheses takes priority, so "Saudi Arabia (SA)" gives "SA".
            // Any two capital letters in parentheses are returned, even codes not in the list
            // below.
            var m = System.Text.RegularExpressions.Regex.Match(up, @"\(([A-Z]{2})\)");
            if (m.Success) return m.Groups[1].Value;
            // Country names are matched as substrings and codes only as the whole value, so "QA"
            // matches but "QAT" does not.
            if (up.Contains("QATAR") || up == "QA") return "QA";
            if (up.Contains("SAUDI") || up.Contains("KSA") || up == "SA") return "SA";
            if (up.Contains("EMIRAT") || up.Contains("UAE") || up == "AE") return "AE";
            if (up.Contains("KUWAIT") || up == "KW") return "KW";
            if (up.Contains("OMAN") || up == "OM") return "OM";
            if (up.Contains("BAHRAIN") || up == "BH") return "BH";
            if (up.Contains("EGYPT") || up == "EG") return "EG";
            return "";
        }

        /// <summary>فئة العامل المعتمدة في النظام (مفاتيح القائمة):
        /// Default / Expatriate / PrivateSaudi / PrivateNonSaudi / PrivateGCC /
        /// DomesticWorker / AgriculturePrivate / PartTime / Temporary / Seasonal /
        /// FlexibleHourly / Trainee. يقبل المفاتيح الداخلية، أسماء العرض (مع أو
        /// بدون حرف "—")، أو عبارات إنجليزية شائعة. يحتاط بـ Default لتفادي ثوابت الـ FK.</summary>
        private static string NormalizeWorkerCategory(string v)
        {
            var raw = (v ?? "").Trim();
            // Empty input gives "", while unrecognised non-empty input gives "Default" at the end.
            if (raw.Length == 0) return "";
            // مفاتيح داخلية مطابقة تمر مباشرة
            foreach (var key in new[] {
                "Default","Expatriate","PrivateSaudi","PrivateNonSaudi","PrivateGCC",
                "DomesticWorker","AgriculturePrivate","PartTime","Temporary",
                "Seasonal","FlexibleHourly","Trainee" })
                if (raw.Equals(key, StringComparison.OrdinalIgnoreCase)) return key;

            var up = raw.ToUpperInvariant();
            if (up.Contains("AGRICULT") || up.Contains("SHEPHERD")) return "AgriculturePrivate";
            if (up.Contains("DOMESTIC") || up.Contains("PERSONAL")) return "DomesticWorker";
            // Order decides overlaps. GCC is tested before SAUDI, so "Non-Saudi GCC" gives
            // PrivateGCC, and TEMPORARY before PART, so "Temporary part-time" gives Temporary.
            if (up.Contains("GCC")) return "PrivateGCC";
            if (up.Contains("TEMPORARY")) return "Temporary";
            if (up.Contains("SEASONAL")) return "Seasonal";
            if (up.Contains("PART")) return "PartTime";
            if (up.Contains("FLEX")) return "FlexibleHourly";
            if (up.Contains("TRAINEE")) return "Trainee";
            // NON is checked only once SAUDI is present, so "Private Non-Saudi" gives
            // PrivateNonSaudi and "Private Saudi" gives PrivateSaudi.
            if (up.Contains("SAUDI")) return up.Contains("NON") ? "PrivateNonSaudi" : "PrivateSaudi";
            if (up.Contains("EXPAT")) return "Expatriate";
            return "Default";
        }

        /// <summary>ينسخ عمود Remarks (العمود AA) من صفوف الإكسل الخام إلى كل ProcessedEmployee
        /// مطابق لذلك الصف. اقتصاص للقيمة تجنّباً لتجاوز الحد الأقصى (nvarchar(25)) عند الإدخال.
        /// Remarks يُخزَّن في employees، ويظهر في تقرير حالة العمال كـ "الملاحظة المقررة بالدولة".</summary>
        private static void CopyRemarks(List<Dictionary<string, string>> rawRows,
                                        List<ProcessedEmployee> result)
        {
            // Does nothing when either list is null or there are no processed employees.
            if (rawRows == null || result == null || result.Count == 0) return;
            for (int i = 0; i < result.Count; i++)
            {
                // Uses the employee's RowId when it has one. Otherwise it falls back to position
                // i, but only when both lists have the same length. For example, RowId 5 reads
                // rawRows[5].
                int ri = result[i].RowId is int r ? r
                       : (rawRows.Count == result.Count ? i : -1);
                // Index values outside rawRows, including the -1 fallback, are skipped, and that
                // employee's Remarks is left as it was.
                if (ri < 0 || ri >= rawRows.Count) continue;
                if (!rawRows[ri].TryGetValue("remarks", out var raw)) continue;
                // A blank or missing remark leaves any existing Remarks value unchanged rather
                // than clearing it.
                if (string.IsNullOrWhiteSpace(raw)) continue;
                raw = raw.Trim();
                // The value is trimmed, then cut to RemarksMaxLen without an ellipsis, unlike
                // Truncate.
                result[i].Remarks = raw.Length > RemarksMaxLen
                    ? raw.Substring(0, RemarksMaxLen)
                    : raw;
            }
        }

        /// <summary>هل هذا صف ملاحظات (تعليمات القالب) أو صفّ فارغ بالقسم 01؟
        /// هذه الصفوف ضمن نطاق الجدول (A6:AC207) وكانت تُعامَل كموظفين وهمِيين
        /// يرسب كلٌّ منهما عند الإدخال بسبب الاسم العربي الفارغ.</summary>
        private bool IsEmptyOrNoteRow(Row row, SharedStringTable sst,
                                      Dictionary<string, int> headerMap)
        {
            // Only the two name columns are read. If either column is missing from headerMap or
            // the row, that name counts as empty.
            var cells = BuildCellMap(row);
            string ar = "", en = "";
            if (headerMap.TryGetValue("full_name_ar", out var iAr) &&
                cells.TryGetValue(iAr, out var cAr))
                ar = GetCellValue(cAr, sst).Trim();
            if (headerMap.TryGetValue("full_name_en", out var iEn) &&
                cells.TryGetValue(iEn, out var cEn))
                en = GetCellValue(cEn, sst).Trim();

            // A row with neither an Arabic nor an English name is treated as empty.
            if (string.IsNullOrEmpty(ar) && string.IsNullOrEmpty(en)) return true;
            // Rows starting with the template's instruction word are treated as notes even when
            // the other name cell has text. The Arabic test is ordinal; the English test ignores
            // case.
            if (ar.StartsWith("اكتب", StringComparison.Ordinal)) return true;
            if (en.StartsWith("Write", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>مطابقة ذكية للرموز/القوائم مع القيم الموجودة في قاعدة البيانات.
        /// يبني خرائط تعريب (ar,en) للقيم الجديدة ويطبّع المتشابه بالمعنى.</summary>
        private async Task<Dictionary<string, Dictionary<string, string>>> BuildAiLookupMapsAsync(
            List<Row> rows, SharedStringTable sst, Dictionary<string, int> headerMap)
        {
            // The returned maps are keyed by column name, ignoring case. A column appears only
            // when at least one value was matched.
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            var aiCols = new[] { "department", "subsidiary", "job_title", "job_grade",
                                 "qualification", "nationality", "marital_status", "blood_type", "country", "city" };

            // All ten entries in aiCols have an entry here, so the ContainsKey check below
            // succeeds for each of them.
            var lookupTables = new Dictionary<string, string>
            {
                { "department", "departments" }, { "subsidiary", "subsidiaries" },
                { "job_title", "job_titles" }, { "job_grade", "job_grades" },
                { "qualification", "qualifications" }, { "nationality", "nationalities" },
                { "marital_status", "marital_status" }, { "blood_type", "blood_types" },
                { "country", "countries" }, { "city", "cities" }
            };

            foreach (var col in aiCols)
            {
                // Lookup columns absent from the sheet's header are skipped without any database
                // or translation call.
                if (!headerMap.ContainsKey(col)) continue;

                var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                int ci = headerMap[col];
                // Starts at index 1, so rows[0] is never collected. Values are gathered
                // case-insensitively, so "Sales" and "SALES" count once.
                for (int i = 1; i < rows.Count; i++)
                {
                    var cells = BuildCellMap(rows[i]);
                    if (cells.TryGetValue(ci, out var cell))
                    {
                        string val = GetCellValue(cell, sst).Trim();
                        if (!string.IsNullOrEmpty(val)) unique.Add(val);
                    }
                }
                // A column with no values triggers neither the database read nor any AI call.
                if (unique.Count == 0) continue;

                // أولاً: جلب القيم الموجودة في قاعدة البيانات
                var existing = new List<string>();
                if (lookupTables.ContainsKey(col))
                {
                    try
                    {
                        // Both names are collected, with the English one added only when it
                        // differs from the Arabic. A failed read leaves existing empty, which
                        // later skips matching.
                        var dt = DatabaseHelper.ExecuteQuery($"SELECT aname, ename FROM {lookupTables[col]}");
                        foreach (DataRow r in dt.Rows)
                        {
                            string a = r["aname"]?.ToString() ?? "";
                            string e = r["ename"]?.ToString() ?? "";
                            if (!string.IsNullOrEmpty(a)) existing.Add(a);
                            if (!string.IsNullOrEmpty(e) && e != a) existing.Add(e);
                        }
                    }
                    catch { }
                }

                // ثانياً: ترجمة ثنائية اللغة للقيم كلها (عربي فقط → ar+en)
                try
                {
                    // Translation runs even when the table is empty. Results are cached under
                    // "column:value", the key GetBilingual builds. A failure only leaves those
                    // entries out of the cache.
                    var bilingual = await EmployeeImportAI.TranslateLookupsBilingualAsync(col, unique.ToList());
                    foreach (var kv in bilingual)
                    {
                        _bilingualCache[col + ":" + kv.Key] = kv.Value;
                        if (!string.Equals(kv.Value.ar, kv.Value.en, StringComparison.Ordinal))
                            AppendLog($"  🌐 {col}: \"{kv.Key}\" → ar=\"{kv.Value.ar}\" / en=\"{kv.Value.en}\"");
                    }
                }
                catch (Exception) { }

                // Matching needs existing names, so a column whose table is empty or unreadable
                // gets translations only.
                if (existing.Count == 0) continue;

                // ثالثاً: مطابقة مع القيم الموجودة في قاعدة البيانات
                var matched = await EmployeeImportAI.MatchLookupsAsync(col, existing, unique.ToList());
                if (matched.Count > 0)
                {
                    result[col] = matched;
                    foreach (var kv in matched)
                        AppendLog($"  🔗 {col}: \"{kv.Key}\" ≈ \"{kv.Value}\"");
                }
            }

            return result;
        }

        /// <summary>استرجاع الثنائي (ar,en) للعمود المحدد — من الكاش أو القيمة نفسها للغتين.</summary>
        private (string ar, string en) GetBilingual(string lookupCol, string value)
        {
            // Blank values give an empty pair without touching the cache.
            if (string.IsNullOrWhiteSpace(value)) return ("", "");
            // This key format must stay the same as the one used when BuildAiLookupMapsAsync fills
            // _bilingualCache.
            var key = lookupCol + ":" + value;
            if (_bilingualCache.TryGetValue(key, out var hit)) return hit;
            bool isAr = value.Any(c => c >= 0x0600 && c <= 0x06FF);
            // On a cache miss the input value is returned as both the Arabic and the English name.
            return isAr ? (value, value) : (value, value);
        }

        /// <summary>تطبيق خريطة المطابقة: إرجاع القيمة المطابقة إن وُجدت، وإلا القيمة الأصلية.</summary>
        private string ApplyAiMatch(Dictionary<string, Dictionary<string, string>> aiMaps,
                                    string col, string value)
        {
            // A null map set or an empty value is returned unchanged.
            if (aiMaps == null || string.IsNullOrEmpty(value)) return value;
            // Values without a match in that column's map pass through unchanged, so unmatched
            // entries keep the spelling from the file.
            return (aiMaps.TryGetValue(col, out var map) &&
                    map.TryGetValue(value, out var canonical)) ? canonical : value;
        }
    }
}
