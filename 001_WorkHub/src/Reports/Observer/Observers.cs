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
        public StiPage Page1;
        public StiPageFooterBand PageFooter1;
        public StiText Text58;
        public StiText Text59;
        public StiText Text60;
        public StiHorizontalLinePrimitive HorizontalLine1;
        public StiHorizontalLinePrimitive HorizontalLine2;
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
        public StiPageHeaderBand ReportTitle1;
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
        public StiHeaderBand HeaderBand1;
        public StiText hText58;
        public StiText hText59;
        public StiText hText60;
        public StiText hText38;
        public StiText hText39;
        public StiText hText40;
        public StiText Text18;
        public StiStyle StyleData2;
        public StiDataBand DataBand1;
        public StiText Text61;
        public StiHierarchicalBand DataBand2;
        public StiWatermark Page1_Watermark;
        public DataBusinessObject Data;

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
            e.Value = "#%#{PageNofM}";
            e.StoreToPrinted = true;
        }

        public string Text59_GetValue_End(StiComponent sender)
        {
            return ToString(sender, PageNofM, true);
        }

        public void ReportWordsToEnd__EndRender(object sender, EventArgs e)
        {
            Text59.SetText(new StiGetValue(Text59_GetValue_End));
            ReportName = App.ReportName;
        }

        public void Text60__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = "Print Date " + DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + " Printed By " + App.CurrentUser.Name;
        }

        public void Text18__GetValue(object sender, StiGetValueEventArgs e)
        {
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
            e.Value = ToString(sender, Data.Customers.d1, true);
            Color backColor = Data.Customers.back_color;
            Color foreColor = Data.Customers.fore_color;
            if (backColor != Color.Pink)
            {
                Text61.Brush = new StiSolidBrush(backColor);
                Text61.TextBrush = new StiSolidBrush(foreColor);
            }
        }

        public void Text62__GetValue(object sender, StiGetValueEventArgs e)
        {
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
            e.Value = ToString(sender, Data.Customers.d23, true);
        }

        public void Text81__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.lasts.d1, true);
        }

        public void Text82__GetValue(object sender, StiGetValueEventArgs e)
        {
            e.Value = ToString(sender, Data.lasts.d2, true);
        }

        public void Text83__GetValue(object sender, StiGetValueEventArgs e)
        {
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
            e.Value = "";
        }

        public void Text1__GetValue(object sender, StiGetValueEventArgs e)
        {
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
            e.Value = App.rep_hed1;
        }

        public void Text10__GetValue(object sender, StiGetValueEventArgs e)
        {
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

        #endregion StiReport Designer generated code - do not modify
    }
}
