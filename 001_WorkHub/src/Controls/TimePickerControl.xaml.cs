using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Globalization;
using Work_Hub.Interfaces;

namespace Work_Hub.Controls
{
    /// <summary>
    /// عنصر اختيار الوقت
    /// Time Picker Control
    /// </summary>
    public partial class TimePickerControl : UserControl, IThemeable
    {
        #region Dependency Properties

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(TimePickerControl),
                new FrameworkPropertyMetadata("00:00", 
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTextPropertyChanged));

        /// <summary>
        /// القيمة النصية للوقت
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimePickerControl control)
            {
                if (control._isUpdatingText) return;
                
                control._isUpdatingText = true;
                try
                {
                    var newText = e.NewValue?.ToString() ?? "";
                    if (TimeSpan.TryParse(newText, out var newTime))
                    {
                        control._selectedTime = newTime;
                        if (control.txtTime != null && control.txtTime.Text != control.FormatTime(newTime))
                        {
                            control.txtTime.Text = control.FormatTime(newTime);
                        }
                        control.SyncPickerWithTime();
                    }
                    else
                    {
                        // حفظ النص كما هو للكتابة
                        if (control.txtTime != null)
                            control.txtTime.Text = newText;
                    }
                }
                finally
                {
                    control._isUpdatingText = false;
                }
            }
        }

        /// <summary>
        /// هل يقبل أي وقت
        /// </summary>
        public bool AnyTime
        {
            get => _anyTime;
            set => _anyTime = value;
        }

        /// <summary>
        /// الوقت المحدد
        /// </summary>
        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                _selectedTime = value;
                var formatted = FormatTime(_selectedTime);
                txtTime.Text = formatted;
                Text = formatted;
                SyncPickerWithTime();
            }
        }

        /// <summary>
        /// اللغة
        /// </summary>
        public int Language
        {
            get => _language;
            set
            {
                _language = value;
                ApplyLanguage();
            }
        }

        /// <summary>
        /// الساعة
        /// </summary>
        public int Hour
        {
            get => _selectedTime.Hours;
            set
            {
                int clampedHour = Math.Max(0, Math.Min(23, value));
                _selectedTime = new TimeSpan(clampedHour, _selectedTime.Minutes, 0);
                var formatted = FormatTime(_selectedTime);
                txtTime.Text = formatted;
                Text = formatted;
            }
        }

        /// <summary>
        /// الدقيقة
        /// </summary>
        public int Minute
        {
            get => _selectedTime.Minutes;
            set
            {
                int clampedMinute = Math.Max(0, Math.Min(59, value));
                _selectedTime = new TimeSpan(_selectedTime.Hours, clampedMinute, 0);
                var formatted = FormatTime(_selectedTime);
                txtTime.Text = formatted;
                Text = formatted;
            }
        }

        /// <summary>
        /// الحدث عند تغيير الوقت
        /// </summary>
        public event EventHandler<TimeSpan>? TimeChanged;

        /// <summary>
        /// الحدث عند الضغط على Enter
        /// </summary>
        public event EventHandler? EnterPressed;

        #endregion

        #region Fields

        private bool _anyTime;
        private bool _isUpdatingText;
        private TimeSpan _selectedTime = DateTime.Now.TimeOfDay;
        private int _language = 1;
        private bool _isDarkMode = true;

        #endregion

        #region Constructor

        public TimePickerControl()
        {
            InitializeComponent();
            
            _selectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
            txtTime.Text = FormatTime(_selectedTime);
            Text = FormatTime(_selectedTime);
            
            SyncPickerWithTime();
            _isDarkMode = App.IsDarkMode;
            ApplyTheme(_isDarkMode);
        }

        #endregion

        #region IThemeable Implementation

        /// <summary>
        /// تطبيق الثيم
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // الثيم الداكن
                Resources["ContainerBackgroundBrush"] = ToBrush("#334155");
                Resources["ContainerBorderBrush"] = ToBrush("#475569");
                Resources["TextForegroundBrush"] = Brushes.White;
                Resources["PopupBackgroundBrush"] = ToBrush("#1E293B");
                Resources["TimeBoxBackgroundBrush"] = ToBrush("#0F172A");
                Resources["ArrowButtonBrush"] = ToBrush("#334155");
                Resources["QuickButtonBrush"] = ToBrush("#334155");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["SeparatorBrush"] = ToBrush("#334155");
                
                mainBorder.Background = ToBrush("#334155");
                mainBorder.BorderBrush = ToBrush("#475569");
                txtTime.Foreground = Brushes.White;
                txtTime.CaretBrush = Brushes.White;
            }
            else
            {
                // الثيم الفاتح
                Resources["ContainerBackgroundBrush"] = ToBrush("#E2E8F0");
                Resources["ContainerBorderBrush"] = ToBrush("#CBD5E1");
                Resources["TextForegroundBrush"] = ToBrush("#1E293B");
                Resources["PopupBackgroundBrush"] = Brushes.White;
                Resources["TimeBoxBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["ArrowButtonBrush"] = ToBrush("#E2E8F0");
                Resources["QuickButtonBrush"] = ToBrush("#E2E8F0");
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["SeparatorBrush"] = ToBrush("#E2E8F0");
                
                mainBorder.Background = ToBrush("#E2E8F0");
                mainBorder.BorderBrush = ToBrush("#CBD5E1");
                txtTime.Foreground = ToBrush("#1E293B");
                txtTime.CaretBrush = ToBrush("#1E293B");
            }

            UpdatePopupTheme(isDarkMode);
        }

        private void UpdatePopupTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                popupBorder.Background = ToBrush("#1E293B");
                lblTitle.Foreground = Brushes.White;
                lblHour.Foreground = ToBrush("#94A3B8");
                lblMinute.Foreground = ToBrush("#94A3B8");
                separatorLine.Background = ToBrush("#334155");
                
                txtHour.Background = ToBrush("#0F172A");
                txtHour.Foreground = Brushes.White;
                txtHour.CaretBrush = Brushes.White;
                txtHour.BorderBrush = ToBrush("#475569");
                
                txtMinute.Background = ToBrush("#0F172A");
                txtMinute.Foreground = Brushes.White;
                txtMinute.CaretBrush = Brushes.White;
                txtMinute.BorderBrush = ToBrush("#475569");
                
                btnHourUp.Background = ToBrush("#334155");
                btnHourUp.Foreground = Brushes.White;
                
                btnHourDown.Background = ToBrush("#334155");
                btnHourDown.Foreground = Brushes.White;
                
                btnMinuteUp.Background = ToBrush("#334155");
                btnMinuteUp.Foreground = Brushes.White;
                
                btnMinuteDown.Background = ToBrush("#334155");
                btnMinuteDown.Foreground = Brushes.White;
                
                btnNow.Background = ToBrush("#334155");
                btnNow.Foreground = Brushes.White;
                
                btnReset.Background = ToBrush("#334155");
                btnReset.Foreground = Brushes.White;
            }
            else
            {
                popupBorder.Background = Brushes.White;
                lblTitle.Foreground = ToBrush("#1E293B");
                lblHour.Foreground = ToBrush("#64748B");
                lblMinute.Foreground = ToBrush("#64748B");
                separatorLine.Background = ToBrush("#E2E8F0");
                
                txtHour.Background = ToBrush("#F1F5F9");
                txtHour.Foreground = ToBrush("#1E293B");
                txtHour.CaretBrush = ToBrush("#1E293B");
                txtHour.BorderBrush = ToBrush("#CBD5E1");
                
                txtMinute.Background = ToBrush("#F1F5F9");
                txtMinute.Foreground = ToBrush("#1E293B");
                txtMinute.CaretBrush = ToBrush("#1E293B");
                txtMinute.BorderBrush = ToBrush("#CBD5E1");
                
                btnHourUp.Background = ToBrush("#E2E8F0");
                btnHourUp.Foreground = ToBrush("#1E293B");
                
                btnHourDown.Background = ToBrush("#E2E8F0");
                btnHourDown.Foreground = ToBrush("#1E293B");
                
                btnMinuteUp.Background = ToBrush("#E2E8F0");
                btnMinuteUp.Foreground = ToBrush("#1E293B");
                
                btnMinuteDown.Background = ToBrush("#E2E8F0");
                btnMinuteDown.Foreground = ToBrush("#1E293B");
                
                btnNow.Background = ToBrush("#E2E8F0");
                btnNow.Foreground = ToBrush("#1E293B");
                
                btnReset.Background = ToBrush("#E2E8F0");
                btnReset.Foreground = ToBrush("#1E293B");
            }
        }

        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        private string FormatTime(TimeSpan time)
        {
            return $"{time.Hours:00}:{time.Minutes:00}";
        }

        private void SyncPickerWithTime()
        {
            if (txtHour != null)
                txtHour.Text = _selectedTime.Hours.ToString("00");
            if (txtMinute != null)
                txtMinute.Text = _selectedTime.Minutes.ToString("00");
        }

        private void UpdateMainTextBox()
        {
            int h = int.TryParse(txtHour.Text, out int parsedH) ? Math.Max(0, Math.Min(23, parsedH)) : 0;
            int m = int.TryParse(txtMinute.Text, out int parsedM) ? Math.Max(0, Math.Min(59, parsedM)) : 0;
            
            _selectedTime = new TimeSpan(h, m, 0);
            var formatted = FormatTime(_selectedTime);
            txtTime.Text = formatted;
            Text = formatted;
            
            TimeChanged?.Invoke(this, _selectedTime);
        }

        private void ApplyLanguage()
        {
            if (_language == 0) // عربي
            {
                lblTitle.Text = "اختر الوقت";
                lblHour.Text = "ساعة";
                lblMinute.Text = "دقيقة";
                btnNow.Content = "⏰ الآن";
                btnReset.Content = "🔄 صفر";
                btnOK.Content = "✓ تم";
            }
            else
            {
                lblTitle.Text = "Select Time";
                lblHour.Text = "Hour";
                lblMinute.Text = "Minute";
                btnNow.Content = "⏰ Now";
                btnReset.Content = "🔄 00:00";
                btnOK.Content = "✓ OK";
            }
        }

        #endregion

        #region Event Handlers

        private void BtnClock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            btnClock.Background = ToBrush("#2563EB");
        }

        private void BtnClock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btnClock.Background = ToBrush("#3B82F6");
            
            // تأخير فتح/إغلاق الـ Popup
            Dispatcher.BeginInvoke(new Action(() => 
            {
                ToggleTimePicker();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void BtnClock_MouseEnter(object sender, MouseEventArgs e)
        {
            btnClock.Background = ToBrush("#2563EB");
        }

        private void BtnClock_MouseLeave(object sender, MouseEventArgs e)
        {
            btnClock.Background = ToBrush("#3B82F6");
        }

        private void ToggleTimePicker()
        {
            TimePickerPopup.IsOpen = !TimePickerPopup.IsOpen;
            
            if (TimePickerPopup.IsOpen)
            {
                SyncPickerWithTime();
            }
        }

        private void BtnHourUp_Click(object sender, RoutedEventArgs e)
        {
            int h = int.TryParse(txtHour.Text, out int val) ? val : 0;
            h = (h + 1) % 24;
            txtHour.Text = h.ToString("00");
            UpdateMainTextBox();
        }

        private void BtnHourDown_Click(object sender, RoutedEventArgs e)
        {
            int h = int.TryParse(txtHour.Text, out int val) ? val : 0;
            h = (h == 0) ? 23 : h - 1;
            txtHour.Text = h.ToString("00");
            UpdateMainTextBox();
        }

        private void BtnMinuteUp_Click(object sender, RoutedEventArgs e)
        {
            int m = int.TryParse(txtMinute.Text, out int val) ? val : 0;
            m = (m + 1) % 60;
            txtMinute.Text = m.ToString("00");
            UpdateMainTextBox();
        }

        private void BtnMinuteDown_Click(object sender, RoutedEventArgs e)
        {
            int m = int.TryParse(txtMinute.Text, out int val) ? val : 0;
            m = (m == 0) ? 59 : m - 1;
            txtMinute.Text = m.ToString("00");
            UpdateMainTextBox();
        }

        private void BtnNow_Click(object sender, RoutedEventArgs e)
        {
            var now = DateTime.Now;
            txtHour.Text = now.Hour.ToString("00");
            txtMinute.Text = now.Minute.ToString("00");
            UpdateMainTextBox();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            txtHour.Text = "00";
            txtMinute.Text = "00";
            UpdateMainTextBox();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            UpdateMainTextBox();
            TimePickerPopup.IsOpen = false;
            EnterPressed?.Invoke(this, EventArgs.Empty);
        }

        private void TxtHour_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^\d$");
        }

        private void TxtMinute_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^\d$");
        }

        private void TxtHour_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(txtHour.Text, out int val) && val > 23)
            {
                txtHour.Text = "23";
                txtHour.CaretIndex = 2;
            }
        }

        private void TxtMinute_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(txtMinute.Text, out int val) && val > 59)
            {
                txtMinute.Text = "59";
                txtMinute.CaretIndex = 2;
            }
        }

        private void TxtTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // السماح بالأرقام والنقطتين
            e.Handled = !Regex.IsMatch(e.Text, @"^[\d:]$");
        }

        private void TxtTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ProcessTimeInput();
                EnterPressed?.Invoke(this, EventArgs.Empty);
            }
            else if (!string.IsNullOrEmpty(txtTime.Text))
            {
                if (_anyTime)
                {
                    ProcessAnyTimeInput();
                }
                else
                {
                    ProcessStrictTimeInput(e);
                }
            }
        }

        private void TxtTime_LostFocus(object sender, RoutedEventArgs e)
        {
            ProcessTimeInput();
        }

        private void TxtTime_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTime.SelectAll();
        }

        private void ProcessTimeInput()
        {
            var input = txtTime.Text.Replace(":", "");
            
            if (string.IsNullOrEmpty(input))
            {
                txtTime.Text = "00:00";
                _selectedTime = TimeSpan.Zero;
                Text = "00:00";
                TimeChanged?.Invoke(this, _selectedTime);
                return;
            }

            int hour = 0, minute = 0;

            try
            {
                if (_anyTime)
                {
                    // وضع أي وقت - تحليل مرن
                    if (input.Length == 1)
                        hour = int.Parse(input);
                    else if (input.Length == 2)
                        hour = int.Parse(input);
                    else if (input.Length == 3)
                    {
                        hour = int.Parse(input.Substring(0, 1));
                        minute = int.Parse(input.Substring(1, 2));
                    }
                    else
                    {
                        hour = int.Parse(input.Substring(0, 2));
                        minute = int.Parse(input.Substring(2, Math.Min(2, input.Length - 2)));
                    }
                }
                else
                {
                    // وضع صارم - تحليل دقيق
                    if (input.Length <= 2)
                        hour = int.Parse(input);
                    else
                    {
                        hour = int.Parse(input.Substring(0, 2));
                        minute = int.Parse(input.Substring(2, Math.Min(2, input.Length - 2)));
                    }
                }

                // التحقق من الحدود
                hour = Math.Max(0, Math.Min(23, hour));
                minute = Math.Max(0, Math.Min(59, minute));

                _selectedTime = new TimeSpan(hour, minute, 0);
                var formatted = FormatTime(_selectedTime);
                txtTime.Text = formatted;
                Text = formatted;
                SyncPickerWithTime();
                TimeChanged?.Invoke(this, _selectedTime);
            }
            catch
            {
                txtTime.Text = "00:00";
                _selectedTime = TimeSpan.Zero;
                Text = "00:00";
            }
        }

        private void ProcessAnyTimeInput()
        {
            var input = txtTime.Text.Replace(":", "");
            
            if (input.Length == 4 && !txtTime.Text.Contains(":"))
            {
                txtTime.Text = input.Substring(0, 2) + ":" + input.Substring(2);
                txtTime.CaretIndex = 5;
            }

            if (txtTime.Text.Length > 5)
            {
                txtTime.Text = txtTime.Text.Substring(0, 5);
                txtTime.CaretIndex = 5;
            }
        }

        private void ProcessStrictTimeInput(KeyEventArgs e)
        {
            var text = txtTime.Text;
            var input = text.Replace(":", "");

            if (input.Length == 1 && int.TryParse(input, NumberStyles.None, CultureInfo.InvariantCulture, out int firstDigit) && firstDigit > 2)
            {
                txtTime.Text = "0" + input + ":";
                txtTime.CaretIndex = 3;
                return;
            }

            if (input.Length == 2 && !text.Contains(":") && int.TryParse(input, NumberStyles.None, CultureInfo.InvariantCulture, out int parsedHour))
            {
                int hour = parsedHour;
                if (hour > 23) hour = 23;
                
                if (e.Key != Key.Back)
                {
                    txtTime.Text = hour.ToString("00") + ":";
                    txtTime.CaretIndex = 3;
                }
                return;
            }

            if (text.Length == 4 && text.Contains(":") && int.TryParse(text.Substring(3, 1), out int lastDigit) && lastDigit > 5)
            {
                txtTime.Text = text.Substring(0, 3) + "5";
                txtTime.CaretIndex = 4;
            }

            if (text.Length == 5)
            {
                var parts = text.Split(':');
                if (parts.Length == 2)
                {
                    int minute = int.TryParse(parts[1], out int m) ? m : 0;
                    if (minute > 59)
                    {
                        txtTime.Text = parts[0] + ":59";
                        txtTime.CaretIndex = 5;
                    }
                }
            }

            if (text.Length > 5)
            {
                txtTime.Text = text.Substring(0, 5);
                txtTime.CaretIndex = 5;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ضبط التركيز على الحقل
        /// </summary>
        public new void Focus()
        {
            txtTime.Focus();
            txtTime.SelectAll();
        }

        /// <summary>
        /// ضبط الوقت الحالي
        /// </summary>
        public void SetNow()
        {
            _selectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
            var formatted = FormatTime(_selectedTime);
            txtTime.Text = formatted;
            Text = formatted;
            SyncPickerWithTime();
            TimeChanged?.Invoke(this, _selectedTime);
        }

        /// <summary>
        /// مسح الوقت
        /// </summary>
        public void Reset()
        {
            _selectedTime = TimeSpan.Zero;
            txtTime.Text = "00:00";
            Text = "00:00";
            SyncPickerWithTime();
            TimeChanged?.Invoke(this, _selectedTime);
        }

        #endregion
    }
}
