/*
 * Shared static helpers for the sales distribution pages: workflow status constants and their
 * bilingual labels, a per-client balance query, null-tolerant conversions of database values,
 * lookup lists loaded through DatabaseHelper, theming, an access gate and a print bridge. The
 * balance query works per non-deleted client: opening balance plus Delivered or Partial order
 * value (the invoice amount, or the delivered amount when the invoice is zero or NULL), minus
 * collections and returns. For example, 100 + 500 − 300 − 50 gives 250. A lang of 0 selects Arabic
 * text and any other value selects English. Guard attaches Loaded handlers and Print overwrites
 * App's static report fields before opening the preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.SalesDist
{
    /// <summary>Shared helpers for the "Sales Distribution" page module.</summary>
    public static class Sd
    {
        /// <summary>
        /// Module is the permission key passed to PermissionGate in Guard, and AddonKey is the
        /// addon checked before any access test.
        /// </summary>
        public const string Module = "salesdist";
        public const string AddonKey = "sales_dist";

        // workflow statuses (stored in English)
        public const string StNew = "New", StAssigned = "Assigned", StDelivered = "Delivered",
            StPartial = "Partial", StNotDelivered = "NotDelivered", StCancelled = "Cancelled";

        /// <summary>
        /// الرصيد المستحق على العميل: الرصيد الافتتاحي + المبيعات المسلّمة (sd_orders)
        /// − التحصيل − المرتجع.
        /// </summary>
        public const string BalancesSql = @"
SELECT c.code AS client_code,
       ISNULL(ob.amount, 0) AS opening,
       ISNULL(s.sales, 0) AS sales,
       ISNULL(co.collected, 0) AS collected,
       ISNULL(rt.returned, 0) AS returned,
       ISNULL(ob.amount, 0) + ISNULL(s.sales, 0) - ISNULL(co.collected, 0) - ISNULL(rt.returned, 0) AS balance
  FROM rep_clients c
  LEFT JOIN (SELECT client_code, SUM(amount) AS amount FROM sd_opening_balances WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) ob ON ob.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(COALESCE(NULLIF(invoice_amount, 0), delivered_amount, 0)) AS sales
               FROM sd_orders WHERE ISNULL(is_deleted,0)=0 AND status IN ('Delivered','Partial') GROUP BY client_code) s ON s.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(amount) AS collected FROM sd_collections WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) co ON co.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(amount) AS returned FROM sd_returns WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) rt ON rt.client_code = c.code
 WHERE ISNULL(c.is_deleted, 0) = 0";

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator for database and typed values,
        /// whatever the machine's culture is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        // ---- labels / colors ----
        public static readonly string[] AllStatuses = { StNew, StAssigned, StDelivered, StPartial, StNotDelivered, StCancelled };

        /// <summary>
        /// A status outside the six constants is shown as its raw stored text, and null shows as an
        /// empty string, so an unexpected value never throws here.
        /// </summary>
        public static string StatusName(string s, int lang) => (s ?? "") switch
        {
            StNew => lang == 0 ? "🆕 جديد" : "🆕 New",
            StAssigned => lang == 0 ? "🚚 مُسنَد للتوزيع" : "🚚 Assigned",
            StDelivered => lang == 0 ? "✅ تم التسليم" : "✅ Delivered",
            StPartial => lang == 0 ? "🟡 تسليم جزئي" : "🟡 Partial",
            StNotDelivered => lang == 0 ? "❌ لم يُسلَّم" : "❌ Not delivered",
            StCancelled => lang == 0 ? "⛔ ملغى" : "⛔ Cancelled",
            _ => s ?? "",
        };
        /// <summary>
        /// Only New and Assigned count as open. The comparison is exact and case-sensitive, so null
        /// or a differently cased value gives false.
        /// </summary>
        public static bool IsOpen(string s) => s == StNew || s == StAssigned;
        /// <summary>
        /// This matches the status filter in BalancesSql, so the orders that count toward a
        /// client's sales are exactly Delivered and Partial.
        /// </summary>
        public static bool IsBillable(string s) => s == StDelivered || s == StPartial;

        /// <summary>
        /// Unrecognised payment method codes pass through unchanged, and null becomes an empty
        /// string.
        /// </summary>
        public static string MethodName(string m, int lang) => (m ?? "") switch
        {
            "Cash" => lang == 0 ? "نقدي" : "Cash",
            "Cheque" => lang == 0 ? "شيك" : "Cheque",
            "Transfer" => lang == 0 ? "تحويل" : "Transfer",
            _ => m ?? "",
        };

        /// <summary>
        /// The code is the prefix, then "-D", twelve timestamp digits (yyMMddHHmmss) and a random
        /// pair from 10 to 98, because Next's upper bound is exclusive. Codes made within the same
        /// second differ only by that pair.
        /// </summary>
        public static string NewCode(string prefix) => $"{prefix}-D{DateTime.Now:yyMMddHHmmss}{Random.Shared.Next(10, 99)}";

        // ---- sql/value helpers ----
        public static decimal Dec(object? o)
        {
            // Null and DBNull become 0, and a conversion exception is also caught as 0, so callers
            // cannot tell a real zero from unreadable data.
            try { return o == null || o == DBNull.Value ? 0m : Convert.ToDecimal(o, Inv); } catch { return 0m; }
        }
        /// <summary>
        /// Values are trimmed, and null or DBNull gives an empty string.
        /// </summary>
        public static string Str(object? o) => o == null || o == DBNull.Value ? "" : o.ToString()!.Trim();
        public static DateTime? Dt(object? o)
        {
            // Missing or unconvertible values give null rather than a default date.
            try { return o == null || o == DBNull.Value ? null : Convert.ToDateTime(o, Inv); } catch { return null; }
        }
        /// <summary>
        /// Parses a user-typed numeric string across the app's number formats: plain
        /// (1234.50), thousands-grouped with a comma (1,234.50), and Arabic-Indic
        /// digits (١٢٣٤٫٥٠). Strips comma grouping, normalises the Arabic decimal
        /// separator and digits, then parses invariantly (0 when not a number).
        /// </summary>
        public static decimal ParseDec(string? s)
        {
            // Every comma is removed, so a comma is never read as a decimal separator. "1,234.50"
            // becomes "1234.50", and "1,5" becomes 15.
            var t = (s ?? "").Trim()
                .Replace(",", "")
                .Replace("٫", ".");
            // Arabic-Indic digits ٠١٢٣٤٥٦٧٨٩ → 0123456789
            t = new string(t.Select(ch => ch >= '٠' && ch <= '٩' ? (char)('0' + (ch - '٠')) : ch).ToArray());
            // After digit mapping, "١٢٣٤٫٥٠" reads as "1234.50" and parses to 1234.50. Empty or
            // non-numeric text gives 0 instead of throwing.
            return decimal.TryParse(t, System.Globalization.NumberStyles.Number, Inv, out var d) ? d : 0m;
        }
        /// <summary>
        /// A null value is swapped for DBNull because SqlClient does not send a parameter whose
        /// Value is null as SQL NULL.
        /// </summary>
        public static SqlParameter P(string name, object? v) => new(name, v ?? DBNull.Value);

        /// <summary>Localized name column of the linked employee.</summary>
        public static string EmpNameCol(int lang) =>
            lang == 0 ? "ISNULL(NULLIF(e.full_name_ar,''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en,''), e.full_name_ar)";

        // ---- lookups ----
        public static List<LookupOption> Territories(int lang, bool withAll)
        {
            var list = new List<LookupOption>();
            // The "all" entry always comes first and has an empty Id.
            if (withAll) list.Add(new LookupOption { Id = "", Name = lang == 0 ? "كل المناطق" : "All areas" });
            try
            {
                // NULLIF turns a blank name into NULL, so ISNULL falls back to the other
                // language's name.
                var nm = lang == 0 ? "ISNULL(NULLIF(aname,''), ename)" : "ISNULL(NULLIF(ename,''), aname)";
                // is_active is converted to lowercase text so either a bit 1 or the text 'true'
                // counts as active, and NULL counts as active. Any query failure is swallowed,
                // leaving only what was added so far.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nm} AS nm FROM territories " +
                    "WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY nm").Rows)
                    list.Add(new LookupOption { Id = Str(r["code"]), Name = Str(r["nm"]) });
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Active reps for the assignment lookups, filtered by rep type:
        ///   order    -> any rep but pure Distribution
        ///   deliver  -> Distribution + Hybrid
        ///   approve  -> everyone
        /// Display is "employee number — name"; stored Id stays the raw emp_code.
        /// </summary>
        public static List<LookupOption> Reps(int lang, string kind = "", bool withAll = false, string allText = "")
        {
            var list = new List<LookupOption>();
            // A non-empty allText replaces the default "all reps" label.
            if (withAll) list.Add(new LookupOption { Id = "", Name = allText.Length > 0 ? allText : (lang == 0 ? "كل المندوبين" : "All reps") });
            try
            {
                // With "order", a NULL rep_type counts as Field and is kept. With "deliver", a
                // NULL rep_type fails the IN test and is dropped. Any other kind applies no type
                // filter.
                string typeFilter = kind switch
                {
                    "order" => " AND ISNULL(sr.rep_type, 'Field') <> 'Distribution'",
                    "deliver" => " AND sr.rep_type IN ('Distribution','Hybrid')",
                    _ => "",
                };
                // The LEFT JOIN keeps reps with no matching employee. Their name is NULL, so the
                // display becomes "code — " with nothing after the dash.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT sr.emp_code, {EmpNameCol(lang)} AS nm\n" +
                    "                    FROM sales_reps sr LEFT JOIN employees e ON e.emp_code = sr.emp_code\n" +
                    "                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), sr.is_active)), '1') IN ('1','true')" + typeFilter + "\n" +
                    "                    ORDER BY nm").Rows)
                {
                    var code = Str(r["emp_code"]);
                    // Only Name carries the number-and-name display, so the stored Id stays the
                    // bare emp_code.
                    list.Add(new LookupOption { Id = code, Name = code + " — " + Str(r["nm"]) });
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Every active employee. Display is number + name like the rep lookups;
        /// stored Id is the raw emp_code.
        /// </summary>
        public static List<LookupOption> Employees(int lang)
        {
            var list = new List<LookupOption>();
            try
            {
                // The same text-based active test as the rep lookup applies, so NULL is_active
                // counts as active.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT e.emp_code, {EmpNameCol(lang)} AS nm FROM employees e\n" +
                    "                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true') ORDER BY nm").Rows)
                {
                    var code = Str(r["emp_code"]);
                    list.Add(new LookupOption { Id = code, Name = code + " — " + Str(r["nm"]) });
                }
            }
            catch { }
            return list;
        }

        public static List<LookupOption> Clients(int lang, bool withAll = false)
        {
            var list = new List<LookupOption>();
            if (withAll) list.Add(new LookupOption { Id = "", Name = lang == 0 ? "كل العملاء" : "All clients" });
            try
            {
                var nm = lang == 0 ? "ISNULL(NULLIF(client_name_ar,''), client_name_en)" : "ISNULL(NULLIF(client_name_en,''), client_name_ar)";
                // Soft-deleted clients are excluded, and each client is shown as "name (code)",
                // with the plain code as Id.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nm} AS nm FROM rep_clients\n                    WHERE ISNULL(is_deleted, 0) = 0 ORDER BY nm").Rows)
                { var c = Str(r["code"]); list.Add(new LookupOption { Id = c, Name = Str(r["nm"]) + " (" + c + ")" }); }
            }
            catch { }
            return list;
        }

        // ---- products (admin catalog) ----
        public sealed class ProductInfo { public string Code = ""; public string Name = ""; public decimal Price; }

        public static List<ProductInfo> Products(int lang)
        {
            var list = new List<ProductInfo>();
            try
            {
                var nm = lang == 0 ? "ISNULL(NULLIF(name_ar,''), name_en)" : "ISNULL(NULLIF(name_en,''), name_ar)";
                // A NULL is_active counts as active and a NULL price reads as 0.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nm} AS nm, ISNULL(price,0) AS price FROM sd_products\n                    WHERE ISNULL(is_deleted,0) = 0 AND ISNULL(is_active,1) = 1 ORDER BY nm").Rows)
                    list.Add(new ProductInfo { Code = Str(r["code"]), Name = Str(r["nm"]), Price = Dec(r["price"]) });
            }
            catch { }
            return list;
        }

        /// <summary>تنبيه الطلبات المتأخرة — بالساعات من الإعدادات (افتراضي 24).</summary>
        public static int OverdueHours()
        {
            try
            {
                // The latest non-deleted settings row by Id wins. A NULL value gives 24, and a
                // zero or negative value also falls back to 24, as does any error.
                var h = DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 ISNULL(overdue_hours, 24) FROM sd_settings WHERE ISNULL(is_deleted,0)=0 ORDER BY Id DESC");
                return h > 0 ? h : 24;
            }
            catch { return 24; }
        }

        /// <summary>
        /// ConvertFromString throws on an unparsable colour string. A new brush is created on each
        /// call.
        /// </summary>
        public static SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        // Theme via the page's own resource keys (they live in the UserControl resources).
        public static void ApplyTheme(FrameworkElement page, Panel mainGrid, bool dark, params Border[] cards)
        {
            // Replacing entries in the page's own ResourceDictionary lets elements that reference
            // these keys dynamically pick up the new brushes without rebuilding the page.
            var r = page.Resources;
            if (dark)
            {
                mainGrid.Background = B("#0F172A");
                r["PageBackgroundBrush"] = B("#0F172A");
                r["CardBackgroundBrush"] = B("#1E293B");
                r["GridHeaderBrush"] = B("#334155");
                r["LabelForegroundBrush"] = B("#94A3B8");
                r["ValueForegroundBrush"] = B("#E2E8F0");
                r["GridRowBrush"] = B("#1E293B");
                r["GridAltRowBrush"] = B("#273548");
                r["GridTextBrush"] = B("#E2E8F0");
                r["InputBackgroundBrush"] = B("#334155");
                r["InputBorderBrush"] = B("#475569");
            }
            else
            {
                mainGrid.Background = B("#F1F5F9");
                r["PageBackgroundBrush"] = B("#F1F5F9");
                r["CardBackgroundBrush"] = Brushes.White;
                r["GridHeaderBrush"] = B("#475569");
                r["LabelForegroundBrush"] = B("#64748B");
                r["ValueForegroundBrush"] = B("#1E293B");
                r["GridRowBrush"] = Brushes.White;
                r["GridAltRowBrush"] = B("#F8FAFC");
                r["GridTextBrush"] = B("#1E293B");
                r["InputBackgroundBrush"] = B("#F8FAFC");
                r["InputBorderBrush"] = B("#CBD5E1");
            }
            // Cards passed in get their background set directly, not through a resource key.
            var card = dark ? B("#1E293B") : Brushes.White;
            foreach (var b in cards) b.Background = card;
        }

        /// <summary>
        /// The dot turns green when ok is true and red otherwise.
        /// </summary>
        public static void Status(TextBlock txt, System.Windows.Shapes.Ellipse dot, string msg, bool ok)
        {
            txt.Text = msg;
            dot.Fill = B(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>Close this page (module pages are opened via SetContent(new X(...))).</summary>
        public static void Close(UserControl page)
        {
            // Inside the desktop window, that window closes the page. Otherwise the parent
            // ContentControl is emptied, and if neither applies nothing happens.
            if (Window.GetWindow(page) is desktop dw) dw.CloseCurrentPage();
            else if (page.Parent is ContentControl cc) cc.Content = null;  // last-resort fallback
        }

        /* One gate for every module screen: addon off -> close the page; no access
           -> out; otherwise apply the permission gating to the page's buttons. */
        public static bool Guard(UserControl page, string screenKey, int lang)
        {
            // Closing waits for Loaded, when the page has a window or parent for Close to find.
            // The false result tells the caller to stop setting up.
            if (!Work_Hub.Services.AddonGate.RequireAddon(AddonKey, lang))
            {
                page.Loaded += (_, _) => Close(page);
                return false;
            }
            // When access is refused, it returns without attaching button gating.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(page, Module, screenKey, true)) return false;
            // Button gating runs on Loaded, once the page's buttons exist in the tree. A call made
            // after Loaded has fired would never apply it.
            page.Loaded += (_, _) => Work_Hub.Services.PermissionGate.ApplyToButtons(page, Module, screenKey);
            return true;
        }

        // Reuse the Tools standard print window (code-based report).
        public static void Print(string title, string sub, string[] headers, double[] widths,
                                 List<string[]> rows, bool dark)
        {
            // With no rows, nothing is printed and no window opens.
            if (rows.Count == 0) return;
            // These fields are shared static report state, so each run clears sub-headers, widths,
            // heights and column labels left by the previous report.
            App.rep_hed1 = title; App.rep_sub_hed1 = sub; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            for (int i = 1; i <= 7; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
            for (int i = 8; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            App.doc_orin = "1";
            // At most nine columns are printed because only data1 to data9 are filled below.
            // Columns are 1-based in App, and a missing width defaults to 2.
            int cols = Math.Min(headers.Length, 9);
            for (int i = 0; i < cols; i++)
            { App.rep_cols[i + 1] = headers[i]; App.rep_cols_w[i + 1] = i < widths.Length ? widths[i] : 2; }

            // Each array holds rows + 1 slots while rows fill indices 0 to rows − 1, so the last
            // slot stays null. All data, signature and last arrays are reallocated so no earlier
            // report's values remain.
            int n = rows.Count + 1;
            App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
            App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
            App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
            App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
            App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
            App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
            App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
            App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
            App.data25 = new string[n]; App.data26 = new string[n];
            App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
            App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
            App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
            App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
            App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
            App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
            App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
            App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
            App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
            App.datalast13 = new string[n]; App.datalast14 = new string[n];
            App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

            // Cell [c][r] takes row r's column c. A row shorter than cols leaves nulls, and cells
            // beyond cols are dropped.
            var data = new[] { App.data1, App.data2, App.data3, App.data4, App.data5, App.data6, App.data7, App.data8, App.data9 };
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < cols && c < rows[r].Length; c++)
                    data[c][r] = rows[r][c];

            App.ReportName = title;
            // ShowDialog blocks until the preview window is closed.
            var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", title);
            win.ApplyTheme(dark);
            win.ShowDialog();
        }
    }
}
