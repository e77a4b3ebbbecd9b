using System;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Engine;
using Stimulsoft.Base;

namespace Observer
{
    public partial class AttendanceCalendarrep : StiReport
    {
        public StiPage Page1;
        public StiReportTitleBand ReportTitle1;
        public StiText Text5;
        public StiText Text6;
        public StiText Text7;
        public StiText Text8;
        public StiImage Image1;
        public StiText Text1;
        public StiText Text2;
        public StiText Text3;
        public StiText Text4;
        public StiPageFooterBand PageFooter1;
        public StiText txtPage;
        public StiText txtFootDate;
        public StiPageHeaderBand PageHeader1;
        public StiText hdrCode;
        public StiText hdrName;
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
        public StiText hdrPresent;
        public StiText hdrAbsent;
        public StiText hdrLate;
        public StiText hdrHours;
        public StiText txtTitle;
        public StiText txtMonth;
        public StiText txtPrintDate;
        public StiChildBand LegendBand;
        public StiText lgdP;
        public StiText lgdA;
        public StiText lgdL;
        public StiText lgdV;
        public StiText lgdH;
        public StiText lgdW;
        public StiText lgdHalf;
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
        public StiHorizontalLinePrimitive HorizontalLinePrimitive1;
        public AttCalendarDataBusinessObject Data;

        public AttendanceCalendarrep()
        {
            this.InitializeComponent();
        }

        public void Text1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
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

        public void txtPage__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "صفحة [Page] من [TotalPages]";
        }

        public void txtFootDate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "[Date]";
        }

        public void hdrCode__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "الكود";
        }

        public void hdrName__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "الموظف";
        }

        public void hd1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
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
            e.Value = "تقويم الحضور الشهري";
        }

        public void txtMonth__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "[Data.ReportMonth]";
        }

        public void txtPrintDate__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = "تاريخ الطباعة: [Data.PrintDate]";
        }

        public void lgdP__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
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
            e.Value = this.ToString(sender, this.Data.Employees.EmpCode, true);
        }

        public void dName__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
            e.Value = this.ToString(sender, this.Data.Employees.EmpName, true);
        }

        public void d1__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e)
        {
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
            e.Value = this.ToString(sender, this.Data.Employees.TotalHours, true);
        }

        public void CheckEndRenderRuntimes__EndRender(object sender, EventArgs e)
        {
        }
    }
}
