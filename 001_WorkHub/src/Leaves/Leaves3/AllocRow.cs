/*
 * Holds one row of leave allocation values: employee and department identifiers, a leave type,
 * decimal entitled and carried amounts beside their own display text, existence and opening flags,
 * an action label with its colors, and an accrual start kept as text. It has no behavior, so
 * whoever fills a row must set every display string and brush, because none are derived from the
 * other properties.
 */
using System.IO;
using page = System.Windows.Controls.Page;
using sw = System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Globalization;
using System.Data.SqlClient;
using System.IO.Packaging;
using System.Media;
using System.Runtime.CompilerServices;
using Application = System.Windows.Application;
using Calendar = System.Windows.Controls.Calendar;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DataGrid = System.Windows.Controls.DataGrid;
using DataObject = System.Windows.DataObject;
using DockPanel = System.Windows.Controls.DockPanel;
using DragEventArgs = System.Windows.DragEventArgs;
using Grid = System.Windows.Controls.Grid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Path = System.IO.Path;
using RadioButton = System.Windows.Controls.RadioButton;
using Style = System.Windows.Style;
using TreeView = System.Windows.Controls.TreeView;

namespace Work_Hub.Leaves.Leaves3
{
    // ===== Per-row allocation model =====
    public class AllocRow
    {
        /// <summary>
        /// String properties start empty rather than null.
        /// </summary>
        public string emp_code { get; set; } = "";
        public string emp_no { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string dept_code { get; set; } = "";

        public string leave_type_code { get; set; } = "";
        public string leave_type { get; set; } = "";

        /// <summary>
        /// These start at zero. Setting them does not refresh entitled_display or carried_display,
        /// so update the matching text as well.
        /// </summary>
        public decimal entitled { get; set; }
        public decimal carried { get; set; }
        public string entitled_display { get; set; } = "";
        public string carried_display { get; set; } = "";

        /// <summary>
        /// Setting exists does not change exists_icon; the two must be kept in step.
        /// </summary>
        public bool exists { get; set; }
        public string exists_icon { get; set; } = "";

        public bool is_opening { get; set; }
        public bool update_opening { get; set; }

        public string action_text { get; set; } = "";
        /// <summary>
        /// Brushes.Gray and Brushes.Black are shared frozen brushes, so assign a new brush here
        /// instead of changing these defaults.
        /// </summary>
        public SolidColorBrush action_bg { get; set; } = System.Windows.Media.Brushes.Gray;
        public SolidColorBrush action_fg { get; set; } = System.Windows.Media.Brushes.Black;

        /// <summary>
        /// The value is plain text, so no date format is checked here.
        /// </summary>
        public string accrual_from { get; set; } = "";
    }
}
