/*
 * Lays out the lower part of the one-page settlement form as fixed text cells, working down the
 * page. It covers the last rows of the right-hand salary column, sections A, B (two leave rows)
 * and C with their shared amount column, the totals and final dues, the amount in words, remarks
 * and the signature grid. Each block fills one StiText field of the partial class with the same
 * border, zero margins, wrapping and no-grow settings. Each block also hooks the field's GetValue
 * event to a handler in SettlementForms.cs, which supplies the printed text at render time.
 * InitializeComponent creates SalLbl7 and sets its size, then calls this method, then
 * InitializeComponent3. All positions are in inches because the report unit is set to inches.
 */
namespace Reports
{
    using Stimulsoft.Base.Drawing;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Components;
    using Stimulsoft.Report.Events;
    using System.Drawing;
    using System.Drawing.Printing;
    
    
    /// <summary>
    /// Summary description for SettlementForms.
    /// </summary>
    public partial class SettlementForms : StiReport
    {
        
        /// <summary>
        /// Runs only as a step of InitializeComponent, which must first construct SalLbl7. The
        /// first block below only sets properties on that existing object and would throw a
        /// NullReferenceException if the field were still null. Every later block creates its own
        /// StiText before configuring it. A second call would therefore attach SalLbl7__GetValue to
        /// the same SalLbl7 object twice, while every other field would be replaced by a fresh
        /// object.
        /// </summary>
        public void InitializeComponent2()
        {
            // 
            // SalLbl7
            // 
            this.SalLbl7.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // StiEmptyBrush leaves the background unfilled. Only the section headers, the
            // final-dues pair and the signature captions further down get a solid fill.
            this.SalLbl7.Brush = new StiEmptyBrush();
            // Salary labels use regular 8pt Arial and the matching values use bold 8pt. That
            // weight difference is what separates the two halves of each row on paper.
            this.SalLbl7.Font = new System.Drawing.Font("Arial", 8F);
            this.SalLbl7.Indicator = null;
            this.SalLbl7.Interaction = null;
            // Zero margins let the text run right up to the border, which leaves the whole
            // 0.228-inch row height for one line of 8pt text.
            this.SalLbl7.Margins = new StiMargins(0, 0, 0, 0);
            this.SalLbl7.Name = "SalLbl7";
            // ShiftMode None keeps the cell at its set position even when components above it
            // change size, so the grid never moves on the page.
            this.SalLbl7.ShiftMode = StiShiftMode.None;
            // The caption comes only from SalLbl7__GetValue (total worked days). No text is set in
            // this set-up, so editing the wording means editing that handler.
            this.SalLbl7.GetValue += new StiGetValueEventHandler(this.SalLbl7__GetValue);
            this.SalLbl7.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            // The StiTextOptions arguments are: right-to-left off, line limit off, word wrap on,
            // angle 0, no hotkey prefix and no trimming. With wrapping on and CanGrow and
            // CanShrink off, text wider than the cell wraps inside the fixed 0.228-inch height
            // instead of enlarging the cell.
            this.SalLbl7.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // Vertical centring keeps one-line text in the middle of the row, so label and value
            // line up across each pair.
            this.SalLbl7.VertAlignment = StiVertAlignment.Center;
            // 
            // SalVal7
            // 
            this.SalVal7 = new StiText();
            this.SalVal7.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalVal7.Brush = new StiEmptyBrush();
            this.SalVal7.CanGrow = false;
            this.SalVal7.CanShrink = false;
            // Value half of the seventh salary row: x 6.00 to 7.48, top 3.6005. That top equals
            // SalLbl7 and EmpLbl7, so the left employee column and the right salary column share
            // their horizontal lines. SalLbl7 spans 3.84 to 6.01, so label and value meet at the
            // 6-inch mark.
            this.SalVal7.ClientRectangle = new RectangleD(6D, 3.6005D, 1.48D, 0.228D);
            // Bold at the same 8pt size as the label, so both fit in a single 0.228-inch line.
            this.SalVal7.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            // Centring matches SalVal1 to SalVal6, which InitializeComponent builds through Cell
            // with StiTextHorAlignment.Center. The whole value column therefore reads the same.
            this.SalVal7.HorAlignment = StiTextHorAlignment.Center;
            this.SalVal7.Indicator = null;
            this.SalVal7.Interaction = null;
            this.SalVal7.Margins = new StiMargins(0, 0, 0, 0);
            this.SalVal7.Name = "SalVal7";
            this.SalVal7.ShiftMode = StiShiftMode.None;
            // SalVal7__GetValue copies total_worked_days unchanged. Any rounding or number format
            // must already be applied to that field before the report renders.
            this.SalVal7.GetValue += new StiGetValueEventHandler(this.SalVal7__GetValue);
            this.SalVal7.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalVal7.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalVal7.VertAlignment = StiVertAlignment.Center;
            // 
            // SalLbl8
            // 
            this.SalLbl8 = new StiText();
            this.SalLbl8.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalLbl8.Brush = new StiEmptyBrush();
            this.SalLbl8.CanGrow = false;
            this.SalLbl8.CanShrink = false;
            // Eighth row: top 3.8285 = 3.6005 + 0.228, one row height below SalLbl7. The label is
            // 2.17 wide against 1.48 for the value, giving more room to the English-and-Arabic
            // caption than to the figure.
            this.SalLbl8.ClientRectangle = new RectangleD(3.84D, 3.8285D, 2.17D, 0.228D);
            this.SalLbl8.Font = new System.Drawing.Font("Arial", 8F);
            this.SalLbl8.Indicator = null;
            this.SalLbl8.Interaction = null;
            this.SalLbl8.Margins = new StiMargins(0, 0, 0, 0);
            this.SalLbl8.Name = "SalLbl8";
            this.SalLbl8.ShiftMode = StiShiftMode.None;
            // The caption comes from SalLbl8__GetValue, the total-worked-years label.
            this.SalLbl8.GetValue += new StiGetValueEventHandler(this.SalLbl8__GetValue);
            this.SalLbl8.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalLbl8.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalLbl8.VertAlignment = StiVertAlignment.Center;
            // 
            // SalVal8
            // 
            this.SalVal8 = new StiText();
            this.SalVal8.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalVal8.Brush = new StiEmptyBrush();
            this.SalVal8.CanGrow = false;
            this.SalVal8.CanShrink = false;
            // Same column as SalVal7 (x 6.00, width 1.48), one row lower.
            this.SalVal8.ClientRectangle = new RectangleD(6D, 3.8285D, 1.48D, 0.228D);
            this.SalVal8.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.SalVal8.HorAlignment = StiTextHorAlignment.Center;
            this.SalVal8.Indicator = null;
            this.SalVal8.Interaction = null;
            this.SalVal8.Margins = new StiMargins(0, 0, 0, 0);
            this.SalVal8.Name = "SalVal8";
            this.SalVal8.ShiftMode = StiShiftMode.None;
            // Prints total_worked_years unchanged through SalVal8__GetValue.
            this.SalVal8.GetValue += new StiGetValueEventHandler(this.SalVal8__GetValue);
            this.SalVal8.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalVal8.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalVal8.VertAlignment = StiVertAlignment.Center;
            // 
            // SalLbl9
            // 
            this.SalLbl9 = new StiText();
            this.SalLbl9.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalLbl9.Brush = new StiEmptyBrush();
            this.SalLbl9.CanGrow = false;
            this.SalLbl9.CanShrink = false;
            // Ninth row at top 4.0518, the same top EmpLbl9 and EmpVal9 get in
            // InitializeComponent. If either column's rows move, the other must move too, or the
            // two columns' horizontal lines stop matching.
            this.SalLbl9.ClientRectangle = new RectangleD(3.84D, 4.0518D, 2.17D, 0.228D);
            this.SalLbl9.Font = new System.Drawing.Font("Arial", 8F);
            this.SalLbl9.Indicator = null;
            this.SalLbl9.Interaction = null;
            this.SalLbl9.Margins = new StiMargins(0, 0, 0, 0);
            this.SalLbl9.Name = "SalLbl9";
            this.SalLbl9.ShiftMode = StiShiftMode.None;
            // SalLbl9__GetValue returns the same caption as EmpLbl12, Accrued Days, but the value
            // beside it is accrued_days_eos rather than the accrued_days shown in EmpVal12.
            this.SalLbl9.GetValue += new StiGetValueEventHandler(this.SalLbl9__GetValue);
            this.SalLbl9.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalLbl9.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalLbl9.VertAlignment = StiVertAlignment.Center;
            // 
            // SalVal9
            // 
            this.SalVal9 = new StiText();
            this.SalVal9.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalVal9.Brush = new StiEmptyBrush();
            this.SalVal9.CanGrow = false;
            this.SalVal9.CanShrink = false;
            // Value cell for the ninth row, x 6.00 to 7.48 and top 4.0518, lined up with EmpVal9
            // on the left.
            this.SalVal9.ClientRectangle = new RectangleD(6D, 4.0518D, 1.48D, 0.228D);
            this.SalVal9.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.SalVal9.HorAlignment = StiTextHorAlignment.Center;
            this.SalVal9.Indicator = null;
            this.SalVal9.Interaction = null;
            this.SalVal9.Margins = new StiMargins(0, 0, 0, 0);
            this.SalVal9.Name = "SalVal9";
            this.SalVal9.ShiftMode = StiShiftMode.None;
            // accrued_days_eos also feeds section C's days cell through CValDays__GetValue, so one
            // field prints in two places on the form.
            this.SalVal9.GetValue += new StiGetValueEventHandler(this.SalVal9__GetValue);
            this.SalVal9.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalVal9.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalVal9.VertAlignment = StiVertAlignment.Center;
            // 
            // SalLbl10
            // 
            this.SalLbl10 = new StiText();
            this.SalLbl10.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalLbl10.Brush = new StiEmptyBrush();
            this.SalLbl10.CanGrow = false;
            this.SalLbl10.CanShrink = false;
            // Tenth and last salary row, top 4.275, level with EmpLbl10. The employee column
            // continues with two more rows at 4.503 and 4.731 that have no salary counterpart.
            this.SalLbl10.ClientRectangle = new RectangleD(3.84D, 4.275D, 2.17D, 0.228D);
            this.SalLbl10.Font = new System.Drawing.Font("Arial", 8F);
            this.SalLbl10.Indicator = null;
            this.SalLbl10.Interaction = null;
            this.SalLbl10.Margins = new StiMargins(0, 0, 0, 0);
            this.SalLbl10.Name = "SalLbl10";
            this.SalLbl10.ShiftMode = StiShiftMode.None;
            // SalLbl10__GetValue returns an empty string when unaccrued_em is null or empty. The
            // row then prints as two empty bordered cells rather than a caption beside a blank
            // value.
            this.SalLbl10.GetValue += new StiGetValueEventHandler(this.SalLbl10__GetValue);
            this.SalLbl10.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalLbl10.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalLbl10.VertAlignment = StiVertAlignment.Center;
            // 
            // SalVal10
            // 
            this.SalVal10 = new StiText();
            this.SalVal10.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.SalVal10.Brush = new StiEmptyBrush();
            this.SalVal10.CanGrow = false;
            this.SalVal10.CanShrink = false;
            // Last cell of the salary value column; its bottom edge is 4.275 + 0.228 = 4.503.
            this.SalVal10.ClientRectangle = new RectangleD(6D, 4.275D, 1.48D, 0.228D);
            this.SalVal10.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.SalVal10.HorAlignment = StiTextHorAlignment.Center;
            this.SalVal10.Indicator = null;
            this.SalVal10.Interaction = null;
            this.SalVal10.Margins = new StiMargins(0, 0, 0, 0);
            this.SalVal10.Name = "SalVal10";
            this.SalVal10.ShiftMode = StiShiftMode.None;
            // Prints unaccrued_em unchanged, the same field that decides whether SalLbl10 shows
            // its caption.
            this.SalVal10.GetValue += new StiGetValueEventHandler(this.SalVal10__GetValue);
            this.SalVal10.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SalVal10.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SalVal10.VertAlignment = StiVertAlignment.Center;
            // 
            // SectionAHeader
            // 
            this.SectionAHeader = new StiText();
            this.SectionAHeader.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // The Gainsboro fill marks the header band apart from the unfilled data rows.
            // SectionBHeader and SectionCHeader use the same fill.
            this.SectionAHeader.Brush = new StiSolidBrush(System.Drawing.Color.Gainsboro);
            this.SectionAHeader.CanGrow = false;
            this.SectionAHeader.CanShrink = false;
            // Full-width band: x 0.1 plus width 7.38 ends at 7.48, the right edge every row of
            // sections A to C also reaches. Its top, 5.035, is below the last employee row, which
            // ends at 4.731 + 0.228 = 4.959.
            this.SectionAHeader.ClientRectangle = new RectangleD(0.1D, 5.035D, 7.38D, 0.228D);
            // 10pt bold, larger than the 9pt rows it heads.
            this.SectionAHeader.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            this.SectionAHeader.HorAlignment = StiTextHorAlignment.Center;
            this.SectionAHeader.Indicator = null;
            this.SectionAHeader.Interaction = null;
            this.SectionAHeader.Margins = new StiMargins(0, 0, 0, 0);
            this.SectionAHeader.Name = "SectionAHeader";
            this.SectionAHeader.ShiftMode = StiShiftMode.None;
            // SectionAHeader__GetValue returns a single centred string in which a long run of
            // spaces pushes the Amount caption toward the right end, over the AAmount column.
            // Changing this cell's width or font, or that padding, moves the caption off the
            // column.
            this.SectionAHeader.GetValue += new StiGetValueEventHandler(this.SectionAHeader__GetValue);
            this.SectionAHeader.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SectionAHeader.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SectionAHeader.VertAlignment = StiVertAlignment.Center;
            // 
            // ALbl1
            // 
            this.ALbl1 = new StiText();
            this.ALbl1.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.ALbl1.Brush = new StiEmptyBrush();
            this.ALbl1.CanGrow = false;
            this.ALbl1.CanShrink = false;
            // Section A splits the width into three columns: label 0.10 to 1.87, description 1.87
            // to 6.20 and amount 6.20 to 7.48. The first row's top is 5.263 = 5.035 + 0.228,
            // directly under the header.
            this.ALbl1.ClientRectangle = new RectangleD(0.1D, 5.263D, 1.77D, 0.228D);
            // Section rows use 9pt, one point larger than the 8pt employee and salary blocks
            // above.
            this.ALbl1.Font = new System.Drawing.Font("Arial", 9F);
            this.ALbl1.Indicator = null;
            this.ALbl1.Interaction = null;
            this.ALbl1.Margins = new StiMargins(0, 0, 0, 0);
            this.ALbl1.Name = "ALbl1";
            this.ALbl1.ShiftMode = StiShiftMode.None;
            // ALbl1__GetValue returns a fixed caption; none of the A labels depend on data.
            this.ALbl1.GetValue += new StiGetValueEventHandler(this.ALbl1__GetValue);
            this.ALbl1.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.ALbl1.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.ALbl1.VertAlignment = StiVertAlignment.Center;
            // 
            // AVal1
            // 
            this.AVal1 = new StiText();
            this.AVal1.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AVal1.Brush = new StiEmptyBrush();
            this.AVal1.CanGrow = false;
            this.AVal1.CanShrink = false;
            // The description cell is the widest in the section at 4.33 inches, because it holds a
            // whole sentence built from several fields.
            this.AVal1.ClientRectangle = new RectangleD(1.87D, 5.263D, 4.33D, 0.228D);
            this.AVal1.Font = new System.Drawing.Font("Arial", 9F);
            this.AVal1.HorAlignment = StiTextHorAlignment.Center;
            this.AVal1.Indicator = null;
            this.AVal1.Interaction = null;
            this.AVal1.Margins = new StiMargins(0, 0, 0, 0);
            this.AVal1.Name = "AVal1";
            this.AVal1.ShiftMode = StiShiftMode.None;
            // AVal1__GetValue concatenates a_month, a_gross and a_days. For example, month Mar,
            // gross 4000 and 31 days give "Mar      Gross Salary 4000   ×   31   days". A null
            // field prints as nothing. A string too long for 4.33 inches at 9pt wraps inside the
            // fixed height.
            this.AVal1.GetValue += new StiGetValueEventHandler(this.AVal1__GetValue);
            this.AVal1.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AVal1.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AVal1.VertAlignment = StiVertAlignment.Center;
            // 
            // AAmount1
            // 
            this.AAmount1 = new StiText();
            this.AAmount1.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AAmount1.Brush = new StiEmptyBrush();
            this.AAmount1.CanGrow = false;
            this.AAmount1.CanShrink = false;
            // The amount column is x 6.20 to 7.48, the same x and width later used by BAmount,
            // B2Amount, CAmount and the totals. All amounts therefore stack in one column.
            this.AAmount1.ClientRectangle = new RectangleD(6.2D, 5.263D, 1.28D, 0.228D);
            // Amounts are bold to stand out from the regular-weight description.
            this.AAmount1.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            // Right alignment lines amounts up on their last digit down the column.
            this.AAmount1.HorAlignment = StiTextHorAlignment.Right;
            this.AAmount1.Indicator = null;
            this.AAmount1.Interaction = null;
            this.AAmount1.Margins = new StiMargins(0, 0, 0, 0);
            this.AAmount1.Name = "AAmount1";
            this.AAmount1.ShiftMode = StiShiftMode.None;
            // AAmount1__GetValue prints a_amount unchanged; the gross-times-days product shown
            // beside it is not computed here.
            this.AAmount1.GetValue += new StiGetValueEventHandler(this.AAmount1__GetValue);
            this.AAmount1.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AAmount1.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AAmount1.VertAlignment = StiVertAlignment.Center;
            // 
            // ALbl2
            // 
            this.ALbl2 = new StiText();
            this.ALbl2.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.ALbl2.Brush = new StiEmptyBrush();
            this.ALbl2.CanGrow = false;
            this.ALbl2.CanShrink = false;
            // Second row, top 5.491 = 5.263 + 0.228.
            this.ALbl2.ClientRectangle = new RectangleD(0.1D, 5.491D, 1.77D, 0.228D);
            this.ALbl2.Font = new System.Drawing.Font("Arial", 9F);
            this.ALbl2.Indicator = null;
            this.ALbl2.Interaction = null;
            this.ALbl2.Margins = new StiMargins(0, 0, 0, 0);
            this.ALbl2.Name = "ALbl2";
            this.ALbl2.ShiftMode = StiShiftMode.None;
            // Fixed caption from ALbl2__GetValue for the first overtime line.
            this.ALbl2.GetValue += new StiGetValueEventHandler(this.ALbl2__GetValue);
            this.ALbl2.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.ALbl2.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.ALbl2.VertAlignment = StiVertAlignment.Center;
            // 
            // AVal2
            // 
            this.AVal2 = new StiText();
            this.AVal2.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AVal2.Brush = new StiEmptyBrush();
            this.AVal2.CanGrow = false;
            this.AVal2.CanShrink = false;
            // Same description column as AVal1: x 1.87, width 4.33.
            this.AVal2.ClientRectangle = new RectangleD(1.87D, 5.491D, 4.33D, 0.228D);
            this.AVal2.Font = new System.Drawing.Font("Arial", 9F);
            this.AVal2.HorAlignment = StiTextHorAlignment.Center;
            this.AVal2.Indicator = null;
            this.AVal2.Interaction = null;
            this.AVal2.Margins = new StiMargins(0, 0, 0, 0);
            this.AVal2.Name = "AVal2";
            this.AVal2.ShiftMode = StiShiftMode.None;
            // AVal2__GetValue builds "Basic " + basic_salary + "   ×   " + a_ot_not_hours + "
            // hrs". For example, basic 3000 and 10 hours print "Basic 3000   ×   10 hrs". Only the
            // inputs show here; the amount beside it is a_ot_not_amount as given.
            this.AVal2.GetValue += new StiGetValueEventHandler(this.AVal2__GetValue);
            this.AVal2.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AVal2.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AVal2.VertAlignment = StiVertAlignment.Center;
            // 
            // AAmount2
            // 
            this.AAmount2 = new StiText();
            this.AAmount2.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AAmount2.Brush = new StiEmptyBrush();
            this.AAmount2.CanGrow = false;
            this.AAmount2.CanShrink = false;
            // Amount cell of the second row, same column as AAmount1.
            this.AAmount2.ClientRectangle = new RectangleD(6.2D, 5.491D, 1.28D, 0.228D);
            this.AAmount2.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.AAmount2.HorAlignment = StiTextHorAlignment.Right;
            this.AAmount2.Indicator = null;
            this.AAmount2.Interaction = null;
            this.AAmount2.Margins = new StiMargins(0, 0, 0, 0);
            this.AAmount2.Name = "AAmount2";
            this.AAmount2.ShiftMode = StiShiftMode.None;
            // Prints a_ot_not_amount unchanged.
            this.AAmount2.GetValue += new StiGetValueEventHandler(this.AAmount2__GetValue);
            this.AAmount2.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AAmount2.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AAmount2.VertAlignment = StiVertAlignment.Center;
            // 
            // ALbl3
            // 
            this.ALbl3 = new StiText();
            this.ALbl3.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.ALbl3.Brush = new StiEmptyBrush();
            this.ALbl3.CanGrow = false;
            this.ALbl3.CanShrink = false;
            // Third row, top 5.7095.
            this.ALbl3.ClientRectangle = new RectangleD(0.1D, 5.7095D, 1.77D, 0.228D);
            this.ALbl3.Font = new System.Drawing.Font("Arial", 9F);
            this.ALbl3.Indicator = null;
            this.ALbl3.Interaction = null;
            this.ALbl3.Margins = new StiMargins(0, 0, 0, 0);
            this.ALbl3.Name = "ALbl3";
            this.ALbl3.ShiftMode = StiShiftMode.None;
            // Fixed caption from ALbl3__GetValue for the second overtime line.
            this.ALbl3.GetValue += new StiGetValueEventHandler(this.ALbl3__GetValue);
            this.ALbl3.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.ALbl3.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.ALbl3.VertAlignment = StiVertAlignment.Center;
            // 
            // AVal3
            // 
            this.AVal3 = new StiText();
            this.AVal3.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AVal3.Brush = new StiEmptyBrush();
            this.AVal3.CanGrow = false;
            this.AVal3.CanShrink = false;
            // Description cell of the third row, same column as AVal1 and AVal2.
            this.AVal3.ClientRectangle = new RectangleD(1.87D, 5.7095D, 4.33D, 0.228D);
            this.AVal3.Font = new System.Drawing.Font("Arial", 9F);
            this.AVal3.HorAlignment = StiTextHorAlignment.Center;
            this.AVal3.Indicator = null;
            this.AVal3.Interaction = null;
            this.AVal3.Margins = new StiMargins(0, 0, 0, 0);
            this.AVal3.Name = "AVal3";
            this.AVal3.ShiftMode = StiShiftMode.None;
            // Same pattern as AVal2 but with a_ot_fri_hours. For example, basic 3000 and 4 hours
            // give "Basic 3000   ×   4 hrs". Both overtime rows read the same basic_salary field
            // as SalVal1.
            this.AVal3.GetValue += new StiGetValueEventHandler(this.AVal3__GetValue);
            this.AVal3.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AVal3.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AVal3.VertAlignment = StiVertAlignment.Center;
            // 
            // AAmount3
            // 
            this.AAmount3 = new StiText();
            this.AAmount3.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AAmount3.Brush = new StiEmptyBrush();
            this.AAmount3.CanGrow = false;
            this.AAmount3.CanShrink = false;
            // Amount cell of the third row.
            this.AAmount3.ClientRectangle = new RectangleD(6.2D, 5.7095D, 1.28D, 0.228D);
            this.AAmount3.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.AAmount3.HorAlignment = StiTextHorAlignment.Right;
            this.AAmount3.Indicator = null;
            this.AAmount3.Interaction = null;
            this.AAmount3.Margins = new StiMargins(0, 0, 0, 0);
            this.AAmount3.Name = "AAmount3";
            this.AAmount3.ShiftMode = StiShiftMode.None;
            // Prints a_ot_fri_amount unchanged.
            this.AAmount3.GetValue += new StiGetValueEventHandler(this.AAmount3__GetValue);
            this.AAmount3.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AAmount3.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AAmount3.VertAlignment = StiVertAlignment.Center;
            // 
            // ALbl4
            // 
            this.ALbl4 = new StiText();
            this.ALbl4.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.ALbl4.Brush = new StiEmptyBrush();
            this.ALbl4.CanGrow = false;
            this.ALbl4.CanShrink = false;
            // Fourth and last row of section A, top 5.938. It ends at 6.166, where SectionBHeader
            // begins.
            this.ALbl4.ClientRectangle = new RectangleD(0.1D, 5.938D, 1.77D, 0.228D);
            this.ALbl4.Font = new System.Drawing.Font("Arial", 9F);
            this.ALbl4.Indicator = null;
            this.ALbl4.Interaction = null;
            this.ALbl4.Margins = new StiMargins(0, 0, 0, 0);
            this.ALbl4.Name = "ALbl4";
            this.ALbl4.ShiftMode = StiShiftMode.None;
            // Fixed caption from ALbl4__GetValue for the adjustment row.
            this.ALbl4.GetValue += new StiGetValueEventHandler(this.ALbl4__GetValue);
            this.ALbl4.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.ALbl4.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.ALbl4.VertAlignment = StiVertAlignment.Center;
            // 
            // AVal4
            // 
            this.AVal4 = new StiText();
            this.AVal4.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AVal4.Brush = new StiEmptyBrush();
            this.AVal4.CanGrow = false;
            this.AVal4.CanShrink = false;
            // Unlike AVal1 to AVal3, no HorAlignment is set here, so the adjustment reason keeps
            // the StiText default alignment instead of being centred.
            this.AVal4.ClientRectangle = new RectangleD(1.87D, 5.938D, 4.33D, 0.228D);
            this.AVal4.Font = new System.Drawing.Font("Arial", 9F);
            this.AVal4.Indicator = null;
            this.AVal4.Interaction = null;
            this.AVal4.Margins = new StiMargins(0, 0, 0, 0);
            this.AVal4.Name = "AVal4";
            this.AVal4.ShiftMode = StiShiftMode.None;
            // AVal4__GetValue shows a_adj_reason, or an em dash when that field is null or empty.
            this.AVal4.GetValue += new StiGetValueEventHandler(this.AVal4__GetValue);
            this.AVal4.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AVal4.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AVal4.VertAlignment = StiVertAlignment.Center;
            // 
            // AAmount4
            // 
            this.AAmount4 = new StiText();
            this.AAmount4.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.AAmount4.Brush = new StiEmptyBrush();
            this.AAmount4.CanGrow = false;
            this.AAmount4.CanShrink = false;
            // Amount cell of the adjustment row.
            this.AAmount4.ClientRectangle = new RectangleD(6.2D, 5.938D, 1.28D, 0.228D);
            this.AAmount4.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.AAmount4.HorAlignment = StiTextHorAlignment.Right;
            this.AAmount4.Indicator = null;
            this.AAmount4.Interaction = null;
            this.AAmount4.Margins = new StiMargins(0, 0, 0, 0);
            this.AAmount4.Name = "AAmount4";
            this.AAmount4.ShiftMode = StiShiftMode.None;
            // AAmount4__GetValue prints "-" only when a_adj_amount is exactly "0" or "0.00". Any
            // other text, including "0.0", prints unchanged.
            this.AAmount4.GetValue += new StiGetValueEventHandler(this.AAmount4__GetValue);
            this.AAmount4.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.AAmount4.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.AAmount4.VertAlignment = StiVertAlignment.Center;
            // 
            // SectionBHeader
            // 
            this.SectionBHeader = new StiText();
            this.SectionBHeader.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // Same Gainsboro fill as SectionAHeader, marking the start of section B.
            this.SectionBHeader.Brush = new StiSolidBrush(System.Drawing.Color.Gainsboro);
            this.SectionBHeader.CanGrow = false;
            this.SectionBHeader.CanShrink = false;
            // Full-width band at top 6.1655, same x and width as SectionAHeader.
            this.SectionBHeader.ClientRectangle = new RectangleD(0.1D, 6.1655D, 7.38D, 0.228D);
            this.SectionBHeader.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            this.SectionBHeader.HorAlignment = StiTextHorAlignment.Center;
            this.SectionBHeader.Indicator = null;
            this.SectionBHeader.Interaction = null;
            this.SectionBHeader.Margins = new StiMargins(0, 0, 0, 0);
            this.SectionBHeader.Name = "SectionBHeader";
            this.SectionBHeader.ShiftMode = StiShiftMode.None;
            // SectionBHeader__GetValue pads its text with spaces the same way as section A, so the
            // Amount caption sits over the amount column only while the width and 10pt font stay
            // as they are.
            this.SectionBHeader.GetValue += new StiGetValueEventHandler(this.SectionBHeader__GetValue);
            this.SectionBHeader.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SectionBHeader.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SectionBHeader.VertAlignment = StiVertAlignment.Center;
            // 
            // BLblFrom
            // 
            this.BLblFrom = new StiText();
            this.BLblFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BLblFrom.Brush = new StiEmptyBrush();
            this.BLblFrom.CanGrow = false;
            this.BLblFrom.CanShrink = false;
            // A section B row splits the width into nine cells. From label 0.10 to 0.89, from
            // value 0.89 to 1.87, To label 1.87 to 2.66 and to value 2.66 to 3.64. Basic label
            // 3.64 to 4.62, basic value 4.63 to 5.22, Days label 5.22 to 5.61 and days value 5.61
            // to 6.20. The amount runs 6.20 to 7.48. Row top is 6.384.
            this.BLblFrom.ClientRectangle = new RectangleD(0.1D, 6.384D, 0.79D, 0.228D);
            this.BLblFrom.Font = new System.Drawing.Font("Arial", 9F);
            this.BLblFrom.Indicator = null;
            this.BLblFrom.Interaction = null;
            this.BLblFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.BLblFrom.Name = "BLblFrom";
            this.BLblFrom.ShiftMode = StiShiftMode.None;
            // BLblFrom__GetValue always returns the caption, unlike B2LblFrom, which blanks itself
            // without data.
            this.BLblFrom.GetValue += new StiGetValueEventHandler(this.BLblFrom__GetValue);
            this.BLblFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BLblFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BLblFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // BValFrom
            // 
            this.BValFrom = new StiText();
            this.BValFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BValFrom.Brush = new StiEmptyBrush();
            this.BValFrom.CanGrow = false;
            this.BValFrom.CanShrink = false;
            // From value: 0.98 inches wide, in bold 9pt.
            this.BValFrom.ClientRectangle = new RectangleD(0.89D, 6.384D, 0.98D, 0.228D);
            this.BValFrom.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.BValFrom.HorAlignment = StiTextHorAlignment.Center;
            this.BValFrom.Indicator = null;
            this.BValFrom.Interaction = null;
            this.BValFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.BValFrom.Name = "BValFrom";
            this.BValFrom.ShiftMode = StiShiftMode.None;
            // Prints b_from unchanged, so any date format is set wherever that field is filled.
            this.BValFrom.GetValue += new StiGetValueEventHandler(this.BValFrom__GetValue);
            this.BValFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BValFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BValFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // BLblTo
            // 
            this.BLblTo = new StiText();
            this.BLblTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BLblTo.Brush = new StiEmptyBrush();
            this.BLblTo.CanGrow = false;
            this.BLblTo.CanShrink = false;
            // To label, same 0.79 width as the From label.
            this.BLblTo.ClientRectangle = new RectangleD(1.87D, 6.384D, 0.79D, 0.228D);
            this.BLblTo.Font = new System.Drawing.Font("Arial", 9F);
            this.BLblTo.Indicator = null;
            this.BLblTo.Interaction = null;
            this.BLblTo.Margins = new StiMargins(0, 0, 0, 0);
            this.BLblTo.Name = "BLblTo";
            this.BLblTo.ShiftMode = StiShiftMode.None;
            // Fixed caption from BLblTo__GetValue.
            this.BLblTo.GetValue += new StiGetValueEventHandler(this.BLblTo__GetValue);
            this.BLblTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BLblTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BLblTo.VertAlignment = StiVertAlignment.Center;
            // 
            // BValTo
            // 
            this.BValTo = new StiText();
            this.BValTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BValTo.Brush = new StiEmptyBrush();
            this.BValTo.CanGrow = false;
            this.BValTo.CanShrink = false;
            // To value, x 2.66, ending at 3.64 where the Basic label begins.
            this.BValTo.ClientRectangle = new RectangleD(2.66D, 6.384D, 0.98D, 0.228D);
            this.BValTo.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.BValTo.HorAlignment = StiTextHorAlignment.Center;
            this.BValTo.Indicator = null;
            this.BValTo.Interaction = null;
            this.BValTo.Margins = new StiMargins(0, 0, 0, 0);
            this.BValTo.Name = "BValTo";
            this.BValTo.ShiftMode = StiShiftMode.None;
            // Prints b_to unchanged.
            this.BValTo.GetValue += new StiGetValueEventHandler(this.BValTo__GetValue);
            this.BValTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BValTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BValTo.VertAlignment = StiVertAlignment.Center;
            // 
            // BLblBasic
            // 
            this.BLblBasic = new StiText();
            this.BLblBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BLblBasic.Brush = new StiEmptyBrush();
            this.BLblBasic.CanGrow = false;
            this.BLblBasic.CanShrink = false;
            // Basic label, 0.98 wide, from 3.64.
            this.BLblBasic.ClientRectangle = new RectangleD(3.64D, 6.384D, 0.98D, 0.228D);
            this.BLblBasic.Font = new System.Drawing.Font("Arial", 9F);
            this.BLblBasic.Indicator = null;
            this.BLblBasic.Interaction = null;
            this.BLblBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.BLblBasic.Name = "BLblBasic";
            this.BLblBasic.ShiftMode = StiShiftMode.None;
            // Fixed caption from BLblBasic__GetValue.
            this.BLblBasic.GetValue += new StiGetValueEventHandler(this.BLblBasic__GetValue);
            this.BLblBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BLblBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BLblBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // BValBasic
            // 
            this.BValBasic = new StiText();
            this.BValBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BValBasic.Brush = new StiEmptyBrush();
            this.BValBasic.CanGrow = false;
            this.BValBasic.CanShrink = false;
            // Basic value: a narrow 0.59-inch cell from 4.63 to 5.22.
            this.BValBasic.ClientRectangle = new RectangleD(4.63D, 6.384D, 0.59D, 0.228D);
            // 7pt bold, smaller than the 9pt date values, which fits more characters into the
            // 0.59-inch width.
            this.BValBasic.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.BValBasic.HorAlignment = StiTextHorAlignment.Center;
            this.BValBasic.Indicator = null;
            this.BValBasic.Interaction = null;
            this.BValBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.BValBasic.Name = "BValBasic";
            this.BValBasic.ShiftMode = StiShiftMode.None;
            // BValBasic__GetValue prints b_basic. Section C's basic cell prints basic_salary
            // instead, so the two can differ.
            this.BValBasic.GetValue += new StiGetValueEventHandler(this.BValBasic__GetValue);
            this.BValBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BValBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BValBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // BLblDays
            // 
            this.BLblDays = new StiText();
            this.BLblDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BLblDays.Brush = new StiEmptyBrush();
            this.BLblDays.CanGrow = false;
            this.BLblDays.CanShrink = false;
            // Days label: 0.39 inches, the narrowest cell in the row.
            this.BLblDays.ClientRectangle = new RectangleD(5.22D, 6.384D, 0.39D, 0.228D);
            this.BLblDays.Font = new System.Drawing.Font("Arial", 9F);
            this.BLblDays.Indicator = null;
            this.BLblDays.Interaction = null;
            this.BLblDays.Margins = new StiMargins(0, 0, 0, 0);
            this.BLblDays.Name = "BLblDays";
            this.BLblDays.ShiftMode = StiShiftMode.None;
            // BLblDays__GetValue returns only the English word Days, while B2LblDays__GetValue
            // returns the bilingual Days / أيام in the same width.
            this.BLblDays.GetValue += new StiGetValueEventHandler(this.BLblDays__GetValue);
            this.BLblDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BLblDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BLblDays.VertAlignment = StiVertAlignment.Center;
            // 
            // BValDays
            // 
            this.BValDays = new StiText();
            this.BValDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BValDays.Brush = new StiEmptyBrush();
            this.BValDays.CanGrow = false;
            this.BValDays.CanShrink = false;
            // Days value, 5.61 to 6.20, also in 7pt bold.
            this.BValDays.ClientRectangle = new RectangleD(5.61D, 6.384D, 0.59D, 0.228D);
            this.BValDays.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.BValDays.HorAlignment = StiTextHorAlignment.Center;
            this.BValDays.Indicator = null;
            this.BValDays.Interaction = null;
            this.BValDays.Margins = new StiMargins(0, 0, 0, 0);
            this.BValDays.Name = "BValDays";
            this.BValDays.ShiftMode = StiShiftMode.None;
            // Prints b_days unchanged.
            this.BValDays.GetValue += new StiGetValueEventHandler(this.BValDays__GetValue);
            this.BValDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BValDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BValDays.VertAlignment = StiVertAlignment.Center;
            // 
            // BAmount
            // 
            this.BAmount = new StiText();
            this.BAmount.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.BAmount.Brush = new StiEmptyBrush();
            this.BAmount.CanGrow = false;
            this.BAmount.CanShrink = false;
            // Amount cell in the shared amount column, right-aligned in bold 9pt like the section
            // A amounts.
            this.BAmount.ClientRectangle = new RectangleD(6.2D, 6.384D, 1.28D, 0.228D);
            this.BAmount.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.BAmount.HorAlignment = StiTextHorAlignment.Right;
            this.BAmount.Indicator = null;
            this.BAmount.Interaction = null;
            this.BAmount.Margins = new StiMargins(0, 0, 0, 0);
            this.BAmount.Name = "BAmount";
            this.BAmount.ShiftMode = StiShiftMode.None;
            // Prints b_amount unchanged; it is not worked out from the basic and days cells beside
            // it.
            this.BAmount.GetValue += new StiGetValueEventHandler(this.BAmount__GetValue);
            this.BAmount.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.BAmount.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.BAmount.VertAlignment = StiVertAlignment.Center;
            // 
            // B2LblFrom
            // 
            this.B2LblFrom = new StiText();
            this.B2LblFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2LblFrom.Brush = new StiEmptyBrush();
            this.B2LblFrom.CanGrow = false;
            this.B2LblFrom.CanShrink = false;
            // Second leave row at top 6.612 = 6.384 + 0.228. It uses exactly the same x positions
            // and widths as the B row, so the columns line up vertically.
            this.B2LblFrom.ClientRectangle = new RectangleD(0.1D, 6.612D, 0.79D, 0.228D);
            this.B2LblFrom.Font = new System.Drawing.Font("Arial", 9F);
            this.B2LblFrom.Indicator = null;
            this.B2LblFrom.Interaction = null;
            this.B2LblFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.B2LblFrom.Name = "B2LblFrom";
            this.B2LblFrom.ShiftMode = StiShiftMode.None;
            // B2LblFrom__GetValue returns an empty string when b2_from is null or empty. Each B2
            // label handler tests only its own field, so a partly filled second period shows
            // captions only beside the values present.
            this.B2LblFrom.GetValue += new StiGetValueEventHandler(this.B2LblFrom__GetValue);
            this.B2LblFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2LblFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2LblFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // B2ValFrom
            // 
            this.B2ValFrom = new StiText();
            this.B2ValFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2ValFrom.Brush = new StiEmptyBrush();
            this.B2ValFrom.CanGrow = false;
            this.B2ValFrom.CanShrink = false;
            // From value of the second leave row, same cell as BValFrom one row lower.
            this.B2ValFrom.ClientRectangle = new RectangleD(0.89D, 6.612D, 0.98D, 0.228D);
            this.B2ValFrom.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.B2ValFrom.HorAlignment = StiTextHorAlignment.Center;
            this.B2ValFrom.Indicator = null;
            this.B2ValFrom.Interaction = null;
            this.B2ValFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.B2ValFrom.Name = "B2ValFrom";
            this.B2ValFrom.ShiftMode = StiShiftMode.None;
            // Prints b2_from unchanged; the same field decides whether B2LblFrom shows its
            // caption.
            this.B2ValFrom.GetValue += new StiGetValueEventHandler(this.B2ValFrom__GetValue);
            this.B2ValFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2ValFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2ValFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // B2LblTo
            // 
            this.B2LblTo = new StiText();
            this.B2LblTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2LblTo.Brush = new StiEmptyBrush();
            this.B2LblTo.CanGrow = false;
            this.B2LblTo.CanShrink = false;
            // To label of the second leave row.
            this.B2LblTo.ClientRectangle = new RectangleD(1.87D, 6.612D, 0.79D, 0.228D);
            this.B2LblTo.Font = new System.Drawing.Font("Arial", 9F);
            this.B2LblTo.Indicator = null;
            this.B2LblTo.Interaction = null;
            this.B2LblTo.Margins = new StiMargins(0, 0, 0, 0);
            this.B2LblTo.Name = "B2LblTo";
            this.B2LblTo.ShiftMode = StiShiftMode.None;
            // Blank when b2_to is null or empty, through B2LblTo__GetValue.
            this.B2LblTo.GetValue += new StiGetValueEventHandler(this.B2LblTo__GetValue);
            this.B2LblTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2LblTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2LblTo.VertAlignment = StiVertAlignment.Center;
            // 
            // B2ValTo
            // 
            this.B2ValTo = new StiText();
            this.B2ValTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2ValTo.Brush = new StiEmptyBrush();
            this.B2ValTo.CanGrow = false;
            this.B2ValTo.CanShrink = false;
            // To value of the second leave row.
            this.B2ValTo.ClientRectangle = new RectangleD(2.66D, 6.612D, 0.98D, 0.228D);
            this.B2ValTo.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.B2ValTo.HorAlignment = StiTextHorAlignment.Center;
            this.B2ValTo.Indicator = null;
            this.B2ValTo.Interaction = null;
            this.B2ValTo.Margins = new StiMargins(0, 0, 0, 0);
            this.B2ValTo.Name = "B2ValTo";
            this.B2ValTo.ShiftMode = StiShiftMode.None;
            // Prints b2_to unchanged.
            this.B2ValTo.GetValue += new StiGetValueEventHandler(this.B2ValTo__GetValue);
            this.B2ValTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2ValTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2ValTo.VertAlignment = StiVertAlignment.Center;
            // 
            // B2LblBasic
            // 
            this.B2LblBasic = new StiText();
            this.B2LblBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2LblBasic.Brush = new StiEmptyBrush();
            this.B2LblBasic.CanGrow = false;
            this.B2LblBasic.CanShrink = false;
            // Basic label of the second leave row.
            this.B2LblBasic.ClientRectangle = new RectangleD(3.64D, 6.612D, 0.98D, 0.228D);
            this.B2LblBasic.Font = new System.Drawing.Font("Arial", 9F);
            this.B2LblBasic.Indicator = null;
            this.B2LblBasic.Interaction = null;
            this.B2LblBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.B2LblBasic.Name = "B2LblBasic";
            this.B2LblBasic.ShiftMode = StiShiftMode.None;
            // Blank when b2_basic is null or empty.
            this.B2LblBasic.GetValue += new StiGetValueEventHandler(this.B2LblBasic__GetValue);
            this.B2LblBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2LblBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2LblBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // B2ValBasic
            // 
            this.B2ValBasic = new StiText();
            this.B2ValBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2ValBasic.Brush = new StiEmptyBrush();
            this.B2ValBasic.CanGrow = false;
            this.B2ValBasic.CanShrink = false;
            // Basic value of the second leave row, 0.59 wide.
            this.B2ValBasic.ClientRectangle = new RectangleD(4.63D, 6.612D, 0.59D, 0.228D);
            // 7pt bold, as in BValBasic.
            this.B2ValBasic.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.B2ValBasic.HorAlignment = StiTextHorAlignment.Center;
            this.B2ValBasic.Indicator = null;
            this.B2ValBasic.Interaction = null;
            this.B2ValBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.B2ValBasic.Name = "B2ValBasic";
            this.B2ValBasic.ShiftMode = StiShiftMode.None;
            // Prints b2_basic unchanged.
            this.B2ValBasic.GetValue += new StiGetValueEventHandler(this.B2ValBasic__GetValue);
            this.B2ValBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2ValBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2ValBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // B2LblDays
            // 
            this.B2LblDays = new StiText();
            this.B2LblDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2LblDays.Brush = new StiEmptyBrush();
            this.B2LblDays.CanGrow = false;
            this.B2LblDays.CanShrink = false;
            // Days label of the second leave row, 0.39 wide.
            this.B2LblDays.ClientRectangle = new RectangleD(5.22D, 6.612D, 0.39D, 0.228D);
            this.B2LblDays.Font = new System.Drawing.Font("Arial", 9F);
            this.B2LblDays.Indicator = null;
            this.B2LblDays.Interaction = null;
            this.B2LblDays.Margins = new StiMargins(0, 0, 0, 0);
            this.B2LblDays.Name = "B2LblDays";
            this.B2LblDays.ShiftMode = StiShiftMode.None;
            // B2LblDays__GetValue returns the bilingual Days / أيام, longer than section B's
            // English-only caption, in the same 0.39-inch width, so it can wrap within the row.
            this.B2LblDays.GetValue += new StiGetValueEventHandler(this.B2LblDays__GetValue);
            this.B2LblDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2LblDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2LblDays.VertAlignment = StiVertAlignment.Center;
            // 
            // B2ValDays
            // 
            this.B2ValDays = new StiText();
            this.B2ValDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2ValDays.Brush = new StiEmptyBrush();
            this.B2ValDays.CanGrow = false;
            this.B2ValDays.CanShrink = false;
            // Days value of the second leave row.
            this.B2ValDays.ClientRectangle = new RectangleD(5.61D, 6.612D, 0.59D, 0.228D);
            this.B2ValDays.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.B2ValDays.HorAlignment = StiTextHorAlignment.Center;
            this.B2ValDays.Indicator = null;
            this.B2ValDays.Interaction = null;
            this.B2ValDays.Margins = new StiMargins(0, 0, 0, 0);
            this.B2ValDays.Name = "B2ValDays";
            this.B2ValDays.ShiftMode = StiShiftMode.None;
            // Prints b2_days unchanged.
            this.B2ValDays.GetValue += new StiGetValueEventHandler(this.B2ValDays__GetValue);
            this.B2ValDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2ValDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2ValDays.VertAlignment = StiVertAlignment.Center;
            // 
            // B2Amount
            // 
            this.B2Amount = new StiText();
            this.B2Amount.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.B2Amount.Brush = new StiEmptyBrush();
            this.B2Amount.CanGrow = false;
            this.B2Amount.CanShrink = false;
            // Amount cell of the second leave row.
            this.B2Amount.ClientRectangle = new RectangleD(6.2D, 6.612D, 1.28D, 0.228D);
            this.B2Amount.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.B2Amount.HorAlignment = StiTextHorAlignment.Right;
            this.B2Amount.Indicator = null;
            this.B2Amount.Interaction = null;
            this.B2Amount.Margins = new StiMargins(0, 0, 0, 0);
            this.B2Amount.Name = "B2Amount";
            this.B2Amount.ShiftMode = StiShiftMode.None;
            // B2Amount__GetValue prints b2_amount with no empty test, so this cell shows whatever
            // that field holds even when the labels beside it are blank.
            this.B2Amount.GetValue += new StiGetValueEventHandler(this.B2Amount__GetValue);
            this.B2Amount.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.B2Amount.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.B2Amount.VertAlignment = StiVertAlignment.Center;
            // 
            // SectionCHeader
            // 
            this.SectionCHeader = new StiText();
            this.SectionCHeader.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // Same Gainsboro header fill as sections A and B.
            this.SectionCHeader.Brush = new StiSolidBrush(System.Drawing.Color.Gainsboro);
            this.SectionCHeader.CanGrow = false;
            this.SectionCHeader.CanShrink = false;
            // Top 6.992, leaving a small gap after the second leave row, which ends at 6.612 +
            // 0.228 = 6.84.
            this.SectionCHeader.ClientRectangle = new RectangleD(0.1D, 6.992D, 7.38D, 0.228D);
            this.SectionCHeader.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            this.SectionCHeader.HorAlignment = StiTextHorAlignment.Center;
            this.SectionCHeader.Indicator = null;
            this.SectionCHeader.Interaction = null;
            this.SectionCHeader.Margins = new StiMargins(0, 0, 0, 0);
            this.SectionCHeader.Name = "SectionCHeader";
            this.SectionCHeader.ShiftMode = StiShiftMode.None;
            // The header text is longer than the A and B headers, so fewer padding spaces come
            // before the Amount caption. Its position over the amount column depends on the
            // string, the 7.38 width and the 10pt font together.
            this.SectionCHeader.GetValue += new StiGetValueEventHandler(this.SectionCHeader__GetValue);
            this.SectionCHeader.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.SectionCHeader.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.SectionCHeader.VertAlignment = StiVertAlignment.Center;
            // 
            // CLblFrom
            // 
            this.CLblFrom = new StiText();
            this.CLblFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CLblFrom.Brush = new StiEmptyBrush();
            this.CLblFrom.CanGrow = false;
            this.CLblFrom.CanShrink = false;
            // Section C's only row, at top 7.2105. It repeats the nine-cell split of sections B
            // and B2, so all three rows share column lines.
            this.CLblFrom.ClientRectangle = new RectangleD(0.1D, 7.2105D, 0.79D, 0.228D);
            this.CLblFrom.Font = new System.Drawing.Font("Arial", 9F);
            this.CLblFrom.Indicator = null;
            this.CLblFrom.Interaction = null;
            this.CLblFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.CLblFrom.Name = "CLblFrom";
            this.CLblFrom.ShiftMode = StiShiftMode.None;
            // Fixed caption from CLblFrom__GetValue.
            this.CLblFrom.GetValue += new StiGetValueEventHandler(this.CLblFrom__GetValue);
            this.CLblFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CLblFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CLblFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // CValFrom
            // 
            this.CValFrom = new StiText();
            this.CValFrom.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CValFrom.Brush = new StiEmptyBrush();
            this.CValFrom.CanGrow = false;
            this.CValFrom.CanShrink = false;
            // From value of section C.
            this.CValFrom.ClientRectangle = new RectangleD(0.89D, 7.2105D, 0.98D, 0.228D);
            this.CValFrom.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.CValFrom.HorAlignment = StiTextHorAlignment.Center;
            this.CValFrom.Indicator = null;
            this.CValFrom.Interaction = null;
            this.CValFrom.Margins = new StiMargins(0, 0, 0, 0);
            this.CValFrom.Name = "CValFrom";
            this.CValFrom.ShiftMode = StiShiftMode.None;
            // Prints c_from unchanged.
            this.CValFrom.GetValue += new StiGetValueEventHandler(this.CValFrom__GetValue);
            this.CValFrom.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CValFrom.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CValFrom.VertAlignment = StiVertAlignment.Center;
            // 
            // CLblTo
            // 
            this.CLblTo = new StiText();
            this.CLblTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CLblTo.Brush = new StiEmptyBrush();
            this.CLblTo.CanGrow = false;
            this.CLblTo.CanShrink = false;
            // To label of section C.
            this.CLblTo.ClientRectangle = new RectangleD(1.87D, 7.2105D, 0.79D, 0.228D);
            this.CLblTo.Font = new System.Drawing.Font("Arial", 9F);
            this.CLblTo.Indicator = null;
            this.CLblTo.Interaction = null;
            this.CLblTo.Margins = new StiMargins(0, 0, 0, 0);
            this.CLblTo.Name = "CLblTo";
            this.CLblTo.ShiftMode = StiShiftMode.None;
            // Fixed caption from CLblTo__GetValue.
            this.CLblTo.GetValue += new StiGetValueEventHandler(this.CLblTo__GetValue);
            this.CLblTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CLblTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CLblTo.VertAlignment = StiVertAlignment.Center;
            // 
            // CValTo
            // 
            this.CValTo = new StiText();
            this.CValTo.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CValTo.Brush = new StiEmptyBrush();
            this.CValTo.CanGrow = false;
            this.CValTo.CanShrink = false;
            // To value of section C.
            this.CValTo.ClientRectangle = new RectangleD(2.66D, 7.2105D, 0.98D, 0.228D);
            this.CValTo.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.CValTo.HorAlignment = StiTextHorAlignment.Center;
            this.CValTo.Indicator = null;
            this.CValTo.Interaction = null;
            this.CValTo.Margins = new StiMargins(0, 0, 0, 0);
            this.CValTo.Name = "CValTo";
            this.CValTo.ShiftMode = StiShiftMode.None;
            // Prints c_to unchanged.
            this.CValTo.GetValue += new StiGetValueEventHandler(this.CValTo__GetValue);
            this.CValTo.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CValTo.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CValTo.VertAlignment = StiVertAlignment.Center;
            // 
            // CLblBasic
            // 
            this.CLblBasic = new StiText();
            this.CLblBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CLblBasic.Brush = new StiEmptyBrush();
            this.CLblBasic.CanGrow = false;
            this.CLblBasic.CanShrink = false;
            // Basic label of section C.
            this.CLblBasic.ClientRectangle = new RectangleD(3.64D, 7.2105D, 0.98D, 0.228D);
            this.CLblBasic.Font = new System.Drawing.Font("Arial", 9F);
            this.CLblBasic.Indicator = null;
            this.CLblBasic.Interaction = null;
            this.CLblBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.CLblBasic.Name = "CLblBasic";
            this.CLblBasic.ShiftMode = StiShiftMode.None;
            // Fixed caption from CLblBasic__GetValue.
            this.CLblBasic.GetValue += new StiGetValueEventHandler(this.CLblBasic__GetValue);
            this.CLblBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CLblBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CLblBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // CValBasic
            // 
            this.CValBasic = new StiText();
            this.CValBasic.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CValBasic.Brush = new StiEmptyBrush();
            this.CValBasic.CanGrow = false;
            this.CValBasic.CanShrink = false;
            // Basic value of section C, 0.59 wide.
            this.CValBasic.ClientRectangle = new RectangleD(4.63D, 7.2105D, 0.59D, 0.228D);
            // 7pt bold, as in the other basic-value cells.
            this.CValBasic.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.CValBasic.HorAlignment = StiTextHorAlignment.Center;
            this.CValBasic.Indicator = null;
            this.CValBasic.Interaction = null;
            this.CValBasic.Margins = new StiMargins(0, 0, 0, 0);
            this.CValBasic.Name = "CValBasic";
            this.CValBasic.ShiftMode = StiShiftMode.None;
            // CValBasic__GetValue prints basic_salary, the same field as SalVal1, rather than a
            // section-specific value like b_basic.
            this.CValBasic.GetValue += new StiGetValueEventHandler(this.CValBasic__GetValue);
            this.CValBasic.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CValBasic.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CValBasic.VertAlignment = StiVertAlignment.Center;
            // 
            // CLblDays
            // 
            this.CLblDays = new StiText();
            this.CLblDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CLblDays.Brush = new StiEmptyBrush();
            this.CLblDays.CanGrow = false;
            this.CLblDays.CanShrink = false;
            // Days label of section C, 0.39 wide.
            this.CLblDays.ClientRectangle = new RectangleD(5.22D, 7.2105D, 0.39D, 0.228D);
            this.CLblDays.Font = new System.Drawing.Font("Arial", 9F);
            this.CLblDays.Indicator = null;
            this.CLblDays.Interaction = null;
            this.CLblDays.Margins = new StiMargins(0, 0, 0, 0);
            this.CLblDays.Name = "CLblDays";
            this.CLblDays.ShiftMode = StiShiftMode.None;
            // Returns the English-only Days caption, like section B.
            this.CLblDays.GetValue += new StiGetValueEventHandler(this.CLblDays__GetValue);
            this.CLblDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CLblDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CLblDays.VertAlignment = StiVertAlignment.Center;
            // 
            // CValDays
            // 
            this.CValDays = new StiText();
            this.CValDays.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CValDays.Brush = new StiEmptyBrush();
            this.CValDays.CanGrow = false;
            this.CValDays.CanShrink = false;
            // Days value of section C.
            this.CValDays.ClientRectangle = new RectangleD(5.61D, 7.2105D, 0.59D, 0.228D);
            this.CValDays.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.CValDays.HorAlignment = StiTextHorAlignment.Center;
            this.CValDays.Indicator = null;
            this.CValDays.Interaction = null;
            this.CValDays.Margins = new StiMargins(0, 0, 0, 0);
            this.CValDays.Name = "CValDays";
            this.CValDays.ShiftMode = StiShiftMode.None;
            // CValDays__GetValue prints accrued_days_eos, the same figure as SalVal9 in the salary
            // column.
            this.CValDays.GetValue += new StiGetValueEventHandler(this.CValDays__GetValue);
            this.CValDays.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CValDays.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CValDays.VertAlignment = StiVertAlignment.Center;
            // 
            // CAmount
            // 
            this.CAmount = new StiText();
            this.CAmount.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.CAmount.Brush = new StiEmptyBrush();
            this.CAmount.CanGrow = false;
            this.CAmount.CanShrink = false;
            // Amount cell of section C.
            this.CAmount.ClientRectangle = new RectangleD(6.2D, 7.2105D, 1.28D, 0.228D);
            this.CAmount.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Bold);
            this.CAmount.HorAlignment = StiTextHorAlignment.Right;
            this.CAmount.Indicator = null;
            this.CAmount.Interaction = null;
            this.CAmount.Margins = new StiMargins(0, 0, 0, 0);
            this.CAmount.Name = "CAmount";
            this.CAmount.ShiftMode = StiShiftMode.None;
            // Prints c_amount unchanged.
            this.CAmount.GetValue += new StiGetValueEventHandler(this.CAmount__GetValue);
            this.CAmount.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.CAmount.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.CAmount.VertAlignment = StiVertAlignment.Center;
            // 
            // TotalDuesLbl
            // 
            this.TotalDuesLbl = new StiText();
            this.TotalDuesLbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.TotalDuesLbl.Brush = new StiEmptyBrush();
            this.TotalDuesLbl.CanGrow = false;
            this.TotalDuesLbl.CanShrink = false;
            // Totals block: the label spans 0.1 to 6.2 (width 6.1) and the value spans 6.2 to
            // 7.48. The label covers every column left of the amount column, and the value sits
            // straight under the section amounts. Top 7.5905 leaves a gap after the C row, which
            // ends at 7.4385.
            this.TotalDuesLbl.ClientRectangle = new RectangleD(0.1D, 7.5905D, 6.1D, 0.228D);
            // 10pt bold, heavier than the 9pt section rows, for the subtotal line.
            this.TotalDuesLbl.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            // Right alignment puts the caption's end next to the value cell.
            this.TotalDuesLbl.HorAlignment = StiTextHorAlignment.Right;
            this.TotalDuesLbl.Indicator = null;
            this.TotalDuesLbl.Interaction = null;
            this.TotalDuesLbl.Margins = new StiMargins(0, 0, 0, 0);
            this.TotalDuesLbl.Name = "TotalDuesLbl";
            this.TotalDuesLbl.ShiftMode = StiShiftMode.None;
            // Fixed caption from TotalDuesLbl__GetValue.
            this.TotalDuesLbl.GetValue += new StiGetValueEventHandler(this.TotalDuesLbl__GetValue);
            this.TotalDuesLbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.TotalDuesLbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.TotalDuesLbl.VertAlignment = StiVertAlignment.Center;
            // 
            // TotalDuesVal
            // 
            this.TotalDuesVal = new StiText();
            this.TotalDuesVal.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.TotalDuesVal.Brush = new StiEmptyBrush();
            this.TotalDuesVal.CanGrow = false;
            this.TotalDuesVal.CanShrink = false;
            // Total value, in the shared amount column.
            this.TotalDuesVal.ClientRectangle = new RectangleD(6.2D, 7.5905D, 1.28D, 0.228D);
            // 10pt bold, like its caption.
            this.TotalDuesVal.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            this.TotalDuesVal.HorAlignment = StiTextHorAlignment.Right;
            this.TotalDuesVal.Indicator = null;
            this.TotalDuesVal.Interaction = null;
            this.TotalDuesVal.Margins = new StiMargins(0, 0, 0, 0);
            this.TotalDuesVal.Name = "TotalDuesVal";
            this.TotalDuesVal.ShiftMode = StiShiftMode.None;
            // TotalDuesVal__GetValue prints total_dues unchanged; nothing here adds up the A, B
            // and C amounts.
            this.TotalDuesVal.GetValue += new StiGetValueEventHandler(this.TotalDuesVal__GetValue);
            this.TotalDuesVal.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.TotalDuesVal.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.TotalDuesVal.VertAlignment = StiVertAlignment.Center;
            // 
            // DeductionsLbl
            // 
            this.DeductionsLbl = new StiText();
            this.DeductionsLbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.DeductionsLbl.Brush = new StiEmptyBrush();
            this.DeductionsLbl.CanGrow = false;
            this.DeductionsLbl.CanShrink = false;
            // Deductions row, top 7.809, directly under the total row.
            this.DeductionsLbl.ClientRectangle = new RectangleD(0.1D, 7.809D, 6.1D, 0.228D);
            // 9pt italic for the caption, while the value beside it is 10pt bold.
            this.DeductionsLbl.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Italic);
            this.DeductionsLbl.HorAlignment = StiTextHorAlignment.Right;
            this.DeductionsLbl.Indicator = null;
            this.DeductionsLbl.Interaction = null;
            this.DeductionsLbl.Margins = new StiMargins(0, 0, 0, 0);
            this.DeductionsLbl.Name = "DeductionsLbl";
            this.DeductionsLbl.ShiftMode = StiShiftMode.None;
            // DeductionsLbl__GetValue adds deductions_detail in brackets only when that field is
            // not null, empty or whitespace. For example, detail "loan 500" gives "Less:
            // Deductions / ناقص الاستقطاعات  (loan 500)". A long detail wraps inside the fixed row
            // height.
            this.DeductionsLbl.GetValue += new StiGetValueEventHandler(this.DeductionsLbl__GetValue);
            this.DeductionsLbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.DeductionsLbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.DeductionsLbl.VertAlignment = StiVertAlignment.Center;
            // 
            // DeductionsVal
            // 
            this.DeductionsVal = new StiText();
            this.DeductionsVal.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.DeductionsVal.Brush = new StiEmptyBrush();
            this.DeductionsVal.CanGrow = false;
            this.DeductionsVal.CanShrink = false;
            // Deductions value, in the shared amount column.
            this.DeductionsVal.ClientRectangle = new RectangleD(6.2D, 7.809D, 1.28D, 0.228D);
            this.DeductionsVal.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Bold);
            this.DeductionsVal.HorAlignment = StiTextHorAlignment.Right;
            this.DeductionsVal.Indicator = null;
            this.DeductionsVal.Interaction = null;
            this.DeductionsVal.Margins = new StiMargins(0, 0, 0, 0);
            this.DeductionsVal.Name = "DeductionsVal";
            this.DeductionsVal.ShiftMode = StiShiftMode.None;
            // Prints deductions unchanged.
            this.DeductionsVal.GetValue += new StiGetValueEventHandler(this.DeductionsVal__GetValue);
            this.DeductionsVal.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.DeductionsVal.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.DeductionsVal.VertAlignment = StiVertAlignment.Center;
            // 
            // FinalDuesLbl
            // 
            this.FinalDuesLbl = new StiText();
            this.FinalDuesLbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // FromArgb(255, 240, 240, 240): alpha 255 makes the fill opaque, with red, green and
            // blue all at 240. FinalDuesVal uses the same fill so the caption and value read as
            // one band.
            this.FinalDuesLbl.Brush = new StiSolidBrush(System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240))))));
            this.FinalDuesLbl.CanGrow = false;
            this.FinalDuesLbl.CanShrink = false;
            // Height 0.266 instead of 0.228, the only taller row among the totals, so it can hold
            // the 11pt caption and the 12pt value.
            this.FinalDuesLbl.ClientRectangle = new RectangleD(0.1D, 8.037D, 6.1D, 0.266D);
            // 11pt bold, the largest caption in the totals block.
            this.FinalDuesLbl.Font = new System.Drawing.Font("Arial", 11F, FontStyle.Bold);
            this.FinalDuesLbl.HorAlignment = StiTextHorAlignment.Right;
            this.FinalDuesLbl.Indicator = null;
            this.FinalDuesLbl.Interaction = null;
            this.FinalDuesLbl.Margins = new StiMargins(0, 0, 0, 0);
            this.FinalDuesLbl.Name = "FinalDuesLbl";
            this.FinalDuesLbl.ShiftMode = StiShiftMode.None;
            // FinalDuesLbl__GetValue inserts currency in brackets. For example, currency USD gives
            // "TOTAL FINAL DUES (USD) / إجمالي المستحقات النهائية".
            this.FinalDuesLbl.GetValue += new StiGetValueEventHandler(this.FinalDuesLbl__GetValue);
            this.FinalDuesLbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.FinalDuesLbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.FinalDuesLbl.VertAlignment = StiVertAlignment.Center;
            // 
            // FinalDuesVal
            // 
            this.FinalDuesVal = new StiText();
            this.FinalDuesVal.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // Same opaque fill as FinalDuesLbl.
            this.FinalDuesVal.Brush = new StiSolidBrush(System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240))))));
            this.FinalDuesVal.CanGrow = false;
            this.FinalDuesVal.CanShrink = false;
            // Value half of the final dues band, in the shared amount column, also 0.266 high.
            this.FinalDuesVal.ClientRectangle = new RectangleD(6.2D, 8.037D, 1.28D, 0.266D);
            // 12pt bold, the largest figure on the form.
            this.FinalDuesVal.Font = new System.Drawing.Font("Arial", 12F, FontStyle.Bold);
            this.FinalDuesVal.HorAlignment = StiTextHorAlignment.Right;
            this.FinalDuesVal.Indicator = null;
            this.FinalDuesVal.Interaction = null;
            this.FinalDuesVal.Margins = new StiMargins(0, 0, 0, 0);
            this.FinalDuesVal.Name = "FinalDuesVal";
            this.FinalDuesVal.ShiftMode = StiShiftMode.None;
            // FinalDuesVal__GetValue prints final_dues unchanged; the total minus deductions is
            // not computed here.
            this.FinalDuesVal.GetValue += new StiGetValueEventHandler(this.FinalDuesVal__GetValue);
            this.FinalDuesVal.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.FinalDuesVal.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.FinalDuesVal.VertAlignment = StiVertAlignment.Center;
            // 
            // InWords
            // 
            this.InWords = new StiText();
            this.InWords.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.InWords.Brush = new StiEmptyBrush();
            this.InWords.CanGrow = false;
            this.InWords.CanShrink = false;
            // Full-width line at top 8.2935, under the final dues band.
            this.InWords.ClientRectangle = new RectangleD(0.1D, 8.2935D, 7.38D, 0.228D);
            // Italic 10pt, centred, to set the line apart from the figures above.
            this.InWords.Font = new System.Drawing.Font("Arial", 10F, FontStyle.Italic);
            this.InWords.HorAlignment = StiTextHorAlignment.Center;
            this.InWords.Indicator = null;
            this.InWords.Interaction = null;
            this.InWords.Margins = new StiMargins(0, 0, 0, 0);
            this.InWords.Name = "InWords";
            this.InWords.ShiftMode = StiShiftMode.None;
            // InWords__GetValue prints in_words unchanged. Turning the amount into words happens
            // wherever that field is set, and this text is not checked against final_dues.
            this.InWords.GetValue += new StiGetValueEventHandler(this.InWords__GetValue);
            this.InWords.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.InWords.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.InWords.VertAlignment = StiVertAlignment.Center;
            // 
            // RemarksLbl
            // 
            this.RemarksLbl = new StiText();
            this.RemarksLbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.RemarksLbl.Brush = new StiEmptyBrush();
            this.RemarksLbl.CanGrow = false;
            this.RemarksLbl.CanShrink = false;
            // Remarks row at top 8.6735: label 0.10 to 1.28 and value 1.28 to 7.48.
            this.RemarksLbl.ClientRectangle = new RectangleD(0.1D, 8.6735D, 1.18D, 0.228D);
            this.RemarksLbl.Font = new System.Drawing.Font("Arial", 9F, FontStyle.Italic);
            this.RemarksLbl.Indicator = null;
            this.RemarksLbl.Interaction = null;
            this.RemarksLbl.Margins = new StiMargins(0, 0, 0, 0);
            this.RemarksLbl.Name = "RemarksLbl";
            this.RemarksLbl.ShiftMode = StiShiftMode.None;
            // Fixed caption from RemarksLbl__GetValue.
            this.RemarksLbl.GetValue += new StiGetValueEventHandler(this.RemarksLbl__GetValue);
            this.RemarksLbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.RemarksLbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.RemarksLbl.VertAlignment = StiVertAlignment.Center;
            // 
            // RemarksVal
            // 
            this.RemarksVal = new StiText();
            this.RemarksVal.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.RemarksVal.Brush = new StiEmptyBrush();
            this.RemarksVal.CanGrow = false;
            this.RemarksVal.CanShrink = false;
            // A 6.2-inch value cell, the widest data cell after the full-width bands.
            this.RemarksVal.ClientRectangle = new RectangleD(1.28D, 8.6735D, 6.2D, 0.228D);
            this.RemarksVal.Font = new System.Drawing.Font("Arial", 9F);
            this.RemarksVal.Indicator = null;
            this.RemarksVal.Interaction = null;
            this.RemarksVal.Margins = new StiMargins(0, 0, 0, 0);
            this.RemarksVal.Name = "RemarksVal";
            this.RemarksVal.ShiftMode = StiShiftMode.None;
            // Prints remarks unchanged. Long remarks wrap, but the cell stays 0.228 inches high.
            this.RemarksVal.GetValue += new StiGetValueEventHandler(this.RemarksVal__GetValue);
            this.RemarksVal.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.RemarksVal.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.RemarksVal.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig1Lbl
            // 
            this.Sig1Lbl = new StiText();
            this.Sig1Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            // WhiteSmoke fills every signature caption, separating the captions from the unfilled
            // boxes beneath them.
            this.Sig1Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig1Lbl.CanGrow = false;
            this.Sig1Lbl.CanShrink = false;
            // First signature row: three captions 2.46 wide at x 0.10, 2.56 and 5.02. The third
            // ends at 5.02 + 2.46 = 7.48. Top 9.101.
            this.Sig1Lbl.ClientRectangle = new RectangleD(0.1D, 9.101D, 2.46D, 0.228D);
            // 8pt bold, the size used by all three captions in this row.
            this.Sig1Lbl.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.Sig1Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig1Lbl.Indicator = null;
            this.Sig1Lbl.Interaction = null;
            this.Sig1Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig1Lbl.Name = "Sig1Lbl";
            this.Sig1Lbl.ShiftMode = StiShiftMode.None;
            // The handler's text contains a \n, so the caption prints as two lines: the action,
            // then the job title, both in English and Arabic.
            this.Sig1Lbl.GetValue += new StiGetValueEventHandler(this.Sig1Lbl__GetValue);
            this.Sig1Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig1Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig1Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig1Box
            // 
            this.Sig1Box = new StiText();
            this.Sig1Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig1Box.Brush = new StiEmptyBrush();
            this.Sig1Box.CanGrow = false;
            this.Sig1Box.CanShrink = false;
            // Box under Sig1Lbl: top 9.234, height 0.304, taller than the caption rows, same x and
            // width as its caption.
            this.Sig1Box.ClientRectangle = new RectangleD(0.1D, 9.234D, 2.46D, 0.304D);
            this.Sig1Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig1Box.Indicator = null;
            this.Sig1Box.Interaction = null;
            this.Sig1Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig1Box.Name = "Sig1Box";
            this.Sig1Box.ShiftMode = StiShiftMode.None;
            // The boxes get no GetValue handler and no VertAlignment, so nothing in this set-up
            // gives them text. They print as empty bordered areas.
            this.Sig1Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig1Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig2Lbl
            // 
            this.Sig2Lbl = new StiText();
            this.Sig2Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig2Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig2Lbl.CanGrow = false;
            this.Sig2Lbl.CanShrink = false;
            // Second caption of the first row, x 2.56 to 5.02.
            this.Sig2Lbl.ClientRectangle = new RectangleD(2.56D, 9.101D, 2.46D, 0.228D);
            this.Sig2Lbl.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.Sig2Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig2Lbl.Indicator = null;
            this.Sig2Lbl.Interaction = null;
            this.Sig2Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig2Lbl.Name = "Sig2Lbl";
            this.Sig2Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig2Lbl__GetValue.
            this.Sig2Lbl.GetValue += new StiGetValueEventHandler(this.Sig2Lbl__GetValue);
            this.Sig2Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig2Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig2Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig2Box
            // 
            this.Sig2Box = new StiText();
            this.Sig2Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig2Box.Brush = new StiEmptyBrush();
            this.Sig2Box.CanGrow = false;
            this.Sig2Box.CanShrink = false;
            // Box under Sig2Lbl, same size and top as Sig1Box.
            this.Sig2Box.ClientRectangle = new RectangleD(2.56D, 9.234D, 2.46D, 0.304D);
            this.Sig2Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig2Box.Indicator = null;
            this.Sig2Box.Interaction = null;
            this.Sig2Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig2Box.Name = "Sig2Box";
            this.Sig2Box.ShiftMode = StiShiftMode.None;
            this.Sig2Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig2Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig3Lbl
            // 
            this.Sig3Lbl = new StiText();
            this.Sig3Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig3Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig3Lbl.CanGrow = false;
            this.Sig3Lbl.CanShrink = false;
            // Third caption of the first row, x 5.02 to 7.48.
            this.Sig3Lbl.ClientRectangle = new RectangleD(5.02D, 9.101D, 2.46D, 0.228D);
            this.Sig3Lbl.Font = new System.Drawing.Font("Arial", 8F, FontStyle.Bold);
            this.Sig3Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig3Lbl.Indicator = null;
            this.Sig3Lbl.Interaction = null;
            this.Sig3Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig3Lbl.Name = "Sig3Lbl";
            this.Sig3Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig3Lbl__GetValue.
            this.Sig3Lbl.GetValue += new StiGetValueEventHandler(this.Sig3Lbl__GetValue);
            this.Sig3Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig3Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig3Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig3Box
            // 
            this.Sig3Box = new StiText();
            this.Sig3Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig3Box.Brush = new StiEmptyBrush();
            this.Sig3Box.CanGrow = false;
            this.Sig3Box.CanShrink = false;
            // Box under Sig3Lbl, closing the first row at the 7.48 right edge.
            this.Sig3Box.ClientRectangle = new RectangleD(5.02D, 9.234D, 2.46D, 0.304D);
            this.Sig3Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig3Box.Indicator = null;
            this.Sig3Box.Interaction = null;
            this.Sig3Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig3Box.Name = "Sig3Box";
            this.Sig3Box.ShiftMode = StiShiftMode.None;
            this.Sig3Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig3Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig4Lbl
            // 
            this.Sig4Lbl = new StiText();
            this.Sig4Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig4Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig4Lbl.CanGrow = false;
            this.Sig4Lbl.CanShrink = false;
            // Second signature row has four captions. Three are 1.82 wide at x 0.10, 1.92 and
            // 3.74, and the fourth is 1.92 wide at 5.56, ending at 7.48. Top 9.6615.
            this.Sig4Lbl.ClientRectangle = new RectangleD(0.1D, 9.6615D, 1.82D, 0.228D);
            // 7pt, one point smaller than the first row, which gives the narrower 1.82-inch
            // captions room for their two lines.
            this.Sig4Lbl.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.Sig4Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig4Lbl.Indicator = null;
            this.Sig4Lbl.Interaction = null;
            this.Sig4Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig4Lbl.Name = "Sig4Lbl";
            this.Sig4Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig4Lbl__GetValue.
            this.Sig4Lbl.GetValue += new StiGetValueEventHandler(this.Sig4Lbl__GetValue);
            this.Sig4Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig4Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig4Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig4Box
            // 
            this.Sig4Box = new StiText();
            this.Sig4Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig4Box.Brush = new StiEmptyBrush();
            this.Sig4Box.CanGrow = false;
            this.Sig4Box.CanShrink = false;
            // Top 9.8895 = 9.6615 + 0.228, directly under its caption, with the same 0.304 height
            // as the first row of boxes.
            this.Sig4Box.ClientRectangle = new RectangleD(0.1D, 9.8895D, 1.82D, 0.304D);
            this.Sig4Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig4Box.Indicator = null;
            this.Sig4Box.Interaction = null;
            this.Sig4Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig4Box.Name = "Sig4Box";
            this.Sig4Box.ShiftMode = StiShiftMode.None;
            this.Sig4Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig4Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig5Lbl
            // 
            this.Sig5Lbl = new StiText();
            this.Sig5Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig5Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig5Lbl.CanGrow = false;
            this.Sig5Lbl.CanShrink = false;
            // Second caption of the second row, x 1.92 to 3.74.
            this.Sig5Lbl.ClientRectangle = new RectangleD(1.92D, 9.6615D, 1.82D, 0.228D);
            this.Sig5Lbl.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.Sig5Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig5Lbl.Indicator = null;
            this.Sig5Lbl.Interaction = null;
            this.Sig5Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig5Lbl.Name = "Sig5Lbl";
            this.Sig5Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig5Lbl__GetValue.
            this.Sig5Lbl.GetValue += new StiGetValueEventHandler(this.Sig5Lbl__GetValue);
            this.Sig5Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig5Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig5Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig5Box
            // 
            this.Sig5Box = new StiText();
            this.Sig5Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig5Box.Brush = new StiEmptyBrush();
            this.Sig5Box.CanGrow = false;
            this.Sig5Box.CanShrink = false;
            // Box under Sig5Lbl, same top and height as Sig4Box.
            this.Sig5Box.ClientRectangle = new RectangleD(1.92D, 9.8895D, 1.82D, 0.304D);
            this.Sig5Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig5Box.Indicator = null;
            this.Sig5Box.Interaction = null;
            this.Sig5Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig5Box.Name = "Sig5Box";
            this.Sig5Box.ShiftMode = StiShiftMode.None;
            this.Sig5Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig5Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig6Lbl
            // 
            this.Sig6Lbl = new StiText();
            this.Sig6Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig6Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig6Lbl.CanGrow = false;
            this.Sig6Lbl.CanShrink = false;
            // Third caption of the second row, x 3.74 to 5.56.
            this.Sig6Lbl.ClientRectangle = new RectangleD(3.74D, 9.6615D, 1.82D, 0.228D);
            this.Sig6Lbl.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.Sig6Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig6Lbl.Indicator = null;
            this.Sig6Lbl.Interaction = null;
            this.Sig6Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig6Lbl.Name = "Sig6Lbl";
            this.Sig6Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig6Lbl__GetValue.
            this.Sig6Lbl.GetValue += new StiGetValueEventHandler(this.Sig6Lbl__GetValue);
            this.Sig6Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig6Lbl.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            this.Sig6Lbl.VertAlignment = StiVertAlignment.Center;
            // 
            // Sig6Box
            // 
            this.Sig6Box = new StiText();
            this.Sig6Box.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig6Box.Brush = new StiEmptyBrush();
            this.Sig6Box.CanGrow = false;
            this.Sig6Box.CanShrink = false;
            // Box under Sig6Lbl.
            this.Sig6Box.ClientRectangle = new RectangleD(3.74D, 9.8895D, 1.82D, 0.304D);
            this.Sig6Box.Font = new System.Drawing.Font("Arial", 8F);
            this.Sig6Box.Indicator = null;
            this.Sig6Box.Interaction = null;
            this.Sig6Box.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig6Box.Name = "Sig6Box";
            this.Sig6Box.ShiftMode = StiShiftMode.None;
            this.Sig6Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig6Box.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);
            // 
            // Sig7Lbl
            // 
            this.Sig7Lbl = new StiText();
            this.Sig7Lbl.Border = new StiBorder(StiBorderSides.All, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Sig7Lbl.Brush = new StiSolidBrush(System.Drawing.Color.WhiteSmoke);
            this.Sig7Lbl.CanGrow = false;
            this.Sig7Lbl.CanShrink = false;
            // Last caption, widened to 1.92 so that 5.56 + 1.92 reaches the 7.48 right edge shared
            // by every full row.
            this.Sig7Lbl.ClientRectangle = new RectangleD(5.56D, 9.6615D, 1.92D, 0.228D);
            this.Sig7Lbl.Font = new System.Drawing.Font("Arial", 7F, FontStyle.Bold);
            this.Sig7Lbl.HorAlignment = StiTextHorAlignment.Center;
            this.Sig7Lbl.Indicator = null;
            this.Sig7Lbl.Interaction = null;
            this.Sig7Lbl.Margins = new StiMargins(0, 0, 0, 0);
            this.Sig7Lbl.Name = "Sig7Lbl";
            this.Sig7Lbl.ShiftMode = StiShiftMode.None;
            // Two-line caption from Sig7Lbl__GetValue.
            this.Sig7Lbl.GetValue += new StiGetValueEventHandler(this.Sig7Lbl__GetValue);
            this.Sig7Lbl.VertAlignment = StiVertAlignment.Center;
        }
    }
}
