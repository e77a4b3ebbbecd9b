/*
 * Shows a modal, one-button message box whose OK label and reading direction follow App.Language
 * and whose colours follow App.IsDarkMode unless a caller passes a theme. Callers use the static
 * Show overloads. Each builds the window inside InvokeOnUI so it is created on the application's
 * dispatcher thread, picks an owner with TrySetOwner, and blocks in ShowDialog until the box
 * closes. While it is open, focus is held on oks so Enter or Escape dismisses it, and pressing the
 * left button anywhere drags the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Work_Hub.Tools
{
    public partial class msgs : Window
    {
        private bool _isDarkMode = false;

        public msgs()
        {
            InitializeComponent();

            // Language is applied in the constructor, before a Show overload's object initializer
            // runs, so text a caller sets on LblOk replaces the default label.
            LoadLanguage();
            _isDarkMode = App.IsDarkMode;
            // The theme defaults to App.IsDarkMode; Show(message, isDarkMode) calls ApplyTheme
            // again after construction to override it.
            ApplyTheme(_isDarkMode);
            Loaded += Msgs_Loaded;
            Activated += Msgs_Activated;
            MouseLeftButtonDown += Window_MouseLeftButtonDown;
            BtnOk.Click += BtnOk_Click;
            // Wired to PreviewKeyDown, so despite the handler's name it reacts when the key goes
            // down, before oks itself handles the key.
            oks.PreviewKeyDown += Oks_KeyUp;
        }

        /// <summary>
        /// Writes each colour twice: into the window's resource dictionary under the brush keys,
        /// and directly onto mainCard, iconCircle and label1.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Dark
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["IconBackgroundBrush"] = ToBrush("#134E4A");
                Resources["TextPrimaryBrush"] = Brushes.White;
                Resources["TextSecondaryBrush"] = ToBrush("#94A3B8");

                mainCard.Background = ToBrush("#1E293B");
                iconCircle.Background = ToBrush("#134E4A");
                label1.Foreground = Brushes.White;
            }
            else
            {
                // Light
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["IconBackgroundBrush"] = ToBrush("#E6FFFA");
                Resources["TextPrimaryBrush"] = ToBrush("#1E293B");
                Resources["TextSecondaryBrush"] = ToBrush("#64748B");

                mainCard.Background = Brushes.White;
                iconCircle.Background = ToBrush("#E6FFFA");
                label1.Foreground = ToBrush("#1E293B");
            }
        }

        /// <summary>
        /// Parses a #RRGGBB literal into a new brush; ColorConverter throws on text it cannot
        /// parse, and every call here passes a fixed literal.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// Language 0 selects the right-to-left label and layout; every other value falls back to
        /// the English label laid out left to right.
        /// </summary>
        private void LoadLanguage()
        {
            if (Work_Hub.App.Language == 0)
            {
                LblOk.Text = "موافق";
                FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                LblOk.Text = "OK";
                FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Re-runs LoadLanguage at load time but keeps the label text already set. For example,
        /// Show(msg, "Done") leaves "Done" from the initializer, LoadLanguage would reset it to
        /// "OK", and the saved value restores "Done" while FlowDirection is refreshed.
        /// </summary>
        private void Msgs_Loaded(object sender, RoutedEventArgs e)
        {
            var okText = LblOk.Text;
            LoadLanguage();
            LblOk.Text = okText;
            oks.Focus();
        }

        /// <summary>
        /// Refocusing on every activation, as well as on load, keeps key presses routed to the oks
        /// handler after the user switches away and back.
        /// </summary>
        private void Msgs_Activated(object sender, EventArgs e)
        {
            oks.Focus();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Oks_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// Returns only after the box closes, because ShowDialog is synchronous and
        /// Dispatcher.Invoke waits for the action to finish.
        /// </summary>
        public static void Show(string message)
        {
            InvokeOnUI(() =>
            {
                var f = new msgs { label1 = { Text = message } };
                TrySetOwner(f);
                f.ShowDialog();
            });
        }

        public static void Show(string message, string okText)
        {
            InvokeOnUI(() =>
            {
                var f = new msgs
                {
                    label1 = { Text = message },
                    LblOk = { Text = okText }
                };
                TrySetOwner(f);
                f.ShowDialog();
            });
        }

        public static void Show(string message, bool isDarkMode)
        {
            InvokeOnUI(() =>
            {
                var f = new msgs
                {
                    label1 = { Text = message }
                };
                f.ApplyTheme(isDarkMode);
                TrySetOwner(f);
                f.ShowDialog();
            });
        }

        /// <summary>
        /// Runs the action directly when already on the dispatcher thread or when no Application
        /// exists, and otherwise through a blocking Invoke. Any exception, including one raised
        /// while the dialog runs, is swallowed, so a failed message box shows nothing and never
        /// reaches the caller.
        /// </summary>
        private static void InvokeOnUI(Action action)
        {
            try
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null)
                {
                    action();
                    return;
                }

                if (dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatcher.Invoke(action);
                }
            }
            catch { }
        }

        private static void TrySetOwner(Window dialog)
        {
            try
            {
                // The first loaded, visible and active window other than the dialog is chosen;
                // MainWindow is the fallback and only needs to be loaded and visible.
                Window? owner = null;
                if (Application.Current?.Windows != null)
                {
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w == null) continue;
                        if (!ReferenceEquals(w, dialog) &&
                            w.IsLoaded &&
                            w.IsVisible &&
                            w.IsActive)
                        {
                            owner = w;
                            break;
                        }
                    }
                }

                if (owner == null)
                {
                    var main = Application.Current?.MainWindow;
                    if (main != null && !ReferenceEquals(main, dialog) && main.IsLoaded && main.IsVisible)
                    {
                        owner = main;
                    }
                }

                if (owner != null)
                {
                    dialog.Owner = owner;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    // Without an owner the box is centred on screen and kept topmost so it is not
                    // hidden behind other windows.
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.Topmost = true;
                }
            }
            catch
            {
                // If choosing or assigning the owner throws, the same ownerless placement is
                // applied, and errors here are ignored too.
                try
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.Topmost = true;
                }
                catch { }
            }
        }
    }
}
