/*
 * Builds a bilingual Arabic and English receipt voucher from a VoucherData record in three forms:
 * a self-contained HTML page with inline CSS for printing, a JSON payload posted to a share server
 * that answers with a link, and a prefilled WhatsApp message carrying a link. Company names come
 * from the first company_info row, address lines come from App.comp1 to comp8, and the logo comes
 * from App.logofile as an inline data URI. BuildHtml and UploadAsync both use AmountLabels,
 * CompanyNames and the pay-method helpers, so a change to those shows up in both outputs.
 * OpenWhatsApp embeds whatever url it is given, such as the one UploadAsync returns on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Work_Hub.Data;

namespace Work_Hub.Projects.Projects5
{
    /// <summary>Data for printing a receipt voucher.</summary>
    public class VoucherData
    {
        public string Code = "";            // customer_receipt.code (internal ref)
        public int VoucherNo;               // running voucher number (official)
        public DateTime Date = DateTime.Today;
        public string ReceivedFrom = "";
        public decimal Amount;
        /// <summary>
        /// Passed to AmountInWords.NamesFor for the unit labels and printed as the currency in both
        /// the voucher and the message.
        /// </summary>
        public string CurrencyCode = "QAR";
        /// <summary>
        /// BuildHtml clamps this to 0..3 for rounding and for the width of the fraction box, but
        /// UploadAsync sends it unclamped.
        /// </summary>
        public int Decimals = 2;
        /// <summary>
        /// Only the exact strings "Cheque" and "Transfer" are recognised by the label helpers,
        /// which show any other value as cash. The bank row in BuildHtml tests for exactly "Cash",
        /// so any other unrecognised value still shows that row.
        /// </summary>
        public string PayMethod = "Cash";   // Cash | Cheque | Transfer
        public string ChequeNo = "";
        public DateTime? ChequeDate;
        public string BankName = "";
        public string BeingFor = "";
        public string ProjectName = "";
        public string ReceivableCode = "";
        /// <summary>
        /// Filled in by the caller and printed as given; nothing here converts Amount to words.
        /// </summary>
        public string WordsAr = "";
        public string WordsEn = "";
        public string CancelReason = "";
        /// <summary>
        /// Adds a rotated overlay to the HTML and puts a cancelled marker first in the uploaded
        /// words list.
        /// </summary>
        public bool Cancelled;
    }

    /// <summary>
    /// Renders a receipt voucher as a printable/PDF-able HTML document.
    /// </summary>
    public static class ReceiptVoucherPrint
    {
        /// <summary>
        /// Null becomes an empty string before encoding, so callers can pass nullable fields
        /// directly into the markup.
        /// </summary>
        private static string H(string s) => WebUtility.HtmlEncode(s ?? "");

        /// <summary>Currency unit and sub-unit labels shown in the amount box.</summary>
        public static (string ar, string en) AmountLabels(VoucherData v)
        {
            // Only the currency code is passed to NamesFor; the two empty strings are passed
            // through as they stand.
            var c = AmountInWords.NamesFor(v.CurrencyCode, "", "");
            // Keeps the first word of the Arabic main unit and adds the code. For example, a
            // two-word MainAr "X Y" with code QAR gives "X QAR", and an empty MainAr gives just
            // "QAR".
            string main = ((c.MainAr.Length > 0 ? c.MainAr.Split(' ')[0] + " " : "") + v.CurrencyCode).Trim();
            // Joins the Arabic and English sub-unit names with a space. Trim removes the spare
            // space when either name is empty.
            string sub = ((c.SubAr.Length > 0 ? c.SubAr + " " : "") + c.SubEn).Trim();
            return (main, sub);
        }

        /// <summary>
        /// Any PayMethod other than Cheque or Transfer, including null or a typo, falls through to
        /// the cash label.
        /// </summary>
        public static string PayMethodAr(VoucherData v) => v.PayMethod switch
        {
            "Cheque" => "شيك",
            "Transfer" => "تحويل بنكي",
            _ => "نقداً",
        };

        public static string PayMethodEn(VoucherData v) => v.PayMethod switch
        {
            "Cheque" => "Cheque",
            "Transfer" => "Bank Transfer",
            _ => "Cash",
        };

        // ---------------------------------------------------------------
        private static string LogoDataUri()
        {
            try
            {
                var b = App.logofile;
                // The length check ensures b[0] and b[1] exist before the format is sniffed. A
                // missing or tiny logo yields "", so no img tag is written.
                if (b == null || b.Length < 8) return "";
                // Picks the MIME type from the first two bytes; an unrecognised signature is still
                // labelled PNG.
                string mime = (b[0] == 0x89 && b[1] == 0x50) ? "image/png"
                            : (b[0] == 0xFF && b[1] == 0xD8) ? "image/jpeg"
                            : (b[0] == 0x47 && b[1] == 0x49) ? "image/gif" : "image/png";
                return "data:" + mime + ";base64," + Convert.ToBase64String(b);
            }
            catch { return ""; }
        }

        private static (string ar, string en) CompanyNames()
        {
            try
            {
                // Uses SQL Server TOP 1, so only the first row counts if several exist. Any query
                // failure falls through to a pair of empty names.
                var t = DatabaseHelper.ExecuteQuery("SELECT TOP 1 company_name_ar, company_name_en FROM company_info");
                if (t.Rows.Count > 0)
                    return ((t.Rows[0]["company_name_ar"]?.ToString() ?? "").Trim(),
                            (t.Rows[0]["company_name_en"]?.ToString() ?? "").Trim());
            }
            catch { }
            return ("", "");
        }

        // ---------------------------------------------------------------
        public static string BuildHtml(VoucherData v)
        {
            // Invariant culture keeps dates as dd/MM/yyyy and number grouping the same whatever
            // the user's regional settings are.
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            var (coAr, coEn) = CompanyNames();
            var coArLines = new[] { App.comp5, App.comp6, App.comp7, App.comp8 }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            var coEnLines = new[] { App.comp1, App.comp2, App.comp3, App.comp4 }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            // The database name is used only when all four configured address lines for that
            // language are blank, so it never appears alongside them.
            if (coArLines.Count == 0 && coAr.Length > 0) coArLines.Add(coAr);
            if (coEnLines.Count == 0 && coEn.Length > 0) coEnLines.Add(coEn);
            string logo = LogoDataUri();
            // Decimals is clamped to 0..3, so factor is 1, 10, 100 or 1000. A value of 5 acts as
            // 3, and a negative value acts as 0.
            decimal factor = (decimal)Math.Pow(10, Math.Max(0, Math.Min(3, v.Decimals)));
            // Splits the rounded amount into the two boxes. For example, 1234.5678 with 2 decimals
            // rounds to 1234.57, giving intPart 1234 and fracPart round(0.57 * 100) = 57. With 0
            // decimals, fracPart is always 0.
            var amt = Math.Round(v.Amount, Math.Max(0, Math.Min(3, v.Decimals)), MidpointRounding.AwayFromZero);
            long intPart = (long)Math.Truncate(amt);
            long fracPart = (long)Math.Round((amt - intPart) * factor);

            // payLine carries its own markup, so each user value is encoded piece by piece here
            // and Row inserts the string unencoded. A cheque with no date shows an empty bold
            // span.
            string payLine = v.PayMethod == "Cheque"
                ? "شيك رقم / Cheque No. <b>" + H(v.ChequeNo) + "</b> &nbsp; بتاريخ / Date <b>" + (v.ChequeDate.HasValue ? v.ChequeDate.Value.ToString("dd/MM/yyyy", ci) : "") + "</b>"
                : H(PayMethodAr(v)) + " / " + H(PayMethodEn(v));

            var sb = new StringBuilder();
            sb.Append(@"<!DOCTYPE html><html><head><meta charset=""utf-8""><meta name=""viewport"" content=""width=device-width,initial-scale=1"">
<title>Receipt Voucher</title><style>
@page{size:A5 landscape;margin:7mm}
*{box-sizing:border-box}
body{margin:0;background:#eef2f7;font-family:'Segoe UI',Tahoma,Arial,sans-serif;color:#1e293b}
.sheet{width:196mm;min-height:134mm;margin:10px auto;background:#fff;border:2px solid #1e3a8a;border-radius:6px;padding:7mm 8mm;position:relative}
.head{display:grid;grid-template-columns:1fr auto 1fr;align-items:center;gap:10px;border-bottom:2px solid #1e3a8a;padding-bottom:5px}
.en{direction:ltr;text-align:left;font-size:13px;line-height:1.5}
.ar{direction:rtl;text-align:right;font-size:14px;line-height:1.5}
.en .cn,.ar .cn{font-size:17px;font-weight:700;color:#1e3a8a}
.logo img{max-height:90px;max-width:230px}
.title{display:flex;justify-content:space-between;align-items:center;margin:8px 0 6px}
.title .t{text-align:center;flex:1;font-weight:700;font-size:16px;color:#1e3a8a}
.title .t small{display:block;font-size:12px;font-weight:600}
.no{font-size:20px;font-weight:700;color:#b91c1c;direction:ltr}
.date{font-size:12px}
.amt{display:inline-grid;grid-template-columns:auto auto auto;border:1.5px solid #1e3a8a;border-radius:4px;font-size:12px;direction:ltr}
.amt div{padding:3px 10px;text-align:center;border-left:1px solid #94a3b8}
.amt div:first-child{border-left:0}
.amt .v{font-weight:700;font-size:14px}
.row{display:grid;grid-template-columns:auto 1fr auto;gap:8px;align-items:end;margin:7px 0;font-size:12px}
.row .val{border-bottom:1px dotted #64748b;min-height:20px;padding:0 6px;text-align:center;font-weight:600;font-size:13px}
.lbl-en{direction:ltr;white-space:nowrap}
.lbl-ar{direction:rtl;white-space:nowrap}
.sign{display:grid;grid-template-columns:repeat(3,1fr);gap:12px;margin-top:16px;text-align:center;font-size:11px}
.sign div{border-top:1px solid #64748b;padding-top:4px}
.cancel{position:absolute;inset:0;display:flex;align-items:center;justify-content:center;pointer-events:none}
.cancel span{transform:rotate(-18deg);border:5px solid #dc2626;color:#dc2626;font-size:42px;font-weight:800;padding:6px 24px;opacity:.35;border-radius:10px}
.ref{font-size:10px;color:#64748b;margin-top:6px;display:flex;justify-content:space-between}
@media print{body{background:#fff}.sheet{margin:0;border-radius:0}}
</style></head><body><div class=""sheet"">");

            // Header: English (company + address) | logo | Arabic (company + address)
            sb.Append(@"<div class=""head""><div class=""en"">");
            // The first line gets the cn class for the larger company-name style, and every line,
            // the first included, ends with a br.
            for (int i = 0; i < coEnLines.Count; i++) sb.Append(i == 0 ? "<span class=\"cn\">" + H(coEnLines[i]) + "</span>" : H(coEnLines[i])).Append("<br>");
            sb.Append("</div><div class=\"logo\">");
            if (logo.Length > 0) sb.Append("<img src=\"" + logo + "\" alt=\"\">");
            sb.Append("</div><div class=\"ar\">");
            for (int i = 0; i < coArLines.Count; i++) sb.Append(i == 0 ? "<span class=\"cn\">" + H(coArLines[i]) + "</span>" : H(coArLines[i])).Append("<br>");
            sb.Append("</div></div>");

            // Title bar: number + amount box | title | date
            sb.Append(@"<div class=""title"">");
            // The main and sub labels head the integer and fraction cells of the amount box.
            var (mainL, subL) = AmountLabels(v);
            sb.Append($@"<div><div class=""no"">No. {v.VoucherNo}</div>");
            // The integer part is grouped with N0 (1234 becomes "1,234"). The fraction is
            // zero-padded to the clamped Decimals but at least one digit, so 3 decimals and
            // fracPart 5 show "005", and 0 decimals show "0".
            sb.Append($@"<div class=""amt""><div>{H(mainL)}<br><span class=""v"">{intPart.ToString("N0", ci)}</span></div><div>{H(subL)}<br><span class=""v"">{fracPart.ToString(new string('0', Math.Max(1, Math.Min(3, v.Decimals))), ci)}</span></div><div>المبلغ<br>Amount</div></div></div>");
            sb.Append(@"<div class=""t"">سند قبض نقداً / شيك<small>Cash / Cheque Receipt Voucher</small></div>");
            sb.Append($@"<div class=""date"" style=""text-align:left;direction:ltr"">Date: <b>{v.Date.ToString("dd/MM/yyyy", ci)}</b> :التاريخ</div>");
            sb.Append(@"</div>");

            // Lines — English label on the left, Arabic label on the right
            Row("Received from Mr./Messrs.:", H(v.ReceivedFrom), "استلمت من السيد / السادة:");
            // The English words sit in their own ltr span so they read correctly below the Arabic
            // words in the shared cell.
            Row("The sum of (" + H(v.CurrencyCode) + "):", H(v.WordsAr) + "<br><span style=\"direction:ltr;display:inline-block\">" + H(v.WordsEn) + "</span>", "مبلغاً وقدره:");
            Row("By:", payLine, "نقداً / شيك رقم:");
            // The bank row appears for any method not exactly "Cash", and also for cash when a
            // bank name was entered.
            if (v.PayMethod != "Cash" || v.BankName.Length > 0)
                Row("Drawn on:", H(v.BankName), "على بنك:");
            string bf = H(v.BeingFor);
            // BeingFor and the project name are joined with an em dash. If BeingFor is empty, only
            // the project is shown, with no leading dash.
            if (!string.IsNullOrWhiteSpace(v.ProjectName)) bf += (bf.Length > 0 ? " — " : "") + H(v.ProjectName);
            Row("Being for:", bf, "وذلك عن:");

            // Signatures
            sb.Append(@"<div class=""sign""><div>توقيع المستلم<br>Receiver's Signature</div><div>توقيع المحاسب<br>Accountant's Signature</div><div>توقيع المدير<br>Manager's Signature</div></div>");
            // The reference line shows the internal code, followed by the receivable code only
            // when one is set.
            sb.Append($@"<div class=""ref""><span>{H(v.Code)}{(v.ReceivableCode.Length > 0 ? " · " + H(v.ReceivableCode) : "")}</span><span>Work Hub</span></div>");
            // Appended last inside the sheet. Because .sheet is position:relative and .cancel is
            // absolute with inset 0, the stamp covers the whole voucher without blocking clicks.
            if (v.Cancelled) sb.Append(@"<div class=""cancel""><span>ملغى / CANCELLED</span></div>");
            sb.Append(@"</div></body></html>");
            return sb.ToString();

            // Local function writing into the enclosing sb. The labels and val are inserted as raw
            // HTML, so every caller encodes user data before passing it in.
            void Row(string en1, string val, string ar1, bool ltrVal = false)
            {
                sb.Append($@"<div class=""row""><div class=""lbl-en"">{en1}</div><div class=""val""{(ltrVal ? " style=\"direction:ltr\"" : "")}>{val}</div><div class=""lbl-ar"">{ar1}</div></div>");
            }
        }

        // ---------------------------------------------------------------
        private static string SmallLogo()
        {
            try
            {
                var b = App.logofile;
                // A logo above the byte limit is left out of the upload payload; BuildHtml uses
                // LogoDataUri directly and has no such limit.
                if (b == null || b.Length < 8 || b.Length > 112640) return ""; // ≤110 KB
                return LogoDataUri();
            }
            catch { return ""; }
        }

        private static string BaseUrl
        {
            get
            {
                var u = (App.ServerUrl ?? "").Trim();
                if (string.IsNullOrWhiteSpace(u)) u = "https://www.share-server.example";
                if (!u.StartsWith("http", StringComparison.OrdinalIgnoreCase)) u = "https://" + u;
                return u.TrimEnd('/');
            }
        }

        /// <summary>
        /// One shared client is reused for every upload. A request longer than 30 seconds throws,
        /// and the catch in UploadAsync returns that message as the error.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Uploads the voucher to the server and returns a share URL.</summary>
        public static async Task<(bool ok, string url, string err)> UploadAsync(VoucherData v)
        {
            try
            {
                var baseUrl = BaseUrl;
                // When no token can be obtained, the helper's last error is reported, or "no
                // token" if it gave none.
                if (!await Work_Hub.Helpers.WhisperClient.EnsureTokenAsync(baseUrl))
                    return (false, "", string.IsNullOrWhiteSpace(Work_Hub.Helpers.WhisperClient.LastError) ? "no token" : Work_Hub.Helpers.WhisperClient.LastError);
                var token = Work_Hub.Helpers.WhisperClient.TokenIfAny(baseUrl);
                if (string.IsNullOrWhiteSpace(token)) return (false, "", "no token");

                var (coAr, coEn) = CompanyNames();
                // Language 0 selects Arabic for the labels, the title preference and the payment
                // text sent to the server.
                bool ar = App.Language == 0;
                var ci = System.Globalization.CultureInfo.InvariantCulture;
                var (mainU, subU) = AmountLabels(v);
                string payText = ar ? PayMethodAr(v) : PayMethodEn(v);
                // For a cheque the footer becomes, for example, "Cheque 123 — dd/MM/yyyy — bank",
                // with the date and bank segments left out when empty. For other methods, only a
                // non-empty bank name is appended.
                if (v.PayMethod == "Cheque") payText += " " + v.ChequeNo + (v.ChequeDate.HasValue ? " — " + v.ChequeDate.Value.ToString("dd/MM/yyyy", ci) : "") + (v.BankName.Length > 0 ? " — " + v.BankName : "");
                else if (v.BankName.Length > 0) payText += " — " + v.BankName;

                // The cancelled marker goes first, and blank entries are filtered out when the
                // payload is built, so missing English words leave no empty line.
                var words = new List<string> { v.WordsAr, v.WordsEn };
                if (v.Cancelled) words.Insert(0, ar ? "⛔ سند ملغى" : "⛔ CANCELLED");

                string line1 = ar ? (App.comp5 ?? "") : (App.comp1 ?? "");
                string line2 = ar ? (App.comp6 ?? "") : (App.comp2 ?? "");

                // The payload takes the shape of an invoice with a single item carrying the whole
                // amount and no VAT or margin, while rv holds the voucher-specific fields. The
                // date field joins the voucher date with the current clock time.
                var payload = new
                {
                    lang = ar ? "ar" : "en",
                    projectId = "receipt_voucher",
                    projectType = ar ? "سند قبض" : "Receipt Voucher",
                    orderNo = v.VoucherNo.ToString(ci),                              // رقم السند
                    date = v.Date.ToString("yyyy-MM-dd", ci) + " " + DateTime.Now.ToString("HH:mm", ci),
                    title = ar ? (coAr.Length > 0 ? coAr : coEn) : (coEn.Length > 0 ? coEn : coAr),
                    companyLine1 = line1,
                    companyLine2 = line2,
                    client = v.ProjectName ?? "",                                    // المشروع
                    customer = v.ReceivedFrom ?? "",
                    creatorEmail = App.UserName ?? "",
                    data = "",
                    vatEnabled = false,
                    currency = v.CurrencyCode ?? "",
                    items = new[] { new
                    {
                        // The item name falls back to a generic receipt label when BeingFor is
                        // blank.
                        name = string.IsNullOrWhiteSpace(v.BeingFor) ? (ar ? "سند قبض" : "Receipt") : v.BeingFor,  // اسم البند = وذلك عن
                        project = v.ProjectName ?? "",
                        code = v.ReceivableCode ?? "",
                        qty = 1m, unitPrice = v.Amount, unitCost = v.Amount, margin = 0m,
                    } },
                    baseItem = v.Amount, itemsMargin = 0m, subItemsTotal = 0m,
                    subtotal = v.Amount, remaining = v.Amount, vatIncluded = 0m,
                    footer = payText,
                    words = words.Where(x => !string.IsNullOrWhiteSpace(x)).ToList(),
                    // Voucher fields (إرشادات وتفاصيل السند)
                    rv = new
                    {
                        receivedFrom = v.ReceivedFrom ?? "",
                        amountNum = v.Amount,
                        decimals = v.Decimals,
                        dateStr = v.Date.ToString("dd/MM/yyyy", ci),
                        wordsAr = v.WordsAr ?? "",
                        wordsEn = v.WordsEn ?? "",
                        payMethod = v.PayMethod ?? "Cash",
                        chequeNo = v.ChequeNo ?? "",
                        chequeDate = v.ChequeDate.HasValue ? v.ChequeDate.Value.ToString("dd/MM/yyyy", ci) : "",
                        bankName = v.BankName ?? "",
                        beingFor = v.BeingFor ?? "",
                        project = v.ProjectName ?? "",
                        cancelled = v.Cancelled,
                        // Company names (AR/EN) + both address blocks
                        companyAr = coAr, companyEn = coEn,
                        addrAr = new[] { App.comp5, App.comp6, App.comp7, App.comp8 }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList(),
                        addrEn = new[] { App.comp1, App.comp2, App.comp3, App.comp4 }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList(),
                        logo = SmallLogo(),
                        // Currency unit + decimal label and reference codes
                        currencyCode = v.CurrencyCode ?? "",
                        mainUnit = mainU, subUnit = subU,
                        code = v.Code ?? "", receivableCode = v.ReceivableCode ?? "",
                    },
                };
                using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/share/v1/receipt");
                req.Headers.Add("X-Whisper-App", "workhub");
                req.Headers.Add("X-Whisper-Token", token);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                // The body is read before the status is checked, because the error message may
                // come from the JSON as well as from the status code.
                using var res = await Http.SendAsync(req);
                var text = await res.Content.ReadAsStringAsync();
                // A 401 drops the cached token, so the next upload fetches a new one instead of
                // reusing the rejected one.
                if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized) Work_Hub.Helpers.WhisperClient.ClearToken(baseUrl);
                // An empty body parses as an empty object, giving the "HTTP status" fallback
                // error. A non-JSON body throws and is reported through the catch.
                using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
                var root = doc.RootElement;
                var okJ = root.TryGetProperty("ok", out var o) && o.ValueKind == JsonValueKind.True;
                var url = root.TryGetProperty("url", out var u) ? u.GetString() ?? "" : "";
                var err = root.TryGetProperty("error", out var e) ? e.GetString() ?? "" : $"HTTP {(int)res.StatusCode}";
                // Success needs both ok set to true and a non-empty url; otherwise the server's
                // error text is returned, or the HTTP status when the server gave none.
                return (okJ && url.Length > 0) ? (true, url, "") : (false, "", err);
            }
            catch (Exception ex) { return (false, "", ex.Message); }
        }

        /// <summary>Opens WhatsApp with the customer's message and the voucher link.</summary>
        public static void OpenWhatsApp(VoucherData v, string url)
        {
            bool ar = App.Language == 0;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            // Falls back to a generic greeting when the payer's name is blank.
            string name = string.IsNullOrWhiteSpace(v.ReceivedFrom) ? (ar ? "عميلنا العزيز" : "Dear customer") : v.ReceivedFrom.Trim();
            // The amount is formatted by AmountInWords.Format with the raw Decimals, and the date
            // uses invariant dd/MM/yyyy like the printed voucher.
            string msg = ar
                ? $"مرحباً {name}،\nنفيدكم باستلام مبلغ {AmountInWords.Format(v.Amount, v.Decimals)} {v.CurrencyCode} بموجب سند القبض رقم {v.VoucherNo} بتاريخ {v.Date.ToString("dd/MM/yyyy", ci)}.\nللاطلاع على السند وحفظه:\n{url}"
                : $"Dear {name},\nWe confirm receipt of {AmountInWords.Format(v.Amount, v.Decimals)} {v.CurrencyCode} under receipt voucher No. {v.VoucherNo} dated {v.Date.ToString("dd/MM/yyyy", ci)}.\nView and save the voucher:\n{url}";
            // The wa.me link has no phone number, so the user chooses the chat. UseShellExecute is
            // needed for the URL to open in the default browser instead of being started as an
            // executable.
            Process.Start(new ProcessStartInfo("https://wa.me/?text=" + Uri.EscapeDataString(msg)) { UseShellExecute = true });
        }
    }
}
