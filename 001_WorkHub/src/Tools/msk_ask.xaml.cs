/*
 * Shows a modal Yes/No question and reports the answer as a bool. Each static Show overload resets
 * the shared msg_tell to "N", builds and shows the window on the calling thread, and reads
 * msg_tell after ShowDialog returns. The Yes button or Enter sets it to "Y"; the No button or
 * Escape sets "N". Labels and reading direction come from App.Language, and colours come from
 * App.IsDarkMode unless a theme is passed. Unlike msgs, it chooses no owner and does no dispatcher
 * marshalling.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Work_Hub.Tools
{
    public partial class msk_ask : Window
    {
        /// <summary>
        /// Carries the answer from the click and key handlers to the Show call that reads it: "Y"
        /// means yes, and any other value means no.
        /// </summary>
        public static string msg_tell = "N"; // تصريح عام للوصول من أي مكان في النظام

        private bool _isDarkMode = false;

        public msk_ask()
        {
            InitializeComponent();

            // Runs before a Show overload's initializer, so custom Yes/No texts overwrite these
            // defaults, and Loaded does not reset them afterwards.
            LoadLanguage();
            _isDarkMode = App.IsDarkMode;
            ApplyTheme(_isDarkMode);
            Loaded += Msk_ask_Loaded;
            Activated += Msk_ask_Activated;
            MouseLeftButtonDown += Window_MouseLeftButtonDown;
            BtnOk.Click += BtnOk_Click;
            BtnCancel.Click += BtnCancel_Click;
            // PreviewKeyDown, so Enter and Escape answer the question as soon as the key goes down
            // while oks has focus.
            oks.PreviewKeyDown += Oks_KeyUp;
        }

        /// <summary>
        /// Colours the window the same two ways as msgs.ApplyTheme, adding border and cancel-button
        /// brushes. The cancel button, its label and its icon are also painted directly.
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
                Resources["BorderBrush"] = ToBrush("#475569");
                Resources["CancelButtonBgBrush"] = ToBrush("#334155");
                Resources["CancelButtonHoverBrush"] = ToBrush("#475569");

                mainCard.Background = ToBrush("#1E293B");
                iconCircle.Background = ToBrush("#134E4A");
                label1.Foreground = Brushes.White;

                BtnCancel.Background = ToBrush("#334155");
                BtnCancel.BorderBrush = ToBrush("#475569");
                BtnCancel.Foreground = ToBrush("#94A3B8");
                LblCancel.Foreground = ToBrush("#94A3B8");
                txtCancelIcon.Foreground = ToBrush("#94A3B8");
            }
            else
            {
                // Light
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["IconBackgroundBrush"] = ToBrush("#E6FFFA");
                Resources["TextPrimaryBrush"] = ToBrush("#1E293B");
                Resources["TextSecondaryBrush"] = ToBrush("#64748B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["CancelButtonBgBrush"] = Brushes.White;
                Resources["CancelButtonHoverBrush"] = ToBrush("#F8FAFC");

                mainCard.Background = Brushes.White;
                iconCircle.Background = ToBrush("#E6FFFA");
                label1.Foreground = ToBrush("#1E293B");

                BtnCancel.Background = Brushes.White;
                BtnCancel.BorderBrush = ToBrush("#E2E8F0");
                BtnCancel.Foreground = ToBrush("#64748B");
                LblCancel.Foreground = ToBrush("#64748B");
                txtCancelIcon.Foreground = ToBrush("#64748B");
            }
        }

        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// Language 0 gives right-to-left Yes/No labels; any other value gives English labels laid
        /// out left to right.
        /// </summary>
        private void LoadLanguage()
        {
            if (Work_Hub.App.Language == 0)
            {
                LblOk.Text = "نعم";
                LblCancel.Text = "لا";
                FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                LblOk.Text = "Yes";
                LblCancel.Text = "No";
                FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Focus is put on oks at load and again on every activation so key presses reach its
        /// handler.
        /// </summary>
        private void Msk_ask_Loaded(object sender, RoutedEventArgs e)
        {
            oks.Focus();
        }

        private void Msk_ask_Activated(object sender, EventArgs e)
        {
            oks.Focus();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            msg_tell = "Y";
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            msg_tell = "N";
            Close();
        }

        /// <summary>
        /// Keys other than Enter and Escape are ignored and leave the dialog open.
        /// </summary>
        private void Oks_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                msg_tell = "Y";
                Close();
            }
            else if (e.Key == Key.Escape)
            {
                msg_tell = "N";
                Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        // الطريقة العادية
        public static bool Show(string message)
        {
            // Resetting first means that any way of closing other than Yes, such as Alt+F4,
            // returns false.
            msg_tell = "N";
            var f = new msk_ask { label1 = { Text = message } };
            f.ShowDialog();
            return msg_tell == "Y";
        }

        /// <summary>
        /// Initializer texts are set after the constructor's LoadLanguage, so they replace the
        /// Yes/No defaults for this dialog only.
        /// </summary>
        public static bool Show(string message, string okText, string cancelText)
        {
            msg_tell = "N";
            var f = new msk_ask
            {
                label1 = { Text = message },
                LblOk = { Text = okText },
                LblCancel = { Text = cancelText }
            };
            f.ShowDialog();
            return msg_tell == "Y";
        }

        public static bool Show(string message, bool isDarkMode)
        {
            msg_tell = "N";
            var f = new msk_ask
            {
                label1 = { Text = message }
            };

            // Overrides the App.IsDarkMode theme applied in the constructor, before the dialog is
            // shown.
            f.ApplyTheme(isDarkMode);

            f.ShowDialog();
            return msg_tell == "Y";
        }
    }
}
