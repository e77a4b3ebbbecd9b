/*
 * Imports sales-rep clients from an Excel workbook into rep_clients. It also writes a matching
 * blank template. A user on an allowed plan selects an .xlsx file, and BtnImport_Click resets the
 * shared run counters and hands the file to ProcessFile. ProcessFile maps header names to column
 * indexes and loads the active reps once through BuildRepMaps. It then sends each data row that is
 * not blank or a hint through ProcessRow. ProcessRow finds the rep by employee code, then by exact
 * full name. It resolves or creates the territory, then updates a live client with the same rep
 * and name or inserts a new one with a generated CLI- code. Each write is reported to SyncService
 * when one exists.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
namespace Work_Hub.salesreps.salesreps2;
/// <summary>
///     استيراد عملاء المندوب (rep_clients) عبر Excel — Business فما فوق
///     الربط بالمندوب: rep_code (الموظف) أولاً، ثم الاسم الكامل كبديل.
///     المناطق: تكويد تلقائي للناقصة. الأكواد: توليد تلقائي (CLI-).
/// </summary>
public partial class ImportRepClientsPage : UserControl, IThemeable
{
	/// <summary>
	/// Header names for template row 1. Columns are looked up by these names case-insensitively, so
	/// an uploaded file may order or omit columns freely. The sample and hint rows in
	/// CreateTemplateFile hold exactly twelve values in this same order.
	/// </summary>
	private static readonly string[] TemplateColumns = new string[12]
	{
		"rep_code", "rep_name", "client_name_ar", "client_name_en", "phone", "address", "territory", "latitude", "longitude", "priority",
		"client_status", "notes"
	};

	/// <summary>
	/// 0 selects Arabic text and right-to-left layout; any other value selects English.
	/// </summary>
	private int _language;

	private bool _isDarkMode;

	/// <summary>
	/// Set only by BtnSelectFile_Click. BtnImport_Click still checks that the file exists, because
	/// it may have moved since it was picked.
	/// </summary>
	private string _filePath = "";

	/// <summary>
	/// Stays null when App.dbConns is empty or construction throws. Every tracking call checks for
	/// null, so the import still writes to the database without sync.
	/// </summary>
	private SyncService _syncService;

	/// <summary>
	/// Run counters, zeroed at the start of each import. Every counted row ends in either
	/// _importedRows or _errors, so those two add up to _totalRows.
	/// </summary>
	private int _totalRows;

	private int _importedRows;

	/// <summary>
	/// Rows whose rep was found. This can exceed _importedRows, because a row that fails after the
	/// rep match still counted here.
	/// </summary>
	private int _matched;

	private int _errors;
	/// <summary>
	/// Returns true for Business, Professional, Enterprise and Corporate, and false for every other
	/// plan.
	/// </summary>
	private static bool IsImportAllowed()
	{
		if (App.SubscriptionPlan != SubscriptionPlan.Business && App.SubscriptionPlan != SubscriptionPlan.Professional && App.SubscriptionPlan != SubscriptionPlan.Enterprise)
		{
			return App.SubscriptionPlan == SubscriptionPlan.Corporate;
		}
		return true;
	}

	/// <summary>
	/// Disables all three action buttons and reports the plan problem in the log, the status bar
	/// and a message box.
	/// </summary>
	private void CheckPlanAccess()
	{
		if (!IsImportAllowed())
		{
			btnDownloadTemplate.IsEnabled = false;
			btnSelectFile.IsEnabled = false;
			btnImport.IsEnabled = false;
			string text = ((_language == 0) ? $"🔒 ميزة استيراد عملاء المندوب متاحة فقط لباقة Business فما فوق.\nباقتك الحالية: {App.SubscriptionPlan}" : $"🔒 Rep Clients Import requires Business plan and above.\nYour plan: {App.SubscriptionPlan}");
			AppendLog(text);
			UpdateStatus((_language == 0) ? "🔒 Business+ مطلوبة" : "🔒 Business+ required", ok: false);
			// The message box is queued at Background priority, so it opens after the constructor
			// and pending layout finish. Any exception from showing it is dropped.
			base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
			{
				try
				{
					msgs.Show(text, (_language == 0) ? "ترقية مطلوبة" : "Upgrade Required");
				}
				catch
				{
				}
			});
		}
	}

	public ImportRepClientsPage()
	{
		InitializeComponent();
		// Without add rights on salesreps the page is denied, and the constructor returns before
		// language, theme or sync are set up.
		if (!PermissionGate.CanAdd("salesreps"))
		{
			PermissionGate.DenyAndClose(this);
			return;
		}
		base.Loaded += delegate
		{
			PermissionGate.ApplyToButtons(this, "salesreps");
		};
		_language = App.Language;
		_isDarkMode = App.IsDarkMode;
		try
		{
			// A SyncService is built only when a connection string exists, and a failure here
			// leaves _syncService null.
			if (!string.IsNullOrEmpty(App.dbConns))
			{
				_syncService = new SyncService(App.dbConns);
			}
		}
		catch
		{
		}
		ApplyLanguage();
		ApplyTheme(_isDarkMode);
		// Runs after ApplyLanguage so its locked status text replaces the "Ready" text that
		// ApplyLanguage sets.
		CheckPlanAccess();
	}

	private void BtnDownloadTemplate_Click(object s, RoutedEventArgs e)
	{
		try
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
			saveFileDialog.FileName = "WorkHub_RepClients_Template.xlsx";
			saveFileDialog.Title = ((_language == 0) ? "حفظ القالب" : "Save Template");
			SaveFileDialog saveFileDialog2 = saveFileDialog;
			// ShowDialog returns bool?; both null and false are treated as a cancel.
			if (!saveFileDialog2.ShowDialog().GetValueOrDefault())
			{
				return;
			}
			CreateTemplateFile(saveFileDialog2.FileName);
			UpdateStatus("✅", ok: true);
			AppendLog((_language == 0) ? "📋 افتح القالب واملأه ثم ارفعه." : "📋 Open, fill, then upload.");
		}
		catch (Exception ex)
		{
			UpdateStatus(ex.Message, ok: false);
		}
	}

	private void BtnSelectFile_Click(object s, RoutedEventArgs e)
	{
		try
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
			OpenFileDialog openFileDialog2 = openFileDialog;
			if (!openFileDialog2.ShowDialog().GetValueOrDefault())
			{
				return;
			}
			_filePath = openFileDialog2.FileName;
			lblSelectedFile.Text = Path.GetFileName(_filePath);
			// The import button becomes usable only once a file has been chosen.
			btnImport.IsEnabled = true;
			UpdateStatus("✅", ok: true);
			AppendLog("📁 " + _filePath);
		}
		catch (Exception ex)
		{
			UpdateStatus(ex.Message, ok: false);
		}
	}

	private void BtnImport_Click(object s, RoutedEventArgs e)
	{
		// The plan is checked again here, not only through the disabled buttons.
		if (!IsImportAllowed())
		{
			return;
		}
		if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
		{
			UpdateStatus((_language == 0) ? "اختر ملف" : "Select file", ok: false);
			return;
		}
		try
		{
			// Buttons stay disabled for the whole run, and the finally block turns them back on
			// whether the run succeeds or throws.
			btnImport.IsEnabled = false;
			btnSelectFile.IsEnabled = false;
			btnDownloadTemplate.IsEnabled = false;
			// The chained assignment zeroes all four counters in one statement.
			_totalRows = (_importedRows = (_matched = (_errors = 0)));
			txtLog.Text = "";
			AppendLog((_language == 0) ? "🚀 بدء الاستيراد..." : "🚀 Starting...");
			// The file is processed on the calling thread before the summary line and final stats
			// are written.
			ProcessFile(_filePath);
			AppendLog((_language == 0) ? $"\n🏁 تم: {_importedRows}/{_totalRows} | ربط بمندوب: {_matched} | أخطاء: {_errors}" : $"\n🏁 Done: {_importedRows}/{_totalRows} | matched: {_matched} | errors: {_errors}");
			UpdateStats();
			UpdateStatus((_language == 0) ? $"✅ {_importedRows} عميل" : $"✅ {_importedRows} clients", ok: true);
		}
		catch (Exception ex)
		{
			AppendLog("❌ " + ex.Message);
			UpdateStatus(ex.Message, ok: false);
		}
		finally
		{
			btnImport.IsEnabled = true;
			btnSelectFile.IsEnabled = true;
			btnDownloadTemplate.IsEnabled = true;
		}
	}

	/// <summary>
	/// Writes a single-sheet workbook named RepClients with three rows: headers, one sample client,
	/// and Arabic hints. All cells are plain string cells, so the file has no shared-string table.
	/// When this template is re-imported, the hint row is skipped because its rep_name starts with
	/// "اسم". The sample row is processed like any other row and fails unless a rep matches.
	/// </summary>
	private void CreateTemplateFile(string path)
	{
		using SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
		WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
		workbookPart.Workbook = new Workbook();
		WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
		SheetData sheetData = new SheetData();
		worksheetPart.Worksheet = new Worksheet(new OpenXmlElement[1] { sheetData });
		Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
		OpenXmlElement[] content = new Sheet[1]
		{
			new Sheet
			{
				// The relationship id ties the sheet entry in the workbook to the worksheet part
				// that holds the data.
				Id = workbookPart.GetIdOfPart(worksheetPart),
				SheetId = 1u,
				Name = "RepClients"
			}
		};
		sheets.Append(content);
		Row row = new Row
		{
			RowIndex = 1u
		};
		string[] templateColumns = TemplateColumns;
		foreach (string value in templateColumns)
		{
			row.Append(new OpenXmlElement[1]
			{
				new Cell
				{
					CellValue = new CellValue(value),
					DataType = CellValues.String
				}
			});
		}
		sheetData.Append(new OpenXmlElement[1] { row });
		Row row2 = new Row
		{
			RowIndex = 2u
		};
		string[] sampleValues = new string[12]
		{
			"EMP-0001", "أحمد محمد علي", "محل العميل الأول", "First Client Store", "0509999999", "شارع الملك فهد، الرياض", "الرياض", "24.7136", "46.6753", "High",
			"Active", ""
		};
		foreach (string value in sampleValues)
		{
			row2.Append(new OpenXmlElement[1]
			{
				new Cell
				{
					CellValue = new CellValue(value),
					DataType = CellValues.String
				}
			});
		}
		sheetData.Append(new OpenXmlElement[1] { row2 });
		Row row3 = new Row
		{
			RowIndex = 3u
		};
		string[] hints = new string[12]
		{
			"كود المندوب (الموظف) — الأفضل، يُطابق مباشرة",
			"اسم المندوب الكامل — يُستخدم لو الكود فاضي (مطابقة مضبوطة)",
			"اسم العميل بالعربي (إجباري أو الإنجليزي)",
			"اسم العميل بالإنجليزي (اختياري)",
			"الهاتف (اختياري — يُزال منه + والمسافات)",
			"العنوان (اختياري — غير UTF-8 يُنشف)",
			"اسم المنطقة (سيُكوّد تلقائياً)",
			"إحداثيات GPS (اختيارية)",
			"إحداثيات GPS",
			"High / Normal / Low",
			"Active / Inactive",
			"ملاحظات اختيارية"
		};
		foreach (string hint in hints)
		{
			row3.Append(new OpenXmlElement[1]
			{
				new Cell
				{
					CellValue = new CellValue(hint),
					DataType = CellValues.String
				}
			});
		}
		sheetData.Append(new OpenXmlElement[1] { row3 });
		workbookPart.Workbook.Save();
	}

	/// <summary>
	/// Only the first sheet listed in the workbook is read.
	/// </summary>
	private void ProcessFile(string path)
	{
		using SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(path, isEditable: false);
		WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
		if (workbookPart == null)
		{
			throw new Exception("Invalid Excel");
		}
		Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault();
		if (sheet?.Id == null)
		{
			throw new Exception("No sheet");
		}
		WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
		// Null when the workbook has no shared strings; GetCellValue then returns the raw cell
		// text.
		SharedStringTable sst = workbookPart.SharedStringTablePart?.SharedStringTable;
		List<Row> rows = worksheetPart.Worksheet.Descendants<Row>().ToList();
		// A sheet holding only a header, or nothing, logs a warning and leaves every counter at
		// zero.
		if (rows.Count < 2)
		{
			AppendLog("⚠️ Empty");
			return;
		}
		Row row = rows[0];
		Dictionary<string, int> hdrMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		// Maps trimmed header text to a 0-based column index. Blank headers are ignored, and on a
		// duplicate header the first column wins.
		foreach (var (index, headerCell) in BuildCellMap(row))
		{
			string header = GetCellValue(headerCell, sst).Trim();
			if (!string.IsNullOrEmpty(header) && !hdrMap.ContainsKey(header))
			{
				hdrMap[header] = index;
			}
		}
		// Reps are loaded once per file rather than once per row.
		var (nameToCode, repCodes) = BuildRepMaps();
		// Row 0 is the header. The logged "Row i + 1" equals the Excel row number only when the
		// sheet has no missing rows in between.
		for (int i = 1; i < rows.Count; i++)
		{
			if (IsEmptyOrNote(rows[i], sst, hdrMap))
			{
				continue;
			}
			// Counted only after the skip test, so blank and hint rows never appear in the totals.
			_totalRows++;
			try
			{
				ProcessRow(rows[i], sst, hdrMap, nameToCode, repCodes);
				_importedRows++;
			}
			catch (Exception ex)
			{
				_errors++;
				AppendLog($"❌ Row {i + 1}: {ex.Message}");
			}
			// Stats refresh every fifth counted row, and BtnImport_Click refreshes them once more
			// at the end.
			if (_totalRows % 5 == 0)
			{
				UpdateStats();
			}
		}
	}

	/// <summary>
	/// خريطة أسماء المندوبين (نشطين) → كود الموظف، لتشغيل الاستيراد بالاسم الكامل.
	/// </summary>
	private (Dictionary<string, string> nameToCode, HashSet<string> codes) BuildRepMaps()
	{
		// Both lookups ignore case, and they hold only reps that are active and not deleted. An
		// Arabic name always overwrites an earlier entry, so the last rep with that name wins. An
		// English name is added only when the key is still free, so it never replaces an existing
		// mapping.
		Dictionary<string, string> nameToCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		HashSet<string> codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		try
		{
			// If this query throws, the catch returns empty maps, and every row then fails with
			// "rep not found".
			foreach (DataRow row in DatabaseHelper.ExecuteQuery("SELECT sr.emp_code, ISNULL(e.full_name_ar,'') AS ar, ISNULL(e.full_name_en,'') AS en\n                      FROM sales_reps sr\n                      INNER JOIN employees e ON sr.emp_code = e.emp_code\n                      WHERE sr.is_active = 1 AND sr.is_deleted = 0").Rows)
			{
				// A rep with an empty code is skipped along with its names.
				string empCode = row["emp_code"]?.ToString()?.Trim() ?? "";
				if (!string.IsNullOrEmpty(empCode))
				{
					codes.Add(empCode);
					string nameAr = row["ar"]?.ToString()?.Trim() ?? "";
					string nameEn = row["en"]?.ToString()?.Trim() ?? "";
					if (!string.IsNullOrEmpty(nameAr))
					{
						nameToCode[nameAr] = empCode;
					}
					if (!string.IsNullOrEmpty(nameEn) && !nameToCode.ContainsKey(nameEn))
					{
						nameToCode[nameEn] = empCode;
					}
				}
			}
		}
		catch
		{
		}
		return (nameToCode, codes);
	}

	private void ProcessRow(Row row, SharedStringTable sst, Dictionary<string, int> hdrMap, Dictionary<string, string> repNameToCode, HashSet<string> validRepCodes)
	{
		Dictionary<int, Cell> cells = BuildCellMap(row);
		string repCode = ReadColumn("rep_code", hdrMap, cells, sst);
		string repName = ReadColumn("rep_name", hdrMap, cells, sst);
		// Each row needs at least one of rep_code or rep_name.
		if (string.IsNullOrEmpty(repCode) && string.IsNullOrEmpty(repName))
		{
			throw new Exception((_language == 0) ? "كود أو اسم المندوب مطلوب" : "rep_code or rep_name required");
		}
		string empCode = "";
		// A code wins only if it belongs to a loaded active rep. An unknown code falls through to
		// name matching. For example, rep_code "EMP-9999" is unknown but rep_name "أحمد محمد علي"
		// matches, so the row links to that rep's code.
		if (!string.IsNullOrEmpty(repCode) && validRepCodes.Contains(repCode))
		{
			empCode = repCode;
		}
		if (string.IsNullOrEmpty(empCode) && !string.IsNullOrEmpty(repName) && repNameToCode.TryGetValue(repName, out var codeByName))
		{
			empCode = codeByName;
		}
		if (string.IsNullOrEmpty(empCode))
		{
			// The error shows the code when one was given, otherwise the name.
			throw new Exception(((_language == 0) ? "مندوب غير موجود: " : "Sales rep not found: ") + ((!string.IsNullOrEmpty(repCode)) ? repCode : repName));
		}
		// Incremented before the client fields are checked, so a row that fails later is still
		// counted as matched.
		_matched++;
		string nameAr = ReadColumn("client_name_ar", hdrMap, cells, sst);
		string nameEn = ReadColumn("client_name_en", hdrMap, cells, sst);
		if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
		{
			throw new Exception((_language == 0) ? "اسم العميل مطلوب" : "Client name required");
		}
		string phone = ReadColumn("phone", hdrMap, cells, sst);
		string address = ReadColumn("address", hdrMap, cells, sst);
		string priority = ReadColumn("priority", hdrMap, cells, sst);
		// Blank priority becomes Normal and blank status becomes Active. Other text is stored as
		// given.
		if (string.IsNullOrEmpty(priority))
		{
			priority = "Normal";
		}
		string status = ReadColumn("client_status", hdrMap, cells, sst);
		if (string.IsNullOrEmpty(status))
		{
			status = "Active";
		}
		string notes = ReadColumn("notes", hdrMap, cells, sst);
		string territoryName = ReadColumn("territory", hdrMap, cells, sst);
		// Blank or unparseable coordinates become NULL. Parsing uses the current culture, while
		// the SQL text below uses invariant culture, so the decimal separator written is always a
		// dot.
		decimal? latitude = decimal.TryParse(ReadColumn("latitude", hdrMap, cells, sst), out var lat) ? lat : null;
		decimal? longitude = decimal.TryParse(ReadColumn("longitude", hdrMap, cells, sst), out var lon) ? lon : null;
		// The territory is resolved, and created if missing, before the client lookup, so updated
		// rows can also add territories.
		string? territoryCode = ResolveOrCreateTerritory(territoryName);
		string territorySql = (territoryCode != null) ? ("N'" + S(territoryCode) + "'") : "NULL";
		string latSql = latitude.HasValue ? latitude.Value.ToString(CultureInfo.InvariantCulture) : "NULL";
		string lonSql = longitude.HasValue ? longitude.Value.ToString(CultureInfo.InvariantCulture) : "NULL";
		string clientName = (!string.IsNullOrEmpty(nameAr)) ? nameAr : nameEn;
		// Finds a live client of the same rep whose trimmed Arabic name or trimmed English name
		// equals the file's value. The N'' guards stop a blank name from matching clients whose
		// name is also blank. is_deleted is compared as text, so 1 or true counts as deleted and
		// NULL counts as live.
		DataTable existing = DatabaseHelper.ExecuteQuery($"\n                SELECT TOP 1 code FROM rep_clients\n                WHERE rep_id = N'{S(empCode)}'\n                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')\n                  AND ( (N'{S(nameAr)}' <> N'' AND LTRIM(RTRIM(ISNULL(client_name_ar,''))) = LTRIM(RTRIM(N'{S(nameAr)}')))\n                     OR (N'{S(nameEn)}' <> N'' AND LTRIM(RTRIM(ISNULL(client_name_en,''))) = LTRIM(RTRIM(N'{S(nameEn)}'))) )");
		if (existing.Rows.Count > 0)
		{
			string code = existing.Rows[0]["code"]?.ToString() ?? "";
			// Every editable field is overwritten, including with blanks from the file. rep_id and
			// code are left unchanged.
			DatabaseHelper.ExecuteNonQuery($"UPDATE rep_clients SET\n                    client_name_ar = N'{S(nameAr)}', client_name_en = N'{S(nameEn)}',\n                    phone = N'{S(phone)}', address = N'{S(address)}',\n                    territory_id = {territorySql}, latitude = {latSql}, longitude = {lonSql},\n                    priority = N'{S(priority)}', client_status = N'{S(status)}',\n                    notes = N'{S(notes)}', is_deleted = 0,\n                    Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}'\n                    WHERE code = N'{S(code)}'");
			if (_syncService != null)
			{
				var updated = new { code, rep_id = empCode, client_name_ar = nameAr, client_name_en = nameEn, phone, address, territory_id = territoryCode, latitude, longitude, priority, client_status = status, notes, is_deleted = false };
				// The same object is passed as both arguments, with record id 0.
				_syncService.TrackUpdate("rep_clients", 0, updated, updated);
			}
			AppendLog($"↻ {code} — {clientName} → {empCode} (محدّث/موجود)");
			return;
		}
		// The code is generated just before the insert, using the current highest CLI- number.
		string newCode = GenerateNextClientCode();
		DatabaseHelper.ExecuteNonQuery($"INSERT INTO rep_clients (\n                code, rep_id, client_name_ar, client_name_en, phone, address,\n                territory_id, latitude, longitude, priority, client_status,\n                notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm\n            ) VALUES (\n                N'{S(newCode)}', N'{S(empCode)}',\n                N'{S(nameAr)}', N'{S(nameEn)}', N'{S(phone)}', N'{S(address)}',\n                {territorySql},\n                {latSql},\n                {lonSql},\n                N'{S(priority)}', N'{S(status)}',\n                N'{S(notes)}', 0,\n                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}'\n            )");
		// The new row's Id is read as the largest Id in rep_clients after the insert.
		int recordId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM rep_clients");
		if (_syncService != null)
		{
			var inserted = new { code = newCode, rep_id = empCode, client_name_ar = nameAr, client_name_en = nameEn, phone, address, territory_id = territoryCode, latitude, longitude, priority, client_status = status, notes, is_deleted = false };
			_syncService.TrackInsert("rep_clients", recordId, inserted);
		}
		AppendLog($"✓ {newCode} — {clientName} → {empCode}");
	}

	/// <summary>تكويد تلقائي: أكبر رقم + 1 — للعملاء (CLI-)</summary>
	private string GenerateNextClientCode()
	{
		// Takes the text after "CLI-" (position 5 onward), keeps only suffixes that cast to int,
		// and adds 1 to the maximum. With CLI-00007 and CLI-00012 stored, 12 + 1 gives
		// "CLI-00013". With none stored, ISNULL gives 0 + 1, so "CLI-00001". D5 pads to five
		// digits, and numbers above 99999 simply print longer.
		int next = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(code, 5, 50) AS INT)), 0) + 1\n                   FROM rep_clients\n                   WHERE   code LIKE 'CLI-%'");
		// Keeps the number at 1 or more whatever the scalar returns.
		if (next <= 0)
		{
			next = 1;
		}
		return $"CLI-{next:D5}";
	}

	/// <summary>منطقة: مطابقة بالاسم أو تكويد عند الغياب</summary>
	private string? ResolveOrCreateTerritory(string? name)
	{
		// A blank territory name yields null, which ProcessRow writes as a NULL territory_id.
		if (string.IsNullOrWhiteSpace(name))
		{
			return null;
		}
		name = name.Trim();
		string safeName = S(name);
		// Matches the trimmed name against either the Arabic or the English name of a non-deleted
		// territory. The lowest Id wins when several match.
		string existing = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 code FROM territories WHERE (aname = N'{safeName}' OR ename = N'{safeName}') AND ISNULL(is_deleted,0) = 0 ORDER BY Id") ?? "";
		if (existing.Trim() != "")
		{
			return existing.Trim();
		}
		// The new territory gets the same name in both aname and ename. The helper is given the
		// TER- prefix, width 4, and the INSERT text with an @code placeholder.
		string newCode = DatabaseHelper.GenerateSequentialCode("territories", "code", "TER-", 4, $"INSERT INTO territories (code, aname, ename, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)\n                   VALUES (@code, N'{safeName}', N'{safeName}', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
		// An empty returned code is treated as failure, and the throw turns the whole row into an
		// error.
		if (string.IsNullOrWhiteSpace(newCode))
		{
			throw new Exception((_language == 0) ? ("تعذّر إنشاء المنطقة: " + name) : ("Could not create territory: " + name));
		}
		AppendLog($"  🆕 territories ← '{name}' ({newCode})");
		if (_syncService != null)
		{
			// The new territory's Id is looked up by its code for the sync record.
			int recordId = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM territories WHERE code = N'" + S(newCode) + "'");
			var data = new { code = newCode, aname = name, ename = name, is_active = true, is_deleted = false };
			_syncService.TrackInsert("territories", recordId, data);
		}
		return newCode;
	}

	/// <summary>
	/// A row is skipped when all four key columns are empty. It is also skipped when its rep_name,
	/// or its rep_code if the name is empty, begins with one of the template-hint prefixes.
	/// </summary>
	private bool IsEmptyOrNote(Row row, SharedStringTable sst, Dictionary<string, int> hdrMap)
	{
		Dictionary<int, Cell> cells = BuildCellMap(row);
		string repCode = ReadColumn("rep_code", hdrMap, cells, sst);
		string repName = ReadColumn("rep_name", hdrMap, cells, sst);
		string nameAr = ReadColumn("client_name_ar", hdrMap, cells, sst);
		string nameEn = ReadColumn("client_name_en", hdrMap, cells, sst);
		if (string.IsNullOrEmpty(repCode) && string.IsNullOrEmpty(repName) && string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
		{
			return true;
		}
		string text = ((!string.IsNullOrEmpty(repName)) ? repName : repCode);
		return text.StartsWith("اكتب", StringComparison.Ordinal) || text.StartsWith("كود", StringComparison.Ordinal) || text.StartsWith("اسم", StringComparison.Ordinal) || text.StartsWith("Write", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Returns an empty string when the header is absent from the file or the row has no cell in
	/// that column. Otherwise it returns the trimmed cell text.
	/// </summary>
	private static string ReadColumn(string col, Dictionary<string, int> hdrMap, Dictionary<int, Cell> cells, SharedStringTable? sst)
	{
		if (!hdrMap.TryGetValue(col, out var index))
		{
			return "";
		}
		if (!cells.TryGetValue(index, out var cell))
		{
			return "";
		}
		return GetCellValue(cell, sst).Trim();
	}

	/// <summary>
	/// Turns null into an empty string before passing it to DatabaseHelper.SafeString. All string
	/// literals built into this file's SQL go through this method.
	/// </summary>
	private static string S(string t)
	{
		return DatabaseHelper.SafeString(t ?? "");
	}

	/// <summary>
	/// Reads the leading letters of a cell reference as a base-26 number and returns it 0-based.
	/// "B7" gives 2, so 1. "AA3" gives 1 × 26 + 1 = 27, so 26. An empty reference, or one with no
	/// leading letters, returns -1.
	/// </summary>
	private static int ColLetterToIndex(string cellRef)
	{
		if (string.IsNullOrEmpty(cellRef))
		{
			return -1;
		}
		int index = 0;
		string text = cellRef;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (!char.IsLetter(c))
			{
				break;
			}
			index = index * 26 + (char.ToUpper(c) - 65 + 1);
		}
		return index - 1;
	}

	/// <summary>
	/// Excel leaves out empty cells, so cells are keyed by their real column rather than their
	/// position. A cell with no usable reference takes the column after the previous one. For
	/// example, A1, a cell with no reference, then D1 map to 0, 1 and 3. If two cells land on the
	/// same column, the first is kept.
	/// </summary>
	private static Dictionary<int, Cell> BuildCellMap(Row row)
	{
		Dictionary<int, Cell> map = new Dictionary<int, Cell>();
		int next = 0;
		foreach (Cell item in ((OpenXmlElement)row).Elements<Cell>())
		{
			int index = ColLetterToIndex(item.CellReference?.Value ?? "");
			if (index < 0)
			{
				index = next;
			}
			if (!map.ContainsKey(index))
			{
				map[index] = item;
			}
			next = index + 1;
		}
		return map;
	}

	/// <summary>
	/// For a shared-string cell, CellValue holds an index into the table, and the entry's InnerText
	/// joins all its text runs. Any other cell returns its stored text unchanged, so numbers come
	/// back as written and dates as serial numbers. If the index is out of range or there is no
	/// table, the raw index text is returned.
	/// </summary>
	private static string GetCellValue(Cell? c, SharedStringTable? sst)
	{
		if (c == null || c.CellValue == null)
		{
			return "";
		}
		string innerText = ((OpenXmlElement)c.CellValue).InnerText;
		CellValues? value = c.DataType?.Value;
		CellValues cellValues = CellValues.SharedString;
		if (value == cellValues && sst != null && int.TryParse(innerText, out var result) && result < ((OpenXmlElement)sst).ChildElements.Count)
		{
			return ((OpenXmlElement)sst).ChildElements[result].InnerText;
		}
		return innerText;
	}

	private void AppendLog(string m)
	{
		TextBox textBox = txtLog;
		// Each message goes on its own line, and the view scrolls so the latest entry stays
		// visible.
		textBox.Text = textBox.Text + m + Environment.NewLine;
		logScroll.ScrollToEnd();
	}

	private void UpdateStats()
	{
		txtStatTotal.Text = _totalRows.ToString();
		txtStatImported.Text = _importedRows.ToString();
		txtStatMatched.Text = _matched.ToString();
		txtStatErrors.Text = _errors.ToString();
	}

	/// <summary>
	/// Errors from the toast are ignored, so the status text and the green or red indicator are
	/// always updated.
	/// </summary>
	private void UpdateStatus(string m, bool ok)
	{
		try
		{
			Toast.Status(this, m, ok);
		}
		catch
		{
		}
		txtStatus.Text = m;
		statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
	}

	/// <summary>
	/// Shows a modal window with three help sections in the current language, owned by this page's
	/// window.
	/// </summary>
	private void BtnHelp_Click(object s, RoutedEventArgs e)
	{
		List<GenericHelpWindow.HelpSection> list = new List<GenericHelpWindow.HelpSection>();
		if (_language == 0)
		{
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "📌",
				Title = "خطوات الاستيراد",
				Content = "1. كل صف فيه: كود المندوب (أو اسمه الكامل) + بيانات العميل.\n2. ارفع الملف واضغط 'بدء'."
			});
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "🔗",
				Title = "طريقة الربط",
				Content = "• الربط بالمندوب بكود الموظف أولاً، ولو فاضي بالاسم الكامل المضبوط\n• تكويد المناطق المفقودة تلقائياً\n• توليد client code تلقائياً (CLI-NNNNN)"
			});
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "🔒",
				Title = "متطلبات الاشتراك",
				Content = "متاح لباقة Business فما فوق فقط."
			});
		}
		else
		{
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "📌",
				Title = "Import Steps",
				Content = "1. Each row: rep code (or full name) + client details.\n2. Upload the file and click 'Start'."
			});
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "🔗",
				Title = "Matching",
				Content = "• Linked to the rep by employee code first, then by exact full name\n• Auto-codes missing territories\n• Generates client code automatically (CLI-NNNNN)"
			});
			list.Add(new GenericHelpWindow.HelpSection
			{
				Icon = "🔒",
				Title = "Plan Requirements",
				Content = "Available for Business plan and above only."
			});
		}
		new GenericHelpWindow(_language, (_language == 0) ? "مساعدة — استيراد عملاء المندوبين" : "Help — Import Rep Clients", (_language == 0) ? "دليل استخدام شاشة الاستيراد" : "Import screen user guide", "🤝", "#10B981", list)
		{
			Owner = Window.GetWindow(this)
		}.ShowDialog();
	}

	/// <summary>
	/// Inside the desktop window, the page asks it to close the current page. Otherwise the hosting
	/// ContentControl is emptied. When neither host applies, nothing happens.
	/// </summary>
	private void BtnClose_Click(object s, RoutedEventArgs e)
	{
		object window = Window.GetWindow(this);
		desktop desktop = window as desktop;
		if (desktop != null)
		{
			desktop.CloseCurrentPage();
			return;
		}
		object parent = Parent;
		ContentControl contentControl = parent as ContentControl;
		if (contentControl != null)
		{
			contentControl.Content = null;
		}
	}

	/// <summary>
	/// Records the mode and swaps the page background plus four brushes stored in this page's
	/// resources under fixed keys.
	/// </summary>
	public void ApplyTheme(bool isDarkMode)
	{
		_isDarkMode = isDarkMode;

        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            base.Resources["PageBackgroundBrush"] = TB("#0F172A");
            base.Resources["CardBackgroundBrush"] = TB("#1E293B");
            base.Resources["LabelForegroundBrush"] = TB("#94A3B8");
            base.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            base.Resources["PageBackgroundBrush"] = TB("#F1F5F9");
            base.Resources["CardBackgroundBrush"] = Brushes.White;
            base.Resources["LabelForegroundBrush"] = TB("#64748B");
            base.Resources["ValueForegroundBrush"] = TB("#1E293B");
        }
    }

    /// <summary>
    /// Builds a new brush from a hex color string each time it is called.
    /// </summary>
    private SolidColorBrush TB(string hex)
	{
		return new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));
	}

	/// <summary>
	/// Sets text direction and every visible label for the chosen language. It also resets the file
	/// label and the status text.
	/// </summary>
	private void ApplyLanguage()
	{
		if (_language == 0)
		{
			base.FlowDirection = FlowDirection.RightToLeft;
			txtPageTitle.Text = "استيراد عملاء المندوب";
			txtPageSubtitle.Text = "ربط العملاء بالمندوبين عبر Excel — بالكود أو الاسم";
			txtDownloadBtn.Text = "تحميل القالب";
			txtSelectBtn.Text = "اختيار Excel";
			txtImportBtn.Text = "بدء";
			lblSelectedFile.Text = "لم يتم اختيار ملف";
			lblStatTotal.Text = "إجمالي الصفوف";
			lblStatImported.Text = "تم";
			lblStatMatched.Text = "ربط بمندوب";
			lblStatErrors.Text = "أخطاء";
			lblLogTitle.Text = "السجل";
			txtStatus.Text = "جاهز";
		}
		else
		{
			base.FlowDirection = FlowDirection.LeftToRight;
			txtPageTitle.Text = "Import Rep Clients";
			txtPageSubtitle.Text = "Link clients to reps via Excel — by code or name";
			txtDownloadBtn.Text = "Template";
			txtSelectBtn.Text = "Select File";
			txtImportBtn.Text = "Start";
			lblSelectedFile.Text = "No file selected";
			lblStatTotal.Text = "Total";
			lblStatImported.Text = "Imported";
			lblStatMatched.Text = "Matched";
			lblStatErrors.Text = "Errors";
			lblLogTitle.Text = "Log";
			txtStatus.Text = "Ready";
		}
	}
}
