/*
 * Gives the report's expressions a typed view of a data source registered as "sheet". A nested
 * class derives from the Stimulsoft table data source and exposes each column as a read-only
 * string property. Every getter follows one path: it reads the named column of the row the source
 * currently points at through the base indexer, passes that value to ChangeType with string as the
 * target, and casts the result. The class keeps no state of its own. Row position and values come
 * from the base data source, so a getter yields a row's value only while the report engine has the
 * source positioned on that row.
 */
#region StiReport Designer generated code - do not modify
#pragma warning disable CS1591

using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Stimulsoft.Report.Dialogs;
using Stimulsoft.Report.Chart;
using Stimulsoft.Report.Chart.Geoms;

namespace Reports
{
    /// <summary>
    /// Summary description for StiReport.
    /// </summary>
    public partial class AttendanceSheetA4rep : Stimulsoft.Report.StiReport
    {
        /// <summary>
        /// Each property name matches a column key string exactly. Renaming a property leaves the
        /// lookup unchanged, while editing the string inside a getter changes which column is read.
        /// The two must therefore be edited together to stay aligned with the data the report is
        /// given.
        /// </summary>
        public class sheetDataSource : Stimulsoft.Report.Dictionary.StiDataTableSource
        {
            /// <summary>
            /// The base constructor receives "sheet" in three positions and a fixed key string.
            /// These arguments identify the source to the report dictionary and its expressions, so
            /// changing them detaches the source from anything that refers to it by that name.
            /// </summary>
            public sheetDataSource() : 
                    base("sheet", "sheet", "sheet", "d128e6513a0c4c3486bcf8a47ed8a274")
            {
            }
            
            /// <summary>
            /// Declared virtual, like every column property here, so a derived class can override
            /// how a value is produced without changing callers. The public properties carry no XML
            /// documentation, which is why warning CS1591 is disabled before the namespace and
            /// restored after it.
            /// </summary>
            public virtual string Sn
            {
                get
                {
                    // The key passed to the indexer is the literal text "Sn", not the property
                    // name. The third ChangeType argument is true here and in every other getter
                    // of the class.
                    return ((string)(ChangeType(this["Sn"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// EeNo, EmpStatus, EmpName and the descriptive fields after them repeat the Sn pattern
            /// exactly, differing only in the column key they pass to the indexer.
            /// </summary>
            public virtual string EeNo
            {
                get
                {
                    return ((string)(ChangeType(this["EeNo"], typeof(string), true)));
                }
            }
            
            public virtual string EmpStatus
            {
                get
                {
                    return ((string)(ChangeType(this["EmpStatus"], typeof(string), true)));
                }
            }
            
            public virtual string EmpName
            {
                get
                {
                    return ((string)(ChangeType(this["EmpName"], typeof(string), true)));
                }
            }
            
            public virtual string Designation
            {
                get
                {
                    return ((string)(ChangeType(this["Designation"], typeof(string), true)));
                }
            }
            
            public virtual string Department
            {
                get
                {
                    return ((string)(ChangeType(this["Department"], typeof(string), true)));
                }
            }
            
            public virtual string WorkLocation
            {
                get
                {
                    return ((string)(ChangeType(this["WorkLocation"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// LineLabel is still part of the per-row descriptive block and is read the same way,
            /// as text, with no formatting applied by this class.
            /// </summary>
            public virtual string LineLabel
            {
                get
                {
                    return ((string)(ChangeType(this["LineLabel"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// D1 starts a run of thirty-one properties, D1 through D31, each reading the column
            /// whose text equals its own name. The run has no gaps, so a report layout can bind to
            /// any of them by name.
            /// </summary>
            public virtual string D1
            {
                get
                {
                    // The number inside the key string is part of the column name itself and
                    // nothing computes it. Another column in this run would need another
                    // hand-written property with its own literal key.
                    return ((string)(ChangeType(this["D1"], typeof(string), true)));
                }
            }
            
            public virtual string D2
            {
                get
                {
                    return ((string)(ChangeType(this["D2"], typeof(string), true)));
                }
            }
            
            public virtual string D3
            {
                get
                {
                    return ((string)(ChangeType(this["D3"], typeof(string), true)));
                }
            }
            
            public virtual string D4
            {
                get
                {
                    return ((string)(ChangeType(this["D4"], typeof(string), true)));
                }
            }
            
            public virtual string D5
            {
                get
                {
                    return ((string)(ChangeType(this["D5"], typeof(string), true)));
                }
            }
            
            public virtual string D6
            {
                get
                {
                    return ((string)(ChangeType(this["D6"], typeof(string), true)));
                }
            }
            
            public virtual string D7
            {
                get
                {
                    return ((string)(ChangeType(this["D7"], typeof(string), true)));
                }
            }
            
            public virtual string D8
            {
                get
                {
                    return ((string)(ChangeType(this["D8"], typeof(string), true)));
                }
            }
            
            public virtual string D9
            {
                get
                {
                    return ((string)(ChangeType(this["D9"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// From D10 onward the keys have two digits, as in "D10". The lookup is a plain text
            /// match, so "D10" and "D010" would name different columns.
            /// </summary>
            public virtual string D10
            {
                get
                {
                    return ((string)(ChangeType(this["D10"], typeof(string), true)));
                }
            }
            
            public virtual string D11
            {
                get
                {
                    return ((string)(ChangeType(this["D11"], typeof(string), true)));
                }
            }
            
            public virtual string D12
            {
                get
                {
                    return ((string)(ChangeType(this["D12"], typeof(string), true)));
                }
            }
            
            public virtual string D13
            {
                get
                {
                    return ((string)(ChangeType(this["D13"], typeof(string), true)));
                }
            }
            
            public virtual string D14
            {
                get
                {
                    return ((string)(ChangeType(this["D14"], typeof(string), true)));
                }
            }
            
            public virtual string D15
            {
                get
                {
                    return ((string)(ChangeType(this["D15"], typeof(string), true)));
                }
            }
            
            public virtual string D16
            {
                get
                {
                    return ((string)(ChangeType(this["D16"], typeof(string), true)));
                }
            }
            
            public virtual string D17
            {
                get
                {
                    return ((string)(ChangeType(this["D17"], typeof(string), true)));
                }
            }
            
            public virtual string D18
            {
                get
                {
                    return ((string)(ChangeType(this["D18"], typeof(string), true)));
                }
            }
            
            public virtual string D19
            {
                get
                {
                    return ((string)(ChangeType(this["D19"], typeof(string), true)));
                }
            }
            
            public virtual string D20
            {
                get
                {
                    return ((string)(ChangeType(this["D20"], typeof(string), true)));
                }
            }
            
            public virtual string D21
            {
                get
                {
                    return ((string)(ChangeType(this["D21"], typeof(string), true)));
                }
            }
            
            public virtual string D22
            {
                get
                {
                    return ((string)(ChangeType(this["D22"], typeof(string), true)));
                }
            }
            
            public virtual string D23
            {
                get
                {
                    return ((string)(ChangeType(this["D23"], typeof(string), true)));
                }
            }
            
            public virtual string D24
            {
                get
                {
                    return ((string)(ChangeType(this["D24"], typeof(string), true)));
                }
            }
            
            public virtual string D25
            {
                get
                {
                    return ((string)(ChangeType(this["D25"], typeof(string), true)));
                }
            }
            
            public virtual string D26
            {
                get
                {
                    return ((string)(ChangeType(this["D26"], typeof(string), true)));
                }
            }
            
            public virtual string D27
            {
                get
                {
                    return ((string)(ChangeType(this["D27"], typeof(string), true)));
                }
            }
            
            public virtual string D28
            {
                get
                {
                    return ((string)(ChangeType(this["D28"], typeof(string), true)));
                }
            }
            
            public virtual string D29
            {
                get
                {
                    return ((string)(ChangeType(this["D29"], typeof(string), true)));
                }
            }
            
            public virtual string D30
            {
                get
                {
                    return ((string)(ChangeType(this["D30"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// D31 closes the run. Like the others it returns text, so any arithmetic over these
            /// values in report expressions must parse them first.
            /// </summary>
            public virtual string D31
            {
                get
                {
                    return ((string)(ChangeType(this["D31"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// NormalDayOt and HolidayFridayOt are exposed as strings, not numbers. A report that
            /// sums or compares them has to convert the text itself, because this class performs no
            /// numeric conversion.
            /// </summary>
            public virtual string NormalDayOt
            {
                get
                {
                    return ((string)(ChangeType(this["NormalDayOt"], typeof(string), true)));
                }
            }
            
            public virtual string HolidayFridayOt
            {
                get
                {
                    return ((string)(ChangeType(this["HolidayFridayOt"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// AbsentDays, SickDays and VacEmergDays follow the same string pattern. The class does
            /// not check that they are counts or that they agree with the D1 to D31 columns; it
            /// only passes through what each column holds.
            /// </summary>
            public virtual string AbsentDays
            {
                get
                {
                    return ((string)(ChangeType(this["AbsentDays"], typeof(string), true)));
                }
            }
            
            public virtual string SickDays
            {
                get
                {
                    return ((string)(ChangeType(this["SickDays"], typeof(string), true)));
                }
            }
            
            public virtual string VacEmergDays
            {
                get
                {
                    return ((string)(ChangeType(this["VacEmergDays"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// TotalWorkDays is read from its own column rather than derived from the other
            /// properties. This value and the individual columns can therefore differ whenever the
            /// supplied data disagrees.
            /// </summary>
            public virtual string TotalWorkDays
            {
                get
                {
                    return ((string)(ChangeType(this["TotalWorkDays"], typeof(string), true)));
                }
            }
            
            /// <summary>
            /// Remarks is the last column property and, like the rest, offers only a getter. Report
            /// code cannot write back into the sheet source through this class.
            /// </summary>
            public virtual string Remarks
            {
                get
                {
                    // As in every other getter, the result of ChangeType is cast directly to
                    // string, and the property returns whatever that conversion yields for the
                    // current row's Remarks column.
                    return ((string)(ChangeType(this["Remarks"], typeof(string), true)));
                }
            }
        }
    }
}
#pragma warning restore CS1591

#endregion StiReport Designer generated code - do not modify
