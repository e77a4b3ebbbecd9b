/*
 * Builds a one-page A4 report in code: two rich-text blocks filled from the static RTF strings,
 * stacked above three single-line text boxes for the signatures and date. The constructor reads
 * rtf1, rtf2 and page_margin_cm, so these must be set before the report is created. The sign and
 * date strings are read only when each text box's GetValue handler runs.
 */
using System;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Events;

namespace Reports
{
    /// <summary>
    /// طباعة إقرار الموظف (Declaration Forms): نص القالب العربى ثم الإنجليزى (RTF من DeclarationHelper.ToRtf)،
    /// وأسفل الصفحة سطرا التوقيع والتاريخ — A4 بهامش القالب (سم).
    /// </summary>
    public class DeclarationForms : StiReport
    {
        /// <summary>
        /// Copied into the rich-text components during construction, so changing them afterwards
        /// does not affect a report that already exists.
        /// </summary>
        public static string rtf1 = "";
        public static string rtf2 = "";
        /// <summary>
        /// Applied to all four sides. The printable width and height, and so every component
        /// position, are derived from it.
        /// </summary>
        public static double page_margin_cm = 2;
        public static string doc_sign_ar = "";
        public static string doc_sign_en = "";
        public static string doc_date = "";

        public StiPage Page1;
        public StiRichText RichTextAr;
        public StiRichText RichTextEn;
        public StiText SignAr;
        public StiText SignEn;
        public StiText SignDate;

        public DeclarationForms()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each handler returns the current static value, so the value in effect when the event is
        /// raised is the one printed.
        /// </summary>
        public void SignAr__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = doc_sign_ar;
        }

        public void SignEn__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = doc_sign_en;
        }

        public void SignDate__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = doc_date;
        }

        /// <summary>
        /// With m = 2 the usable width is 17 and the height 25.7. The body is (25.7 - 2.6) / 2 =
        /// 11.55, so the Arabic block spans 0 to 11.55 and the English block spans 11.55 to 23.1.
        /// The three 0.8-high lines start at 23.3, 24.1 and 24.9 and end exactly at 25.7.
        /// </summary>
        private void InitializeComponent()
        {
            this.NeedsCompiling = false;
            this.ReportAlias = "DeclarationForms";
            this.ReportName = "DeclarationForms";
            this.ReportUnit = StiReportUnitType.Centimeters;
            double m = page_margin_cm, width = 21 - 2 * m, height = 29.7 - 2 * m, body = (height - 2.6) / 2;
            this.Page1 = new StiPage();
            this.Page1.Name = "Page1";
            this.Page1.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page1.PageWidth = 21;
            this.Page1.PageHeight = 29.7;
            this.Page1.Margins = new StiMargins(m, m, m, m);
            this.Page1.Report = this;
            this.RichTextAr = this.Rich("RichTextAr", 0, width, body, rtf1);
            this.RichTextEn = this.Rich("RichTextEn", body, width, body, rtf2);
            this.SignAr = this.Line("SignAr", height - 2.4, width, StiTextHorAlignment.Right, this.SignAr__GetValue);
            this.SignEn = this.Line("SignEn", height - 1.6, width, StiTextHorAlignment.Left, this.SignEn__GetValue);
            this.SignDate = this.Line("SignDate", height - 0.8, width, StiTextHorAlignment.Center, this.SignDate__GetValue);
            this.Pages.Clear();
            this.Pages.Add(this.Page1);
        }

        /// <summary>
        /// CanGrow lets long RTF extend beyond the nominal box, and null RTF becomes empty text.
        /// </summary>
        private StiRichText Rich(string name, double y, double width, double height, string rtf)
        {
            var text = new StiRichText();
            text.Name = name;
            text.ClientRectangle = new RectangleD(0, y, width, height);
            text.CanGrow = true;
            text.RtfText = rtf ?? "";
            text.Page = this.Page1;
            text.Parent = this.Page1;
            this.Page1.Components.Add(text);
            return text;
        }

        /// <summary>
        /// Fixed 0.8 cm tall; the text comes from the attached handler rather than a stored value.
        /// </summary>
        private StiText Line(string name, double y, double width, StiTextHorAlignment align, StiGetValueEventHandler getValue)
        {
            var text = new StiText();
            text.Name = name;
            text.ClientRectangle = new RectangleD(0, y, width, 0.8);
            text.HorAlignment = align;
            text.VertAlignment = StiVertAlignment.Center;
            text.Page = this.Page1;
            text.Parent = this.Page1;
            text.GetValue += getValue;
            this.Page1.Components.Add(text);
            return text;
        }
    }
}
