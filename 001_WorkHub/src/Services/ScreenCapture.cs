/*
 * Renders the active window, or a given WPF element, into a frozen bitmap at the screen's device
 * resolution. Returns null instead of throwing when there is nothing to render or rendering fails.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Work_Hub.Services
{
    /// <summary>أداة التقاط لقطة الشاشة الحالية</summary>
    public static class ScreenCapture
    {
        /// <summary>التقاط النافذة الرئيسية</summary>
        public static BitmapSource? CaptureMainWindow()
        {
            try
            {
                // ابحث عن النافذة الرئيسية المرئية
                Window? mainWindow = null;
                // Takes the first window that is both active and visible. If none is, falls back
                // to Application.Current.MainWindow, and a null there makes Capture return null.
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.IsActive && w.IsVisible)
                    {
                        mainWindow = w;
                        break;
                    }
                }
                
                if (mainWindow == null)
                    mainWindow = Application.Current.MainWindow;
                
                return Capture(mainWindow);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>التقاط عنصر UI محدد</summary>
        public static BitmapSource? Capture(FrameworkElement? target)
        {
            try
            {
                if (target == null || target.ActualWidth < 1 || target.ActualHeight < 1)
                    return null;

                var dpi = 96.0;
                var dpiY = 96.0;
                
                var source = PresentationSource.FromVisual(target);
                if (source?.CompositionTarget != null)
                {
                    // Device DPI comes from the composition transform's scale. At 150% scaling M11
                    // is 1.5, giving 144 DPI, and an 800-wide element becomes Ceiling(800 × 144 /
                    // 96) = 1200 pixels.
                    dpi = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                    dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                }

                // Ceiling rounds fractional sizes up so the last partial pixel is kept, e.g. a
                // width of 800.5 at scale 1.5 gives 1201.
                int width = (int)Math.Ceiling(target.ActualWidth * dpi / 96.0);
                int height = (int)Math.Ceiling(target.ActualHeight * dpiY / 96.0);
                
                if (width < 1 || height < 1) return null;

                var bitmap = new RenderTargetBitmap(
                    width, height, dpi, dpiY,
                    System.Windows.Media.PixelFormats.Pbgra32);
                
                bitmap.Render(target);
                // Freezing makes the bitmap read-only so it can be handed to other threads.
                bitmap.Freeze();
                
                return bitmap;
            }
            catch
            {
                return null;
            }
        }
    }
}
