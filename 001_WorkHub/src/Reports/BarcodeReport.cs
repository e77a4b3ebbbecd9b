/*
 * Builds a Stimulsoft report in code that lays barcode labels out in a grid over one or more
 * custom-size pages. BarcodeReport reads one BarcodePrintData, which holds the sheet geometry,
 * mode flags, logo bytes and an array of BarcodeItemData. BuildReport splits the items into pages
 * of Columns × Rows slots, and CreateStickerComponents places each label's logo, header, barcode,
 * info text and optional price at absolute positions. Heights and fonts follow the mode flags and
 * the number of line-break characters in each item's DisplayText.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.BarCodes;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Engine;

namespace Work_Hub.Reports
{
    /// <summary>
    /// Holds no state beyond PrintData and the Pages it fills, so BuildReport needs PrintData set
    /// first; the data constructor does both in that order.
    /// </summary>
    public class BarcodeReport : StiReport
    {
        public BarcodePrintData PrintData { get; set; }

        /// <summary>
        /// Leaves Pages untouched; a caller using this constructor assigns PrintData and then calls
        /// BuildReport.
        /// </summary>
        public BarcodeReport() 
        {
            InitializeReport();
        }

        public BarcodeReport(BarcodePrintData data)
        {
            PrintData = data ?? throw new ArgumentNullException(nameof(data));
            InitializeReport();
            BuildReport();
        }

        private void InitializeReport()
        {
            // Compilation is switched off, and every component below gets literal values (Text,
            // CodeValue) rather than expressions.
            NeedsCompiling = false;
            EngineVersion = StiEngineVersion.EngineV2;
            ReferencedAssemblies = new[] { "System.Dll", "System.Drawing.Dll", "System.Windows.Forms.Dll", "System.Data.Dll", "System.Xml.Dll", "Stimulsoft.Controls.Dll", "Stimulsoft.Base.Dll", "Stimulsoft.Report.Dll" };
            ReportAlias = "BarcodeReport";
            ReportName = "BarcodeReport";
            // Every numeric size and offset in this class is therefore in centimeters.
            ReportUnit = StiReportUnitType.Centimeters;
            ScriptLanguage = StiReportLanguageType.CSharp;
            PrinterSettings = new Stimulsoft.Report.Print.StiPrinterSettings();
        }

        public void BuildReport()
        {
            // Returns before Pages.Clear, so with no data or no items any pages already in the
            // report stay as they were.
            if (PrintData == null || PrintData.Items.Length == 0)
                return;

            // Clearing first makes a repeated call rebuild the pages instead of appending to them.
            Pages.Clear();
            // With the defaults, 3 columns × 8 rows gives 24 slots per page.
            int totalPerPage = PrintData.Columns * PrintData.Rows;
            int totalItems = PrintData.Items.Length;
            int currentIndex = 0;
            int pageNumber = 0;
            // Zero-based slot where filling begins on the first page only; later pages start at
            // slot 0. With 30 items and a start of 5, page 1 fills slots 5–23 (19 items) and page
            // 2 fills slots 0–10 (11 items).
            int startPosition = PrintData.StartPosition;

            while (currentIndex < totalItems)
            {
                pageNumber++;
                var page = CreatePage(pageNumber);
                
                // If the start slot is at least totalPerPage, page 1 gets no items, is still
                // added, and filling begins on page 2.
                for (int i = pageNumber == 1 ? startPosition : 0; 
                     i < totalPerPage && currentIndex < totalItems; 
                     i++, currentIndex++)
                {
                    // Slots run left to right, then down: slot 7 with 3 columns gives row 2,
                    // column 1.
                    int row = i / PrintData.Columns;
                    int col = i % PrintData.Columns;
                    var item = PrintData.Items[currentIndex];
                    
                    // The running item index, not the slot, is passed on so component names stay
                    // distinct across all pages.
                    CreateStickerComponents(page, item, row, col, currentIndex);
                }
                
                Pages.Add(page);
            }

            EndRender += BarcodeReport_EndRender;
        }

        private StiPage CreatePage(int pageNumber)
        {
            // StiMargins takes left, right, top, bottom, which is the order the PrintData margins
            // are passed in.
            var page = new StiPage
            {
                Name = $"Page{pageNumber}",
                Guid = Guid.NewGuid().ToString("N"),
                PageHeight = PrintData.PaperHeight,
                PageWidth = PrintData.PaperWidth,
                PaperSize = PaperKind.Custom,
                Border = CreateTransparentBorder(),
                Brush = new StiSolidBrush(Color.Transparent),
                Margins = new StiMargins(PrintData.LeftMargin, PrintData.RightMargin, 
                                        PrintData.TopMargin, PrintData.BottomMargin),
                Report = this,
                Watermark = CreateWatermark()
            };
            return page;
        }

        private void CreateStickerComponents(StiPage page, BarcodeItemData item, int row, int col, int index)
        {
            // Only the left and top gaps enter the pitch: with the defaults, column 2 starts at 2
            // × (6.5 + 0.2) = 13.4 and row 3 starts at 3 × (3.0 + 0.2) = 9.6.
            double left = col * (PrintData.StickerWidth + PrintData.StickerLeftMargin);
            double top = row * (PrintData.StickerHeight + PrintData.StickerTopMargin);
            double textHeight = CalculateTextHeight(item);
            double barcodeHeight = CalculateBarcodeHeight(item, textHeight);
            double imageOffset = 0;

            // The logo is placed only when HasLogo is set and image bytes exist.
            if (PrintData.HasLogo && PrintData.LogoImage != null)
            {
                var image = CreateLogoImage(index, left, top);
                image.Page = page;
                image.Parent = page;
                page.Components.Add(image);
                // 2.1 is the logo's 2.0 width plus a 0.1 gap, and it shifts only the barcode to
                // the right.
                imageOffset = 2.1;
            }

            var headerText = CreateHeaderText(index, left, top, imageOffset);
            headerText.Page = page;
            headerText.Parent = page;
            page.Components.Add(headerText);

            // The barcode sits below the header band; CreateBarcode then adds a further 0.4 to
            // this top.
            var barcode = CreateBarcode(item, index, left + imageOffset, top + textHeight, barcodeHeight);
            barcode.Page = page;
            barcode.Parent = page;
            page.Components.Add(barcode);

            // The info text starts at the unclamped barcodeHeight computed here. For example, with
            // default data and DisplayText "A\nB": textHeight 0.4 + barcodeHeight 2.0 places it at
            // top + 2.4.
            var infoText = CreateInfoText(item, index, left, top + textHeight + barcodeHeight);
            infoText.Page = page;
            infoText.Parent = page;
            page.Components.Add(infoText);

            if (PrintData.IsPricingMode)
            {
                // The price box sits at fixed offsets of 2.0 right and 2.0 down within the
                // sticker.
                var priceText = CreatePriceText(item, index, left, top);
                priceText.Page = page;
                priceText.Parent = page;
                page.Components.Add(priceText);
            }
        }

        private StiImage CreateLogoImage(int index, double left, double top)
        {
            var image = new StiImage
            {
                Name = $"Logo{index}",
                ClientRectangle = new RectangleD(left, top + 0.6, 2.0, 1.5),
                CanBreak = true,
                CanShrink = true,
                Stretch = true,
                Border = CreateTransparentBorder(),
                Brush = new StiSolidBrush(Color.Transparent)
            };

            // A logo that fails to decode is ignored, leaving an empty image component.
            try
            {
                if (PrintData.LogoImage != null)
                {
                    image.Image = StiImageConverter.BytesToImage(PrintData.LogoImage);
                }
            }
            catch
            {
            }

            return image;
        }

        private StiText CreateHeaderText(int index, double left, double top, double imageOffset)
        {
            double availableWidth = PrintData.StickerWidth;
            
            // The header is 0.4 tall, or 0.6 with a logo; cohesive mode overrides both with 1.5.
            double headerHeight = PrintData.HasLogo ? 0.6 : 0.4;
            if (PrintData.IsCohesiveMode) headerHeight = 1.5;

            var text = new StiText
            {
                Name = $"Header{index}",
                ClientRectangle = new RectangleD(left, top, availableWidth, headerHeight),
                HorAlignment = StiTextHorAlignment.Center,
                VertAlignment = StiVertAlignment.Top,
                Border = CreateTransparentBorder(),
                Brush = new StiSolidBrush(Color.Transparent),
                TextBrush = new StiSolidBrush(Color.Black),
                Font = GetHeaderFont(),
                ShrinkFontToFit = true,
                Margins = new StiMargins(0, 0, 0, 0),
                TextQuality = StiTextQuality.Typographic,
                Text = PrintData.CompanyName ?? ""
            };

            return text;
        }

        private StiBarCode CreateBarcode(BarcodeItemData item, int index, double left, double top, double height)
        {
            double barcodeWidth = PrintData.StickerWidth;
            // The width gives up the 2.1 the logo occupies, and pricing mode replaces both width
            // and height with a fixed 3.5 × 1.0.
            if (PrintData.HasLogo) barcodeWidth -= 2.1;
            if (PrintData.IsPricingMode) 
            {
                barcodeWidth = 3.5;
                height = 1.0;
            }
            
            // Floors keep negative sizes from the height tables out of the layout: sticker mode
            // with the default 3.0 sticker yields 3.0 − 1.0 − 2.95 = −0.95, which becomes 0.5.
            barcodeWidth = Math.Max(barcodeWidth, 0.5);
            height = Math.Max(height, 0.5);

            var barcode = new StiBarCode
            {
                Name = $"Barcode{index}",
                ClientRectangle = new RectangleD(left, top + 0.4, barcodeWidth, height),
                BackColor = Color.Transparent,
                ForeColor = Color.Black,
                Border = CreateTransparentBorder(),
                Font = new Font("Arial", 8f, FontStyle.Bold, GraphicsUnit.Pixel),
                ShowLabelText = true,
                AutoScale = true,
                VertAlignment = StiVertAlignment.Bottom,
                ShiftMode = StiShiftMode.Both
            };

            // Custom barcodes use the automatic EAN-128 type; all others are encoded as EAN-13.
            if (PrintData.IsCustomBarcode)
            {
                barcode.BarCodeType = new StiEAN128AutoBarCodeType(13f, 1f);
            }
            else
            {
                barcode.BarCodeType = new StiEAN13BarCodeType(13f, 1f, StiEanSupplementType.None, null, true);
            }

            // The value is set in both places, and a null value becomes an empty string.
            barcode.Code.Value = item.BarcodeValue ?? "";
            barcode.CodeValue = item.BarcodeValue ?? "";

            return barcode;
        }

        private StiText CreateInfoText(BarcodeItemData item, int index, double left, double top)
        {
            double availableWidth = PrintData.StickerWidth;
            double textHeight = CalculateInfoTextHeight(item);

            var text = new StiText
            {
                Name = $"Info{index}",
                ClientRectangle = new RectangleD(left, top, availableWidth, textHeight),
                HorAlignment = StiTextHorAlignment.Center,
                Border = CreateTransparentBorder(),
                Brush = new StiSolidBrush(Color.Transparent),
                TextBrush = new StiSolidBrush(Color.Black),
                Font = GetInfoFont(),
                ShrinkFontToFit = true,
                WordWrap = true,
                Margins = new StiMargins(0, 0, 0, 0),
                Text = item.DisplayText ?? ""
            };

            return text;
        }

        private StiText CreatePriceText(BarcodeItemData item, int index, double left, double top)
        {
            var text = new StiText
            {
                Name = $"Price{index}",
                ClientRectangle = new RectangleD(left + 2.0, top + 2.0, 4.0, 0.75),
                HorAlignment = StiTextHorAlignment.Center,
                Border = CreateTransparentBorder(),
                Brush = new StiSolidBrush(Color.Transparent),
                TextBrush = new StiSolidBrush(Color.Black),
                Font = new Font("Arial", 15.5f, FontStyle.Bold, GraphicsUnit.Point),
                ShrinkFontToFit = true,
                WordWrap = true,
                Margins = new StiMargins(0, 0, 0, 0),
                Text = item.PriceText ?? ""
            };

            return text;
        }

        /// <summary>
        /// With no border sides enabled, nothing is drawn despite the black color and brush.
        /// </summary>
        private StiBorder CreateTransparentBorder()
        {
            return new StiBorder(
                StiBorderSides.None,
                Color.Black,
                1.0,
                StiPenStyle.Solid,
                false,
                4,
                new StiSolidBrush(Color.Black),
                false
            );
        }

        private StiWatermark CreateWatermark()
        {
            // The watermark has no text or image set; its brush is black at alpha 50.
            return new StiWatermark
            {
                Font = new Font("Arial", 100.0f),
                Image = null,
                TextBrush = new StiSolidBrush(Color.FromArgb(50, 0, 0, 0))
            };
        }

        private double CalculateTextHeight(BarcodeItemData item)
        {
            // Sticker mode is checked before pricing mode, so it wins when both flags are set; the
            // line-count tiers apply only when neither is set.
            if (PrintData.IsStickerMode) return 0.4;
            if (PrintData.IsPricingMode) return 2.25;

            int lines = CountLines(item.DisplayText);
            if (lines > 2) return 1.25;
            if (lines > 1) return 1.0;
            return 0.4;
        }

        private double CalculateBarcodeHeight(BarcodeItemData item, double textHeight)
        {
            // One centimeter of sticker height is reserved before the mode and line-count
            // deductions. With the default 3.0 height and two break characters, the result is 2.0
            // − 1.25 = 0.75.
            double available = PrintData.StickerHeight - 1.0;
            if (PrintData.IsStickerMode) return available - 2.95;
            if (PrintData.IsPricingMode) return available - 3.0;

            int lines = CountLines(item.DisplayText);
            if (lines > 2) return available - 1.5;
            if (lines > 1) return available - 1.25;
            return Math.Max(available, 0.5);
        }

        private double CalculateInfoTextHeight(BarcodeItemData item)
        {
            // In sticker mode the info text takes all but 1.25 of the sticker height, which is
            // 1.75 with the defaults.
            if (PrintData.IsStickerMode) return PrintData.StickerHeight - 1.25;
            if (PrintData.IsPricingMode) return 1.05;

            int lines = CountLines(item.DisplayText);
            if (lines > 2) return 1.25;
            if (lines > 1) return 1.0;
            return 0.75;
        }

        private Font GetHeaderFont()
        {
            // Cohesive mode takes precedence over sticker mode. The last argument is the GDI
            // character set, passed unchanged to every font here.
            if (PrintData.IsCohesiveMode) 
                return new Font("Arial", 17.5f, FontStyle.Bold, GraphicsUnit.Point, 0xb2);
            
            if (PrintData.IsStickerMode) 
                return new Font("Arial", 12.5f, FontStyle.Bold, GraphicsUnit.Point, 0xb2);
            
            return new Font("Arial", 10.5f, FontStyle.Bold, GraphicsUnit.Point, 0xb2);
        }

        private Font GetInfoFont()
        {
            // Pricing mode uses the smaller 10.5 pt info font, presumably to leave room for the
            // price text.
            if (PrintData.IsPricingMode)
                return new Font("Arial", 10.5f, FontStyle.Bold, GraphicsUnit.Point, 0xb2);
            
            return new Font("Arial", 15.5f, FontStyle.Bold, GraphicsUnit.Point, 0xb2);
        }

        private int CountLines(string? text)
        {
            // Counts break characters rather than lines, so single-line text returns 0 like empty
            // text, and "\r\n" counts as 2.
            if (string.IsNullOrEmpty(text)) return 0;
            int count = 0;
            foreach (char c in text)
            {
                if (c == '\n' || c == '\r') count++;
            }
            return count;
        }

        private void BarcodeReport_EndRender(object? sender, EventArgs e)
        {
            // Refreshes any attached viewer once rendering of the built pages ends.
            InvokeRefreshViewer();
        }
    }

    public class BarcodePrintData
    {
        /// <summary>
        /// The default paper is A4 in centimeters. The default 3 × 8 grid ends at 13.4 + 6.5 = 19.9
        /// across and 7 × 3.2 + 3.0 = 25.4 down, inside the 20.0 × 27.7 area left after the
        /// margins.
        /// </summary>
        public double PaperWidth { get; set; } = 21.0;
        public double PaperHeight { get; set; } = 29.7;
        public double TopMargin { get; set; } = 1.0;
        public double BottomMargin { get; set; } = 1.0;
        public double RightMargin { get; set; } = 0.5;
        public double LeftMargin { get; set; } = 0.5;
        public int Columns { get; set; } = 3;
        public int Rows { get; set; } = 8;
        public double StickerWidth { get; set; } = 6.5;
        public double StickerHeight { get; set; } = 3.0;
        public double StickerTopMargin { get; set; } = 0.2;
        public double StickerBottomMargin { get; set; } = 0.2;
        public double StickerRightMargin { get; set; } = 0.2;
        public double StickerLeftMargin { get; set; } = 0.2;
        public bool IsCustomBarcode { get; set; }
        public bool IsStickerMode { get; set; }
        public bool IsPricingMode { get; set; }
        public bool IsCohesiveMode { get; set; }
        public bool HasLogo { get; set; }
        public byte[] LogoImage { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// A zero-based slot index used by BuildReport for the first page only.
        /// </summary>
        public int StartPosition { get; set; }
        public BarcodeItemData[] Items { get; set; } = Array.Empty<BarcodeItemData>();
    }

    /// <summary>
    /// Of these fields, the report reads BarcodeValue, DisplayText and PriceText.
    /// </summary>
    public class BarcodeItemData
    {
        public string ItemCode { get; set; } = "";
        public string ItemName { get; set; } = "";
        public string BarcodeValue { get; set; } = "";
        public string DisplayText { get; set; } = "";
        public decimal Price { get; set; }
        public string PriceText { get; set; } = "";
        public string ProductionDate { get; set; }
        public string ExpiryDate { get; set; }
    }
}
