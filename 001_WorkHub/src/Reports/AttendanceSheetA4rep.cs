/*
 * Builds a two-page A4 portrait attendance sheet on Stimulsoft's report engine and supplies the
 * text of every cell. The constructor runs InitializeComponent, which creates each page's title,
 * column header, data band bound to sheet and footer, and places every cell through Cell, which
 * attaches its GetValue handler. At render time the engine calls those handlers. Headers take
 * fixed labels or values from Observer.AttendanceSheetReport, data cells read a named column of
 * the current sheet row, and footers show the page count and print time. Both data bands run over
 * the same rows, so each row of sheet appears on page one (days 1-16) and again on page two (days
 * 17-31 and totals).
 */
using Observer;
#region Using
using System;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Dialogs;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Chart;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Base.Localization;
using Stimulsoft.Report.Events;
using Stimulsoft.Base;
#endregion

namespace Reports
{
    public partial class AttendanceSheetA4rep : Stimulsoft.Report.StiReport
    {
        /// <summary>
        /// Components of the first page, laid out in centimetres. A 21 by 29.7 cm sheet with 1 cm
        /// margins leaves a printable area 19 cm wide, and every band and every full row of cells
        /// adds up to that width.
        /// </summary>
        public StiPage Page1;
        public StiReportTitleBand ReportTitle1;
        public StiText Txt1;
        public StiText Txt2;
        public StiText Txt3;
        public StiPageFooterBand PageFooter1;
        public StiText Txt68;
        public StiText Txt69;
        public StiPageHeaderBand PageHeader1;
        public StiText Txt4;
        public StiText Txt5;
        public StiText Txt6;
        public StiText Txt7;
        public StiText Txt8;
        public StiText Txt9;
        public StiText Txt10;
        public StiText Txt11;
        /// <summary>
        /// From Txt12 to Txt43 the header holds sixteen day columns as stacked pairs, each cell
        /// 0.45 cm wide and 0.5 cm high. The even-numbered cell on top shows Dow(n) and the odd one
        /// below shows the day number n. The fixed columns before them end at 11.8 cm, and 16 ×
        /// 0.45 = 7.2 cm, so the last pair ends exactly at 19 cm.
        /// </summary>
        public StiText Txt12;
        public StiText Txt13;
        public StiText Txt14;
        public StiText Txt15;
        public StiText Txt16;
        public StiText Txt17;
        public StiText Txt18;
        public StiText Txt19;
        public StiText Txt20;
        public StiText Txt21;
        public StiText Txt22;
        public StiText Txt23;
        public StiText Txt24;
        public StiText Txt25;
        public StiText Txt26;
        public StiText Txt27;
        public StiText Txt28;
        public StiText Txt29;
        public StiText Txt30;
        public StiText Txt31;
        public StiText Txt32;
        public StiText Txt33;
        public StiText Txt34;
        public StiText Txt35;
        public StiText Txt36;
        public StiText Txt37;
        public StiText Txt38;
        public StiText Txt39;
        public StiText Txt40;
        public StiText Txt41;
        public StiText Txt42;
        public StiText Txt43;
        /// <summary>
        /// The data band repeats once per row of sheet, one 0.45 cm high line each. Its cells Txt44
        /// to Txt67 use the same x and width as the header columns above them, so changing a
        /// column's width means changing both sets or the grid stops lining up.
        /// </summary>
        public StiDataBand Data1;
        public StiText Txt44;
        public StiText Txt45;
        public StiText Txt46;
        public StiText Txt47;
        public StiText Txt48;
        public StiText Txt49;
        public StiText Txt50;
        public StiText Txt51;
        /// <summary>
        /// Txt52 to Txt67 are the day cells D1 to D16 under the header pairs, at x = 11.8 + 0.45 ×
        /// (day − 1). Day 16, for instance, starts at 11.8 + 6.75 = 18.55 cm.
        /// </summary>
        public StiText Txt52;
        public StiText Txt53;
        public StiText Txt54;
        public StiText Txt55;
        public StiText Txt56;
        public StiText Txt57;
        public StiText Txt58;
        public StiText Txt59;
        public StiText Txt60;
        public StiText Txt61;
        public StiText Txt62;
        public StiText Txt63;
        public StiText Txt64;
        public StiText Txt65;
        public StiText Txt66;
        public StiText Txt67;

        /// <summary>
        /// The second page has the same paper, margins and band positions as the first. The title
        /// sits at 0.2 cm and is 1.6 cm high, the header at 2.2 cm is 1 cm high, and the data
        /// starts at 3.6 cm. The footer at 27.1 cm is 0.6 cm high, so it ends at 27.7 cm, the
        /// printable height left by 29.7 cm minus two 1 cm margins.
        /// </summary>
        public StiPage Page2;
        public StiReportTitleBand ReportTitle2;
        public StiText Txt70;
        public StiText Txt71;
        public StiText Txt72;
        public StiPageFooterBand PageFooter2;
        public StiText Txt140;
        public StiText Txt141;
        public StiPageHeaderBand PageHeader2;

        /// <summary>
        /// Page two drops status, designation, department and work location, so its fixed columns
        /// (0.6 + 0.9 + 2.5 + 1.6) end at 5.6 cm. The fifteen day pairs run to 5.6 + 15 × 0.45 =
        /// 12.35 cm, and the six 0.85 cm total headers Txt107 to Txt112 reach 17.45 cm. Txt113 for
        /// remarks fills the last 1.55 cm to 19 cm.
        /// </summary>
        public StiText Txt73;
        public StiText Txt74;
        public StiText Txt75;
        public StiText Txt76;
        public StiText Txt77;
        public StiText Txt78;
        public StiText Txt79;
        public StiText Txt80;
        public StiText Txt81;
        public StiText Txt82;
        public StiText Txt83;
        public StiText Txt84;
        public StiText Txt85;
        public StiText Txt86;
        public StiText Txt87;
        public StiText Txt88;
        public StiText Txt89;
        public StiText Txt90;
        public StiText Txt91;
        public StiText Txt92;
        public StiText Txt93;
        public StiText Txt94;
        public StiText Txt95;
        public StiText Txt96;
        public StiText Txt97;
        public StiText Txt98;
        public StiText Txt99;
        public StiText Txt100;
        public StiText Txt101;
        public StiText Txt102;
        public StiText Txt103;
        public StiText Txt104;
        public StiText Txt105;
        public StiText Txt106;
        public StiText Txt107;
        public StiText Txt108;
        public StiText Txt109;
        public StiText Txt110;
        public StiText Txt111;
        public StiText Txt112;
        public StiText Txt113;
        /// <summary>
        /// Bound to the same data source name as Data1, so it runs over the same rows again. The
        /// S.N., EE NO. and LineLabel cells repeat here, which lets a line on page two be matched
        /// to its line on page one.
        /// </summary>
        public StiDataBand Data2;
        public StiText Txt114;
        public StiText Txt115;
        public StiText Txt116;
        public StiText Txt117;
        /// <summary>
        /// Txt118 to Txt132 carry D17 to D31 at x = 5.6 + 0.45 × (day − 17), matching the header
        /// pairs; day 31 lands at 11.9 cm. Their handlers are in
        /// AttendanceSheetA4rep.DayAndTotalValues.cs.
        /// </summary>
        public StiText Txt118;
        public StiText Txt119;
        public StiText Txt120;
        public StiText Txt121;
        public StiText Txt122;
        public StiText Txt123;
        public StiText Txt124;
        public StiText Txt125;
        public StiText Txt126;
        public StiText Txt127;
        public StiText Txt128;
        public StiText Txt129;
        public StiText Txt130;
        public StiText Txt131;
        public StiText Txt132;
        public StiText Txt133;
        public StiText Txt134;
        public StiText Txt135;
        public StiText Txt136;
        public StiText Txt137;
        public StiText Txt138;
        public StiText Txt139;

        /// <summary>
        /// The single data source both data bands read. It is created at the start of
        /// InitializeComponent, before any band refers to it. The bands find it through the name
        /// "sheet" in DataSourceName, so that string and the source's registered name must stay the
        /// same.
        /// </summary>
        public sheetDataSource sheet;

        /// <summary>
        /// InitializeComponent builds both pages and ends by calling InitializeComponent4. Once the
        /// constructor returns, every component field declared above has been assigned.
        /// </summary>
        public AttendanceSheetA4rep()
        {
            // Required for Stimulsoft Reports.NET
            InitializeComponent();
        }

        #region StiReport Designer generated code - do not modify
        // Report, pages, bands and texts (A4 portrait, cm); InitializeComponent4 sets the rest of the parents,
        // the bands' components, the pages and the "sheet" data source.
        private void InitializeComponent()
        {
            this.NeedsCompiling = false;
            this.EngineVersion = Stimulsoft.Report.Engine.StiEngineVersion.EngineV2;
            this.ReportAlias = "AttendanceSheetA4rep";
            this.ReportName = "AttendanceSheetA4rep";
            this.ReportUnit = StiReportUnitType.Centimeters;
            this.ScriptLanguage = StiReportLanguageType.CSharp;
            this.sheet = new sheetDataSource();
            // 
            // Page1: part 1 of 2 (days 1-16)
            // 
            this.Page1 = new StiPage();
            this.Page1.Name = "Page1";
            this.Page1.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page1.Orientation = StiPageOrientation.Portrait;
            this.Page1.PageWidth = 21D;
            this.Page1.PageHeight = 29.7D;
            this.Page1.Margins = new StiMargins(1D, 1D, 1D, 1D);
            this.Page1.Report = this;
            this.ReportTitle1 = new StiReportTitleBand();
            this.ReportTitle1.ClientRectangle = new RectangleD(0D, 0.2D, 19D, 1.6D);
            this.ReportTitle1.Name = "ReportTitle1";
            this.ReportTitle1.Page = this.Page1;
            this.ReportTitle1.Parent = this.Page1;
            this.Txt1 = this.Cell("Txt1", this.ReportTitle1, 0, 0, 19, 0.6, this.Txt1__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Txt2 = this.Cell("Txt2", this.ReportTitle1, 0, 0.6, 19, 0.5, this.Txt2__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Txt3 = this.Cell("Txt3", this.ReportTitle1, 0, 1.1, 19, 0.5, this.Txt3__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.PageHeader1 = new StiPageHeaderBand();
            this.PageHeader1.ClientRectangle = new RectangleD(0D, 2.2D, 19D, 1D);
            this.PageHeader1.Name = "PageHeader1";
            this.PageHeader1.Page = this.Page1;
            this.PageHeader1.Parent = this.Page1;
            this.Data1 = new StiDataBand();
            this.Data1.ClientRectangle = new RectangleD(0D, 3.6D, 19D, 0.45D);
            this.Data1.Name = "Data1";
            this.Data1.DataSourceName = "sheet";
            this.Data1.Page = this.Page1;
            this.Data1.Parent = this.Page1;
            this.PageFooter1 = new StiPageFooterBand();
            this.PageFooter1.ClientRectangle = new RectangleD(0D, 27.1D, 19D, 0.6D);
            this.PageFooter1.Name = "PageFooter1";
            this.PageFooter1.Page = this.Page1;
            this.PageFooter1.Parent = this.Page1;
            this.Txt68 = this.Cell("Txt68", this.PageFooter1, 0, 0, 9.5, 0.6, this.Txt68__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Txt69 = this.Cell("Txt69", this.PageFooter1, 9.5, 0, 9.5, 0.6, this.Txt69__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Txt4 = this.Cell("Txt4", this.PageHeader1, 0, 0, 0.6, 1, this.Txt4__GetValue);
            this.Txt5 = this.Cell("Txt5", this.PageHeader1, 0.6, 0, 0.9, 1, this.Txt5__GetValue);
            this.Txt6 = this.Cell("Txt6", this.PageHeader1, 1.5, 0, 1.3, 1, this.Txt6__GetValue);
            this.Txt7 = this.Cell("Txt7", this.PageHeader1, 2.8, 0, 2.8, 1, this.Txt7__GetValue);
            this.Txt8 = this.Cell("Txt8", this.PageHeader1, 5.6, 0, 1.6, 1, this.Txt8__GetValue);
            this.Txt9 = this.Cell("Txt9", this.PageHeader1, 7.2, 0, 1.5, 1, this.Txt9__GetValue);
            this.Txt10 = this.Cell("Txt10", this.PageHeader1, 8.7, 0, 1.5, 1, this.Txt10__GetValue);
            this.Txt11 = this.Cell("Txt11", this.PageHeader1, 10.2, 0, 1.6, 1, this.Txt11__GetValue);
            this.Txt12 = this.Cell("Txt12", this.PageHeader1, 11.8, 0, 0.45, 0.5, this.Txt12__GetValue);
            this.Txt13 = this.Cell("Txt13", this.PageHeader1, 11.8, 0.5, 0.45, 0.5, this.Txt13__GetValue);
            this.Txt14 = this.Cell("Txt14", this.PageHeader1, 12.25, 0, 0.45, 0.5, this.Txt14__GetValue);
            this.Txt15 = this.Cell("Txt15", this.PageHeader1, 12.25, 0.5, 0.45, 0.5, this.Txt15__GetValue);
            this.Txt16 = this.Cell("Txt16", this.PageHeader1, 12.7, 0, 0.45, 0.5, this.Txt16__GetValue);
            this.Txt17 = this.Cell("Txt17", this.PageHeader1, 12.7, 0.5, 0.45, 0.5, this.Txt17__GetValue);
            this.Txt18 = this.Cell("Txt18", this.PageHeader1, 13.15, 0, 0.45, 0.5, this.Txt18__GetValue);
            this.Txt19 = this.Cell("Txt19", this.PageHeader1, 13.15, 0.5, 0.45, 0.5, this.Txt19__GetValue);
            this.Txt20 = this.Cell("Txt20", this.PageHeader1, 13.6, 0, 0.45, 0.5, this.Txt20__GetValue);
            this.Txt21 = this.Cell("Txt21", this.PageHeader1, 13.6, 0.5, 0.45, 0.5, this.Txt21__GetValue);
            this.Txt22 = this.Cell("Txt22", this.PageHeader1, 14.05, 0, 0.45, 0.5, this.Txt22__GetValue);
            this.Txt23 = this.Cell("Txt23", this.PageHeader1, 14.05, 0.5, 0.45, 0.5, this.Txt23__GetValue);
            this.Txt24 = this.Cell("Txt24", this.PageHeader1, 14.5, 0, 0.45, 0.5, this.Txt24__GetValue);
            this.Txt25 = this.Cell("Txt25", this.PageHeader1, 14.5, 0.5, 0.45, 0.5, this.Txt25__GetValue);
            this.Txt26 = this.Cell("Txt26", this.PageHeader1, 14.95, 0, 0.45, 0.5, this.Txt26__GetValue);
            this.Txt27 = this.Cell("Txt27", this.PageHeader1, 14.95, 0.5, 0.45, 0.5, this.Txt27__GetValue);
            this.Txt28 = this.Cell("Txt28", this.PageHeader1, 15.4, 0, 0.45, 0.5, this.Txt28__GetValue);
            this.Txt29 = this.Cell("Txt29", this.PageHeader1, 15.4, 0.5, 0.45, 0.5, this.Txt29__GetValue);
            this.Txt30 = this.Cell("Txt30", this.PageHeader1, 15.85, 0, 0.45, 0.5, this.Txt30__GetValue);
            this.Txt31 = this.Cell("Txt31", this.PageHeader1, 15.85, 0.5, 0.45, 0.5, this.Txt31__GetValue);
            this.Txt32 = this.Cell("Txt32", this.PageHeader1, 16.3, 0, 0.45, 0.5, this.Txt32__GetValue);
            this.Txt33 = this.Cell("Txt33", this.PageHeader1, 16.3, 0.5, 0.45, 0.5, this.Txt33__GetValue);
            this.Txt34 = this.Cell("Txt34", this.PageHeader1, 16.75, 0, 0.45, 0.5, this.Txt34__GetValue);
            this.Txt35 = this.Cell("Txt35", this.PageHeader1, 16.75, 0.5, 0.45, 0.5, this.Txt35__GetValue);
            this.Txt36 = this.Cell("Txt36", this.PageHeader1, 17.2, 0, 0.45, 0.5, this.Txt36__GetValue);
            this.Txt37 = this.Cell("Txt37", this.PageHeader1, 17.2, 0.5, 0.45, 0.5, this.Txt37__GetValue);
            this.Txt38 = this.Cell("Txt38", this.PageHeader1, 17.65, 0, 0.45, 0.5, this.Txt38__GetValue);
            this.Txt39 = this.Cell("Txt39", this.PageHeader1, 17.65, 0.5, 0.45, 0.5, this.Txt39__GetValue);
            this.Txt40 = this.Cell("Txt40", this.PageHeader1, 18.1, 0, 0.45, 0.5, this.Txt40__GetValue);
            this.Txt41 = this.Cell("Txt41", this.PageHeader1, 18.1, 0.5, 0.45, 0.5, this.Txt41__GetValue);
            this.Txt42 = this.Cell("Txt42", this.PageHeader1, 18.55, 0, 0.45, 0.5, this.Txt42__GetValue);
            this.Txt43 = this.Cell("Txt43", this.PageHeader1, 18.55, 0.5, 0.45, 0.5, this.Txt43__GetValue);
            this.Txt44 = this.Cell("Txt44", this.Data1, 0, 0, 0.6, 0.45, this.Txt44__GetValue);
            this.Txt45 = this.Cell("Txt45", this.Data1, 0.6, 0, 0.9, 0.45, this.Txt45__GetValue);
            this.Txt46 = this.Cell("Txt46", this.Data1, 1.5, 0, 1.3, 0.45, this.Txt46__GetValue);
            this.Txt47 = this.Cell("Txt47", this.Data1, 2.8, 0, 2.8, 0.45, this.Txt47__GetValue, StiTextHorAlignment.Left);
            this.Txt48 = this.Cell("Txt48", this.Data1, 5.6, 0, 1.6, 0.45, this.Txt48__GetValue, StiTextHorAlignment.Left);
            this.Txt49 = this.Cell("Txt49", this.Data1, 7.2, 0, 1.5, 0.45, this.Txt49__GetValue, StiTextHorAlignment.Left);
            this.Txt50 = this.Cell("Txt50", this.Data1, 8.7, 0, 1.5, 0.45, this.Txt50__GetValue, StiTextHorAlignment.Left);
            this.Txt51 = this.Cell("Txt51", this.Data1, 10.2, 0, 1.6, 0.45, this.Txt51__GetValue);
            this.Txt52 = this.Cell("Txt52", this.Data1, 11.8, 0, 0.45, 0.45, this.Txt52__GetValue);
            this.Txt53 = this.Cell("Txt53", this.Data1, 12.25, 0, 0.45, 0.45, this.Txt53__GetValue);
            this.Txt54 = this.Cell("Txt54", this.Data1, 12.7, 0, 0.45, 0.45, this.Txt54__GetValue);
            this.Txt55 = this.Cell("Txt55", this.Data1, 13.15, 0, 0.45, 0.45, this.Txt55__GetValue);
            this.Txt56 = this.Cell("Txt56", this.Data1, 13.6, 0, 0.45, 0.45, this.Txt56__GetValue);
            this.Txt57 = this.Cell("Txt57", this.Data1, 14.05, 0, 0.45, 0.45, this.Txt57__GetValue);
            this.Txt58 = this.Cell("Txt58", this.Data1, 14.5, 0, 0.45, 0.45, this.Txt58__GetValue);
            this.Txt59 = this.Cell("Txt59", this.Data1, 14.95, 0, 0.45, 0.45, this.Txt59__GetValue);
            this.Txt60 = this.Cell("Txt60", this.Data1, 15.4, 0, 0.45, 0.45, this.Txt60__GetValue);
            this.Txt61 = this.Cell("Txt61", this.Data1, 15.85, 0, 0.45, 0.45, this.Txt61__GetValue);
            this.Txt62 = this.Cell("Txt62", this.Data1, 16.3, 0, 0.45, 0.45, this.Txt62__GetValue);
            this.Txt63 = this.Cell("Txt63", this.Data1, 16.75, 0, 0.45, 0.45, this.Txt63__GetValue);
            this.Txt64 = this.Cell("Txt64", this.Data1, 17.2, 0, 0.45, 0.45, this.Txt64__GetValue);
            this.Txt65 = this.Cell("Txt65", this.Data1, 17.65, 0, 0.45, 0.45, this.Txt65__GetValue);
            this.Txt66 = this.Cell("Txt66", this.Data1, 18.1, 0, 0.45, 0.45, this.Txt66__GetValue);
            this.Txt67 = this.Cell("Txt67", this.Data1, 18.55, 0, 0.45, 0.45, this.Txt67__GetValue);
            // 
            // Page2: part 2 of 2 (days 17-31, totals and remarks)
            // 
            this.Page2 = new StiPage();
            this.Page2.Name = "Page2";
            this.Page2.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page2.Orientation = StiPageOrientation.Portrait;
            this.Page2.PageWidth = 21D;
            this.Page2.PageHeight = 29.7D;
            this.Page2.Margins = new StiMargins(1D, 1D, 1D, 1D);
            this.ReportTitle2 = new StiReportTitleBand();
            this.ReportTitle2.ClientRectangle = new RectangleD(0D, 0.2D, 19D, 1.6D);
            this.ReportTitle2.Name = "ReportTitle2";
            this.ReportTitle2.Page = this.Page2;
            this.ReportTitle2.Parent = this.Page2;
            this.Txt70 = this.Cell("Txt70", this.ReportTitle2, 0, 0, 19, 0.6, this.Txt70__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Txt71 = this.Cell("Txt71", this.ReportTitle2, 0, 0.6, 19, 0.5, this.Txt71__GetValue, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Txt72 = this.Cell("Txt72", this.ReportTitle2, 0, 1.1, 19, 0.5, this.Txt72__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.PageHeader2 = new StiPageHeaderBand();
            this.PageHeader2.ClientRectangle = new RectangleD(0D, 2.2D, 19D, 1D);
            this.PageHeader2.Name = "PageHeader2";
            this.PageHeader2.Page = this.Page2;
            this.PageHeader2.Parent = this.Page2;
            this.Data2 = new StiDataBand();
            this.Data2.ClientRectangle = new RectangleD(0D, 3.6D, 19D, 0.45D);
            this.Data2.Name = "Data2";
            this.Data2.DataSourceName = "sheet";
            this.Data2.Page = this.Page2;
            this.Data2.Parent = this.Page2;
            this.PageFooter2 = new StiPageFooterBand();
            this.PageFooter2.ClientRectangle = new RectangleD(0D, 27.1D, 19D, 0.6D);
            this.PageFooter2.Name = "PageFooter2";
            this.PageFooter2.Page = this.Page2;
            this.PageFooter2.Parent = this.Page2;
            this.Txt140 = this.Cell("Txt140", this.PageFooter2, 0, 0, 9.5, 0.6, this.Txt140__GetValue, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Txt141 = this.Cell("Txt141", this.PageFooter2, 9.5, 0, 9.5, 0.6, this.Txt141__GetValue, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Txt73 = this.Cell("Txt73", this.PageHeader2, 0, 0, 0.6, 1, this.Txt73__GetValue);
            this.Txt74 = this.Cell("Txt74", this.PageHeader2, 0.6, 0, 0.9, 1, this.Txt74__GetValue);
            this.Txt75 = this.Cell("Txt75", this.PageHeader2, 1.5, 0, 2.5, 1, this.Txt75__GetValue);
            this.Txt76 = this.Cell("Txt76", this.PageHeader2, 4, 0, 1.6, 1, this.Txt76__GetValue);
            this.Txt77 = this.Cell("Txt77", this.PageHeader2, 5.6, 0, 0.45, 0.5, this.Txt77__GetValue);
            this.Txt78 = this.Cell("Txt78", this.PageHeader2, 5.6, 0.5, 0.45, 0.5, this.Txt78__GetValue);
            this.Txt79 = this.Cell("Txt79", this.PageHeader2, 6.05, 0, 0.45, 0.5, this.Txt79__GetValue);
            this.Txt80 = this.Cell("Txt80", this.PageHeader2, 6.05, 0.5, 0.45, 0.5, this.Txt80__GetValue);
            this.Txt81 = this.Cell("Txt81", this.PageHeader2, 6.5, 0, 0.45, 0.5, this.Txt81__GetValue);
            this.Txt82 = this.Cell("Txt82", this.PageHeader2, 6.5, 0.5, 0.45, 0.5, this.Txt82__GetValue);
            this.Txt83 = this.Cell("Txt83", this.PageHeader2, 6.95, 0, 0.45, 0.5, this.Txt83__GetValue);
            this.Txt84 = this.Cell("Txt84", this.PageHeader2, 6.95, 0.5, 0.45, 0.5, this.Txt84__GetValue);
            this.Txt85 = this.Cell("Txt85", this.PageHeader2, 7.4, 0, 0.45, 0.5, this.Txt85__GetValue);
            this.Txt86 = this.Cell("Txt86", this.PageHeader2, 7.4, 0.5, 0.45, 0.5, this.Txt86__GetValue);
            this.Txt87 = this.Cell("Txt87", this.PageHeader2, 7.85, 0, 0.45, 0.5, this.Txt87__GetValue);
            this.Txt88 = this.Cell("Txt88", this.PageHeader2, 7.85, 0.5, 0.45, 0.5, this.Txt88__GetValue);
            this.Txt89 = this.Cell("Txt89", this.PageHeader2, 8.3, 0, 0.45, 0.5, this.Txt89__GetValue);
            this.Txt90 = this.Cell("Txt90", this.PageHeader2, 8.3, 0.5, 0.45, 0.5, this.Txt90__GetValue);
            this.Txt91 = this.Cell("Txt91", this.PageHeader2, 8.75, 0, 0.45, 0.5, this.Txt91__GetValue);
            this.Txt92 = this.Cell("Txt92", this.PageHeader2, 8.75, 0.5, 0.45, 0.5, this.Txt92__GetValue);
            this.Txt93 = this.Cell("Txt93", this.PageHeader2, 9.2, 0, 0.45, 0.5, this.Txt93__GetValue);
            this.Txt94 = this.Cell("Txt94", this.PageHeader2, 9.2, 0.5, 0.45, 0.5, this.Txt94__GetValue);
            this.Txt95 = this.Cell("Txt95", this.PageHeader2, 9.65, 0, 0.45, 0.5, this.Txt95__GetValue);
            this.Txt96 = this.Cell("Txt96", this.PageHeader2, 9.65, 0.5, 0.45, 0.5, this.Txt96__GetValue);
            this.Txt97 = this.Cell("Txt97", this.PageHeader2, 10.1, 0, 0.45, 0.5, this.Txt97__GetValue);
            this.Txt98 = this.Cell("Txt98", this.PageHeader2, 10.1, 0.5, 0.45, 0.5, this.Txt98__GetValue);
            this.Txt99 = this.Cell("Txt99", this.PageHeader2, 10.55, 0, 0.45, 0.5, this.Txt99__GetValue);
            this.Txt100 = this.Cell("Txt100", this.PageHeader2, 10.55, 0.5, 0.45, 0.5, this.Txt100__GetValue);
            this.Txt101 = this.Cell("Txt101", this.PageHeader2, 11, 0, 0.45, 0.5, this.Txt101__GetValue);
            this.Txt102 = this.Cell("Txt102", this.PageHeader2, 11, 0.5, 0.45, 0.5, this.Txt102__GetValue);
            this.Txt103 = this.Cell("Txt103", this.PageHeader2, 11.45, 0, 0.45, 0.5, this.Txt103__GetValue);
            this.Txt104 = this.Cell("Txt104", this.PageHeader2, 11.45, 0.5, 0.45, 0.5, this.Txt104__GetValue);
            this.Txt105 = this.Cell("Txt105", this.PageHeader2, 11.9, 0, 0.45, 0.5, this.Txt105__GetValue);
            this.Txt106 = this.Cell("Txt106", this.PageHeader2, 11.9, 0.5, 0.45, 0.5, this.Txt106__GetValue);
            this.Txt107 = this.Cell("Txt107", this.PageHeader2, 12.35, 0, 0.85, 1, this.Txt107__GetValue);
            this.Txt108 = this.Cell("Txt108", this.PageHeader2, 13.2, 0, 0.85, 1, this.Txt108__GetValue);
            this.Txt109 = this.Cell("Txt109", this.PageHeader2, 14.05, 0, 0.85, 1, this.Txt109__GetValue);
            this.Txt110 = this.Cell("Txt110", this.PageHeader2, 14.9, 0, 0.85, 1, this.Txt110__GetValue);
            this.Txt111 = this.Cell("Txt111", this.PageHeader2, 15.75, 0, 0.85, 1, this.Txt111__GetValue);
            this.Txt112 = this.Cell("Txt112", this.PageHeader2, 16.6, 0, 0.85, 1, this.Txt112__GetValue);
            this.Txt113 = this.Cell("Txt113", this.PageHeader2, 17.45, 0, 1.55, 1, this.Txt113__GetValue);
            this.Txt114 = this.Cell("Txt114", this.Data2, 0, 0, 0.6, 0.45, this.Txt114__GetValue);
            this.Txt115 = this.Cell("Txt115", this.Data2, 0.6, 0, 0.9, 0.45, this.Txt115__GetValue);
            this.Txt116 = this.Cell("Txt116", this.Data2, 1.5, 0, 2.5, 0.45, this.Txt116__GetValue, StiTextHorAlignment.Left);
            this.Txt117 = this.Cell("Txt117", this.Data2, 4, 0, 1.6, 0.45, this.Txt117__GetValue);
            this.Txt118 = this.Cell("Txt118", this.Data2, 5.6, 0, 0.45, 0.45, this.Txt118__GetValue);
            this.Txt119 = this.Cell("Txt119", this.Data2, 6.05, 0, 0.45, 0.45, this.Txt119__GetValue);
            this.Txt120 = this.Cell("Txt120", this.Data2, 6.5, 0, 0.45, 0.45, this.Txt120__GetValue);
            this.Txt121 = this.Cell("Txt121", this.Data2, 6.95, 0, 0.45, 0.45, this.Txt121__GetValue);
            this.Txt122 = this.Cell("Txt122", this.Data2, 7.4, 0, 0.45, 0.45, this.Txt122__GetValue);
            this.Txt123 = this.Cell("Txt123", this.Data2, 7.85, 0, 0.45, 0.45, this.Txt123__GetValue);
            this.Txt124 = this.Cell("Txt124", this.Data2, 8.3, 0, 0.45, 0.45, this.Txt124__GetValue);
            this.Txt125 = this.Cell("Txt125", this.Data2, 8.75, 0, 0.45, 0.45, this.Txt125__GetValue);
            this.Txt126 = this.Cell("Txt126", this.Data2, 9.2, 0, 0.45, 0.45, this.Txt126__GetValue);
            this.Txt127 = this.Cell("Txt127", this.Data2, 9.65, 0, 0.45, 0.45, this.Txt127__GetValue);
            this.Txt128 = this.Cell("Txt128", this.Data2, 10.1, 0, 0.45, 0.45, this.Txt128__GetValue);
            this.Txt129 = this.Cell("Txt129", this.Data2, 10.55, 0, 0.45, 0.45, this.Txt129__GetValue);
            this.Txt130 = this.Cell("Txt130", this.Data2, 11, 0, 0.45, 0.45, this.Txt130__GetValue);
            this.Txt131 = this.Cell("Txt131", this.Data2, 11.45, 0, 0.45, 0.45, this.Txt131__GetValue);
            this.Txt132 = this.Cell("Txt132", this.Data2, 11.9, 0, 0.45, 0.45, this.Txt132__GetValue);
            this.Txt133 = this.Cell("Txt133", this.Data2, 12.35, 0, 0.85, 0.45, this.Txt133__GetValue);
            this.Txt134 = this.Cell("Txt134", this.Data2, 13.2, 0, 0.85, 0.45, this.Txt134__GetValue);
            this.Txt135 = this.Cell("Txt135", this.Data2, 14.05, 0, 0.85, 0.45, this.Txt135__GetValue);
            this.Txt136 = this.Cell("Txt136", this.Data2, 14.9, 0, 0.85, 0.45, this.Txt136__GetValue);
            this.Txt137 = this.Cell("Txt137", this.Data2, 15.75, 0, 0.85, 0.45, this.Txt137__GetValue);
            this.Txt138 = this.Cell("Txt138", this.Data2, 16.6, 0, 0.85, 0.45, this.Txt138__GetValue);
            this.Txt139 = this.Cell("Txt139", this.Data2, 17.45, 0, 1.55, 0.45, this.Txt139__GetValue, StiTextHorAlignment.Left);
            this.InitializeComponent4();
        }

        /// <summary>A bordered sheet cell on a band.</summary>
        private StiText Cell(string name, StiContainer band, double x, double y, double w, double h, StiGetValueEventHandler getValue,
            StiTextHorAlignment align = StiTextHorAlignment.Center, StiBorderSides sides = StiBorderSides.All)
        {
            // Called from InitializeComponent for every cell. The defaults give a centred cell
            // boxed on all sides, while the title and footer cells pass StiBorderSides.None and
            // their own alignment so they print without lines.
            var text = new StiText();
            text.Name = name;
            // x and y are relative to the band, not the page, so a data cell at y = 0 sits at the
            // top of its 0.45 cm row wherever the band is printed.
            text.ClientRectangle = new RectangleD(x, y, w, h);
            // Draws a black solid border of width 1 on the chosen sides. Neighbouring cells abut
            // exactly, so their shared sides coincide.
            text.Border = new StiBorder(sides, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            text.HorAlignment = align;
            text.VertAlignment = StiVertAlignment.Center;
            // Word wrap lets long labels such as "EMPLOYEE NAME AS PER QID" break over the 1 cm
            // header height instead of running past a narrow column.
            text.WordWrap = true;
            // text.Page is copied from the band, so the band's Page must already be set when Cell
            // is called. InitializeComponent assigns each band's Page and Parent before creating
            // its cells.
            text.Page = band.Page;
            text.Parent = band;
            // This subscription is what makes the engine call the handler to fill the cell. Each
            // handler only writes e.Value, so passing the wrong handler puts another cell's text
            // in this one.
            text.GetValue += getValue;
            return text;
        }
        #endregion StiReport Designer generated code - do not modify

        public void Txt1__GetValue(object sender, StiGetValueEventArgs e)
        {       


            // The company name is read from Observer.AttendanceSheetReport each time the cell
            // renders, so it must be set there before the report runs. Page two's Txt70 reads the
            // same value.
            e.Value = Observer.AttendanceSheetReport.CompanyName;

        }

        public void Txt2__GetValue(object sender, StiGetValueEventArgs e)
        {

            // The period title is likewise read from Observer.AttendanceSheetReport at render
            // time, and Txt71 repeats it on page two.
            e.Value = Observer.AttendanceSheetReport.PeriodTitle;


        }

        public void Txt3__GetValue(object sender, StiGetValueEventArgs e)
        {

            // A fixed legend for the day codes plus the part label. It is plain text and has no
            // link to the values the day cells actually print.
            e.Value = "Cell shows hours worked  |  P present  |  A Absent  |  V Vacation  |  S Sick  |  E Emergency  |  blank = Friday or Holiday        — Part 1 of 2: days 1-16";

        }

        public void Txt68__GetValue(object sender, StiGetValueEventArgs e)
        {

            // PageNumber and TotalPageCount count rendered pages, so with many rows one design
            // page can fill several printed pages. The third of five reads "Page 3 of 5".
            e.Value = "Page " + this.PageNumber + " of " + this.TotalPageCount;

        }

        public void Txt69__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Local clock time when the cell renders, written as four-digit year, month and day,
            // then 24-hour hours and minutes.
            e.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        }


        public void Txt4__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "S.N.";

        }

        public void Txt5__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "EE NO.";

        }

        public void Txt6__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "EMPLOYEE STATUS";

        }

        public void Txt7__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "EMPLOYEE NAME AS PER QID";

        }

        public void Txt8__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "DESIGNATION";

        }

        public void Txt9__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "DEPARTMENT";

        }

       

        public void Txt10__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "WORK LOCATION";

        }

        public void Txt11__GetValue(object sender, StiGetValueEventArgs e)
        {

            // DETAILS heads the LineLabel column that Txt51 fills.
            e.Value = "DETAILS";

        }

        public void Txt12__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Shows Dow(1) from Observer.AttendanceSheetReport above the literal day number in
            // Txt13. Each later pair passes its own day number, up to Dow(16) in Txt42.
            e.Value = Observer.AttendanceSheetReport.Dow(1);

        }

        public void Txt13__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Day numbers are fixed strings, so the columns here always run 1 to 16 whatever the
            // period. The values beneath them come from D1 to D16.
            e.Value = "1";

        }

        public void Txt14__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(2);

        }

        public void Txt15__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "2";

        }

        public void Txt16__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(3);

        }

        public void Txt17__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "3";

        }

        public void Txt18__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(4);

        }

        public void Txt19__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "4";

        }

        public void Txt20__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(5);

        }

        public void Txt21__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "5";

        }

        public void Txt22__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(6);

        }

        public void Txt23__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "6";

        }

        public void Txt24__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(7);

        }

        public void Txt25__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "7";

        }

        public void Txt26__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(8);

        }

        public void Txt27__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "8";

        }

        public void Txt28__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(9);

        }

        public void Txt29__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "9";

        }

        public void Txt30__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(10);

        }

        public void Txt31__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "10";

        }

        public void Txt32__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(11);

        }

        public void Txt33__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "11";

        }

        public void Txt34__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(12);

        }

        public void Txt35__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "12";

        }

        public void Txt36__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(13);

        }

        public void Txt37__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "13";

        }

        public void Txt38__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(14);

        }

        public void Txt39__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "14";

        }

        public void Txt40__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(15);

        }

        public void Txt41__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "15";

        }

        public void Txt42__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(16);

        }

        public void Txt43__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "16";

        }

        public void Txt44__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Reads Sn from the current row of sheet. Convert.ToString gives an empty string for
            // null, so a missing value prints as an empty cell.
            e.Value = Convert.ToString(sheet["Sn"]);

        }

        public void Txt45__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["EeNo"]);

        }

        public void Txt46__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["EmpStatus"]);

        }

        public void Txt47__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["EmpName"]);

        }

        public void Txt48__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["Designation"]);

        }

        public void Txt49__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["Department"]);

        }

        public void Txt50__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["WorkLocation"]);

        }

        public void Txt51__GetValue(object sender, StiGetValueEventArgs e)
        {

            // LineLabel fills the DETAILS column; Txt117 shows the same column on page two.
            e.Value = Convert.ToString(sheet["LineLabel"]);

        }

        public void Txt52__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Each day cell's column is the number in its handler's name minus 51. Txt52 reads D1
            // and Txt60 reads D9.
            e.Value = Convert.ToString(sheet["D1"]);

        }

        public void Txt53__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D2"]);

        }

        public void Txt54__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D3"]);

        }

        public void Txt55__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D4"]);

        }

        public void Txt56__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D5"]);

        }

        public void Txt57__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D6"]);

        }

        public void Txt58__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D7"]);

        }

        public void Txt59__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D8"]);

        }

        public void Txt60__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D9"]);

        }

        public void Txt61__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D10"]);

        }

        public void Txt62__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D11"]);

        }

        public void Txt63__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D12"]);

        }

        public void Txt64__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D13"]);

        }

        public void Txt65__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D14"]);

        }

        public void Txt66__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["D15"]);

        }

        public void Txt67__GetValue(object sender, StiGetValueEventArgs e)
        {

            // D16 ends page one; day 17 onward is read by Txt118 on page two.
            e.Value = Convert.ToString(sheet["D16"]);

        }

        public void Txt70__GetValue(object sender, StiGetValueEventArgs e)
        {

            // The same company name as Txt1, so both pages carry identical titles apart from the
            // part line.
            e.Value = Observer.AttendanceSheetReport.CompanyName;

        }

        public void Txt71__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.PeriodTitle;

        }

        public void Txt72__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Page two's third title line holds only the part label; the legend appears on page
            // one only.
            e.Value = "— Part 2 of 2: days 17-31, totals and remarks";

        }

        public void Txt140__GetValue(object sender, StiGetValueEventArgs e)
        {

            // The same counter as the first page's footer. Rendered pages are numbered across both
            // design pages, so page two's printed pages continue after page one's.
            e.Value = "Page " + this.PageNumber + " of " + this.TotalPageCount;

        }

        public void Txt141__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        }

        public void Txt73__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "S.N.";

        }

        public void Txt74__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "EE NO.";

        }

        public void Txt75__GetValue(object sender, StiGetValueEventArgs e)
        {

            // A shorter label than page one's, over a name column 2.5 cm wide instead of 2.8 cm.
            e.Value = "EMPLOYEE NAME";

        }

        public void Txt76__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "DETAILS";

        }

        public void Txt77__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Dow(17) heads the first day column of page two, with the literal "17" below it in
            // Txt78. The pairs continue to Dow(31) in Txt105.
            e.Value = Observer.AttendanceSheetReport.Dow(17);

        }

        public void Txt78__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "17";

        }

        public void Txt79__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(18);

        }

        public void Txt80__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "18";

        }

        public void Txt81__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(19);

        }

        public void Txt82__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "19";

        }

        public void Txt83__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(20);

        }

        public void Txt84__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "20";

        }

        public void Txt85__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(21);

        }

        public void Txt86__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "21";

        }

        public void Txt87__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(22);

        }

        public void Txt88__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "22";

        }

        public void Txt89__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(23);

        }

        public void Txt90__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "23";

        }

        public void Txt91__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(24);

        }

        public void Txt92__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "24";

        }

        public void Txt93__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(25);

        }

        public void Txt94__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "25";

        }

        public void Txt95__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(26);

        }

        public void Txt96__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "26";

        }

        public void Txt97__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(27);

        }

        public void Txt98__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "27";

        }

        public void Txt99__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(28);

        }

        public void Txt100__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "28";

        }

        public void Txt101__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(29);

        }

        public void Txt102__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "29";

        }

        public void Txt103__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(30);

        }

        public void Txt104__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "30";

        }

        public void Txt105__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Day 31's header is always present, whatever the length of the month, and the rows
            // still read D31 beneath it.
            e.Value = Observer.AttendanceSheetReport.Dow(31);

        }

        public void Txt106__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "31";

        }

        public void Txt107__GetValue(object sender, StiGetValueEventArgs e)
        {

            // The first of six total headers, each 0.85 cm wide and the full 1 cm high, above
            // Txt133 to Txt138 in the same order.
            e.Value = "NORMAL DAY OT";

        }

        public void Txt108__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "HOLIDAY / FRIDAY OT";

        }

        public void Txt109__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "ABSENT DAY/S";

        }

        public void Txt110__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "SICK LEAVE DAY/S";

        }

        public void Txt111__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "VACATION / EMERGENCY";

        }

        public void Txt112__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "TOTAL WORK DAYS";

        }

        public void Txt113__GetValue(object sender, StiGetValueEventArgs e)
        {

            // REMARKS heads the last column, 1.55 cm wide, which Txt139 fills.
            e.Value = "REMARKS";

        }

        public void Txt114__GetValue(object sender, StiGetValueEventArgs e)
        {

            // Repeats page one's serial number column, read from the same Sn column.
            e.Value = Convert.ToString(sheet["Sn"]);

        }

        public void Txt115__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["EeNo"]);

        }

        public void Txt116__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Convert.ToString(sheet["EmpName"]);

        }

        public void Txt117__GetValue(object sender, StiGetValueEventArgs e)
        {

            // LineLabel again, here at x = 4 cm, the last fixed column before the day cells.
            e.Value = Convert.ToString(sheet["LineLabel"]);

        }
    }
}
