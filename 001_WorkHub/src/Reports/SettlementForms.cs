/*
 * Builds a one-page A4 settlement form whose every cell gets its text from a GetValue handler,
 * which copies a report field or returns a fixed English and Arabic caption. The header is either
 * the company's or the employee's sponsor's. Constructing the report runs InitializeComponent,
 * which lays out the header and the employee and salary blocks and then calls InitializeComponent2
 * and InitializeComponent3 for the remaining cells. The logo bytes are read during construction,
 * while the other handlers run only when the report renders. UseHeaderFor fetches the sponsor
 * header through HeaderFor and writes it into the shared comp_name, comp_tagline and logo_bytes
 * fields, so it must run before construction for the logo to take effect.
 */
#pragma warning disable 1591

namespace Reports {
    
    using System;
    using System.Drawing;
    using System.Linq;
    using Stimulsoft.Base.Drawing;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Dictionary;
    using Stimulsoft.Report.Components;
    using Stimulsoft.Report.Events;
    
    /// <summary>
    /// نموذج تسوية نهاية الخدمة (Settlement Forms):
    /// إجازة / راتب (ترحيلات + تعديل + ساعات إضافية) / تعويضات نهاية خدمة، مع الخصومات والمستحقات النهائية — بترويسة النظام.
    /// </summary>
    public partial class SettlementForms : Stimulsoft.Report.StiReport {
        
        /// <summary>
        /// The single page, 8.27 by 11.69 inches as set in InitializeComponent.
        /// </summary>
        public Stimulsoft.Report.Components.StiPage Page1;
        
        /// <summary>
        /// Band holding every cell on the form. It starts 0.2 inches down and is 10.45 inches tall,
        /// so the whole form prints as one fixed block.
        /// </summary>
        public Stimulsoft.Report.Components.StiReportTitleBand ReportTitle1;
        
        /// <summary>
        /// Its image is fixed during construction, from logo_bytes or else from CompanyLogo.
        /// Changing logo_bytes afterwards does not change an existing report.
        /// </summary>
        public Stimulsoft.Report.Components.StiImage LogoImage;
        
        public Stimulsoft.Report.Components.StiText CompanyName;
        
        public Stimulsoft.Report.Components.StiText CompanyTagline;
        
        public Stimulsoft.Report.Components.StiText DateLabel;
        
        public Stimulsoft.Report.Components.StiText FormTitle;
        
        /// <summary>
        /// One box per settlement kind. Each prints chk_leave, chk_salary or chk_final unchanged,
        /// so the caller marks a box by what it puts in the matching field.
        /// </summary>
        public Stimulsoft.Report.Components.StiText ChkLeaveBox;
        
        public Stimulsoft.Report.Components.StiText LblLeave;
        
        public Stimulsoft.Report.Components.StiText ChkSalaryBox;
        
        public Stimulsoft.Report.Components.StiText LblSalary;
        
        public Stimulsoft.Report.Components.StiText ChkFinalBox;
        
        public Stimulsoft.Report.Components.StiText LblFinal;
        
        /// <summary>
        /// EmpLblN and EmpValN for N from 1 to 12 form the left column. Row N shares its top with
        /// SalLblN and SalValN for N up to 10.
        /// </summary>
        public Stimulsoft.Report.Components.StiText EmpInfoHeader;
        
        public Stimulsoft.Report.Components.StiText EmpLbl1;
        
        public Stimulsoft.Report.Components.StiText EmpVal1;
        
        public Stimulsoft.Report.Components.StiText EmpLbl2;
        
        public Stimulsoft.Report.Components.StiText EmpVal2;
        
        public Stimulsoft.Report.Components.StiText EmpLbl3;
        
        public Stimulsoft.Report.Components.StiText EmpVal3;
        
        public Stimulsoft.Report.Components.StiText EmpLbl4;
        
        public Stimulsoft.Report.Components.StiText EmpVal4;
        
        public Stimulsoft.Report.Components.StiText EmpLbl5;
        
        public Stimulsoft.Report.Components.StiText EmpVal5;
        
        public Stimulsoft.Report.Components.StiText EmpLbl6;
        
        public Stimulsoft.Report.Components.StiText EmpVal6;
        
        public Stimulsoft.Report.Components.StiText EmpLbl7;
        
        public Stimulsoft.Report.Components.StiText EmpVal7;
        
        public Stimulsoft.Report.Components.StiText EmpLbl8;
        
        public Stimulsoft.Report.Components.StiText EmpVal8;
        
        public Stimulsoft.Report.Components.StiText EmpLbl9;
        
        public Stimulsoft.Report.Components.StiText EmpVal9;
        
        public Stimulsoft.Report.Components.StiText EmpLbl10;
        
        public Stimulsoft.Report.Components.StiText EmpVal10;
        
        public Stimulsoft.Report.Components.StiText EmpLbl11;
        
        public Stimulsoft.Report.Components.StiText EmpVal11;
        
        public Stimulsoft.Report.Components.StiText EmpLbl12;
        
        public Stimulsoft.Report.Components.StiText EmpVal12;
        
        public Stimulsoft.Report.Components.StiText SalaryHeader;
        
        public Stimulsoft.Report.Components.StiText SalLbl1;
        
        public Stimulsoft.Report.Components.StiText SalVal1;
        
        public Stimulsoft.Report.Components.StiText SalLbl2;
        
        public Stimulsoft.Report.Components.StiText SalVal2;
        
        public Stimulsoft.Report.Components.StiText SalLbl3;
        
        public Stimulsoft.Report.Components.StiText SalVal3;
        
        public Stimulsoft.Report.Components.StiText SalLbl4;
        
        public Stimulsoft.Report.Components.StiText SalVal4;
        
        public Stimulsoft.Report.Components.StiText SalLbl5;
        
        public Stimulsoft.Report.Components.StiText SalVal5;
        
        public Stimulsoft.Report.Components.StiText SalLbl6;
        
        public Stimulsoft.Report.Components.StiText SalVal6;
        
        public Stimulsoft.Report.Components.StiText SalLbl7;
        
        public Stimulsoft.Report.Components.StiText SalVal7;
        
        public Stimulsoft.Report.Components.StiText SalLbl8;
        
        public Stimulsoft.Report.Components.StiText SalVal8;
        
        public Stimulsoft.Report.Components.StiText SalLbl9;
        
        public Stimulsoft.Report.Components.StiText SalVal9;
        
        public Stimulsoft.Report.Components.StiText SalLbl10;
        
        public Stimulsoft.Report.Components.StiText SalVal10;
        
        /// <summary>
        /// Section A: four rows of label, description and amount.
        /// </summary>
        public Stimulsoft.Report.Components.StiText SectionAHeader;
        
        public Stimulsoft.Report.Components.StiText ALbl1;
        
        public Stimulsoft.Report.Components.StiText AVal1;
        
        public Stimulsoft.Report.Components.StiText AAmount1;
        
        public Stimulsoft.Report.Components.StiText ALbl2;
        
        public Stimulsoft.Report.Components.StiText AVal2;
        
        public Stimulsoft.Report.Components.StiText AAmount2;
        
        public Stimulsoft.Report.Components.StiText ALbl3;
        
        public Stimulsoft.Report.Components.StiText AVal3;
        
        public Stimulsoft.Report.Components.StiText AAmount3;
        
        public Stimulsoft.Report.Components.StiText ALbl4;
        
        public Stimulsoft.Report.Components.StiText AVal4;
        
        public Stimulsoft.Report.Components.StiText AAmount4;
        
        /// <summary>
        /// Sections B and B2 use the same nine cells per row. The B2 labels blank themselves when
        /// their field is empty.
        /// </summary>
        public Stimulsoft.Report.Components.StiText SectionBHeader;
        
        public Stimulsoft.Report.Components.StiText BLblFrom;
        
        public Stimulsoft.Report.Components.StiText BValFrom;
        
        public Stimulsoft.Report.Components.StiText BLblTo;
        
        public Stimulsoft.Report.Components.StiText BValTo;
        
        public Stimulsoft.Report.Components.StiText BLblBasic;
        
        public Stimulsoft.Report.Components.StiText BValBasic;
        
        public Stimulsoft.Report.Components.StiText BLblDays;
        
        public Stimulsoft.Report.Components.StiText BValDays;
        
        public Stimulsoft.Report.Components.StiText BAmount;
        
        public Stimulsoft.Report.Components.StiText B2LblFrom;
        
        public Stimulsoft.Report.Components.StiText B2ValFrom;
        
        public Stimulsoft.Report.Components.StiText B2LblTo;
        
        public Stimulsoft.Report.Components.StiText B2ValTo;
        
        public Stimulsoft.Report.Components.StiText B2LblBasic;
        
        public Stimulsoft.Report.Components.StiText B2ValBasic;
        
        public Stimulsoft.Report.Components.StiText B2LblDays;
        
        public Stimulsoft.Report.Components.StiText B2ValDays;
        
        public Stimulsoft.Report.Components.StiText B2Amount;
        
        /// <summary>
        /// Section C reuses basic_salary and accrued_days_eos rather than fields of its own.
        /// </summary>
        public Stimulsoft.Report.Components.StiText SectionCHeader;
        
        public Stimulsoft.Report.Components.StiText CLblFrom;
        
        public Stimulsoft.Report.Components.StiText CValFrom;
        
        public Stimulsoft.Report.Components.StiText CLblTo;
        
        public Stimulsoft.Report.Components.StiText CValTo;
        
        public Stimulsoft.Report.Components.StiText CLblBasic;
        
        public Stimulsoft.Report.Components.StiText CValBasic;
        
        public Stimulsoft.Report.Components.StiText CLblDays;
        
        public Stimulsoft.Report.Components.StiText CValDays;
        
        public Stimulsoft.Report.Components.StiText CAmount;
        
        /// <summary>
        /// The totals cells only print total_dues, deductions and final_dues; no sum is worked out
        /// in this class.
        /// </summary>
        public Stimulsoft.Report.Components.StiText TotalDuesLbl;
        
        public Stimulsoft.Report.Components.StiText TotalDuesVal;
        
        public Stimulsoft.Report.Components.StiText DeductionsLbl;
        
        public Stimulsoft.Report.Components.StiText DeductionsVal;
        
        public Stimulsoft.Report.Components.StiText FinalDuesLbl;
        
        public Stimulsoft.Report.Components.StiText FinalDuesVal;
        
        public Stimulsoft.Report.Components.StiText InWords;
        
        public Stimulsoft.Report.Components.StiText RemarksLbl;
        
        public Stimulsoft.Report.Components.StiText RemarksVal;
        
        /// <summary>
        /// The caption fields get two-line text from their handlers; the Box fields have no
        /// handler.
        /// </summary>
        public Stimulsoft.Report.Components.StiText Sig1Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig1Box;
        
        public Stimulsoft.Report.Components.StiText Sig2Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig2Box;
        
        public Stimulsoft.Report.Components.StiText Sig3Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig3Box;
        
        public Stimulsoft.Report.Components.StiText Sig4Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig4Box;
        
        public Stimulsoft.Report.Components.StiText Sig5Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig5Box;
        
        public Stimulsoft.Report.Components.StiText Sig6Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig6Box;
        
        public Stimulsoft.Report.Components.StiText Sig7Lbl;
        
        public Stimulsoft.Report.Components.StiText Sig7Box;
        
        public Stimulsoft.Report.Components.StiText FooterTxt;

        /// <summary>
        /// Constructing the report reads logo_bytes at once. A sponsor logo appears only if
        /// UseHeaderFor ran before this constructor.
        /// </summary>
        public SettlementForms() {
            this.InitializeComponent();
        }
        
        #region StiReport Designer generated code - do not modify
        // The first part of the set-up: report, page, title band, header and employee/salary blocks up to SalLbl7;
        // InitializeComponent2 and InitializeComponent3 hold the rest.
        private void InitializeComponent() {
            this.NeedsCompiling = false;
            this.EngineVersion = Stimulsoft.Report.Engine.StiEngineVersion.EngineV2;
            this.ReportAlias = "SettlementForms";
            this.ReportName = "SettlementForms";
            this.ReportUnit = Stimulsoft.Report.StiReportUnitType.Inches;
            this.ScriptLanguage = Stimulsoft.Report.StiReportLanguageType.CSharp;
            // 
            // Page1
            // 
            this.Page1 = new StiPage();
            this.Page1.Guid = "settlementforms_page1";
            this.Page1.Name = "Page1";
            this.Page1.PageHeight = 11.69D;
            this.Page1.PageWidth = 8.27D;
            this.Page1.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page1.Border = new StiBorder(StiBorderSides.None, System.Drawing.Color.Black, 2, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.Page1.Brush = new StiSolidBrush(System.Drawing.Color.Transparent);
            // 
            // ReportTitle1
            // 
            this.ReportTitle1 = new StiReportTitleBand();
            this.ReportTitle1.ClientRectangle = new RectangleD(0D, 0.2D, 7.67D, 10.45D);
            this.ReportTitle1.Name = "ReportTitle1";
            this.ReportTitle1.Border = new StiBorder(StiBorderSides.None, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.ReportTitle1.Brush = new StiEmptyBrush();
            // 
            // LogoImage
            // 
            this.LogoImage = new StiImage();
            this.LogoImage.AspectRatio = true;
            this.LogoImage.Stretch = true;
            this.LogoImage.ClientRectangle = new RectangleD(0.1D, 0D, 1.2D, 0.8D);
            this.LogoImage.Name = "LogoImage";
            this.LogoImage.Image = StiImageConverter.BytesToImage(logo_bytes ?? CompanyLogo());
            this.LogoImage.Border = new StiBorder(StiBorderSides.None, System.Drawing.Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(System.Drawing.Color.Black), false);
            this.LogoImage.Brush = new StiEmptyBrush();
            // 
            // Header: company lines, date, form title and the three settlement kinds
            // 
            this.CompanyName = this.Cell("CompanyName", 1.4, 0, 4.6, 0.4, this.CompanyName__GetValue, new Font("Arial", 14F, FontStyle.Bold), null, StiBorderSides.None, StiTextHorAlignment.Center);
            this.CompanyTagline = this.Cell("CompanyTagline", 1.4, 0.4, 4.6, 0.25, this.CompanyTagline__GetValue, new Font("Arial", 8F, FontStyle.Italic), null, StiBorderSides.None, StiTextHorAlignment.Center);
            this.DateLabel = this.Cell("DateLabel", 6, 0, 1.48, 0.25, this.DateLabel__GetValue, new Font("Arial", 8F), null, StiBorderSides.None, StiTextHorAlignment.Right);
            this.FormTitle = this.Cell("FormTitle", 0.1, 0.9, 7.38, 0.3, this.FormTitle__GetValue, new Font("Arial", 12F, FontStyle.Bold), new StiSolidBrush(Color.Gainsboro), StiBorderSides.All, StiTextHorAlignment.Center);
            this.ChkLeaveBox = this.Cell("ChkLeaveBox", 0.6, 1.35, 0.22, 0.22, this.ChkLeaveBox__GetValue, new Font("Arial", 9F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.LblLeave = this.Cell("LblLeave", 0.87, 1.35, 1.8, 0.22, this.LblLeave__GetValue, new Font("Arial", 9F), null, StiBorderSides.None, StiTextHorAlignment.Left);
            this.ChkSalaryBox = this.Cell("ChkSalaryBox", 3, 1.35, 0.22, 0.22, this.ChkSalaryBox__GetValue, new Font("Arial", 9F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.LblSalary = this.Cell("LblSalary", 3.27, 1.35, 1.8, 0.22, this.LblSalary__GetValue, new Font("Arial", 9F), null, StiBorderSides.None, StiTextHorAlignment.Left);
            this.ChkFinalBox = this.Cell("ChkFinalBox", 5.2, 1.35, 0.22, 0.22, this.ChkFinalBox__GetValue, new Font("Arial", 9F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.LblFinal = this.Cell("LblFinal", 5.47, 1.35, 2.01, 0.22, this.LblFinal__GetValue, new Font("Arial", 9F), null, StiBorderSides.None, StiTextHorAlignment.Left);
            // 
            // Employee information (left) and salary (right), one 0.228" row each
            // 
            this.EmpInfoHeader = this.Cell("EmpInfoHeader", 0.1, 2.0045, 3.64, 0.228, this.EmpInfoHeader__GetValue, new Font("Arial", 10F, FontStyle.Bold), new StiSolidBrush(Color.Gainsboro), StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalaryHeader = this.Cell("SalaryHeader", 3.84, 2.0045, 3.64, 0.228, this.SalaryHeader__GetValue, new Font("Arial", 10F, FontStyle.Bold), new StiSolidBrush(Color.Gainsboro), StiBorderSides.All, StiTextHorAlignment.Center);
            this.EmpLbl1 = this.Cell("EmpLbl1", 0.1, 2.2325, 1.5, 0.228, this.EmpLbl1__GetValue, new Font("Arial", 8F));
            this.EmpVal1 = this.Cell("EmpVal1", 1.6, 2.2325, 2.14, 0.228, this.EmpVal1__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl2 = this.Cell("EmpLbl2", 0.1, 2.4605, 1.5, 0.228, this.EmpLbl2__GetValue, new Font("Arial", 8F));
            this.EmpVal2 = this.Cell("EmpVal2", 1.6, 2.4605, 2.14, 0.228, this.EmpVal2__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl3 = this.Cell("EmpLbl3", 0.1, 2.6885, 1.5, 0.228, this.EmpLbl3__GetValue, new Font("Arial", 8F));
            this.EmpVal3 = this.Cell("EmpVal3", 1.6, 2.6885, 2.14, 0.228, this.EmpVal3__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl4 = this.Cell("EmpLbl4", 0.1, 2.9165, 1.5, 0.228, this.EmpLbl4__GetValue, new Font("Arial", 8F));
            this.EmpVal4 = this.Cell("EmpVal4", 1.6, 2.9165, 2.14, 0.228, this.EmpVal4__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl5 = this.Cell("EmpLbl5", 0.1, 3.1445, 1.5, 0.228, this.EmpLbl5__GetValue, new Font("Arial", 8F));
            this.EmpVal5 = this.Cell("EmpVal5", 1.6, 3.1445, 2.14, 0.228, this.EmpVal5__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl6 = this.Cell("EmpLbl6", 0.1, 3.3725, 1.5, 0.228, this.EmpLbl6__GetValue, new Font("Arial", 8F));
            this.EmpVal6 = this.Cell("EmpVal6", 1.6, 3.3725, 2.14, 0.228, this.EmpVal6__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl7 = this.Cell("EmpLbl7", 0.1, 3.6005, 1.5, 0.228, this.EmpLbl7__GetValue, new Font("Arial", 8F));
            this.EmpVal7 = this.Cell("EmpVal7", 1.6, 3.6005, 2.14, 0.228, this.EmpVal7__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl8 = this.Cell("EmpLbl8", 0.1, 3.8285, 1.5, 0.228, this.EmpLbl8__GetValue, new Font("Arial", 8F));
            this.EmpVal8 = this.Cell("EmpVal8", 1.6, 3.8285, 2.14, 0.228, this.EmpVal8__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl9 = this.Cell("EmpLbl9", 0.1, 4.0518, 1.5, 0.228, this.EmpLbl9__GetValue, new Font("Arial", 8F));
            this.EmpVal9 = this.Cell("EmpVal9", 1.6, 4.0518, 2.14, 0.228, this.EmpVal9__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl10 = this.Cell("EmpLbl10", 0.1, 4.275, 1.5, 0.228, this.EmpLbl10__GetValue, new Font("Arial", 8F));
            this.EmpVal10 = this.Cell("EmpVal10", 1.6, 4.275, 2.14, 0.228, this.EmpVal10__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl11 = this.Cell("EmpLbl11", 0.1, 4.503, 1.5, 0.228, this.EmpLbl11__GetValue, new Font("Arial", 8F));
            this.EmpVal11 = this.Cell("EmpVal11", 1.6, 4.503, 2.14, 0.228, this.EmpVal11__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.EmpLbl12 = this.Cell("EmpLbl12", 0.1, 4.731, 1.5, 0.228, this.EmpLbl12__GetValue, new Font("Arial", 8F));
            this.EmpVal12 = this.Cell("EmpVal12", 1.6, 4.731, 2.14, 0.228, this.EmpVal12__GetValue, new Font("Arial", 8F, FontStyle.Bold));
            this.SalLbl1 = this.Cell("SalLbl1", 3.84, 2.2325, 2.17, 0.228, this.SalLbl1__GetValue, new Font("Arial", 8F));
            this.SalVal1 = this.Cell("SalVal1", 6, 2.2325, 1.48, 0.228, this.SalVal1__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalLbl2 = this.Cell("SalLbl2", 3.84, 2.4605, 2.17, 0.228, this.SalLbl2__GetValue, new Font("Arial", 8F));
            this.SalVal2 = this.Cell("SalVal2", 6, 2.4605, 1.48, 0.228, this.SalVal2__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalLbl3 = this.Cell("SalLbl3", 3.84, 2.6885, 2.17, 0.228, this.SalLbl3__GetValue, new Font("Arial", 8F));
            this.SalVal3 = this.Cell("SalVal3", 6, 2.6885, 1.48, 0.228, this.SalVal3__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalLbl4 = this.Cell("SalLbl4", 3.84, 2.9165, 2.17, 0.228, this.SalLbl4__GetValue, new Font("Arial", 8F));
            this.SalVal4 = this.Cell("SalVal4", 6, 2.9165, 1.48, 0.228, this.SalVal4__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalLbl5 = this.Cell("SalLbl5", 3.84, 3.1445, 2.17, 0.228, this.SalLbl5__GetValue, new Font("Arial", 8F));
            this.SalVal5 = this.Cell("SalVal5", 6, 3.1445, 1.48, 0.228, this.SalVal5__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            this.SalLbl6 = this.Cell("SalLbl6", 3.84, 3.3725, 2.17, 0.228, this.SalLbl6__GetValue, new Font("Arial", 8F));
            this.SalVal6 = this.Cell("SalVal6", 6, 3.3725, 1.48, 0.228, this.SalVal6__GetValue, new Font("Arial", 8F, FontStyle.Bold), null, StiBorderSides.All, StiTextHorAlignment.Center);
            // 
            // SalLbl7 (its other properties are set in InitializeComponent2)
            // 
            this.SalLbl7 = new StiText();
            this.SalLbl7.CanGrow = false;
            this.SalLbl7.CanShrink = false;
            this.SalLbl7.ClientRectangle = new RectangleD(3.84D, 3.6005D, 2.17D, 0.228D);
            this.InitializeComponent2();
            this.InitializeComponent3();
        }
        
        /// <summary>A bordered cell text as the form's cells are set up in InitializeComponent2.</summary>
        private StiText Cell(string name, double x, double y, double w, double h, StiGetValueEventHandler getValue, Font font,
            StiBrush brush = null, StiBorderSides sides = StiBorderSides.All, StiTextHorAlignment align = StiTextHorAlignment.Left) {
            // Builds one bordered text cell with the same properties as the long-hand blocks in
            // InitializeComponent2. A style change made in one place has to be repeated in the
            // other to keep all cells alike.
            var text = new StiText();
            // sides defaults to All. The company name, tagline, date and leave/salary/final
            // captions pass None and print without a frame.
            text.Border = new StiBorder(sides, Color.Black, 1, StiPenStyle.Solid, false, 4, new StiSolidBrush(Color.Black), false);
            // A null brush means no fill. The section headers and the form title pass Gainsboro.
            text.Brush = brush ?? new StiEmptyBrush();
            text.CanGrow = false;
            text.CanShrink = false;
            text.ClientRectangle = new RectangleD(x, y, w, h);
            text.Font = font;
            text.HorAlignment = align;
            text.Indicator = null;
            text.Interaction = null;
            text.Margins = new StiMargins(0, 0, 0, 0);
            text.Name = name;
            text.ShiftMode = StiShiftMode.None;
            // Each call creates a new StiText, so the handler is attached exactly once per cell.
            text.GetValue += getValue;
            text.TextBrush = new StiSolidBrush(Color.Black);
            // Same text options as the long-hand blocks: word wrap on, no rotation and no
            // trimming.
            text.TextOptions = new StiTextOptions(false, false, true, 0, System.Drawing.Text.HotkeyPrefix.None, StringTrimming.None);
            text.VertAlignment = StiVertAlignment.Center;
            return text;
        }
        
        /// <summary>The company logo: printed when the header is not the sponsor's (logo_bytes null).</summary>
        private static byte[] CompanyLogo() {
            // Work_Hub.App.logofile is also HeaderFor's default Logo, so a company header and a
            // missing logo_bytes print the same image.
            return Work_Hub.App.logofile;
        }
        #endregion
        
        /// <summary>
        /// comp_name and comp_tagline are static fields written by UseHeaderFor. They are read when
        /// the report renders, so a later UseHeaderFor call changes the header of any report
        /// rendered after it.
        /// </summary>
        public void CompanyName__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = comp_name;
        }
        
        public void CompanyTagline__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = comp_tagline;
        }
        
        public void DateLabel__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // String concatenation turns a null settle_date into nothing, leaving just "Date: ".
            e.Value = "Date: " + settle_date;
        }
        
        public void FormTitle__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "SETTLEMENT FORM / نموذج تسوية";
        }
        
        /// <summary>
        /// The box shows chk_leave exactly as stored; no yes/no conversion takes place here.
        /// </summary>
        public void ChkLeaveBox__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = chk_leave;
        }
        
        public void LblLeave__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Leave / إجازة";
        }
        
        public void ChkSalaryBox__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = chk_salary;
        }
        
        public void LblSalary__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Salary / راتب";
        }
        
        public void ChkFinalBox__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = chk_final;
        }
        
        public void LblFinal__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Full and Final / نهائي وكامل";
        }
        
        public void EmpInfoHeader__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Employee Information / معلومات الموظف";
        }
        
        public void EmpLbl1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Employee Number / رقم الموظف";
        }
        
        /// <summary>
        /// The employee value handlers copy their field unchanged, so formats are fixed wherever
        /// those fields are filled.
        /// </summary>
        public void EmpVal1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = emp_no;
        }
        
        public void EmpLbl2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Employee Name / اسم الموظف";
        }
        
        public void EmpVal2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = emp_name;
        }
        
        public void EmpLbl3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Department / الإدارة";
        }
        
        public void EmpVal3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = dept;
        }
        
        public void EmpLbl4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Designation / المسمى الوظيفي";
        }
        
        public void EmpVal4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = designation;
        }
        
        public void EmpLbl5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Sponsor / الكفيل";
        }
        
        public void EmpVal5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = sponsor;
        }
        
        public void EmpLbl6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Wps Eid / WPS";
        }
        
        public void EmpVal6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = wps;
        }
        
        public void EmpLbl7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Joining Date / تاريخ المباشرة";
        }
        
        public void EmpVal7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = join_date;
        }
        
        public void EmpLbl8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "IBAN Details / حساب البنك";
        }
        
        public void EmpVal8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = iban;
        }
        
        public void EmpLbl9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Last Leave Returned / آخر إجازة";
        }
        
        public void EmpVal9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = last_returned;
        }
        
        public void EmpLbl10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Last Working Date / آخر يوم عمل";
        }
        
        public void EmpVal10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = last_working;
        }
        
        public void EmpLbl11__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Days Worked / إجمالي أيام العمل";
        }
        
        public void EmpVal11__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = total_days_worked;
        }
        
        public void EmpLbl12__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Accrued Days / الأيام المستحقة";
        }
        
        public void EmpVal12__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = accrued_days;
        }
        
        public void SalaryHeader__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Salary Details / تفاصيل الراتب";
        }
        
        public void SalLbl1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Basic Salary / الراتب الأساسي";
        }
        
        public void SalVal1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = basic_salary;
        }
        
        public void SalLbl2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Allowance / البدلات";
        }
        
        public void SalVal2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = total_allowances;
        }
        
        public void SalLbl3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Gross Salary / إجمالي الراتب";
        }
        
        public void SalVal3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = gross_salary;
        }
        
        public void SalLbl4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Leave Days Per Year / أيام الإجازة السنوية";
        }
        
        public void SalVal4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Appends a unit suffix. For example, leave_per_year 30 prints "30 D/Y", and a null
            // field prints " D/Y".
            e.Value = leave_per_year + " D/Y";
        }
        
        public void SalLbl5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "EOS Days Per Year / أيام نهاية الخدمة";
        }
        
        public void SalVal5__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Same suffix as SalVal4. For example, eos_per_year 21 prints "21 D/Y".
            e.Value = eos_per_year + " D/Y";
        }
        
        public void SalLbl6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Unaccrued Days / أيام غير مستحقة";
        }
        
        public void SalVal6__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = unaccrued;
        }
        
        public void SalLbl7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Worked in Days / إجمالي أيام العمل";
        }
        
        public void SalVal7__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = total_worked_days;
        }
        
        public void SalLbl8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Worked in Years / إجمالي سنوات العمل";
        }
        
        public void SalVal8__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = total_worked_years;
        }
        
        public void SalLbl9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Accrued Days / الأيام المستحقة";
        }
        
        public void SalVal9__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = accrued_days_eos;
        }
        
        public void SalLbl10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // The caption is empty when unaccrued_em is null or empty, so the tenth salary row
            // prints blank.
            e.Value = string.IsNullOrEmpty(unaccrued_em) ? "" : "Emergency Days / أيام الطوارئ";
        }
        
        public void SalVal10__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = unaccrued_em;
        }
        
        public void SectionAHeader__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "A. Salary Dues / مستحقات الراتب                                                                                Amount / المبلغ";
        }
        
        public void ALbl1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Month of / شهر";
        }
        
        public void AVal1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Null parts print as nothing. For example, an empty a_days gives "… ×      days" with
            // no number.
            e.Value = a_month + "      Gross Salary " + a_gross + "   ×   " + a_days + "   days";
        }
        
        public void AAmount1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = a_amount;
        }
        
        public void ALbl2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Overtime Hrs (NOT) / دون";
        }
        
        public void AVal2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Reads the same basic_salary as SalVal1 and CValBasic.
            e.Value = "Basic " + basic_salary + "   ×   " + a_ot_not_hours + " hrs";
        }
        
        public void AAmount2__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = a_ot_not_amount;
        }
        
        public void ALbl3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Overtime Hrs (FRI) / مع";
        }
        
        public void AVal3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Basic " + basic_salary + "   ×   " + a_ot_fri_hours + " hrs";
        }
        
        public void AAmount3__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = a_ot_fri_amount;
        }
        
        public void ALbl4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Adjustment / تعديل";
        }
        
        public void AVal4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // A null or empty reason prints an em dash.
            e.Value = string.IsNullOrEmpty(a_adj_reason) ? "—" : a_adj_reason;
        }
        
        public void AAmount4__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Only the exact strings "0" and "0.00" become "-". The comparison is on text, not on
            // a parsed number.
            e.Value = (a_adj_amount == "0" || a_adj_amount == "0.00") ? "-" : a_adj_amount;
        }
        
        public void SectionBHeader__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "B. Leave Dues / مستحقات الإجازة                                                                                Amount / المبلغ";
        }
        
        public void BLblFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "From / من";
        }
        
        public void BValFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b_from;
        }
        
        public void BLblTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "To / إلى";
        }
        
        public void BValTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b_to;
        }
        
        public void BLblBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Basic / أساسي";
        }
        
        public void BValBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Uses b_basic, while section C's basic cell uses basic_salary.
            e.Value = b_basic;
        }
        
        public void BLblDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Days";
        }
        
        public void BValDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b_days;
        }
        
        public void BAmount__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b_amount;
        }
        
        public void B2LblFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // The B2 label handlers each return an empty caption when their own b2_ field is null
            // or empty. The second leave row then shows only borders.
            e.Value = string.IsNullOrEmpty(b2_from) ? "" : "From / من";
        }
        
        public void B2ValFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b2_from;
        }
        
        public void B2LblTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = string.IsNullOrEmpty(b2_to) ? "" : "To / إلى";
        }
        
        public void B2ValTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b2_to;
        }
        
        public void B2LblBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = string.IsNullOrEmpty(b2_basic) ? "" : "Basic / أساسي";
        }
        
        public void B2ValBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b2_basic;
        }
        
        public void B2LblDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Bilingual, unlike the English-only Days caption of rows B and C.
            e.Value = string.IsNullOrEmpty(b2_days) ? "" : "Days / أيام";
        }
        
        public void B2ValDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = b2_days;
        }
        
        public void B2Amount__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // No empty test, so b2_amount prints even when the rest of row B2 is blank.
            e.Value = b2_amount;
        }
        
        public void SectionCHeader__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "C. Gratuity / EOS Benefits Dues / مستحقات مكافأة نهاية الخدمة                          Amount / المبلغ";
        }
        
        public void CLblFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "From / من";
        }
        
        public void CValFrom__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = c_from;
        }
        
        public void CLblTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "To / إلى";
        }
        
        public void CValTo__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = c_to;
        }
        
        public void CLblBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Basic / أساسي";
        }
        
        public void CValBasic__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Section C's basic is basic_salary, not a separate section field.
            e.Value = basic_salary;
        }
        
        public void CLblDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Days";
        }
        
        public void CValDays__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Same field as SalVal9, so section C's days always equal the accrued days shown in
            // the salary column.
            e.Value = accrued_days_eos;
        }
        
        public void CAmount__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = c_amount;
        }
        
        public void TotalDuesLbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Total Amount Dues / إجمالي المبالغ المستحقة";
        }
        
        public void TotalDuesVal__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = total_dues;
        }
        
        public void DeductionsLbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // IsNullOrWhiteSpace also treats a detail of only spaces as absent, so no empty
            // brackets print.
            e.Value = string.IsNullOrWhiteSpace(deductions_detail) ? "Less: Deductions / ناقص الاستقطاعات" : "Less: Deductions / ناقص الاستقطاعات  (" + deductions_detail + ")";
        }
        
        public void DeductionsVal__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = deductions;
        }
        
        public void FinalDuesLbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // For example, currency USD gives "TOTAL FINAL DUES (USD) / إجمالي المستحقات
            // النهائية". A null currency leaves "()".
            e.Value = "TOTAL FINAL DUES (" + currency + ") / إجمالي المستحقات النهائية";
        }
        
        public void FinalDuesVal__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = final_dues;
        }
        
        public void InWords__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = in_words;
        }
        
        public void RemarksLbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Remarks / ملاحظات";
        }
        
        public void RemarksVal__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = remarks;
        }
        
        public void Sig1Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // The \n splits the caption into the action line and the job-title line in the
            // fixed-height cell.
            e.Value = "Prepared By / أعد بواسطة\nHR Payroll Officer / موظف شؤون الرواتب";
        }
        
        public void Sig2Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Verified By / تم التحقق\nFinance & Accounts / المالية";
        }
        
        public void Sig3Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Verified By / تم التحقق\nFinance Manager / مدير المالية";
        }
        
        public void Sig4Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Verified By / تم التحقق\nHR Manager / مدير الموارد";
        }
        
        public void Sig5Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Agreed By / تمت الموافقة\nEmployee / الموظف";
        }
        
        public void Sig6Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Reviewed By / تمت المراجعة\nInternal Auditor / مدقق داخلي";
        }
        
        public void Sig7Lbl__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = "Approved By / تمت الموافقة\nExecutive Management / الإدارة التنفيذية";
        }
        
        public void FooterTxt__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            // Fixed English text; no Arabic counterpart, unlike the other captions.
            e.Value = "Human Resources Department";
        }

        /// <summary>
        /// Returns the company header unless the employee's sponsor has its own logo path or header
        /// lines. Any failure falls back to whatever the header held when it happened.
        /// </summary>
        public static PrintHeader HeaderFor(string empCode)
        {
            // Company defaults. ?? "" turns a missing company line into an empty string.
            var h = new PrintHeader { Line1 = Work_Hub.App.comp1 ?? "", Line2 = Work_Hub.App.comp2 ?? "", Logo = Work_Hub.App.logofile };
            try
            {
                // Doubling each apostrophe keeps the code inside the N'…' literal; for example,
                // O'Hara becomes O''Hara. A null code becomes an empty string.
                string c = (empCode ?? "").Replace("'", "''");
                // Joins the employee to its sponsor and reads the logo path and four header lines,
                // each ISNULL-ed to an empty string. Deleted sponsors are skipped: is_deleted is
                // converted to text and lower-cased, a NULL counts as '0', and only '1' or 'true'
                // exclude the row. TOP 1 takes one row, with no ORDER BY.
                var t = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 ISNULL(s.logo_path, N'') AS lp, ISNULL(s.hdr_ar1, N'') AS a1, ISNULL(s.hdr_ar2, N'') AS a2, ISNULL(s.hdr_en1, N'') AS e1, ISNULL(s.hdr_en2, N'') AS e2 FROM employees e JOIN sponsors s ON s.code = e.sponsor_id WHERE e.emp_code = N'{c}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), s.is_deleted)), '0') NOT IN ('1','true')");
                // No matching employee or no live sponsor: keep the company header.
                if (t.Rows.Count == 0) return h;
                var r = t.Rows[0];
                // The logo path is trimmed, so a value of only spaces counts as no path.
                string lp = (r["lp"]?.ToString() ?? "").Trim();
                // English lines come before Arabic, blanks are dropped, and the first two
                // remaining become Line1 and Line2. For example, with e1 empty, e2 "E2" and a1
                // "A1", Line1 is "E2" and Line2 is "A1".
                var lines = new[] { r["e1"], r["e2"], r["a1"], r["a2"] }.Select(x => (x?.ToString() ?? "").Trim()).Where(x => x.Length > 0).ToList();
                // A sponsor with neither a logo path nor any header line keeps the company header.
                if (lp.Length == 0 && lines.Count == 0) return h;
                // From here on, the header counts as the sponsor's even if the logo later fails to
                // load.
                h.FromSponsor = true;
                h.Line1 = lines.Count > 0 ? lines[0] : "";
                h.Line2 = lines.Count > 1 ? lines[1] : "";
                // Cleared first, so the company logo never appears under a sponsor header. It
                // stays null unless the download below succeeds.
                h.Logo = null;
                if (lp.Length > 0)
                {
                    try
                    {
                        // Task.Run starts the async download on the thread pool, so the blocking
                        // Wait below does not depend on the calling thread.
                        var task = System.Threading.Tasks.Task.Run(() => new Work_Hub.Services.FileCacheService().GetOrDownloadAsync(lp));
                        // Waits at most 20 seconds. A timeout, a null result or an empty array all
                        // take the else branch, which sets a warning chosen by Language (0 gives
                        // Arabic) and leaves Logo null. A faulted task makes Wait throw, and the
                        // catch reports the inner exception's message.
                        if (task.Wait(System.TimeSpan.FromSeconds(20)) && task.Result != null && task.Result.Length > 0)
                            h.Logo = task.Result;
                        else
                            h.Warning = Work_Hub.App.Language == 0 ? "تعذّر تحميل شعار الكفيل — طُبع النموذج بدون شعار" : "Could not load the sponsor logo — printed without a logo";
                    }
                    catch (Exception ex) { h.Warning = (Work_Hub.App.Language == 0 ? "تعذّر تحميل شعار الكفيل: " : "Could not load the sponsor logo: ") + (ex.InnerException?.Message ?? ex.Message); }
                }
            }
            catch { }
            // The outer catch swallows any failure, including one from the query. h returns in
            // whatever state it reached; a failure before FromSponsor is set leaves the company
            // header.
            return h;
        }
        /// <summary>
        /// Fetches the header for empCode and copies it into the static fields the handlers and
        /// InitializeComponent read. Call it before constructing SettlementForms.
        /// </summary>
        public static PrintHeader UseHeaderFor(string empCode)
        {
            var h = HeaderFor(empCode);
            // Read by CompanyName__GetValue at render time.
            comp_name = h.Line1;
            comp_tagline = h.Line2;
            // A sponsor header stores its logo, or an empty array when none loaded, so the ?? in
            // InitializeComponent skips the company logo. A company header stores null, so the
            // company logo is used.
            logo_bytes = h.FromSponsor ? (h.Logo ?? new byte[0]) : null;
            // h goes back to the caller, whose Warning text reports a failed sponsor logo.
            return h;
        }
    }
}
#pragma warning restore 1591
