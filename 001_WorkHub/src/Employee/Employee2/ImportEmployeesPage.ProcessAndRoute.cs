/*
 * Imports employees from the first sheet of an Excel workbook into the employees table. Header
 * cells are mapped to canonical column names, and only names in TemplateColumns are kept. Rows are
 * then either sent to AI processing in batches of 8, with failed batches retried in batches of 3
 * and then one at a time, or written row by row on a direct path. A dedupe index of normalized
 * ee_no and name keys is loaded from the database before any row is read; it is used to skip
 * existing employees and, in VerifyImport, to check that every collected sheet row is now present.
 * The route methods write a row's extra columns onto its employees record with a single UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class ImportEmployeesPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// بيحلّل الشيت ويطبّعه، وكل الصفوف اللي الـ AI فشل فيها بتفضل متحطّة فى _failedRawBatches
        /// (من غير ما يكتبها)، وبعد ما كل الـ batches تخلص بتتعالج فى retry بـ batches أصغر.
        /// </summary>
        private async Task ProcessFileAsync(string path, bool useAi)
        {
            // BuildDedupeIndex has to run before the rows are read, because RawRowEmployeeExists
            // only consults _dedupeKeys. If the index were not loaded, rows that already exist in
            // the table would not be skipped.
            EnsureImportSchema();
            BuildDedupeIndex();
            // حجم الجدول وأعلى كود EMP- قبل الاستيراد، عشان الترقيم يكمل بعده
            try
            {
                // These queries only feed the log line. The empty catch below means a failing
                // query never stops the import. MAX compares emp_code as strings, so it follows
                // numeric order only while all codes have the same width.
                int _curCount = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM employees");
                string _curMax = DatabaseHelper.ExecuteScalar<string>(
                    "SELECT ISNULL(MAX(emp_code), N'-') FROM employees WHERE emp_code LIKE 'EMP-%'") ?? "-";
                // The "-" returned by ISNULL (or produced by the null fallback) is replaced with a
                // readable message in the current language.
                if (_curMax == "-") _curMax = _language == 0 ? "لا يوجد (سيبدأ من EMP-00001)" : "none (starts at EMP-00001)";
                AppendLog(_language == 0
                    ? $"🔢 الجدول حالياً: {_curCount} صف — أعلى كود: {_curMax} → وسيبدأ الترقيم بعده"
                    : $"🔢 Table now: {_curCount} rows — max code: {_curMax} → numbering continues after it");
            }
            catch { }

            // The second argument false opens the package read-only. The using declaration keeps
            // it open until the method returns, which covers every await below.
            using var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, false);
            var wb = doc.WorkbookPart ?? throw new Exception("Invalid Excel file");
            // Only the first sheet in workbook order is read; any other sheets are ignored.
            var sheet = wb.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().FirstOrDefault();
            if (sheet?.Id == null) throw new Exception("No sheet found");
            var wsPart = (DocumentFormat.OpenXml.Packaging.WorksheetPart)wb.GetPartById(sheet.Id!);
            // This is null when the workbook has no shared string table, and GetCellValue receives
            // it unchanged.
            var sharedStrings = wb.SharedStringTablePart?.SharedStringTable;
            var rows = wsPart.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>().ToList();
            // Row 0 is the header, so at least two rows are needed. Descendants<Row> only yields
            // rows that physically exist in the sheet XML.
            if (rows.Count < 2) { AppendLog(_language == 0 ? "⚠️ الملف فاضي" : "⚠️ File is empty"); return; }

            // قراءة الهيدر (مرتّب إلى العمود A..Z) مع تحويل أى اسم إنجليزى شائع لاسم العمود العربى
            var headerRow = rows[0];
            // This maps each canonical column name to its column key, case-insensitively. If two
            // headers map to the same name, the later column overwrites the earlier one.
            var allHeaders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var headerCells = BuildCellMap(headerRow);
            // These counters are filled by MapUserHeader through ref and are not read again in
            // this method.
            int unkInfo = 0, customCt = 0, ignoCt = 0, fallCt = 0;
            // Ordering by column key visits the header cells left to right, so a later duplicate
            // header wins deterministically.
            foreach (var kv in headerCells.OrderBy(k => k.Key))
            {
                string raw = GetCellValue(kv.Value, sharedStrings).Trim();
                if (string.IsNullOrEmpty(raw)) continue;
                string mapped = MapUserHeader(raw, ref unkInfo, ref customCt, ref ignoCt, ref fallCt);
                // A header is logged only when mapping actually changed it; an unchanged header
                // produces no log line.
                if (!string.Equals(mapped, raw, StringComparison.Ordinal))
                    AppendLog("   🔁 '" + Truncate(raw, 45) + "' → " + mapped);
                allHeaders[mapped] = kv.Key;
            }
            AppendLog(_language == 0
                ? $"📊 وُجدت {allHeaders.Count} أعمدة + {rows.Count - 1} صف موظف"
                : $"📊 Found {allHeaders.Count} columns + {rows.Count - 1} employee rows");

            // ============================================================
            // فحص توافق الشيت مع القالب الأصلى قبل أى معالجة:
            // الأعمدة اللى مش فى TemplateColumns بتتجاهل ويتكتب عنها فى اللوج
            var extraColsList = new List<string>();            // أعمدة موجودة فى الشيت بس مش فى القالب الأصلى
            // Everything downstream reads cells through headerMap. Columns left out of it are
            // therefore never read from any data row.
            var headerMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (var kv in allHeaders)
            {
                if (TemplateColumns.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))
                    headerMap[kv.Key] = kv.Value;
                else
                    extraColsList.Add(kv.Key);
            }

            if (extraColsList.Count > 0)
            {
                // At most 8 names are listed. For example, 11 extra columns print 8 names followed
                // by " … (+3)".
                string extraList = string.Join(", ", extraColsList.Take(8));
                if (extraColsList.Count > 8) extraList += $" … (+{extraColsList.Count - 8})";

                AppendLog(_language == 0
                    ? $"ℹ️ سيتم تجاهل {extraColsList.Count} عمود غير معروف (غير موجود بالقالب الأساسي): {extraList}"
                    : $"ℹ️ Ignoring {extraColsList.Count} unknown column(s) not in base template: {extraList}");

                UpdateStatus(_language == 0
                    ? "متابعة الاستيراد..."
                    : "Continuing import...", true);
            }
            // ============================================================

            // ============ المسار الجديد بـ AI ============
            int _aiSuccessCount = 0;
            if (useAi)
            {
                AppendLog(_language == 0
                    ? "🤖 AI: معالجة شاملة لكل الموظفين..."
                    : "🤖 AI: full-sheet processing...");
                
                // Rows are collected before any AI call so that the lookup pre-translation below
                // can see every value at once.
                var allRawRows = new List<Dictionary<string, string>>();
                for (int i = 1; i < rows.Count; i++)
                {
                    var row = rows[i];
                    // Blank and note rows are detected against headerMap, so only template columns
                    // count toward deciding whether a row is empty.
                    if (IsEmptyOrNoteRow(row, sharedStrings, headerMap)) continue;
                    var cells = BuildCellMap(row);
                    var dict = new Dictionary<string, string>();
                    foreach (var h in headerMap)
                    {
                        // A cell that is missing from the row leaves its key out of dict rather
                        // than storing an empty string. Later reads use GetValueOrDefault to cope
                        // with that.
                        if (cells.TryGetValue(h.Value, out var c))
                            dict[h.Key] = GetCellValue(c, sharedStrings).Trim();
                    }
                    // A row that has none of the template columns is dropped without being
                    // counted.
                    if (dict.Count == 0) continue;

                    // skip rows that already exist in DB
                    if (RawRowEmployeeExists(dict))
                    {
                        // The skip log shows the name in the UI language first and falls back to
                        // the other language.
                        _skippedRows++;
                        AppendLog(_language == 0
                            ? "   ⏭️ تخطّي (موجود مسبقاً): " + dict.GetValueOrDefault("full_name_ar", dict.GetValueOrDefault("full_name_en", ""))
                            : "   ⏭️ Skipped (already exists): " + dict.GetValueOrDefault("full_name_en", dict.GetValueOrDefault("full_name_ar", "")));
                        continue;
                    }

                    // البيانات الخام بتتجمع للـ AI وللمراجعة النهائية
                    allRawRows.Add(dict);
                    // The same dictionary object goes into both lists. The row_id key added later
                    // also appears in the verify copy, but VerifyImport reads only ee_no and the
                    // two names.
                    _verifyRows.Add(dict);
                }

                // قبل ما ننادى الـ AI بنترجم أسماء الكفيل/شركة التأمين مرة واحدة لكل الصفوف
                await PreTranslateLookupAsync("sponsor", allRawRows.Select(d => d.GetValueOrDefault("sponsor_code", "")));
                await PreTranslateLookupAsync("insurance company", allRawRows.Select(d => d.GetValueOrDefault("insurance", "")));

                // This flag makes sure the "continue without AI" question is asked at most once
                // per import.
                bool aiAsked = false;
                // Batches hold 8 rows. For example, 19 rows give i = 0, 8 and 16, so the batches
                // hold 8, 8 and 3 rows. The displayed total is (19 + 7) / 8 = 3.
                for (int i = 0; i < allRawRows.Count; i += 8)
                {
                    var batch = allRawRows.Skip(i).Take(8).ToList();
                    // reset row_id so the AI indexes this batch from 0 (not the whole sheet) and
                    // the results can be matched back to the right employee.
                    for (int k = 0; k < batch.Count; k++) batch[k]["row_id"] = k.ToString();
                    AppendLog(_language == 0
                        ? $"   ⏳ معالجة batch {(i / 8) + 1}/{((allRawRows.Count + 8 - 1) / 8)} ({batch.Count} موظف)..."
                        : $"   ⏳ Processing batch {(i / 8) + 1}/{((allRawRows.Count + 8 - 1) / 8)} ({batch.Count} employees)...");

                    // headers = كل أعمدة القالب بالترتيب الرسمى، مش الهيدرز اللى اتقرت من الشيت
                    var headersList = TemplateColumns.ToList();

                    // A null or empty result from the retry wrapper is treated as a failed batch.
                    List<ProcessedEmployee> batchResult = await ProcessBatchWithRetryAsync(headersList, batch);

                    if (batchResult != null && batchResult.Count > 0)
                    {
                        // CopyRemarks runs before ImportAcrossAllModulesAsync, so whatever it sets
                        // on batchResult is already there when the batch is written.
                        CopyRemarks(batch, batchResult);
                        AppendLog(_language == 0
                            ? $"   ✓ تم تنظيف {batchResult.Count} موظف"
                            : $"   ✓ Cleaned {batchResult.Count} employees");
                        await ImportAcrossAllModulesAsync(batch, batchResult);
                        // This counts the processed employees that came back from the AI, not
                        // confirmed database inserts.
                        _aiSuccessCount += batchResult.Count;
                    }
                    else
                    {
                        // AI فشل من أول batch — نوضّح السبب للمستخدم ونسأله يكمل ولا لأ
                        if (!aiAsked && _aiSuccessCount == 0)
                        {
                            aiAsked = true;
                            string why = string.IsNullOrEmpty(EmployeeImportAI.LastError)
                                ? (_language == 0 ? "سبب غير معروف" : "unknown reason")
                                : EmployeeImportAI.LastError;
                            var cont = MessageBox.Show(
                                _language == 0
                                    ? $"⚠️ خدمة الـ AI لا تعمل.\n\nالسبب المتوقّع:\n{why}\n\nأتكمل الاستيراد بالمعالجة المباشرة (بدون AI)؟"
                                    : $"⚠️ AI service is not working.\n\nLikely reason:\n{why}\n\nContinue the import with direct processing (without AI)?",
                                _language == 0 ? "الـ AI غير متاح" : "AI unavailable",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            // The exception leaves ProcessFileAsync, so FixManagersByEeNo and
                            // VerifyImport do not run. Because no batch has succeeded at this
                            // point, no AI batch has been imported yet.
                            if (cont != MessageBoxResult.Yes)
                            {
                                // المستخدم مش عايز يكمل بدون AI - نوقف الاستيراد بدل ما نستكمل من غير AI
                                throw new Exception(_language == 0
                                    ? "تم إيقاف الاستيراد بناءً على طلبك (الـ AI غير متاح)"
                                    : "Import cancelled by user (AI unavailable)");
                            }
                            // User consented — disable AI for the rest of the import and fall through
                            // to the direct-processing path below.
                            useAi = false;
                            // The current batch is not added to _failedRawBatches. If that list is
                            // empty, the retry block is skipped and the direct path below re-reads
                            // every row from the sheet.
                            break;
                        }
                        AppendLog(_language == 0
                            ? "   ⚠️ فشل الـ batch — سيتم استخدام المعالجة المباشرة"
                            : "   ⚠️ Batch failed — will use direct processing");
                        // الـ batch بيتجمّع فى _failedRawBatches وبيتعالج بعد اللوب بـ batches أصغر
                        _failedRawBatches.AddRange(batch);
                    }
                }
            }
            // ============ نهاية مسار الـ AI ============

            // retry للموظفين اللى الـ batches بتاعتهم فشلت: batches أصغر (3)، ولو الـ batch فشل
            // بنحاول كل موظف لوحده.
            if (_failedRawBatches.Count > 0)
            {
                AppendLog(_language == 0
                    ? $"🔄 إعادة معالجة {_failedRawBatches.Count} موظف فشلوا فى الـ AI batch (محاولة batches أصغر)..."
                    : $"🔄 Retrying {_failedRawBatches.Count} failed employees with smaller batches...");
                var headersList = TemplateColumns.ToList();
                int retrySuccess = 0;
                // The retry batches hold 3 rows. For example, 7 queued rows are retried as 3, 3
                // and 1.
                for (int i = 0; i < _failedRawBatches.Count; i += 3)
                {
                    var batch = _failedRawBatches.Skip(i).Take(3).ToList();
                    for (int k = 0; k < batch.Count; k++) batch[k]["row_id"] = k.ToString();
                    // This calls EmployeeImportAI directly, without the wrapper's retry loop. Each
                    // attempt here is a single call.
                    var batchResult = await EmployeeImportAI.ProcessEmployeesBatchAsync(headersList, batch);
                    if (batchResult != null && batchResult.Count > 0)
                    {
                        CopyRemarks(batch, batchResult);
                        await ImportAcrossAllModulesAsync(batch, batchResult);
                        retrySuccess += batchResult.Count;
                    }
                    else
                    {
                        // batch صغير لسه فاشل - نحاول كل موظف لوحده
                        foreach (var d in batch)
                        {
                            // A batch of one always indexes its only row as 0.
                            d["row_id"] = "0";
                            var single = new List<Dictionary<string, string>> { d };
                            var sr = await EmployeeImportAI.ProcessEmployeesBatchAsync(headersList, single);
                            if (sr != null && sr.Count > 0)
                            {
                                CopyRemarks(single, sr);
                                await ImportAcrossAllModulesAsync(single, sr);
                                retrySuccess += sr.Count;
                            }
                        }
                    }
                }
                AppendLog(_language == 0
                    ? $"   ✓ تم استعادة {retrySuccess} من {_failedRawBatches.Count}"
                    : $"   ✓ Recovered {retrySuccess} of {_failedRawBatches.Count}");
                // For example, 10 queued rows with 7 recovered leave 3, which are added to
                // _errors. A non-positive difference adds nothing.
                int permFail = _failedRawBatches.Count - retrySuccess;
                if (permFail > 0)
                {
                    AppendLog(_language == 0
                        ? $"⚠️ {permFail} موظف لم يتمكن الـ AI من معالجتهم — يرجى المراجعة اليدوية"
                        : $"⚠️ {permFail} employees could not be processed by AI — manual review needed");
                    _errors += permFail;
                }
            }

            // لو بعد كل المحاولات مفيش AI أبداً، نكمل بالمعالجة المباشرة
            if (_aiSuccessCount == 0 && _failedRawBatches.Count == 0)
            {
                AppendLog(_language == 0
                    ? "⚠️ AI غير متاح — استخدام المعالجة المباشرة"
                    : "⚠️ AI unavailable — using direct processing");

                // The lookup maps stay null on this path and are passed to ProcessRowAsync as
                // null.
                Dictionary<string, Dictionary<string, string>> aiLookupMaps = null;
                ShowProgress(true);
                int totalRowsForAi = rows.Count - 1;
                for (int i = 1; i < rows.Count; i++)
                {
                    // On i = 1, 11, 21 and so on, the progress bar is updated and the method
                    // yields at Background priority so the UI can repaint during a long import.
                    if ((i % 10) == 1)
                    {
                        SetProgress(i - 1, totalRowsForAi);
                        await Dispatcher.Yield(DispatcherPriority.Background);
                    }
                    var row = rows[i];
                    // The row is rebuilt as a dictionary the same way as in the AI path. It is
                    // used for the duplicate check, for the final verification and for routing the
                    // extra columns.
                    if (IsEmptyOrNoteRow(row, sharedStrings, headerMap)) continue;
                    // skip rows that already exist in DB
                    var _chk = new Dictionary<string, string>();
                    var _chkCells = BuildCellMap(row);
                    foreach (var h in headerMap)
                    {
                        if (_chkCells.TryGetValue(h.Value, out var _c))
                            _chk[h.Key] = GetCellValue(_c, sharedStrings).Trim();
                    }
                    if (RawRowEmployeeExists(_chk))
                    {
                        _skippedRows++;
                        AppendLog(_language == 0 ? "   ⏭️ تخطّي (موجود مسبقاً)" : "   ⏭️ Skipped (already exists)");
                        continue;
                    }
                    _verifyRows.Add(_chk);
                    // _totalRows counts only rows that passed the empty and duplicate checks.
                    _totalRows++;
                    try
                    {
                        // The row number is i + 1, so rows[1], the first data row, is reported as
                        // row 2.
                        var empCode = await ProcessRowAsync(row, sharedStrings, headerMap, i + 1, useAi, aiLookupMaps);
                        if (!string.IsNullOrEmpty(empCode))
                        {
                            // Routing happens only when a code came back. An empty code counts
                            // neither as imported nor as an error.
                            _importedRows++;
                            RouteRowModules(empCode, _chk);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is counted and logged, and the loop continues with the
                        // next row.
                        _errors++;
                        AppendLog($"❌ Row {i + 1}: {ex.Message}");
                    }
                    // Stats refresh on every fifth counted row, so skipped rows do not trigger a
                    // refresh.
                    if (_totalRows % 5 == 0) UpdateStats();
                }
                SetProgress(totalRowsForAi, totalRowsForAi);
            }
            // These run after either path. They do not run after the early return for an empty
            // file or after the cancellation exception.
            FixManagersByEeNo();
            VerifyImport();
        }

        /// <summary>
        /// مراجعة نهائية بعد الاستيراد: بتعرض عدد الموظفين فى الجدول وأقل/أعلى كود، وبتتأكد إن كل
        /// صف من الشيت موجود (بنفس منطق منع التكرار) - ولو لأ بتعرض الصفوف الناقصة فى اللوج
        /// عشان المستخدم يعرف الصفوف اللى فاتته.
        /// </summary>
        private void VerifyImport()
        {
            try
            {
                // MIN and MAX here span every emp_code, not only codes in the EMP- format. A
                // failure anywhere in this check is swallowed, so verification never affects the
                // import result.
                int total = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM employees");
                string minCode = DatabaseHelper.ExecuteScalar<string>("SELECT MIN(emp_code) FROM employees") ?? "-";
                string maxCode = DatabaseHelper.ExecuteScalar<string>("SELECT MAX(emp_code) FROM employees") ?? "-";
                AppendLog(_language == 0
                    ? $"\n🔍 مراجعة نهائية: الجدول فيه {total} موظف ({minCode} → {maxCode})"
                    : $"\n🔍 Final check: table has {total} employees ({minCode} → {maxCode})");

                var missing = new List<string>();
                foreach (var d in _verifyRows)
                {
                    string ee = d.GetValueOrDefault("ee_no", "");
                    string nameAr = d.GetValueOrDefault("full_name_ar", "");
                    string nameEn = d.GetValueOrDefault("full_name_en", "");
                    // A row with no ee_no and no names cannot be matched by DedupeHit, so it is
                    // left out of the check.
                    if (string.IsNullOrWhiteSpace(ee) && string.IsNullOrWhiteSpace(nameAr) && string.IsNullOrWhiteSpace(nameEn)) continue;
                    // This uses the same matching as the pre-import skip. A missing row is listed
                    // by its English name, falling back to the Arabic name, which can be empty
                    // when the row had only an ee_no.
                    if (!DedupeHit(ee, nameAr, nameEn)) missing.Add(string.IsNullOrWhiteSpace(nameEn) ? nameAr : nameEn);
                }
                if (missing.Count == 0)
                    AppendLog(_language == 0 ? "   ✓ كل صفوف الشيت موجودة فى الجدول" : "   ✓ Every sheet row is in the table");
                else
                {
                    AppendLog(_language == 0
                        ? $"   ❌ {missing.Count} صف من الشيت غير موجودين فى الجدول:"
                        : $"   ❌ {missing.Count} sheet row(s) NOT in the table:");
                    foreach (var m in missing) AppendLog("      • " + m);
                }
            }
            catch (Exception) { }
        }

        // ===== Deduplication index (fixes Arabic-alef duplicate inserts) =====

        private static string NormKey(string s)
        {
            // Blank input yields "", which callers treat as "no key". For example, "  ali   hassan
            // " becomes "ALI HASSAN", and Arabic "فاطمة" and "فاطمه" fold to the same key.
            if (string.IsNullOrWhiteSpace(s)) return "";
            s = s.Trim().ToUpperInvariant();
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            // Arabic alef / teh-marbuta / alef-maksura / tatweel folding
            s = s.Replace("أ", "ا").Replace("إ", "ا").Replace("آ", "ا")
                 .Replace("ة", "ه").Replace("ى", "ي").Replace("ـ", "");
            // The loop collapses runs of spaces of any length. Tabs and other whitespace inside
            // the string are left as they are.
            return s;
        }

        /// <summary>
        /// The index is cleared first, so every import rebuilds it from the current table. If the
        /// query fails, the index stays empty and no row is treated as a duplicate.
        /// </summary>
        private void BuildDedupeIndex()
        {
            _dedupeKeys.Clear();
            try
            {
                // A database NULL converts to "", so NormKey returns "" and no key is registered
                // for it.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT ee_no, full_name_ar, full_name_en FROM employees").Rows)
                    RegisterDedupeKeys(r["ee_no"]?.ToString(), r["full_name_ar"]?.ToString(), r["full_name_en"]?.ToString());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The prefixes E|, A| and N| keep the three key spaces apart, so an ee_no that happens to
        /// equal a name cannot produce a false match.
        /// </summary>
        private void RegisterDedupeKeys(string ee, string nameAr, string nameEn)
        {
            string k;
            if ((k = NormKey(ee)) != "") _dedupeKeys.Add("E|" + k);
            if ((k = NormKey(nameAr)) != "") _dedupeKeys.Add("A|" + k);
            if ((k = NormKey(nameEn)) != "") _dedupeKeys.Add("N|" + k);
        }

        private bool DedupeHit(string ee, string nameAr, string nameEn)
        {
            string k;
            // When ee_no is present, it alone decides the result. A new ee_no paired with an
            // existing name is therefore not a duplicate, and names are consulted only when ee_no
            // is blank.
            if ((k = NormKey(ee)) != "") return _dedupeKeys.Contains("E|" + k);
            var nar = NormKey(nameAr); if (nar != "" && _dedupeKeys.Contains("A|" + nar)) return true;
            var nen = NormKey(nameEn); if (nen != "" && _dedupeKeys.Contains("N|" + nen)) return true;
            return false;
        }

        // Raw row (column name -> value) duplicate check used BEFORE AI normalization.
        private bool RawRowEmployeeExists(Dictionary<string, string> dict)
        {
            // A missing key or a null value becomes "" before the lookup.
            string ee = dict.TryGetValue("ee_no", out var v1) ? (v1 ?? "") : "";
            string nameAr = dict.TryGetValue("full_name_ar", out var v2) ? (v2 ?? "") : "";
            string nameEn = dict.TryGetValue("full_name_en", out var v3) ? (v3 ?? "") : "";
            return DedupeHit(ee, nameAr, nameEn);
        }

        // ===== Extra-columns routing across modules =====

        /// <summary>
        /// Routes an employee's extra Excel columns (labor law, worker category, gross salary,
        /// work location, ticket entitlement, leave info, and old increments) to where they are stored.
        /// </summary>
        private void RouteRowModules(string empCode, Dictionary<string, string> d)
        {
            // Nothing is routed without an emp_code or data.
            if (string.IsNullOrEmpty(empCode) || d == null || d.Count == 0) return;
            // A single try wraps all three steps, so an exception in one step skips the remaining
            // steps for this employee and is swallowed.
            try
            {
                RouteEmployeeExtraFields(empCode, d);   // labor_law / worker_category / original_gross_salary / work_location_id / ticket_entitlement
                RouteLeaveInfo(empCode, d);
                RouteImportedIncrements(empCode, d);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Post-pass over the collected _routeRows: resolves each row's emp_code and routes its
        /// extra columns.
        /// </summary>
        private void RouteExtraColumns()
        {
            // For each row, the code is looked up in the database through ResolveEmpCode. The
            // per-row try lets one failing row leave the others unaffected.
            if (_routeRows.Count == 0) return;
            AppendLog(_language == 0
                ? $"🔀 توجيه البيانات الإضافية لـ {_routeRows.Count} موظف (إجازات/زيادات/حقول)..."
                : $"🔀 Routing extra columns for {_routeRows.Count} employees...");
            foreach (var d in _routeRows)
            {
                try
                {
                    string empCode = ResolveEmpCode(d);
                    if (string.IsNullOrEmpty(empCode)) continue;
                    RouteEmployeeExtraFields(empCode, d);
                    RouteLeaveInfo(empCode, d);
                    RouteImportedIncrements(empCode, d);
                }
                catch (Exception) { }
            }
        }

        /// <summary>Reads a dict value trimmed, "" if missing.</summary>
        private static string GV(Dictionary<string, string> d, string k) => d.TryGetValue(k, out var v) ? (v ?? "").Trim() : "";

        /// <summary>Parses a number, tolerating thousand separators and blanks (invariant culture).</summary>
        private decimal DecV(string v)
        {
            // Commas are removed before parsing, so "1,250.50" becomes 1250.50 and "12,5" becomes
            // 125. Blank or unparseable input yields 0.
            v = (v ?? "").Replace(",", "").Trim();
            return decimal.TryParse(v, System.Globalization.NumberStyles.Any, _inv, out var d) ? d : 0m;
        }

        /// <summary>Parses an integer (returns null if not a valid whole number).</summary>
        private static int? IntN(string v)
        {
            v = (v ?? "").Trim();
            // int.TryParse uses the current culture and rejects fractions, so "12.0" yields null.
            return int.TryParse(v, out var i) ? i : (int?)null;
        }

        /// <summary>
        /// Returns a quoted SQL date literal or the text NULL. DateSql is tried first. If it fails
        /// and the value is numeric, it is read as an Excel serial date and formatted as
        /// yyyy-MM-dd.
        /// </summary>
        private static string DateSqlOrNull(string v)
        {
            v = (v ?? "").Trim();
            if (v == "") return "NULL";
            var iso = DateSql(v);
            if (iso != "NULL") return iso;
            if (double.TryParse(v, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var n))
                try { return "'" + DateTime.FromOADate(n).ToString("yyyy-MM-dd") + "'"; } catch { }
            return "NULL";
        }

        /// <summary>Looks up the generated emp_code for a dict row (ee_no first, then name), newest row first.</summary>
        private string ResolveEmpCode(Dictionary<string, string> d)
        {
            try
            {
                string ee = GV(d, "ee_no");
                if (!string.IsNullOrEmpty(ee))
                {
                    // ORDER BY Id DESC picks the most recently inserted employee when several rows
                    // share an ee_no.
                    string c = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 emp_code FROM employees WHERE ee_no = N'" + DatabaseHelper.SafeString(ee) + "' ORDER BY Id DESC");
                    if (!string.IsNullOrEmpty(c)) return c;
                }
                string nameAr = GV(d, "full_name_ar");
                string nameEn = GV(d, "full_name_en");
                var nmParts = new List<string>();
                // The name conditions are joined with OR, so a match on either the Arabic or the
                // English name is accepted.
                if (!string.IsNullOrEmpty(nameAr)) nmParts.Add("full_name_ar = N'" + DatabaseHelper.SafeString(nameAr) + "'");
                if (!string.IsNullOrEmpty(nameEn)) nmParts.Add("full_name_en = N'" + DatabaseHelper.SafeString(nameEn) + "'");
                if (nmParts.Count > 0)
                {
                    string c = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 emp_code FROM employees WHERE " + string.Join(" OR ", nmParts) + " ORDER BY Id DESC");
                    if (!string.IsNullOrEmpty(c)) return c;
                }
            }
            catch { }
            // Returns "" both when no match is found and when a query throws.
            return "";
        }

        /// <summary>
        /// Sets the employee's own scalar extra fields on the main row (there are no dedicated tables
        /// for these, so they live directly on the employees row): applicable_labor_law, its derived
        /// law_country, worker_category, employment/accommodation fields, original_gross_salary,
        /// work_location_id, and ticket_entitlement.
        /// </summary>
        private void RouteEmployeeExtraFields(string empCode, Dictionary<string, string> d)
        {
            // Each field adds a SET clause only when it has a usable value, so blank cells leave
            // the existing column values untouched.
            string law = GV(d, "applicable_labor_law");
            string wc = GV(d, "worker_category");
            decimal gross = DecV(GV(d, "original_gross_salary"));
            var sets = new List<string>();

            if (!string.IsNullOrEmpty(law))
            {
                sets.Add("labor_law = N'" + DatabaseHelper.SafeString(law) + "'");
                // law_country is set only when NormalizeLawCountry recognizes the law; labor_law
                // is still stored when it does not.
                string cntry = NormalizeLawCountry(law);
                if (!string.IsNullOrEmpty(cntry)) sets.Add("law_country = N'" + cntry + "'");
            }
            if (!string.IsNullOrEmpty(wc))
            {
                sets.Add("worker_category = N'" + DatabaseHelper.SafeString(NormalizeWorkerCategory(wc)) + "'");
            }

            // ===== employment type & accommodation type/location =====
            string emp = EmployeeHousing.NormalizeEmploymentType(GV(d, "employment_type"));
            if (emp != "") sets.Add("employment_type = N'" + emp + "'");
            string acc = EmployeeHousing.NormalizeAccommodationType(GV(d, "accommodation_type"));
            if (acc != "") sets.Add("accommodation_type = N'" + acc + "'");
            string loc = EmployeeHousing.CleanLocation(GV(d, "accommodation_location"));
            if (loc != "") sets.Add("accommodation_location = N'" + DatabaseHelper.SafeString(loc) + "'");

            // A gross salary of zero, or one that cannot be parsed (DecV returns 0), leaves
            // original_gross_salary unchanged.
            if (gross > 0m) sets.Add("original_gross_salary = " + gross.ToString(_inv));

            // Work location column: try to link it to a project site. If it doesn't resolve to a
            // site, leave work_location_id as it is.
            string wl = GV(d, "work_location");
            if (!string.IsNullOrEmpty(wl))
            {
                var siteId = ResolveProjectSite(wl);
                if (siteId.HasValue) sets.Add($"work_location_id = {siteId.Value}");
            }

            // Ticket entitlement: normalize common spellings.
            var tk = GV(d, "ticket_entitlement").Trim().ToLowerInvariant();
            if (tk.Length > 0)
            {
                // Only 1, yes, y, true and نعم count as entitled. Any other non-blank value, such
                // as "no" or "2", sets 0.
                bool ticketOn = tk == "1" || tk == "yes" || tk == "y" || tk == "true" || tk == "نعم";
                sets.Add($"ticket_entitlement = {(ticketOn ? 1 : 0)}");
            }

            // With no SET clauses, neither the UPDATE nor PushFullRow runs.
            if (sets.Count == 0) return;
            // All collected fields are written in a single UPDATE matched by emp_code.
            DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET {string.Join(", ", sets)} WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");
            PushFullRow("employees", "emp_code = N'" + DatabaseHelper.SafeString(empCode) + "'", "emp_code", empCode, false);
        }
    }
}
