/*
 * A WPF date entry control pairs a text box with a popup month grid, and keeps a two-way bindable
 * SelectedDate, the text shown and the month being browsed in step. Every assignment to
 * SelectedDate, whether from a binding, the Text setter, typed input or a clicked day, goes
 * through one property callback that rewrites the text, rebuilds an open grid and raises
 * DateChanged. Typed text is parsed on Enter or when focus leaves, using compact digit forms, year
 * rules and fallback dates chosen by the start, end and today flags. Picking a day or Today closes
 * the popup and, inside a DataGrid, commits the cell and row afterwards on the dispatcher. Theme
 * colors go to resources and named elements, and a window-level mouse hook closes the popup on
 * outside clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Work_Hub.Interfaces;

namespace Work_Hub.Controls
{
    /// <summary>
    /// DatePickerControl - Custom DatePickerControl component for OT UpdateControl
    /// </summary>
    public partial class DatePickerControl : UserControl, IThemeable
    {
        #region Private Fields
        /// <summary>
        /// When true, empty text is a legal state: the text box may stay blank while SelectedDate
        /// keeps its last value, since a DateTime property cannot hold "no date".
        /// </summary>
        private bool _allowEmpty = false;
        /// <summary>
        /// Used only when typed input fails to parse: a start date then falls back to January 1 and
        /// an end date to December 31.
        /// </summary>
        private bool _isStartDate = false;
        private bool _isEndDate = false;
        /// <summary>
        /// Only values above 1980 count. Such a value replaces the year of every parsed compact
        /// entry and sets the year of the start and end fallbacks.
        /// </summary>
        private int _defaultYear = 0;
        private bool _setToday = false;
        /// <summary>
        /// Guards against re-entry. Code run from the property callback can lead back into the
        /// callback, and this flag makes the nested call do nothing.
        /// </summary>
        private bool _updatingFromCallback = false;
        #endregion


        #region Events
        /// <summary>
        /// Raised from the SelectedDate callback with the date that is displayed, which is today's
        /// date when the property was set to default(DateTime).
        /// </summary>
        public event EventHandler<DateTime>? DateChanged;
        /// <summary>
        /// Raised after typed input parses without error and after a calendar day is clicked. It is
        /// not raised on the fallback path, nor by the Today button.
        /// </summary>
        public event EventHandler? EnterPressed;
        #endregion
        #region Dependency Properties
        /// <summary>
        /// Binds two-way by default, so a date picked or typed here flows back to a bound source
        /// without the binding naming a Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register(
                nameof(SelectedDate),
                typeof(DateTime),
                typeof(DatePickerControl),
                new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        /// <summary>
        /// WPF calls this only when the stored value actually changes. Setting SelectedDate to the
        /// date it already holds runs none of this, so the text is not reformatted and DateChanged
        /// is not raised.
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DatePickerControl control)
            {
                DateTime newDate;

                if (e.NewValue is DateTime dateValue)
                {
                    newDate = dateValue;
                    if (!control._updatingFromCallback)
                    {
                        control._updatingFromCallback = true;
                        try
                        {
                            // Set default to today if empty or default date
                            if (newDate == default(DateTime))
                            {
                                // Only the displayed date changes here. The property itself keeps
                                // default(DateTime), so a binding source still sees the default
                                // while the box shows today.
                                newDate = DateTime.Now;
                            }

                            control._displayDate = newDate;
                            // Every programmatic change rewrites the text through the current
                            // format, which replaces any raw text the user typed.
                            control.txtDate.Text = newDate.ToString(control._dateFormat);

                            // Update calendar if open
                            if (control.CalendarPopup.IsOpen)
                            {
                                // The grid is rebuilt only while it is open, because the
                                // selected-day highlight is set when the buttons are created.
                                control.BuildCalendar();
                            }

                            // Only raise DateChanged event when not from callback
                            control.DateChanged?.Invoke(control, newDate);
                        }
                        finally
                        {
                            // Cleared in finally so that an exception from a handler cannot leave
                            // the control ignoring every later change.
                            control._updatingFromCallback = false;
                        }
                    }


                }
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the currently selected date
        /// </summary>
        public DateTime SelectedDate
        {
            get => (DateTime)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the DatePickerControl allows empty values
        /// </summary>
        public bool AllowEmpty
        {
            get => _allowEmpty;
            // Setting this to true blanks the text at once but leaves SelectedDate unchanged.
            // Setting it to false does not refill the text.
            set
            {
                _allowEmpty = value;
                if (_allowEmpty)
                {
                    txtDate.Text = "";
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this is a start date
        /// </summary>
        public bool IsDarkMode
        {
            get => _isDarkMode;
            // Goes through ApplyTheme, which stores the flag as well as repainting, so the getter
            // and the colors stay in step.
            set => ApplyTheme(value);
        }

        public bool IsStartDate
        {
            get => _isStartDate;
            set => _isStartDate = value;
        }

        /// <summary>
        /// Gets or sets whether this is an end date
        /// </summary>
        public bool IsEndDate
        {
            get => _isEndDate;
            set => _isEndDate = value;
        }

        /// <summary>
        /// Gets or sets the default year value
        /// </summary>
        public int DefaultYear
        {
            get => _defaultYear;
            set => _defaultYear = value;
        }

        /// <summary>
        /// Gets or sets whether to set today's date as default value
        /// </summary>
        public bool SetToday
        {
            get => _setToday;
            set => _setToday = value;
        }

        /// <summary>
        /// Gets or sets the text value (for string binding)
        /// </summary>
        public string Text
        {
            get => txtDate.Text;
            // Text is not stored directly unless it is empty and AllowEmpty is on. Any other value
            // becomes a SelectedDate, and the callback then writes the formatted text back.
            set
            {
                if (string.IsNullOrEmpty(value) && _allowEmpty)
                {
                    txtDate.Text = "";
                }
                else if (DateTime.TryParse(value, out DateTime date))
                {
                    SelectedDate = date;
                }
                else
                {
                    // Unparseable text, or empty text while AllowEmpty is off, becomes today's
                    // date instead of being rejected.
                    SelectedDate = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Gets or sets the display format for dates
        /// </summary>
        public string DateFormat
        {
            get => _dateFormat;
            set => _dateFormat = value;
        }
        #endregion
        #region Private Fields
        /// <summary>
        /// The month that the popup shows. It is kept apart from SelectedDate so the previous and
        /// next buttons can browse without changing the selection.
        /// </summary>
        private DateTime _displayDate = DateTime.Now;
        /// <summary>
        /// Used for all text the control writes. Typed input is read by ProcessDateInput rules and
        /// culture parsing, not by this format.
        /// </summary>
        private string _dateFormat = "yyyy/MM/dd";
        private bool _isDarkMode = true;
        #endregion


        public DatePickerControl()
        {
            InitializeComponent();

            _displayDate = DateTime.Now;

            // The starting theme comes from the application-wide flag. Later changes come through
            // IsDarkMode or ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyTheme(_isDarkMode);

            // Subscribe to window Click events to close popup
            Loaded += (s, e) =>
            {
                // The handler is attached when the control is loaded, because before that there is
                // no window. Loaded can fire more than once, and each time attaches the handler
                // again.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.PreviewMouseDown += Window_PreviewMouseDown;
                }
            };
            // Detaches from whichever window hosts the control at unload, so a closed or moved
            // control stops reacting to that window's clicks.
            Unloaded += (s, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.PreviewMouseDown -= Window_PreviewMouseDown;
                }
            };
        }

        /// <summary>
        /// Handle mouse down anywhere in window - close popup if clicking outside
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview routing lets this run before any element handles the click, so even clicks
            // that mark themselves handled close the popup.
            if (!CalendarPopup.IsOpen)
                return;

            // Check if the click is inside the popup content
            var originalSource = e.OriginalSource as DependencyObject;
            // Clicks inside the popup border, such as day buttons or month navigation, must not
            // close it before their own handlers run.
            if (originalSource != null && IsDescendantOf(originalSource, calendarBorder))
                return;

            // Check if clicking on the calendar button (will toggle via its own handler)
            if (originalSource != null && IsDescendantOf(originalSource, btnCalendar))
                return;

            // Clicking outside - close popup
            CalendarPopup.IsOpen = false;
        }

        /// <summary>
        /// Helper to check if a visual element is a descendant of a parent using VisualTreeHelper
        /// </summary>
        private bool IsDescendantOf(DependencyObject child, DependencyObject parent)
        {
            if (child == null || parent == null)
                return false;

            // Walks upward from the clicked element until it reaches the parent or runs out of
            // ancestors, which returns false.
            DependencyObject current = child;
            while (current != null)
            {
                if (current == parent)
                    return true;

                // Try to get parent visual or logical
                if (current is Visual || current is Visual3D)
                {
                    // Visual elements follow the visual tree. If VisualTreeHelper throws, the walk
                    // falls back to the logical parent.
                    try
                    {
                        current = VisualTreeHelper.GetParent(current);
                    }
                    catch
                    {
                        current = LogicalTreeHelper.GetParent(current);
                    }
                }
                else
                {
                    // Content elements such as text runs are not Visual, so only their logical
                    // parent can be found.
                    current = LogicalTreeHelper.GetParent(current);
                }
            }
            return false;
        }

        #region Theme Support
        /// <summary>
        /// Writes brushes both into the control's resource dictionary, for elements that look them
        /// up by key, and directly onto named elements.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // ดาร์ก - สีเดิม
                Resources["ContainerBackgroundBrush"] = ToBrush("#334155");
                Resources["ContainerBorderBrush"] = ToBrush("#475569");
                Resources["TextForegroundBrush"] = Brushes.White;
                Resources["CalendarBackgroundBrush"] = ToBrush("#1E293B");
                Resources["CalendarHeaderBrush"] = ToBrush("#334155");
                Resources["DayNamesBrush"] = ToBrush("#94A3B8");

                // The main border and text box are also set directly, so they show the theme even
                // where the markup does not reference the resource keys.
                mainBorder.Background = ToBrush("#334155");
                mainBorder.BorderBrush = ToBrush("#475569");
                txtDate.Foreground = Brushes.White;
                txtDate.CaretBrush = Brushes.White;
            }
            else
            {
                // สว่าง - พื้นแทบเทา
                Resources["ContainerBackgroundBrush"] = ToBrush("#E2E8F0");
                Resources["ContainerBorderBrush"] = ToBrush("#CBD5E1");
                Resources["TextForegroundBrush"] = ToBrush("#1E293B");
                Resources["CalendarBackgroundBrush"] = Brushes.White;
                Resources["CalendarHeaderBrush"] = ToBrush("#F1F5F9");
                Resources["DayNamesBrush"] = ToBrush("#64748B");

                // พื้นแทบเทา
                mainBorder.Background = ToBrush("#E2E8F0");
                mainBorder.BorderBrush = ToBrush("#CBD5E1");
                txtDate.Foreground = ToBrush("#1E293B");
                txtDate.CaretBrush = ToBrush("#1E293B");
            }

            // Update calendar popup elements
            UpdateCalendarTheme(isDarkMode);

            // Day buttons keep the brushes they were created with, so an open grid must be rebuilt
            // to pick up the new theme.
            if (CalendarPopup.IsOpen)
            {
                BuildCalendar();
            }
        }

        /// <summary>
        /// Repaints only the fixed parts of the popup. The day buttons are recolored by
        /// BuildCalendar.
        /// </summary>
        private void UpdateCalendarTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ดาร์ก - พื้นดำ
                calendarBorder.Background = ToBrush("#1E293B");
                calendarHeader.Background = ToBrush("#334155");
                lblMonthYear.Foreground = Brushes.White;
            }
            else
            {
                // สว่าง - พื้นขาว
                calendarBorder.Background = Brushes.White;
                calendarHeader.Background = ToBrush("#F1F5F9");
                lblMonthYear.Foreground = ToBrush("#1E293B");
            }

            // Update day name colors
            foreach (var child in dayNamesGrid.Children)
            {
                if (child is TextBlock tb)
                {
                    // Only TextBlock children of the day-names row are recolored. Other element
                    // types there keep their colors.
                    tb.Foreground = ToBrush(isDarkMode ? "#94A3B8" : "#64748B");
                }
            }
        }

        /// <summary>
        /// A new brush is created on every call. A color string that ColorConverter cannot read
        /// makes the cast or the conversion throw.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
        #endregion

        #region Event Handlers

        private void BtnCalendar_Click(object sender, RoutedEventArgs e)
        {
            // The toggle is posted at Input priority, so it runs after the current mouse event has
            // finished routing rather than during it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                ToggleCalendar();
            }));
        }

        private void ToggleCalendar()
        {
            // When opening, the month to show is chosen in this order: a date parsed from the text
            // as it currently reads, then a non-default SelectedDate, then today.
            if (!CalendarPopup.IsOpen)
            {
                // Parse current date from textbox
                if (DateTime.TryParse(txtDate.Text, out DateTime currentDate))
                {
                    _displayDate = currentDate;
                }
                else
                {
                    _displayDate = SelectedDate != default(DateTime) ? SelectedDate : DateTime.Now;
                }

                BuildCalendar();
                CalendarPopup.IsOpen = true;
            }
            else
            {
                CalendarPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Rebuilds the 42 day buttons from scratch for the month in _displayDate. Each button
        /// carries its full date in Tag for the click handler.
        /// </summary>
        private void BuildCalendar()
        {
            DaysGrid.Children.Clear();
            // The month name uses the current culture, because only a pattern is given.
            lblMonthYear.Text = _displayDate.ToString("MMMM yyyy");

            var firstDayOfMonth = new DateTime(_displayDate.Year, _displayDate.Month, 1);
            var daysInMonth = DateTime.DaysInMonth(_displayDate.Year, _displayDate.Month);

            // วันอาทิตย์ = 0, จันทร์ = 1, ..., เสาร์ = 6
            // Adjust for Saturday start (Saturday = 0)
            int firstDayOfWeek = ((int)firstDayOfMonth.DayOfWeek + 1) % 7;

            // Columns start on Saturday. A month whose first day is a Wednesday (DayOfWeek 3) gets
            // (3+1)%7 = 4, so four leading cells come from the previous month.
            var prevMonth = _displayDate.AddMonths(-1);
            var daysInPrevMonth = DateTime.DaysInMonth(prevMonth.Year, prevMonth.Month);

            // dayCounter advances through the current month and nextMonthDay through the trailing
            // days. The same button loop fills both parts of the grid.
            int dayCounter = 1;
            int nextMonthDay = 1;

            // Colors
            var normalForeground = _isDarkMode ? Brushes.White : ToBrush("#1E293B");
            var grayForeground = ToBrush(_isDarkMode ? "#475569" : "#94A3B8");
            var todayBackground = ToBrush(_isDarkMode ? "#334155" : "#E2E8F0");
            var selectedBackground = ToBrush("#22C55E");
            var hoverBackground = ToBrush("#3B82F6");

            // Six rows of seven always cover any month, since at most six leading cells plus 31
            // days fill 37 of the 42 cells.
            for (int row = 0; row < 6; row++)
            {
                for (int col = 0; col < 7; col++)
                {
                    int cellIndex = row * 7 + col;
                    DateTime cellDate;

                    var btn = CreateDayButton(normalForeground, hoverBackground);

                    // Leading cells count back from the last day of the previous month. With four
                    // leading cells after a 31-day month, indexes 0 to 3 give 31-4+0+1 = 28 up to
                    // 31.
                    if (cellIndex < firstDayOfWeek)
                    {
                        // Previous month days
                        int day = daysInPrevMonth - firstDayOfWeek + cellIndex + 1;
                        btn.Content = day.ToString();
                        btn.Foreground = grayForeground;
                        cellDate = new DateTime(prevMonth.Year, prevMonth.Month, day);
                        btn.Tag = cellDate;
                    }
                    else if (dayCounter <= daysInMonth)
                    {
                        // Current month days
                        btn.Content = dayCounter.ToString();
                        cellDate = new DateTime(_displayDate.Year, _displayDate.Month, dayCounter);
                        btn.Tag = cellDate;

                        // Highlight today
                        if (cellDate.Date == DateTime.Now.Date)
                        {
                            btn.Background = todayBackground;
                            btn.BorderBrush = ToBrush("#F97316"); // orange-500 border
                            btn.BorderThickness = new Thickness(2);
                        }

                        // Highlight selected
                        if (cellDate.Date == SelectedDate.Date)
                        {
                            // Selected is checked after today and wins the background. It also
                            // drops today's border, so a selected day never shows the orange
                            // outline.
                            btn.Background = selectedBackground;
                            btn.BorderThickness = new Thickness(0);
                        }

                        // Incremented only here, so the else branch below takes over once the
                        // month's last day has been placed.
                        dayCounter++;
                    }
                    else
                    {
                        // Next month days
                        btn.Content = nextMonthDay.ToString();
                        btn.Foreground = grayForeground;
                        // Trailing cells count from 1 in the next month. AddMonths also handles
                        // the change of year after December.
                        var nextMonth = _displayDate.AddMonths(1);
                        cellDate = new DateTime(nextMonth.Year, nextMonth.Month, nextMonthDay);
                        btn.Tag = cellDate;
                        nextMonthDay++;
                    }

                    // Every rebuild creates new buttons, so handlers from earlier builds go away
                    // with the cleared children.
                    btn.Click += DayButton_Click;
                    DaysGrid.Children.Add(btn);
                }
            }
        }

        /// <summary>
        /// A custom template replaces the default chrome, so the Background, BorderBrush and
        /// BorderThickness set on the button show through template bindings on a rounded Border.
        /// </summary>
        private Button CreateDayButton(Brush foreground, Brush hoverBg)
        {
            // Focusable is false, so clicking a day does not take focus from the text box, and
            // that box's LostFocus does not parse text while a day is picked.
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
                Cursor = Cursors.Hand,
                Focusable = false
            };

            // Create template for rounded corners
            var template = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "border";
            // Template bindings let the later today and selected highlights, which are set on the
            // button, appear on the inner border.
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Button.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Button.BorderThicknessProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));

            var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            contentPresenter.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            contentPresenter.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(contentPresenter);

            template.VisualTree = border;

            // While the mouse is over a day, the trigger sets the named border's Background to the
            // hover brush, overriding the template binding. The button's own highlight returns
            // when the mouse leaves.
            var trigger = new Trigger { Property = IsMouseOverProperty, Value = true };
            trigger.Setters.Add(new Setter(BackgroundProperty, hoverBg, "border"));
            template.Triggers.Add(trigger);

            btn.Template = template;

            return btn;
        }

        /// <summary>
        /// Clicking a day in a leading or trailing cell selects that date in the neighboring month
        /// directly, without navigating first.
        /// </summary>
        private void DayButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is DateTime date)
            {
                // Setting _displayDate first means that a later opening shows the month of the
                // picked day, even one from a neighboring month.
                _displayDate = date;
                SelectedDate = date;
                CalendarPopup.IsOpen = false;

                // Deferred commit for DataGrid
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The lookup runs after the popup closes and the new value has gone through
                    // its binding, so that the commit reaches the hosting DataGrid.
                    var dataGrid = FindParentDataGrid();
                    if (dataGrid != null)
                    {
                        // The cell edit is committed before the row, because committing the row
                        // alone would leave this cell's pending edit to the DataGrid.
                        dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                        dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                    }
                    // EnterPressed is raised after the commit, so a listener that moves to the
                    // next cell sees the committed value.
                    EnterPressed?.Invoke(this, EventArgs.Empty);
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Only the browsed month moves. SelectedDate and the text stay as they were until a day is
        /// clicked.
        /// </summary>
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
        /// Find parent DataGrid from current control
        /// </summary>
        private DataGrid? FindParentDataGrid()
        {
            // Follows visual parents only. A control placed outside any visual tree, or one that
            // throws during the walk, yields null.
            DependencyObject current = this;
            while (current != null)
            {
                if (current is DataGrid dg)
                    return dg;

                try
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        private void BtnToday_Click(object sender, RoutedEventArgs e)
        {
            // The time of day is kept in the value. Since Now changes on every call, this almost
            // always counts as a new value and raises the callback.
            SelectedDate = DateTime.Now;
            _displayDate = DateTime.Now;
            CalendarPopup.IsOpen = false;

            // Deferred commit for DataGrid
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Commits like a day click but does not raise EnterPressed.
                var dataGrid = FindParentDataGrid();
                if (dataGrid != null)
                {
                    dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
        #endregion

        #region Text Input Handling

        private void TxtDate_KeyUp(object sender, KeyEventArgs e)
        {
            // Parsing waits for KeyUp, so the Enter press that commits the date has already been
            // released before any listener of EnterPressed moves focus.
            if (e.Key == Key.Enter)
            {
                ProcessDateInput();
            }
        }

        private void TxtDate_LostFocus(object sender, RoutedEventArgs e)
        {
            // While the popup is open, focus can leave the box for the calendar. Parsing then
            // would replace a half-typed date before the user picks a day.
            if (CalendarPopup.IsOpen)
                return;

            ProcessDateInput();
        }

        private void TxtDate_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets a new date be typed over the old one without
            // clearing it first.
            txtDate.SelectAll();
        }



        private void ProcessDateInput()
        {
            // The separators slash, dash and dot are removed only to measure the length. The
            // original text is still used when separators were present.
            string input = txtDate.Text
                .Replace("/", "")
                .Replace("-", "")
                .Replace(".", "");

            // An empty box is accepted as is only when AllowEmpty is on. Otherwise empty text
            // fails parsing below and gets a fallback date.
            if (string.IsNullOrEmpty(input) && _allowEmpty)
            {
                txtDate.Text = "";
                return;
            }

            try
            {
                DateTime date;

                if (input.Length == 8) // 8 digits
                {
                    // Eight bare digits are read as ddMMyyyy, so 25122024 gives 25 December 2024.
                    // An eight-digit form with separators, such as 25/12/2024, is parsed by
                    // Convert.ToDateTime using the current culture.
                    DateTime parsed = input == txtDate.Text
                        ? new DateTime(int.Parse(input.Substring(4, 4)), int.Parse(input.Substring(2, 2)), int.Parse(input.Substring(0, 2)))
                        : Convert.ToDateTime(txtDate.Text);
                    int day = parsed.Day;
                    int month = parsed.Month;
                    int year = parsed.Year;
                    // Years above 2074 are clamped, which matches the upper fallback used for end
                    // dates.
                    if (year > 2074) year = 2074;
                    // A DefaultYear above 1980 replaces whatever year was typed. A day-month pair
                    // with no such day in that year, such as 29 February, throws and goes to the
                    // fallback.
                    if (_defaultYear > 1980) year = _defaultYear;
                    date = new DateTime(year, month, day);
                }
                else if (input.Length == 6) // ddMMyy
                {
                    // Six bare digits are read as ddMMyy. Any non-digit character makes int.Parse
                    // throw, which also leads to the fallback.
                    int day = int.Parse(input.Substring(0, 2));
                    int month = int.Parse(input.Substring(2, 2));
                    int year2d = int.Parse(input.Substring(4, 2));
                    // Two-digit years 75 to 99 map to the 1900s and 00 to 74 to the 2000s, so
                    // 251290 gives 1990 and 251224 gives 2024.
                    int year = year2d > 74 ? 1900 + year2d : 2000 + year2d;
                    if (_defaultYear > 1980) year = _defaultYear;
                    date = new DateTime(year, month, day);
                }
                else
                {
                    // Try to parse as date
                    if (DateTime.TryParse(txtDate.Text, out date))
                    {
                        // Success
                    }
                    else
                    {
                        // Thrown only to reach the shared fallback in catch. The message is never
                        // read.
                        throw new Exception("Invalid date format");
                    }
                }

                // If the date equals the current SelectedDate, no change is raised, and the typed
                // text stays as entered instead of being reformatted.
                SelectedDate = date;
                EnterPressed?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // Set default value
                if (_isStartDate)
                {
                    // Whatever the failure, a start date becomes January 1 of DefaultYear when
                    // that is above 1980, otherwise of 1980.
                    int year = _defaultYear > 1980 ? _defaultYear : 1980;
                    SelectedDate = new DateTime(year, 1, 1);
                }
                else if (_isEndDate)
                {
                    // An end date becomes December 31 of DefaultYear when that is above 1980,
                    // otherwise of 2074.
                    int year = _defaultYear > 1980 ? _defaultYear : 2074;
                    SelectedDate = new DateTime(year, 12, 31);
                }
                else if (_setToday || !_allowEmpty)
                {
                    // Neither flag set: with AllowEmpty on and SetToday off, SelectedDate keeps
                    // its old value.
                    SelectedDate = DateTime.Now;
                }

                // The text is rewritten directly, because the fallback may equal the current
                // SelectedDate, and then no callback would reformat it. Empty text is kept only
                // when AllowEmpty is on.
                if (!_allowEmpty || !string.IsNullOrEmpty(txtDate.Text))
                {
                    txtDate.Text = SelectedDate.ToString(_dateFormat);
                }
            }

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Hides the base Focus, so calls through this type focus the inner text box and select its
        /// text. Calls through a UIElement reference still run the inherited method.
        /// </summary>
        public new void Focus()
        {
            txtDate.Focus();
            txtDate.SelectAll();
        }

        /// <summary>
        /// With AllowEmpty on, only the text is blanked and SelectedDate keeps its value. Otherwise
        /// the control is reset to today.
        /// </summary>
        public void Clear()
        {
            if (_allowEmpty)
            {
                txtDate.Text = "";
            }
            else
            {
                SelectedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Sets the current date and time without closing the popup or committing any hosting
        /// DataGrid.
        /// </summary>
        public void SetTodayDate()
        {
            SelectedDate = DateTime.Now;
        }
        #endregion
    }
}
