/*
 * Provides a filterable pick list. Callers load entries with AddItem, call Open when the list is
 * shown, and listen for ItemSelected and SearchClosed. Every entry stays in _items, while the list
 * box shows only those that match the current query; Filter rebuilds it on each text change. Arrow
 * keys in the search box move the list selection, so focus can stay in the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;

namespace Work_Hub.Controls;

/// <summary>العنصر المختار من قائمة البحث: الكود والنص المعروض.</summary>
public class SearchItemSelectedEventArgs : EventArgs
{
    public SearchItemSelectedEventArgs(string code, string name)
    {
        Code = code;
        Name = name;
    }

    public string Code { get; }
    public string Name { get; }
}

/// <summary>
/// قائمة اختيار بصندوق بحث (موظف، مشروع، مادة ...): اكتب لتصفية العناصر بالاسم أو الكود
/// أو الرقم الوظيفي، ثم Enter أو النقر للاختيار، وEsc للإغلاق.
/// </summary>
public partial class SearchControl : UserControl, IThemeable
{
    /// <summary>
    /// ToString supplies the text the list box shows.
    /// </summary>
    private sealed class Item
    {
        public string Display = "";
        public string Code = "";
        public override string ToString() => Display;
    }

    private readonly List<Item> _items = new();
    /// <summary>
    /// Remembered so AddItem can decide whether a newly added entry is visible under the current
    /// filter.
    /// </summary>
    private string _query = "";
    private int _language;

    public event EventHandler<SearchItemSelectedEventArgs> ItemSelected;
    public event EventHandler SearchClosed;

    public SearchControl()
    {
        InitializeComponent();
        // Set through the property setter so the direction and hint text follow the app language.
        Language = App.Language;
        ApplyTheme(App.IsDarkMode);
    }

    /// <summary>0 = عربي، 1 = English.</summary>
    public new int Language
    {
        get => _language;
        set
        {
            _language = value;
            // Any value other than 0 gives left-to-right English.
            FlowDirection = value == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            lblHint.Text = value == 0 ? "🔍 ابحث بالاسم أو الكود..." : "🔍 Search by name or code...";
        }
    }

    public void AddItem(string display, string code)
    {
        var item = new Item { Display = display ?? "", Code = code ?? "" };
        _items.Add(item);
        // An entry added while a query is typed appears only if it matches, keeping the list
        // consistent with Filter.
        if (Matches(item, _query))
        {
            lstItems.Items.Add(item);
            // The first visible entry becomes selected, so Enter works without using the arrow
            // keys.
            if (lstItems.SelectedIndex < 0) lstItems.SelectedIndex = 0;
        }
    }

    public void Clear()
    {
        _items.Clear();
        lstItems.Items.Clear();
        // Clearing the text raises TextChanged when it was not already empty, which reruns Filter
        // on the now empty list.
        txtSearch.Text = "";
    }

    /// <summary>يُستدعى عند فتح القائمة: يمسح البحث ويعرض كل العناصر ويضع المؤشر في صندوق البحث.</summary>
    public void Open()
    {
        txtSearch.Text = "";
        // Setting an already empty text raises no TextChanged, so Filter is called directly to
        // rebuild the full list.
        Filter();
        Focus();
    }

    public new void Focus()
    {
        // Deferred at input priority so the text box takes focus once the control has been shown.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
        {
            txtSearch.Focus();
            Keyboard.Focus(txtSearch);
        }));
    }

    public void ApplyTheme(bool isDarkMode)
    {
        var text = isDarkMode ? Brushes.White : ToBrush("#1E293B");
        mainBorder.Background = isDarkMode ? ToBrush("#1E293B") : Brushes.White;
        mainBorder.BorderBrush = ToBrush(isDarkMode ? "#475569" : "#CBD5E1");
        searchBorder.Background = ToBrush(isDarkMode ? "#334155" : "#F1F5F9");
        searchBorder.BorderBrush = ToBrush(isDarkMode ? "#475569" : "#CBD5E1");
        txtSearch.Foreground = text;
        txtSearch.CaretBrush = text;
        lblHint.Foreground = ToBrush(isDarkMode ? "#94A3B8" : "#64748B");
        lstItems.Foreground = text;
    }

    private SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    private static bool Matches(Item item, string q)
    {
        if (q.Length == 0) return true;
        // Display text matches by current culture ignoring case, the code by ordinal ignoring
        // case, and also whatever EmployeeNoCache.Matches accepts for the code.
        return item.Display.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0
               || item.Code.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
               || EmployeeNoCache.Matches(item.Code, q);
    }

    private void Filter()
    {
        _query = (txtSearch.Text ?? "").Trim();
        lstItems.Items.Clear();
        foreach (var item in _items)
            if (Matches(item, _query))
                lstItems.Items.Add(item);
        // After a rebuild the first match is selected and scrolled into view; with no matches
        // nothing is selected.
        if (lstItems.Items.Count > 0)
        {
            lstItems.SelectedIndex = 0;
            lstItems.ScrollIntoView(lstItems.SelectedItem);
        }
    }

    private void Choose(Item item)
    {
        // item is null when Enter is pressed with nothing selected.
        if (item == null) return;
        ItemSelected?.Invoke(this, new SearchItemSelectedEventArgs(item.Code, item.Display));
    }

    private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        lblHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
        Filter();
    }

    private void TxtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Down:
                // Down stops at the last entry and Up stops at the first.
                if (lstItems.SelectedIndex < lstItems.Items.Count - 1) lstItems.SelectedIndex++;
                break;
            case Key.Up:
                if (lstItems.SelectedIndex > 0) lstItems.SelectedIndex--;
                break;
            case Key.Enter:
                Choose(lstItems.SelectedItem as Item);
                break;
            case Key.Escape:
                SearchClosed?.Invoke(this, EventArgs.Empty);
                break;
            default:
                // Other keys return before Handled is set, so they still type into the box.
                return;
        }
        if (lstItems.SelectedItem != null) lstItems.ScrollIntoView(lstItems.SelectedItem);
        // Marking the key handled keeps arrows from moving the caret and Enter or Esc from
        // reaching other handlers.
        e.Handled = true;
    }

    private void LstItems_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            Choose(lstItems.SelectedItem as Item);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            SearchClosed?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }
    }

    private void LstItems_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var current = e.OriginalSource as DependencyObject;
        // Walks up from the clicked element to its ListBoxItem, using the logical tree for
        // non-visual elements such as text runs.
        while (current != null && current is not ListBoxItem)
            current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
        // A click outside any item, such as on the scrollbar, finds no container and chooses
        // nothing.
        if (current is ListBoxItem lbi && lstItems.ItemContainerGenerator.ItemFromContainer(lbi) is Item item)
            Choose(item);
    }
}
