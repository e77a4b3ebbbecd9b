/*
 * Shows and edits an organization tree stored in the org_chart table, either as cards drawn on a
 * canvas or as a flat grid. LoadData reads every row, joined with employee names and photos, into
 * the flat _allNodes list and resolves parent links. It then calls RenderChart or RenderList,
 * depending on _isChartView. RenderChart rebuilds the parent-child links, measures each subtree's
 * width, positions every card, and draws connectors before cards. Each edit goes through a dialog,
 * writes SQL through InsertNode, UpdateNode or DeleteNodeAndChildren, records the change when a
 * SyncService exists, and is followed by a full LoadData. Printing either snapshots the canvas
 * into PNG bytes or fills the shared App report arrays for a table preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Organization.Organization1
{
    public partial class OrgChartPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text, right-to-left flow and the full_name_ar column; any other value
        /// selects English. It is copied once from App.Language in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Flat list of every loaded node. Each LoadData rebuilds it from new objects, so X, Y and
        /// collapse state are lost and every node comes back expanded. BuildTree derives the
        /// Children links from it.
        /// </summary>
        private List<OrgNode> _allNodes = new();
        /// <summary>
        /// Highlighted card, and the parent used when a level is dropped on empty chart area. After
        /// a reload it still references an object from the old list. That is harmless because every
        /// use compares or reads its Id, never the instance.
        /// </summary>
        private OrgNode _selectedNode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws. Each write
        /// method then skips change tracking and only writes the table.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Current canvas scale; the zoom handlers keep it between 0.3 and 2.0.
        /// </summary>
        private double _zoomLevel = 1.0;
        /// <summary>
        /// Decides whether LoadData refreshes the canvas or the grid, and which print path
        /// BtnPrint_Click takes.
        /// </summary>
        private bool _isChartView = true;

        // ألوان المستويات — أزرق/تركواز/بنفسجي/عسلي/وردي/سماوي/كحلي
        private static readonly string[] LevelColors = {
            "#1E40AF", // كحلي
            "#0F766E", // تركواز
            "#7C3AED", // بنفسجي
            "#B45309", // عسلي
            "#BE185D", // وردي
            "#0369A1", // سماوي
            "#4338CA", // بنفسجي كحلي
        };
        /// <summary>
        /// Indexed with the same clamped index as LevelColors, so all three palettes must keep the
        /// same length; levels past the last entry reuse that entry.
        /// </summary>
        private static readonly string[] LevelBgColors = {
            "#DBEAFE", // أزرق فاتح
            "#CCFBF1", // تركواز فاتح
            "#EDE9FE", // بنفسجي فاتح
            "#FEF3C7", // عسلي فاتح
            "#FCE7F3", // وردي فاتح
            "#E0F2FE", // سماوي فاتح
            "#E0E7FF", // بنفسجي كحلي فاتح
        };
        private static readonly string[] LevelBorderColors = {
            "#93C5FD", // أزرق متوسط
            "#5EEAD4", // تركواز متوسط
            "#C4B5FD", // بنفسجي متوسط
            "#FCD34D", // عسلي متوسط
            "#F9A8D4", // وردي متوسط
            "#7DD3FC", // سماوي متوسط
            "#A5B4FC", // بنفسجي كحلي متوسط
        };

        // أبعاد البطاقة
        const double NODE_WIDTH = 200;
        /// <summary>
        /// All sizes are in WPF device-independent units. Sibling subtrees sit H_GAP apart, and
        /// each row of cards starts NODE_HEIGHT + V_GAP = 150 below its parent's top.
        /// </summary>
        const double NODE_HEIGHT = 90;
        const double H_GAP = 30;
        const double V_GAP = 60;
        /// <summary>
        /// RenderChart also uses this as the left margin of the first root.
        /// </summary>
        const double TOP_MARGIN = 40;

        public OrgChartPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here. No data is loaded and the
            // controls keep their XAML defaults.
            if (!PermissionGate.RequireAccess(this, "organization", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A failing SyncService constructor is swallowed. Sync tracking is then off, but the
            // page still opens.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language is applied before loading because LoadData picks the employee-name column
            // and the status texts from _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        #region LoadData

        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // The LEFT JOIN keeps positions with no employee. Their emp_name and emp_photo
                // come back as DBNull, whose ToString is an empty string, and an empty name later
                // shows the card as vacant. The ORDER BY fixes both sibling order and grid row
                // order.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT o.*, e.{nameCol} as emp_name, e.photo_path as emp_photo 
                    FROM org_chart o
                    LEFT JOIN employees e ON o.emp_id = e.emp_code
                      ORDER BY o.sort_order, o.Id");

                // The list is cleared only after the query succeeds, so a failing query leaves the
                // previous nodes in place.
                _allNodes.Clear();

                foreach (DataRow r in dt.Rows)
                {
                    // Null numeric columns become 0, and a ParentId of 0 makes the node a root in
                    // BuildTree. EmpId stays null, not empty, when the column is null.
                    _allNodes.Add(new OrgNode
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        NodeCode = r["node_code"] != DBNull.Value ? Convert.ToInt32(r["node_code"]) : 0,
                        ParentId = r["parent_id"] != DBNull.Value ? Convert.ToInt32(r["parent_id"]) : 0,
                        Level = r["node_level"] != DBNull.Value ? Convert.ToInt32(r["node_level"]) : 0,
                        PositionTitle = r["position_title"]?.ToString() ?? "",
                        EmpId = r["emp_id"] != DBNull.Value ? Convert.ToString(r["emp_id"]) : null,
                        EmpName = r["emp_name"]?.ToString() ?? "",
                        EmpPhoto = r["emp_photo"]?.ToString() ?? "",
                        SortOrder = r["sort_order"] != DBNull.Value ? Convert.ToInt32(r["sort_order"]) : 0,
                        IsExpanded = true
                    });
                }

                // ✨ حوّل parent_code → parent_id (Id الحقيقي)
                if (dt.Columns.Contains("parent_code"))
                {
                    // Maps node_code to Id. When codes repeat, the first row's Id wins, so
                    // building this dictionary cannot fail on duplicates.
                    var codeToId = _allNodes.GroupBy(n => n.NodeCode)
                        .ToDictionary(g => g.Key, g => g.First().Id);
                    // Row i and _allNodes[i] are the same record because nodes were appended in
                    // row order. A non-null parent_code overrides parent_id. For example,
                    // parent_code 7, where node_code 7 has Id 42, gives ParentId 42. A parent_code
                    // of 0, or a code no row has, gives 0 and makes the node a root. A null
                    // parent_code keeps the parent_id read above.
                    for (int i = 0; i < _allNodes.Count; i++)
                    {
                        var rawParentCode = dt.Rows[i]["parent_code"];
                        if (rawParentCode != DBNull.Value)
                        {
                            int pCode = Convert.ToInt32(rawParentCode);
                            _allNodes[i].ParentId = pCode > 0 && codeToId.TryGetValue(pCode, out int realId)
                                ? realId : 0;
                        }
                    }
                }

                txtTotalCount.Text = _allNodes.Count.ToString();
                txtNodeCount.Text = _language == 0 ? $"{_allNodes.Count} عقدة" : $"{_allNodes.Count} nodes";
                // Shown whenever the query returned no rows, whichever view is active.
                emptyState.Visibility = _allNodes.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

                if (_isChartView) RenderChart();
                else RenderList();

                // Success is reported only after rendering. Any exception from the query, the
                // conversions or rendering is shown in the status bar instead.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allNodes.Count} عقدة" : $"Loaded {_allNodes.Count} nodes", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region BoundDataBase

        /// <summary>
        /// Inserts one row and returns its new Id. The caller must reload afterwards, because
        /// _allNodes is not updated here.
        /// </summary>
        private int InsertNode(int parentId, int level, string title, string empId, string empName, string empPhoto)
        {
            // node_code is the table-wide maximum plus one, read just before the insert; an empty
            // table gives 1.
            int nextCode = DatabaseHelper.ExecuteScalar<int>(
                @$"SELECT ISNULL(MAX(node_code), 0) + 1 FROM org_chart  ");

            // The new node goes after its siblings in the in-memory list. Sibling sort orders 1
            // and 4 give 5, and a first child gets 1. The parent's node_code is also looked up in
            // memory; a root, or a parent not in the list, gets 0.
            int maxSort = _allNodes
                .Where(n => n.ParentId == parentId)
                .Select(n => n.SortOrder)
                .DefaultIfEmpty(0).Max() + 1;

            // جلب NodeCode الأب من الـ Id
            int parentCode = parentId > 0
                ? _allNodes.FirstOrDefault(n => n.Id == parentId)?.NodeCode ?? 0
                : 0;

            // Both parent_id and parent_code are written, so LoadData can resolve the parent
            // either way. An empty or "-1" employee is stored as NULL. The batch ends with SELECT
            // SCOPE_IDENTITY(), whose value ExecuteScalar returns as the new row's Id.
            object result = DatabaseHelper.ExecuteScalar(
            $@"INSERT INTO org_chart (node_code, parent_id, parent_code, node_level, position_title, emp_id, sort_order, company_id, created_by, created_date, Iding, pc_nm)
        VALUES ({nextCode}, {parentId}, {parentCode}, {level}, N'{title.Replace("'", "''")}', 
        {(!string.IsNullOrEmpty(empId) && empId != "-1" ? $"N'{empId.Replace("'", "''")}'" : "NULL")}, 
        {maxSort}, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}');
        SELECT SCOPE_IDENTITY();");

            // SCOPE_IDENTITY yields a numeric value; Convert.ToInt32 turns it into the Id used as
            // the sync key.
            int insertedId = Convert.ToInt32(result);

            if (_syncService != null)
            {
                // The sync copy uses an empty string where the table got NULL for a missing
                // employee.
                var record = new
                {
                    node_code = nextCode,
                    parent_id = parentId,
                    parent_code = parentCode,
                    node_level = level,
                    position_title = title,
                    emp_id = !string.IsNullOrEmpty(empId) && empId != "-1" ? empId : "",
                    sort_order = maxSort,
                    is_active = true
                };
                _syncService.TrackInsert("org_chart", insertedId, record);
            }

            return insertedId;
        }

        /// <summary>
        /// Updates title and employee only, matching the row by node_code rather than Id; parent,
        /// level and order are left unchanged.
        /// </summary>
        private void UpdateNode(int nodeCode, string title, string empId)
        {
            // The current row is read before the UPDATE so the sync record can carry the old title
            // and employee; reading it afterwards would return the new values.
            var dt = DatabaseHelper.ExecuteQuery(
                @$"SELECT node_code, parent_id, node_level, position_title, emp_id, sort_order FROM org_chart WHERE node_code = {nodeCode}  ");

            DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE org_chart SET position_title = N'{title.Replace("'", "''")}',
        emp_id = {(!string.IsNullOrEmpty(empId) && empId != "-1" ? $"N'{empId.Replace("'", "''")}'" : "NULL")},
        modified_by = {App.UserCode}, modified_date = GETDATE()
        WHERE node_code = {nodeCode} ");

            // تتبع المزامنة
            if (_syncService != null && dt.Rows.Count > 0)
            {
                var dr = dt.Rows[0];
                // The old record holds only the key and the two editable fields. The new record
                // also repeats the unchanged columns from the pre-update row.
                var oldRecord = new { node_code = Convert.ToInt32(dr["node_code"]), position_title = dr["position_title"]?.ToString() ?? "", emp_id = dr["emp_id"]?.ToString() ?? "" };
                var newRecord = new
                {
                    node_code = Convert.ToInt32(dr["node_code"]),
                    parent_id = Convert.ToInt32(dr["parent_id"]),
                    node_level = Convert.ToInt32(dr["node_level"]),
                    position_title = title,
                    emp_id = !string.IsNullOrEmpty(empId) && empId != "-1" ? empId : "",
                    sort_order = dr["sort_order"] != DBNull.Value ? Convert.ToInt32(dr["sort_order"]) : 0,
                    is_active = true
                };
                // Updates are tracked by node_code, while inserts are tracked by Id.
                _syncService.TrackUpdate("org_chart", nodeCode, oldRecord, newRecord);
            }
        }

        /// <summary>
        /// Deletes in post-order: the recursion removes every descendant found through the
        /// in-memory ParentId before the node itself. For A → B → C the order is C, B, A. _allNodes
        /// is not changed, so the caller must reload.
        /// </summary>
        private void DeleteNodeAndChildren(int id)
        {
            var children = _allNodes.Where(n => n.ParentId == id).ToList();
            foreach (var child in children) DeleteNodeAndChildren(child.Id);

            var node = _allNodes.FirstOrDefault(n => n.Id == id);
            // An Id not in the list deletes nothing for that call, though its children found above
            // were already handled.
            if (node != null)
            {
                // Rows are deleted by node_code, so every row sharing that code goes too.
                DatabaseHelper.ExecuteNonQuery(
                    $"DELETE FROM org_chart WHERE node_code = {node.NodeCode} ");
                if (_syncService != null)
                {
                    var oldRecord = new
                    {
                        node_code = node.NodeCode,
                        parent_id = node.ParentId,
                        node_level = node.Level,
                        position_title = node.PositionTitle,
                        emp_id = node.EmpId ?? "",
                        sort_order = node.SortOrder,
                        is_active = true
                    };
                    // Deletes are tracked by node_code, with the node's in-memory values as the
                    // old record.
                    _syncService.TrackDelete("org_chart", node.NodeCode, oldRecord);
                }
            }
        }

        #endregion

        #region Chart rendering

        /// <summary>
        /// Redraws the whole canvas from _allNodes on every call, including selection clicks. There
        /// is no incremental update.
        /// </summary>
        private void RenderChart()
        {
            chartCanvas.Children.Clear();

            if (_allNodes.Count == 0)
            {
                emptyState.Visibility = Visibility.Visible;
                return;
            }
            emptyState.Visibility = Visibility.Collapsed;
            var roots = BuildTree();
            if (roots.Count == 0) return;


            // Roots are placed side by side. A first root with SubtreeWidth 430 starts at x 40,
            // and the next at 40 + 430 + 30 = 500. Widths must be computed before LayoutNode,
            // because LayoutNode centers each card inside its subtree's width.
            double xCursor = TOP_MARGIN;
            foreach (var root in roots)
            {
                CalculateSubtreeWidth(root);
                LayoutNode(root, xCursor, TOP_MARGIN);
                xCursor += root.SubtreeWidth + H_GAP;
            }
            // Only cards not hidden under a collapsed ancestor are drawn or measured.
            var visibleNodes = new List<OrgNode>();
            foreach (var root in roots)
                CollectVisibleNodes(root, visibleNodes);
            double maxX = 0, maxY = 0;
            foreach (var node in visibleNodes)
            {
                if (node.X + NODE_WIDTH > maxX) maxX = node.X + NODE_WIDTH;
                if (node.Y + NODE_HEIGHT > maxY) maxY = node.Y + NODE_HEIGHT;
            }

            // The canvas never shrinks below 1200 by 600 and extends 80 units past the farthest
            // card edge, so scrolling reaches every card.
            chartCanvas.Width = Math.Max(1200, maxX + 80);
            chartCanvas.Height = Math.Max(600, maxY + 80);

            // Connectors are added before cards. Later canvas children draw on top, so card edges
            // cover the line ends.
            foreach (var node in visibleNodes)
            {
                if (!node.IsExpanded) continue;
                foreach (var child in node.Children)
                {
                    DrawConnectionLine(node, child);
                }
            }

            foreach (var node in visibleNodes)
                DrawNodeCard(node);
        }

        /// <summary>
        /// Recreates every Children list, then attaches each node to the node whose Id equals its
        /// ParentId. A ParentId of 0, or one naming no loaded node, makes the node a root, so
        /// orphans still appear at the top. ToDictionary throws if two nodes share an Id.
        /// </summary>
        private List<OrgNode> BuildTree()
        {
            // 1. إعادة تعيين الأبناء
            foreach (var n in _allNodes)
                n.Children = new List<OrgNode>();

            // 2. فهرس سريع بالـ Id
            var dict = _allNodes.ToDictionary(n => n.Id);

            // 3. بناء العلاقات بناءً على ParentId (Id الأب الحقيقي)
            var roots = new List<OrgNode>();
            // Nodes are visited in load order, so roots stay in sort_order, Id order.
            foreach (var node in _allNodes)
            {
                if (node.ParentId == 0 || !dict.ContainsKey(node.ParentId))
                    roots.Add(node);
                else
                    dict[node.ParentId].Children.Add(node);
            }

            // 4. ترتيب الأبناء
            foreach (var node in _allNodes)
                node.Children = node.Children.OrderBy(c => c.SortOrder).ThenBy(c => c.Id).ToList();

            // Returned in load order; RenderChart places them left to right in that order.
            return roots;
        }

        /// <summary>
        /// Pre-order walk. A collapsed node is included, but its descendants are not, which matches
        /// the positions LayoutNode assigned.
        /// </summary>
        private void CollectVisibleNodes(OrgNode node, List<OrgNode> list)
        {
            list.Add(node);
            if (!node.IsExpanded) return;
            foreach (var child in node.Children)
                CollectVisibleNodes(child, list);
        }

        /// <summary>
        /// Bottom-up width measurement. A leaf or collapsed node is one card wide. Otherwise the
        /// width is the children's widths plus the gaps between them: three leaf children give 3 ×
        /// 200 + 2 × 30 = 660. It is never narrower than one card, so a single leaf child gives
        /// 200.
        /// </summary>
        private void CalculateSubtreeWidth(OrgNode node)
        {
            if (node.Children.Count == 0 || !node.IsExpanded)
            {
                node.SubtreeWidth = NODE_WIDTH;
                return;
            }
            foreach (var child in node.Children)
                CalculateSubtreeWidth(child);

            double childrenWidth = node.Children.Sum(c => c.SubtreeWidth) + (node.Children.Count - 1) * H_GAP;
            node.SubtreeWidth = Math.Max(NODE_WIDTH, childrenWidth);
        }

        /// <summary>
        /// Centers the card over the band given by its subtree width: a width of 660 starting at x
        /// 40 puts the card at 40 + (660 − 200) / 2 = 270. Children fill the band from its left
        /// edge, one row lower.
        /// </summary>
        private void LayoutNode(OrgNode node, double x, double y)
        {
            node.X = x + (node.SubtreeWidth - NODE_WIDTH) / 2;
            node.Y = y;

            if (node.Children.Count > 0 && node.IsExpanded)
            {
                double childX = x;
                double childY = y + NODE_HEIGHT + V_GAP;
                foreach (var child in node.Children)
                {
                    LayoutNode(child, childX, childY);
                    childX += child.SubtreeWidth + H_GAP;
                }
            }
        }

        /// <summary>
        /// Draws a three-segment elbow: down from the parent's bottom center, across at the
        /// midpoint height, then down to the child's top center. A parent at y 40 (bottom 130) and
        /// a child at y 190 meet at y 160.
        /// </summary>
        private void DrawConnectionLine(OrgNode parent, OrgNode child)
        {
            double parentCenterX = parent.X + NODE_WIDTH / 2;
            double parentBottom = parent.Y + NODE_HEIGHT;
            double childCenterX = child.X + NODE_WIDTH / 2;
            double childTop = child.Y;
            double midY = (parentBottom + childTop) / 2;

            // The color comes from the parent's level, so all links to siblings share one color.
            // Levels above 6 reuse the last entry.
            int colorIdx = Math.Min(parent.Level, LevelColors.Length - 1);
            var brush = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(LevelBorderColors[colorIdx]));

            // خط عمودي من الأب إلى المنتصف
            chartCanvas.Children.Add(new Line
            {
                X1 = parentCenterX,
                Y1 = parentBottom,
                X2 = parentCenterX,
                Y2 = midY,
                Stroke = brush,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 4, 2 }
            });

            // خط أفقي في المنتصف
            chartCanvas.Children.Add(new Line
            {
                X1 = parentCenterX,
                Y1 = midY,
                X2 = childCenterX,
                Y2 = midY,
                Stroke = brush,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 4, 2 }
            });

            // خط عمودي من المنتصف إلى الابن
            chartCanvas.Children.Add(new Line
            {
                X1 = childCenterX,
                Y1 = midY,
                X2 = childCenterX,
                Y2 = childTop,
                Stroke = brush,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 4, 2 }
            });

            // نقطة في رأس الابن
            var dot = new Ellipse
            {
                Width = 8,
                Height = 8,
                Fill = brush
            };
            // Offsetting by half the 8-unit size centers the dot on the child's top-center point.
            Canvas.SetLeft(dot, childCenterX - 4);
            Canvas.SetTop(dot, childTop - 4);
            chartCanvas.Children.Add(dot);
        }

        private void DrawNodeCard(OrgNode node)
        {
            // Levels above 6 share the last palette entry for background, border and text.
            int colorIdx = Math.Min(node.Level, LevelColors.Length - 1);
            string bgHex = LevelBgColors[colorIdx];
            string borderHex = LevelBorderColors[colorIdx];
            string textHex = LevelColors[colorIdx];

            // A thicker border marks the selection. The comparison uses Id, so the highlight
            // survives a reload that replaced the node objects.
            var card = new Border
            {
                Width = NODE_WIDTH,
                Height = NODE_HEIGHT,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(bgHex)),
                BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(borderHex)),
                BorderThickness = new Thickness(_selectedNode?.Id == node.Id ? 3 : 1.5),
                CornerRadius = new CornerRadius(12),
                Cursor = Cursors.Hand,
                Tag = node.Id,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    ShadowDepth = 2,
                    BlurRadius = 8,
                    Opacity = 0.1
                }
            };

            // المحتوى
            var mainGrid = new Grid { };
            // This local grid shadows the page's mainGrid field, so it only lays out this card.
            // Column 0 sizes to the avatar, and column 1 takes the remaining width.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // صورة الموظف أو أيقونة
            var avatarBorder = new Border
            {
                Width = 50,
                Height = 50,
                CornerRadius = new CornerRadius(25),
                Margin = new Thickness(10, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(borderHex))
            };

            // A photo is used only when the stored path names an existing file. Otherwise the card
            // shows the level icon.
            bool hasPhoto = !string.IsNullOrEmpty(node.EmpPhoto) && File.Exists(node.EmpPhoto);
            if (hasPhoto)
            {
                try
                {
                    // An absolute Uri is required here; a relative path throws and falls through
                    // to the icon below.
                    var img = new Image
                    {
                        Width = 50,
                        Height = 50,
                        Stretch = System.Windows.Media.Stretch.UniformToFill,
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(node.EmpPhoto, UriKind.Absolute))
                    };
                    // The ellipse is centered at (25,25) with radius 25, so it exactly fits the
                    // 50×50 image and cuts it to a circle.
                    img.Clip = new System.Windows.Media.EllipseGeometry(new Point(25, 25), 25, 25);
                    avatarBorder.Child = img;
                }
                catch
                {
                    // Any failure to build the image falls back to the same icon as a card without
                    // a photo.
                    avatarBorder.Child = new TextBlock
                    {
                        Text = GetLevelIcon(node.Level),
                        FontSize = 22,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                }
            }
            else
            {
                avatarBorder.Child = new TextBlock
                {
                    Text = GetLevelIcon(node.Level),
                    FontSize = 22,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            Grid.SetColumn(avatarBorder, 0);
            mainGrid.Children.Add(avatarBorder);

            // النص
            var textStack = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 8, 10, 8)
            };

            // The text column is capped at 120 units so long titles end in an ellipsis instead of
            // widening past the fixed 200-unit card.
            textStack.Children.Add(new TextBlock
            {
                Text = node.PositionTitle,
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(textHex)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 120
            });

            // An empty name, which is what a NULL employee yields, shows the vacant label instead.
            if (!string.IsNullOrEmpty(node.EmpName))
            {
                textStack.Children.Add(new TextBlock
                {
                    Text = node.EmpName,
                    FontSize = 11,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#64748B")),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 120,
                    Margin = new Thickness(0, 2, 0, 0)
                });
            }
            else
            {
                textStack.Children.Add(new TextBlock
                {
                    Text = _language == 0 ? "— شاغر —" : "— Vacant —",
                    FontSize = 10,
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#94A3B8")),
                    Margin = new Thickness(0, 2, 0, 0)
                });
            }

            // عدد المرؤوسين
            if (node.Children.Count > 0)
            {
                // The badge counts direct children only, and it is still shown when the node is
                // collapsed.
                var countBadge = new Border
                {
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(textHex)),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(6, 1, 6, 1),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 3, 0, 0),
                    Child = new TextBlock
                    {
                        Text = $"▼ {node.Children.Count}",
                        FontSize = 9,
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = FontWeights.SemiBold
                    }
                };
                textStack.Children.Add(countBadge);
            }

            Grid.SetColumn(textStack, 1);
            mainGrid.Children.Add(textStack);

            card.Child = mainGrid;

            // نقر لتحديد العقدة
            card.MouseLeftButtonDown += (s, e) =>
            {
                // Selecting rebuilds the whole canvas so the old card loses its thick border and
                // the new one gains it. Handled stops the click from reaching the chart area
                // underneath.
                _selectedNode = node;
                RenderChart();
                e.Handled = true;
            };

            // نقر مزدوج للتعديل
            card.MouseLeftButtonUp += (s, e) =>
            {
                // Editing opens only on a multi-click release.
                if (e.ClickCount >= 2)
                {
                    EditNode(node);
                    e.Handled = true;
                }
            };

            // سحب مستوى جديد وإفلاته على عقدة لإضافة طفل
            card.AllowDrop = true;
            // Any drag over a card is accepted, and the border thickens as a drop hint. Only
            // "OrgLevel" data is acted on in Drop.
            card.DragOver += (s, e) =>
            {
                e.Effects = DragDropEffects.Move;
                card.BorderThickness = new Thickness(3);
                e.Handled = true;
            };
            card.DragLeave += (s, e) =>
            {
                // Restores the border the card had before the drag, selected or not.
                card.BorderThickness = new Thickness(_selectedNode?.Id == node.Id ? 3 : 1.5);
            };
            card.Drop += (s, e) =>
            {
                card.BorderThickness = new Thickness(_selectedNode?.Id == node.Id ? 3 : 1.5);
                if (e.Data.GetDataPresent("OrgLevel"))
                {
                    // The payload is the boxed int stored by DragLevel_MouseDown, so a direct cast
                    // recovers it. The dropped level becomes the new node's level whatever the
                    // parent's level is.
                    int dropLevel = (int)e.Data.GetData("OrgLevel");
                    // A drop on a card always adds a child under that card, ignoring the current
                    // selection. Handled keeps the chart area's drop logic from also running for
                    // this drop.
                    AddChildNode(node.Id, dropLevel);
                    e.Handled = true;
                }
            };

            // Positions come from LayoutNode in canvas coordinates.
            Canvas.SetLeft(card, node.X);
            Canvas.SetTop(card, node.Y);
            chartCanvas.Children.Add(card);
        }

        /// <summary>
        /// Levels beyond 4, and negative levels, get the generic pin icon.
        /// </summary>
        private string GetLevelIcon(int level)
        {
            return level switch
            {
                0 => "👑",  // إدارة عليا
                1 => "🏢",  // إدارة
                2 => "📂",  // قسم
                3 => "📋",  // شعبة
                4 => "👤",  // وحدة
                _ => "📌"
            };
        }

        #endregion

        #region List

        /// <summary>
        /// Lists every node in load order, ignoring collapse state. The parent title and child
        /// count are looked up per row; child_count scans the whole list each time.
        /// </summary>
        private void RenderList()
        {
            // Throws if two nodes share an Id, the same as BuildTree.
            var nodeDict = _allNodes.ToDictionary(n => n.Id);

            var listItems = _allNodes.Select(n => new OrgListRow
            {
                Id = n.Id,
                level_display = GetLevelName(n.Level),
                position_title = n.PositionTitle,
                emp_name = string.IsNullOrEmpty(n.EmpName) ? (_language == 0 ? "— شاغر —" : "— Vacant —") : n.EmpName,
                parent_title = n.ParentId > 0 && nodeDict.ContainsKey(n.ParentId) ? nodeDict[n.ParentId].PositionTitle : "—",
                child_count = _allNodes.Count(c => c.ParentId == n.Id).ToString()
            }).ToList();

            dgOrgList.ItemsSource = listItems;
        }

        /// <summary>
        /// Unknown levels still get a readable label with the number, for example "Level 7".
        /// </summary>
        private string GetLevelName(int level)
        {
            return _language == 0 ? level switch
            {
                0 => "إدارة عليا",
                1 => "إدارة",
                2 => "قسم",
                3 => "شعبة",
                4 => "وحدة",
                _ => $"مستوى {level}"
            } : level switch
            {
                0 => "Executive",
                1 => "Department",
                2 => "Division",
                3 => "Section",
                4 => "Unit",
                _ => $"Level {level}"
            };
        }

        #endregion

        #region CRUD

        /// <summary>
        /// The dialog starts with an empty title and employee "-1", which means none. Cancelling
        /// writes nothing.
        /// </summary>
        private void AddChildNode(int parentId, int level)
        {
            var win = new NodeEditWindow(_language, "", "-1", "");
            // Owner assignment can fail if the page is not inside a window; the dialog then opens
            // unowned.
            try { win.Owner = Window.GetWindow(this); } catch { }

            if (win.ShowDialog() == true)
            {
                try
                {
                    // An employee of "-1" is passed as null, and InsertNode turns that into NULL
                    // in the table.
                    InsertNode(parentId, level, win.PositionTitle,
                        !string.IsNullOrEmpty(win.SelectedEmpId) && win.SelectedEmpId != "-1" ? win.SelectedEmpId : null,
                        win.SelectedEmpName, win.SelectedEmpPhoto);
                    // Reloading picks up the new row's Id and rebuilds the tree from the database
                    // rather than patching _allNodes.
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Same flow as AddChildNode, but parent 0 makes the new row a root.
        /// </summary>
        private void AddRootNode(int level)
        {
            var win = new NodeEditWindow(_language, "", "-1", "");
            try { win.Owner = Window.GetWindow(this); } catch { }

            if (win.ShowDialog() == true)
            {
                try
                {
                    InsertNode(0, level, win.PositionTitle,
                        !string.IsNullOrEmpty(win.SelectedEmpId) && win.SelectedEmpId != "-1" ? win.SelectedEmpId : null,
                        win.SelectedEmpName, win.SelectedEmpPhoto);
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void EditNode(OrgNode node)
        {
            // A node with no employee opens the dialog with "-1", the same "none" marker used when
            // adding.
            var win = new NodeEditWindow(_language, node.PositionTitle, node.EmpId ?? "-1", node.EmpName);
            try { win.Owner = Window.GetWindow(this); } catch { }

            if (win.ShowDialog() == true)
            {
                try
                {
                    // The row is matched by NodeCode, not by Id.
                    UpdateNode(node.NodeCode, win.PositionTitle,
                    !string.IsNullOrEmpty(win.SelectedEmpId) && win.SelectedEmpId != "-1" ? win.SelectedEmpId : null);
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        #endregion

        #region Drag & Drop

        private void DragLevel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each draggable level tile carries its level number as Tag. A non-numeric Tag makes
            // int.Parse throw.
            if (sender is Border b && b.Tag != null)
            {
                int level = int.Parse(b.Tag.ToString());
                // The "OrgLevel" format name must match the GetDataPresent checks in every drop
                // handler.
                var data = new DataObject("OrgLevel", level);
                // DoDragDrop does not return until the drag ends, so any drop handler has already
                // run when it returns.
                DragDrop.DoDragDrop(b, data, DragDropEffects.Move);
            }
        }

        private void ChartArea_DragOver(object sender, DragEventArgs e)
        {
            // Only level drags show the move cursor over the chart area; any other data is
            // refused.
            if (e.Data.GetDataPresent("OrgLevel"))
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void ChartArea_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("OrgLevel"))
            {
                int droppedLevel = (int)e.Data.GetData("OrgLevel");

                // On an empty chart, or for level 0, a root is always added. Otherwise the
                // selected card becomes the parent, so dropping a level 2 with a card selected
                // adds a child under it. With no selection, the node becomes another root.
                if (_allNodes.Count == 0 || droppedLevel == 0)
                {
                    AddRootNode(droppedLevel);
                }
                else if (_selectedNode != null)
                {
                    AddChildNode(_selectedNode.Id, droppedLevel);
                }
                else
                {
                    AddRootNode(droppedLevel);
                }
                e.Handled = true;
            }
        }

        #endregion

        #region Zoom

        private void BtnZoomIn_Click(object s, RoutedEventArgs e)
        {
            // Steps by 0.1 and stops at 2.0: 1.0 becomes 1.1 and the label shows 110%. The (int)
            // cast truncates the percentage.
            _zoomLevel = Math.Min(2.0, _zoomLevel + 0.1);
            chartScale.ScaleX = _zoomLevel;
            chartScale.ScaleY = _zoomLevel;
            txtZoomLevel.Text = $"{(int)(_zoomLevel * 100)}%";
        }
        private void BtnZoomOut_Click(object s, RoutedEventArgs e)
        {
            // Stops at 0.3, so repeated zoom-out never goes below 30%.
            _zoomLevel = Math.Max(0.3, _zoomLevel - 0.1);
            chartScale.ScaleX = _zoomLevel;
            chartScale.ScaleY = _zoomLevel;
            txtZoomLevel.Text = $"{(int)(_zoomLevel * 100)}%";
        }
        private void BtnZoomReset_Click(object s, RoutedEventArgs e)
        {
            _zoomLevel = 1.0;
            chartScale.ScaleX = 1;
            chartScale.ScaleY = 1;
            txtZoomLevel.Text = "100%";
        }

        /// <summary>
        /// Zooms only when Control is the only modifier held. Marking the wheel event handled stops
        /// the scroller from also scrolling.
        /// </summary>
        private void ChartScroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Delta > 0) BtnZoomIn_Click(sender, e);
                else BtnZoomOut_Click(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region sync UI Lifecycle


        /// <summary>
        /// Switching views re-renders the target view from the current _allNodes; nothing is
        /// reloaded from the database.
        /// </summary>
        private void BtnViewChart_Click(object s, RoutedEventArgs e)
        {
            _isChartView = true;
            chartScroller.Visibility = Visibility.Visible;
            dgOrgList.Visibility = Visibility.Collapsed;
            btnViewChart.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E40AF"));
            btnViewList.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#64748B"));
            RenderChart();
        }

        private void BtnViewList_Click(object s, RoutedEventArgs e)
        {
            _isChartView = false;
            chartScroller.Visibility = Visibility.Collapsed;
            dgOrgList.Visibility = Visibility.Visible;
            btnViewList.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E40AF"));
            btnViewChart.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#64748B"));
            RenderList();
        }

        private void BtnExpandAll_Click(object s, RoutedEventArgs e)
        {
            foreach (var n in _allNodes) n.IsExpanded = true;
            RenderChart();
        }

        /// <summary>
        /// Only nodes with ParentId 0 stay expanded, so their direct children remain visible and
        /// everything deeper is hidden.
        /// </summary>
        private void BtnCollapseAll_Click(object s, RoutedEventArgs e)
        {
            foreach (var n in _allNodes) n.IsExpanded = false;
            foreach (var r in _allNodes.Where(n => n.ParentId == 0)) r.IsExpanded = true;
            RenderChart();
        }

        private void BtnDeleteNode_Click(object s, RoutedEventArgs e)
        {
            // Checked at click time, on top of the button rules applied on Loaded.
            if (!PermissionGate.CanDelete("organization"))
            {
                Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            if (_selectedNode == null)
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "الرجاء اختيار عقدة" : "Please select a node");
                return;
            }
            // The prompt counts only direct children, although the delete also removes deeper
            // descendants.
            var childCount = _allNodes.Count(n => n.ParentId == _selectedNode.Id);
            var result = MessageBox.Show(
                childCount > 0 ? (_language == 0 ? $"حذف \"{_selectedNode.PositionTitle}\" و {childCount} عقدة فرعية؟" : $"Delete \"{_selectedNode.PositionTitle}\" and {childCount} child nodes?")
                : (_language == 0 ? $"حذف \"{_selectedNode.PositionTitle}\"؟" : $"Delete \"{_selectedNode.PositionTitle}\"?"),
                "⚠️", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    DeleteNodeAndChildren(_selectedNode.Id);
                    // The selection is cleared because its row is gone. LoadData then rebuilds the
                    // list without the deleted nodes.
                    _selectedNode = null;
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void DgOrgList_DoubleClick(object s, MouseButtonEventArgs e)
        {
            // Grid rows carry the node Id, so the live node is found in _allNodes before editing.
            if (dgOrgList.SelectedItem is OrgListRow row)
            {
                var node = _allNodes.FirstOrDefault(n => n.Id == row.Id);
                if (node != null) EditNode(node);
            }
        }

        #endregion

        #region CaptureChart

        /// <summary>
        /// Renders the chart at scale 1 into PNG bytes in App.logofile2, which the image print
        /// preview reads. An empty chart stores null.
        /// </summary>
        private void CaptureChartToLogoFile2()
        {
            if (_allNodes.Count == 0)
            {
                App.logofile2 = null;
                return;
            }

            // ⚠️ يجب أن تكون الـ chartCanvas مرئية اللحظي
            bool wasListVisible = _isChartView == false;
            // A collapsed canvas has no layout to capture, so in list view the chart is shown and
            // rendered first, and layout is forced now rather than on the next pass.
            if (wasListVisible)
            {
                chartScroller.Visibility = Visibility.Visible;
                dgOrgList.Visibility = Visibility.Collapsed;
                RenderChart();
                chartCanvas.UpdateLayout();
            }

            // حفظ قياسات التكبير والتصغير
            double savedScaleX = chartScale.ScaleX;
            double savedScaleY = chartScale.ScaleY;
            // The zoom transform is reset so the snapshot is taken at natural size whatever the
            // user's zoom; both values are restored after rendering.
            chartScale.ScaleX = 1;
            chartScale.ScaleY = 1;
            chartCanvas.UpdateLayout(); // ← تحديث تخطيط العناصر

            double w = chartCanvas.Width;  // بعد RenderChart ستكون الأبعاد المحسوبة
            double h = chartCanvas.Height;
            // Width and Height are normally the values RenderChart set. If they are unset or tiny,
            // the measured size is used instead.
            if (double.IsNaN(w) || w < 100) w = chartCanvas.ActualWidth;
            if (double.IsNaN(h) || h < 100) h = chartCanvas.ActualHeight;

            double padding = H_GAP;
            double totalW = w + padding * 2;
            double totalH = h + padding * 2;

            // At 192 dpi each unit becomes two pixels. A 1200×600 canvas plus 30 units of padding
            // per side (1260×660) gives a 2520×1320 bitmap.
            var dpi = 192;
            var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)(totalW * dpi / 96),
                (int)(totalH * dpi / 96),
                dpi, dpi,
                System.Windows.Media.PixelFormats.Pbgra32);

            var visual = new System.Windows.Media.DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // The white fill covers the padding and the transparent canvas background, so the
                // image has a solid background.
                dc.DrawRectangle(System.Windows.Media.Brushes.White, null, new Rect(0, 0, totalW, totalH));
                dc.PushTransform(new TranslateTransform(padding, padding));
                // Stretch None with top-left alignment draws the canvas at its own size from the
                // origin, so the padding offset alone places it.
                var vb = new System.Windows.Media.VisualBrush(chartCanvas)
                {
                    Stretch = System.Windows.Media.Stretch.None,
                    AlignmentX = System.Windows.Media.AlignmentX.Left,
                    AlignmentY = System.Windows.Media.AlignmentY.Top
                };
                dc.DrawRectangle(vb, null, new Rect(0, 0, w, h));
                dc.Pop();
            }
            // Rendering happens before the view is restored, so the captured state is the forced
            // chart view at scale 1.
            bmp.Render(visual);

            // استعادة التكبير والتصغير وحالة العرض
            chartScale.ScaleX = savedScaleX;
            chartScale.ScaleY = savedScaleY;
            // Only the visibility is restored here; _isChartView was never changed.
            if (wasListVisible)
            {
                chartScroller.Visibility = Visibility.Collapsed;
                dgOrgList.Visibility = Visibility.Visible;
            }

            // تخزين
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
            using var ms = new System.IO.MemoryStream();
            encoder.Save(ms);
            // PNG bytes go to a shared App field, so a later capture overwrites them.
            App.logofile2 = ms.ToArray();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // The page title becomes the report header in both print paths.
            App.rep_hed1 = txtPageTitle.Text;
            if (_isChartView)
            {
                // The snapshot must exist before the preview opens, because the preview reads
                // App.logofile2.
                CaptureChartToLogoFile2();
                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow(
                "Image_print",
                 txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            else
            {

                try
                {
                    App.rep_sub_hed1 = "";
                    App.rep_sub_hed2 = "";
                    App.rep_sub_hed3 = "";
                    App.rep_sub_hed4 = "";

                    // 1. إعادة ضبط الأعمدة قبل النسخ — حصن ضد تكرار الطباعة
                    for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                    for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                    for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                    for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                    App.doc_orin = "2";


                    // 2. تحديد عرض الأعمدة وعناوينها
                    App.rep_cols_w[1] = 5;
                    App.rep_cols_w[2] = 8;
                    App.rep_cols_w[3] = 8;
                    App.rep_cols_w[4] = 5;
                    App.rep_cols_w[5] = 3;
                    // Headers are taken from the grid columns, so the printout uses the same
                    // language as the screen.
                    App.rep_cols[1] = colLevel.Header?.ToString() ?? "";
                    App.rep_cols[2] = colTitle.Header?.ToString() ?? "";
                    App.rep_cols[3] = colEmpName.Header?.ToString() ?? "";
                    App.rep_cols[4] = colParent.Header?.ToString() ?? "";
                    App.rep_cols[5] = colChildCount.Header?.ToString() ?? "";



                    var nodeDict = _allNodes.ToDictionary(n => n.Id);
                    // Every shared data array gets one more slot than there are nodes. Only the
                    // first Count slots are filled below, and the rest stay null.
                    int totalRows = _allNodes.Count + 1; // +1 للعنوان

                    App.data1 = new string[totalRows];
                    App.data2 = new string[totalRows];
                    App.data3 = new string[totalRows];
                    App.data4 = new string[totalRows];
                    App.data5 = new string[totalRows];
                    App.data6 = new string[totalRows];
                    App.data7 = new string[totalRows];
                    App.data8 = new string[totalRows];
                    App.data9 = new string[totalRows];
                    App.data10 = new string[totalRows];
                    App.data11 = new string[totalRows];
                    App.data12 = new string[totalRows];
                    App.data13 = new string[totalRows];
                    App.data14 = new string[totalRows];
                    App.data15 = new string[totalRows];
                    App.data16 = new string[totalRows];
                    App.data17 = new string[totalRows];
                    App.data18 = new string[totalRows];
                    App.data19 = new string[totalRows];
                    App.data20 = new string[totalRows];
                    App.data21 = new string[totalRows];
                    App.data22 = new string[totalRows];
                    App.data23 = new string[totalRows];
                    App.data24 = new string[totalRows];
                    App.data25 = new string[totalRows];
                    App.data26 = new string[totalRows];
                    App.datasignature1 = new string[totalRows];
                    App.datasignature2 = new string[totalRows];
                    App.datasignature3 = new string[totalRows];
                    App.datasignature4 = new string[totalRows];
                    App.datasignature5 = new string[totalRows];
                    App.datasignature6 = new string[totalRows];
                    App.datasignature7 = new string[totalRows];
                    App.datasignature8 = new string[totalRows];
                    App.datasignature9 = new string[totalRows];
                    App.datasignature10 = new string[totalRows];
                    App.datasignature11 = new string[totalRows];
                    App.datasignature12 = new string[totalRows];
                    App.datasignature13 = new string[totalRows];
                    App.datasignature14 = new string[totalRows];
                    App.datalast1 = new string[totalRows];
                    App.datalast2 = new string[totalRows];
                    App.datalast3 = new string[totalRows];
                    App.datalast4 = new string[totalRows];
                    App.datalast5 = new string[totalRows];
                    App.datalast6 = new string[totalRows];
                    App.datalast7 = new string[totalRows];
                    App.datalast8 = new string[totalRows];
                    App.datalast9 = new string[totalRows];
                    App.datalast10 = new string[totalRows];
                    App.datalast11 = new string[totalRows];
                    App.datalast12 = new string[totalRows];
                    App.datalast13 = new string[totalRows];
                    App.datalast14 = new string[totalRows];
                    App.data_back_color = new System.Drawing.Color[totalRows];
                    App.data_Fore_color = new System.Drawing.Color[totalRows];


                    // Rows follow _allNodes order, the same order as the on-screen list, and
                    // repeat RenderList's logic for parent title and subordinate count.
                    for (int i = 0; i < _allNodes.Count; i++)
                    {
                        var node = _allNodes[i];


                        App.data1[i] = GetLevelName(node.Level); // المستوى
                        App.data2[i] = node.PositionTitle; // المسمى الوظيفي
                        App.data3[i] = string.IsNullOrEmpty(node.EmpName) ? "—" : node.EmpName; // الموظف
                        App.data4[i] = node.ParentId > 0 && nodeDict.ContainsKey(node.ParentId)
                            ? nodeDict[node.ParentId].PositionTitle : "—"; // يتبع
                        App.data5[i] = _allNodes.Count(c => c.ParentId == node.Id).ToString(); // المرؤوسين
                    }

                    // ضبط ارتفاع الصفوف — نفس الطباعة في الصفحات الأخرى

                    for (int i = 6; i <= 26; i++)
                    {
                        // Columns 6 to 26 get zero width, so only the five filled columns print.
                        App.rep_cols_h[i] = -10;
                        App.rep_cols_w[i] = 0;
                    }

                    App.ReportName = txtPageTitle.Text;

                    var preview = new Work_Hub.Tools.PrintPreviewWindow(
                        "Store_code",
                        txtPageTitle.Text);
                    preview.ApplyTheme(_isDarkMode);
                    preview.ShowDialog();
                }
                catch { }
            }

        }
        #endregion

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new Work_Hub.Windows.OrgChartHelpWindow(_language);
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ApplyTheme(_isDarkMode);
            win.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in a window of type desktop, that window closes the page; otherwise the
            // page detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop doc)
                doc.CloseCurrentPage();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored, so the status text and indicator below are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme & Language

        /// <summary>
        /// Sets resource brushes that XAML bindings on this page read. Level card colors are fixed
        /// and do not follow the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                this.Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                this.Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                this.Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                this.Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                this.Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                this.Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                this.Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                this.Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Throws if the string is not a color that ColorConverter can parse.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new(
        (Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every static label. Status text is reset to the idle
        /// message, which LoadData then overwrites.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الهيكل التنظيمي";
                txtSubTitle.Text = "إدارة المستويات والمناصب";
                lblDragHint.Text = "📌 اسحب مستوى:";
                lblLevel0.Text = "إدارة عليا"; lblLevel1.Text = "إدارة"; lblLevel2.Text = "قسم";
                lblLevel3.Text = "شعبة"; lblLevel4.Text = "وحدة";
                txtViewChart.Text = "شارت"; txtViewList.Text = "قائمة";
                txtExpandAll.Text = "توسيع الكل"; txtCollapseAll.Text = "طي الكل";
                txtDeleteNode.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                colLevel.Header = "المستوى"; colTitle.Header = "المسمى الوظيفي";
                colEmpName.Header = "الموظف"; colParent.Header = "يتبع"; colChildCount.Header = "المرؤوسين";
                txtEmptyTitle.Text = "لا يوجد هيكل تنظيمي";
                txtEmptyHint.Text = "اسحب مستوى من الأعلى لبدء بناء الهيكل";
                txtStatus.Text = "جاهز";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Organization Chart";
                txtSubTitle.Text = "Manage levels and positions";
                lblDragHint.Text = "📌 Drag a level:";
                lblLevel0.Text = "Executive"; lblLevel1.Text = "Department"; lblLevel2.Text = "Division";
                lblLevel3.Text = "Section"; lblLevel4.Text = "Unit";
                txtViewChart.Text = "Chart"; txtViewList.Text = "List";
                txtExpandAll.Text = "Expand All"; txtCollapseAll.Text = "Collapse All";
                txtDeleteNode.Text = "Delete"; txtPrintBtn.Text = "Print";
                colLevel.Header = "Level"; colTitle.Header = "Position";
                colEmpName.Header = "Employee"; colParent.Header = "Reports To"; colChildCount.Header = "Subordinates";
                txtEmptyTitle.Text = "No organization chart";
                txtEmptyHint.Text = "Drag a level from above to start building";
                txtStatus.Text = "Ready";
            }
        }

        #endregion
    }
}
