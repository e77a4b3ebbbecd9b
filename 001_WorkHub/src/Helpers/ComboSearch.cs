/*
 * Makes chosen ComboBoxes editable and filterable as the user types. RegisterAutoAttach hooks the
 * Loaded event of every ComboBox and passes matching boxes to Attach, which wires text, selection,
 * focus, mouse and key handlers to each box. Every attached box has its own State. Its Updating
 * flag stops the handlers from reacting to changes that ApplyFilter and ClearFilter make
 * themselves. Filtering sets a Filter predicate on the default collection view of ItemsSource, and
 * ClearFilter removes it while keeping the current selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// بحث داخل القوائم المنسدلة: اكتب في القائمة المفتوحة لتصفية العناصر بالعربية والإنجليزية.
    /// التصفية تتم أثناء الكتابة، وتُزال عند اختيار عنصر أو مغادرة الحقل.
    /// </summary>
    public static class ComboSearch
    {
        /// <summary>
        /// Per-box flags: Updating is true while the helper itself changes selection, text or
        /// filter; Focused is true from the first focus until focus fully leaves the box.
        /// </summary>
        private sealed class State
        {
            public bool Updating;
            public bool Focused;
        }

        /// <summary>
        /// Keys each State by its ComboBox without keeping the box alive. An entry also marks a box
        /// as already attached, so Attach wires the handlers only once per box.
        /// </summary>
        private static readonly ConditionalWeakTable<ComboBox, State> _states =
            new ConditionalWeakTable<ComboBox, State>();

        /// <summary>
        /// يفعّل البحث التلقائي على كل القوائم التي اسمها يحوي project أو location أو site.
        /// </summary>
        public static void RegisterAutoAttach()
        {
            // The class handler runs for every ComboBox each time it loads, including reloads. The
            // table lookup below turns the repeated Loaded events into no-ops.
            EventManager.RegisterClassHandler(
                typeof(ComboBox),
                FrameworkElement.LoadedEvent,
                new RoutedEventHandler((s, e) =>
                {
                    // Any exception is swallowed, so one odd box cannot break loading of the view.
                    try
                    {
                        var cmb = s as ComboBox;
                        if (cmb == null || _states.TryGetValue(cmb, out _)) return;
                        string name = cmb.Name ?? "";
                        // Boxes without a Name are never auto-attached.
                        if (name.Length == 0) return;
                        if (name.IndexOf("project", StringComparison.OrdinalIgnoreCase) < 0
                            && name.IndexOf("location", StringComparison.OrdinalIgnoreCase) < 0
                            && name.IndexOf("site", StringComparison.OrdinalIgnoreCase) < 0) return;

                        // ComboBox صفوف السحب/الصرف فيها ItemTemplate (قائمة تظليل بأزرار):
                        // تفعيل IsEditable/البحث يربك النص والقائمة وقت التنقل — نستثنيها.
                        if (cmb.ItemTemplate != null || cmb.ItemTemplateSelector != null) return;

                        // A Tag of "nosearch", in any letter case, opts a box out.
                        if (string.Equals(cmb.Tag as string, "nosearch", StringComparison.OrdinalIgnoreCase)) return;
                        Attach(cmb);
                    }
                    catch { }
                }));
        }

        /// <summary>
        /// When Attach is called directly, the name, template and Tag checks are skipped; it
        /// returns early only on null or an already attached box.
        /// </summary>
        public static void Attach(ComboBox cmb)
        {
            if (cmb == null || _states.TryGetValue(cmb, out _)) return;
            var st = new State();
            _states.Add(cmb, st);

            // IsEditable يفعّل صندوق نص داخل نفس الحقل بدون تغيير شكل أي قائمة.
            cmb.IsEditable = true;
            cmb.IsTextSearchEnabled = false;   // لا نريد بحث الحرف الأول الإنجليزي داخل عربي
            // Keeps the drop-down open while the user edits the text.
            cmb.StaysOpenOnEdit = true;

            cmb.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent,
                new System.Windows.Controls.TextChangedEventHandler((_, _) =>
                {
                    // Reacts only to text typed while focus is inside the box; changes made inside
                    // Updating blocks are ignored.
                    if (st.Updating || !cmb.IsKeyboardFocusWithin) return;
                    string q = cmb.Text ?? "";

                    // إن كان النص هو نص العنصر المحدد نفسه فلا حاجة للتصفية.
                    if (cmb.SelectedItem != null
                        && string.Equals(Display(cmb, cmb.SelectedItem), q, StringComparison.CurrentCultureIgnoreCase))
                        return;

                    // Example: the selected item shows "Riyadh" and the user types "ri". The texts
                    // differ, so ApplyFilter clears the selection and leaves only items containing
                    // "ri".
                    ApplyFilter(cmb, st, q);
                    if (!cmb.IsDropDownOpen) cmb.IsDropDownOpen = true;
                }));

            cmb.SelectionChanged += (_, _) =>
            {
                // Selection changes made by the helper are ignored; a real pick removes the filter
                // but leaves the text as it is.
                if (st.Updating) return;
                if (cmb.SelectedItem != null) ClearFilter(cmb, st, keepText: true);
            };

            cmb.LostKeyboardFocus += (_, _) =>
            {
                // Focus moving between the inner text box and the drop-down also raises this
                // event; such internal moves are ignored.
                if (cmb.IsKeyboardFocusWithin) return;
                // Resetting Focused lets the next entry into the box select all the text again.
                st.Focused = false;
                ClearFilter(cmb, st, keepText: false);
            };

            // الضغط داخل صندوق النص يفتح القائمة إن كانت مغلقة.
            cmb.PreviewMouseLeftButtonUp += (_, e) =>
            {
                // EditBox is null until the template has been applied.
                var edit = EditBox(cmb);
                if (edit != null && e.OriginalSource is System.Windows.DependencyObject src
                    && IsInside(src, edit) && !cmb.IsDropDownOpen)
                    cmb.IsDropDownOpen = true;
            };

            // التركيز الأول فقط يحدّد كل النص: يسمح بالكتابة المباشرة فوقه.
            cmb.GotKeyboardFocus += (_, _) =>
            {
                if (st.Focused) return;
                st.Focused = true;
                var tb = EditBox(cmb);
                if (tb != null)
                    cmb.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try { tb.SelectAll(); } catch { }
                    }), DispatcherPriority.Input);
            };

            // عند وجود عنصر واحد فقط مطابق للكود/الاسم، يمكن تحديده بـ Enter.
            cmb.KeyDown += (_, e) =>
            {
                // Enter is handled only while nothing is selected, which is the state after
                // ApplyFilter clears the selection.
                if (e.Key != Key.Enter || cmb.SelectedItem != null) return;
                var view = CollectionViewSource.GetDefaultView(cmb.ItemsSource);
                if (view == null) return;
                object only = null;
                int count = 0;
                foreach (var item in view)
                {
                    only = item;
                    // Counting stops at two, because only the case of exactly one visible item
                    // matters.
                    if (++count > 1) break;
                }
                if (count == 1)
                {
                    // Setting SelectedItem raises SelectionChanged, and its handler then clears
                    // the filter and shows the item's text.
                    cmb.SelectedItem = only;
                    cmb.IsDropDownOpen = false;
                    e.Handled = true;
                }
            };
        }

        private static TextBox EditBox(ComboBox cmb)
        {
            // PART_EditableTextBox is the named text-box part of the standard WPF ComboBox
            // template.
            return cmb.Template?.FindName("PART_EditableTextBox", cmb) as TextBox;
        }

        private static bool IsInside(System.Windows.DependencyObject src, System.Windows.DependencyObject parent)
        {
            var cur = src;
            while (cur != null)
            {
                if (cur == parent) return true;
                // Visual and Visual3D nodes step through their visual parent; other elements, such
                // as text content, step through their logical parent.
                cur = (cur is System.Windows.Media.Visual || cur is System.Windows.Media.Media3D.Visual3D)
                    ? System.Windows.Media.VisualTreeHelper.GetParent(cur)
                    : System.Windows.LogicalTreeHelper.GetParent(cur);
            }
            return false;
        }

        private static void ApplyFilter(ComboBox cmb, State st, string q)
        {
            var view = CollectionViewSource.GetDefaultView(cmb.ItemsSource);
            if (view == null) return;

            st.Updating = true;
            try
            {
                // الكتابة دائماً للفلترة، لا للمطابقة مع أول عنصر.
                // هذا يمنع قفز العناصر أو العمل خارج القائمة.
                if (cmb.SelectedItem != null)
                {
                    // The text is saved and written back because clearing the selection can change
                    // it. The caret then moves to the end, so typing continues in place.
                    var keep = cmb.Text;
                    cmb.SelectedItem = null;
                    cmb.Text = keep;
                    var tbKeep = cmb.Template?.FindName("PART_EditableTextBox", cmb) as System.Windows.Controls.TextBox;
                    if (tbKeep != null) tbKeep.CaretIndex = keep?.Length ?? 0;
                }

                // The query is trimmed, and an empty query removes the filter. Example: "  12 "
                // keeps items whose display text contains "12" (ignoring case) or whose value
                // EmployeeNoCache.Matches with "12".
                string qq = (q ?? "").Trim();
                view.Filter = qq.Length == 0
                    ? null
                    : new Predicate<object>(o => Display(cmb, o).IndexOf(qq, StringComparison.CurrentCultureIgnoreCase) >= 0
                        || EmployeeNoCache.Matches(ValueOf(cmb, o), qq));
            }
            finally
            {
                // Updating is reset even if setting the filter throws.
                st.Updating = false;
            }
        }

        private static void ClearFilter(ComboBox cmb, State st, bool keepText)
        {
            var view = CollectionViewSource.GetDefaultView(cmb.ItemsSource);
            st.Updating = true;
            try
            {
                // The selection is captured before the filter is removed, because refreshing the
                // view can drop it. If that happens, the same object is put back.
                object current = cmb.SelectedItem;
                if (view != null && view.Filter != null)
                    view.Filter = null;
                if (current != null && !ReferenceEquals(cmb.SelectedItem, current))
                    cmb.SelectedItem = current;

                // With a selection, the text always becomes its display text. Without one,
                // keepText false empties the text and keepText true leaves it unchanged.
                if (!keepText || current != null)
                    cmb.Text = current != null ? Display(cmb, current) : "";
            }
            finally
            {
                st.Updating = false;
            }
        }

        /// <summary>
        /// Reads the member named by SelectedValuePath, either as a public property or as a
        /// DataRowView column. It returns an empty string when there is no path or no match.
        /// </summary>
        private static string ValueOf(ComboBox cmb, object item)
        {
            if (item == null) return "";
            var path = cmb.SelectedValuePath;
            if (string.IsNullOrEmpty(path)) return "";
            var pi = item.GetType().GetProperty(path, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (pi != null) return pi.GetValue(item)?.ToString() ?? "";
            if (item is System.Data.DataRowView drv && drv.Row.Table.Columns.Contains(path))
                return drv[path]?.ToString() ?? "";
            return "";
        }

        /// <summary>
        /// Resolves DisplayMemberPath the same way as ValueOf, then falls back to ComboBoxItem
        /// content and finally to ToString.
        /// </summary>
        private static string Display(ComboBox cmb, object item)
        {
            if (item == null) return "";
            var path = cmb.DisplayMemberPath;
            if (!string.IsNullOrEmpty(path))
            {
                var pi = item.GetType().GetProperty(path, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (pi != null) return pi.GetValue(item)?.ToString() ?? "";
                if (item is System.Data.DataRowView drv && drv.Row.Table.Columns.Contains(path))
                    return drv[path]?.ToString() ?? "";
            }
            if (item is ComboBoxItem cbi) return cbi.Content?.ToString() ?? "";
            return item.ToString() ?? "";
        }
    }
}
