using System;
using System.Data.SqlClient;

namespace Work_Hub.Helpers;

/// <summary>
/// Regional Settings formatting helper — loads settings from DB once and caches them.
/// Use the static methods everywhere instead of hardcoded format strings.
/// </summary>
public static class RegionalHelper
{
    public static string DateFormat { get; private set; } = "dd/MM/yyyy";
    public static string TimeFormat { get; private set; } = "hh:mm tt";
    public static string CalendarType { get; private set; } = "Gregorian";
    public static string FirstDayOfWeek { get; private set; } = "Sunday";
    public static string CurrencyCode { get; private set; } = "QAR";
    public static string CurrencySymbol { get; private set; } = "ر.ق";
    public static int DecimalPlaces { get; private set; } = 2;
    public static string DecimalSeparator { get; private set; } = ".";
    public static string ThousandSeparator { get; private set; } = ",";
    public static string CurrencyPosition { get; private set; } = "before";
    public static string SystemLanguage { get; private set; } = "ar";
    public static string CountryCode { get; private set; } = "QA";
    public static string TimezoneId { get; private set; } = "Arab Standard Time";
    public static bool ShowHijri { get; private set; } = true;
    public static bool UseArabicNumerals { get; private set; } = false;

    /// <summary>
    /// This stays false until a load succeeds. The defaults above apply in the meantime.
    /// </summary>
    public static bool IsLoaded { get; private set; } = false;

    /// <summary>Combined date and time format.</summary>
    public static string DateTimeFormat => DateFormat + "  " + TimeFormat;

    /// <summary>
    /// Static initializers run in textual order, so these fields must stay below the property
    /// defaults. If moved above them, they would be built from null and zero values.
    /// </summary>
    private static System.Globalization.NumberFormatInfo _nfi = CreateNumberFormat();
    private static System.Globalization.NumberFormatInfo _currNfi = CreateCurrencyFormat();
    private static readonly System.Globalization.HijriCalendar _hijriCal = new System.Globalization.HijriCalendar();

    // ── Load from DB ─────────────────────────────────────────────
    public static void Load()
    {
        try
        {
            using var conn = new SqlConnection(App.ConnectionString);
            conn.Open();
            using var cmd = new SqlCommand(
                "SELECT TOP 1 date_format, time_format, calendar_type, first_day_of_week, " +
                "currency_code, currency_symbol, decimal_places, decimal_separator, " +
                "thousand_separator, currency_position, system_language, country_code, " +
                "timezone_id, show_hijri, use_arabic_numerals " +
                "FROM regional_settings WHERE   is_active = 1 ORDER BY Id DESC", conn);
            using var rdr = cmd.ExecuteReader();
            if (rdr.Read())
            {
                DateFormat = rdr.IsDBNull(0) ? "dd/MM/yyyy" : rdr.GetString(0);
                TimeFormat = rdr.IsDBNull(1) ? "hh:mm tt" : rdr.GetString(1);
                CalendarType = rdr.IsDBNull(2) ? "Gregorian" : rdr.GetString(2);
                FirstDayOfWeek = rdr.IsDBNull(3) ? "Sunday" : rdr.GetString(3);
                CurrencyCode = rdr.IsDBNull(4) ? "QAR" : rdr.GetString(4);
                CurrencySymbol = rdr.IsDBNull(5) ? "ر.ق" : rdr.GetString(5);
                // The column must read as a 16-bit integer. A type mismatch throws, which leaves
                // the earlier fields updated, the formats not rebuilt and IsLoaded false.
                DecimalPlaces = rdr.IsDBNull(6) ? 2 : rdr.GetInt16(6);
                DecimalSeparator = rdr.IsDBNull(7) ? "." : rdr.GetString(7);
                ThousandSeparator = rdr.IsDBNull(8) ? "," : rdr.GetString(8);
                CurrencyPosition = rdr.IsDBNull(9) ? "before" : rdr.GetString(9);
                SystemLanguage = rdr.IsDBNull(10) ? "ar" : rdr.GetString(10);
                CountryCode = rdr.IsDBNull(11) ? "QA" : rdr.GetString(11);
                TimezoneId = rdr.IsDBNull(12) ? "Arab Standard Time" : rdr.GetString(12);
                // NULL reads as false here, unlike the true default.
                ShowHijri = !rdr.IsDBNull(13) && rdr.GetBoolean(13);
                UseArabicNumerals = !rdr.IsDBNull(14) && rdr.GetBoolean(14);
            }

            // This must follow the assignments, because the formats copy the separators and
            // decimal places current at this point.
            _nfi = CreateNumberFormat();
            _currNfi = CreateCurrencyFormat();

            IsLoaded = true;
        }
        catch
        {
            // The values from the last successful load, or the defaults, stay in use.
            IsLoaded = false;
        }
    }

    /// <summary>Force reload from DB (e.g. called when Regional Settings saved)</summary>
    public static void Reload() => Load();

    // ── Date formatting ───────────────────────────────────────────

    /// <summary>Formats a DateTime using the chosen date format.</summary>
    public static string FormatDate(DateTime dt)
    {
        var d = dt.ToString(DateFormat);

        // Append Hijri date if calendar is Hijri or Both
        if (ShowHijri && (CalendarType == "Both" || CalendarType == "Hijri"))
            d += "  (" + FormatHijri(dt) + ")";

        // Converting after the Hijri part was already converted does no harm, since converted
        // digits are no longer 0-9.
        if (UseArabicNumerals) return ToArabicNumerals(d);
        return d;
    }

    /// <summary>Formats DateTime including time portion.</summary>
    public static string FormatDateTime(DateTime dt)
    {
        // The date and the time are joined by two spaces.
        var d = dt.ToString(DateTimeFormat);

        if (ShowHijri && (CalendarType == "Both" || CalendarType == "Hijri"))
            d += "  (" + FormatHijri(dt) + ")";

        if (UseArabicNumerals) return ToArabicNumerals(d);
        return d;
    }

    /// <summary>Formats only the time portion.</summary>
    public static string FormatTime(DateTime dt)
    {
        var t = dt.ToString(TimeFormat);
        if (UseArabicNumerals) return ToArabicNumerals(t);
        return t;
    }

    /// <summary>Formats a DateTime as Hijri (dd/MM/yyyy).</summary>
    public static string FormatHijri(DateTime dt)
    {
        try
        {
            // Dates outside the range HijriCalendar supports throw, and the caller then gets an
            // empty string.
            int y = _hijriCal.GetYear(dt);
            int m = _hijriCal.GetMonth(dt);   // 1-12
            int d = _hijriCal.GetDayOfMonth(dt);
            // Day 3, month 9, year 1446 gives "03/09/1446".
            string result = $"{d:00}/{m:00}/{y}";
            return UseArabicNumerals ? ToArabicNumerals(result) : result;
        }
        catch { return ""; }
    }

    /// <summary>Formats date showing Hijri ONLY (e.g. "03/03/1447 هـ").</summary>
    public static string FormatDateHijriOnly(DateTime dt)
    {
        try
        {
            int y = _hijriCal.GetYear(dt);
            int m = _hijriCal.GetMonth(dt);
            int d = _hijriCal.GetDayOfMonth(dt);
            string result = $"{d:00}/{m:00}/{y} هـ";
            return UseArabicNumerals ? ToArabicNumerals(result) : result;
        }
        catch { return ""; }
    }

    /// <summary>Formats a DateTime using a custom format, then applies numeral preference.</summary>
    public static string FormatDateCustom(DateTime dt, string format)
    {
        var d = dt.ToString(format);
        if (UseArabicNumerals) return ToArabicNumerals(d);
        return d;
    }

    // ── Number formatting ─────────────────────────────────────────

    /// <summary>Formats a numeric value using the decimal places and separators from settings.</summary>
    public static string FormatNumber(double value)
    {
        // With 2 places, "," and ".", the value 1234.5 becomes "1,234.50".
        var s = value.ToString($"N{DecimalPlaces}", _nfi);
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>Formats an integer value with thousand separators.</summary>
    public static string FormatNumber(int value)
    {
        // Integers always get zero decimals, whatever DecimalPlaces is.
        var s = value.ToString("N0", _nfi);
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>Formats a decimal currency value with thousand separators.</summary>
    public static string FormatNumber(decimal value)
    {
        var s = value.ToString($"N{DecimalPlaces}", _nfi);
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>Formats a number without any thousand separator (for plain display).</summary>
    public static string FormatNumberPlain(double value)
    {
        // _nfi is shared, so the group separator is dropped on a copy instead.
        var nfi = (System.Globalization.NumberFormatInfo)_nfi.Clone();
        nfi.NumberGroupSeparator = ""; // no thousand separator
        var s = value.ToString($"N{DecimalPlaces}", nfi);
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>
    /// Formats a ratio (0..1) as percentage respecting Arabic numerals + decimal separator.
    /// </summary>
    public static string FormatPercent(double value, int decimals = 2)
    {
        // This takes a ratio: 0.125 with 2 decimals gives "12.50%". The sign is appended rather
        // than taken from a percent pattern.
        var s = (value * 100).ToString($"N{decimals}", _nfi) + "%";
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>Formats a value as currency with symbol (e.g. "5,000.00 ر.ق" or "ر.ق 5000.00").</summary>
    public static string FormatCurrency(double value)
    {
        var n = value.ToString($"N{DecimalPlaces}", _nfi);
        // Any value other than "before" puts the symbol after the number.
        var sym = CurrencyPosition == "before"
            ? CurrencySymbol + " " + n
            : n + " " + CurrencySymbol;
        // The whole string is converted, including any digits in the symbol.
        if (UseArabicNumerals) sym = ToArabicNumerals(sym);
        return sym;
    }

    /// <summary>Formats a decimal as currency with symbol.</summary>
    public static string FormatCurrency(decimal value)
    {
        var n = value.ToString($"N{DecimalPlaces}", _nfi);
        var sym = CurrencyPosition == "before"
            ? CurrencySymbol + " " + n
            : n + " " + CurrencySymbol;
        if (UseArabicNumerals) sym = ToArabicNumerals(sym);
        return sym;
    }

    /// <summary>Formats a value as plain number without currency symbol.</summary>
    public static string FormatCurrencyNoSymbol(double value)
    {
        var s = value.ToString($"N{DecimalPlaces}", _nfi);
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    /// <summary>Formats currency with code instead of symbol (e.g. "5,000.00 QAR").</summary>
    public static string FormatCurrencyWithCode(double value)
    {
        var s = value.ToString($"N{DecimalPlaces}", _nfi) + " " + CurrencyCode;
        if (UseArabicNumerals) s = ToArabicNumerals(s);
        return s;
    }

    // ── Numeral conversion ────────────────────────────────────────

    /// <summary>Converts Western digits (0-9) to Arabic-Indic digits (٠-٩).</summary>
    public static string ToArabicNumerals(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        var chars = input.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
            if (chars[i] >= '0' && chars[i] <= '9')
                chars[i] = (char)('\u0660' + (chars[i] - '0'));
        return new string(chars);
    }

    /// <summary>Converts Arabic-Indic digits (٠-٩) back to Western (0-9).</summary>
    public static string ToEnglishNumerals(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        var chars = input.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
            if (chars[i] >= '\u0660' && chars[i] <= '\u0669')
                chars[i] = (char)('0' + (chars[i] - '\u0660'));
        return new string(chars);
    }

    // ── Parsing user input (always English internally) ────────────

    /// <summary>Parses a string that may contain thousand separators or currency symbols, returning double.</summary>
    public static double ParseNumber(string text)
    {
        // Blank input yields 0.
        if (string.IsNullOrWhiteSpace(text)) return 0;
        // Digits are normalized first so that symbol and separator removal see Western digits.
        text = ToEnglishNumerals(text.Trim());
        // Remove currency symbols
        if (!string.IsNullOrEmpty(CurrencySymbol)) text = text.Replace(CurrencySymbol, "");
        if (!string.IsNullOrEmpty(CurrencyCode)) text = text.Replace(CurrencyCode, "");
        text = text.Trim();
        // Remove thousand separators
        if (!string.IsNullOrEmpty(ThousandSeparator)) text = text.Replace(ThousandSeparator, "");
        // Replace decimal separator with standard
        if (!string.IsNullOrEmpty(DecimalSeparator) && DecimalSeparator != ".") text = text.Replace(DecimalSeparator, ".");
        // Unparseable text returns 0, the same as a real zero.
        return double.TryParse(text,
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture,
            out var v) ? v : 0;
    }

    /// <summary>Parses a string that may contain thousand separators or currency symbols, returning decimal.</summary>
    public static decimal ParseDecimal(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 0m;
        text = ToEnglishNumerals(text.Trim());
        if (!string.IsNullOrEmpty(CurrencySymbol)) text = text.Replace(CurrencySymbol, "");
        if (!string.IsNullOrEmpty(CurrencyCode)) text = text.Replace(CurrencyCode, "");
        text = text.Trim();
        if (!string.IsNullOrEmpty(ThousandSeparator)) text = text.Replace(ThousandSeparator, "");
        if (!string.IsNullOrEmpty(DecimalSeparator) && DecimalSeparator != ".") text = text.Replace(DecimalSeparator, ".");
        return decimal.TryParse(text,
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture,
            out var v) ? v : 0m;
    }

    // ── Day-of-week helper ────────────────────────────────────────

    /// <summary>Returns the DayOfWeek enum that should be treated as first day of week.</summary>
    public static DayOfWeek GetFirstDayOfWeek() => FirstDayOfWeek switch
    {
        "Monday" => DayOfWeek.Monday,
        "Saturday" => DayOfWeek.Saturday,
        _ => DayOfWeek.Sunday,
    };

    /// <summary>Returns the timezone defined in Regional Settings (local timezone if not found).</summary>
    public static TimeZoneInfo GetTimeZone()
    {
        // An unknown or invalid id falls back to the machine's local zone.
        try { return TimeZoneInfo.FindSystemTimeZoneById(TimezoneId); }
        catch { return TimeZoneInfo.Local; }
    }

    /// <summary>Returns current local date and time using the configured timezone.</summary>
    public static DateTime Now => TimeZoneInfo.ConvertTime(DateTime.UtcNow, GetTimeZone());

    // ── Format providers ─────────────────────────────────────────

    private static System.Globalization.NumberFormatInfo CreateNumberFormat()
    {
        // An empty decimal separator falls back to ".". An empty thousand separator is kept and
        // means no grouping; only null falls back to ",".
        return new System.Globalization.NumberFormatInfo
        {
            NumberDecimalSeparator = string.IsNullOrEmpty(DecimalSeparator) ? "." : DecimalSeparator,
            NumberGroupSeparator = ThousandSeparator ?? ",",
            NumberDecimalDigits = DecimalPlaces,
        };
    }

    private static System.Globalization.NumberFormatInfo CreateCurrencyFormat()
    {
        return new System.Globalization.NumberFormatInfo
        {
            CurrencyDecimalSeparator = string.IsNullOrEmpty(DecimalSeparator) ? "." : DecimalSeparator,
            CurrencyGroupSeparator = ThousandSeparator ?? ",",
            CurrencyDecimalDigits = DecimalPlaces,
            CurrencySymbol = CurrencySymbol ?? "ر.ق",
        };
    }
}
