using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>قيم اللغة كما تمررها شاشات العلاقات الحكومية (ProHelp): 0 عربى، 1 إنجليزى.</summary>
    public static class InfoHelpLanguage
    {
        /// <summary>
        /// Only 0 selects Arabic; every other value gives English.
        /// </summary>
        public const int Arabic = 0;
        public const int English = 1;
    }

    /// <summary>
    /// نافذة شرح عامة: عنوان وأيقونة ولون وأقسام (عنوان، نص).
    /// styled = نافذة ScreenHelp: تعرض زر «ابدأ الجولة» ويُقرأ اختياره من StartTourRequested.
    /// </summary>
    public class InfoHelpWindow : GenericHelpWindow
    {
        /// <summary>
        /// Stays false unless the tour button closed the window. Read it after ShowDialog returns.
        /// </summary>
        public bool StartTourRequested { get; private set; }

        public InfoHelpWindow(int language, string title, string icon, string accentColor,
                              List<(string, string)> sections, bool styled = false)
            : base(language, title, "", icon, accentColor,
                   sections.Select(s => new HelpSection { Title = s.Item1, Content = s.Item2 }))
        {
            // When styled is false, or the OK button does not sit directly in a Border, the window
            // keeps its single OK button.
            if (!styled || btnOK.Parent is not Border footer) return;

            var tour = new Button
            {
                Content = language == 0 ? "▶ ابدأ الجولة" : "▶ Start tour",
                MinWidth = 120, Padding = new Thickness(20, 8, 20, 8), Margin = new Thickness(8, 0, 8, 0),
                Foreground = Brushes.White, Background = btnOK.Background,
                FontWeight = FontWeights.SemiBold, BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The flag is set before Close so the caller sees it once the dialog returns.
            tour.Click += (s, e) => { StartTourRequested = true; Close(); };

            // btnOK is detached from the Border first. An element can have only one parent, so
            // adding it to the row while it is still in the footer would throw.
            footer.Child = null;
            btnOK.Margin = new Thickness(8, 0, 8, 0);
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            row.Children.Add(btnOK);
            row.Children.Add(tour);
            footer.Child = row;
        }
    }
}
