/*
 * Builds an A4 landscape Stimulsoft report in code that prints an attendance grid with one row per
 * employee and one column per day, laid out right to left. The constructor runs
 * InitializeComponent, which creates the page and its bands, places each text through Cell and
 * wires it to one of the GetValue handlers below. It also registers the Data business object in
 * the report dictionary so the data band can walk its Employees rows. During rendering the engine
 * calls the handlers: fixed labels return constant strings, company lines come from static
 * Work_Hub.App fields, and row cells read the current Employees record. After rendering, the
 * EndRender handler replaces the page-number text with a method that formats the final page count.
 */
using System;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Engine;
using Stimulsoft.Base;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report.Events;

namespace Observer
{
    public partial class AttendanceCalendarrep : StiReport
    {
        /// <summary>
        /// Page is 29.7 by 21 cm with a 0.5 cm margin on every side, leaving 28.7 cm of usable
        /// width; the bands and rows below are all sized to that 28.7.
        /// </summary>
        public StiPage Page1;
        /// <summary>
        /// Printed once at the top: four company lines in an 11 cm right column starting at x 17.7,
        /// four in an 11 cm left column starting at x 0, and the logo between them.
        /// </summary>
        public StiReportTitleBand ReportTitle1;
        /// <summary>
        /// Text5 to Text8 stack in 0.5 cm steps from y 0 to 1.5 in the right column, are
        /// right-aligned, and show comp5 to comp8 of Work_Hub.App.
        /// </summary>
        public StiText Text5;
        public StiText Text6;
        public StiText Text7;
        public StiText Text8;
        /// <summary>
        /// At x 13.15 and 2.4 cm wide, the logo's centre falls at 14.35, the middle of the 28.7 cm
        /// band; AspectRatio with Stretch scales the picture to the box without distorting it. The
        /// bytes are read from Work_Hub.App.logofile when the report object is built, not when it
        /// renders.
        /// </summary>
        public StiImage Image1;
        /// <summary>
        /// Text1 to Text4 mirror Text5 to Text8 on the left half: left-aligned, showing comp1 to
        /// comp4.
        /// </summary>
        public StiText Text1;
        public StiText Text2;
        public StiText Text3;
        public StiText Text4;
        /// <summary>
        /// Two half-width texts of 14.35 cm each: the page number on the right half and the date on
        /// the left half.
        /// </summary>
        public StiPageFooterBand PageFooter1;
        /// <summary>
        /// Gets its final wording only after rendering has ended; see txtPage__GetValue and
        /// CheckEndRenderRuntimes__EndRender.
        /// </summary>
        public StiText txtPage;
        public StiText txtFootDate;
        /// <summary>
        /// Repeated on every page: the title on the top row, month and print date on the second
        /// row, then at y 1 one bordered row of column captions that the Data1 cells match one for
        /// one.
        /// </summary>
        public StiPageHeaderBand PageHeader1;
        /// <summary>
        /// The code column is the rightmost, at x 27.5 and 1.2 wide so it ends exactly at the 28.7
        /// edge; the name column takes the 4 cm to its left, from 23.5 to 27.5.
        /// </summary>
        public StiText hdrCode;
        public StiText hdrName;
        /// <summary>
        /// Day captions run right to left in 0.6 cm steps: day n starts at 22.9 - 0.6 × (n - 1), so
        /// day 15 sits at 14.5 and day 31 at 4.9. Each has a d cell of the same number in Data1
        /// with the same x and width, so moving one without the other breaks the grid.
        /// </summary>
        public StiText hd1;
        public StiText hd2;
        public StiText hd3;
        public StiText hd4;
        public StiText hd5;
        public StiText hd6;
        public StiText hd7;
        public StiText hd8;
        public StiText hd9;
        public StiText hd10;
        public StiText hd11;
        public StiText hd12;
        public StiText hd13;
        public StiText hd14;
        public StiText hd15;
        public StiText hd16;
        public StiText hd17;
        public StiText hd18;
        public StiText hd19;
        public StiText hd20;
        public StiText hd21;
        public StiText hd22;
        public StiText hd23;
        public StiText hd24;
        public StiText hd25;
        public StiText hd26;
        public StiText hd27;
        public StiText hd28;
        public StiText hd29;
        public StiText hd30;
        public StiText hd31;
        /// <summary>
        /// The four totals columns, 1.2 cm each, fill x 0.1 to 4.9 to the left of day 31: present
        /// at 3.7, absent at 2.5, late at 1.3 and hours at 0.1.
        /// </summary>
        public StiText hdrPresent;
        public StiText hdrAbsent;
        public StiText hdrLate;
        public StiText hdrHours;
        public StiText txtTitle;
        public StiText txtMonth;
        public StiText txtPrintDate;
        /// <summary>
        /// Seven unbordered legend texts, each 4.1 cm wide, fill exactly 28.7 cm (7 × 4.1 = 28.7);
        /// lgdP is the rightmost at 24.6 and lgdHalf the leftmost at 0.
        /// </summary>
        public StiChildBand LegendBand;
        public StiText lgdP;
        public StiText lgdA;
        public StiText lgdL;
        public StiText lgdV;
        public StiText lgdH;
        public StiText lgdW;
        public StiText lgdHalf;
        /// <summary>
        /// Linked to the business object through BusinessObjectGuid; dCode to dHours reuse the
        /// header's x positions and widths at a height of 0.5, so each employee row lines up under
        /// its captions.
        /// </summary>
        public StiDataBand Data1;
        public StiText dCode;
        public StiText dName;
        public StiText d1;
        public StiText d2;
        public StiText d3;
        public StiText d4;
        public StiText d5;
        public StiText d6;
        public StiText d7;
        public StiText d8;
        public StiText d9;
        public StiText d10;
        public StiText d11;
        public StiText d12;
        public StiText d13;
        public StiText d14;
        public StiText d15;
        public StiText d16;
        public StiText d17;
        public StiText d18;
        public StiText d19;
        public StiText d20;
        public StiText d21;
        public StiText d22;
        public StiText d23;
        public StiText d24;
        public StiText d25;
        public StiText d26;
        public StiText d27;
        public StiText d28;
        public StiText d29;
        public StiText d30;
        public StiText d31;
        public StiText dPresent;
        public StiText dAbsent;
        public StiText dLate;
        public StiText dHours;
        /// <summary>
        /// Drawn straight on the page at y 2.5, in the gap between the title band, which ends at
        /// 2.4, and the page header, which starts at 2.8.
        /// </summary>
        public StiHorizontalLinePrimitive HorizontalLinePrimitive1;
        /// <summary>
        /// Created and registered in InitializeComponent; the d-cell handlers read its Employees
        /// member for the record the data band is on.
        /// </summary>
        public AttCalendarDataBusinessObject Data;

        /// <summary>
        /// Every component field is assigned only inside InitializeComponent and stays null until
        /// that call returns.
        /// </summary>
        public AttendanceCalendarrep()
        {
            this.InitializeComponent();
        }

        #region StiReport Designer generated code - do not modify
        /// <summary>
        /// Order matters here: each band gets its Page before Cell is called, because Cell copies
        /// band.Page into the text. The page's Components are cleared and refilled with the bands
        /// only after the bands are built, and Data is added to Dictionary.BusinessObjects so Data1
        /// can bind to it. Setting NeedsCompiling to false makes the engine use these compiled
        /// handlers instead of compiling script. EndRender is hooked last, to finish the
        /// page-number text.
        /// </summary>
        private void InitializeComponent()
        {
            this.NeedsCompiling = false;
            this.EngineVersion = StiEngineVersion.EngineV2;
            this.ReportAlias = "AttendanceCalendarrep";
            this.ReportName = "AttendanceCalendarrep";
            this.ReportUnit = StiReportUnitType.Centimeters;
            this.ScriptLanguage = StiReportLanguageType.CSharp;
            // 
            // Page1: A4 landscape
            // 
            this.Page1 = new StiPage();
            this.Page1.Name = "Page1";
            this.Page1.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page1.Orientation = StiPageOrientation.Landscape;
            this.Page1.PageWidth = 29.7;
            this.Page1.PageHeight = 21;
            this.Page1.Margins = new StiMargins(0.5, 0.5, 0.5, 0.5);
            this.Page1.Report = this;
            // 
            // ReportTitle1: company lines (Arabic right, English left) and logo
            // 
            this.ReportTitle1 = new StiReportTitleBand();
            this.ReportTitle1.ClientRectangle = new RectangleD(0, 0.2, 28.7, 2.2);
            this.ReportTitle1.Name = "ReportTitle1";
            this.ReportTitle1.Page = this.Page1;
            this.ReportTitle1.Parent = this.Page1;
            this.Text5 = this.Cell("Text5", this.ReportTitle1, 17.7, 0, 11, 0.5, this.Text5__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text6 = this.Cell("Text6", this.ReportTitle1, 17.7, 0.5, 11, 0.5, this.Text6__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text7 = this.Cell("Text7", this.ReportTitle1, 17.7, 1, 11, 0.5, this.Text7__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text8 = this.Cell("Text8", this.ReportTitle1, 17.7, 1.5, 11, 0.5, this.Text8__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Image1 = new StiImage();
            this.Image1.ClientRectangle = new RectangleD(13.15, 0, 2.4, 2);
            this.Image1.Name = "Image1";
            this.Image1.AspectRatio = true;
            this.Image1.Stretch = true;
            this.Image1.Image = Stimulsoft.Base.Drawing.StiImageConverter.BytesToImage(Work_Hub.App.logofile);
            this.Image1.Page = this.Page1;
            this.Image1.Parent = this.ReportTitle1;
            this.ReportTitle1.Components.Add(this.Image1);
            this.Text1 = this.Cell("Text1", this.ReportTitle1, 0, 0, 11, 0.5, this.Text1__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text2 = this.Cell("Text2", this.ReportTitle1, 0, 0.5, 11, 0.5, this.Text2__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text3 = this.Cell("Text3", this.ReportTitle1, 0, 1, 11, 0.5, this.Text3__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text4 = this.Cell("Text4", this.ReportTitle1, 0, 1.5, 11, 0.5, this.Text4__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            // 
            // PageFooter1
            // 
            this.PageFooter1 = new StiPageFooterBand();
            this.PageFooter1.ClientRectangle = new RectangleD(0, 19.5, 28.7, 0.6);
            this.PageFooter1.Name = "PageFooter1";
            this.PageFooter1.Page = this.Page1;
            this.PageFooter1.Parent = this.Page1;
            this.txtPage = this.Cell("txtPage", this.PageFooter1, 14.35, 0, 14.35, 0.5, this.txtPage__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.txtFootDate = this.Cell("txtFootDate", this.PageFooter1, 0, 0, 14.35, 0.5, this.txtFootDate__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            // 
            // PageHeader1: the day columns, right to left
            // 
            this.PageHeader1 = new StiPageHeaderBand();
            this.PageHeader1.ClientRectangle = new RectangleD(0, 2.8, 28.7, 1.6);
            this.PageHeader1.Name = "PageHeader1";
            this.PageHeader1.Page = this.Page1;
            this.PageHeader1.Parent = this.Page1;
            this.hdrCode = this.Cell("hdrCode", this.PageHeader1, 27.5, 1, 1.2, 0.6, this.hdrCode__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hdrName = this.Cell("hdrName", this.PageHeader1, 23.5, 1, 4, 0.6, this.hdrName__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd1 = this.Cell("hd1", this.PageHeader1, 22.9, 1, 0.6, 0.6, this.hd1__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd2 = this.Cell("hd2", this.PageHeader1, 22.3, 1, 0.6, 0.6, this.hd2__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd3 = this.Cell("hd3", this.PageHeader1, 21.7, 1, 0.6, 0.6, this.hd3__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd4 = this.Cell("hd4", this.PageHeader1, 21.1, 1, 0.6, 0.6, this.hd4__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd5 = this.Cell("hd5", this.PageHeader1, 20.5, 1, 0.6, 0.6, this.hd5__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd6 = this.Cell("hd6", this.PageHeader1, 19.9, 1, 0.6, 0.6, this.hd6__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd7 = this.Cell("hd7", this.PageHeader1, 19.3, 1, 0.6, 0.6, this.hd7__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd8 = this.Cell("hd8", this.PageHeader1, 18.7, 1, 0.6, 0.6, this.hd8__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd9 = this.Cell("hd9", this.PageHeader1, 18.1, 1, 0.6, 0.6, this.hd9__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd10 = this.Cell("hd10", this.PageHeader1, 17.5, 1, 0.6, 0.6, this.hd10__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd11 = this.Cell("hd11", this.PageHeader1, 16.9, 1, 0.6, 0.6, this.hd11__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd12 = this.Cell("hd12", this.PageHeader1, 16.3, 1, 0.6, 0.6, this.hd12__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd13 = this.Cell("hd13", this.PageHeader1, 15.7, 1, 0.6, 0.6, this.hd13__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd14 = this.Cell("hd14", this.PageHeader1, 15.1, 1, 0.6, 0.6, this.hd14__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd15 = this.Cell("hd15", this.PageHeader1, 14.5, 1, 0.6, 0.6, this.hd15__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd16 = this.Cell("hd16", this.PageHeader1, 13.9, 1, 0.6, 0.6, this.hd16__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd17 = this.Cell("hd17", this.PageHeader1, 13.3, 1, 0.6, 0.6, this.hd17__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd18 = this.Cell("hd18", this.PageHeader1, 12.7, 1, 0.6, 0.6, this.hd18__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd19 = this.Cell("hd19", this.PageHeader1, 12.1, 1, 0.6, 0.6, this.hd19__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd20 = this.Cell("hd20", this.PageHeader1, 11.5, 1, 0.6, 0.6, this.hd20__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd21 = this.Cell("hd21", this.PageHeader1, 10.9, 1, 0.6, 0.6, this.hd21__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd22 = this.Cell("hd22", this.PageHeader1, 10.3, 1, 0.6, 0.6, this.hd22__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd23 = this.Cell("hd23", this.PageHeader1, 9.7, 1, 0.6, 0.6, this.hd23__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd24 = this.Cell("hd24", this.PageHeader1, 9.1, 1, 0.6, 0.6, this.hd24__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd25 = this.Cell("hd25", this.PageHeader1, 8.5, 1, 0.6, 0.6, this.hd25__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd26 = this.Cell("hd26", this.PageHeader1, 7.9, 1, 0.6, 0.6, this.hd26__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd27 = this.Cell("hd27", this.PageHeader1, 7.3, 1, 0.6, 0.6, this.hd27__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd28 = this.Cell("hd28", this.PageHeader1, 6.7, 1, 0.6, 0.6, this.hd28__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd29 = this.Cell("hd29", this.PageHeader1, 6.1, 1, 0.6, 0.6, this.hd29__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd30 = this.Cell("hd30", this.PageHeader1, 5.5, 1, 0.6, 0.6, this.hd30__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hd31 = this.Cell("hd31", this.PageHeader1, 4.9, 1, 0.6, 0.6, this.hd31__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hdrPresent = this.Cell("hdrPresent", this.PageHeader1, 3.7, 1, 1.2, 0.6, this.hdrPresent__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hdrAbsent = this.Cell("hdrAbsent", this.PageHeader1, 2.5, 1, 1.2, 0.6, this.hdrAbsent__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hdrLate = this.Cell("hdrLate", this.PageHeader1, 1.3, 1, 1.2, 0.6, this.hdrLate__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hdrHours = this.Cell("hdrHours", this.PageHeader1, 0.1, 1, 1.2, 0.6, this.hdrHours__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.txtTitle = this.Cell("txtTitle", this.PageHeader1, 0, 0, 28.7, 0.5, this.txtTitle__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.txtMonth = this.Cell("txtMonth", this.PageHeader1, 14.35, 0.5, 14.35, 0.4, this.txtMonth__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.txtPrintDate = this.Cell("txtPrintDate", this.PageHeader1, 0, 0.5, 14.35, 0.4, this.txtPrintDate__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            // 
            // LegendBand
            // 
            this.LegendBand = new StiChildBand();
            this.LegendBand.ClientRectangle = new RectangleD(0, 4.6, 28.7, 0.5);
            this.LegendBand.Name = "LegendBand";
            this.LegendBand.Page = this.Page1;
            this.LegendBand.Parent = this.Page1;
            this.lgdP = this.Cell("lgdP", this.LegendBand, 24.6, 0, 4.1, 0.5, this.lgdP__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdA = this.Cell("lgdA", this.LegendBand, 20.5, 0, 4.1, 0.5, this.lgdA__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdL = this.Cell("lgdL", this.LegendBand, 16.4, 0, 4.1, 0.5, this.lgdL__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdV = this.Cell("lgdV", this.LegendBand, 12.3, 0, 4.1, 0.5, this.lgdV__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdH = this.Cell("lgdH", this.LegendBand, 8.2, 0, 4.1, 0.5, this.lgdH__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdW = this.Cell("lgdW", this.LegendBand, 4.1, 0, 4.1, 0.5, this.lgdW__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.lgdHalf = this.Cell("lgdHalf", this.LegendBand, 0, 0, 4.1, 0.5, this.lgdHalf__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            // 
            // Data1: one row for each of Data.Employees
            // 
            this.Data1 = new StiDataBand();
            this.Data1.ClientRectangle = new RectangleD(0, 5.3, 28.7, 0.5);
            this.Data1.Name = "Data1";
            this.Data1.BusinessObjectGuid = "att_employees_bo_guid";
            this.Data1.Page = this.Page1;
            this.Data1.Parent = this.Page1;
            this.dCode = this.Cell("dCode", this.Data1, 27.5, 0, 1.2, 0.5, this.dCode__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.dName = this.Cell("dName", this.Data1, 23.5, 0, 4, 0.5, this.dName__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d1 = this.Cell("d1", this.Data1, 22.9, 0, 0.6, 0.5, this.d1__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d2 = this.Cell("d2", this.Data1, 22.3, 0, 0.6, 0.5, this.d2__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d3 = this.Cell("d3", this.Data1, 21.7, 0, 0.6, 0.5, this.d3__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d4 = this.Cell("d4", this.Data1, 21.1, 0, 0.6, 0.5, this.d4__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d5 = this.Cell("d5", this.Data1, 20.5, 0, 0.6, 0.5, this.d5__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d6 = this.Cell("d6", this.Data1, 19.9, 0, 0.6, 0.5, this.d6__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d7 = this.Cell("d7", this.Data1, 19.3, 0, 0.6, 0.5, this.d7__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d8 = this.Cell("d8", this.Data1, 18.7, 0, 0.6, 0.5, this.d8__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d9 = this.Cell("d9", this.Data1, 18.1, 0, 0.6, 0.5, this.d9__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d10 = this.Cell("d10", this.Data1, 17.5, 0, 0.6, 0.5, this.d10__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d11 = this.Cell("d11", this.Data1, 16.9, 0, 0.6, 0.5, this.d11__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d12 = this.Cell("d12", this.Data1, 16.3, 0, 0.6, 0.5, this.d12__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d13 = this.Cell("d13", this.Data1, 15.7, 0, 0.6, 0.5, this.d13__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d14 = this.Cell("d14", this.Data1, 15.1, 0, 0.6, 0.5, this.d14__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d15 = this.Cell("d15", this.Data1, 14.5, 0, 0.6, 0.5, this.d15__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d16 = this.Cell("d16", this.Data1, 13.9, 0, 0.6, 0.5, this.d16__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d17 = this.Cell("d17", this.Data1, 13.3, 0, 0.6, 0.5, this.d17__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d18 = this.Cell("d18", this.Data1, 12.7, 0, 0.6, 0.5, this.d18__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d19 = this.Cell("d19", this.Data1, 12.1, 0, 0.6, 0.5, this.d19__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d20 = this.Cell("d20", this.Data1, 11.5, 0, 0.6, 0.5, this.d20__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d21 = this.Cell("d21", this.Data1, 10.9, 0, 0.6, 0.5, this.d21__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d22 = this.Cell("d22", this.Data1, 10.3, 0, 0.6, 0.5, this.d22__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d23 = this.Cell("d23", this.Data1, 9.7, 0, 0.6, 0.5, this.d23__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d24 = this.Cell("d24", this.Data1, 9.1, 0, 0.6, 0.5, this.d24__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d25 = this.Cell("d25", this.Data1, 8.5, 0, 0.6, 0.5, this.d25__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d26 = this.Cell("d26", this.Data1, 7.9, 0, 0.6, 0.5, this.d26__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d27 = this.Cell("d27", this.Data1, 7.3, 0, 0.6, 0.5, this.d27__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d28 = this.Cell("d28", this.Data1, 6.7, 0, 0.6, 0.5, this.d28__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d29 = this.Cell("d29", this.Data1, 6.1, 0, 0.6, 0.5, this.d29__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d30 = this.Cell("d30", this.Data1, 5.5, 0, 0.6, 0.5, this.d30__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.d31 = this.Cell("d31", this.Data1, 4.9, 0, 0.6, 0.5, this.d31__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.dPresent = this.Cell("dPresent", this.Data1, 3.7, 0, 1.2, 0.5, this.dPresent__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.dAbsent = this.Cell("dAbsent", this.Data1, 2.5, 0, 1.2, 0.5, this.dAbsent__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.dLate = this.Cell("dLate", this.Data1, 1.3, 0, 1.2, 0.5, this.dLate__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.dHours = this.Cell("dHours", this.Data1, 0.1, 0, 1.2, 0.5, this.dHours__GetValue, StiTextHorAlignment.Center, StiBorderSides.All);
            this.HorizontalLinePrimitive1 = new StiHorizontalLinePrimitive();
            this.HorizontalLinePrimitive1.ClientRectangle = new RectangleD(0, 2.5, 28.7, 0);
            this.HorizontalLinePrimitive1.Name = "HorizontalLinePrimitive1";
            this.HorizontalLinePrimitive1.Page = this.Page1;
            this.HorizontalLinePrimitive1.Parent = this.Page1;
            this.Page1.Components.Clear();
            this.Page1.Components.AddRange(new StiComponent[] {
            this.ReportTitle1,
            this.PageHeader1,
            this.LegendBand,
            this.Data1,
            this.PageFooter1,
            this.HorizontalLinePrimitive1});
            this.Pages.Clear();
            this.Pages.Add(this.Page1);
            this.Data = new AttCalendarDataBusinessObject();
            this.Dictionary.BusinessObjects.Add(this.Data);
            this.EndRender += new EventHandler(this.CheckEndRenderRuntimes__EndRender);
        }

        /// <summary>A text on a band (added to it).</summary>
        private StiText Cell(string name, StiContainer band, double x, double y, double w, double h, StiGetValueEventHandler getValue,
            StiTextHorAlignment align, StiBorderSides sides)
        {
            // Creates, places and attaches one text in a single call; x, y, w and h are in
            // centimetres, the report unit.
            var text = new StiText();
            text.Name = name;
            text.ClientRectangle = new RectangleD(x, y, w, h);
            // Every cell gets a solid black border 1 wide, drawn only on the sides passed in: None
            // for the title, footer and legend texts, All for the grid cells.
            text.Border = new StiBorder(sides, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            text.HorAlignment = align;
            text.VertAlignment = StiVertAlignment.Center;
            // Takes its page from the band, so band.Page must already be set when Cell is called.
            text.Page = band.Page;
            text.Parent = band;
            // Subscribes the handler that supplies this text's value during rendering.
            text.GetValue += getValue;
            // Adding the text to the band's Components rather than the page's is what makes it
            // render inside the band and repeat with it.
            band.Components.Add(text);
            // Returned so the caller can keep it in the matching field.
            return text;
        }
        #endregion StiReport Designer generated code - do not modify

        public void Text1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // The static field is read each time the cell renders, so a value set on Work_Hub.App
            // before rendering is the one printed.
            e.Value = Work_Hub.App.comp1;
        }

        public void Text2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp2;
        }

        public void Text3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp3;
        }

        public void Text4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp4;
        }

        public void Text5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp5;
        }

        public void Text6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp6;
        }

        public void Text7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp7;
        }

        public void Text8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp8;
        }

        /// <summary>
        /// Returns a placeholder rather than the final text, because the total page count is not
        /// settled while pages are still being produced.
        /// </summary>
        public void txtPage__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "#%#صفحة {PageNumber} من {TotalPageCount}";
            // Keeps the value with the printed text, so the EndRender step can rewrite it with the
            // result of txtPage_GetValue_End.
            e.StoreToPrinted = true;
        }

        private string txtPage_GetValue_End(StiComponent sender)
        {
            // Both numbers go through the report's ToString with the footer text as sender; for
            // page 2 of 5 this yields "صفحة 2 من 5".
            return "صفحة " + this.ToString(sender, this.PageNumber, true) + " من " + this.ToString(sender, this.TotalPageCount, true);
        }

        public void txtFootDate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // Returns a bracketed expression string instead of a value computed in C#, unlike the
            // d cells.
            e.Value = "[Date]";
        }

        public void hdrCode__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // The caption handlers return constant Arabic labels and use no data.
            e.Value = "الكود";
        }

        public void hdrName__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "الموظف";
        }

        public void hd1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // Day captions are fixed at 1 to 31 for any month, so all 31 columns print even when
            // the month is shorter.
            e.Value = "1";
        }

        public void hd2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "2";
        }

        public void hd3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "3";
        }

        public void hd4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "4";
        }

        public void hd5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "5";
        }

        public void hd6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "6";
        }

        public void hd7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "7";
        }

        public void hd8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "8";
        }

        public void hd9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "9";
        }

        public void hd10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "10";
        }

        public void hd11__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "11";
        }

        public void hd12__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "12";
        }

        public void hd13__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "13";
        }

        public void hd14__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "14";
        }

        public void hd15__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "15";
        }

        public void hd16__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "16";
        }

        public void hd17__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "17";
        }

        public void hd18__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "18";
        }

        public void hd19__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "19";
        }

        public void hd20__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "20";
        }

        public void hd21__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "21";
        }

        public void hd22__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "22";
        }

        public void hd23__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "23";
        }

        public void hd24__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "24";
        }

        public void hd25__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "25";
        }

        public void hd26__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "26";
        }

        public void hd27__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "27";
        }

        public void hd28__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "28";
        }

        public void hd29__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "29";
        }

        public void hd30__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "30";
        }

        public void hd31__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "31";
        }

        public void hdrPresent__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // The totals captions are constants, just like the day captions.
            e.Value = "حضور";
        }

        public void hdrAbsent__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "غياب";
        }

        public void hdrLate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "تأخر";
        }

        public void hdrHours__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "ساعات";
        }

        public void txtTitle__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // The title is constant and repeats on every page with the header.
            e.Value = "تقويم الحضور الشهري";
        }

        public void txtMonth__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // Like txtFootDate, this returns the bracketed expression text as the value instead of
            // reading Data.ReportMonth in C#.
            e.Value = "[Data.ReportMonth]";
        }

        public void txtPrintDate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // A constant prefix followed by a bracketed reference to Data.PrintDate, passed in one
            // string.
            e.Value = "تاريخ الطباعة: [Data.PrintDate]";
        }

        public void lgdP__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // Each legend entry is a constant string of a symbol, a letter and a label; nothing in
            // this report ties the letters to the values stored in the day fields.
            e.Value = "✅ P حاضر";
        }

        public void lgdA__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "❌ A غائب";
        }

        public void lgdL__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "⚠\uFE0F L متأخر";
        }

        public void lgdV__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "📋 V إجازة";
        }

        public void lgdH__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "🎉 H عطلة";
        }

        public void lgdW__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "⬜ W عطلة أسبوعية";
        }

        public void lgdHalf__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "🕐 ½ نصف يوم";
        }

        public void dCode__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // Reads the Employees record the data band is currently on; ToString with the cell as
            // sender turns it into display text.
            e.Value = this.ToString(sender, this.Data.Employees.EmpCode, true);
        }

        public void dName__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.EmpName, true);
        }

        public void d1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // d1 to d31 each read the day property with the same number, D1 to D31, and show it as
            // ToString converts it; the 0.6 cm cell does not shorten long values.
            e.Value = this.ToString(sender, this.Data.Employees.D1, true);
        }

        public void d2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D2, true);
        }

        public void d3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D3, true);
        }

        public void d4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D4, true);
        }

        public void d5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D5, true);
        }

        public void d6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D6, true);
        }

        public void d7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D7, true);
        }

        public void d8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D8, true);
        }

        public void d9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D9, true);
        }

        public void d10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D10, true);
        }

        public void d11__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D11, true);
        }

        public void d12__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D12, true);
        }

        public void d13__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D13, true);
        }

        public void d14__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D14, true);
        }

        public void d15__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D15, true);
        }

        public void d16__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D16, true);
        }

        public void d17__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D17, true);
        }

        public void d18__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D18, true);
        }

        public void d19__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D19, true);
        }

        public void d20__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D20, true);
        }

        public void d21__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D21, true);
        }

        public void d22__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D22, true);
        }

        public void d23__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D23, true);
        }

        public void d24__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D24, true);
        }

        public void d25__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D25, true);
        }

        public void d26__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D26, true);
        }

        public void d27__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D27, true);
        }

        public void d28__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D28, true);
        }

        public void d29__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D29, true);
        }

        public void d30__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D30, true);
        }

        public void d31__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.D31, true);
        }

        public void dPresent__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // The totals come straight from the record's own count and hours properties; this
            // report does not add up the day cells itself.
            e.Value = this.ToString(sender, this.Data.Employees.PresentCount, true);
        }

        public void dAbsent__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.AbsentCount, true);
        }

        public void dLate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.LateCount, true);
        }

        public void dHours__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            // TotalHours is printed through the same ToString conversion as the other cells, with
            // no number format set here.
            e.Value = this.ToString(sender, this.Data.Employees.TotalHours, true);
        }

        /// <summary>
        /// Runs once rendering has finished, when TotalPageCount is final.
        /// </summary>
        public void CheckEndRenderRuntimes__EndRender(object sender, EventArgs e)
        {
            // Replaces the placeholder from txtPage__GetValue with a delegate, so each printed
            // footer shows the text built by txtPage_GetValue_End.
            this.txtPage.SetText(new StiGetValue(this.txtPage_GetValue_End));
        }
    }
}
