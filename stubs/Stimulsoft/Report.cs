// Stand-in for Stimulsoft Reports (Stimulsoft.Report): not the real library, which no registry serves.
// StiReport keeps the pages, data sources and business objects that the project's report classes set up;
// Render() evaluates the GetValue events of the texts page by page (it lays out and draws nothing);
// Print and Show render and return, and ExportDocument writes the rendered texts, one a line.
// Render binds the data registered by name (RegData, RegBusinessObject) to the dictionary's data sources
// and business objects, repeats each data band once per row, and puts copies on RenderedPages.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Stimulsoft.Report.BarCodes;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Engine;
using Stimulsoft.Report.Events;
using Stimulsoft.Report.Print;

namespace Stimulsoft.Report
{
    public enum StiExportFormat { Pdf, Excel2007, Word2007 }

    public enum StiReportLanguageType { CSharp, VB }

    public enum StiReportUnitType { Centimeters, Inches, Millimeters, HundredthsOfInch }

    public class StiStyle { }

    public class StiPagesCollection : List<StiPage> { }

    public class StiReport
    {
        private readonly Dictionary<string, object> _businessObjects = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> _data = new(StringComparer.OrdinalIgnoreCase);

        public StiPagesCollection Pages { get; } = new StiPagesCollection();
        public StiPagesCollection RenderedPages { get; } = new StiPagesCollection();
        public StiDictionary Dictionary { get; } = new StiDictionary();
        public StiDataCollection DataSources => Dictionary.DataSources;
        public StiPrinterSettings PrinterSettings { get; set; } = new StiPrinterSettings();
        public StiEngineVersion EngineVersion { get; set; } = StiEngineVersion.EngineV2;
        public StiReportUnitType ReportUnit { get; set; } = StiReportUnitType.Centimeters;
        public StiReportLanguageType ScriptLanguage { get; set; } = StiReportLanguageType.CSharp;
        public string ReportName { get; set; } = "";
        public string ReportAlias { get; set; } = "";
        public bool NeedsCompiling { get; set; }
        public string[] ReferencedAssemblies { get; set; } = Array.Empty<string>();

        public int PageNumber { get; private set; }
        public int TotalPageCount { get; private set; }
        public string PageNofM => string.Format(CultureInfo.InvariantCulture, "Page {0} of {1}", PageNumber, TotalPageCount);

        public event EventHandler EndRender;

        /// <summary>Registers an object whose members the report's business objects read by name.</summary>
        public void RegBusinessObject(string category, string name, object value)
        {
            // The category argument is ignored in this stub and only the name is kept, while
            // Stimulsoft files registered business objects under their category.
            _businessObjects[name] = value;
        }

        /// <summary>Registers the rows (a DataTable or a list) of the data source with this name.</summary>
        public void RegData(string name, object data)
        {
            _data[name] = data;
        }

        /// <summary>Evaluates every text of every page into copies on RenderedPages; a data band is
        /// repeated once per row of its data source or business object.</summary>
        public void Render()
        {
            BindData();
            RenderedPages.Clear();
            // This stub produces exactly one rendered page per template page, so the total is the
            // template count; Stimulsoft's Render can spread a template page over several rendered
            // pages when bands overflow it.
            TotalPageCount = Pages.Count;
            var printed = new List<(StiSimpleText text, StiSimpleText copy, int page)>();
            for (int i = 0; i < Pages.Count; i++)
            {
                PageNumber = i + 1;
                var page = (StiPage)Pages[i].CloneForRender();
                RenderInto(Pages[i], page, printed);
                RenderedPages.Add(page);
            }
            EndRender?.Invoke(this, EventArgs.Empty);
            foreach (var (text, copy, page) in printed)
            {
                if (text.EndValue == null) continue;
                PageNumber = page;
                copy.Text = text.EndValue(copy);
            }
        }

        private void BindData()
        {
            foreach (var source in DataSources)
                if (_data.TryGetValue(source.Name, out var data)) { source.Data = data; source.Position = 0; }
            foreach (var businessObject in Dictionary.BusinessObjects)
                if (_businessObjects.TryGetValue(businessObject.Name, out var value)) Bind(businessObject, value);
        }

        private static void Bind(StiBusinessObject businessObject, object value)
        {
            businessObject.BusinessObjectValue = value;
            businessObject.Position = 0;
            foreach (var child in businessObject.BusinessObjects)
                Bind(child, StiMemberReader.Read(StiMemberReader.Current(value, 0), child.Name));
        }

        private static StiBusinessObject FindBusinessObject(IEnumerable<StiBusinessObject> businessObjects, string key)
        {
            foreach (var businessObject in businessObjects)
            {
                if (businessObject.Key == key) return businessObject;
                var inner = FindBusinessObject(businessObject.BusinessObjects, key);
                if (inner != null) return inner;
            }
            return null;
        }

        private void RenderInto(StiContainer template, StiContainer target, List<(StiSimpleText, StiSimpleText, int)> printed)
        {
            foreach (var component in template.Components)
            {
                if (component is not StiDataBand band)
                {
                    RenderComponent(component, target, printed);
                    continue;
                }
                var source = DataSources.FirstOrDefault(d => string.Equals(d.Name, band.DataSourceName, StringComparison.OrdinalIgnoreCase));
                var businessObject = string.IsNullOrEmpty(band.BusinessObjectGuid) ? null : FindBusinessObject(Dictionary.BusinessObjects, band.BusinessObjectGuid);
                if (source != null)
                    for (source.Position = 0; source.Position < source.Count; source.Position++) RenderComponent(band, target, printed);
                else if (businessObject != null)
                    for (businessObject.Position = 0; businessObject.Position < businessObject.Count; businessObject.Position++) RenderComponent(band, target, printed);
                else
                    RenderComponent(band, target, printed);
            }
        }

        private void RenderComponent(StiComponent component, StiContainer target, List<(StiSimpleText, StiSimpleText, int)> printed)
        {
            if (component is StiSimpleText text)
            {
                var e = new StiGetValueEventArgs { Value = text.Text };
                text.InvokeGetValue(e);
                var copy = (StiSimpleText)text.CloneForRender();
                copy.Text = e.Value;
                if (e.StoreToPrinted) printed.Add((text, copy, PageNumber));
                target.Components.Add(copy);
            }
            else if (component is StiContainer container)
            {
                var copy = (StiContainer)container.CloneForRender();
                RenderInto(container, copy, printed);
                target.Components.Add(copy);
            }
            else
            {
                target.Components.Add(component.CloneForRender());
            }
        }

        /// <summary>
        /// Empty in this stub, while Stimulsoft redraws the viewer that shows the report.
        /// </summary>
        public void InvokeRefreshViewer() { }

        public void Print() => Print(PrinterSettings.ShowDialog);

        /// <summary>Renders the report if it is not rendered yet; no printer is behind the stand-in.</summary>
        public void Print(bool showPrintDialog) { if (RenderedPages.Count == 0) Render(); }

        /// <summary>Renders the report if it is not rendered yet; no viewer is behind the stand-in.</summary>
        public void Show() { if (RenderedPages.Count == 0) Render(); }

        /// <summary>Writes the texts of the rendered pages to fileName, page by page, one component a line (in any format).</summary>
        public void ExportDocument(StiExportFormat format, string fileName)
        {
            if (RenderedPages.Count == 0) Render();
            System.IO.File.WriteAllLines(fileName, RenderedPages.SelectMany(Texts));
        }

        private static IEnumerable<string> Texts(StiContainer container) => container.Components.SelectMany(c =>
            c is StiContainer inner ? Texts(inner) : c is StiSimpleText text ? new[] { text.Text } : Array.Empty<string>());

        public string ToString(object sender, object value, bool allowExcelCheck) =>
            value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);

        public static object ChangeType(object value, Type conversionType, bool convertNulls)
        {
            if (value == null || value is DBNull)
            {
                if (!convertNulls) return null;
                if (conversionType == typeof(string)) return "";
                return conversionType.IsValueType ? Activator.CreateInstance(conversionType) : null;
            }
            if (conversionType.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(conversionType) ?? conversionType;
            return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }
    }
}

namespace Stimulsoft.Report.Engine
{
    public enum StiEngineVersion { EngineV1, EngineV2 }
}

namespace Stimulsoft.Report.Events
{
    public class StiGetValueEventArgs : EventArgs
    {
        public string Value { get; set; }
        public bool StoreToPrinted { get; set; }
    }

    public delegate void StiGetValueEventHandler(object sender, StiGetValueEventArgs e);
}

namespace Stimulsoft.Report.Print
{
    public class StiPrinterSettings
    {
        public string PrinterName { get; set; } = "";
        public bool ShowDialog { get; set; } = true;
    }
}

namespace Stimulsoft.Report.Export { internal static class NamespaceMarker { } }
namespace Stimulsoft.Report.Dialogs { internal static class NamespaceMarker { } }
namespace Stimulsoft.Report.Chart { internal static class NamespaceMarker { } }
namespace Stimulsoft.Report.Chart.Geoms { internal static class NamespaceMarker { } }
namespace Stimulsoft.Report.Table { internal static class NamespaceMarker { } }
namespace Stimulsoft.Report.Components.DragDrop { internal static class NamespaceMarker { } }

namespace Stimulsoft.Report.Dictionary
{
    public class StiDataColumn
    {
        public StiDataColumn(string nameInSource, string name, string alias, Type type, string key = null)
        {
            NameInSource = nameInSource; Name = name; Alias = alias; Type = type; Key = key;
        }

        public string NameInSource { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public Type Type { get; set; }
        public string Key { get; set; }
    }

    public class StiDataColumnsCollection : List<StiDataColumn> { }

    public class StiDataSource
    {
        public StiDataSource(string nameInSource, string name, string alias, string key)
        {
            NameInSource = nameInSource; Name = name; Alias = alias; Key = key;
        }

        public string NameInSource { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Key { get; set; }
        public StiDataColumnsCollection Columns { get; } = new StiDataColumnsCollection();

        /// <summary>The rows (a DataTable, or any list of objects) and the current one.</summary>
        internal object Data { get; set; }
        internal int Position { get; set; }
        internal int Count => StiMemberReader.Count(Data);

        public object this[string column] => StiMemberReader.Read(StiMemberReader.Current(Data, Position), column);
    }

    public class StiDataTableSource : StiDataSource
    {
        public StiDataTableSource(string nameInSource, string name, string alias, string key)
            : base(nameInSource, name, alias, key) { }
    }

    public class StiDataCollection : List<StiDataSource> { }

    public class StiBusinessObject
    {
        public StiBusinessObject(string category, string name, string alias, string key)
        {
            Category = category; Name = name; Alias = alias; Key = key;
        }

        public string Category { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Key { get; set; }
        public StiDataColumnsCollection Columns { get; } = new StiDataColumnsCollection();
        public StiBusinessObjectsCollection BusinessObjects { get; } = new StiBusinessObjectsCollection();

        /// <summary>The object (or list of objects) that this business object reads; Position picks the current one.</summary>
        internal object BusinessObjectValue { get; set; }
        internal int Position { get; set; }
        internal int Count => StiMemberReader.Count(BusinessObjectValue);

        public object this[string column] =>
            StiMemberReader.Read(StiMemberReader.Current(BusinessObjectValue, Position), column);
    }

    public class StiBusinessObjectsCollection : List<StiBusinessObject> { }

    public class StiDictionary
    {
        public StiDataCollection DataSources { get; } = new StiDataCollection();
        public StiBusinessObjectsCollection BusinessObjects { get; } = new StiBusinessObjectsCollection();
    }

    /// <summary>Reads a column by name from a DataRow, a dictionary or an object's property or field.</summary>
    internal static class StiMemberReader
    {
        public static object Current(object data, int position)
        {
            if (data is System.Data.DataTable table)
                return position >= 0 && position < table.Rows.Count ? table.Rows[position] : null;
            if (data is IList list && data is not string)
                return position >= 0 && position < list.Count ? list[position] : null;
            return data;
        }

        public static int Count(object data) => data switch
        {
            null => 0,
            System.Data.DataTable table => table.Rows.Count,
            IList list when data is not string => list.Count,
            _ => 1
        };

        public static object Read(object item, string column)
        {
            switch (item)
            {
                case null: return null;
                case System.Data.DataRow row:
                    return row.Table.Columns.Contains(column) ? row[column] : null;
                case IDictionary dictionary:
                    return dictionary.Contains(column) ? dictionary[column] : null;
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var type = item.GetType();
            var property = type.GetProperty(column, flags);
            if (property != null) return property.GetValue(item);
            return type.GetField(column, flags)?.GetValue(item);
        }
    }
}
