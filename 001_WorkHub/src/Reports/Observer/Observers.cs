/*
 * Builds a one-page Stimulsoft report in code and fills every text box at render time from static
 * App values and from the Data business object. The constructor runs InitializeComponent, which
 * picks A4 portrait or landscape from App.doc_orin and lays out, top to bottom, a title band, a
 * column header row, the Data.Customers rows, a second title row, the Data.lasts rows and two page
 * footers. It then registers Data and the EndRender handler. Each text box is made by Cell and
 * bound to one of the GetValue handlers here, and the three 23-column rows are then positioned by
 * Columns from App width and offset arrays. The App fields read by the layout must be filled
 * before construction, and those read by the handlers must be filled before rendering.
 */
#region StiGenerator System

#endregion

#region Using directives

using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Dialogs;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Events;

#endregion

namespace Work_Hub.Reports.Observer
{
    /// <summary>
    /// Summary description for Observers.
    /// </summary>
    public partial class Observers : StiReport
    {
        /// <summary>
        /// The report's only page. Its component list is cleared and refilled with the seven bands
        /// at the end of InitializeComponent, so a band left out of that list is not rendered.
        /// </summary>
        public StiPage Page1;
        /// <summary>
        /// Bottom band, 1 cm above the lower margin edge, between two horizontal lines: App.comp9
        /// centered, page N of M on the left third, print date and user on the right two thirds.
        /// </summary>
        public StiPageFooterBand PageFooter1;
        public StiText Text58;
        public StiText Text59;
        public StiText Text60;
        public StiHorizontalLinePrimitive HorizontalLine1;
        public StiHorizontalLinePrimitive HorizontalLine2;
        /// <summary>
        /// Signature band placed 2 cm above the bottom, just above PageFooter1, split into four
        /// equal slots (Text83 to Text86).
        /// </summary>
        public StiPageFooterBand PageFooter2;
        public StiText Text38;
        public StiText Text20;
        public StiText Text25;
        public StiText Text37;
        public StiText Text19;
        public StiText Text24;
        public StiText Text36;
        public StiText Text30;
        public StiText Text35;
        public StiText Text27;
        public StiText Text29;
        public StiText Text34;
        public StiText Text28;
        public StiText Text33;
        public StiText Text26;
        public StiText Text32;
        public StiText Text22;
        public StiText Text23;
        public StiText Text31;
        public StiText Text21;
        public StiText Text40;
        public StiText Text42;
        public StiText Text52;
        public StiText Text57;
        public StiText Text39;
        public StiText Text41;
        public StiText Text56;
        public StiText Text46;
        public StiText Text50;
        public StiText Text53;
        public StiText Text55;
        public StiText Text43;
        public StiText Text51;
        public StiText Text54;
        public StiText Text47;
        public StiText Text48;
        public StiText Text49;
        public StiText Text44;
        public StiText Text45;
        public StiText Text62;
        public StiText Text63;
        public StiText Text69;
        public StiText Text80;
        public StiText hText81;
        public StiText hText82;
        public StiText hText83;
        public StiText Text64;
        public StiText Text70;
        public StiText Text79;
        public StiText Text68;
        public StiText Text67;
        public StiText Text72;
        public StiText Text73;
        public StiText Text77;
        public StiText Text78;
        public StiText Text66;
        public StiText Text71;
        public StiText Text76;
        public StiText Text65;
        public StiText Text74;
        public StiText Text75;
        public StiText Text81;
        public StiText Text82;
        public StiText Text83;
        public StiText Text84;
        public StiText Text85;
        public StiText Text86;
        /// <summary>
        /// A page header band, so the company lines, logo, title and sub headers repeat on every
        /// page.
        /// </summary>
        public StiPageHeaderBand ReportTitle1;
        /// <summary>
        /// Repeating band for the Data.Customers rows; its 23 cells Text61 to hText83 are laid out
        /// with the same widths and offsets as the HeaderBand1 titles, so data and titles line up.
        /// </summary>
        public StiHierarchicalBand DataBand3;
        public StiHorizontalLinePrimitive HorizontalLinePrimitive1;
        public StiText Text1;
        public StiText Text2;
        public StiText Text3;
        public StiText Text4;
        public StiText Text5;
        public StiText Text6;
        public StiText Text7;
        public StiText Text8;
        public StiImage Image1;
        public StiText Text9;
        public StiText Text10;
        public StiText Text11;
        public StiText Text12;
        public StiText Text13;
        public StiText Text14;
        public StiText Text15;
        public StiText Text16;
        public StiText Text17;
        /// <summary>
        /// Column title row with a gray fill; its 23 cells are Text18 to Text37 and hText38 to
        /// hText40, filled from App.rep_cols.
        /// </summary>
        public StiHeaderBand HeaderBand1;
        public StiText hText58;
        public StiText hText59;
        public StiText hText60;
        public StiText hText38;
        public StiText hText39;
        public StiText hText40;
        public StiText Text18;
        public StiStyle StyleData2;
        /// <summary>
        /// Band for the Data.lasts rows: Text81 is left-aligned in the left half and Text82
        /// right-aligned in the right half, both without borders.
        /// </summary>
        public StiDataBand DataBand1;
        public StiText Text61;
        /// <summary>
        /// Holds the second title row (Text38 to Text57, hText58 to hText60), filled from
        /// App.srep_cols and placed by App.ssrep_cols_w and App.ssrep_cols_h rather than the header
        /// arrays.
        /// </summary>
        public StiHierarchicalBand DataBand2;
        public StiWatermark Page1_Watermark;
        /// <summary>
        /// Business object added to the report dictionary in InitializeComponent; its Customers and
        /// lasts members supply the current row values read by the data cell handlers.
        /// </summary>
        public DataBusinessObject Data;

        /// <summary>
        /// The layout is built once here, so App.doc_orin, App.logofile and the column width and
        /// offset arrays are read at construction; changing them afterwards does not move an
        /// existing instance.
        /// </summary>
        public Observers()
        {
            this.InitializeComponent();
        }

        public void Text58__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp9;
        }

        public void Text59__GetValue(object sender, StiGetValueEventArgs e)
        {
            // During rendering the total page count is not yet known, so a placeholder is written
            // and StoreToPrinted keeps the printed component for the value supplied after
            // rendering.
            e.Value = "#%#{PageNofM}";
            e.StoreToPrinted = true;
        }

        public string Text59_GetValue_End(StiComponent sender)
        {
            // Formats the report's PageNofM value for this component; it is attached to Text59
            // only in ReportWordsToEnd__EndRender.
            return ToString(sender, PageNofM, true);
        }

        public void ReportWordsToEnd__EndRender(object sender, EventArgs e)
        {
            // After rendering ends, the page total is final, so Text59's text is switched to the
            // delegate that yields the real page N of M.
            Text59.SetText(new StiGetValue(Text59_GetValue_End));
            // The rendered report's name becomes App.ReportName only here; during rendering the
            // name set in InitializeComponent applies.
            ReportName = App.ReportName;
        }

        public void Text60__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Parts are joined without zero padding, so a time of five past nine prints as "9:5"
            // and single-digit months and days print as one digit.
            e.Value = "Print Date " + DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + " Printed By " + App.CurrentUser.Name;
        }

        public void Text18__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Header titles use App.rep_cols indexes 1 to 23 (Text18 to Text37, then hText38 to
            // hText40), so index 0 is not read and the array needs at least 24 entries.
            e.Value = App.rep_cols[1];
        }

        public void Text19__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[2];
        }

        public void Text20__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[3];
        }

        public void Text21__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[4];
        }

        public void Text22__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[5];
        }

        public void Text23__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[6];
        }

        public void Text24__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[7];
        }

        public void Text25__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[8];
        }

        public void Text26__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[9];
        }

        public void Text27__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[10];
        }

        public void Text28__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[11];
        }

        public void Text29__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[12];
        }

        public void Text30__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[13];
        }

        public void Text31__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[14];
        }

        public void Text32__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[15];
        }

        public void Text33__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[16];
        }

        public void Text34__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[17];
        }

        public void Text35__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[18];
        }

        public void Text36__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[19];
        }

        public void Text37__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[20];
        }

        /// <summary>
        /// The hText38 to hText40 cells are header columns 21 to 23 and are distinct from Text38 to
        /// Text40, which belong to DataBand2.
        /// </summary>
        public void hText38__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[21];
        }

        public void hText39__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[22];
        }

        public void hText40__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_cols[23];
        }

        public void Text38__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Second title row: Text38 to Text57 and hText58 to hText60 read App.srep_cols indexes
            // 1 to 23.
            e.Value = App.srep_cols[1];
        }

        public void Text39__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[2];
        }

        public void Text40__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[3];
        }

        public void Text41__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[4];
        }

        public void Text42__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[5];
        }

        public void Text43__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[6];
        }

        public void Text44__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[7];
        }

        public void Text45__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[8];
        }

        public void Text46__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[9];
        }

        public void Text47__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[10];
        }

        public void Text48__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[11];
        }

        public void Text49__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[12];
        }

        public void Text50__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[13];
        }

        public void Text51__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[14];
        }

        public void Text52__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[15];
        }

        public void Text53__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[16];
        }

        public void Text54__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[17];
        }

        public void Text55__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[18];
        }

        public void Text56__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[19];
        }

        public void Text57__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[20];
        }

        public void hText58__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[21];
        }

        public void hText59__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[22];
        }

        public void hText60__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.srep_cols[23];
        }

        public void Text61__GetValue(object sender, StiGetValueEventArgs e)
        {
            // First data column of each Customers row; it also recolors its own cell from the
            // row's back_color and fore_color.
            e.Value = ToString(sender, Data.Customers.d1, true);
            Color backColor = Data.Customers.back_color;
            Color foreColor = Data.Customers.fore_color;
            // A Pink back color counts as "no color", and the cell keeps whatever brush it already
            // has.
            if (backColor != Color.Pink)
            {
                Text61.Brush = new StiSolidBrush(backColor);
                Text61.TextBrush = new StiSolidBrush(foreColor);
            }
        }

        public void Text62__GetValue(object sender, StiGetValueEventArgs e)
        {
            // The data row reads d1 and then d3 to d24, 23 values in all, one per column; d2 is
            // not read by any cell.
            e.Value = ToString(sender, Data.Customers.d3, true);
        }

        public void Text63__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d4, true);
        }

        public void Text64__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d5, true);
        }

        public void Text65__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d6, true);
        }

        public void Text66__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d7, true);
        }

        public void Text67__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d8, true);
        }

        public void Text68__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d9, true);
        }

        public void Text69__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d10, true);
        }

        public void Text70__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d11, true);
        }

        public void Text71__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d12, true);
        }

        public void Text72__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d13, true);
        }

        public void Text73__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d14, true);
        }

        public void Text74__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d15, true);
        }

        public void Text75__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d16, true);
        }

        public void Text76__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d17, true);
        }

        public void Text77__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d18, true);
        }

        public void Text78__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d19, true);
        }

        public void Text79__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d20, true);
        }

        public void Text80__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d21, true);
        }

        /// <summary>
        /// The hText81 to hText83 cells are data columns 21 to 23 and are distinct from Text81 to
        /// Text83, which sit in DataBand1 and PageFooter2.
        /// </summary>
        public void hText81__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d22, true);
        }

        public void hText82__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d23, true);
        }

        public void hText83__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.Customers.d24, true);
        }

        public void Text81__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Text81 and Text82 show the current Data.lasts row's d1 and d2.
            e.Value = ToString(sender, Data.lasts.d1, true);
        }

        public void Text82__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.lasts.d2, true);
        }

        public void Text83__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Only element 0 of each signature array is shown, so each of the three arrays must
            // hold at least one entry.
            e.Value = App.datasignature1[0];
        }

        public void Text84__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.datasignature2[0];
        }

        public void Text85__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.datasignature3[0];
        }

        public void Text86__GetValue(object sender, StiGetValueEventArgs e)
        {
            // The fourth signature slot is always blank.
            e.Value = "";
        }

        public void Text1__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Text1 to Text4 stack down the left 38% of the title band, left-aligned, and Text5 to
            // Text8 stack down the right 38%, right-aligned; Text1 and Text5 are bold, and the
            // middle gap holds the logo.
            e.Value = App.comp1;
        }

        public void Text2__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp2;
        }

        public void Text3__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp3;
        }

        public void Text4__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp4;
        }

        public void Text5__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp5;
        }

        public void Text6__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp6;
        }

        public void Text7__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp7;
        }

        public void Text8__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.comp8;
        }

        public void Text9__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Report title: centered at 14 pt across the full width, below the logo.
            e.Value = App.rep_hed1;
        }

        public void Text10__GetValue(object sender, StiGetValueEventArgs e)
        {
            // Sub headers Text10 to Text17 form two rows of four cells, each a quarter of the band
            // width; Text10 to Text13 are the upper row.
            e.Value = App.rep_sub_hed1;
        }

        public void Text11__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed2;
        }

        public void Text12__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed3;
        }

        public void Text13__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed4;
        }

        public void Text14__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed5;
        }

        public void Text15__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed6;
        }

        public void Text16__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed7;
        }

        public void Text17__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = App.rep_sub_hed8;
        }

        #region StiReport Designer generated code - do not modify
        // The page follows App.doc_orin ("2" landscape) and the columns App.rep_cols_w/_h, as the calling page set them.
        private void InitializeComponent()
        {
            this.NeedsCompiling = false;
            this.EngineVersion = Stimulsoft.Report.Engine.StiEngineVersion.EngineV2;
            this.ReportAlias = "Observers";
            this.ReportName = "Observers";
            this.ReportUnit = StiReportUnitType.Centimeters;
            this.ScriptLanguage = StiReportLanguageType.CSharp;
            bool landscape = App.doc_orin == "2";
            // 
            // Page1
            // 
            this.Page1 = new StiPage();
            this.Page1.Name = "Page1";
            this.Page1.PaperSize = PaperKind.A4;
            this.Page1.Orientation = landscape ? StiPageOrientation.Landscape : StiPageOrientation.Portrait;
            this.Page1.PageWidth = landscape ? 29.7 : 21;
            this.Page1.PageHeight = landscape ? 21 : 29.7;
            this.Page1.Margins = new StiMargins(0.5, 0.5, 0.5, 0.5);
            this.Page1.Report = this;
            this.Page1_Watermark = new StiWatermark();
            this.Page1.Watermark = this.Page1_Watermark;
            this.StyleData2 = new StiStyle();
            double width = this.Page1.PageWidth - 1, height = this.Page1.PageHeight - 1;
            Font bold = new Font("Arial", 9F, FontStyle.Bold), small = new Font("Arial", 8F);
            // 
            // ReportTitle1: company lines (English left, Arabic right), logo, title and sub headers
            // 
            this.ReportTitle1 = new StiPageHeaderBand();
            this.ReportTitle1.ClientRectangle = new RectangleD(0, 0.2, width, 3.6);
            this.ReportTitle1.Name = "ReportTitle1";
            this.ReportTitle1.Page = this.Page1;
            this.ReportTitle1.Parent = this.Page1;
            this.Text1 = this.Cell("Text1", this.ReportTitle1, 0, 0, width * 0.38, 0.5, this.Text1__GetValue, bold, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text2 = this.Cell("Text2", this.ReportTitle1, 0, 0.5, width * 0.38, 0.5, this.Text2__GetValue, small, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text3 = this.Cell("Text3", this.ReportTitle1, 0, 1, width * 0.38, 0.5, this.Text3__GetValue, small, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text4 = this.Cell("Text4", this.ReportTitle1, 0, 1.5, width * 0.38, 0.5, this.Text4__GetValue, small, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text5 = this.Cell("Text5", this.ReportTitle1, width * 0.62, 0, width * 0.38, 0.5, this.Text5__GetValue, bold, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text6 = this.Cell("Text6", this.ReportTitle1, width * 0.62, 0.5, width * 0.38, 0.5, this.Text6__GetValue, small, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text7 = this.Cell("Text7", this.ReportTitle1, width * 0.62, 1, width * 0.38, 0.5, this.Text7__GetValue, small, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Text8 = this.Cell("Text8", this.ReportTitle1, width * 0.62, 1.5, width * 0.38, 0.5, this.Text8__GetValue, small, StiTextHorAlignment.Right, StiBorderSides.None);
            this.Image1 = new StiImage();
            this.Image1.ClientRectangle = new RectangleD(width / 2 - 1.25, 0, 2.5, 2);
            this.Image1.Name = "Image1";
            this.Image1.AspectRatio = true;
            this.Image1.Stretch = true;
            this.Image1.Image = StiImageConverter.BytesToImage(App.logofile);
            this.Image1.Page = this.Page1;
            this.Image1.Parent = this.ReportTitle1;
            this.ReportTitle1.Components.Add(this.Image1);
            this.Text9 = this.Cell("Text9", this.ReportTitle1, 0, 2.05, width, 0.6, this.Text9__GetValue, new Font("Arial", 14F, FontStyle.Bold), StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text10 = this.Cell("Text10", this.ReportTitle1, width / 4 * 0, 2.7, width / 4, 0.4, this.Text10__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text11 = this.Cell("Text11", this.ReportTitle1, width / 4 * 1, 2.7, width / 4, 0.4, this.Text11__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text12 = this.Cell("Text12", this.ReportTitle1, width / 4 * 2, 2.7, width / 4, 0.4, this.Text12__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text13 = this.Cell("Text13", this.ReportTitle1, width / 4 * 3, 2.7, width / 4, 0.4, this.Text13__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text14 = this.Cell("Text14", this.ReportTitle1, width / 4 * 0, 3.1, width / 4, 0.4, this.Text14__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text15 = this.Cell("Text15", this.ReportTitle1, width / 4 * 1, 3.1, width / 4, 0.4, this.Text15__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text16 = this.Cell("Text16", this.ReportTitle1, width / 4 * 2, 3.1, width / 4, 0.4, this.Text16__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text17 = this.Cell("Text17", this.ReportTitle1, width / 4 * 3, 3.1, width / 4, 0.4, this.Text17__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.HorizontalLinePrimitive1 = new StiHorizontalLinePrimitive();
            this.HorizontalLinePrimitive1.ClientRectangle = new RectangleD(0, 3.55, width, 0);
            this.HorizontalLinePrimitive1.Name = "HorizontalLinePrimitive1";
            this.HorizontalLinePrimitive1.Page = this.Page1;
            this.HorizontalLinePrimitive1.Parent = this.ReportTitle1;
            this.ReportTitle1.Components.Add(this.HorizontalLinePrimitive1);
            // 
            // HeaderBand1: the column titles (App.rep_cols), placed by the widths and offsets the page set (App.rep_cols_w/_h)
            // 
            this.HeaderBand1 = new StiHeaderBand();
            this.HeaderBand1.ClientRectangle = new RectangleD(0, 4.2, width, 0.6);
            this.HeaderBand1.Name = "HeaderBand1";
            this.HeaderBand1.Page = this.Page1;
            this.HeaderBand1.Parent = this.Page1;
            this.Text18 = this.Cell("Text18", this.HeaderBand1, 0, 0, 0, 0.6, this.Text18__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text19 = this.Cell("Text19", this.HeaderBand1, 0, 0, 0, 0.6, this.Text19__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text20 = this.Cell("Text20", this.HeaderBand1, 0, 0, 0, 0.6, this.Text20__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text21 = this.Cell("Text21", this.HeaderBand1, 0, 0, 0, 0.6, this.Text21__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text22 = this.Cell("Text22", this.HeaderBand1, 0, 0, 0, 0.6, this.Text22__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text23 = this.Cell("Text23", this.HeaderBand1, 0, 0, 0, 0.6, this.Text23__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text24 = this.Cell("Text24", this.HeaderBand1, 0, 0, 0, 0.6, this.Text24__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text25 = this.Cell("Text25", this.HeaderBand1, 0, 0, 0, 0.6, this.Text25__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text26 = this.Cell("Text26", this.HeaderBand1, 0, 0, 0, 0.6, this.Text26__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text27 = this.Cell("Text27", this.HeaderBand1, 0, 0, 0, 0.6, this.Text27__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text28 = this.Cell("Text28", this.HeaderBand1, 0, 0, 0, 0.6, this.Text28__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text29 = this.Cell("Text29", this.HeaderBand1, 0, 0, 0, 0.6, this.Text29__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text30 = this.Cell("Text30", this.HeaderBand1, 0, 0, 0, 0.6, this.Text30__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text31 = this.Cell("Text31", this.HeaderBand1, 0, 0, 0, 0.6, this.Text31__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text32 = this.Cell("Text32", this.HeaderBand1, 0, 0, 0, 0.6, this.Text32__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text33 = this.Cell("Text33", this.HeaderBand1, 0, 0, 0, 0.6, this.Text33__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text34 = this.Cell("Text34", this.HeaderBand1, 0, 0, 0, 0.6, this.Text34__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text35 = this.Cell("Text35", this.HeaderBand1, 0, 0, 0, 0.6, this.Text35__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text36 = this.Cell("Text36", this.HeaderBand1, 0, 0, 0, 0.6, this.Text36__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text37 = this.Cell("Text37", this.HeaderBand1, 0, 0, 0, 0.6, this.Text37__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText38 = this.Cell("hText38", this.HeaderBand1, 0, 0, 0, 0.6, this.hText38__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText39 = this.Cell("hText39", this.HeaderBand1, 0, 0, 0, 0.6, this.hText39__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText40 = this.Cell("hText40", this.HeaderBand1, 0, 0, 0, 0.6, this.hText40__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Columns(new StiText[] { this.Text18, this.Text19, this.Text20, this.Text21, this.Text22, this.Text23, this.Text24, this.Text25, this.Text26, this.Text27, this.Text28, this.Text29, this.Text30, this.Text31, this.Text32, this.Text33, this.Text34, this.Text35, this.Text36, this.Text37, this.hText38, this.hText39, this.hText40 }, App.rep_cols_w, App.rep_cols_h);
            foreach (var text in this.HeaderBand1.Components) ((StiText)text).Brush = new StiSolidBrush(Color.Gainsboro);
            // 
            // DataBand3: one row for each of Data.Customers (App.data1...)
            // 
            this.DataBand3 = new StiHierarchicalBand();
            this.DataBand3.ClientRectangle = new RectangleD(0, 5.2, width, 0.5);
            this.DataBand3.Name = "DataBand3";
            this.DataBand3.BusinessObjectGuid = "bfe4c30cf4a542e0aeb4634e34595ecf";
            this.DataBand3.Page = this.Page1;
            this.DataBand3.Parent = this.Page1;
            this.Text61 = this.Cell("Text61", this.DataBand3, 0, 0, 0, 0.5, this.Text61__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text62 = this.Cell("Text62", this.DataBand3, 0, 0, 0, 0.5, this.Text62__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text63 = this.Cell("Text63", this.DataBand3, 0, 0, 0, 0.5, this.Text63__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text64 = this.Cell("Text64", this.DataBand3, 0, 0, 0, 0.5, this.Text64__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text65 = this.Cell("Text65", this.DataBand3, 0, 0, 0, 0.5, this.Text65__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text66 = this.Cell("Text66", this.DataBand3, 0, 0, 0, 0.5, this.Text66__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text67 = this.Cell("Text67", this.DataBand3, 0, 0, 0, 0.5, this.Text67__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text68 = this.Cell("Text68", this.DataBand3, 0, 0, 0, 0.5, this.Text68__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text69 = this.Cell("Text69", this.DataBand3, 0, 0, 0, 0.5, this.Text69__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text70 = this.Cell("Text70", this.DataBand3, 0, 0, 0, 0.5, this.Text70__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text71 = this.Cell("Text71", this.DataBand3, 0, 0, 0, 0.5, this.Text71__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text72 = this.Cell("Text72", this.DataBand3, 0, 0, 0, 0.5, this.Text72__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text73 = this.Cell("Text73", this.DataBand3, 0, 0, 0, 0.5, this.Text73__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text74 = this.Cell("Text74", this.DataBand3, 0, 0, 0, 0.5, this.Text74__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text75 = this.Cell("Text75", this.DataBand3, 0, 0, 0, 0.5, this.Text75__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text76 = this.Cell("Text76", this.DataBand3, 0, 0, 0, 0.5, this.Text76__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text77 = this.Cell("Text77", this.DataBand3, 0, 0, 0, 0.5, this.Text77__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text78 = this.Cell("Text78", this.DataBand3, 0, 0, 0, 0.5, this.Text78__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text79 = this.Cell("Text79", this.DataBand3, 0, 0, 0, 0.5, this.Text79__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text80 = this.Cell("Text80", this.DataBand3, 0, 0, 0, 0.5, this.Text80__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText81 = this.Cell("hText81", this.DataBand3, 0, 0, 0, 0.5, this.hText81__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText82 = this.Cell("hText82", this.DataBand3, 0, 0, 0, 0.5, this.hText82__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText83 = this.Cell("hText83", this.DataBand3, 0, 0, 0, 0.5, this.hText83__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Columns(new StiText[] { this.Text61, this.Text62, this.Text63, this.Text64, this.Text65, this.Text66, this.Text67, this.Text68, this.Text69, this.Text70, this.Text71, this.Text72, this.Text73, this.Text74, this.Text75, this.Text76, this.Text77, this.Text78, this.Text79, this.Text80, this.hText81, this.hText82, this.hText83 }, App.rep_cols_w, App.rep_cols_h);
            // 
            // DataBand2: the second row of titles (App.srep_cols, App.ssrep_cols_w/_h)
            // 
            this.DataBand2 = new StiHierarchicalBand();
            this.DataBand2.ClientRectangle = new RectangleD(0, 6.1, width, 0.5);
            this.DataBand2.Name = "DataBand2";
            this.DataBand2.Page = this.Page1;
            this.DataBand2.Parent = this.Page1;
            this.Text38 = this.Cell("Text38", this.DataBand2, 0, 0, 0, 0.5, this.Text38__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text39 = this.Cell("Text39", this.DataBand2, 0, 0, 0, 0.5, this.Text39__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text40 = this.Cell("Text40", this.DataBand2, 0, 0, 0, 0.5, this.Text40__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text41 = this.Cell("Text41", this.DataBand2, 0, 0, 0, 0.5, this.Text41__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text42 = this.Cell("Text42", this.DataBand2, 0, 0, 0, 0.5, this.Text42__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text43 = this.Cell("Text43", this.DataBand2, 0, 0, 0, 0.5, this.Text43__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text44 = this.Cell("Text44", this.DataBand2, 0, 0, 0, 0.5, this.Text44__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text45 = this.Cell("Text45", this.DataBand2, 0, 0, 0, 0.5, this.Text45__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text46 = this.Cell("Text46", this.DataBand2, 0, 0, 0, 0.5, this.Text46__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text47 = this.Cell("Text47", this.DataBand2, 0, 0, 0, 0.5, this.Text47__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text48 = this.Cell("Text48", this.DataBand2, 0, 0, 0, 0.5, this.Text48__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text49 = this.Cell("Text49", this.DataBand2, 0, 0, 0, 0.5, this.Text49__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text50 = this.Cell("Text50", this.DataBand2, 0, 0, 0, 0.5, this.Text50__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text51 = this.Cell("Text51", this.DataBand2, 0, 0, 0, 0.5, this.Text51__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text52 = this.Cell("Text52", this.DataBand2, 0, 0, 0, 0.5, this.Text52__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text53 = this.Cell("Text53", this.DataBand2, 0, 0, 0, 0.5, this.Text53__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text54 = this.Cell("Text54", this.DataBand2, 0, 0, 0, 0.5, this.Text54__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text55 = this.Cell("Text55", this.DataBand2, 0, 0, 0, 0.5, this.Text55__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text56 = this.Cell("Text56", this.DataBand2, 0, 0, 0, 0.5, this.Text56__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Text57 = this.Cell("Text57", this.DataBand2, 0, 0, 0, 0.5, this.Text57__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText58 = this.Cell("hText58", this.DataBand2, 0, 0, 0, 0.5, this.hText58__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText59 = this.Cell("hText59", this.DataBand2, 0, 0, 0, 0.5, this.hText59__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.hText60 = this.Cell("hText60", this.DataBand2, 0, 0, 0, 0.5, this.hText60__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.All);
            this.Columns(new StiText[] { this.Text38, this.Text39, this.Text40, this.Text41, this.Text42, this.Text43, this.Text44, this.Text45, this.Text46, this.Text47, this.Text48, this.Text49, this.Text50, this.Text51, this.Text52, this.Text53, this.Text54, this.Text55, this.Text56, this.Text57, this.hText58, this.hText59, this.hText60 }, App.ssrep_cols_w, App.ssrep_cols_h);
            // 
            // DataBand1: one row for each of Data.lasts (App.datalast1/2)
            // 
            this.DataBand1 = new StiDataBand();
            this.DataBand1.ClientRectangle = new RectangleD(0, 7, width, 0.5);
            this.DataBand1.Name = "DataBand1";
            this.DataBand1.BusinessObjectGuid = "bfe4q30cf4a542e0aeb4634e34595ecf";
            this.DataBand1.Page = this.Page1;
            this.DataBand1.Parent = this.Page1;
            this.Text81 = this.Cell("Text81", this.DataBand1, 0, 0, width / 2, 0.5, this.Text81__GetValue, bold, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text82 = this.Cell("Text82", this.DataBand1, width / 2, 0, width / 2, 0.5, this.Text82__GetValue, bold, StiTextHorAlignment.Right, StiBorderSides.None);
            // 
            // PageFooter2: the signatures (App.datasignature1..3)
            // 
            this.PageFooter2 = new StiPageFooterBand();
            this.PageFooter2.ClientRectangle = new RectangleD(0, height - 2, width, 0.8);
            this.PageFooter2.Name = "PageFooter2";
            this.PageFooter2.Page = this.Page1;
            this.PageFooter2.Parent = this.Page1;
            this.Text83 = this.Cell("Text83", this.PageFooter2, width / 4 * 0, 0, width / 4, 0.8, this.Text83__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text84 = this.Cell("Text84", this.PageFooter2, width / 4 * 1, 0, width / 4, 0.8, this.Text84__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text85 = this.Cell("Text85", this.PageFooter2, width / 4 * 2, 0, width / 4, 0.8, this.Text85__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text86 = this.Cell("Text86", this.PageFooter2, width / 4 * 3, 0, width / 4, 0.8, this.Text86__GetValue, bold, StiTextHorAlignment.Center, StiBorderSides.None);
            // 
            // PageFooter1: footer line, page N of M, print date
            // 
            this.PageFooter1 = new StiPageFooterBand();
            this.PageFooter1.ClientRectangle = new RectangleD(0, height - 1, width, 0.9);
            this.PageFooter1.Name = "PageFooter1";
            this.PageFooter1.Page = this.Page1;
            this.PageFooter1.Parent = this.Page1;
            this.HorizontalLine1 = new StiHorizontalLinePrimitive();
            this.HorizontalLine1.ClientRectangle = new RectangleD(0, 0, width, 0);
            this.HorizontalLine1.Name = "HorizontalLine1";
            this.HorizontalLine1.Page = this.Page1;
            this.HorizontalLine1.Parent = this.PageFooter1;
            this.PageFooter1.Components.Add(this.HorizontalLine1);
            this.Text58 = this.Cell("Text58", this.PageFooter1, 0, 0.05, width, 0.4, this.Text58__GetValue, small, StiTextHorAlignment.Center, StiBorderSides.None);
            this.Text59 = this.Cell("Text59", this.PageFooter1, 0, 0.45, width / 3, 0.4, this.Text59__GetValue, small, StiTextHorAlignment.Left, StiBorderSides.None);
            this.Text60 = this.Cell("Text60", this.PageFooter1, width / 3, 0.45, width * 2 / 3, 0.4, this.Text60__GetValue, small, StiTextHorAlignment.Right, StiBorderSides.None);
            this.HorizontalLine2 = new StiHorizontalLinePrimitive();
            this.HorizontalLine2.ClientRectangle = new RectangleD(0, 0.88, width, 0);
            this.HorizontalLine2.Name = "HorizontalLine2";
            this.HorizontalLine2.Page = this.Page1;
            this.HorizontalLine2.Parent = this.PageFooter1;
            this.PageFooter1.Components.Add(this.HorizontalLine2);
            this.Page1.Components.Clear();
            this.Page1.Components.AddRange(new StiComponent[] {
            this.ReportTitle1,
            this.HeaderBand1,
            this.DataBand3,
            this.DataBand2,
            this.DataBand1,
            this.PageFooter2,
            this.PageFooter1});
            this.Pages.Clear();
            this.Pages.Add(this.Page1);
            this.Data = new DataBusinessObject();
            this.Dictionary.BusinessObjects.Add(this.Data);
            this.EndRender += new EventHandler(this.ReportWordsToEnd__EndRender);
        }

        /// <summary>A text on a band (added to it).</summary>
        private StiText Cell(string name, StiContainer band, double x, double y, double w, double h, StiGetValueEventHandler getValue,
            Font font, StiTextHorAlignment align, StiBorderSides sides)
        {
            // Every StiText in the report comes from here; widths of 0 on grid cells are later
            // replaced by Columns.
            var text = new StiText();
            text.Name = name;
            text.ClientRectangle = new RectangleD(x, y, w, h);
            // Lines are drawn only on the given sides: none for title and footer texts, all four
            // for grid cells.
            text.Border = new StiBorder(sides, Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(Color.Black), false);
            text.Font = font;
            text.HorAlignment = align;
            text.VertAlignment = StiVertAlignment.Center;
            // Long values wrap inside the cell instead of being cut off at its width.
            text.WordWrap = true;
            // Takes the page from the band, so the band's Page must be set before Cell is called,
            // as InitializeComponent does for each band.
            text.Page = band.Page;
            text.Parent = band;
            // Binds the cell to its handler; each cell is created once, so each handler is
            // subscribed once.
            text.GetValue += getValue;
            // Adds the cell to the band, so the caller does not add it again.
            band.Components.Add(text);
            return text;
        }

        /// <summary>Places column i+1 (1..23) side by side with the widths[i+1] and vertical offsets tops[i+1]
        /// the page set (width 0 and offset -10 hide a column); right to left in Arabic.</summary>
        private void Columns(StiText[] texts, double[] widths, double[] tops)
        {
            // Running total of the widths placed so far, used as the distance from the starting
            // edge.
            double x = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                // Width arrays are indexed from 1, so they need at least texts.Length + 1 entries,
                // and index 0 is never read.
                double w = widths[i + 1];
                var r = texts[i].ClientRectangle;
                // Width of the parent band, which InitializeComponent sets to the page width minus
                // 1 cm: 28.7 in landscape and 20 in portrait.
                double band = texts[i].Parent.ClientRectangle.Width;
                // When App.Language is 0, columns run from the right edge; for example, with a
                // band of 20, widths[1] = 3 and widths[2] = 4, the first column starts at 17 and
                // the second at 13, while the other layout puts them at 0 and 3.
                texts[i].ClientRectangle = new RectangleD(App.Language == 0 ? band - x - w : x, tops[i + 1], w, r.Height);
                // Advances past this column, so zero-width columns take no space and the following
                // columns close up.
                x += w;
            }
        }

        #endregion StiReport Designer generated code - do not modify
    }
}
