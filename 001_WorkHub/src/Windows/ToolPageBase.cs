/*
 * Builds the shared frame for WPF tool pages made in code. The constructor stacks a header
 * (localized title, subtitle, Help and Close buttons), the protected Body panel that subclasses
 * fill, and a Status line inside a scrolling card. Subclasses supply HelpSections for the help
 * dialog and use the static helpers (Themed, Label, Section, Btn, MakeGrid) so their controls take
 * colours from dynamic resource keys. Msg reports results on the status line and as a toast.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;

namespace Work_Hub.Windows
{
    /// <summary>
    /// إطار مشترك لشاشات النظام المبنية بالكود (المستخدمون، سجل النشاط، النسخ الاحتياطى، عن البرنامج، الصيانة):
    /// رأس بالعنوان والوصف وزرى المساعدة والإغلاق، ثم محتوى الشاشة (Body) وسطر الحالة.
    /// </summary>
    public abstract class ToolPageBase : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Language and dark mode are read from App once, when the page is built. Ar is true only
        /// for language 0, and because _language is readonly, a later language switch does not
        /// re-localize an open page.
        /// </summary>
        protected readonly int _language = App.Language;
        protected bool _isDarkMode = App.IsDarkMode;
        protected bool Ar => _language == 0;
        protected readonly StackPanel Body = new StackPanel();
        protected readonly TextBlock Status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        private readonly string _icon, _titleAr, _titleEn, _accent;

        protected ToolPageBase(string icon, string accent, string titleAr, string titleEn, string subAr, string subEn)
        {
            _icon = icon; _accent = accent; _titleAr = titleAr; _titleEn = titleEn;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            var head = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
            // Close is docked before Help, so Close takes the outer edge and Help sits just inside
            // it (both mirrored under RightToLeft). The titles panel, added last, fills the
            // remaining width.
            var close = Btn("✕", "#EF4444", (s, e) => ClosePage()); close.MinWidth = 36;
            DockPanel.SetDock(close, Dock.Right); head.Children.Add(close);
            var help = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (s, e) => ShowHelp());
            DockPanel.SetDock(help, Dock.Right); head.Children.Add(help);
            var titles = new StackPanel();
            titles.Children.Add(Themed(new TextBlock { Text = icon + " " + (Ar ? titleAr : titleEn), FontSize = 20, FontWeight = FontWeights.Bold }, "ValueForegroundBrush"));
            titles.Children.Add(Themed(new TextBlock { Text = Ar ? subAr : subEn, FontSize = 13, Margin = new Thickness(0, 2, 0, 0) }, "LabelForegroundBrush"));
            head.Children.Add(titles);

            var sp = new StackPanel();
            sp.Children.Add(head);
            sp.Children.Add(Body);
            sp.Children.Add(Status);
            var card = new Border { CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15),
                Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = sp } };
            // Resource references rather than fixed brushes let the card and page background
            // follow changes to those resource keys without rebuilding the tree.
            card.SetResourceReference(Border.BackgroundProperty, "CardBackgroundBrush");
            var root = new Grid();
            root.SetResourceReference(Panel.BackgroundProperty, "PageBackgroundBrush");
            root.Children.Add(card);
            Content = root;
            ThemeHelper.Apply(this, _isDarkMode);
        }

        /// <summary>أقسام المساعدة (عنوان، نص) باللغة الحالية.</summary>
        protected abstract List<(string, string)> HelpSections();

        private void ShowHelp()
        {
            // HelpSections is called on every click, so the dialog shows the subclass's sections
            // as they are at that moment, with the title in the header's language.
            var w = new InfoHelpWindow(_language, Ar ? _titleAr : _titleEn, _icon, _accent, HelpSections());
            // A failure while setting the owner is ignored, so the dialog still opens, only
            // without an owner.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }

        public virtual void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
        }

        protected void ClosePage()
        {
            // Inside the main desktop window, closing goes through CloseCurrentPage. A page placed
            // directly in another ContentControl is removed by clearing that control. In any other
            // placement nothing happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        protected void Msg(string m, bool ok)
        {
            // ok picks the prefix and colour: true gives a green "● " and false a red "⚠ ". The
            // toast is best effort, and its errors never stop the status line from updating.
            Status.Text = (ok ? "● " : "⚠ ") + m;
            Status.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed;
            try { Toast.Status(this, m, ok); } catch { }
        }

        protected static T Themed<T>(T el, string foregroundKey) where T : FrameworkElement
        {
            // TextBlock.ForegroundProperty is the inherited text foreground that
            // Control.Foreground shares, so this key also colours text inside elements that are
            // not TextBlocks.
            el.SetResourceReference(TextBlock.ForegroundProperty, foregroundKey);
            return el;
        }

        protected static TextBlock Label(string text) =>
            Themed(new TextBlock { Text = text, Margin = new Thickness(0, 8, 0, 3), TextWrapping = TextWrapping.Wrap }, "LabelForegroundBrush");

        protected static TextBlock Section(string text) =>
            Themed(new TextBlock { Text = text, FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 14, 0, 6) }, "ValueForegroundBrush");

        protected static Button Btn(string text, string color, RoutedEventHandler click)
        {
            // color is a brush string such as "#EF4444", parsed by BrushConverter. A string it
            // cannot parse throws here, while the page is being built.
            var b = new Button { Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand };
            b.Click += click;
            return b;
        }

        protected static DataGrid MakeGrid(double minHeight = 300)
        {
            var g = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, MinHeight = minHeight, MaxHeight = 520 };
            // Properties whose names start with an underscore get no column, so bound rows can
            // carry helper values that stay hidden.
            g.AutoGeneratingColumn += (s, e) => { if (e.PropertyName.StartsWith("_")) e.Cancel = true; };
            g.SetResourceReference(Control.BackgroundProperty, "CardBackgroundBrush");
            g.SetResourceReference(DataGrid.RowBackgroundProperty, "GridRowBrush");
            g.SetResourceReference(DataGrid.AlternatingRowBackgroundProperty, "GridAltRowBrush");
            g.SetResourceReference(Control.ForegroundProperty, "GridTextBrush");
            return g;
        }
    }
}
