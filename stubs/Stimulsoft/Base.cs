// Stand-in for Stimulsoft Reports (Stimulsoft.Base): not the real library, which no registry serves.
// It holds only the types and members that Work Hub's report code uses, so that code runs through it.
using System.Drawing;
using System.Drawing.Text;
using System.IO;

namespace Stimulsoft.Base
{
    internal static class NamespaceMarker { }
}

namespace Stimulsoft.Base.Json
{
    internal static class NamespaceMarker { }
}

namespace Stimulsoft.Base.Localization
{
    internal static class NamespaceMarker { }
}

namespace Stimulsoft.Base.Drawing
{
    public struct RectangleD
    {
        public RectangleD(double x, double y, double width, double height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    [Flags]
    public enum StiBorderSides { None = 0, Top = 1, Left = 2, Right = 4, Bottom = 8, All = 15 }

    public enum StiPenStyle { Solid, Dash, Dot, None }

    public enum StiHorAlignment { Left, Center, Right }

    public enum StiTextHorAlignment { Left, Center, Right, Width }

    public enum StiVertAlignment { Top, Center, Bottom }

    public abstract class StiBrush { }

    public class StiEmptyBrush : StiBrush { }

    public class StiSolidBrush : StiBrush
    {
        public StiSolidBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class StiBorder
    {
        public StiBorder(StiBorderSides side, Color color, double size, StiPenStyle style,
            bool dropShadow, int shadowSize, StiBrush shadowBrush, bool topmost = false)
        {
            Side = side; Color = color; Size = size; Style = style;
            DropShadow = dropShadow; ShadowSize = shadowSize; ShadowBrush = shadowBrush; Topmost = topmost;
        }

        public StiBorderSides Side { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public StiPenStyle Style { get; set; }
        public bool DropShadow { get; set; }
        public int ShadowSize { get; set; }
        public StiBrush ShadowBrush { get; set; }
        public bool Topmost { get; set; }
    }

    public class StiTextOptions
    {
        public StiTextOptions(bool rightToLeft, bool lineLimit, bool wordWrap, float angle,
            HotkeyPrefix hotkeyPrefix, StringTrimming trimming)
        {
            RightToLeft = rightToLeft; LineLimit = lineLimit; WordWrap = wordWrap; Angle = angle;
            HotkeyPrefix = hotkeyPrefix; Trimming = trimming;
        }

        public bool RightToLeft { get; set; }
        public bool LineLimit { get; set; }
        public bool WordWrap { get; set; }
        public float Angle { get; set; }
        public HotkeyPrefix HotkeyPrefix { get; set; }
        public StringTrimming Trimming { get; set; }
    }

    public static class StiImageConverter
    {
        public static Image BytesToImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            using var stream = new MemoryStream(bytes);
            return new Bitmap(Image.FromStream(stream));
        }
    }
}
