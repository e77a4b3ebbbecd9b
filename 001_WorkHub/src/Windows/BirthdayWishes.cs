using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows;

/// <summary>Details of an employee selected for a birthday wish.</summary>
public sealed class BirthdayWishTarget
{
    public string EmpCode { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string NameAr { get; set; } = "";
    public string NameEn { get; set; } = "";
    public int Age { get; set; }
    public int Year { get; set; }
    public int DaysUntil { get; set; }
}

/// <summary>Birthday wish templates, sent as notifications received in the mobile app.</summary>
public static class BirthdayWishes
{
    /// <summary>
    /// Company-wide storage key for the template list, read through GridColumnLayout.GetCompany;
    /// changing it orphans templates already saved under the old key.
    /// </summary>
    public const string LayoutKey = "birthday_wish_templates";
    /// <summary>reference_type of wish notifications — the mobile app flags these to employees;
    /// reference_id holds the wish year (one wish per employee per year).</summary>
    public const string RefType = "Birthday";
    public const int MaxTitle = 200;
    public const int MaxBody = 500;

    public sealed class Template
    {
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public string Body { get; set; } = "";
    }

    /// <summary>
    /// Builds a new list on every call, so callers can edit the result without changing the
    /// built-in defaults.
    /// </summary>
    public static List<Template> Defaults() => new()
    {
        new Template
        {
            Name = "تهنئة بالعربية",
            Title = "🎉 عيد ميلاد سعيد",
            Body = "عزيزنا {name}،\nكل عام وأنت بخير بمناسبة عيد ميلادك. نتمنى لك عامًا مليئًا بالصحة والسعادة والنجاح.\nمع أطيب التمنيات من إدارة الشركة.",
        },
        new Template
        {
            Name = "English wishes",
            Title = "🎉 Happy Birthday",
            Body = "Dear {name},\nHappy Birthday! Wishing you a year full of health, happiness and success.\nBest wishes from the company management.",
        },
    };

    public static List<Template> LoadTemplates()
    {
        string? json = GridColumnLayout.GetCompany(LayoutKey);
        // With no stored value, or JSON that is a literal null or is malformed, the defaults are
        // used. A stored empty list stays empty.
        if (json == null) return Defaults();
        try
        {
            var raw = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(json);
            if (raw == null) return Defaults();
            // Entries without a name are dropped. Missing title or body keys become empty strings.
            return raw.Select(d => new Template
            {
                Name = d.GetValueOrDefault("name") ?? "",
                Title = d.GetValueOrDefault("title") ?? "",
                Body = d.GetValueOrDefault("body") ?? "",
            }).Where(t => t.Name.Length > 0).ToList();
        }
        catch { return Defaults(); }
    }

    public static string Serialize(IEnumerable<Template> list)
        => JsonSerializer.Serialize(list.Select(t => new Dictionary<string, string>
        {
            ["name"] = t.Name, ["title"] = t.Title, ["body"] = t.Body,
        }).ToList());

    /// <summary>Whether the text contains Arabic characters.</summary>
    public static bool HasArabic(string? s)
        => !string.IsNullOrEmpty(s) && Regex.IsMatch(s, "[؀-ۿ]");

    /// <summary>Substitutes {name} / {age}. The name follows the template's language.</summary>
    public static string Fill(string? template, string? templateLangText,
        string? nameAr, string? nameEn, int age)
    {
        // If the template contains Arabic, the Arabic name is used, otherwise the English one.
        // Either falls back to the other when blank. If both are null the result is null, which
        // the line below turns into an empty string.
        string name = HasArabic(templateLangText)
            ? (string.IsNullOrWhiteSpace(nameAr) ? nameEn! : nameAr!)
            : (string.IsNullOrWhiteSpace(nameEn) ? nameAr! : nameEn!);
        // Matching is case-insensitive, so "{Name}" and "{AGE}" are also replaced. Age is written
        // in invariant digits.
        return (template ?? "")
            .Replace("{name}", (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
            .Replace("{age}", age.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>First placeholder in the text that is neither {name} nor {age}, else null.</summary>
    public static string? FirstUnknownToken(string? text)
    {
        // Only matches braces with no nested braces inside, so "{{name}}" matches "{name}" and
        // counts as known. For "Hi {name}, {date}" this returns "{date}".
        foreach (Match m in Regex.Matches(text ?? "", "\\{[^{}]*\\}"))
            if (!m.Value.Equals("{name}", StringComparison.OrdinalIgnoreCase)
                && !m.Value.Equals("{age}", StringComparison.OrdinalIgnoreCase))
                return m.Value;
        return null;
    }

    /// <summary>
    /// For example " E01 " and 2025 give "E01|2025". Codes are trimmed so they match the keys built
    /// in LoadSent.
    /// </summary>
    public static string SentKey(string? empCode, int year) => $"{(empCode ?? "").Trim()}|{year}";

    /// <summary>Employees who already received a wish this year or next — the database is the
    /// source of truth, so a wish sent from any device is remembered. Null if the query fails.</summary>
    public static HashSet<string>? LoadSent()
    {
        try
        {
            // Covers this year and next, so a wish recorded under next year's reference_id also
            // counts as sent.
            int y = DateTime.Today.Year;
            // A NULL is_deleted counts as not deleted. "1" or "true" in any case counts as
            // deleted, whether the column holds bits or text.
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, reference_id FROM notifications
                       WHERE reference_type = N'{RefType}' AND reference_id IN ({y},{y + 1})
                         AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in dt.Rows)
                set.Add(SentKey(r["emp_code"]?.ToString(), Convert.ToInt32(r["reference_id"])));
            return set;
        }
        catch { return null; }
    }

    /// <summary>Inserts a wish notification (delivered to the employee's mobile app on its next
    /// sync). With onlyIfNew, a wish the employee already received this year is not
    /// re-created — the SELECT variant also skips sending the record to other devices.</summary>
    public static bool InsertWish(BirthdayWishTarget t, string title, string body,
        DateTime createdDate, SyncService? sync, bool onlyIfNew)
    {
        // With onlyIfNew, INSERT…SELECT…WHERE NOT EXISTS affects 0 rows when a non-deleted wish
        // for the same employee and year already exists.
        int affected = DatabaseHelper.ExecuteNonQuery(onlyIfNew
            ? @"INSERT INTO notifications (emp_code, title, message, notification_type, module,
                   reference_id, reference_type, is_read, created_date, created_by,
                   is_deleted, company_id, Iding, pc_nm)
                 SELECT @emp_code, @title, @message, 'Info', 'HR', @ref_id, @ref_type, 0,
                        @created_date, @created_by, 0, @company_id, @iding, @pc_nm
                 WHERE NOT EXISTS (SELECT 1 FROM notifications WHERE emp_code = @emp_code
                                     AND reference_type = @ref_type AND reference_id = @ref_id
                                     AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true'))"
            : @"INSERT INTO notifications (emp_code, title, message, notification_type, module,
                   reference_id, reference_type, is_read, created_date, created_by,
                   is_deleted, company_id, Iding, pc_nm)
                 VALUES (@emp_code, @title, @message, 'Info', 'HR', @ref_id, @ref_type, 0,
                        @created_date, @created_by, 0, @company_id, @iding, @pc_nm)",
            new SqlParameter("@emp_code", SqlDbType.NVarChar, 20) { Value = t.EmpCode },
            new SqlParameter("@title", SqlDbType.NVarChar, MaxTitle) { Value = title },
            new SqlParameter("@message", SqlDbType.NVarChar, MaxBody) { Value = body },
            new SqlParameter("@ref_id", SqlDbType.Int) { Value = t.Year },
            new SqlParameter("@ref_type", SqlDbType.NVarChar, 50) { Value = RefType },
            new SqlParameter("@created_date", SqlDbType.DateTime) { Value = createdDate },
            new SqlParameter("@created_by", SqlDbType.Int) { Value = App.UserCode },
            new SqlParameter("@company_id", SqlDbType.Int) { Value = App.CompanyId },
            new SqlParameter("@iding", SqlDbType.Int) { Value = App.UserCode },
            new SqlParameter("@pc_nm", SqlDbType.NVarChar, 35) { Value = Environment.MachineName });

        // Skipping sync tracking here keeps a duplicate from reaching other devices. Without
        // onlyIfNew, the affected count is not checked.
        if (onlyIfNew && affected <= 0) return false;

        // The Id sent to sync is the company's highest notification Id after the insert. It stays
        // 0 if that query fails, and tracking still happens.
        int newId = 0;
        try { newId = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT MAX(Id) FROM notifications WHERE company_id = {App.CompanyId}"); }
        catch { }
        // created_date is formatted with the invariant culture so the synced text does not depend
        // on this machine's regional settings.
        sync?.TrackInsert("notifications", newId, new
        {
            company_id = App.CompanyCode.ToString(),
            emp_code = t.EmpCode,
            title,
            message = body,
            notification_type = "Info",
            module = "HR",
            reference_id = (int?)t.Year,
            reference_type = RefType,
            is_read = false,
            created_date = createdDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            is_deleted = false,
        });
        return true;
    }

    // ===== Automatic sending — settings kept per company (company-wide) =====
    public const string AutoKey = "birthday_wish_auto";
    /// <summary>
    /// Used when the stored hour is missing, not numeric, or outside 0–23.
    /// </summary>
    public const int DefaultAutoHour = 9;

    public sealed class AutoSettings
    {
        public bool Enabled { get; set; }
        public string Template { get; set; } = "";
        public int Hour { get; set; } = DefaultAutoHour;
    }

    /// <summary>
    /// The last day a run finished without failures. MinValue means the check is due again.
    /// </summary>
    private static DateTime _autoDoneDay = DateTime.MinValue;
    /// <summary>
    /// Stops a second call from starting while a run is still in progress.
    /// </summary>
    private static bool _autoRunning;

    public static AutoSettings LoadAuto()
    {
        var a = new AutoSettings();
        string? json = GridColumnLayout.GetCompany(AutoKey);
        if (json == null) return a;
        try
        {
            var o = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (o == null) return a;
            // Only the exact string "1" enables auto-send. Any other value leaves it off.
            a.Enabled = o.GetValueOrDefault("on") == "1";
            a.Template = o.GetValueOrDefault("tpl") ?? "";
            if (int.TryParse(o.GetValueOrDefault("hour"),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out int h) && h is >= 0 and <= 23)
                a.Hour = h;
        }
        catch { }
        return a;
    }

    public static string SerializeAuto(AutoSettings a)
        => JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["on"] = a.Enabled ? "1" : "0", ["tpl"] = a.Template ?? "",
            ["hour"] = a.Hour.ToString(CultureInfo.InvariantCulture),
        });

    /// <summary>The automatic template, or null if it is missing, empty or contains
    /// placeholders other than {name} / {age}.</summary>
    public static Template? UsableTemplate(string? name)
    {
        // Template names match case-insensitively. If two templates share a name, the first one is
        // used.
        var t = LoadTemplates().FirstOrDefault(x =>
            string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        if (t == null || string.IsNullOrWhiteSpace(t.Title) || string.IsNullOrWhiteSpace(t.Body)) return null;
        if (FirstUnknownToken(t.Title + " " + t.Body) != null) return null;
        return t;
    }

    /// <summary>Forces the daily check to run again — used right after the auto settings are
    /// saved, so newly saved settings apply without waiting for the next day.</summary>
    public static void ResetAutoDay() => _autoDoneDay = DateTime.MinValue;

    /// <summary>
    /// Once per day at/after the configured hour, sends the template to every
    /// active employee whose birthday is that day, unless already wished (only-if-new insert,
    /// so running it from several devices together is harmless). If an employee's send fails,
    /// the day is retried next check. Returns the number sent; no MessageBox — the caller logs.
    /// </summary>
    public static int RunAutoIfDue()
    {
        DateTime today = DateTime.Today;
        // An early return here does not mark the day done, so a later call can still run.
        if (_autoRunning || _autoDoneDay == today || UserProjectScope.Restricted) return 0;
        _autoRunning = true;
        try
        {
            var cfg = LoadAuto();
            // Before the configured hour, or while disabled, the day is not marked done, so later
            // checks try again.
            if (!cfg.Enabled || DateTime.Now.Hour < cfg.Hour) return 0;
            var tpl = UsableTemplate(cfg.Template);
            if (tpl == null) return 0;   // template missing/badly written — wait for the next check

            var emps = DatabaseHelper.ExecuteQuery(
                "SELECT emp_code, full_name_ar, full_name_en, birth_date FROM employees " +
                "WHERE is_active=1 AND birth_date IS NOT NULL");

            SyncService? sync = null;
            // Without a connection string, or if SyncService cannot be created, wishes are still
            // inserted but not tracked for sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) sync = new SyncService(App.dbConns); }
            catch { }

            string tt = tpl.Title.Trim(), bb = tpl.Body.Trim();
            // Title and body are checked together, so Arabic in either one selects the Arabic
            // name.
            string langText = tt + bb;
            // The creation time is today at the configured hour, not the actual send time. With
            // hour 9, a send at 14:30 is stored as 09:00.
            DateTime send = today.AddHours(cfg.Hour);
            int sent = 0;
            bool anyFailed = false;

            foreach (DataRow r in emps.Rows)
            {
                // A value that is not a date throws, and the outer catch returns 0 without marking
                // the day done.
                DateTime bd = Convert.ToDateTime(r["birth_date"]);
                // The birth day is capped at the month's length. Someone born on 29 February is
                // wished on 28 February in non-leap years.
                DateTime bday = bd.Month == today.Month
                    && Math.Min(bd.Day, DateTime.DaysInMonth(today.Year, bd.Month)) == today.Day
                    ? today : default;
                if (bday == default) continue;

                string code = (r["emp_code"]?.ToString() ?? "").Trim();
                if (code.Length == 0) continue;
                string? nameAr = r["full_name_ar"]?.ToString();
                string? nameEn = r["full_name_en"]?.ToString();
                int age = today.Year - bd.Year;

                string title = Fill(tt, langText, nameAr, nameEn, age);
                string body = Fill(bb, langText, nameAr, nameEn, age);
                // Over-length wishes are skipped without setting anyFailed, so they do not block
                // marking the day done.
                if (title.Length > MaxTitle || body.Length > MaxBody) continue;

                var target = new BirthdayWishTarget
                {
                    EmpCode = code, NameAr = nameAr ?? "", NameEn = nameEn ?? "",
                    Age = age, Year = today.Year,
                };
                try
                {
                    // A false result means the employee was already wished this year, and it is
                    // not counted.
                    if (InsertWish(target, title, body, send, sync, onlyIfNew: true)) sent++;
                }
                catch { anyFailed = true; }   // this employee missed — retry next check
            }

            if (!anyFailed) _autoDoneDay = today;   // leftovers still get re-checked later this day
            return sent;
        }
        catch { return 0; }
        finally { _autoRunning = false; }
    }
}
