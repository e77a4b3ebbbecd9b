// Stand-in for Stimulsoft Reports (Stimulsoft.Report.Components, .BarCodes, .Viewer): not the real library,
// which no registry serves. Components hold what the report classes set; nothing here draws.
using System.Drawing;
using System.Drawing.Printing;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report.Events;

namespace Stimulsoft.Report.Components
{
    public enum StiShiftMode { None = 0, IncreasingSize = 1, DecreasingSize = 2, OnlyInWidthOfComponent = 4, Both = 3 }

    public enum StiPageOrientation { Portrait, Landscape }

    public enum StiTextQuality { Standard, Typographic, Wysiwyg }

    public delegate string StiGetValue(StiComponent sender);

    public class StiMargins
    {
        public StiMargins(double left, double right, double top, double bottom)
        {
            Left = left; Right = right; Top = top; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public class StiComponent
    {
        public string Name { get; set; } = "";
        public string Guid { get; set; } = "";
        public RectangleD ClientRectangle { get; set; }
        public StiBorder Border { get; set; }
        public StiBrush Brush { get; set; } = new StiEmptyBrush();
        public bool CanBreak { get; set; }
        public bool CanGrow { get; set; }
        public bool CanShrink { get; set; }
        public StiShiftMode ShiftMode { get; set; }
        public StiPage Page { get; set; }
        public StiContainer Parent { get; set; }
        public object Interaction { get; set; }

        /// <summary>The copy of the component that StiReport.Render puts on a rendered page.</summary>
        internal virtual StiComponent CloneForRender() => (StiComponent)MemberwiseClone();
    }

    public class StiComponentsCollection : List<StiComponent> { }

    public class StiContainer : StiComponent
    {
        private StiComponentsCollection components = new StiComponentsCollection();

        public StiComponentsCollection Components => components;

        internal override StiComponent CloneForRender()
        {
            var copy = (StiContainer)base.CloneForRender();
            copy.components = new StiComponentsCollection();
            return copy;
        }
    }

    public class StiBand : StiContainer { }

    public class StiReportTitleBand : StiBand { }

    public class StiPageHeaderBand : StiBand { }

    public class StiPageFooterBand : StiBand { }

    public class StiHeaderBand : StiBand { }

    public class StiChildBand : StiBand { }

    /// <summary>Repeated by StiReport.Render once per row of the data source or business object it names.</summary>
    public class StiDataBand : StiBand
    {
        public string DataSourceName { get; set; } = "";
        public string BusinessObjectGuid { get; set; } = "";
    }

    public class StiHierarchicalBand : StiDataBand { }

    public class StiHorizontalLinePrimitive : StiComponent { }

    public class StiWatermark
    {
        public Font Font { get; set; }
        public StiBrush TextBrush { get; set; }
        public Image Image { get; set; }
    }

    public class StiPage : StiContainer
    {
        public StiReport Report { get; set; }
        public StiMargins Margins { get; set; } = new StiMargins(0, 0, 0, 0);
        public StiPageOrientation Orientation { get; set; }
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        public PaperKind PaperSize { get; set; } = PaperKind.A4;
        public StiWatermark Watermark { get; set; }
    }

    public class StiSimpleText : StiComponent
    {
        public string Text { get; set; } = "";

        /// <summary>Raised by StiReport.Render to get the text's value.</summary>
        public event StiGetValueEventHandler GetValue;

        internal StiGetValue EndValue { get; private set; }

        /// <summary>The value to take once the whole report is rendered (for StoreToPrinted texts).</summary>
        public void SetText(StiGetValue getValue) => EndValue = getValue;

        internal void InvokeGetValue(StiGetValueEventArgs e) => GetValue?.Invoke(this, e);
    }

    public class StiText : StiSimpleText
    {
        public Font Font { get; set; }
        public StiTextHorAlignment HorAlignment { get; set; }
        public StiVertAlignment VertAlignment { get; set; }
        public StiMargins Margins { get; set; } = new StiMargins(0, 0, 0, 0);
        public StiBrush TextBrush { get; set; }
        public StiTextOptions TextOptions { get; set; }
        public StiTextQuality TextQuality { get; set; }
        public bool WordWrap { get; set; }
        public bool ShrinkFontToFit { get; set; }
        public object Indicator { get; set; }
    }

    public class StiRichText : StiSimpleText
    {
        public string RtfText { get; set; } = "";
    }

    public class StiImage : StiComponent
    {
        public Image Image { get; set; }
        public bool AspectRatio { get; set; }
        public bool Stretch { get; set; }
        public StiHorAlignment HorAlignment { get; set; }
    }
}

namespace Stimulsoft.Report.BarCodes
{
    using Stimulsoft.Report.Components;

    public enum StiEanSupplementType { None, TwoDigit, FiveDigit }

    public abstract class StiBarCodeTypeService
    {
        protected StiBarCodeTypeService(float module, float height)
        {
            Module = module; Height = height;
        }

        public float Module { get; set; }
        public float Height { get; set; }
    }

    public class StiEAN128AutoBarCodeType : StiBarCodeTypeService
    {
        public StiEAN128AutoBarCodeType(float module, float height) : base(module, height) { }
    }

    public class StiEAN13BarCodeType : StiBarCodeTypeService
    {
        public StiEAN13BarCodeType(float module, float height, StiEanSupplementType supplementType,
            string supplementCode, bool showQuietZoneIndicator) : base(module, height)
        {
            SupplementType = supplementType; SupplementCode = supplementCode; ShowQuietZoneIndicator = showQuietZoneIndicator;
        }

        public StiEanSupplementType SupplementType { get; set; }
        public string SupplementCode { get; set; }
        public bool ShowQuietZoneIndicator { get; set; }
    }

    public class StiBarCodeExpression
    {
        public string Value { get; set; } = "";
    }

    public class StiBarCode : StiComponent
    {
        public StiBarCodeTypeService BarCodeType { get; set; }
        public StiBarCodeExpression Code { get; } = new StiBarCodeExpression();
        public string CodeValue { get; set; } = "";
        public bool AutoScale { get; set; }
        public bool ShowLabelText { get; set; } = true;
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public Stimulsoft.Base.Drawing.StiVertAlignment VertAlignment { get; set; }
    }
}

namespace Stimulsoft.Report.Viewer
{
    /// <summary>Stand-in for the WPF report viewer: it holds the report it is given and shows nothing.</summary>
    public class StiWpfViewerControl : System.Windows.Controls.Control
    {
        public StiReport Report { get; set; }
        public bool ShowReportOpen { get; set; }
    }
}
