/*
 * Builds, entirely in code, a modal window with one checkbox per grid column, a company option
 * checkbox for admins, and one button for each action the flags allow. Every action button records
 * the chosen action, copies each column checkbox into Selection by column key, captures the
 * company option (null when it is not shown), and closes with DialogResult true. Cancel closes
 * without filling any of these. The caller reads Action, Selection and CompanyOptionValue after
 * ShowDialog and does the saving through GridColumnLayout. Language 0 gives Arabic text with
 * right-to-left flow, and App.IsDarkMode picks the colours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Services
{
    /// <summary>
    /// نافذة اختيار أعمدة الجدول: مربع لكل عمود، خيار الشركة، وزر لكل إجراء تسمح به الصلاحيات
    /// (حفظ لي / حفظ للشركة / التخطيط المختصر / العودة لإعداد الشركة / إلغاء إعداد الشركة).
    /// الحفظ نفسه على المستدعي (GridColumnLayout).
    /// </summary>
    public class GridColumnsDialog : Window
    {
        /// <summary>
        /// Set only by a button click. After Cancel, Action keeps its default, which is ApplyPreset
        /// as the first member, so callers must check the dialog result before acting on it.
        /// </summary>
        public enum DialogAction { ApplyPreset, SaveUser, SaveCompany, ResetUser, ClearCompany }

        public DialogAction Action { get; private set; }
        /// <summary>
        /// Filled only when an action button is clicked, so it stays empty after Cancel.
        /// </summary>
        public Dictionary<string, bool> Selection { get; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>قيمة خيار الشركة (للمسؤول فقط؛ null لغيره).</summary>
        public bool? CompanyOptionValue { get; private set; }

        /// <summary>
        /// columns gives key, caption and initial tick in display order. hasUser and hasCompany say
        /// whether saved user and company layouts exist, and together with isAdmin they decide
        /// which buttons are added.
        /// </summary>
        public GridColumnsDialog(List<(string Key, string Header, bool Visible)> columns, int language, bool isAdmin,
                                 bool hasUser, bool hasCompany, (string Text, bool Value) companyOption, string presetText)
        {
            // Any language value other than 0 gets English text and left-to-right flow.
            bool ar = language == 0;
            Title = ar ? "الأعمدة الظاهرة" : "Visible columns";
            // Width is fixed and the height follows the content.
            Width = 460; SizeToContent = SizeToContent.Height; ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Background = App.IsDarkMode ? TB("#1E293B") : Brushes.White;
            Foreground = App.IsDarkMode ? TB("#E2E8F0") : TB("#1E293B");

            // Each box is paired with its column key, so the click handler maps ticks back to keys
            // without relying on captions.
            var checks = new List<(string Key, CheckBox Box)>();
            var list = new StackPanel();
            foreach (var c in columns)
            {
                var cb = new CheckBox { Content = c.Header, IsChecked = c.Visible, Foreground = Foreground, Margin = new Thickness(0, 3, 0, 3) };
                checks.Add((c.Key, cb));
                list.Children.Add(cb);
            }
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = ar ? "اختر الأعمدة الظاهرة في الجدول:" : "Choose the columns shown in the grid:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8) });
            // The column list scrolls beyond 360 units, so a long column set keeps the window a
            // manageable height.
            panel.Children.Add(new ScrollViewer { Content = list, MaxHeight = 360, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            // Stays null for non-admins; the click handler turns that into a null
            // CompanyOptionValue.
            CheckBox chkOption = null;
            if (isAdmin)
            {
                chkOption = new CheckBox { Content = new TextBlock { Text = companyOption.Text, TextWrapping = TextWrapping.Wrap }, IsChecked = companyOption.Value, Foreground = Foreground, Margin = new Thickness(0, 12, 0, 0) };
                panel.Children.Add(chkOption);
            }

            var buttons = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
            // Local helper that creates one coloured action button bound to a DialogAction and
            // adds it to the wrap panel.
            void Add(string text, string color, DialogAction action)
            {
                var b = new Button { Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, MinHeight = 32, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 8, 8),
                                     Background = TB(color), Foreground = Brushes.White, Cursor = System.Windows.Input.Cursors.Hand };
                b.Click += (s, e) =>
                {
                    Action = action;
                    // Only a checked box counts as visible; unchecked and indeterminate both store
                    // false.
                    foreach (var (k, cb) in checks) Selection[k] = cb.IsChecked == true;
                    CompanyOptionValue = chkOption == null ? null : chkOption.IsChecked == true;
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // ShowDialog return true.
                    DialogResult = true;
                };
                buttons.Children.Add(b);
            }
            // "Save for me" is the only action offered to every user.
            Add(ar ? "💾 حفظ لي" : "💾 Save for me", "#2563EB", DialogAction.SaveUser);
            if (isAdmin) Add(ar ? "🏢 حفظ كافتراضى للشركة" : "🏢 Save as company default", "#16A34A", DialogAction.SaveCompany);
            // Offered only when a user layout exists, since there is otherwise nothing to drop.
            if (hasUser) Add(ar ? "↩ العودة لإعداد الشركة" : "↩ Back to the company layout", "#64748B", DialogAction.ResetUser);
            // Removing the company layout needs both admin rights and an existing company layout.
            if (isAdmin && hasCompany) Add(ar ? "🗑 إلغاء إعداد الشركة" : "🗑 Remove the company layout", "#DC2626", DialogAction.ClearCompany);
            // The preset button appears only for admins and only when the caller supplies its
            // caption.
            if (isAdmin && !string.IsNullOrEmpty(presetText)) Add(presetText, "#7C3AED", DialogAction.ApplyPreset);
            // IsCancel makes both this button and the Escape key close the dialog with a false
            // result.
            var cancel = new Button { Content = ar ? "إلغاء" : "Cancel", MinHeight = 32, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 8, 8), IsCancel = true };
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// Parses a hex colour string into a new brush; an unparsable string throws.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
