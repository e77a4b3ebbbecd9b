/*
 * Finishes building a Stimulsoft report layout in code. It styles the last signature label,
 * creates the last signature box and an italic footer text, and links the components to Page1 and
 * to the ReportTitle1 band. It then hooks an end-of-render handler, fills the band's component
 * collection and puts the band on the page. Last, it adds the page to the report. Every component
 * it touches but does not create must already be constructed before it runs, or the first
 * dereference throws NullReferenceException.
 */
namespace Reports
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Printing;
    using Stimulsoft.Base;
    using Stimulsoft.Base.Localization;
    using Stimulsoft.Base.Drawing;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Dialogs;
    using Stimulsoft.Report.Components;

    public partial class SettlementForms : StiReport
    {

        /// <summary>
        /// Only Sig7Box and FooterTxt are constructed here. Everything else, starting with Sig7Lbl
        /// on the next line, is only configured or linked, so the earlier initialization steps must
        /// run first. Steps inside must also stay in order: objects are created, then styled, then
        /// given Page and Parent, and only then placed into the band and page collections.
        /// </summary>
        public void InitializeComponent3()
        {

            // Black text on the label that pairs with Sig7Box. The text options leave
            // right-to-left and line limit off, turn word wrap on, use no rotation angle, no
            // hotkey prefix and no trimming.
            this.Sig7Lbl.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig7Lbl.TextOptions = new Stimulsoft.Base.Drawing.StiTextOptions(false, false, true, 0F, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);


            // A new StiText; all its visual properties are set explicitly below rather than
            // relying on defaults.
            this.Sig7Box = new Stimulsoft.Report.Components.StiText();

            // With both grow and shrink off the box keeps the exact height given below, whatever
            // text it receives. This keeps it from pushing into the footer that starts just under
            // it.
            this.Sig7Box.CanGrow = false;
            this.Sig7Box.CanShrink = false;
            // RectangleD takes x, y, width and height in report units. The box spans x 5.56 to
            // 7.48 (5.56 + 1.92) and y 9.8895 to 10.1935 (9.8895 + 0.304).
            this.Sig7Box.ClientRectangle = new Stimulsoft.Base.Drawing.RectangleD(5.56, 9.8895, 1.92, 0.304);
            this.Sig7Box.Name = "Sig7Box";
            // ShiftMode None keeps the box at its fixed position even if components above it
            // change size during rendering.
            this.Sig7Box.ShiftMode = Stimulsoft.Report.Components.StiShiftMode.None;
            // A full black solid frame on all four sides, 1 unit wide. The drop-shadow flag is
            // false, so the shadow size 4 and its brush have no visible effect.
            this.Sig7Box.Border = new Stimulsoft.Base.Drawing.StiBorder(StiBorderSides.Top | StiBorderSides.Left | StiBorderSides.Right | StiBorderSides.Bottom, System.Drawing.Color.Black, 1D, Stimulsoft.Base.Drawing.StiPenStyle.Solid, false, 4, new Stimulsoft.Base.Drawing.StiSolidBrush(System.Drawing.Color.Black));
            // An empty brush gives no background fill, so only the frame and text are drawn.
            this.Sig7Box.Brush = new Stimulsoft.Base.Drawing.StiEmptyBrush();
            this.Sig7Box.Font = new System.Drawing.Font("Arial", 8F);
            // Indicator and Interaction are cleared, so the box carries no indicator and no
            // interactive behavior.
            this.Sig7Box.Indicator = null;
            this.Sig7Box.Interaction = null;
            // Zero margins let any text use the whole rectangle inside the frame.
            this.Sig7Box.Margins = new Stimulsoft.Report.Components.StiMargins(0, 0, 0, 0);
            this.Sig7Box.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.Sig7Box.TextOptions = new Stimulsoft.Base.Drawing.StiTextOptions(false, false, true, 0F, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);


            // The footer is the last component created here and the last entry in the band's list
            // below.
            this.FooterTxt = new Stimulsoft.Report.Components.StiText();

            this.FooterTxt.CanGrow = false;
            this.FooterTxt.CanShrink = false;
            // The footer spans x 0.1 to 7.48, ending at the same right edge as Sig7Box (5.56 +
            // 1.92 = 7.48). Its top at 10.203 sits 0.0095 below the box's bottom at 10.1935, so
            // the two do not overlap. It is 0.19 high, ending at 10.393.
            this.FooterTxt.ClientRectangle = new Stimulsoft.Base.Drawing.RectangleD(0.1, 10.203, 7.38, 0.19);
            this.FooterTxt.Name = "FooterTxt";
            this.FooterTxt.ShiftMode = Stimulsoft.Report.Components.StiShiftMode.None;
            // The footer has no fixed text assigned here. Its content comes from
            // FooterTxt__GetValue each time the report renders the component, so changes to the
            // footer wording belong in that handler.
            this.FooterTxt.GetValue += new Stimulsoft.Report.Events.StiGetValueEventHandler(this.FooterTxt__GetValue);
            // No border sides are drawn. The pen values are still supplied because the constructor
            // takes them.
            this.FooterTxt.Border = new Stimulsoft.Base.Drawing.StiBorder(Stimulsoft.Base.Drawing.StiBorderSides.None, System.Drawing.Color.Black, 1D, Stimulsoft.Base.Drawing.StiPenStyle.Solid, false, 4, new Stimulsoft.Base.Drawing.StiSolidBrush(System.Drawing.Color.Black));
            this.FooterTxt.Brush = new Stimulsoft.Base.Drawing.StiEmptyBrush();
            // Same 8 pt Arial as the signature box, but italic, to set the footer apart from the
            // form fields.
            this.FooterTxt.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Italic);
            this.FooterTxt.Indicator = null;
            this.FooterTxt.Interaction = null;
            this.FooterTxt.Margins = new Stimulsoft.Report.Components.StiMargins(0, 0, 0, 0);
            this.FooterTxt.TextBrush = new StiSolidBrush(System.Drawing.Color.Black);
            this.FooterTxt.TextOptions = new Stimulsoft.Base.Drawing.StiTextOptions(false, false, true, 0F, System.Drawing.Text.HotkeyPrefix.None, System.Drawing.StringTrimming.None);


            // The title band gets no interactive behavior either.
            this.ReportTitle1.Interaction = null;



            // Page settings are applied before the page is linked to the report and to its band.
            this.Page1.Interaction = null;
            // StiMargins takes left, right, top and bottom. That gives 0.5 on the left, 0.1 on the
            // right and 0.2 at top and bottom, in the same units as the component rectangles.
            this.Page1.Margins = new Stimulsoft.Report.Components.StiMargins(0.5D, 0.1D, 0.2D, 0.2D);
            // The back-reference from the page to this report must be set before the page is added
            // to Pages at the end.
            this.Page1.Report = this;


            // Page names the page a component renders on. Parent names the container it belongs
            // to, and component rectangles are measured within that container. The band's parent
            // is the page itself.
            this.ReportTitle1.Page = this.Page1;
            this.ReportTitle1.Parent = this.Page1;
            this.LogoImage.Page = this.Page1;
            // Every field below gets Page1 as its page and the title band as its parent. Their
            // coordinates are measured inside the band, and they render wherever the band renders.
            this.LogoImage.Parent = this.ReportTitle1;
            this.CompanyName.Page = this.Page1;
            this.CompanyName.Parent = this.ReportTitle1;
            this.CompanyTagline.Page = this.Page1;
            this.CompanyTagline.Parent = this.ReportTitle1;
            this.DateLabel.Page = this.Page1;
            this.DateLabel.Parent = this.ReportTitle1;
            this.FormTitle.Page = this.Page1;
            this.FormTitle.Parent = this.ReportTitle1;
            // The three checkbox-and-label pairs follow the same pattern: each box and its caption
            // are separate components linked to the same band.
            this.ChkLeaveBox.Page = this.Page1;
            this.ChkLeaveBox.Parent = this.ReportTitle1;
            this.LblLeave.Page = this.Page1;
            this.LblLeave.Parent = this.ReportTitle1;
            this.ChkSalaryBox.Page = this.Page1;
            this.ChkSalaryBox.Parent = this.ReportTitle1;
            this.LblSalary.Page = this.Page1;
            this.LblSalary.Parent = this.ReportTitle1;
            this.ChkFinalBox.Page = this.Page1;
            this.ChkFinalBox.Parent = this.ReportTitle1;
            this.LblFinal.Page = this.Page1;
            this.LblFinal.Parent = this.ReportTitle1;
            this.EmpInfoHeader.Page = this.Page1;
            this.EmpInfoHeader.Parent = this.ReportTitle1;
            // The employee section is built from label and value pairs numbered 1 to 12; each pair
            // is linked together here.
            this.EmpLbl1.Page = this.Page1;
            this.EmpLbl1.Parent = this.ReportTitle1;
            this.EmpVal1.Page = this.Page1;
            this.EmpVal1.Parent = this.ReportTitle1;
            this.EmpLbl2.Page = this.Page1;
            this.EmpLbl2.Parent = this.ReportTitle1;
            this.EmpVal2.Page = this.Page1;
            this.EmpVal2.Parent = this.ReportTitle1;
            this.EmpLbl3.Page = this.Page1;
            this.EmpLbl3.Parent = this.ReportTitle1;
            this.EmpVal3.Page = this.Page1;
            this.EmpVal3.Parent = this.ReportTitle1;
            this.EmpLbl4.Page = this.Page1;
            this.EmpLbl4.Parent = this.ReportTitle1;
            this.EmpVal4.Page = this.Page1;
            this.EmpVal4.Parent = this.ReportTitle1;
            this.EmpLbl5.Page = this.Page1;
            this.EmpLbl5.Parent = this.ReportTitle1;
            this.EmpVal5.Page = this.Page1;
            this.EmpVal5.Parent = this.ReportTitle1;
            this.EmpLbl6.Page = this.Page1;
            this.EmpLbl6.Parent = this.ReportTitle1;
            this.EmpVal6.Page = this.Page1;
            this.EmpVal6.Parent = this.ReportTitle1;
            this.EmpLbl7.Page = this.Page1;
            this.EmpLbl7.Parent = this.ReportTitle1;
            this.EmpVal7.Page = this.Page1;
            this.EmpVal7.Parent = this.ReportTitle1;
            this.EmpLbl8.Page = this.Page1;
            this.EmpLbl8.Parent = this.ReportTitle1;
            this.EmpVal8.Page = this.Page1;
            this.EmpVal8.Parent = this.ReportTitle1;
            this.EmpLbl9.Page = this.Page1;
            this.EmpLbl9.Parent = this.ReportTitle1;
            this.EmpVal9.Page = this.Page1;
            this.EmpVal9.Parent = this.ReportTitle1;
            this.EmpLbl10.Page = this.Page1;
            this.EmpLbl10.Parent = this.ReportTitle1;
            this.EmpVal10.Page = this.Page1;
            this.EmpVal10.Parent = this.ReportTitle1;
            this.EmpLbl11.Page = this.Page1;
            this.EmpLbl11.Parent = this.ReportTitle1;
            this.EmpVal11.Page = this.Page1;
            this.EmpVal11.Parent = this.ReportTitle1;
            this.EmpLbl12.Page = this.Page1;
            this.EmpLbl12.Parent = this.ReportTitle1;
            this.EmpVal12.Page = this.Page1;
            this.EmpVal12.Parent = this.ReportTitle1;
            this.SalaryHeader.Page = this.Page1;
            this.SalaryHeader.Parent = this.ReportTitle1;
            // The salary block repeats the label and value pattern for pairs 1 to 8 in this
            // linking sequence.
            this.SalLbl1.Page = this.Page1;
            this.SalLbl1.Parent = this.ReportTitle1;
            this.SalVal1.Page = this.Page1;
            this.SalVal1.Parent = this.ReportTitle1;
            this.SalLbl2.Page = this.Page1;
            this.SalLbl2.Parent = this.ReportTitle1;
            this.SalVal2.Page = this.Page1;
            this.SalVal2.Parent = this.ReportTitle1;
            this.SalLbl3.Page = this.Page1;
            this.SalLbl3.Parent = this.ReportTitle1;
            this.SalVal3.Page = this.Page1;
            this.SalVal3.Parent = this.ReportTitle1;
            this.SalLbl4.Page = this.Page1;
            this.SalLbl4.Parent = this.ReportTitle1;
            this.SalVal4.Page = this.Page1;
            this.SalVal4.Parent = this.ReportTitle1;
            this.SalLbl5.Page = this.Page1;
            this.SalLbl5.Parent = this.ReportTitle1;
            this.SalVal5.Page = this.Page1;
            this.SalVal5.Parent = this.ReportTitle1;
            this.SalLbl6.Page = this.Page1;
            this.SalLbl6.Parent = this.ReportTitle1;
            this.SalVal6.Page = this.Page1;
            this.SalVal6.Parent = this.ReportTitle1;
            this.SalLbl7.Page = this.Page1;
            this.SalLbl7.Parent = this.ReportTitle1;
            this.SalVal7.Page = this.Page1;
            this.SalVal7.Parent = this.ReportTitle1;
            this.SalLbl8.Page = this.Page1;
            this.SalLbl8.Parent = this.ReportTitle1;
            this.SalVal8.Page = this.Page1;
            this.SalVal8.Parent = this.ReportTitle1;
            this.SectionAHeader.Page = this.Page1;
            this.SectionAHeader.Parent = this.ReportTitle1;
            // Section A uses triples of label, value and amount per row.
            this.ALbl1.Page = this.Page1;
            this.ALbl1.Parent = this.ReportTitle1;
            this.AVal1.Page = this.Page1;
            this.AVal1.Parent = this.ReportTitle1;
            this.AAmount1.Page = this.Page1;
            this.AAmount1.Parent = this.ReportTitle1;
            this.ALbl2.Page = this.Page1;
            this.ALbl2.Parent = this.ReportTitle1;
            this.AVal2.Page = this.Page1;
            this.AVal2.Parent = this.ReportTitle1;
            this.AAmount2.Page = this.Page1;
            this.AAmount2.Parent = this.ReportTitle1;
            this.ALbl3.Page = this.Page1;
            this.ALbl3.Parent = this.ReportTitle1;
            this.AVal3.Page = this.Page1;
            this.AVal3.Parent = this.ReportTitle1;
            this.AAmount3.Page = this.Page1;
            this.AAmount3.Parent = this.ReportTitle1;
            this.SectionBHeader.Page = this.Page1;
            this.SectionBHeader.Parent = this.ReportTitle1;
            // Section B describes a period with from, to, basic and days fields plus one amount.
            // Section C below uses the same layout.
            this.BLblFrom.Page = this.Page1;
            this.BLblFrom.Parent = this.ReportTitle1;
            this.BValFrom.Page = this.Page1;
            this.BValFrom.Parent = this.ReportTitle1;
            this.BLblTo.Page = this.Page1;
            this.BLblTo.Parent = this.ReportTitle1;
            this.BValTo.Page = this.Page1;
            this.BValTo.Parent = this.ReportTitle1;
            this.BLblBasic.Page = this.Page1;
            this.BLblBasic.Parent = this.ReportTitle1;
            this.BValBasic.Page = this.Page1;
            this.BValBasic.Parent = this.ReportTitle1;
            this.BLblDays.Page = this.Page1;
            this.BLblDays.Parent = this.ReportTitle1;
            this.BValDays.Page = this.Page1;
            this.BValDays.Parent = this.ReportTitle1;
            this.BAmount.Page = this.Page1;
            this.BAmount.Parent = this.ReportTitle1;
            this.SectionCHeader.Page = this.Page1;
            this.SectionCHeader.Parent = this.ReportTitle1;
            this.CLblFrom.Page = this.Page1;
            this.CLblFrom.Parent = this.ReportTitle1;
            this.CValFrom.Page = this.Page1;
            this.CValFrom.Parent = this.ReportTitle1;
            this.CLblTo.Page = this.Page1;
            this.CLblTo.Parent = this.ReportTitle1;
            this.CValTo.Page = this.Page1;
            this.CValTo.Parent = this.ReportTitle1;
            this.CLblBasic.Page = this.Page1;
            this.CLblBasic.Parent = this.ReportTitle1;
            this.CValBasic.Page = this.Page1;
            this.CValBasic.Parent = this.ReportTitle1;
            this.CLblDays.Page = this.Page1;
            this.CLblDays.Parent = this.ReportTitle1;
            this.CValDays.Page = this.Page1;
            this.CValDays.Parent = this.ReportTitle1;
            this.CAmount.Page = this.Page1;
            this.CAmount.Parent = this.ReportTitle1;
            // Totals are three label and value pairs: total dues, deductions and final dues,
            // followed by a separate amount-in-words field.
            this.TotalDuesLbl.Page = this.Page1;
            this.TotalDuesLbl.Parent = this.ReportTitle1;
            this.TotalDuesVal.Page = this.Page1;
            this.TotalDuesVal.Parent = this.ReportTitle1;
            this.DeductionsLbl.Page = this.Page1;
            this.DeductionsLbl.Parent = this.ReportTitle1;
            this.DeductionsVal.Page = this.Page1;
            this.DeductionsVal.Parent = this.ReportTitle1;
            this.FinalDuesLbl.Page = this.Page1;
            this.FinalDuesLbl.Parent = this.ReportTitle1;
            this.FinalDuesVal.Page = this.Page1;
            this.FinalDuesVal.Parent = this.ReportTitle1;
            this.InWords.Page = this.Page1;
            this.InWords.Parent = this.ReportTitle1;
            this.RemarksLbl.Page = this.Page1;
            this.RemarksLbl.Parent = this.ReportTitle1;
            this.RemarksVal.Page = this.Page1;
            this.RemarksVal.Parent = this.ReportTitle1;
            // The seven signature slots each pair a caption label with a framed box, like Sig7Lbl
            // and Sig7Box set up at the top.
            this.Sig1Lbl.Page = this.Page1;
            this.Sig1Lbl.Parent = this.ReportTitle1;
            this.Sig1Box.Page = this.Page1;
            this.Sig1Box.Parent = this.ReportTitle1;
            this.Sig2Lbl.Page = this.Page1;
            this.Sig2Lbl.Parent = this.ReportTitle1;
            this.Sig2Box.Page = this.Page1;
            this.Sig2Box.Parent = this.ReportTitle1;
            this.Sig3Lbl.Page = this.Page1;
            this.Sig3Lbl.Parent = this.ReportTitle1;
            this.Sig3Box.Page = this.Page1;
            this.Sig3Box.Parent = this.ReportTitle1;
            this.Sig4Lbl.Page = this.Page1;
            this.Sig4Lbl.Parent = this.ReportTitle1;
            this.Sig4Box.Page = this.Page1;
            this.Sig4Box.Parent = this.ReportTitle1;
            this.Sig5Lbl.Page = this.Page1;
            this.Sig5Lbl.Parent = this.ReportTitle1;
            this.Sig5Box.Page = this.Page1;
            this.Sig5Box.Parent = this.ReportTitle1;
            this.Sig6Lbl.Page = this.Page1;
            this.Sig6Lbl.Parent = this.ReportTitle1;
            this.Sig6Box.Page = this.Page1;
            this.Sig6Box.Parent = this.ReportTitle1;
            this.Sig7Lbl.Page = this.Page1;
            this.Sig7Lbl.Parent = this.ReportTitle1;
            this.Sig7Box.Page = this.Page1;
            this.Sig7Box.Parent = this.ReportTitle1;
            // Linking the footer completes this run of Page and Parent assignments.
            this.FooterTxt.Page = this.Page1;
            this.FooterTxt.Parent = this.ReportTitle1;

            // CheckEndRenderRuntimes__EndRender is subscribed to the report's EndRender event, so
            // it runs after rendering finishes. Running this method again would subscribe it a
            // second time.
            this.EndRender += new System.EventHandler(this.CheckEndRenderRuntimes__EndRender);

            // Clearing first means the collection holds exactly the array below, even if
            // components were added to the band before. The array's order becomes the order of the
            // band's component collection.
            this.ReportTitle1.Components.Clear();
            this.ReportTitle1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.LogoImage,
            this.CompanyName,
            this.CompanyTagline,
            this.DateLabel,
            this.FormTitle,
            this.ChkLeaveBox,
            this.LblLeave,
            this.ChkSalaryBox,
            this.LblSalary,
            this.ChkFinalBox,
            this.LblFinal,
            this.EmpInfoHeader,
            this.EmpLbl1,
            this.EmpVal1,
            this.EmpLbl2,
            this.EmpVal2,
            this.EmpLbl3,
            this.EmpVal3,
            this.EmpLbl4,
            this.EmpVal4,
            this.EmpLbl5,
            this.EmpVal5,
            this.EmpLbl6,
            this.EmpVal6,
            this.EmpLbl7,
            this.EmpVal7,
            this.EmpLbl8,
            this.EmpVal8,
            this.EmpLbl9,
            this.EmpVal9,
            this.EmpLbl10,
            this.EmpVal10,
            this.EmpLbl11,
            this.EmpVal11,
            this.EmpLbl12,
            this.EmpVal12,
            this.SalaryHeader,
            this.SalLbl1,
            this.SalVal1,
            this.SalLbl2,
            this.SalVal2,
            this.SalLbl3,
            this.SalVal3,
            this.SalLbl4,
            this.SalVal4,
            this.SalLbl5,
            this.SalVal5,
            this.SalLbl6,
            this.SalVal6,
            this.SalLbl7,
            this.SalVal7,
            this.SalLbl8,
            this.SalVal8,
            this.SalLbl9,
            this.SalVal9,
            this.SalLbl10,
            this.SalVal10,
            this.SectionAHeader,
            this.ALbl1,
            this.AVal1,
            this.AAmount1,
            this.ALbl2,
            this.AVal2,
            this.AAmount2,
            this.ALbl3,
            this.AVal3,
            this.AAmount3,
            this.ALbl4,
            this.AVal4,
            this.AAmount4,
            this.SectionBHeader,
            this.BLblFrom,
            this.BValFrom,
            this.BLblTo,
            this.BValTo,
            this.BLblBasic,
            this.BValBasic,
            this.BLblDays,
            this.BValDays,
            this.BAmount,
            this.B2LblFrom,
            this.B2ValFrom,
            this.B2LblTo,
            this.B2ValTo,
            this.B2LblBasic,
            this.B2ValBasic,
            this.B2LblDays,
            this.B2ValDays,
            this.B2Amount,
            this.SectionCHeader,
            this.CLblFrom,
            this.CValFrom,
            this.CLblTo,
            this.CValTo,
            this.CLblBasic,
            this.CValBasic,
            this.CLblDays,
            this.CValDays,
            this.CAmount,
            this.TotalDuesLbl,
            this.TotalDuesVal,
            this.DeductionsLbl,
            this.DeductionsVal,
            this.FinalDuesLbl,
            this.FinalDuesVal,
            this.InWords,
            this.RemarksLbl,
            this.RemarksVal,
            this.Sig1Lbl,
            this.Sig1Box,
            this.Sig2Lbl,
            this.Sig2Box,
            this.Sig3Lbl,
            this.Sig3Box,
            this.Sig4Lbl,
            this.Sig4Box,
            this.Sig5Lbl,
            this.Sig5Box,
            this.Sig6Lbl,
            this.Sig6Box,
            this.Sig7Lbl,
            this.Sig7Box,
            this.FooterTxt});
            // Page1 holds only the title band. All visible fields reach the page through the band,
            // not as direct children of the page.
            this.Page1.Components.Clear();
            this.Page1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.ReportTitle1});
            // Pages.Add appends Page1 to the report's page collection. Until this line the report
            // has no link to the page built above.
            this.Pages.Add(this.Page1);

        }
    }
}
