/*
 * Builds a one-page landscape A4 report in code, with NeedsCompiling off so these objects are used
 * as built. Two bold centered bands get their text at render time from App.comp1 and App.rep_hed1
 * through GetValue handlers. The image below them is decoded from App.logofile2 once, when the
 * report is constructed.
 */
using System;
using System.Drawing;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Events;

namespace Reports
{
    /// <summary>
    /// طباعة صورة (Image_print): الصورة التى التقطتها الصفحة فى App.logofile2 (مثل الهيكل التنظيمى)
    /// تحت اسم الشركة وعنوان التقرير (App.rep_hed1) — A4 أفقى.
    /// </summary>
    public class WorkHub : StiReport
    {
        public StiPage Page1;
        public StiText CompanyText;
        public StiText TitleText;
        public StiImage Image1;

        public WorkHub()
        {
            this.InitializeComponent();
        }

        public void CompanyText__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.comp1;
        }

        public void TitleText__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = Work_Hub.App.rep_hed1;
        }

        private void InitializeComponent()
        {
            this.NeedsCompiling = false;
            this.ReportAlias = "WorkHub";
            this.ReportName = "WorkHub";
            this.ReportUnit = StiReportUnitType.Centimeters;
            this.Page1 = new StiPage();
            this.Page1.Name = "Page1";
            this.Page1.PaperSize = System.Drawing.Printing.PaperKind.A4;
            this.Page1.Orientation = StiPageOrientation.Landscape;
            this.Page1.PageWidth = 29.7;
            this.Page1.PageHeight = 21;
            this.Page1.Margins = new StiMargins(1, 1, 1, 1);
            this.Page1.Report = this;
            this.CompanyText = this.Title("CompanyText", 0, 12F, this.CompanyText__GetValue);
            this.TitleText = this.Title("TitleText", 0.8, 11F, this.TitleText__GetValue);
            this.Image1 = new StiImage();
            this.Image1.Name = "Image1";
            this.Image1.ClientRectangle = new RectangleD(0, 1.8, 27.7, 17.2);
            this.Image1.AspectRatio = true;
            this.Image1.Stretch = true;
            this.Image1.HorAlignment = StiHorAlignment.Center;
            this.Image1.Image = StiImageConverter.BytesToImage(Work_Hub.App.logofile2);
            this.Image1.Page = this.Page1;
            this.Image1.Parent = this.Page1;
            this.Page1.Components.Add(this.Image1);
            this.Pages.Clear();
            this.Pages.Add(this.Page1);
        }

        /// <summary>
        /// Adds a full-width 0.8 cm band at height y and needs Page1 to exist already. The width
        /// 27.7 is the 29.7 cm page minus two 1 cm margins, and bands at 0 and 0.8 end where the
        /// image starts at 1.8.
        /// </summary>
        private StiText Title(string name, double y, float size, StiGetValueEventHandler getValue)
        {
            var text = new StiText();
            text.Name = name;
            text.ClientRectangle = new RectangleD(0, y, 27.7, 0.8);
            text.Font = new Font("Arial", size, FontStyle.Bold);
            text.HorAlignment = StiTextHorAlignment.Center;
            text.VertAlignment = StiVertAlignment.Center;
            text.Page = this.Page1;
            text.Parent = this.Page1;
            text.GetValue += getValue;
            this.Page1.Components.Add(text);
            return text;
        }
    }
}
