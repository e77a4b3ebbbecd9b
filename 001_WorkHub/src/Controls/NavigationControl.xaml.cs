/*
 * A WPF side-navigation user control that draws a three-level menu (category, subcategory, leaf
 * item) into a TreeView from NavCategory data. It can filter the menu by search text, switch
 * between a narrow collapsed width and a wider expanded width, show Arabic or English text, and
 * paint dark or light colours. Setting MenuData stores the list as both the shown list and the
 * unfiltered list, then rebuilds the tree. Searching rebuilds from the unfiltered list, and every
 * rebuild reapplies the current theme. Selecting a leaf raises NavigationItemClicked, while the
 * header buttons only forward their clicks as events. The methods share the fields _language,
 * _isCollapsed, _isDarkMode, _currentLeaf and _isNavigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Controls
{
    /// <summary>
    /// مصدر النافيجيشن كنترول - مع دعم متعدد المستويات والبحث
    /// </summary>
    public partial class NavigationControl : UserControl
    {
        #region Events
        /// <summary>
        /// Raised only when a NavMenuItem-tagged leaf is selected in the selection handler;
        /// selecting a category or subcategory never raises it.
        /// </summary>
        public event EventHandler<NavItemClickedEventArgs>? NavigationItemClicked;
        /// <summary>
        /// Carries the trimmed, lower-cased search text and is raised after the tree has already
        /// been filtered and rebuilt.
        /// </summary>
        public event EventHandler<string>? SearchTextChanged;
        /// <summary>
        /// LanguageClicked, MinimizeClicked, CloseClicked and BackClicked only forward button
        /// clicks. The control changes nothing itself, so the host must react, for example by
        /// setting Language.
        /// </summary>
        public event EventHandler? LanguageClicked;
        public event EventHandler? MinimizeClicked;
        public event EventHandler? CloseClicked;
        public event EventHandler? BackClicked;
        /// <summary>
        /// Raised with the new flag on every ToggleCollapse call, even when the value is unchanged.
        /// </summary>
        public event EventHandler<bool>? CollapseStateChanged;
        #endregion

        #region Properties
        /// <summary>
        /// The list currently drawn. After a non-empty search it holds newly built copies, not the
        /// caller's objects.
        /// </summary>
        private List<NavCategory> _menuData = new();
        /// <summary>
        /// Unfiltered source that searches start from. It holds the same list instance the caller
        /// assigned to MenuData.
        /// </summary>
        private List<NavCategory> _originalMenuData = new();

        /// <summary>
        /// Title, UserName and CompanyYear have no backing fields; they read and write the XAML
        /// text blocks directly.
        /// </summary>
        public string Title
        {
            get => txtTitle.Text;
            set => txtTitle.Text = value;
        }

        public string UserName
        {
            get => txtUserName.Text;
            set => txtUserName.Text = value;
        }

        public string CompanyYear
        {
            get => txtCompanyYear.Text;
            set => txtCompanyYear.Text = value;
        }

        /// <summary>
        /// 0 selects Arabic names and right-to-left layout; any other value selects English. The
        /// default of 1 means English.
        /// </summary>
        private int _language = 1;
        public int Language
        {
            get => _language;
            set
            {
                // Each assignment rebuilds the whole tree through ApplyLanguage, even when the
                // value is unchanged.
                _language = value;
                ApplyLanguage();
            }
        }

        private bool _isCollapsed = false;
        public bool IsCollapsed
        {
            get => _isCollapsed;
            // Going through ToggleCollapse means that setting this resizes the control, hides
            // header parts and raises CollapseStateChanged.
            set => ToggleCollapse(value);
        }

        private double _collapsedWidth = 70;
        public double CollapsedWidth
        {
            get => _collapsedWidth;
            // Values outside the open range 50 to 150 are silently ignored; 50 and 150 themselves
            // are also rejected. A new value only takes effect the next time ApplyCollapseState
            // runs.
            set { if (value > 50 && value < 150) _collapsedWidth = value; }
        }

        private double _expandedWidth = 280;
        public double ExpandedWidth
        {
            get => _expandedWidth;
            // Accepts only values strictly between 200 and 400. The current Width is not changed
            // here; the new value is used when the control is next expanded.
            set { if (value > 200 && value < 400) _expandedWidth = value; }
        }

        public List<NavCategory> MenuData
        {
            get => _menuData;
            set
            {
                // Both fields point to the same list, so filtering never loses the full menu. A
                // null value makes BuildTreeView throw when it enumerates the list.
                _menuData = value;
                _originalMenuData = value;
                BuildTreeView();
            }
        }
        #endregion

        #region Navigation State Variables
        /// <summary>
        /// Re-entrancy guard. Setting IsSelected inside the selection handler raises
        /// SelectedItemChanged again, and this flag makes that nested call return at once.
        /// </summary>
        private bool _isNavigating = false;
        /// <summary>
        /// The last selected leaf, kept so that its highlight can be removed on the next selection
        /// and restored after a theme change.
        /// </summary>
        private TreeViewItem? _currentLeaf = null;
        /// <summary>
        /// Starts as dark, so the first BuildTreeView paints dark colours.
        /// </summary>
        private bool _isDarkMode = true;
        #endregion

        public NavigationControl()
        {
            InitializeComponent();
            // Width is always 280 at construction, because ExpandedWidth can only be changed after
            // this runs.
            this.Width = _expandedWidth;
        }

        #region TreeView Building
        private void BuildTreeView()
        {
            // Clearing discards every existing TreeViewItem, including the one held in
            // _currentLeaf, along with all expand state.
            navTreeView.Items.Clear();

            foreach (var category in _menuData)
            {
                var categoryItem = CreateCategoryItem(category);
                navTreeView.Items.Add(categoryItem);
            }

            // Headers are created with fixed text colours, so the theme is reapplied after each
            // rebuild to recolour them by level and by mode.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// category.Color must be a string that BrushConverter can parse, such as "#3B82F6";
        /// otherwise ConvertFrom throws and the build stops part-way.
        /// </summary>
        private TreeViewItem CreateCategoryItem(NavCategory category)
        {
            var categoryItem = new TreeViewItem
            {
                Tag = category,
                IsExpanded = false
            };

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };

            // ============ الأيقونة مع دعم الصور ============
            var iconBorder = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(8),
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom(category.Color),
                Margin = new Thickness(0, 0, 10, 0)
            };

            // الأيقونة الرئيسية
            if (!string.IsNullOrEmpty(category.Image))
            {
                // The image is loaded as a pack URI under Images/. Only exceptions raised while
                // the Uri and BitmapImage are constructed fall back to the Icon text.
                try
                {
                    var iconImage = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(
                            new Uri($"pack://application:,,,/Images/{category.Image}", UriKind.Absolute)),
                        Width = 20,
                        Height = 20,
                        Stretch = Stretch.Uniform
                    };
                    iconBorder.Child = iconImage;
                }
                catch
                {
                    iconBorder.Child = new TextBlock
                    {
                        Text = category.Icon,
                        FontSize = 16,
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                }
            }
            else
            {
                iconBorder.Child = new TextBlock
                {
                    Text = category.Icon,
                    FontSize = 16,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            // The name is fixed at creation, so a language change needs a rebuild, which
            // ApplyLanguage performs.
            var nameText = new TextBlock
            {
                Text = _language == 0 ? category.NameAr : category.NameEn,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Order matters: the icon must be child 0 and the name child 1, because the collapsed
            // style hides every child from index 1 onward.
            headerPanel.Children.Add(iconBorder);
            headerPanel.Children.Add(nameText);

            categoryItem.Header = headerPanel;

            foreach (var subCat in category.SubCategories)
            {
                // Subcategories receive the category's colour string rather than a colour of their
                // own.
                var subItem = CreateSubCategoryItem(subCat, category.Color);
                categoryItem.Items.Add(subItem);
            }

            return categoryItem;
        }

        /// <summary>
        /// Builds the second level. Its icon background is the inherited colour at alpha 200 of
        /// 255.
        /// </summary>
        private TreeViewItem CreateSubCategoryItem(NavSubCategory subCat, string parentColor)
        {
            var subItem = new TreeViewItem
            {
                Tag = subCat,
                IsExpanded = false
            };

            var subHeaderPanel = new StackPanel { Orientation = Orientation.Horizontal };

            var parentColorObj = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(parentColor);
            // Example: a parent colour of "#3B82F6" parses to R 59, G 130, B 246, so the
            // background becomes ARGB (200, 59, 130, 246).
            var bgColor = System.Windows.Media.Color.FromArgb(200, parentColorObj.R, parentColorObj.G, parentColorObj.B);

            // ============ أيقونة التصنيف الفرعي مع دعم الصور ============
            var subIconBorder = new Border
            {
                Width = 28,
                Height = 28,
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(bgColor),
                Margin = new Thickness(0, 5, 8, 0)
            };

            if (!string.IsNullOrEmpty(subCat.Image))
            {
                // Uses the same fallback rule as the category icon: if construction throws, the
                // Icon text is shown instead.
                try
                {
                    var subIconImage = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(
                            new Uri($"pack://application:,,,/Images/{subCat.Image}", UriKind.Absolute)),
                        Width = 22,
                        Height = 22,
                        Stretch = Stretch.Uniform
                    };
                    subIconBorder.Child = subIconImage;
                }
                catch
                {
                    subIconBorder.Child = new TextBlock
                    {
                        Text = subCat.Icon,
                        FontSize = 14,
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                }
            }
            else
            {
                subIconBorder.Child = new TextBlock
                {
                    Text = subCat.Icon,
                    FontSize = 14,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            // RGB 226, 232, 240 is #E2E8F0, the same value that UpdateTreeViewColors uses for
            // subcategories in dark mode.
            var subNameText = new TextBlock
            {
                Text = _language == 0 ? subCat.NameAr : subCat.NameEn,
                FontSize = 14,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 232, 240)),
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center
            };

            subHeaderPanel.Children.Add(subIconBorder);
            subHeaderPanel.Children.Add(subNameText);

            subItem.Header = subHeaderPanel;

            foreach (var item in subCat.Items)
            {
                // Leaves receive the category's colour string, so all three levels share one hue
                // and differ only in alpha.
                var leafItem = CreateMenuItemView(item, parentColor);
                subItem.Items.Add(leafItem);
            }

            return subItem;
        }

        /// <summary>
        /// Builds a leaf with no children. Its NavMenuItem tag is what makes a selection raise
        /// NavigationItemClicked.
        /// </summary>
        private TreeViewItem CreateMenuItemView(NavMenuItem menuItem, string parentColor)
        {
            var leafItem = new TreeViewItem { Tag = menuItem };

            var itemPanel = new StackPanel { Orientation = Orientation.Horizontal };

            var parentColorObj = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(parentColor);
            // Alpha 160 makes the leaf icon more transparent than the subcategory icon at 200.
            var itemBgColor = System.Windows.Media.Color.FromArgb(160, parentColorObj.R, parentColorObj.G, parentColorObj.B);

            var itemIconBorder = new Border
            {
                Width = 25,
                Height = 25,
                CornerRadius = new CornerRadius(5),
                Background = new SolidColorBrush(itemBgColor),
                Margin = new Thickness(0, 6, 8, 0)
            };

            // ============ أيقونة العنصر مع دعم الصور ============
            if (!string.IsNullOrEmpty(menuItem.Image))
            {
                try
                {
                    var itemIconImage = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(
                            new Uri($"pack://application:,,,/Images/{menuItem.Image}", UriKind.Absolute)),
                        Width = 20,
                        Height = 20,
                        Stretch = Stretch.Uniform
                    };
                    itemIconBorder.Child = itemIconImage;
                }
                catch
                {
                    itemIconBorder.Child = new TextBlock
                    {
                        Text = menuItem.Icon,
                        FontSize = 12,
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                }
            }
            else
            {
                itemIconBorder.Child = new TextBlock
                {
                    Text = menuItem.Icon,
                    FontSize = 12,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            // RGB 203, 213, 225 is #CBD5E1, the dark-mode leaf colour that is also used to
            // un-highlight a previously selected leaf.
            var itemNameText = new TextBlock
            {
                Text = _language == 0 ? menuItem.NameAr : menuItem.NameEn,
                FontSize = 13,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(203, 213, 225)),
                VerticalAlignment = VerticalAlignment.Center
            };

            itemPanel.Children.Add(itemIconBorder);
            itemPanel.Children.Add(itemNameText);

            leafItem.Header = itemPanel;

            return leafItem;
        }
        #endregion

        #region TreeView Event Handlers
        private void NavTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Returns when called from inside a selection already in progress, including
            // selections made synchronously by NavigationItemClicked handlers.
            if (_isNavigating) return;
            if (e.NewValue == null) return;

            // BuildTreeView adds TreeViewItem objects directly, so NewValue is the item container
            // itself and not a data object.
            if (e.NewValue is TreeViewItem item)
            {
                _isNavigating = true;

                try
                {
                    var menuItem = item.Tag as NavMenuItem;

                    if (menuItem != null)
                    {
                        if (_currentLeaf != null && _currentLeaf != item)
                        {
                            // Resets the previous leaf to the normal leaf colour for the current
                            // theme. If the tree was rebuilt since, this recolours a detached
                            // item.
                            SetItemTextColor(_currentLeaf, _isDarkMode ? ToBrush("#CBD5E1") : ToBrush("#424c59"));
                        }

                        // Setting IsSelected here raises a nested SelectedItemChanged, which the
                        // guard absorbs.
                        item.IsSelected = true;
                        SetItemTextColor(item, Brushes.White);
                        _currentLeaf = item;

                        // Raised while _isNavigating is still true, so a SelectItem call from a
                        // handler selects the item without raising this event again.
                        NavigationItemClicked?.Invoke(this, new NavItemClickedEventArgs(menuItem));
                    }
                    else if (item.HasItems)
                    {
                        // Clicking a category or subcategory toggles its expansion. Deselecting it
                        // lets a later click on the same header change the selection and toggle it
                        // again.
                        item.IsExpanded = !item.IsExpanded;
                        item.IsSelected = false;
                    }
                }
                finally
                {
                    // The finally block resets the guard even when a NavigationItemClicked handler
                    // throws.
                    _isNavigating = false;
                }
            }
        }

        private void SetItemTextColor(TreeViewItem item, Brush brush)
        {
            item.Foreground = brush;

            var headerPanel = item.Header as StackPanel;
            if (headerPanel != null)
            {
                foreach (var child in headerPanel.Children)
                {
                    // The length test skips text blocks of two characters or fewer, so fallback
                    // icon text stays white. A name that short is skipped as well.
                    if (child is TextBlock textBlock && textBlock.Text.Length > 2)
                    {
                        textBlock.Foreground = brush;
                    }
                }
            }
        }

        /// <summary>
        /// Closes and deselects at most two ancestor levels, the parent and the grandparent, which
        /// covers a leaf's subcategory and category.
        /// </summary>
        private void CollapseParents(TreeViewItem item)
        {
            var parent = GetParentTreeViewItem(item);
            if (parent != null)
            {
                parent.IsExpanded = false;
                parent.IsSelected = false;

                var grandParent = GetParentTreeViewItem(parent);
                if (grandParent != null)
                {
                    grandParent.IsExpanded = false;
                    grandParent.IsSelected = false;
                }
            }
        }

        private TreeViewItem? GetParentTreeViewItem(TreeViewItem item)
        {
            // Walks up the visual tree until it finds a TreeViewItem. A top-level item climbs past
            // the TreeView to the root and gets null, as does an item that is not yet in the
            // visual tree.
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
        #endregion

        #region Search Functionality
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The lower-cased, trimmed text drives both the filter and the SearchTextChanged
            // event.
            string searchText = txtSearch.Text.Trim().ToLower();

            // Because the text is trimmed first, whitespace-only input still shows the placeholder
            // and hides the clear button.
            txtSearchPlaceholder.Visibility = string.IsNullOrEmpty(searchText) ? Visibility.Visible : Visibility.Collapsed;
            btnClearSearch.Visibility = string.IsNullOrEmpty(searchText) ? Visibility.Collapsed : Visibility.Visible;

            FilterNavigationItems(searchText);
            SearchTextChanged?.Invoke(this, searchText);
        }

        private void BtnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text raises TextChanged, which restores the full tree; Focus puts the caret
            // back in the box.
            txtSearch.Text = "";
            txtSearch.Focus();
        }

        private void FilterNavigationItems(string searchText)
        {
            // Empty text restores the unfiltered list and rebuilds without expanding anything.
            if (string.IsNullOrEmpty(searchText))
            {
                _menuData = _originalMenuData;
                BuildTreeView();
                return;
            }

            var filteredData = new List<NavCategory>();

            foreach (var category in _originalMenuData)
            {
                var filteredCategory = FilterCategory(category, searchText);
                if (filteredCategory != null)
                {
                    filteredData.Add(filteredCategory);
                }
            }

            _menuData = filteredData;
            BuildTreeView();
            // Expanding after the build ensures every match is visible without clicking.
            ExpandAll();
        }

        /// <summary>
        /// A leaf matches when its lower-cased NameEn or its NameAr, compared as stored, contains
        /// the text. Subcategory names are never matched. A category is kept if any of its leaves
        /// match or its own name matches. Example: searching "inv" in a category "Sales" whose
        /// subcategory has "Invoices" and "Orders" returns a copy containing one subcategory with
        /// only "Invoices".
        /// </summary>
        private NavCategory? FilterCategory(NavCategory category, string searchText)
        {
            var filteredSubCategories = new List<NavSubCategory>();

            foreach (var subCat in category.SubCategories)
            {
                var filteredItems = subCat.Items.Where(item =>
                    item.NameEn.ToLower().Contains(searchText) ||
                    item.NameAr.Contains(searchText)
                ).ToList();

                if (filteredItems.Any())
                {
                    // A new NavSubCategory is created so that the caller's objects keep their full
                    // Items lists.
                    filteredSubCategories.Add(new NavSubCategory
                    {
                        Code = subCat.Code,
                        Icon = subCat.Icon,
                        Image = subCat.Image,
                        NameEn = subCat.NameEn,
                        NameAr = subCat.NameAr,
                        Items = filteredItems
                    });
                }
            }

            if (filteredSubCategories.Any() ||
                category.NameEn.ToLower().Contains(searchText) ||
                category.NameAr.Contains(searchText))
            {
                // When only the category name matches, the copy reuses the original SubCategories
                // list, so every child is shown and that list is shared rather than copied.
                return new NavCategory
                {
                    Code = category.Code,
                    Icon = category.Icon,
                    Image = category.Image,
                    NameEn = category.NameEn,
                    NameAr = category.NameAr,
                    Color = category.Color,
                    SubCategories = filteredSubCategories.Any() ? filteredSubCategories : category.SubCategories
                };
            }

            return null;
        }
        #endregion

        #region Expand/Collapse
        /// <summary>
        /// The cast in the foreach holds because BuildTreeView adds only TreeViewItems at every
        /// level.
        /// </summary>
        private void ExpandAll()
        {
            foreach (TreeViewItem item in navTreeView.Items)
            {
                ExpandItemRecursive(item);
            }
        }

        private void ExpandItemRecursive(TreeViewItem item)
        {
            item.IsExpanded = true;
            foreach (var child in item.Items)
            {
                if (child is TreeViewItem childItem)
                {
                    ExpandItemRecursive(childItem);
                }
            }
        }

        /// <summary>
        /// Only changes expansion; it leaves selection, colours and _currentLeaf untouched.
        /// </summary>
        public void CollapseAll()
        {
            foreach (TreeViewItem item in navTreeView.Items)
            {
                CollapseItemRecursive(item);
            }
        }

        private void CollapseItemRecursive(TreeViewItem item)
        {
            item.IsExpanded = false;
            foreach (var child in item.Items)
            {
                if (child is TreeViewItem childItem)
                {
                    CollapseItemRecursive(childItem);
                }
            }
        }
        #endregion

        #region Toggle Collapse Button
        private void BtnToggleCollapse_Click(object sender, RoutedEventArgs e)
        {
            // The toggle button flips the state through the same path as the IsCollapsed setter,
            // so CollapseStateChanged is raised here too.
            ToggleCollapse(!_isCollapsed);
        }
        #endregion

        #region Collapse/Expand
        private void ToggleCollapse(bool collapse)
        {
            // The field is set first so that ApplyCollapseState reads the new value; the event
            // comes last, after the layout has changed.
            _isCollapsed = collapse;
            ApplyCollapseState();
            CollapseStateChanged?.Invoke(this, _isCollapsed);
        }

        private void ApplyCollapseState()
        {
            if (_isCollapsed)
            {
                this.Width = _collapsedWidth;

                txtTitle.Visibility = Visibility.Collapsed;
                borderUserInfo.Visibility = Visibility.Collapsed;
                borderSearch.Visibility = Visibility.Collapsed;
                btnLanguage.Visibility = Visibility.Collapsed;
                btnMinimize.Visibility = Visibility.Collapsed;
                btnClose.Visibility = Visibility.Collapsed;
       
                // Collapsed, the toggle button spans all four columns of its grid, because the
                // other header buttons are hidden.
                Grid.SetColumn(btnToggleCollapse, 0);
                Grid.SetColumnSpan(btnToggleCollapse, 4);
                // The arrow pair is swapped between languages because FlowDirection mirrors the
                // layout; the expanded branch uses the opposite pair.
                txtCollapseIcon.Text = _language == 0 ? "◀" : "▶";

                // Only icons stay visible; each item's name moves into its tooltip.
                ApplyCollapsedStyleToItems();
            }
            else
            {
                this.Width = _expandedWidth;

                txtTitle.Visibility = Visibility.Visible;
                borderUserInfo.Visibility = Visibility.Visible;
                borderSearch.Visibility = Visibility.Visible;
                btnLanguage.Visibility = Visibility.Visible;
                btnMinimize.Visibility = Visibility.Visible;
                btnClose.Visibility = Visibility.Visible;
        
                Grid.SetColumn(btnToggleCollapse, 3);
                Grid.SetColumnSpan(btnToggleCollapse, 1);
                txtCollapseIcon.Text = _language == 0 ? "▶" : "◀";
                // txtLang is refreshed here because ApplyLanguage skips it while collapsed.
                txtLang.Text = _language == 0 ? "AR" : "EN";
                ApplyExpandedStyleToItems();
            }
        }

        private void ApplyCollapsedStyleToItems()
        {
            foreach (TreeViewItem item in navTreeView.Items)
            {
                ApplyCollapsedStyleRecursive(item);
            }
        }

        private void ApplyCollapsedStyleRecursive(TreeViewItem item)
        {
            var headerPanel = item.Header as StackPanel;
            if (headerPanel != null && headerPanel.Children.Count > 1)
            {
                // Hides every header child from index 1 onward, so only the icon at index 0
                // remains.
                for (int i = 1; i < headerPanel.Children.Count; i++)
                {
                    headerPanel.Children[i].Visibility = Visibility.Collapsed;
                }

                // Tooltips are set only inside this check, i.e. for headers with more than one
                // child, and use the current language.
                var tag = item.Tag;
                if (tag is NavCategory category)
                {
                    item.ToolTip = _language == 0 ? category.NameAr : category.NameEn;
                }
                else if (tag is NavSubCategory subCat)
                {
                    item.ToolTip = _language == 0 ? subCat.NameAr : subCat.NameEn;
                }
                else if (tag is NavMenuItem menuItem)
                {
                    item.ToolTip = _language == 0 ? menuItem.NameAr : menuItem.NameEn;
                }
            }

            foreach (var child in item.Items)
            {
                if (child is TreeViewItem childItem)
                {
                    ApplyCollapsedStyleRecursive(childItem);
                }
            }
        }

        private void ApplyExpandedStyleToItems()
        {
            foreach (TreeViewItem item in navTreeView.Items)
            {
                ApplyExpandedStyleRecursive(item);
            }
        }

        private void ApplyExpandedStyleRecursive(TreeViewItem item)
        {
            var headerPanel = item.Header as StackPanel;
            if (headerPanel != null)
            {
                foreach (UIElement child in headerPanel.Children)
                {
                    child.Visibility = Visibility.Visible;
                }
                // Clearing the tooltip removes the collapsed-mode hint once names are visible
                // again.
                item.ToolTip = null;
            }

            foreach (var child in item.Items)
            {
                if (child is TreeViewItem childItem)
                {
                    ApplyExpandedStyleRecursive(childItem);
                }
            }
        }
        #endregion

        #region Language Support
        private void ApplyLanguage()
        {
            // FlowDirection applies to the whole control, mirroring both the header and the tree
            // for Arabic.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtSearchPlaceholder.Text = _language == 0 ? "بحث..." : "Search...";

            // Only the arrow is updated while collapsed, because txtLang is hidden then and is
            // refreshed on expand.
            if (!_isCollapsed)
            {
                txtLang.Text = _language == 0 ? "AR" : "EN";
                txtCollapseIcon.Text = _language == 0 ? "▶" : "◀";
                
            }
            else
            {
                txtCollapseIcon.Text = _language == 0 ? "◀" : "▶";
            }

            // A rebuild is needed because header names are chosen at creation time.
            BuildTreeView();
        }
        #endregion

        #region Button Handlers
        private void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            LanguageClicked?.Invoke(this, EventArgs.Empty);
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeClicked?.Invoke(this, EventArgs.Empty);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            BackClicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Public Methods
        public void ClearItems()
        {
            // Clears both lists in place. With no filter active they are the same list the caller
            // assigned, so the caller's list is emptied too.
            _menuData.Clear();
            _originalMenuData.Clear();
            navTreeView.Items.Clear();
        }

        public void RefreshItems()
        {
            // Rebuilds from _menuData, which is the filtered list while a search is active.
            BuildTreeView();
        }

        private void NavScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // Scrolls one third of the wheel delta per event. A delta of 120 moves the offset
                // up by 40 pixels. Setting Handled stops the default scroll from also running.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta / 3.0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches only the three levels of the tree as currently built, so while a search is
        /// active only filtered items can be found. The first match wins, and nothing happens when
        /// no code matches.
        /// </summary>
        public void SelectItem(int code)
        {
            foreach (TreeViewItem category in navTreeView.Items)
            {
                foreach (TreeViewItem subCat in category.Items)
                {
                    foreach (TreeViewItem item in subCat.Items)
                    {
                        if (item.Tag is NavMenuItem menuItem && menuItem.Code == code)
                        {
                            // Selecting here goes through NavTreeView_SelectedItemChanged, so
                            // outside the guard it also raises NavigationItemClicked and
                            // highlights the leaf.
                            item.IsSelected = true;
                            category.IsExpanded = true;
                            subCat.IsExpanded = true;
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Theme Methods
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#1E293B");

                var darkHeaderBrush = ToBrush("#0F172A");
                // Assumes the header and footer Borders sit at grid children 0 and 4. Non-Border
                // children are skipped, but fewer than five children makes the indexer throw.
                if (mainGrid.Children[0] is Border headerBorder)
                    headerBorder.Background = darkHeaderBrush;

                if (mainGrid.Children[4] is Border footerBorder)
                    footerBorder.Background = darkHeaderBrush;

                borderUserInfo.Background = ToBrush("#334155");
                borderSearch.Background = ToBrush("#334155");

                txtTitle.Foreground = Brushes.White;
                txtUserName.Foreground = Brushes.White;
                txtCompanyYear.Foreground = ToBrush("#94A3B8");
                txtSearch.Foreground = Brushes.White;
                txtSearch.CaretBrush = Brushes.White;
                txtSearchPlaceholder.Foreground = ToBrush("#64748B");
                txtLang.Foreground = Brushes.White;
                txtCollapseIcon.Foreground = Brushes.White;

                // Replacing Resources entries updates any elements that reference these keys
                // dynamically.
                this.Resources["NavBackgroundBrush"] = ToBrush("#1E293B");
                this.Resources["NavHeaderBrush"] = ToBrush("#0F172A");
                this.Resources["NavItemHoverBrush"] = ToBrush("#334155");
                this.Resources["NavItemSelectedBrush"] = ToBrush("#3B82F6");
                this.Resources["NavTextBrush"] = Brushes.White;
                this.Resources["NavSubTextBrush"] = ToBrush("#94A3B8");
            }
            else
            {
                mainGrid.Background = Brushes.White;

                var lightHeaderBrush = ToBrush("#F1F5F9");
                if (mainGrid.Children[0] is Border headerBorder)
                    headerBorder.Background = lightHeaderBrush;

                if (mainGrid.Children[4] is Border footerBorder)
                    footerBorder.Background = lightHeaderBrush;

                borderUserInfo.Background = ToBrush("#E2E8F0");
                borderSearch.Background = ToBrush("#E2E8F0");

                txtTitle.Foreground = ToBrush("#1E293B");
                txtUserName.Foreground = ToBrush("#1E293B");
                txtCompanyYear.Foreground = ToBrush("#64748B");
                txtSearch.Foreground = ToBrush("#1E293B");
                txtSearch.CaretBrush = ToBrush("#1E293B");
                txtSearchPlaceholder.Foreground = ToBrush("#94A3B8");
                txtLang.Foreground = ToBrush("#1E293B");
                txtCollapseIcon.Foreground = ToBrush("#1E293B");

                this.Resources["NavBackgroundBrush"] = Brushes.White;
                this.Resources["NavHeaderBrush"] = ToBrush("#F1F5F9");
                this.Resources["NavItemHoverBrush"] = ToBrush("#E2E8F0");
                this.Resources["NavItemSelectedBrush"] = ToBrush("#2563EB");
                this.Resources["NavTextBrush"] = ToBrush("#1E293B");
                this.Resources["NavSubTextBrush"] = ToBrush("#64748B");
            }

            // Recolours by level first, then restores the selected leaf to white so it stays
            // highlighted in both themes.
            UpdateTreeViewColors(isDarkMode);

            if (_currentLeaf != null)
            {
                SetItemTextColor(_currentLeaf, Brushes.White);
            }
        }

        /// <summary>
        /// Picks one brush per tree level for the chosen theme and passes them down through the
        /// recursion.
        /// </summary>
        private void UpdateTreeViewColors(bool isDarkMode)
        {
            var catColor = isDarkMode ? Brushes.White : ToBrush("#1E293B");
            var subColor = isDarkMode ? ToBrush("#E2E8F0") : ToBrush("#475569");
            var itemColor = isDarkMode ? ToBrush("#CBD5E1") : ToBrush("#424c59");

            foreach (var item in navTreeView.Items)
            {
                if (item is TreeViewItem treeViewItem)
                {
                    UpdateTreeViewItemColors(treeViewItem, catColor, subColor, itemColor, 0);
                }
            }
        }

        private void UpdateTreeViewItemColors(TreeViewItem item, Brush catColor, Brush subColor, Brush itemColor, int level)
        {
            // Level 0 is a category, 1 a subcategory, and any deeper level uses the leaf colour.
            var color = level switch
            {
                0 => catColor,
                1 => subColor,
                _ => itemColor
            };

            item.Foreground = color;

            var headerPanel = item.Header as StackPanel;
            if (headerPanel != null)
            {
                foreach (var child in headerPanel.Children)
                {
                    // Applies the same two-character rule as SetItemTextColor, so fallback icon
                    // text keeps its white colour.
                    if (child is TextBlock textBlock && textBlock.Text.Length > 2)
                    {
                        textBlock.Foreground = color;
                    }
                }
            }

            foreach (var child in item.Items)
            {
                if (child is TreeViewItem childItem)
                {
                    UpdateTreeViewItemColors(childItem, catColor, subColor, itemColor, level + 1);
                }
            }
        }

        private SolidColorBrush ToBrush(string hex)
        {
            // Creates a new brush on every call; a string that ColorConverter cannot parse throws.
            return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }
        #endregion
    }
}
