/*
 * Builds a Help button for any screen and, on click, opens an InfoHelpWindow whose pages come from
 * that screen's tour definition in TourService. Show works out a tour key, keeps only the allowed
 * steps that are not about the Help button itself, and turns the first one into the "What is this
 * screen?" page. After the modal dialog closes, it may start TourOverlay with the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Helpers;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Reusable per-screen help: a styled "❓ Help" button that opens an
    /// explanation of the screen and can start the guided tour
    /// (TourOverlay) for the screen's own controls.
    /// </summary>
    internal static class ScreenHelp
    {
        /// <summary>
        /// This is re-read on every use. The text is Arabic only while App.Language is 0, and
        /// English for any other value.
        /// </summary>
        private static bool Ar => App.Language == 0;

        /// <summary>A styled Help button that pops the screen-help window.</summary>
        public static Button HelpButton(FrameworkElement owner, string tourId = null)
        {
            var b = new Button
            {
                Content = Ar ? "❓ مساعدة" : "❓ Help",
                Height = 32,
                MinWidth = 90,
                Margin = new Thickness(4, 0, 4, 0),
                Padding = new Thickness(12, 0, 12, 0),
                Foreground = Brushes.White,
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#0EA5E9"),
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold,
                Cursor = Cursors.Hand,
            };
            b.ToolTip = Ar ? "شرح الشاشة وطريقة العمل" : "How this screen works";
            // The lambda captures owner and tourId, so each button opens help for the screen it
            // was built for.
            b.Click += (s, e) => Show(owner, tourId);
            return b;
        }

        /// <summary>
        /// Open the per-screen help window: "What is this screen?" + the screen's
        /// tour steps, with an option to start the guided tour.
        /// </summary>
        public static void Show(FrameworkElement owner, string tourId = null)
        {
            // Without a tourId, the key is the owner's runtime type name, so the screen class must
            // match a tour id of the same name.
            string key = tourId ?? owner.GetType().Name;

            var def = TourService.Find(key);
            // A null definition gives an empty list instead of throwing.
            var stepDefs = def?.steps.Where(TourService.IsStepAllowed).Where(s => !IsHelpStep(s)).ToList()
                           ?? new List<TourStepDef>();

            // This also covers a missing definition. A toast that throws is ignored.
            if (stepDefs.Count == 0)
            {
                try { Toast.Status(owner, Ar ? "لا يوجد شرح لهذه الشاشة بعد." : "No help is available for this screen yet.", false); } catch { }
                return;
            }

            // The first step's title becomes the window heading, and its body becomes the intro
            // page. Later steps follow in order, so three steps give three pages.
            var actionText = TourService.Pick(stepDefs[0].title);
            var steps      = new List<(string title, string body)>
            {
                ((Ar ? "ما هذه الشاشة؟" : "What is this screen?"), TourService.Pick(stepDefs[0].body))
            };
            foreach (var s in stepDefs.Skip(1))
            {
                steps.Add((TourService.Pick(s.title), TourService.Pick(s.body)));
            }
            
            var win = new InfoHelpWindow(Ar ? 0 : 1, actionText, "❓", "#3B82F6", steps, true);
            try
            {
                // If the owner cannot be resolved, the dialog is still shown without one.
                win.Owner = owner as Window ?? Window.GetWindow(owner);
            }
            catch { }
            // ShowDialog blocks until the window closes, so StartTourRequested is read only after
            // the user is done.
            win.ShowDialog();

            if (win.StartTourRequested && !TourOverlay.IsRunning)
            {
                var w = owner as Window ?? Window.GetWindow(owner);
                if (w is not null)
                {
                    // The same key is passed, so the tour walks the same definition the help pages
                    // came from.
                    TourOverlay.Start(w, owner, key, true, null);
                }
            }
        }

        private static bool IsHelpStep(TourStepDef s)
        {
            // A null target counts as empty. The id check ignores case, but the btnHelp check does
            // not.
            string target = s.target ?? "";
            return string.Equals(s.id, "help", StringComparison.OrdinalIgnoreCase)
                || target == "btnHelp"
                || target.Contains("❓");
        }
    }
}
