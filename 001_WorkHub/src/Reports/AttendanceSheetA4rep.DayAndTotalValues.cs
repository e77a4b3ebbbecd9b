/*
 * Supplies the cell values for the second page's data row. Each handler is subscribed to one
 * StiText's GetValue event. When the engine renders that cell, the handler reads one named column
 * from the current row of the sheet data source and hands it back as text. Txt118 to Txt132 cover
 * day columns D17 through D31, Txt133 to Txt138 the six total columns, and Txt139 the remarks
 * column, so the row lines up with the headers built for that page. Convert.ToString turns a null
 * column value into an empty string, which leaves the cell blank.
 */
#pragma warning disable 1591

namespace Reports {
    using System;
    
    
    /// <summary>
    /// Attendance Sheet A4
    /// </summary>
    public partial class AttendanceSheetA4rep : Stimulsoft.Report.StiReport {

        /// <summary>
        /// Day 17 is the first day column on the second page. The cast sends the lookup through
        /// StiDataSource's column-name indexer, so "D17" must match a column name of sheet exactly.
        /// </summary>
        public void Txt118__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D17"]);
        }

        public void Txt119__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D18"]);
        }

        public void Txt120__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D19"]);
        }

        public void Txt121__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D20"]);
        }

        public void Txt122__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D21"]);
        }

        public void Txt123__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D22"]);
        }

        public void Txt124__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D23"]);
        }

        public void Txt125__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D24"]);
        }

        public void Txt126__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D25"]);
        }

        public void Txt127__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D26"]);
        }

        public void Txt128__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D27"]);
        }

        public void Txt129__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D28"]);
        }

        public void Txt130__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D29"]);
        }

        public void Txt131__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D30"]);
        }

        /// <summary>
        /// Column D31 is read for every row whatever the length of the month. The cell prints
        /// whatever sheet holds there, and is blank when that value is null.
        /// </summary>
        public void Txt132__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["D31"]);
        }

        /// <summary>
        /// From here the handlers fill the total columns, each 0.85 cm wide. The values are shown
        /// exactly as sheet supplies them; nothing here sums the day columns.
        /// </summary>
        public void Txt133__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["NormalDayOt"]);
        }

        public void Txt134__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["HolidayFridayOt"]);
        }

        public void Txt135__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["AbsentDays"]);
        }

        public void Txt136__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["SickDays"]);
        }

        public void Txt137__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["VacEmergDays"]);
        }

        /// <summary>
        /// Sits under the TOTAL WORK DAYS header cell Txt112 and prints the TotalWorkDays column as
        /// given by sheet.
        /// </summary>
        public void Txt138__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["TotalWorkDays"]);
        }

        /// <summary>
        /// Remarks goes into the widest cell of the row, 1.55 cm wide, left-aligned with word wrap
        /// on.
        /// </summary>
        public void Txt139__GetValue(object sender, Stimulsoft.Report.Events.StiGetValueEventArgs e) {
            e.Value = System.Convert.ToString(((Stimulsoft.Report.Dictionary.StiDataSource)(this.sheet))["Remarks"]);
        }

        public void CheckEndRenderRuntimes__EndRender(object sender, EventArgs e) {
        }
    }
}
#pragma warning restore 1591
