/*
 * Describes to the Stimulsoft report engine the shape of the data the attendance calendar report
 * binds to: a parent business object named Data that holds one child business object named
 * Employees. The parent's constructor creates the child, registers the child's thirty-seven string
 * columns and attaches it to itself, so creating one AttCalendarDataBusinessObject builds the
 * whole hierarchy. Each Employees property reads the current value of the column with the same
 * name through the business object's indexer, converts it to string and returns it, giving report
 * expressions typed access to each row. The column names in the registration list and the keys
 * used in the getters must stay identical.
 */
#region StiReport Designer generated code - do not modify
#pragma warning disable
namespace Observer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Drawing2D;
    using System.Xml.Serialization;
    using Stimulsoft.Report;
    using Stimulsoft.Report.Table;
    using Stimulsoft.Report.Components;

    /// <summary>
    /// Summary description for AttendanceCalendarrep.
    /// </summary>
    public partial class AttendanceCalendarrep : Stimulsoft.Report.StiReport
    {
        /// <summary>
        /// Root business object nested inside the report class. Its constructor adds no columns of
        /// its own, so it serves only as the container through which the Employees columns are
        /// reached.
        /// </summary>
        public class AttCalendarDataBusinessObject : Stimulsoft.Report.Dictionary.StiBusinessObject
        {
            /// <summary>
            /// Passes the base constructor an empty first argument, the text Data for the next two,
            /// and a fixed key string. Employees below follows the same pattern with its own name
            /// and key.
            /// </summary>
            public AttCalendarDataBusinessObject() : 
                    base("", "Data", "Data", "att_data_bo_guid")
            {
                // The child is created first because the next two steps use it. Its Columns
                // collection is filled, and then the child itself is added to this object's
                // BusinessObjects.
                Employees = new AttCalendarDataBusinessObject.EmployeesBusinessObject();
                // Registers 37 columns in one call: EmpCode, EmpName, D1 through D31, then
                // PresentCount, AbsentCount, LateCount and TotalHours. Each entry repeats the
                // column text three times, and every column is typed string, so even the counts
                // and hour totals reach the report as text. An expression that sums them or
                // compares them as numbers has to convert them first, because ordinal string
                // comparison puts "10" before "9".
                Employees.Columns.AddRange(new Stimulsoft.Report.Dictionary.StiDataColumn[] {
                            new Stimulsoft.Report.Dictionary.StiDataColumn("EmpCode", "EmpCode", "EmpCode", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("EmpName", "EmpName", "EmpName", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D1", "D1", "D1", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D2", "D2", "D2", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D3", "D3", "D3", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D4", "D4", "D4", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D5", "D5", "D5", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D6", "D6", "D6", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D7", "D7", "D7", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D8", "D8", "D8", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D9", "D9", "D9", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D10", "D10", "D10", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D11", "D11", "D11", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D12", "D12", "D12", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D13", "D13", "D13", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D14", "D14", "D14", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D15", "D15", "D15", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D16", "D16", "D16", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D17", "D17", "D17", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D18", "D18", "D18", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D19", "D19", "D19", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D20", "D20", "D20", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D21", "D21", "D21", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D22", "D22", "D22", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D23", "D23", "D23", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D24", "D24", "D24", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D25", "D25", "D25", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D26", "D26", "D26", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D27", "D27", "D27", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D28", "D28", "D28", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D29", "D29", "D29", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D30", "D30", "D30", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("D31", "D31", "D31", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("PresentCount", "PresentCount", "PresentCount", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("AbsentCount", "AbsentCount", "AbsentCount", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("LateCount", "LateCount", "LateCount", typeof(string)),
                            new Stimulsoft.Report.Dictionary.StiDataColumn("TotalHours", "TotalHours", "TotalHours", typeof(string))});
                // Without this line, the child is referenced only by the Employees field below. It
                // would not be part of this object's BusinessObjects collection.
                this.BusinessObjects.Add(Employees);
            }
            
            /// <summary>
            /// Public field holding the same instance that the constructor added to
            /// BusinessObjects, giving typed access to the child without looking it up in the
            /// collection. The collection keeps its own reference, so assigning a new object to
            /// this field leaves the registered child unchanged.
            /// </summary>
            public AttCalendarDataBusinessObject.EmployeesBusinessObject Employees;
            /// <summary>
            /// Business object whose current row supplies the values read by the properties below.
            /// It declares no columns itself and relies on the parent constructor to register them,
            /// so code that creates one directly must add matching columns itself.
            /// </summary>
            public class EmployeesBusinessObject : Stimulsoft.Report.Dictionary.StiBusinessObject
            {
                /// <summary>
                /// Same base-constructor pattern as the parent, with Employees as the name and
                /// alias and a key string distinct from the parent's.
                /// </summary>
                public EmployeesBusinessObject() : 
                        base("", "Employees", "Employees", "att_employees_bo_guid")
                {
                }
                
                /// <summary>
                /// Virtual and getter-only, so the value is never written through this property. It
                /// is only read from the row, and a subclass may override how it is read.
                /// </summary>
                public virtual string EmpCode
                {
                    get
                    {
                        // Reads the EmpCode value of the current row through the indexer and asks
                        // ChangeType to convert it to string, with the third argument set to true.
                        // The result then goes through Convert.ToString, which turns a null object
                        // into an empty string, so this getter yields an empty string rather than
                        // null when the converted value is null. Every other getter repeats this
                        // path with its own key.
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["EmpCode"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Uses the same read path as EmpCode. The key text must match the column
                /// registered in the constructor, so renaming means changing both places.
                /// </summary>
                public virtual string EmpName
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["EmpName"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// First of the 31 day slots D1 to D31. Each is a separate property whose getter
                /// differs only in its key, so a day is addressed by property name and there is no
                /// indexed lookup by day number.
                /// </summary>
                public virtual string D1
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D1"], typeof(string), true));
                    }
                }
                
                public virtual string D2
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D2"], typeof(string), true));
                    }
                }
                
                public virtual string D3
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D3"], typeof(string), true));
                    }
                }
                
                public virtual string D4
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D4"], typeof(string), true));
                    }
                }
                
                public virtual string D5
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D5"], typeof(string), true));
                    }
                }
                
                public virtual string D6
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D6"], typeof(string), true));
                    }
                }
                
                public virtual string D7
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D7"], typeof(string), true));
                    }
                }
                
                public virtual string D8
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D8"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Like every day slot, D9 returns text as stored, for example a status code or
                /// blank. Nothing here checks or maps the value.
                /// </summary>
                public virtual string D9
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D9"], typeof(string), true));
                    }
                }
                
                public virtual string D10
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D10"], typeof(string), true));
                    }
                }
                
                public virtual string D11
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D11"], typeof(string), true));
                    }
                }
                
                public virtual string D12
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D12"], typeof(string), true));
                    }
                }
                
                public virtual string D13
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D13"], typeof(string), true));
                    }
                }
                
                public virtual string D14
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D14"], typeof(string), true));
                    }
                }
                
                public virtual string D15
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D15"], typeof(string), true));
                    }
                }
                
                public virtual string D16
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D16"], typeof(string), true));
                    }
                }
                
                public virtual string D17
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D17"], typeof(string), true));
                    }
                }
                
                public virtual string D18
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D18"], typeof(string), true));
                    }
                }
                
                public virtual string D19
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D19"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Day properties are independent of one another. Reading D20 does not touch any
                /// other column, and an empty value in one slot does not affect the others.
                /// </summary>
                public virtual string D20
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D20"], typeof(string), true));
                    }
                }
                
                public virtual string D21
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D21"], typeof(string), true));
                    }
                }
                
                public virtual string D22
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D22"], typeof(string), true));
                    }
                }
                
                public virtual string D23
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D23"], typeof(string), true));
                    }
                }
                
                public virtual string D24
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D24"], typeof(string), true));
                    }
                }
                
                public virtual string D25
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D25"], typeof(string), true));
                    }
                }
                
                public virtual string D26
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D26"], typeof(string), true));
                    }
                }
                
                public virtual string D27
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D27"], typeof(string), true));
                    }
                }
                
                public virtual string D28
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D28"], typeof(string), true));
                    }
                }
                
                public virtual string D29
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D29"], typeof(string), true));
                    }
                }
                
                public virtual string D30
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D30"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Closes the day range. Each of D1 to D31 has a matching column in the constructor
                /// list, checked one by one, so adding or removing a slot means editing both the
                /// list and the properties.
                /// </summary>
                public virtual string D31
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["D31"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// The count arrives as a string like every other column, and the getter does no
                /// parsing. A stored 12 comes back as the text "12", and any arithmetic on it in
                /// the report needs a conversion first.
                /// </summary>
                public virtual string PresentCount
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["PresentCount"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Same handling as PresentCount. The getter neither checks that the value is
                /// numeric nor relates it to the day slots, so any agreement between the count and
                /// D1 to D31 depends on the data source.
                /// </summary>
                public virtual string AbsentCount
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["AbsentCount"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Read the same way as the other counts. A null value comes back as an empty
                /// string, not "0", so an expression that parses it should handle the empty case.
                /// </summary>
                public virtual string LateCount
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["LateCount"], typeof(string), true));
                    }
                }
                
                /// <summary>
                /// Returned exactly as the string conversion renders it. Nothing here rounds or
                /// reformats the hours, so decimal places and separators are whatever ChangeType
                /// and Convert.ToString produce for the stored value.
                /// </summary>
                public virtual string TotalHours
                {
                    get
                    {
                        return System.Convert.ToString(Stimulsoft.Report.StiReport.ChangeType(this["TotalHours"], typeof(string), true));
                    }
                }
            }
        }
    }
}
#pragma warning restore
#endregion
