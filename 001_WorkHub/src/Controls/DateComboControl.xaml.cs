/*
 * A date-entry control that pairs an editable combo box with a popup month calendar and a list of
 * date strings used as the combo's items. Typed text is normalized by ProcessDateInput on Enter or
 * when focus is lost, while the calendar, Today button and list selection set the date directly.
 * Three pieces of state are shared by every path: _selectedDate is the committed value,
 * _displayDate is the month the calendar shows, and _dateItems backs the drop-down. The calendar
 * is rebuilt from scratch whenever the month, the theme or the selected date changes while it is
 * open.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;

namespace Work_Hub.Controls;

public partial class DateComboControl : UserControl, IThemeable
{
    /// <summary>
    /// When true, empty text is accepted and left blank instead of being replaced by a fallback
    /// date.
    /// </summary>
    private bool _allowEmpty;
    public bool AllowEmpty { get => _allowEmpty; set => _allowEmpty = value; }

    /// <summary>
    /// Only read when parsing fails: a start-date control then falls back to 1 January. It is
    /// checked before IsEndDate, so it wins if both are set.
    /// </summary>
    private bool _isStartDate;
    public bool IsStartDate { get => _isStartDate; set => _isStartDate = value; }

    private bool _isEndDate;
    public bool IsEndDate { get => _isEndDate; set => _isEndDate = value; }

    /// <summary>
    /// Only values above 1980 take effect, and then they replace the year of any successfully
    /// parsed date and of the failure fallbacks.
    /// </summary>
    private int _defaultYear;
    public int DefaultYear { get => _defaultYear; set => _defaultYear = value; }

    /// <summary>
    /// DateChanged carries the new date. SelectionChanged carries the combo index and is raised
    /// only on list selection. EnterPressed is raised after a successful parse or a day-button
    /// pick.
    /// </summary>
    public event EventHandler<DateTime>? DateChanged;
    public event EventHandler? EnterPressed;
    public event EventHandler<int>? SelectionChanged;
    private DateTime _selectedDate = DateTime.Now;
    /// <summary>
    /// Month shown by the popup calendar; it can differ from _selectedDate after month navigation.
    /// </summary>
    private DateTime _displayDate = DateTime.Now;
    private string _dateFormat = "yyyy/MM/dd";
    /// <summary>
    /// Set as the combo's ItemsSource, so additions and removals here show up in the drop-down
    /// through collection notifications.
    /// </summary>
    private ObservableCollection<string> _dateItems = new();
    private bool _isDarkMode = true;
    
    public DateComboControl()
    {
        InitializeComponent();
        cmbDate.ItemsSource = _dateItems;
        _selectedDate = DateTime.Now;
        _displayDate = DateTime.Now;
        cmbDate.Text = _selectedDate.ToString(_dateFormat);
        _isDarkMode = App.IsDarkMode;
        // Runs after InitializeComponent because ApplyTheme writes to named elements that exist
        // only once the XAML is loaded.
        ApplyTheme(_isDarkMode);
    }
    
    /// <summary>
    /// Theme brushes are set both as named resources for XAML lookups and directly on elements
    /// built in code. Day buttons capture their brushes when created, so an open calendar must be
    /// rebuilt to pick up the change.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        
        if (isDarkMode)
        {
            Resources["ContainerBackgroundBrush"] = ToBrush("#334155");
            Resources["ContainerBorderBrush"] = ToBrush("#475569");
            Resources["TextForegroundBrush"] = Brushes.White;
            Resources["CalendarBackgroundBrush"] = ToBrush("#1E293B");
            Resources["CalendarHeaderBrush"] = ToBrush("#334155");
            Resources["DayNamesBrush"] = ToBrush("#94A3B8");
            Resources["OtherMonthDaysBrush"] = ToBrush("#475569");
            mainBorder.Background = ToBrush("#334155");
            mainBorder.BorderBrush = ToBrush("#475569");
        }
        else
        {
            Resources["ContainerBackgroundBrush"] = ToBrush("#E2E8F0");
            Resources["ContainerBorderBrush"] = ToBrush("#CBD5E1");
            Resources["TextForegroundBrush"] = ToBrush("#1E293B");
            Resources["CalendarBackgroundBrush"] = Brushes.White;
            Resources["CalendarHeaderBrush"] = ToBrush("#F1F5F9");
            Resources["DayNamesBrush"] = ToBrush("#64748B");
            Resources["OtherMonthDaysBrush"] = ToBrush("#94A3B8");
            mainBorder.Background = ToBrush("#E2E8F0");
            mainBorder.BorderBrush = ToBrush("#CBD5E1");
        }
        
        UpdateCalendarTheme(isDarkMode);
        if (CalendarPopup.IsOpen)
            BuildCalendar();
    }
    
    private void UpdateCalendarTheme(bool isDarkMode)
    {
        if (isDarkMode)
        {
            calendarBorder.Background = ToBrush("#1E293B");
            calendarHeader.Background = ToBrush("#334155");
            lblMonthYear.Foreground = Brushes.White;
        }
        else
        {
            calendarBorder.Background = Brushes.White;
            calendarHeader.Background = ToBrush("#F1F5F9");
            lblMonthYear.Foreground = ToBrush("#1E293B");
        }
        
        // Recolours the existing day-name cells in place, since they are not recreated by
        // BuildCalendar.
        foreach (var child in dayNamesGrid.Children)
            if (child is TextBlock tb)
                tb.Foreground = ToBrush(isDarkMode ? "#94A3B8" : "#64748B");
    }
    
    /// <summary>
    /// Creates a new brush on each call; ColorConverter throws if the string is not a valid colour.
    /// </summary>
    private SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
    
    private void BtnCalendar_Click(object sender, RoutedEventArgs e)
    {
        // Queues the toggle at Input priority rather than toggling inside the click handler, so it
        // runs after the current click has finished being processed.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => ToggleCalendar()));
    }
    
    private void ToggleCalendar()
    {
        if (!CalendarPopup.IsOpen)
        {
            // Parses the box with the current culture; unparsable text only moves the shown month
            // to today and leaves _selectedDate unchanged.
            if (DateTime.TryParse(cmbDate.Text, out var date))
            {
                _displayDate = date;
                _selectedDate = date;
            }
            else
                _displayDate = DateTime.Now;
            
            BuildCalendar();
            CalendarPopup.IsOpen = true;
        }
        else
        {
            CalendarPopup.IsOpen = false;
        }
    }
    
    /// <summary>
    /// Fills a fixed 6x7 grid of 42 buttons, each tagged with its DateTime so DayButton_Click needs
    /// no index arithmetic. Leading cells come from the previous month and trailing cells from the
    /// next.
    /// </summary>
    private void BuildCalendar()
    {
        DaysGrid.Children.Clear();
        lblMonthYear.Text = _displayDate.ToString("MMMM yyyy");
        
        var firstDayOfMonth = new DateTime(_displayDate.Year, _displayDate.Month, 1);
        int daysInMonth = DateTime.DaysInMonth(_displayDate.Year, _displayDate.Month);
        // Shifts DayOfWeek so Saturday maps to column 0 and Sunday to 1. For a month starting on
        // Monday (1) the offset is 2, giving two leading cells.
        int firstDayOfWeek = ((int)firstDayOfMonth.DayOfWeek + 1) % 7;
        
        var prevMonth = _displayDate.AddMonths(-1);
        int daysInPrevMonth = DateTime.DaysInMonth(prevMonth.Year, prevMonth.Month);
        
        int currentDay = 1;
        int nextDay = 1;
        var textColor = _isDarkMode ? Brushes.White : ToBrush("#1E293B");
        var otherMonthColor = ToBrush(_isDarkMode ? "#475569" : "#94A3B8");
        var todayBg = ToBrush(_isDarkMode ? "#334155" : "#E2E8F0");
        var selectedBg = ToBrush("#22C55E");
        var hoverBg = ToBrush("#3B82F6");
        
        for (int week = 0; week < 6; week++)
        {
            for (int day = 0; day < 7; day++)
            {
                int index = week * 7 + day;
                var btn = CreateDayButton(textColor, hoverBg);
                
                if (index < firstDayOfWeek)
                {
                    // With a 30-day previous month and offset 2, index 0 gives 30-2+0+1 = 29 and
                    // index 1 gives 30.
                    int prevMonthDay = daysInPrevMonth - firstDayOfWeek + index + 1;
                    btn.Content = prevMonthDay.ToString();
                    btn.Foreground = otherMonthColor;
                    btn.Tag = new DateTime(prevMonth.Year, prevMonth.Month, prevMonthDay);
                }
                else if (currentDay <= daysInMonth)
                {
                    btn.Content = currentDay.ToString();
                    var btnDate = new DateTime(_displayDate.Year, _displayDate.Month, currentDay);
                    btn.Tag = btnDate;
                    // Today's styling comes first so that, when today is also the selected date,
                    // the selected background wins and the border thickness drops to 0.
                    if (btnDate.Date == DateTime.Now.Date)
                    {
                        btn.Background = todayBg;
                        btn.BorderBrush = ToBrush("#F97316");
                        btn.BorderThickness = new Thickness(2);
                    }
                    if (btnDate.Date == _selectedDate.Date)
                    {
                        btn.Background = selectedBg;
                        btn.BorderThickness = new Thickness(0);
                    }
                    currentDay++;
                }
                else
                {
                    // Trailing cells count up from 1 in the following month until all 42 cells are
                    // filled.
                    btn.Content = nextDay.ToString();
                    btn.Foreground = otherMonthColor;
                    var nextMonth = _displayDate.AddMonths(1);
                    btn.Tag = new DateTime(nextMonth.Year, nextMonth.Month, nextDay);
                    nextDay++;
                }
                
                btn.Click += DayButton_Click;
                DaysGrid.Children.Add(btn);
            }
        }
    }
    
    /// <summary>
    /// Each button gets its own template with a rounded border bound to the button's Background,
    /// BorderBrush and BorderThickness, so per-button colours set in BuildCalendar show through.
    /// </summary>
    private Button CreateDayButton(Brush foreground, Brush hoverBg)
    {
        var btn = new Button
        {
            Width = 36,
            Height = 36,
            Margin = new Thickness(1),
            Background = Brushes.Transparent,
            Foreground = foreground,
            BorderThickness = new Thickness(0),
            FontSize = 13,
            FontWeight = FontWeights.Medium,
            Cursor = Cursors.Hand
        };
        
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "border";
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        
        var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
        contentPresenter.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        contentPresenter.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(contentPresenter);
        
        template.VisualTree = border;
        
        // The setter targets the named border, so while the mouse is over it the hover colour
        // replaces the templated background, including the today or selected colour.
        var trigger = new Trigger { Property = IsMouseOverProperty, Value = true };
        trigger.Setters.Add(new Setter(Control.BackgroundProperty, hoverBg, "border"));
        template.Triggers.Add(trigger);
        
        btn.Template = template;
        return btn;
    }
    
    /// <summary>
    /// Picking a day commits the date, closes the popup and raises both DateChanged and
    /// EnterPressed, the same pair a successful typed parse raises.
    /// </summary>
    private void DayButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button btn)
            return;
        if (btn.Tag is DateTime date)
        {
            _selectedDate = date;
            _displayDate = date;
            cmbDate.Text = _selectedDate.ToString(_dateFormat);
            CalendarPopup.IsOpen = false;
            DateChanged?.Invoke(this, _selectedDate);
            EnterPressed?.Invoke(this, EventArgs.Empty);
        }
    }
    
    private void BtnPrevMonth_Click(object sender, RoutedEventArgs e)
    {
        _displayDate = _displayDate.AddMonths(-1);
        BuildCalendar();
    }
    
    private void BtnNextMonth_Click(object sender, RoutedEventArgs e)
    {
        _displayDate = _displayDate.AddMonths(1);
        BuildCalendar();
    }
    
    /// <summary>
    /// Unlike a day pick, this raises DateChanged only, not EnterPressed.
    /// </summary>
    private void BtnToday_Click(object sender, RoutedEventArgs e)
    {
        _selectedDate = DateTime.Now;
        _displayDate = DateTime.Now;
        cmbDate.Text = _selectedDate.ToString(_dateFormat);
        CalendarPopup.IsOpen = false;
        DateChanged?.Invoke(this, _selectedDate);
    }
    
    /// <summary>
    /// Duplicates are detected by exact string match on the formatted date. No events are raised.
    /// </summary>
    private void BtnAddToList_Click(object sender, RoutedEventArgs e)
    {
        string dateStr = _selectedDate.ToString(_dateFormat);
        if (!_dateItems.Contains(dateStr))
            _dateItems.Add(dateStr);
        cmbDate.Text = dateStr;
        CalendarPopup.IsOpen = false;
    }
    
    private void CmbDate_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            ProcessDateInput();
    }
    
    /// <summary>
    /// Items that do not parse as dates are ignored. SelectionChanged is raised before DateChanged.
    /// </summary>
    private void CmbDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbDate.SelectedItem != null && DateTime.TryParse(cmbDate.SelectedItem.ToString(), out var date))
        {
            _selectedDate = date;
            _displayDate = date;
            SelectionChanged?.Invoke(this, cmbDate.SelectedIndex);
            DateChanged?.Invoke(this, _selectedDate);
        }
    }
    
    /// <summary>
    /// The same parse runs here and on Enter, so text already normalized by Enter is parsed again
    /// when focus leaves.
    /// </summary>
    private void CmbDate_LostFocus(object sender, RoutedEventArgs e)
    {
        ProcessDateInput();
    }

    /// <summary>
    /// Marking the press handled keeps the inner text box from taking the click and moves focus to
    /// the combo instead; the matching mouse-up toggles the drop-down.
    /// </summary>
    private void ComboBoxText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        var comboBox = FindAncestor<ComboBox>(textBox);
        if (comboBox == null)
            return;

        comboBox.Focus();
        e.Handled = true;
    }

    private void ComboBoxText_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        var comboBox = FindAncestor<ComboBox>(textBox);
        if (comboBox == null)
            return;

        comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
        e.Handled = true;
    }

    /// <summary>
    /// Starts from the parent, so the element itself is never returned; gives null when the top of
    /// the visual tree is reached without a match.
    /// </summary>
    private static T? FindAncestor<T>(DependencyObject current) where T : DependencyObject
    {
        current = VisualTreeHelper.GetParent(current);
        while (current != null)
        {
            if (current is T ancestor)
                return ancestor;
            current = VisualTreeHelper.GetParent(current);
        }
        return null;
    }
    
    /// <summary>
    /// Turns loosely typed text into a date in _dateFormat, choosing a rule by the length of the
    /// text once separators are removed. Any exception, including an impossible day for the forced
    /// year, lands in the catch and applies a fallback date.
    /// </summary>
    private void ProcessDateInput()
    {
        // For example, "25/12/2023" becomes "25122023" with length 8, and "25-12-23" becomes
        // "251223" with length 6.
        string input = cmbDate.Text.Replace("/", "").Replace("-", "").Replace(".", "");
        
        // Empty text that is not allowed falls through: length 0 fails TryParse, throws, and the
        // catch writes the fallback.
        if (string.IsNullOrEmpty(input) && _allowEmpty)
        {
            cmbDate.Text = "";
            return;
        }
        
        try
        {
            DateTime result;
            if (input.Length == 8)
            {
                // Without separators the digits are tried as day-month-year first, so "25122023"
                // is 25 Dec 2023, while "20231225" fails that form (month 23) and matches
                // year-month-day. With separators the original text goes to Convert.ToDateTime
                // under the current culture.
                DateTime parsed = input == cmbDate.Text
                    ? DateTime.ParseExact(input, new[] { "ddMMyyyy", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None)
                    : Convert.ToDateTime(cmbDate.Text);
                int day = parsed.Day;
                int month = parsed.Month;
                int year = parsed.Year;
                
                // Parsed years are capped at 2074, which is also the latest year the two-digit
                // rule below can produce.
                if (year > 2074)
                    year = 2074;
                if (_defaultYear > 1980)
                    year = _defaultYear;
                
                result = new DateTime(year, month, day);
            }
            else if (input.Length == 6 && cmbDate.Text.Split('/', '-', '.').All(p => p.Length == 2 || p.Length == 6))
            {
                // This branch requires each separator-split part to be 2 or 6 characters, so
                // "1/1/2023" (also 6 digits) falls through to TryParse. Digits are read as day,
                // month, then two-digit year; int.Parse throws on non-digits.
                int day = int.Parse(input.Substring(0, 2));
                int month = int.Parse(input.Substring(2, 2));
                int year = int.Parse(input.Substring(4, 2));
                // Two-digit years above 74 map to the 1900s and the rest to the 2000s, so "99"
                // gives 1999, "74" gives 2074 and "23" gives 2023.
                int fullYear = year > 74 ? 1900 + year : 2000 + year;
                
                if (_defaultYear > 1980)
                    fullYear = _defaultYear;
                
                result = new DateTime(fullYear, month, day);
            }
            else
            {
                // Any other length is left to culture-based parsing; failure is turned into an
                // exception so that the catch handles it.
                if (DateTime.TryParse(cmbDate.Text, out var date))
                    result = date;
                else
                    throw new Exception("Invalid date format");
            }
            
            // Only this success path rewrites the box in _dateFormat and raises DateChanged and
            // EnterPressed.
            _selectedDate = result;
            _displayDate = result;
            cmbDate.Text = result.ToString(_dateFormat);
            DateChanged?.Invoke(this, _selectedDate);
            EnterPressed?.Invoke(this, EventArgs.Empty);
        }
        catch
        {
            // The fallback raises no events and leaves _displayDate unchanged. With DefaultYear
            // unset, a start date falls back to 1980-01-01 and an end date to 2074-12-31.
            if (_isStartDate)
            {
                int year = _defaultYear > 1980 ? _defaultYear : 1980;
                _selectedDate = new DateTime(year, 1, 1);
            }
            else if (_isEndDate)
            {
                int year = _defaultYear > 1980 ? _defaultYear : 2074;
                _selectedDate = new DateTime(year, 12, 31);
            }
            else
            {
                _selectedDate = DateTime.Now;
            }
            
            // The box keeps its empty text only when empty input is allowed; otherwise it shows
            // the fallback date.
            if (!_allowEmpty || !string.IsNullOrEmpty(cmbDate.Text))
                cmbDate.Text = _selectedDate.ToString(_dateFormat);
        }
    }
    
    /// <summary>
    /// Stored as given, so "2023/1/5" and "2023/01/05" count as different items.
    /// </summary>
    public void AddItem(string date)
    {
        if (!_dateItems.Contains(date))
            _dateItems.Add(date);
    }
    
    /// <summary>
    /// Formats with the current _dateFormat before the duplicate check, so it matches items added
    /// through the date picker.
    /// </summary>
    public void AddItem(DateTime date)
    {
        string dateStr = date.ToString(_dateFormat);
        if (!_dateItems.Contains(dateStr))
            _dateItems.Add(dateStr);
    }
    
    public void RemoveAt(int index)
    {
        if (index >= 0 && index < _dateItems.Count)
            _dateItems.RemoveAt(index);
    }
    
    public void Remove(string date) => _dateItems.Remove(date);
    
    public string? GetItem(int index) => index >= 0 && index < _dateItems.Count ? _dateItems[index] : null;
    
    /// <summary>
    /// Resets the selected date to now but leaves _displayDate on its previous month.
    /// </summary>
    public void ClearItems()
    {
        _dateItems.Clear();
        _selectedDate = DateTime.Now;
        cmbDate.Text = _selectedDate.ToString(_dateFormat);
    }
    
    /// <summary>
    /// Declared with new, so it only runs when called through a DateComboControl reference; calls
    /// through a base-type reference reach the base Focus.
    /// </summary>
    public new void Focus() => cmbDate.Focus();
    
    public void SetTodayDate()
    {
        _selectedDate = DateTime.Now;
        _displayDate = DateTime.Now;
        cmbDate.Text = _selectedDate.ToString(_dateFormat);
    }
    
    /// <summary>
    /// Setting the date raises no events, but rebuilds an open calendar so the highlight follows
    /// it.
    /// </summary>
    public DateTime SelectedDate
    {
        get => _selectedDate;
        set
        {
            _selectedDate = value;
            _displayDate = value;
            cmbDate.Text = _selectedDate.ToString(_dateFormat);
            
            if (CalendarPopup.IsOpen)
                BuildCalendar();
        }
    }
    
    /// <summary>
    /// The getter returns the raw box text, which can be empty or not yet normalized. The setter
    /// parses with the current culture, does not move _displayDate and raises no events; unparsable
    /// input becomes today.
    /// </summary>
    public string Text
    {
        get => cmbDate.Text;
        set
        {
            if (string.IsNullOrEmpty(value) && _allowEmpty)
            {
                cmbDate.Text = "";
                return;
            }
            
            if (DateTime.TryParse(value, out var date))
            {
                _selectedDate = date;
                cmbDate.Text = date.ToString(_dateFormat);
            }
            else
            {
                _selectedDate = DateTime.Now;
                cmbDate.Text = DateTime.Now.ToString(_dateFormat);
            }
        }
    }
    
    public int SelectedIndex
    {
        get => cmbDate.SelectedIndex;
        set => cmbDate.SelectedIndex = value;
    }
    
    public int Count => cmbDate.Items.Count;
    
    /// <summary>
    /// Changing the format does not reformat text or items already present; only later writes use
    /// it.
    /// </summary>
    public string DateFormat
    {
        get => _dateFormat;
        set => _dateFormat = value;
    }
    
    public ObservableCollection<string> Items => _dateItems;
}
