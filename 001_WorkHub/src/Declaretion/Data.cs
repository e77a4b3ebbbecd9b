/*
 * Builds typed lists of display data from two shared sources: a static DataTable and the static
 * arrays on App. InitReportTable must run once to define the table's 37 columns before rows are
 * added: a code, a name, day columns D1 to D31 and four totals. Each Data constructor call then
 * copies the table's rows into EmployeesItem objects. It then walks App's parallel arrays index by
 * index to fill the customer, dataings, lasts and signature lists. The nested classes are plain
 * holders whose constructor arguments map in order onto get/set properties, which callers can read
 * or replace afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Work_Hub.Declaretion
{
    /// <summary>
    /// Each instance takes a snapshot of shared state when it is built, because every list is
    /// filled once in the constructor and nowhere else here. Rows added to _reportData, or entries
    /// added to App's arrays, later on show up only in Data objects created after that.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Static and public, so one table is shared by every Data instance and by any code that
        /// adds rows to it. It has no columns until InitReportTable runs, and the Data constructor
        /// only reads it.
        /// </summary>
        public static DataTable _reportData = new DataTable("Employees");

        /// <summary>
        /// Defines the columns in a fixed order: EmpCode at index 0, EmpName at 1, D1 to D31 at 2
        /// through 32, then PresentCount 33, AbsentCount 34, LateCount 35 and TotalHours 36. Call
        /// it once, before any rows are added. A second call would add EmpCode again, and
        /// DataColumnCollection.Add throws DuplicateNameException for a repeated column name.
        /// </summary>
        public static void InitReportTable()
        {
            // Both identity columns are typed string, so whatever text a row supplies is kept as
            // is and reaches EmployeesItem through ToString without reformatting.
            _reportData.Columns.Add("EmpCode", typeof(string));
            _reportData.Columns.Add("EmpName", typeof(string));

            // i runs from 1 to 31 inclusive, producing the names D1 through D31. The Data
            // constructor looks up each of these exact names, so renaming one here makes that
            // lookup throw ArgumentException as soon as the table has rows.
            for (int i = 1; i <= 31; i++)
            {
                // Day cells are strings, so each day can hold any text, and the constructor copies
                // it unchanged into the matching D property.
                _reportData.Columns.Add($"D{i}", typeof(string));
            }

            // Unlike the day cells, the totals are typed. Counts are int and TotalHours is
            // decimal, so values assigned to them must convert to those types when the row is
            // filled. The Data constructor later turns them back into strings.
            _reportData.Columns.Add("PresentCount", typeof(int));
            _reportData.Columns.Add("AbsentCount", typeof(int));
            _reportData.Columns.Add("LateCount", typeof(int));
            // A decimal column keeps fractional hours such as 7.5 exactly, with no binary
            // rounding.
            _reportData.Columns.Add("TotalHours", typeof(decimal));
        }


        /// <summary>
        /// Each list starts empty rather than null, so a freshly built Data never hands out a null
        /// list unless a caller assigns null through one of the setters.
        /// </summary>
        List<CustomersItem> customersItems = new List<CustomersItem>();
        List<dataings1> dataing1 = new List<dataings1>();
        List<dataings2> dataing2 = new List<dataings2>();
        List<dataings3> dataing3 = new List<dataings3>();
        List<dataings4> dataing4 = new List<dataings4>();
        List<dataings5> dataing5 = new List<dataings5>();
        List<dataings6> dataing6 = new List<dataings6>();
        List<lastsItem> lastsItems = new List<lastsItem>();
        List<signatureItem> signatureItems = new List<signatureItem>();
        /// <summary>
        /// The constructor adds nothing to newItems, so newing is empty until a caller adds to it
        /// or assigns another list.
        /// </summary>
        List<newItem> newItems = new List<newItem>();
        /// <summary>
        /// employeesItems is the only list filled from the DataTable; every other filled list comes
        /// from App's static arrays.
        /// </summary>
        List<EmployeesItem> employeesItems = new List<EmployeesItem>();

        /// <summary>
        /// The setter stores the caller's list reference and does not copy it, so later changes the
        /// caller makes to that list are visible through this property.
        /// </summary>
        public List<CustomersItem> Customers
        {
            get { return customersItems; }
            set { this.customersItems = value; }
        }
        /// <summary>
        /// The six dataings properties wrap the four-string lists. The constructor fills their
        /// backing fields directly instead of going through these getters, which reaches the same
        /// list objects.
        /// </summary>
        public List<dataings1> dataings1_1
        {
            get { return dataing1; }
            set { this.dataing1 = value; }
        }
        public List<dataings2> dataings2_1
        {
            get { return dataing2; }
            set { this.dataing2 = value; }
        }
        public List<dataings3> dataings3_1
        {
            get { return dataing3; }
            set { this.dataing3 = value; }
        }
        public List<dataings4> dataings4_1
        {
            get { return dataing4; }
            set { this.dataing4 = value; }
        }
        public List<dataings5> dataings5_1
        {
            get { return dataing5; }
            set { this.dataing5 = value; }
        }
        public List<dataings6> dataings6_1
        {
            get { return dataing6; }
            set { this.dataing6 = value; }
        }
        /// <summary>
        /// The constructor adds through this getter. Field initializers run before the constructor
        /// body, so the items land in the fresh list created at the field declaration.
        /// </summary>
        public List<lastsItem> lasts
        {
            get { return lastsItems; }
            set { this.lastsItems = value; }
        }
        /// <summary>
        /// Filled through this getter only for indexes where building the item did not throw, so
        /// its count can be lower than App.datasignature1.Length.
        /// </summary>
        public List<signatureItem> signature
        {
            get { return signatureItems; }
            set { this.signatureItems = value; }
        }
        /// <summary>
        /// Exposes newItems, which this class never fills itself.
        /// </summary>
        public List<newItem> newing
        {
            get { return newItems; }
            set { this.newItems = value; }
        }
        /// <summary>
        /// Receives one item per _reportData row, in the table's row order, during construction.
        /// </summary>
        public List<EmployeesItem> Employees
        {
            get { return employeesItems; }
            set { this.employeesItems = value; }
        }


        /// <summary>
        /// Fills the lists in a fixed order: Employees from the shared table first, then Customers,
        /// the six dataings lists, lasts and signature from App's arrays. Only the signature step
        /// catches exceptions. An exception in any earlier step leaves the constructor, so no Data
        /// object is produced and the later lists are never built.
        /// </summary>
        public Data()
        {
            // One counter serves every array loop below. Each loop resets it to 0, so nothing
            // carries over from one loop to the next.
            int i = 0;
            // Skips the copy when the table has no rows, as it does before any rows have been
            // added. The null test covers a caller assigning null to the public static field.
            if (_reportData != null && _reportData.Rows.Count > 0)
            {
                // Each row becomes one EmployeesItem, and every cell is read by column name, so
                // the rows must follow the schema InitReportTable builds. Typed cells are turned
                // into text with ToString using the current culture. For example, an int 12
                // becomes "12", and a decimal 7.5 becomes "7.5" or "7,5" depending on that
                // culture.
                foreach (DataRow row in _reportData.Rows)
                {
                    // Arguments follow EmployeesItem's constructor order exactly: code, name, D1
                    // to D31, then present, absent, late and total hours. Moving one of them
                    // shifts that value into a different property, and the compiler cannot catch
                    // it because every parameter is a string.
                    Employees.Add(new EmployeesItem(
                        row["EmpCode"]?.ToString() ?? "",
                        row["EmpName"]?.ToString() ?? "",

                        // Days 1-31
                        row["D1"]?.ToString() ?? "",
                        row["D2"]?.ToString() ?? "",
                        row["D3"]?.ToString() ?? "",
                        row["D4"]?.ToString() ?? "",
                        row["D5"]?.ToString() ?? "",
                        row["D6"]?.ToString() ?? "",
                        row["D7"]?.ToString() ?? "",
                        row["D8"]?.ToString() ?? "",
                        row["D9"]?.ToString() ?? "",
                        row["D10"]?.ToString() ?? "",
                        row["D11"]?.ToString() ?? "",
                        row["D12"]?.ToString() ?? "",
                        row["D13"]?.ToString() ?? "",
                        row["D14"]?.ToString() ?? "",
                        row["D15"]?.ToString() ?? "",
                        row["D16"]?.ToString() ?? "",
                        row["D17"]?.ToString() ?? "",
                        row["D18"]?.ToString() ?? "",
                        row["D19"]?.ToString() ?? "",
                        row["D20"]?.ToString() ?? "",
                        row["D21"]?.ToString() ?? "",
                        row["D22"]?.ToString() ?? "",
                        row["D23"]?.ToString() ?? "",
                        row["D24"]?.ToString() ?? "",
                        row["D25"]?.ToString() ?? "",
                        row["D26"]?.ToString() ?? "",
                        row["D27"]?.ToString() ?? "",
                        row["D28"]?.ToString() ?? "",
                        row["D29"]?.ToString() ?? "",
                        row["D30"]?.ToString() ?? "",
                        row["D31"]?.ToString() ?? "",

                        row["PresentCount"]?.ToString() ?? "0",
                        row["AbsentCount"]?.ToString() ?? "0",
                        row["LateCount"]?.ToString() ?? "0",
                        row["TotalHours"]?.ToString() ?? "0"
                    ));
                }
            }
            // App.data1 alone sets how many customers are built. App.data2 through App.data26 and
            // both color arrays are read at the same index i, so each must be at least as long as
            // App.data1. Otherwise IndexOutOfRangeException escapes the constructor.
            for (i = 0; i <= App.data1.Length - 1; i++)
            {
                // The 26 strings are passed by position, and CustomersItem has no d2. So App.data1
                // lands in d1, App.data2 in d3, and in general App.dataN lands in d(N+1), ending
                // with App.data26 in d27. Each color is rebuilt with Color.FromArgb from the
                // entry's A, R, G and B cast to int; for example, A 255, R 0, G 128, B 0 gives an
                // opaque green. FromArgb throws ArgumentException for any component outside 0 to
                // 255.
                Customers.Add(new CustomersItem(
                       App.data1[i], App.data2[i], App.data3[i], App.data4[i],
                       App.data5[i], App.data6[i], App.data7[i], App.data8[i],
                       App.data9[i], App.data10[i], App.data11[i], App.data12[i],
                       App.data13[i], App.data14[i], App.data15[i], App.data16[i],
                       App.data17[i], App.data18[i], App.data19[i], App.data20[i],
                       App.data21[i], App.data22[i], App.data23[i], App.data24[i],
                       App.data25[i], App.data26[i],
                          System.Drawing.Color.FromArgb(
                             (int)App.data_back_color[i].A,
                             (int)App.data_back_color[i].R,
                             (int)App.data_back_color[i].G,
                             (int)App.data_back_color[i].B),

                          System.Drawing.Color.FromArgb(
                             (int)App.data_Fore_color[i].A,
                             (int)App.data_Fore_color[i].R,
                             (int)App.data_Fore_color[i].G,
                             (int)App.data_Fore_color[i].B)));
            }

            // Every dataings loop follows the same pattern. The _1 array sets the count, and the
            // _2, _3 and _4 arrays at the same index supply d2 to d4. A shorter companion array
            // throws IndexOutOfRangeException out of the constructor and stops the remaining lists
            // from being built.
            for (i = 0; i <= App.dataing1_1.Length - 1; i++)
            {
                dataing1.Add(new dataings1(App.dataing1_1[i], App.dataing1_2[i], App.dataing1_3[i], App.dataing1_4[i]));
            }
            // Same four-array pattern, bounded by App.dataing2_1.Length alone; a zero-length
            // App.dataing2_1 leaves dataings2_1 empty without touching the other three arrays.
            for (i = 0; i <= App.dataing2_1.Length - 1; i++)
            {
                dataing2.Add(new dataings2(App.dataing2_1[i], App.dataing2_2[i], App.dataing2_3[i], App.dataing2_4[i]));
            }
            for (i = 0; i <= App.dataing3_1.Length - 1; i++)
            {
                dataing3.Add(new dataings3(App.dataing3_1[i], App.dataing3_2[i], App.dataing3_3[i], App.dataing3_4[i]));
            }
            for (i = 0; i <= App.dataing4_1.Length - 1; i++)
            {
                dataing4.Add(new dataings4(App.dataing4_1[i], App.dataing4_2[i], App.dataing4_3[i], App.dataing4_4[i]));
            }
            for (i = 0; i <= App.dataing5_1.Length - 1; i++)
            {
                dataing5.Add(new dataings5(App.dataing5_1[i], App.dataing5_2[i], App.dataing5_3[i], App.dataing5_4[i]));
            }
            for (i = 0; i <= App.dataing6_1.Length - 1; i++)
            {
                dataing6.Add(new dataings6(App.dataing6_1[i], App.dataing6_2[i], App.dataing6_3[i], App.dataing6_4[i]));
            }
            // Fourteen parallel arrays feed each lastsItem, with App.datalastN going to dN. The
            // count comes from App.datalast1 only, and nothing is caught here, so a short array
            // ends construction with an exception.
            for (i = 0; i <= App.datalast1.Length - 1; i++)
            {
                lasts.Add(new lastsItem(App.datalast1[i], App.datalast2[i], App.datalast3[i], App.datalast4[i], App.datalast5[i], App.datalast6[i], App.datalast7[i], App.datalast8[i], App.datalast9[i], App.datalast10[i], App.datalast11[i], App.datalast12[i], App.datalast13[i], App.datalast14[i]));
            }
            // Unlike the loops above, this loop wraps each item in its own try block. An index
            // where any of the fourteen arrays has no entry is skipped, and the loop moves on. For
            // example, a length-5 datasignature1 and a length-3 datasignature9, with the other
            // arrays long enough, yields 3 signature items.
            for (i = 0; i <= App.datasignature1.Length - 1; i++)
            {
                try { signature.Add(new signatureItem(App.datasignature1[i], App.datasignature2[i], App.datasignature3[i], App.datasignature4[i], App.datasignature5[i], App.datasignature6[i], App.datasignature7[i], App.datasignature8[i], App.datasignature9[i], App.datasignature10[i], App.datasignature11[i], App.datasignature12[i], App.datasignature13[i], App.datasignature14[i]));
                } catch (Exception ex) { }
            }
        }
        /// <summary>
        /// Holds one customer entry: 26 strings named d1 and d3 to d27, with no d2, plus background
        /// and foreground colors. Every member is a plain get/set pair over its field.
        /// </summary>
        public class CustomersItem
        {
            string m_d1;
            string m_d3;
            string m_d4;
            string m_d5;
            string m_d6;
            string m_d7;
            string m_d8;
            string m_d9;
            string m_d10;
            string m_d11;
            string m_d12;
            string m_d13;
            string m_d14;
            string m_d15;
            string m_d16;
            string m_d17;
            string m_d18;
            string m_d19;
            string m_d20;
            string m_d21;
            string m_d22;
            string m_d23;
            string m_d24;
            string m_d25;
            string m_d26;
            string m_d27;
            /// <summary>
            /// Color is a struct, so these fields hold values; changing a color later means
            /// assigning a new Color through the property.
            /// </summary>
            System.Drawing.Color m_back_color;
            System.Drawing.Color m_fore_color;
            /// <summary>
            /// Holds the first constructor argument, which the Data constructor takes from
            /// App.data1.
            /// </summary>
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            /// <summary>
            /// Holds the second constructor argument. In the Data constructor that is App.data2,
            /// and from here on each dN holds App.data(N-1).
            /// </summary>
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public string d5
            {
                get { return m_d5; }
                set { this.m_d5 = value; }
            }
            public string d6
            {
                get { return m_d6; }
                set { this.m_d6 = value; }
            }
            public string d7
            {
                get { return m_d7; }
                set { this.m_d7 = value; }
            }
            public string d8
            {
                get { return m_d8; }
                set { this.m_d8 = value; }
            }
            public string d9
            {
                get { return m_d9; }
                set { this.m_d9 = value; }
            }
            public string d10
            {
                get { return m_d10; }
                set { this.m_d10 = value; }
            }
            public string d11
            {
                get { return m_d11; }
                set { this.m_d11 = value; }
            }
            public string d12
            {
                get { return m_d12; }
                set { this.m_d12 = value; }
            }
            public string d13
            {
                get { return m_d13; }
                set { this.m_d13 = value; }
            }
            public string d14
            {
                get { return m_d14; }
                set { this.m_d14 = value; }
            }
            public string d15
            {
                get { return m_d15; }
                set { this.m_d15 = value; }
            }
            public string d16
            {
                get { return m_d16; }
                set { this.m_d16 = value; }
            }
            public string d17
            {
                get { return m_d17; }
                set { this.m_d17 = value; }
            }
            public string d18
            {
                get { return m_d18; }
                set { this.m_d18 = value; }
            }
            public string d19
            {
                get { return m_d19; }
                set { this.m_d19 = value; }
            }
            public string d20
            {
                get { return m_d20; }
                set { this.m_d20 = value; }
            }
            public string d21
            {
                get { return m_d21; }
                set { this.m_d21 = value; }
            }
            public string d22
            {
                get { return m_d22; }
                set { this.m_d22 = value; }
            }
            public string d23
            {
                get { return m_d23; }
                set { this.m_d23 = value; }
            }
            public string d24
            {
                get { return m_d24; }
                set { this.m_d24 = value; }
            }
            public string d25
            {
                get { return m_d25; }
                set { this.m_d25 = value; }
            }
            public string d26
            {
                get { return m_d26; }
                set { this.m_d26 = value; }
            }
            /// <summary>
            /// Last of the string members; filled from App.data26 by the Data constructor.
            /// </summary>
            public string d27
            {
                get { return m_d27; }
                set { this.m_d27 = value; }
            }
            /// <summary>
            /// Returns the color stored at construction, either the FromArgb result or Pink from
            /// the fallback, unless a caller has set it since.
            /// </summary>
            public System.Drawing.Color back_color
            {
                get { return m_back_color; }
                set { this.m_back_color = value; }
            }
            public System.Drawing.Color fore_color
            {
                get { return m_fore_color; }
                set { this.m_fore_color = value; }
            }
            /// <summary>
            /// Parameters map one-to-one onto fields of the same name. Callers must pass them in
            /// the order d1, d3, d4 … d27 with no d2 slot, then background and foreground colors.
            /// </summary>
            public CustomersItem(string d1, string d3, string d4, string d5, string d6, string d7, string d8, string d9, string d10, string d11, string d12, string d13, string d14, string d15, string d16, string d17, string d18, string d19, string d20, string d21, string d22, string d23, string d24, string d25, string d26, string d27, System.Drawing.Color back_color, System.Drawing.Color fore_color)
            {
                this.m_d1 = d1;
                this.m_d3 = d3;
                this.m_d4 = d4;
                this.m_d5 = d5;
                this.m_d6 = d6;
                this.m_d7 = d7;
                this.m_d8 = d8;
                this.m_d9 = d9;
                this.m_d10 = d10;
                this.m_d11 = d11;
                this.m_d12 = d12;
                this.m_d13 = d13;
                this.m_d14 = d14;
                this.m_d15 = d15;
                this.m_d16 = d16;
                this.m_d17 = d17;
                this.m_d18 = d18;
                this.m_d19 = d19;
                this.m_d20 = d20;
                this.m_d21 = d21;
                this.m_d22 = d22;
                this.m_d23 = d23;
                this.m_d24 = d24;
                this.m_d25 = d25;
                this.m_d26 = d26;
                this.m_d27 = d27;
                // If either color assignment throws, both colors are set to Pink so the item is
                // still built. The foreground is stored through the fore_color property setter
                // rather than the field, and that setter writes the same field.
                try {
                    this.m_back_color = back_color;
                    this.fore_color = fore_color;
                } catch (Exception as_back) {
                    this.m_back_color = System.Drawing.Color.Pink;
                    this.fore_color = System.Drawing.Color.Pink;}
            }
        }
        /// <summary>
        /// Four-string holder. The Data constructor builds one from App.dataing1_1 to
        /// App.dataing1_4 at a single index, keeping d1 to d4 in argument order.
        /// </summary>
        public class dataings1
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            /// <summary>
            /// Stores the four arguments unchanged, null included; there is no validation.
            /// </summary>
            public dataings1(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Same members as dataings1, filled from the App.dataing2 arrays. It is still a separate
        /// type, so a List&lt;dataings2&gt; cannot hold dataings1 items even though the shapes
        /// match.
        /// </summary>
        public class dataings2
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public dataings2(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Third four-string holder, built from App.dataing3_1 to App.dataing3_4 in that order.
        /// </summary>
        public class dataings3
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public dataings3(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Fourth four-string holder, built from App.dataing4_1 to App.dataing4_4 in that order.
        /// </summary>
        public class dataings4
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public dataings4(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Fifth four-string holder, built from App.dataing5_1 to App.dataing5_4 in that order.
        /// </summary>
        public class dataings5
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public dataings5(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Sixth four-string holder, built from App.dataing6_1 to App.dataing6_4 in that order.
        /// </summary>
        public class dataings6
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public dataings6(string d1, string d2, string d3, string d4)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
            }
        }
        /// <summary>
        /// Fourteen-string holder filled from App.datalast1 to App.datalast14, with argument N
        /// stored in dN.
        /// </summary>
        public class lastsItem
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            string m_d5;
            string m_d6;
            string m_d7;
            string m_d8;
            string m_d9;
            string m_d10;
            string m_d11;
            string m_d12;
            string m_d13;
            string m_d14;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public string d5
            {
                get { return m_d5; }
                set { this.m_d5 = value; }
            }
            public string d6
            {
                get { return m_d6; }
                set { this.m_d6 = value; }
            }
            public string d7
            {
                get { return m_d7; }
                set { this.m_d7 = value; }
            }
            public string d8
            {
                get { return m_d8; }
                set { this.m_d8 = value; }
            }
            public string d9
            {
                get { return m_d9; }
                set { this.m_d9 = value; }
            }
            public string d10
            {
                get { return m_d10; }
                set { this.m_d10 = value; }
            }
            public string d11
            {
                get { return m_d11; }
                set { this.m_d11 = value; }
            }
            public string d12
            {
                get { return m_d12; }
                set { this.m_d12 = value; }
            }
            public string d13
            {
                get { return m_d13; }
                set { this.m_d13 = value; }
            }
            public string d14
            {
                get { return m_d14; }
                set { this.m_d14 = value; }
            }
            /// <summary>
            /// Assigns each argument to the field with the same number; swapping two arguments at a
            /// call site would go unnoticed because all of them are strings.
            /// </summary>
            public lastsItem(string d1, string d2, string d3, string d4, string d5, string d6, string d7, string d8, string d9, string d10, string d11, string d12, string d13, string d14)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
                this.m_d5 = d5;
                this.m_d6 = d6;
                this.m_d7 = d7;
                this.m_d8 = d8;
                this.m_d9 = d9;
                this.m_d10 = d10;
                this.m_d11 = d11;
                this.m_d12 = d12;
                this.m_d13 = d13;
                this.m_d14 = d14;
            }
        }
        /// <summary>
        /// Same fourteen-string shape as lastsItem, filled from the App.datasignature arrays. An
        /// item exists only for an index where reading all fourteen arrays succeeded.
        /// </summary>
        public class signatureItem
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            string m_d5;
            string m_d6;
            string m_d7;
            string m_d8;
            string m_d9;
            string m_d10;
            string m_d11;
            string m_d12;
            string m_d13;
            string m_d14;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public string d5
            {
                get { return m_d5; }
                set { this.m_d5 = value; }
            }
            public string d6
            {
                get { return m_d6; }
                set { this.m_d6 = value; }
            }
            public string d7
            {
                get { return m_d7; }
                set { this.m_d7 = value; }
            }
            public string d8
            {
                get { return m_d8; }
                set { this.m_d8 = value; }
            }
            public string d9
            {
                get { return m_d9; }
                set { this.m_d9 = value; }
            }
            public string d10
            {
                get { return m_d10; }
                set { this.m_d10 = value; }
            }
            public string d11
            {
                get { return m_d11; }
                set { this.m_d11 = value; }
            }
            public string d12
            {
                get { return m_d12; }
                set { this.m_d12 = value; }
            }
            public string d13
            {
                get { return m_d13; }
                set { this.m_d13 = value; }
            }
            public string d14
            {
                get { return m_d14; }
                set { this.m_d14 = value; }
            }
            public signatureItem(string d1, string d2, string d3, string d4, string d5, string d6, string d7, string d8, string d9, string d10, string d11, string d12, string d13, string d14)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
                this.m_d5 = d5;
                this.m_d6 = d6;
                this.m_d7 = d7;
                this.m_d8 = d8;
                this.m_d9 = d9;
                this.m_d10 = d10;
                this.m_d11 = d11;
                this.m_d12 = d12;
                this.m_d13 = d13;
                this.m_d14 = d14;
            }
        }
        /// <summary>
        /// Same fourteen-string shape again; the Data constructor creates none of these.
        /// </summary>
        public class newItem
        {
            string m_d1;
            string m_d2;
            string m_d3;
            string m_d4;
            string m_d5;
            string m_d6;
            string m_d7;
            string m_d8;
            string m_d9;
            string m_d10;
            string m_d11;
            string m_d12;
            string m_d13;
            string m_d14;
            public string d1
            {
                get { return m_d1; }
                set { this.m_d1 = value; }
            }
            public string d2
            {
                get { return m_d2; }
                set { this.m_d2 = value; }
            }
            public string d3
            {
                get { return m_d3; }
                set { this.m_d3 = value; }
            }
            public string d4
            {
                get { return m_d4; }
                set { this.m_d4 = value; }
            }
            public string d5
            {
                get { return m_d5; }
                set { this.m_d5 = value; }
            }
            public string d6
            {
                get { return m_d6; }
                set { this.m_d6 = value; }
            }
            public string d7
            {
                get { return m_d7; }
                set { this.m_d7 = value; }
            }
            public string d8
            {
                get { return m_d8; }
                set { this.m_d8 = value; }
            }
            public string d9
            {
                get { return m_d9; }
                set { this.m_d9 = value; }
            }
            public string d10
            {
                get { return m_d10; }
                set { this.m_d10 = value; }
            }
            public string d11
            {
                get { return m_d11; }
                set { this.m_d11 = value; }
            }
            public string d12
            {
                get { return m_d12; }
                set { this.m_d12 = value; }
            }
            public string d13
            {
                get { return m_d13; }
                set { this.m_d13 = value; }
            }
            public string d14
            {
                get { return m_d14; }
                set { this.m_d14 = value; }
            }
            public newItem(string d1, string d2, string d3, string d4, string d5, string d6, string d7, string d8, string d9, string d10, string d11, string d12, string d13, string d14)
            {
                this.m_d1 = d1;
                this.m_d2 = d2;
                this.m_d3 = d3;
                this.m_d4 = d4;
                this.m_d5 = d5;
                this.m_d6 = d6;
                this.m_d7 = d7;
                this.m_d8 = d8;
                this.m_d9 = d9;
                this.m_d10 = d10;
                this.m_d11 = d11;
                this.m_d12 = d12;
                this.m_d13 = d13;
                this.m_d14 = d14;
            }
        }
        /// <summary>
        /// Holds one _reportData row as text: code, name, 31 day cells and four totals. The totals
        /// are strings here even though the table types them as int and decimal, so any arithmetic
        /// on them needs parsing first.
        /// </summary>
        public class EmployeesItem
        {
            string m_EmpCode;
            string m_EmpName;
            string m_D1;
            string m_D2;
            string m_D3;
            string m_D4;
            string m_D5;
            string m_D6;
            string m_D7;
            string m_D8;
            string m_D9;
            string m_D10;
            string m_D11;
            string m_D12;
            string m_D13;
            string m_D14;
            string m_D15;
            string m_D16;
            string m_D17;
            string m_D18;
            string m_D19;
            string m_D20;
            string m_D21;
            string m_D22;
            string m_D23;
            string m_D24;
            string m_D25;
            string m_D26;
            string m_D27;
            string m_D28;
            string m_D29;
            string m_D30;
            string m_D31;
            /// <summary>
            /// The four totals arrive from the int and decimal columns through ToString in the Data
            /// constructor.
            /// </summary>
            string m_PresentCount;
            string m_AbsentCount;
            string m_LateCount;
            string m_TotalHours;
            /// <summary>
            /// Never null when built by the Data constructor, because a null cell or a null
            /// ToString result falls back to an empty string there.
            /// </summary>
            public string EmpCode
            {
                get { return m_EmpCode; }
                set { m_EmpCode = value; }
            }
            public string EmpName
            {
                get { return m_EmpName; }
                set { m_EmpName = value; }
            }
            /// <summary>
            /// D1 to D31 each hold the text of the table column with the same name, in day order.
            /// </summary>
            public string D1
            {
                get { return m_D1; }
                set { m_D1 = value; }
            }
            public string D2
            {
                get { return m_D2; }
                set { m_D2 = value; }
            }
            public string D3
            {
                get { return m_D3; }
                set { m_D3 = value; }
            }
            public string D4
            {
                get { return m_D4; }
                set { m_D4 = value; }
            }
            public string D5
            {
                get { return m_D5; }
                set { m_D5 = value; }
            }
            public string D6
            {
                get { return m_D6; }
                set { m_D6 = value; }
            }
            public string D7
            {
                get { return m_D7; }
                set { m_D7 = value; }
            }
            public string D8
            {
                get { return m_D8; }
                set { m_D8 = value; }
            }
            public string D9
            {
                get { return m_D9; }
                set { m_D9 = value; }
            }
            public string D10
            {
                get { return m_D10; }
                set { m_D10 = value; }
            }
            public string D11
            {
                get { return m_D11; }
                set { m_D11 = value; }
            }
            public string D12
            {
                get { return m_D12; }
                set { m_D12 = value; }
            }
            public string D13
            {
                get { return m_D13; }
                set { m_D13 = value; }
            }
            public string D14
            {
                get { return m_D14; }
                set { m_D14 = value; }
            }
            public string D15
            {
                get { return m_D15; }
                set { m_D15 = value; }
            }
            public string D16
            {
                get { return m_D16; }
                set { m_D16 = value; }
            }
            public string D17
            {
                get { return m_D17; }
                set { m_D17 = value; }
            }
            public string D18
            {
                get { return m_D18; }
                set { m_D18 = value; }
            }
            public string D19
            {
                get { return m_D19; }
                set { m_D19 = value; }
            }
            public string D20
            {
                get { return m_D20; }
                set { m_D20 = value; }
            }
            public string D21
            {
                get { return m_D21; }
                set { m_D21 = value; }
            }
            public string D22
            {
                get { return m_D22; }
                set { m_D22 = value; }
            }
            public string D23
            {
                get { return m_D23; }
                set { m_D23 = value; }
            }
            public string D24
            {
                get { return m_D24; }
                set { m_D24 = value; }
            }
            public string D25
            {
                get { return m_D25; }
                set { m_D25 = value; }
            }
            public string D26
            {
                get { return m_D26; }
                set { m_D26 = value; }
            }
            public string D27
            {
                get { return m_D27; }
                set { m_D27 = value; }
            }
            public string D28
            {
                get { return m_D28; }
                set { m_D28 = value; }
            }
            public string D29
            {
                get { return m_D29; }
                set { m_D29 = value; }
            }
            public string D30
            {
                get { return m_D30; }
                set { m_D30 = value; }
            }
            public string D31
            {
                get { return m_D31; }
                set { m_D31 = value; }
            }
            /// <summary>
            /// Holds the PresentCount cell as text; an int 20 in the table arrives as "20".
            /// </summary>
            public string PresentCount
            {
                get { return m_PresentCount; }
                set { m_PresentCount = value; }
            }
            public string AbsentCount
            {
                get { return m_AbsentCount; }
                set { m_AbsentCount = value; }
            }
            public string LateCount
            {
                get { return m_LateCount; }
                set { m_LateCount = value; }
            }
            /// <summary>
            /// Decimal total as text; its decimal separator follows the culture that was current
            /// when the Data constructor ran.
            /// </summary>
            public string TotalHours
            {
                get { return m_TotalHours; }
                set { m_TotalHours = value; }
            }
            /// <summary>
            /// Takes 37 strings in the same order as the table's columns, so the argument at
            /// position k matches table column index k. For example, d1 is position 2, d31 is
            /// position 32 and totalHours is position 36.
            /// </summary>
            public EmployeesItem(
                string empCode, string empName,
                string d1, string d2, string d3, string d4, string d5, string d6, string d7, string d8, string d9, string d10,
                string d11, string d12, string d13, string d14, string d15, string d16, string d17, string d18, string d19, string d20,
                string d21, string d22, string d23, string d24, string d25, string d26, string d27, string d28, string d29, string d30, string d31,
                string presentCount, string absentCount, string lateCount, string totalHours)
            {
                m_EmpCode = empCode;
                m_EmpName = empName;
                // Day fields are assigned five per line in day order; the last of these lines
                // carries six to reach D31.
                m_D1 = d1; m_D2 = d2; m_D3 = d3; m_D4 = d4; m_D5 = d5;
                m_D6 = d6; m_D7 = d7; m_D8 = d8; m_D9 = d9; m_D10 = d10;
                m_D11 = d11; m_D12 = d12; m_D13 = d13; m_D14 = d14; m_D15 = d15;
                m_D16 = d16; m_D17 = d17; m_D18 = d18; m_D19 = d19; m_D20 = d20;
                m_D21 = d21; m_D22 = d22; m_D23 = d23; m_D24 = d24; m_D25 = d25;
                m_D26 = d26; m_D27 = d27; m_D28 = d28; m_D29 = d29; m_D30 = d30; m_D31 = d31;
                // Totals are stored as given, with no parsing or range check, so a non-numeric
                // string is kept as is.
                m_PresentCount = presentCount;
                m_AbsentCount = absentCount;
                m_LateCount = lateCount;
                m_TotalHours = totalHours;
            }
        }
    }
}
