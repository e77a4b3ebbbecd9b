/*
 * Writes report tables to an .xlsx workbook with the Open XML SDK. Save creates the package and
 * one shared stylesheet, then one worksheet per Sheet, giving each a unique valid name. BuildSheet
 * lays out each sheet from top to bottom, tracking the next row number: title and sub-lines, a
 * one- or two-row header, data or band rows, then an optional total row. It collects merge ranges
 * along the way and freezes the panes below the header. Rows are dictionaries looked up by
 * Col.Key, and the style constants are positions in the CellFormats list that Styles builds, so
 * the two must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Work_Hub.Services
{
    /// <summary>
    /// كاتب ملفات الإكسل للتقارير: أوراق بعنوان وأسطر فرعية، رأس أعمدة بمجموعات (عنوان أعلى
    /// للأعمدة المجمّعة)، صفوف بالقيم، وصف إجمالي لأعمدة الجمع. الصف الذي فيه "_band" = true
    /// شريط عنوان مجموعة يمتد عبر كل الأعمدة (نصه في أول عمود).
    /// </summary>
    public static class XlsxBook
    {
        /// <summary>
        /// Picks the cell style for values. DateTime values always get the date style and numbers
        /// get a number style whatever the kind, while Text is the only kind whose text cells are
        /// not centered.
        /// </summary>
        public enum Kind { Text, Center, Date, Int, Num, Money }

        /// <summary>
        /// Adjacent columns that share a non-empty Group are placed under one merged group header.
        /// </summary>
        public sealed class Col
        {
            private readonly double _width;

            public Col(string key, string group, string head, Kind kind, double width = 0, bool? sum = null)
            {
                Key = key;
                Group = group ?? "";
                Head = head ?? "";
                Kind = kind;
                _width = width;
                // When sum is not given, it defaults to true for Int, Num and Money; passing false
                // turns the total off for a numeric column.
                Sum = sum ?? (kind == Kind.Int || kind == Kind.Num || kind == Kind.Money);
            }

            public string Key { get; }
            public string Group { get; }
            public string Head { get; }
            public Kind Kind { get; }
            public bool Sum { get; }

            /// <summary>العرض بالحروف (0 = الافتراضي حسب النوع).</summary>
            public double Width => _width > 0 ? _width : Kind switch
            {
                Kind.Money => 13,
                Kind.Date => 12,
                Kind.Int => 8,
                Kind.Num => 10,
                Kind.Center => 12,
                _ => 20
            };
        }

        /// <summary>
        /// A row with no entry for a column's Key produces an empty styled cell. FreezeCols is
        /// clamped to the range 0 to Cols.Count.
        /// </summary>
        public sealed class Sheet
        {
            public string Name { get; set; } = "Sheet";
            public string Title { get; set; } = "";
            public List<string> SubLines { get; set; } = new();
            public string TotalLabel { get; set; } = "Total";
            public int FreezeCols { get; set; }
            public List<Col> Cols { get; set; } = new();
            public List<Dictionary<string, object>> Rows { get; set; } = new();
        }

        // أرقام الأنماط في CellFormats (انظر Styles)
        private const uint SText = 1, SCenter = 2, SDate = 3, SInt = 4, SNum = 5, SMoney = 6,
                           SHead = 7, STitle = 8, SSub = 9, SBand = 10, STotalText = 11,
                           STotalInt = 12, STotalNum = 13, STotalMoney = 14;

        /// <summary>يكتب الأوراق في ملف xlsx (rtl = الأوراق من اليمين لليسار).</summary>
        public static void Save(string path, IList<Sheet> sheets, bool rtl)
        {
            using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            var wbPart = doc.AddWorkbookPart();
            wbPart.Workbook = new Workbook();
            var styles = wbPart.AddNewPart<WorkbookStylesPart>();
            // Styles must be present because every cell refers to a CellFormats index through
            // StyleIndex.
            styles.Stylesheet = Styles();
            var sheetList = wbPart.Workbook.AppendChild(new Sheets());
            // Case-insensitive because Excel compares sheet names without regard to case, so
            // "Data" and "data" would clash.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // SheetId starts at 1 and increases by one for each sheet, in list order.
            uint id = 1;
            foreach (var sh in sheets)
            {
                var wsPart = wbPart.AddNewPart<WorksheetPart>();
                wsPart.Worksheet = BuildSheet(sh, rtl);
                sheetList.Append(new DocumentFormat.OpenXml.Spreadsheet.Sheet
                {
                    Id = wbPart.GetIdOfPart(wsPart),
                    SheetId = id++,
                    Name = SheetName(sh.Name, used)
                });
            }
            wbPart.Workbook.Save();
        }

        /// <summary>
        /// The append order at the end (sheet views, then columns, then data, then merges) follows
        /// the element order the worksheet schema requires.
        /// </summary>
        private static Worksheet BuildSheet(Sheet sh, bool rtl)
        {
            var cols = sh.Cols;
            // At least 1, so a sheet with no columns still gets rows; the n > 1 checks skip merges
            // that would cover only one cell.
            int n = Math.Max(1, cols.Count);
            var data = new SheetData();
            var merges = new List<string>();
            uint r = 1;

            // العنوان والأسطر الفرعية: كل سطر ممتد عبر الأعمدة
            if (!string.IsNullOrEmpty(sh.Title))
            {
                data.Append(TextRow(r, sh.Title, STitle));
                if (n > 1) merges.Add($"A{r}:{Letter(n - 1)}{r}");
                r++;
            }
            foreach (var line in sh.SubLines)
            {
                data.Append(TextRow(r, line, SSub));
                if (n > 1) merges.Add($"A{r}:{Letter(n - 1)}{r}");
                r++;
            }
            // The blank spacer row appears only if a title or sub-line was written. For example, a
            // title and two sub-lines fill rows 1 to 3, leave row 4 blank and start the header at
            // row 5.
            if (r > 1) r++; // سطر فارغ قبل الجدول

            // الرأس: صف المجموعات (إن وُجدت) ثم صف العناوين
            bool grouped = cols.Any(c => c.Group.Length > 0);
            // Example at r = 5 with columns Name, Basic(Pay), Allow(Pay), Note: Name is merged
            // over A5:A6, B5 holds "Pay" over the merge B5:C5, B6 and C6 hold Basic and Allow, and
            // Note is merged over D5:D6.
            if (grouped)
            {
                var gRow = new Row { RowIndex = r };
                var hRow = new Row { RowIndex = r + 1 };
                for (int i = 0; i < cols.Count; i++)
                {
                    var c = cols[i];
                    if (c.Group.Length == 0)
                    {
                        gRow.Append(Text(i, r, c.Head, SHead));
                        hRow.Append(Text(i, r + 1, "", SHead));
                        merges.Add($"{Letter(i)}{r}:{Letter(i)}{r + 1}");
                        continue;
                    }
                    int end = i;
                    while (end + 1 < cols.Count && cols[end + 1].Group == c.Group) end++;
                    for (int j = i; j <= end; j++)
                    {
                        gRow.Append(Text(j, r, j == i ? c.Group : "", SHead));
                        hRow.Append(Text(j, r + 1, cols[j].Head, SHead));
                    }
                    // A group with a single column gets its group title above its head, without a
                    // merge.
                    if (end > i) merges.Add($"{Letter(i)}{r}:{Letter(end)}{r}");
                    // Jumps to the span's last column so that the loop's i++ continues after the
                    // whole group.
                    i = end;
                }
                data.Append(gRow);
                data.Append(hRow);
                r += 2;
            }
            else
            {
                var hRow = new Row { RowIndex = r };
                for (int i = 0; i < cols.Count; i++) hRow.Append(Text(i, r, cols[i].Head, SHead));
                data.Append(hRow);
                r++;
            }
            // The last header row; it sets the frozen row split and the first scrollable row.
            uint headEnd = r - 1;
            // The first data row, used as the start of every SUM range. Band rows inside that
            // range hold only text, which SUM ignores.
            uint first = r;

            foreach (var row in sh.Rows)
            {
                var xr = new Row { RowIndex = r };
                // Only a boxed bool true marks a band; any other _band value leaves the row as an
                // ordinary data row.
                if (row.TryGetValue("_band", out var band) && band is bool b && b)
                {
                    // The band takes its text from the first column's key and spans all columns.
                    string text = cols.Count > 0 && row.TryGetValue(cols[0].Key, out var v0) ? Convert.ToString(v0, CultureInfo.InvariantCulture) : "";
                    xr.Append(Text(0, r, text ?? "", SBand));
                    if (n > 1) merges.Add($"A{r}:{Letter(n - 1)}{r}");
                }
                else
                {
                    for (int i = 0; i < cols.Count; i++)
                    {
                        // A missing key leaves v null, which ValueCell turns into an empty cell
                        // that still has borders.
                        row.TryGetValue(cols[i].Key, out var v);
                        xr.Append(ValueCell(i, r, v, cols[i].Kind));
                    }
                }
                data.Append(xr);
                r++;
            }

            // صف الإجمالي: أول عمود = التسمية، وأعمدة الجمع بصيغة SUM
            if (sh.Rows.Count > 0 && cols.Any(c => c.Sum))
            {
                // Written only when there is at least one row and at least one summing column.
                var tr = new Row { RowIndex = r };
                for (int i = 0; i < cols.Count; i++)
                {
                    var c = cols[i];
                    // The label is placed only when the first column does not sum; if it does sum,
                    // the total row has no label.
                    if (i == 0 && !c.Sum)
                    {
                        tr.Append(Text(0, r, sh.TotalLabel ?? "", STotalText));
                        continue;
                    }
                    if (!c.Sum)
                    {
                        tr.Append(Text(i, r, "", STotalText));
                        continue;
                    }
                    // The total is computed here and stored as the cached value so that viewers
                    // that do not recalculate still show it. Only values IsNumber accepts are
                    // added, matching SUM's handling of the text cells. For data rows 6 to 9 in
                    // column C, the formula is SUM(C6:C9) in row 10.
                    decimal total = 0m;
                    foreach (var row in sh.Rows)
                        if (row.TryGetValue(c.Key, out var v) && IsNumber(v)) total += Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    tr.Append(new Cell
                    {
                        CellReference = $"{Letter(i)}{r}",
                        StyleIndex = c.Kind == Kind.Money ? STotalMoney : c.Kind == Kind.Int ? STotalInt : STotalNum,
                        CellFormula = new CellFormula($"SUM({Letter(i)}{first}:{Letter(i)}{r - 1})"),
                        CellValue = new CellValue(total.ToString(CultureInfo.InvariantCulture))
                    });
                }
                data.Append(tr);
            }

            var ws = new Worksheet();
            var view = new SheetView { WorkbookViewId = 0U, RightToLeft = rtl };
            // Clamped, so a negative count freezes no columns and a count above the column total
            // freezes all of them.
            int fc = Math.Max(0, Math.Min(sh.FreezeCols, cols.Count));
            // HorizontalSplit freezes columns and VerticalSplit freezes every row through the
            // header, title lines included. For headEnd = 6 and fc = 1, scrolling starts at B7 in
            // the bottom-right pane.
            view.Append(new Pane
            {
                HorizontalSplit = fc > 0 ? new DoubleValue((double)fc) : null,
                VerticalSplit = (double)headEnd,
                TopLeftCell = $"{Letter(fc)}{headEnd + 1}",
                ActivePane = fc > 0 ? PaneValues.BottomRight : PaneValues.BottomLeft,
                State = PaneStateValues.Frozen
            });
            ws.Append(new SheetViews(view));
            // Skipped when there are no columns, because the cols element must contain at least
            // one col.
            if (cols.Count > 0)
            {
                var columns = new Columns();
                for (int i = 0; i < cols.Count; i++)
                    columns.Append(new Column { Min = (uint)i + 1, Max = (uint)i + 1, Width = cols[i].Width + 1, CustomWidth = true });
                ws.Append(columns);
            }
            ws.Append(data);
            if (merges.Count > 0)
                ws.Append(new MergeCells(merges.Select(m => new MergeCell { Reference = m })));
            return ws;
        }

        private static Row TextRow(uint r, string text, uint style)
        {
            var row = new Row { RowIndex = r };
            row.Append(Text(0, r, text ?? "", style));
            return row;
        }

        /// <summary>
        /// Inline strings avoid a shared string table, and Preserve keeps leading and trailing
        /// spaces.
        /// </summary>
        private static Cell Text(int col, uint r, string text, uint style) => new Cell
        {
            CellReference = $"{Letter(col)}{r}",
            DataType = CellValues.InlineString,
            InlineString = new InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text(text) { Space = SpaceProcessingModeValues.Preserve }),
            StyleIndex = style
        };

        /// <summary>
        /// Only these boxed types count as numbers; other integer types such as byte or uint, and
        /// numeric strings, are written as text.
        /// </summary>
        private static bool IsNumber(object v) => v is decimal || v is int || v is long || v is double || v is float || v is short;

        /// <summary>
        /// Numbers pass through decimal, so a double that decimal cannot hold (NaN, infinity or
        /// very large values) makes Convert.ToDecimal throw OverflowException.
        /// </summary>
        private static Cell ValueCell(int col, uint r, object v, Kind kind)
        {
            string cellRef = $"{Letter(col)}{r}";
            uint textStyle = kind == Kind.Text ? SText : SCenter;
            switch (v)
            {
                case null:
                    return new Cell { CellReference = cellRef, StyleIndex = textStyle };
                // Stored as an OLE Automation date serial number, and style 3 displays it through
                // the custom date format.
                case DateTime d:
                    return new Cell
                    {
                        CellReference = cellRef,
                        StyleIndex = SDate,
                        CellValue = new CellValue(d.ToOADate().ToString(CultureInfo.InvariantCulture))
                    };
                default:
                    if (IsNumber(v))
                        return new Cell
                        {
                            CellReference = cellRef,
                            StyleIndex = kind == Kind.Money ? SMoney : kind == Kind.Int ? SInt : SNum,
                            CellValue = new CellValue(Convert.ToDecimal(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))
                        };
                    // Any other object is written as its invariant-culture string; for example, a
                    // bool becomes "True".
                    return Text(col, r, Convert.ToString(v, CultureInfo.InvariantCulture) ?? "", textStyle);
            }
        }

        /// <summary>
        /// Converts a 0-based column index to letters in bijective base 26. Index 26 gives i = 27,
        /// which yields 'A' and then i = 1, giving 'A' again, so the result is "AA"; index 25 gives
        /// "Z".
        /// </summary>
        private static string Letter(int index)
        {
            string s = "";
            for (int i = index + 1; i > 0; i = (i - 1) / 26)
                s = (char)('A' + (i - 1) % 26) + s;
            return s;
        }

        // اسم الورقة: 31 حرفاً بلا : \ / ? * [ ] ولا يتكرر
        private static string SheetName(string name, HashSet<string> used)
        {
            // Characters not allowed in sheet names become spaces before trimming, so "Q1/Q2"
            // becomes "Q1 Q2" and an all-invalid name falls back to "Sheet".
            var clean = new string((name ?? "").Select(ch => ":\\/?*[]".IndexOf(ch) >= 0 ? ' ' : ch).ToArray()).Trim();
            if (clean.Length == 0) clean = "Sheet";
            if (clean.Length > 31) clean = clean.Substring(0, 31);
            string result = clean;
            // used.Add fails on a name already taken, so suffixes are tried from 2 upward: a
            // second "Summary" becomes "Summary (2)". The base is shortened first, so the suffixed
            // name still fits in 31 characters.
            for (int k = 2; !used.Add(result); k++)
            {
                string suffix = " (" + k + ")";
                result = (clean.Length + suffix.Length > 31 ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
            }
            return result;
        }

        /// <summary>
        /// Each list's position defines its id: fonts 0 to 3, fills 0 to 4 and borders 0 to 1. The
        /// first two fills are the None and Gray125 entries a stylesheet reserves, and the format
        /// order must match the S-constants.
        /// </summary>
        private static Stylesheet Styles()
        {
            var fonts = new Fonts(
                new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" }),
                new Font(new Bold(), new FontSize { Val = 11 }, new FontName { Val = "Calibri" }),
                new Font(new Bold(), new FontSize { Val = 14 }, new FontName { Val = "Calibri" }),
                new Font(new FontSize { Val = 10 }, new Color { Rgb = "FF64748B" }, new FontName { Val = "Calibri" }));
            Fill Solid(string rgb) => new Fill(new PatternFill(new ForegroundColor { Rgb = rgb }) { PatternType = PatternValues.Solid });
            var fills = new Fills(
                new Fill(new PatternFill { PatternType = PatternValues.None }),
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                Solid("FFE2E8F0"),   // 2 الرأس
                Solid("FFDBEAFE"),   // 3 شريط المجموعة
                Solid("FFF1F5F9"));  // 4 الإجمالي
            BorderPropertiesType Thin<T>() where T : BorderPropertiesType, new()
                => new T { Style = BorderStyleValues.Thin, Color = new Color { Rgb = "FFCBD5E1" } };
            var borders = new Borders(
                new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()),
                new Border(Thin<LeftBorder>(), Thin<RightBorder>(), Thin<TopBorder>(), Thin<BottomBorder>(), new DiagonalBorder()));
            // Custom number formats start at id 164 because lower ids are reserved for built-in
            // formats.
            var numFmts = new NumberingFormats(new NumberingFormat { NumberFormatId = 164, FormatCode = "yyyy-mm-dd" });

            // Each Apply flag is set only for a non-default id. An Alignment is added only when a
            // horizontal alignment or wrapping is requested, and it always centers the text
            // vertically.
            CellFormat F(uint font, uint fill, uint border, uint numFmt, HorizontalAlignmentValues? h = null, bool wrap = false)
            {
                var f = new CellFormat
                {
                    FontId = font, FillId = fill, BorderId = border, NumberFormatId = numFmt,
                    ApplyFont = font > 0, ApplyFill = fill > 0, ApplyBorder = border > 0, ApplyNumberFormat = numFmt > 0
                };
                if (h != null || wrap)
                {
                    f.Append(new Alignment
                    {
                        Horizontal = h.HasValue ? new EnumValue<HorizontalAlignmentValues>(h.Value) : null,
                        Vertical = VerticalAlignmentValues.Center,
                        WrapText = wrap ? new BooleanValue(true) : null
                    });
                    f.ApplyAlignment = true;
                }
                return f;
            }
            var center = HorizontalAlignmentValues.Center;
            var formats = new CellFormats(
                F(0, 0, 0, 0),                    // 0 الافتراضي
                F(0, 0, 1, 0),                    // 1 نص
                F(0, 0, 1, 0, center),            // 2 وسط
                F(0, 0, 1, 164, center),          // 3 تاريخ
                F(0, 0, 1, 3),                    // 4 عدد صحيح #,##0
                F(0, 0, 1, 0),                    // 5 رقم
                F(0, 0, 1, 4),                    // 6 مبلغ #,##0.00
                F(1, 2, 1, 0, center, true),      // 7 رأس
                F(2, 0, 0, 0),                    // 8 عنوان
                F(3, 0, 0, 0),                    // 9 سطر فرعي
                F(1, 3, 1, 0),                    // 10 شريط مجموعة
                F(1, 4, 1, 0),                    // 11 إجمالي نص
                F(1, 4, 1, 3),                    // 12 إجمالي عدد صحيح
                F(1, 4, 1, 0),                    // 13 إجمالي رقم
                F(1, 4, 1, 4));                   // 14 إجمالي مبلغ
            return new Stylesheet(numFmts, fonts, fills, borders, formats);
        }
    }
}
