/*
 * Turns a BarcodePrintRequest into a BarcodePrintData and hands it to BarcodeReport, which
 * previews, prints or exports it to PDF. Each public method builds the data, renders the report
 * and then outputs it, showing any exception as a message in the chosen language instead of
 * rethrowing. The constructor captures language, currency symbol, number format, company name and
 * logo path once, and every label reuses them. BuildItemsData expands each request item into one
 * label per copy and builds its display text, barcode value and price text. The request classes
 * carry layout sizes in millimetres, with defaults for an A4 sheet of 3 by 8 labels.
 */
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Reports;
using Work_Hub.Tools;

namespace Work_Hub.Services
{
    public class BarcodePrintService
    {
        private readonly int _language;
        private readonly string _currencySymbol;
        private readonly string _numberFormat;
        private readonly string _companyName;
        private readonly string _logoPath;

        /// <summary>
        /// Language 0 picks the Arabic company name and Arabic labels, and any other value picks
        /// English; fixed fallbacks replace a null currency symbol or number format.
        /// </summary>
        public BarcodePrintService(int language = 0)
        {
            _language = language;
            _currencySymbol = App.CurrencySymbol ?? "ر.ق";
            _numberFormat = App.NumberFormat ?? "N2";
            _companyName = _language == 0 ? App.CompanyNameAr : App.CompanyNameEn;
            // The logo is looked up as temp\logo\barcode.jpg under App.paths; LoadLogoImage and
            // HasLogo both check whether it exists.
            _logoPath = Path.Combine(App.paths + @"\temp", "logo", "barcode.jpg");
        }

        public void PrintWithPreview(BarcodePrintRequest request)
        {
            try
            {
                var printData = BuildPrintData(request);
                var report = new BarcodeReport(printData);
                // The report must be rendered before it is shown, printed or exported.
                report.Render();
                report.Show();
            }
            catch (Exception ex)
            {
                msgs.Show(_language == 0 ? "خطأ في الطباعة: " + ex.Message : "Print error: " + ex.Message);
            }
        }

        public void PrintDirect(BarcodePrintRequest request, string printerName = null)
        {
            try
            {
                var printData = BuildPrintData(request);
                var report = new BarcodeReport(printData);
                report.Render();

                // With a printer name it prints to that printer without a dialog; otherwise it
                // prints with the print dialog.
                if (!string.IsNullOrEmpty(printerName))
                {
                    report.PrinterSettings.PrinterName = printerName;
                    report.Print(false);
                }
                else
                {
                    report.Print(true);
                }
            }
            catch (Exception ex)
            {
                msgs.Show(_language == 0 ? "خطأ في الطباعة: " + ex.Message : "Print error: " + ex.Message);
            }
        }

        public void ExportToPdf(BarcodePrintRequest request, string filePath)
        {
            try
            {
                var printData = BuildPrintData(request);
                var report = new BarcodeReport(printData);
                report.Render();
                report.ExportDocument(StiExportFormat.Pdf, filePath);
            }
            catch (Exception ex)
            {
                msgs.Show(_language == 0 ? "خطأ في التصدير: " + ex.Message : "Export error: " + ex.Message);
            }
        }

        private BarcodePrintData BuildPrintData(BarcodePrintRequest request)
        {
            // HasLogo needs both the logo file and cohesive mode, while LogoImage is loaded
            // whenever the file exists; sizes are divided by 10, so a 65 mm sticker becomes 6.5.
            return new BarcodePrintData
            {
                // تحويل المليمتر إلى سنتيمتر لـ Stimulsoft
                PaperWidth = request.PaperWidth / 10.0,
                PaperHeight = request.PaperHeight / 10.0,
                TopMargin = request.TopMargin / 10.0,
                BottomMargin = request.BottomMargin / 10.0,
                RightMargin = request.RightMargin / 10.0,
                LeftMargin = request.LeftMargin / 10.0,
                Columns = request.Columns,
                Rows = request.Rows,
                StickerWidth = request.StickerWidth / 10.0,
                StickerHeight = request.StickerHeight / 10.0,
                StickerTopMargin = request.StickerTopMargin / 10.0,
                StickerBottomMargin = request.StickerBottomMargin / 10.0,
                StickerRightMargin = request.StickerRightMargin / 10.0,
                StickerLeftMargin = request.StickerLeftMargin / 10.0,
                IsCustomBarcode = request.IsCustomBarcode,
                IsStickerMode = request.IsStickerMode,
                IsPricingMode = request.IsPricingMode,
                IsCohesiveMode = request.IsCohesiveMode,
                StartPosition = request.StartPosition,
                CompanyName = _companyName,
                HasLogo = File.Exists(_logoPath) && request.IsCohesiveMode,
                LogoImage = LoadLogoImage(),
                Items = BuildItemsData(request)
            };
        }

        private BarcodeItemData[] BuildItemsData(BarcodePrintRequest request)
        {
            var items = new List<BarcodeItemData>();

            foreach (var item in request.Items)
            {
                // Scale mode prints one label per item, because Quantity is written into the
                // barcode as the weight instead of counting copies.
                int count = request.IsScaleMode ? 1 : item.Quantity;

                for (int i = 0; i < count; i++)
                {
                    var barcodeItem = new BarcodeItemData
                    {
                        ItemCode = item.ItemCode,
                        ItemName = item.ItemName,
                        Price = item.Price,
                        ProductionDate = item.ProductionDate,
                        ExpiryDate = item.ExpiryDate
                    };

                    barcodeItem.DisplayText = BuildDisplayText(item, request);
                    barcodeItem.BarcodeValue = BuildBarcodeValue(item, request);
                    // PriceText is empty when the price is zero or negative.
                    barcodeItem.PriceText = item.Price > 0 ? $"{_currencySymbol}{item.Price.ToString(_numberFormat)}" : "";
                    items.Add(barcodeItem);
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Lines come in this order: production date, expiry date, the name or names, then the
        /// price.
        /// </summary>
        private string BuildDisplayText(BarcodePrintRequestItem item, BarcodePrintRequest request)
        {
            var displayText = new System.Text.StringBuilder();

            if (request.ShowProduction && !string.IsNullOrWhiteSpace(item.ProductionDate))
            {
                string prodLabel = _language == 0 ? "الانتاج" : "Prod";
                displayText.AppendLine($"{prodLabel} {item.ProductionDate}");
            }

            if (request.ShowExpiry && !string.IsNullOrWhiteSpace(item.ExpiryDate))
            {
                string expLabel = _language == 0 ? "الصلاحية" : "Exp";
                displayText.AppendLine($"{expLabel} {item.ExpiryDate}");
            }

            if (request.IsBilingual)
            {
                // The names are looked up in the database once for each label copy, so an item
                // with quantity 5 queries five times.
                var names = GetItemNames(item.ItemCode);
                // Both names are printed only when both exist and differ; otherwise the request's
                // ItemName is used.
                if (!string.IsNullOrWhiteSpace(names.ArabicName) &&
                    !string.IsNullOrWhiteSpace(names.EnglishName) &&
                    names.ArabicName != names.EnglishName)
                {
                    displayText.AppendLine(names.ArabicName);
                    displayText.Append(names.EnglishName);
                }
                else
                {
                    displayText.Append(item.ItemName);
                }
            }
            else
            {
                displayText.Append(item.ItemName);
            }

            // In pricing mode the price is left out of the display text; PriceText still carries
            // it.
            if (item.Price > 0 && !request.IsPricingMode)
            {
                displayText.AppendLine();
                displayText.Append($"{_currencySymbol}{item.Price.ToString(_numberFormat)}");
            }

            return displayText.ToString();
        }

        /// <summary>
        /// Precedence is custom barcode, then scale format, then the expiry format, then the plain
        /// padded code.
        /// </summary>
        private string BuildBarcodeValue(BarcodePrintRequestItem item, BarcodePrintRequest request)
        {
            if (request.IsCustomBarcode)
                return item.ItemCode;

            if (request.IsScaleMode)
            {
                // Scale format: "99" + 5-digit PLU code + 5-digit quantity
                string plu = item.ItemCode.PadLeft(5, '0');
                // For example, code "123" with quantity 250 gives "99" + "00123" + "00250" =
                // "990012300250"; PadLeft never truncates, so longer codes or quantities make the
                // barcode longer.
                string weight = item.Quantity.ToString().PadLeft(5, '0');
                return "99" + plu + weight;
            }

            if (request.ShowExpiry && !string.IsNullOrWhiteSpace(item.ExpiryDate))
            {
                string expiryCode = ParseDateToCode(item.ExpiryDate);
                string itemCode = item.ItemCode.PadLeft(5, '0');
                // "9", a 5-digit code and a 6-digit date make at least 12 characters, so the outer
                // PadLeft only matters if the code is shorter than 5 digits before padding, which
                // it never is after padding.
                return ("9" + itemCode + expiryCode).PadLeft(12, '0');
            }

            // For example, "123" becomes "000000000123".
            return item.ItemCode.PadLeft(12, '0');
        }

        private string ParseDateToCode(string dateString)
        {
            try
            {
                // The parse uses the current culture, and a string that does not parse gives
                // "000000".
                if (DateTime.TryParse(dateString, out DateTime date))
                {
                    // Day, month and two-digit year, so the year keeps only its last two digits.
                    return $"{date.Day:00}{date.Month:00}{(date.Year % 100):00}";
                }
            }
            catch { }
            return "000000";
        }

        /// <summary>
        /// An empty pair, returned when no row matches or the query fails, makes BuildDisplayText
        /// fall back to ItemName.
        /// </summary>
        private (string ArabicName, string EnglishName) GetItemNames(string itemCode)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT aname, ename FROM item_code WHERE item_code = '" + (itemCode ?? "").Replace("'", "''") + "'");
                if (dt.Rows.Count > 0)
                {
                    return (dt.Rows[0]["aname"]?.ToString()?.Trim() ?? "", dt.Rows[0]["ename"]?.ToString()?.Trim() ?? "");
                }
            }
            catch { }
            return ("", "");
        }

        /// <summary>
        /// Returns null when there is no logo file or it cannot be read.
        /// </summary>
        private byte[] LoadLogoImage()
        {
            try
            {
                if (File.Exists(_logoPath))
                {
                    return File.ReadAllBytes(_logoPath);
                }
            }
            catch { }
            return null;
        }
    }

    /// <summary>
    /// All sizes are whole millimetres, which BuildPrintData converts by dividing by 10.
    /// </summary>
    public class BarcodePrintRequest
    {
        public bool IsCustomBarcode { get; set; }
        public bool ShowExpiry { get; set; }
        public bool ShowProduction { get; set; }
        public bool IsStickerMode { get; set; }
        public bool IsPricingMode { get; set; }
        public bool IsScaleMode { get; set; }
        public bool IsBilingual { get; set; }
        public bool IsCohesiveMode { get; set; }
        /// <summary>
        /// Passed through unchanged to the print data.
        /// </summary>
        public int StartPosition { get; set; }
        /// <summary>
        /// The defaults describe an A4 sheet (210 by 297 mm) laid out as 3 columns by 8 rows of 65
        /// by 30 mm stickers.
        /// </summary>
        public int PaperWidth { get; set; } = 210;
        public int PaperHeight { get; set; } = 297;
        public int TopMargin { get; set; } = 10;
        public int BottomMargin { get; set; } = 10;
        public int RightMargin { get; set; } = 5;
        public int LeftMargin { get; set; } = 5;
        public int Columns { get; set; } = 3;
        public int Rows { get; set; } = 8;
        public int StickerWidth { get; set; } = 65;
        public int StickerHeight { get; set; } = 30;
        public int StickerTopMargin { get; set; } = 2;
        public int StickerBottomMargin { get; set; } = 2;
        public int StickerRightMargin { get; set; } = 2;
        public int StickerLeftMargin { get; set; } = 2;
        public BarcodePrintRequestItem[] Items { get; set; } = Array.Empty<BarcodePrintRequestItem>();
    }

    public class BarcodePrintRequestItem
    {
        public string ItemCode { get; set; } = "";
        public string ItemName { get; set; } = "";
        public decimal Price { get; set; }
        public string? ProductionDate { get; set; }
        public string? ExpiryDate { get; set; }
        /// <summary>
        /// The number of label copies, or the weight written into the barcode in scale mode.
        /// </summary>
        public int Quantity { get; set; } = 1;
    }
}
