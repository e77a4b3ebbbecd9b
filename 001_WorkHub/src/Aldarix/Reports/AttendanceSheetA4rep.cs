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
        public StiDataBand Data1;
        public StiText Txt44;
        public StiText Txt45;
        public StiText Txt46;
        public StiText Txt47;
        public StiText Txt48;
        public StiText Txt49;
        public StiText Txt50;
        public StiText Txt51;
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

        public StiPage Page2;
        public StiReportTitleBand ReportTitle2;
        public StiText Txt70;
        public StiText Txt71;
        public StiText Txt72;
        public StiPageFooterBand PageFooter2;
        public StiText Txt140;
        public StiText Txt141;
        public StiPageHeaderBand PageHeader2;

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
        public StiDataBand Data2;
        public StiText Txt114;
        public StiText Txt115;
        public StiText Txt116;
        public StiText Txt117;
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

        public sheetDataSource sheet;

        public AttendanceSheetA4rep()
        {
            // Required for Stimulsoft Reports.NET
            InitializeComponent();
        }

        public void Txt1__GetValue(object sender, StiGetValueEventArgs e)
        {       


            e.Value = Observer.AttendanceSheetReport.CompanyName;

        }

        public void Txt2__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.PeriodTitle;


        }

        public void Txt3__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "Cell shows hours worked  |  P present  |  A Absent  |  V Vacation  |  S Sick  |  E Emergency  |  blank = Friday or Holiday        — Part 1 of 2: days 1-16";

        }

        public void Txt68__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "Page " + this.PageNumber + " of " + this.TotalPageCount;

        }

        public void Txt69__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = "DETAILS";

        }

        public void Txt12__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.Dow(1);

        }

        public void Txt13__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = Convert.ToString(sheet["LineLabel"]);

        }

        public void Txt52__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = Convert.ToString(sheet["D16"]);

        }

        public void Txt70__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.CompanyName;

        }

        public void Txt71__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = Observer.AttendanceSheetReport.PeriodTitle;

        }

        public void Txt72__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "— Part 2 of 2: days 17-31, totals and remarks";

        }

        public void Txt140__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = "EMPLOYEE NAME";

        }

        public void Txt76__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "DETAILS";

        }

        public void Txt77__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = Observer.AttendanceSheetReport.Dow(31);

        }

        public void Txt106__GetValue(object sender, StiGetValueEventArgs e)
        {

            e.Value = "31";

        }

        public void Txt107__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = "REMARKS";

        }

        public void Txt114__GetValue(object sender, StiGetValueEventArgs e)
        {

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

            e.Value = Convert.ToString(sheet["LineLabel"]);

        }
    }
}
