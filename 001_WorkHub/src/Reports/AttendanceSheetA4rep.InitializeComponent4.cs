/*
 * Finishes wiring a two-page Stimulsoft report: components get their owning page and parent
 * container, then each container's child list is rebuilt, both pages are registered on the report,
 * and the data source "sheet" receives 46 string columns before being added to DataSources. Page1
 * and Page2 have the same shape: a report title, a page footer, a page header and a data band,
 * each holding text boxes. The Page/Parent back-references and the Components lists describe one
 * tree from opposite ends, so moving a component means changing both. Every field the method
 * touches must already hold a component instance, or the first assignment throws
 * NullReferenceException.
 */
namespace Reports
{
    using Stimulsoft.Base.Drawing;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Dictionary;
    using Stimulsoft.Report.Components;
    using System;

    public partial class AttendanceSheetA4rep : Stimulsoft.Report.StiReport
    {
        /// <summary>
        /// Runs straight through with no branching, in three passes: Page and Parent
        /// back-references for Txt23 through Txt139 and the Page2 bands, then the EndRender
        /// subscription, then the containment lists. The lists are filled from the inner bands
        /// outward, then Pages, then the data dictionary. Each Components list and Pages is cleared
        /// before AddRange, so calling this again rebuilds the same tree rather than duplicating
        /// children. The sheet columns and the DataSources entry are added without a prior Clear.
        /// </summary>
        public void InitializeComponent4()
        {
            // 
            // Txt23
            // 
            this.Txt23.Page = this.Page1;
            // Page names the page the box belongs to, and Parent names the band that contains it;
            // for Txt23 onward both point into Page1 and its header band PageHeader1.
            this.Txt23.Parent = this.PageHeader1;
            // 
            // Txt24
            // 
            this.Txt24.Page = this.Page1;
            this.Txt24.Parent = this.PageHeader1;
            // 
            // Txt25
            // 
            this.Txt25.Page = this.Page1;
            this.Txt25.Parent = this.PageHeader1;
            // 
            // Txt26
            // 
            this.Txt26.Page = this.Page1;
            this.Txt26.Parent = this.PageHeader1;
            // 
            // Txt27
            // 
            this.Txt27.Page = this.Page1;
            this.Txt27.Parent = this.PageHeader1;
            // 
            // Txt28
            // 
            this.Txt28.Page = this.Page1;
            this.Txt28.Parent = this.PageHeader1;
            // 
            // Txt29
            // 
            this.Txt29.Page = this.Page1;
            this.Txt29.Parent = this.PageHeader1;
            // 
            // Txt30
            // 
            this.Txt30.Page = this.Page1;
            this.Txt30.Parent = this.PageHeader1;
            // 
            // Txt31
            // 
            this.Txt31.Page = this.Page1;
            this.Txt31.Parent = this.PageHeader1;
            // 
            // Txt32
            // 
            this.Txt32.Page = this.Page1;
            // Each pair in this run differs only in the field name. A box's Page should name the
            // same page as its band's Page, which here is Page1.
            this.Txt32.Parent = this.PageHeader1;
            // 
            // Txt33
            // 
            this.Txt33.Page = this.Page1;
            this.Txt33.Parent = this.PageHeader1;
            // 
            // Txt34
            // 
            this.Txt34.Page = this.Page1;
            this.Txt34.Parent = this.PageHeader1;
            // 
            // Txt35
            // 
            this.Txt35.Page = this.Page1;
            this.Txt35.Parent = this.PageHeader1;
            // 
            // Txt36
            // 
            this.Txt36.Page = this.Page1;
            this.Txt36.Parent = this.PageHeader1;
            // 
            // Txt37
            // 
            this.Txt37.Page = this.Page1;
            this.Txt37.Parent = this.PageHeader1;
            // 
            // Txt38
            // 
            this.Txt38.Page = this.Page1;
            this.Txt38.Parent = this.PageHeader1;
            // 
            // Txt39
            // 
            this.Txt39.Page = this.Page1;
            this.Txt39.Parent = this.PageHeader1;
            // 
            // Txt40
            // 
            this.Txt40.Page = this.Page1;
            this.Txt40.Parent = this.PageHeader1;
            // 
            // Txt41
            // 
            this.Txt41.Page = this.Page1;
            this.Txt41.Parent = this.PageHeader1;
            // 
            // Txt42
            // 
            this.Txt42.Page = this.Page1;
            this.Txt42.Parent = this.PageHeader1;
            // 
            // Txt43
            // 
            this.Txt43.Page = this.Page1;
            // Txt43 is the last header box on Page1 and the last entry of PageHeader1's list
            // below. A box added to this header needs both this Page/Parent pair and a list entry.
            this.Txt43.Parent = this.PageHeader1;
            // 
            // Data1
            // 
            this.Data1.Page = this.Page1;
            // Data1 hangs directly off Page1, as a sibling of the title, header and footer bands
            // rather than a child of any of them. A Stimulsoft data band prints its contents once
            // per row of the source it is bound to, so the boxes parented to Data1 repeat per
            // record, while the header boxes print with the page header.
            this.Data1.Parent = this.Page1;
            // 
            // Txt44
            // 
            this.Txt44.Page = this.Page1;
            // Txt44 starts the 24 boxes, Txt44 to Txt67, whose Parent is Data1. Because they sit
            // in the data band, they are the per-row cells rather than captions.
            this.Txt44.Parent = this.Data1;
            // 
            // Txt45
            // 
            this.Txt45.Page = this.Page1;
            this.Txt45.Parent = this.Data1;
            // 
            // Txt46
            // 
            this.Txt46.Page = this.Page1;
            this.Txt46.Parent = this.Data1;
            // 
            // Txt47
            // 
            this.Txt47.Page = this.Page1;
            this.Txt47.Parent = this.Data1;
            // 
            // Txt48
            // 
            this.Txt48.Page = this.Page1;
            this.Txt48.Parent = this.Data1;
            // 
            // Txt49
            // 
            this.Txt49.Page = this.Page1;
            this.Txt49.Parent = this.Data1;
            // 
            // Txt50
            // 
            this.Txt50.Page = this.Page1;
            this.Txt50.Parent = this.Data1;
            // 
            // Txt51
            // 
            this.Txt51.Page = this.Page1;
            this.Txt51.Parent = this.Data1;
            // 
            // Txt52
            // 
            this.Txt52.Page = this.Page1;
            this.Txt52.Parent = this.Data1;
            // 
            // Txt53
            // 
            this.Txt53.Page = this.Page1;
            this.Txt53.Parent = this.Data1;
            // 
            // Txt54
            // 
            this.Txt54.Page = this.Page1;
            this.Txt54.Parent = this.Data1;
            // 
            // Txt55
            // 
            this.Txt55.Page = this.Page1;
            // Data1 was given Page1 as both its Page and its Parent, so these cells sit two levels
            // below the page: Page1, then Data1, then the cell.
            this.Txt55.Parent = this.Data1;
            // 
            // Txt56
            // 
            this.Txt56.Page = this.Page1;
            this.Txt56.Parent = this.Data1;
            // 
            // Txt57
            // 
            this.Txt57.Page = this.Page1;
            this.Txt57.Parent = this.Data1;
            // 
            // Txt58
            // 
            this.Txt58.Page = this.Page1;
            this.Txt58.Parent = this.Data1;
            // 
            // Txt59
            // 
            this.Txt59.Page = this.Page1;
            this.Txt59.Parent = this.Data1;
            // 
            // Txt60
            // 
            this.Txt60.Page = this.Page1;
            this.Txt60.Parent = this.Data1;
            // 
            // Txt61
            // 
            this.Txt61.Page = this.Page1;
            this.Txt61.Parent = this.Data1;
            // 
            // Txt62
            // 
            this.Txt62.Page = this.Page1;
            this.Txt62.Parent = this.Data1;
            // 
            // Txt63
            // 
            this.Txt63.Page = this.Page1;
            this.Txt63.Parent = this.Data1;
            // 
            // Txt64
            // 
            this.Txt64.Page = this.Page1;
            this.Txt64.Parent = this.Data1;
            // 
            // Txt65
            // 
            this.Txt65.Page = this.Page1;
            this.Txt65.Parent = this.Data1;
            // 
            // Txt66
            // 
            this.Txt66.Page = this.Page1;
            this.Txt66.Parent = this.Data1;
            // 
            // Txt67
            // 
            this.Txt67.Page = this.Page1;
            // Txt67 closes Data1's run. Adding a row cell means adding it here and in Data1's list
            // below; the counts, 24 cells here and 40 header boxes, are kept in step only by hand.
            this.Txt67.Parent = this.Data1;
            // 
            // Page2
            // 
            this.Page2.Report = this;
            // 
            // ReportTitle2
            // 
            this.ReportTitle2.Page = this.Page2;
            // Page2 is tied to this report through its Report property just above, and its bands
            // follow Page1's pattern, with Page and Parent both naming Page2 for a band that sits
            // directly on the page. The numbering splits cleanly by page: Page1 holds 3 + 2 + 40 +
            // 24 = 69 boxes, Txt1 to Txt69, and Page2 holds 3 + 2 + 41 + 26 = 72 boxes, Txt70 to
            // Txt141.
            this.ReportTitle2.Parent = this.Page2;
            // 
            // Txt70
            // 
            this.Txt70.Page = this.Page2;
            // Txt70 to Txt72 are Page2's three title boxes, matching Txt1 to Txt3 on Page1 in
            // count. Page is set to Page2 throughout this half; a box left pointing at Page1 while
            // listed under a Page2 band would disagree with its own container.
            this.Txt70.Parent = this.ReportTitle2;
            // 
            // Txt71
            // 
            this.Txt71.Page = this.Page2;
            this.Txt71.Parent = this.ReportTitle2;
            // 
            // Txt72
            // 
            this.Txt72.Page = this.Page2;
            this.Txt72.Parent = this.ReportTitle2;
            // 
            // PageFooter2
            // 
            this.PageFooter2.Page = this.Page2;
            // PageFooter2 holds Txt140 and Txt141. Their numbers come after the data-band cells,
            // so the numeric suffix does not follow band order.
            this.PageFooter2.Parent = this.Page2;
            // 
            // Txt140
            // 
            this.Txt140.Page = this.Page2;
            this.Txt140.Parent = this.PageFooter2;
            // 
            // Txt141
            // 
            this.Txt141.Page = this.Page2;
            this.Txt141.Parent = this.PageFooter2;
            // 
            // PageHeader2
            // 
            this.PageHeader2.Page = this.Page2;
            // PageHeader2 takes 41 boxes, Txt73 through Txt113, one more than PageHeader1's 40.
            // The row band on this page likewise has 26 cells against Data1's 24, so the two pages
            // are not identical copies.
            this.PageHeader2.Parent = this.Page2;
            // 
            // Txt73
            // 
            this.Txt73.Page = this.Page2;
            this.Txt73.Parent = this.PageHeader2;
            // 
            // Txt74
            // 
            this.Txt74.Page = this.Page2;
            this.Txt74.Parent = this.PageHeader2;
            // 
            // Txt75
            // 
            this.Txt75.Page = this.Page2;
            this.Txt75.Parent = this.PageHeader2;
            // 
            // Txt76
            // 
            this.Txt76.Page = this.Page2;
            this.Txt76.Parent = this.PageHeader2;
            // 
            // Txt77
            // 
            this.Txt77.Page = this.Page2;
            this.Txt77.Parent = this.PageHeader2;
            // 
            // Txt78
            // 
            this.Txt78.Page = this.Page2;
            this.Txt78.Parent = this.PageHeader2;
            // 
            // Txt79
            // 
            this.Txt79.Page = this.Page2;
            this.Txt79.Parent = this.PageHeader2;
            // 
            // Txt80
            // 
            this.Txt80.Page = this.Page2;
            this.Txt80.Parent = this.PageHeader2;
            // 
            // Txt81
            // 
            this.Txt81.Page = this.Page2;
            this.Txt81.Parent = this.PageHeader2;
            // 
            // Txt82
            // 
            this.Txt82.Page = this.Page2;
            this.Txt82.Parent = this.PageHeader2;
            // 
            // Txt83
            // 
            this.Txt83.Page = this.Page2;
            this.Txt83.Parent = this.PageHeader2;
            // 
            // Txt84
            // 
            this.Txt84.Page = this.Page2;
            this.Txt84.Parent = this.PageHeader2;
            // 
            // Txt85
            // 
            this.Txt85.Page = this.Page2;
            this.Txt85.Parent = this.PageHeader2;
            // 
            // Txt86
            // 
            this.Txt86.Page = this.Page2;
            // Page2's header run is numbered without gaps from Txt73 to Txt113. Inserting a box
            // mid-run means renumbering or accepting a suffix out of sequence, and the list below
            // has to match either way.
            this.Txt86.Parent = this.PageHeader2;
            // 
            // Txt87
            // 
            this.Txt87.Page = this.Page2;
            this.Txt87.Parent = this.PageHeader2;
            // 
            // Txt88
            // 
            this.Txt88.Page = this.Page2;
            this.Txt88.Parent = this.PageHeader2;
            // 
            // Txt89
            // 
            this.Txt89.Page = this.Page2;
            this.Txt89.Parent = this.PageHeader2;
            // 
            // Txt90
            // 
            this.Txt90.Page = this.Page2;
            this.Txt90.Parent = this.PageHeader2;
            // 
            // Txt91
            // 
            this.Txt91.Page = this.Page2;
            this.Txt91.Parent = this.PageHeader2;
            // 
            // Txt92
            // 
            this.Txt92.Page = this.Page2;
            this.Txt92.Parent = this.PageHeader2;
            // 
            // Txt93
            // 
            this.Txt93.Page = this.Page2;
            this.Txt93.Parent = this.PageHeader2;
            // 
            // Txt94
            // 
            this.Txt94.Page = this.Page2;
            this.Txt94.Parent = this.PageHeader2;
            // 
            // Txt95
            // 
            this.Txt95.Page = this.Page2;
            this.Txt95.Parent = this.PageHeader2;
            // 
            // Txt96
            // 
            this.Txt96.Page = this.Page2;
            this.Txt96.Parent = this.PageHeader2;
            // 
            // Txt97
            // 
            this.Txt97.Page = this.Page2;
            this.Txt97.Parent = this.PageHeader2;
            // 
            // Txt98
            // 
            this.Txt98.Page = this.Page2;
            this.Txt98.Parent = this.PageHeader2;
            // 
            // Txt99
            // 
            this.Txt99.Page = this.Page2;
            this.Txt99.Parent = this.PageHeader2;
            // 
            // Txt100
            // 
            this.Txt100.Page = this.Page2;
            this.Txt100.Parent = this.PageHeader2;
            // 
            // Txt101
            // 
            this.Txt101.Page = this.Page2;
            this.Txt101.Parent = this.PageHeader2;
            // 
            // Txt102
            // 
            this.Txt102.Page = this.Page2;
            this.Txt102.Parent = this.PageHeader2;
            // 
            // Txt103
            // 
            this.Txt103.Page = this.Page2;
            this.Txt103.Parent = this.PageHeader2;
            // 
            // Txt104
            // 
            this.Txt104.Page = this.Page2;
            this.Txt104.Parent = this.PageHeader2;
            // 
            // Txt105
            // 
            this.Txt105.Page = this.Page2;
            this.Txt105.Parent = this.PageHeader2;
            // 
            // Txt106
            // 
            this.Txt106.Page = this.Page2;
            this.Txt106.Parent = this.PageHeader2;
            // 
            // Txt107
            // 
            this.Txt107.Page = this.Page2;
            this.Txt107.Parent = this.PageHeader2;
            // 
            // Txt108
            // 
            this.Txt108.Page = this.Page2;
            this.Txt108.Parent = this.PageHeader2;
            // 
            // Txt109
            // 
            this.Txt109.Page = this.Page2;
            this.Txt109.Parent = this.PageHeader2;
            // 
            // Txt110
            // 
            this.Txt110.Page = this.Page2;
            this.Txt110.Parent = this.PageHeader2;
            // 
            // Txt111
            // 
            this.Txt111.Page = this.Page2;
            this.Txt111.Parent = this.PageHeader2;
            // 
            // Txt112
            // 
            this.Txt112.Page = this.Page2;
            this.Txt112.Parent = this.PageHeader2;
            // 
            // Txt113
            // 
            this.Txt113.Page = this.Page2;
            // Txt113 is the last header box of Page2 and the last entry of PageHeader2's list
            // below.
            this.Txt113.Parent = this.PageHeader2;
            // 
            // Data2
            // 
            this.Data2.Page = this.Page2;
            // Data2 is Page2's row band and, like Data1, a direct child of its page. Its 26
            // children, Txt114 to Txt139, repeat per record of the band's source.
            this.Data2.Parent = this.Page2;
            // 
            // Txt114
            // 
            this.Txt114.Page = this.Page2;
            // Data2 cells use Page2 for Page and Data2 for Parent. A cell copied from Data1 keeps
            // its Page1 and Data1 references until both lines are changed.
            this.Txt114.Parent = this.Data2;
            // 
            // Txt115
            // 
            this.Txt115.Page = this.Page2;
            this.Txt115.Parent = this.Data2;
            // 
            // Txt116
            // 
            this.Txt116.Page = this.Page2;
            this.Txt116.Parent = this.Data2;
            // 
            // Txt117
            // 
            this.Txt117.Page = this.Page2;
            this.Txt117.Parent = this.Data2;
            // 
            // Txt118
            // 
            this.Txt118.Page = this.Page2;
            this.Txt118.Parent = this.Data2;
            // 
            // Txt119
            // 
            this.Txt119.Page = this.Page2;
            this.Txt119.Parent = this.Data2;
            // 
            // Txt120
            // 
            this.Txt120.Page = this.Page2;
            this.Txt120.Parent = this.Data2;
            // 
            // Txt121
            // 
            this.Txt121.Page = this.Page2;
            this.Txt121.Parent = this.Data2;
            // 
            // Txt122
            // 
            this.Txt122.Page = this.Page2;
            this.Txt122.Parent = this.Data2;
            // 
            // Txt123
            // 
            this.Txt123.Page = this.Page2;
            this.Txt123.Parent = this.Data2;
            // 
            // Txt124
            // 
            this.Txt124.Page = this.Page2;
            this.Txt124.Parent = this.Data2;
            // 
            // Txt125
            // 
            this.Txt125.Page = this.Page2;
            this.Txt125.Parent = this.Data2;
            // 
            // Txt126
            // 
            this.Txt126.Page = this.Page2;
            // Txt126 sits in the middle of the Data2 run. Each cell in this run has the same
            // two-line shape, and the run must stay aligned with Data2's list.
            this.Txt126.Parent = this.Data2;
            // 
            // Txt127
            // 
            this.Txt127.Page = this.Page2;
            this.Txt127.Parent = this.Data2;
            // 
            // Txt128
            // 
            this.Txt128.Page = this.Page2;
            this.Txt128.Parent = this.Data2;
            // 
            // Txt129
            // 
            this.Txt129.Page = this.Page2;
            this.Txt129.Parent = this.Data2;
            // 
            // Txt130
            // 
            this.Txt130.Page = this.Page2;
            this.Txt130.Parent = this.Data2;
            // 
            // Txt131
            // 
            this.Txt131.Page = this.Page2;
            this.Txt131.Parent = this.Data2;
            // 
            // Txt132
            // 
            this.Txt132.Page = this.Page2;
            this.Txt132.Parent = this.Data2;
            // 
            // Txt133
            // 
            this.Txt133.Page = this.Page2;
            this.Txt133.Parent = this.Data2;
            // 
            // Txt134
            // 
            this.Txt134.Page = this.Page2;
            this.Txt134.Parent = this.Data2;
            // 
            // Txt135
            // 
            this.Txt135.Page = this.Page2;
            this.Txt135.Parent = this.Data2;
            // 
            // Txt136
            // 
            this.Txt136.Page = this.Page2;
            this.Txt136.Parent = this.Data2;
            // 
            // Txt137
            // 
            this.Txt137.Page = this.Page2;
            this.Txt137.Parent = this.Data2;
            // 
            // Txt138
            // 
            this.Txt138.Page = this.Page2;
            this.Txt138.Parent = this.Data2;
            // 
            // Txt139
            // 
            this.Txt139.Page = this.Page2;
            // Txt139 ends the back-reference pass. From here on, only event wiring, containment
            // lists, pages and the data dictionary are touched.
            this.Txt139.Parent = this.Data2;
            // Subscribes CheckEndRenderRuntimes__EndRender to the report's EndRender event, which
            // Stimulsoft raises once rendering finishes. The += adds one subscription each time
            // this method runs, and nothing here removes it.
            this.EndRender += new System.EventHandler(this.CheckEndRenderRuntimes__EndRender);
            // 
            // ReportTitle1
            // 
            this.ReportTitle1.Components.Clear();
            // Clearing first makes the list exactly these three boxes, even if it already held
            // entries. AddRange keeps array order, so Txt1, Txt2 and Txt3 are stored in that
            // sequence.
            this.ReportTitle1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt1,
            this.Txt2,
            this.Txt3});
            // 
            // PageFooter1
            // 
            this.PageFooter1.Components.Clear();
            // The footer takes Txt68 and Txt69, whose numbers fall between Page1's data cells
            // (Txt44 to Txt67) and Page2's title boxes (Txt70 onward).
            this.PageFooter1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt68,
            this.Txt69});
            // 
            // PageHeader1
            // 
            this.PageHeader1.Components.Clear();
            // Holds 40 entries, Txt4 through Txt43, which is wider than the Txt23 to Txt43 run
            // whose Parent this method sets. A box with PageHeader1 as Parent but absent from this
            // list is not among the band's Components.
            this.PageHeader1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt4,
            this.Txt5,
            this.Txt6,
            this.Txt7,
            this.Txt8,
            this.Txt9,
            this.Txt10,
            this.Txt11,
            this.Txt12,
            this.Txt13,
            this.Txt14,
            this.Txt15,
            this.Txt16,
            this.Txt17,
            this.Txt18,
            this.Txt19,
            this.Txt20,
            this.Txt21,
            this.Txt22,
            this.Txt23,
            this.Txt24,
            this.Txt25,
            this.Txt26,
            this.Txt27,
            this.Txt28,
            this.Txt29,
            this.Txt30,
            this.Txt31,
            this.Txt32,
            this.Txt33,
            this.Txt34,
            this.Txt35,
            this.Txt36,
            this.Txt37,
            this.Txt38,
            this.Txt39,
            this.Txt40,
            this.Txt41,
            this.Txt42,
            this.Txt43});
            // 
            // Data1
            // 
            this.Data1.Components.Clear();
            // Matches the Txt44 to Txt67 run above exactly, 24 cells. A cell whose Parent is Data1
            // but which is missing here would not be in the band's Components.
            this.Data1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt44,
            this.Txt45,
            this.Txt46,
            this.Txt47,
            this.Txt48,
            this.Txt49,
            this.Txt50,
            this.Txt51,
            this.Txt52,
            this.Txt53,
            this.Txt54,
            this.Txt55,
            this.Txt56,
            this.Txt57,
            this.Txt58,
            this.Txt59,
            this.Txt60,
            this.Txt61,
            this.Txt62,
            this.Txt63,
            this.Txt64,
            this.Txt65,
            this.Txt66,
            this.Txt67});
            // 
            // Page1
            // 
            this.Page1.Components.Clear();
            // Page1's four bands are listed only after their own contents are filled. The footer
            // sits second, before the header and the data band, and Page2 uses the same sequence
            // below, which keeps the two pages parallel.
            this.Page1.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.ReportTitle1,
            this.PageFooter1,
            this.PageHeader1,
            this.Data1});
            // 
            // ReportTitle2
            // 
            this.ReportTitle2.Components.Clear();
            // Mirrors ReportTitle1, with Txt70 to Txt72 in place of Txt1 to Txt3.
            this.ReportTitle2.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt70,
            this.Txt71,
            this.Txt72});
            // 
            // PageFooter2
            // 
            this.PageFooter2.Components.Clear();
            // PageFooter2's two boxes, Txt140 and Txt141, are the highest-numbered components of
            // the report.
            this.PageFooter2.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt140,
            this.Txt141});
            // 
            // PageHeader2
            // 
            this.PageHeader2.Components.Clear();
            // Holds 41 header boxes, Txt73 to Txt113, the same span whose Parent was set to
            // PageHeader2 above.
            this.PageHeader2.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt73,
            this.Txt74,
            this.Txt75,
            this.Txt76,
            this.Txt77,
            this.Txt78,
            this.Txt79,
            this.Txt80,
            this.Txt81,
            this.Txt82,
            this.Txt83,
            this.Txt84,
            this.Txt85,
            this.Txt86,
            this.Txt87,
            this.Txt88,
            this.Txt89,
            this.Txt90,
            this.Txt91,
            this.Txt92,
            this.Txt93,
            this.Txt94,
            this.Txt95,
            this.Txt96,
            this.Txt97,
            this.Txt98,
            this.Txt99,
            this.Txt100,
            this.Txt101,
            this.Txt102,
            this.Txt103,
            this.Txt104,
            this.Txt105,
            this.Txt106,
            this.Txt107,
            this.Txt108,
            this.Txt109,
            this.Txt110,
            this.Txt111,
            this.Txt112,
            this.Txt113});
            // 
            // Data2
            // 
            this.Data2.Components.Clear();
            // Holds 26 row cells, Txt114 to Txt139, the same span parented to Data2 above.
            this.Data2.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.Txt114,
            this.Txt115,
            this.Txt116,
            this.Txt117,
            this.Txt118,
            this.Txt119,
            this.Txt120,
            this.Txt121,
            this.Txt122,
            this.Txt123,
            this.Txt124,
            this.Txt125,
            this.Txt126,
            this.Txt127,
            this.Txt128,
            this.Txt129,
            this.Txt130,
            this.Txt131,
            this.Txt132,
            this.Txt133,
            this.Txt134,
            this.Txt135,
            this.Txt136,
            this.Txt137,
            this.Txt138,
            this.Txt139});
            // 
            // Page2
            // 
            this.Page2.Components.Clear();
            // Uses the same four-band layout and order as Page1's list.
            this.Page2.Components.AddRange(new Stimulsoft.Report.Components.StiComponent[] {
            this.ReportTitle2,
            this.PageFooter2,
            this.PageHeader2,
            this.Data2});
            // 
            // Pages
            // 
            this.Pages.Clear();
            // Pages is cleared and refilled with Page1 then Page2, so Page1's content renders
            // before Page2's. A page left off this list would not render, even with its bands
            // fully wired.
            this.Pages.AddRange(new Stimulsoft.Report.Components.StiPage[] {
            this.Page1,
            this.Page2});
            // 
            // sheet
            // 
            this.sheet.Columns.AddRange(new Stimulsoft.Report.Dictionary.StiDataColumn[] {
            new Stimulsoft.Report.Dictionary.StiDataColumn("Sn", "Sn", "Sn", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("EeNo", "EeNo", "EeNo", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("EmpStatus", "EmpStatus", "EmpStatus", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("EmpName", "EmpName", "EmpName", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("Designation", "Designation", "Designation", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("Department", "Department", "Department", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("WorkLocation", "WorkLocation", "WorkLocation", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("LineLabel", "LineLabel", "LineLabel", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D1", "D1", "D1", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D2", "D2", "D2", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D3", "D3", "D3", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D4", "D4", "D4", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D5", "D5", "D5", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D6", "D6", "D6", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D7", "D7", "D7", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D8", "D8", "D8", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D9", "D9", "D9", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D10", "D10", "D10", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D11", "D11", "D11", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D12", "D12", "D12", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D13", "D13", "D13", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D14", "D14", "D14", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D15", "D15", "D15", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D16", "D16", "D16", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D17", "D17", "D17", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D18", "D18", "D18", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D19", "D19", "D19", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D20", "D20", "D20", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D21", "D21", "D21", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D22", "D22", "D22", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D23", "D23", "D23", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D24", "D24", "D24", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D25", "D25", "D25", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D26", "D26", "D26", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D27", "D27", "D27", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D28", "D28", "D28", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D29", "D29", "D29", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D30", "D30", "D30", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("D31", "D31", "D31", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("NormalDayOt", "NormalDayOt", "NormalDayOt", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("HolidayFridayOt", "HolidayFridayOt", "HolidayFridayOt", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("AbsentDays", "AbsentDays", "AbsentDays", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("SickDays", "SickDays", "SickDays", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("VacEmergDays", "VacEmergDays", "VacEmergDays", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("TotalWorkDays", "TotalWorkDays", "TotalWorkDays", typeof(System.String), null),
            new Stimulsoft.Report.Dictionary.StiDataColumn("Remarks", "Remarks", "Remarks", typeof(System.String), null)});
            // Registers sheet in the report dictionary after its columns are added. It has 46
            // columns: 8 fields from Sn to LineLabel, D1 to D31, then NormalDayOt through
            // TotalWorkDays, and Remarks. Every column is typed System.String, with the three name
            // arguments equal and null last, so values arrive as text and expressions that add
            // them must convert them first. DataSources.Add runs without a prior Clear, unlike the
            // component lists.
            this.DataSources.Add(this.sheet);
        }
    }
}
