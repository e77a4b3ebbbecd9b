namespace Work_Hub.Declaretion
{
    /// <summary>
    /// Configuration for the generic Definition Window.
    /// Defines which tables to use for the main grid and up to 4 filter columns.
    /// </summary>
    public class DefinitionConfig
    {
        /// <summary>Main grid table name (shown as rows)</summary>
        public string MainTable { get; set; } = "";

        /// <summary>First filter table (e.g., Store_part) — optional</summary>
        public string FilterTable1 { get; set; } = "";

        /// <summary>Second filter table (e.g., Store_part2) — optional</summary>
        public string FilterTable2 { get; set; } = "";

        /// <summary>Third filter table — optional</summary>
        public string FilterTable3 { get; set; } = "";

        /// <summary>Fourth filter table — optional</summary>
        public string FilterTable4 { get; set; } = "";

        /// <summary>Label for filter 1 (e.g., "القسم الرئيسي")</summary>
        public string Filter1LabelAr { get; set; } = "";
        /// <summary>
        /// English text for filter 1, returned for any language other than 0. It is empty by
        /// default, so an unset label yields "".
        /// </summary>
        public string Filter1LabelEn { get; set; } = "";

        /// <summary>Label for filter 2</summary>
        public string Filter2LabelAr { get; set; } = "";
        /// <summary>
        /// In the presets, label pairs and filter tables are filled only for levels up to
        /// FilterLevel; StorePartSub2, for example, sets levels 1 and 2 and leaves 3 and 4 empty.
        /// </summary>
        public string Filter2LabelEn { get; set; } = "";

        /// <summary>Label for filter 3</summary>
        public string Filter3LabelAr { get; set; } = "";
        /// <summary>
        /// Filter tables in the presets form a chain in which each level adds the table of the
        /// level before. Store_part4 is filtered by Store_part, Store_part2 and Store_part3, in
        /// that order.
        /// </summary>
        public string Filter3LabelEn { get; set; } = "";

        /// <summary>Label for filter 4</summary>
        public string Filter4LabelAr { get; set; } = "";
        /// <summary>
        /// Setting FilterLevel above the number of filled tables and labels would make
        /// GetFilterLabel return "" for the extra levels.
        /// </summary>
        public string Filter4LabelEn { get; set; } = "";

        /// <summary>Window title (Arabic)</summary>
        public string TitleAr { get; set; } = "تعريفات";

        /// <summary>Window title (English)</summary>
        public string TitleEn { get; set; } = "Definitions";

        /// <summary>Window subtitle/description (Arabic)</summary>
        public string SubtitleAr { get; set; } = "";

        /// <summary>Window subtitle/description (English)</summary>
        public string SubtitleEn { get; set; } = "";

        /// <summary>Number of filter columns to show (0-4)</summary>
        public int FilterLevel { get; set; } = 0;

        /// <summary>Whether the main table has pct_des/pct_pic image paths</summary>
        public bool HasImages { get; set; } = false;

        /// <summary>Whether the main table has a "service" column for grid filtering</summary>
        public bool HasServiceColumn { get; set; } = false;

        /// <summary>
        /// Get the filter label for the given level and language.
        /// </summary>
        /// <param name="filterIndex">1-based filter index (1, 2, 3, 4)</param>
        /// <param name="language">0 = Arabic, else = English</param>
        public string GetFilterLabel(int filterIndex, int language)
        {
            // Indices outside 1–4 give "". Language 0 picks Arabic and any other value picks
            // English. Each preset below is an expression-bodied property that builds a new
            // instance on every read, so a caller may change the returned config without altering
            // the preset.
            return filterIndex switch
            {
                1 => language == 0 ? Filter1LabelAr : Filter1LabelEn,
                2 => language == 0 ? Filter2LabelAr : Filter2LabelEn,
                3 => language == 0 ? Filter3LabelAr : Filter3LabelEn,
                4 => language == 0 ? Filter4LabelAr : Filter4LabelEn,
                _ => ""
            };
        }

        /// <summary>
        /// Get the title for the given language.
        /// </summary>
        public string GetTitle(int language) => language == 0 ? TitleAr : TitleEn;

        /// <summary>
        /// Get the subtitle for the given language.
        /// </summary>
        public string GetSubtitle(int language) => language == 0 ? SubtitleAr : SubtitleEn;

        // ==================== Preset factory methods ====================

        /// <summary>Stock Portions (Store_part) — no filters, has images and service column</summary>
        public static DefinitionConfig StorePartMain => new()
        {
            MainTable = "Store_part",
            FilterLevel = 0,
            HasImages = true,
            HasServiceColumn = true,
            TitleAr = "أقسام المخازن",
            TitleEn = "Stock Portions",
            SubtitleAr = "إدارة أقسام المخازن الرئيسية",
            SubtitleEn = "Manage main stock portions"
        };

        /// <summary>Stock Sub Portions (Store_part2) — 1 filter from Store_part</summary>
        public static DefinitionConfig StorePartSub1 => new()
        {
            MainTable = "Store_part2",
            FilterTable1 = "Store_part",
            FilterLevel = 1,
            HasImages = true,
            HasServiceColumn = false,
            Filter1LabelAr = "القسم الرئيسي",
            Filter1LabelEn = "Main Section",
            TitleAr = "أقسام المخازن فرعي",
            TitleEn = "Stock Sub Portions",
            SubtitleAr = "إدارة الأقسام الفرعية",
            SubtitleEn = "Manage sub portions"
        };

        /// <summary>Stock Sub Portions 2 (Store_part3) — 2 filters</summary>
        public static DefinitionConfig StorePartSub2 => new()
        {
            MainTable = "Store_part3",
            FilterTable1 = "Store_part",
            FilterTable2 = "Store_part2",
            FilterLevel = 2,
            HasImages = false,
            HasServiceColumn = false,
            Filter1LabelAr = "القسم الرئيسي",
            Filter1LabelEn = "Main Section",
            Filter2LabelAr = "القسم الفرعي",
            Filter2LabelEn = "Sub Section",
            TitleAr = "أقسام المخازن فرعي 2",
            TitleEn = "Stock Sub Portions 2",
            SubtitleAr = "إدارة الأقسام الفرعية 2",
            SubtitleEn = "Manage sub portions 2"
        };

        /// <summary>Stock Sub Portions 3 (Store_part4) — 3 filters</summary>
        public static DefinitionConfig StorePartSub3 => new()
        {
            MainTable = "Store_part4",
            FilterTable1 = "Store_part",
            FilterTable2 = "Store_part2",
            FilterTable3 = "Store_part3",
            FilterLevel = 3,
            HasImages = false,
            HasServiceColumn = false,
            Filter1LabelAr = "القسم الرئيسي",
            Filter1LabelEn = "Main Section",
            Filter2LabelAr = "القسم الفرعي 1",
            Filter2LabelEn = "Sub Section 1",
            Filter3LabelAr = "القسم الفرعي 2",
            Filter3LabelEn = "Sub Section 2",
            TitleAr = "أقسام المخازن فرعي 3",
            TitleEn = "Stock Sub Portions 3",
            SubtitleAr = "إدارة الأقسام الفرعية 3",
            SubtitleEn = "Manage sub portions 3"
        };

        /// <summary>Item Colors (Color) — no filters, no images</summary>
        public static DefinitionConfig ItemColors => new()
        {
            MainTable = "Color",
            FilterLevel = 0,
            HasImages = false,
            HasServiceColumn = false,
            TitleAr = "ألوان الأصناف",
            TitleEn = "Item Colors",
            SubtitleAr = "إدارة ألوان الأصناف",
            SubtitleEn = "Manage item colors"
        };

        /// <summary>Locations (Size) — no filters, no images</summary>
        public static DefinitionConfig Locations => new()
        {
            MainTable = "Size",
            FilterLevel = 0,
            HasImages = false,
            HasServiceColumn = false,
            TitleAr = "المواقع",
            TitleEn = "Locations",
            SubtitleAr = "إدارة المواقع",
            SubtitleEn = "Manage locations"
        };

        /// <summary>Regions (Region) — no filters, no images</summary>
        public static DefinitionConfig Regions => new()
        {
            MainTable = "Region",
            FilterLevel = 0,
            HasImages = false,
            HasServiceColumn = false,
            TitleAr = "المناطق",
            TitleEn = "Regions",
            SubtitleAr = "إدارة المناطق",
            SubtitleEn = "Manage regions"
        };

        /// <summary>Sub Regions (Region_s) — 1 filter from Region</summary>
        public static DefinitionConfig SubRegions => new()
        {
            MainTable = "Region_s",
            FilterTable1 = "Region",
            FilterLevel = 1,
            HasImages = false,
            HasServiceColumn = false,
            Filter1LabelAr = "المنطقة الرئيسية",
            Filter1LabelEn = "Main Region",
            TitleAr = "المناطق الفرعية",
            TitleEn = "Sub Regions",
            SubtitleAr = "إدارة المناطق الفرعية",
            SubtitleEn = "Manage sub regions"
        };

        /// <summary>Customer Groups (Groups) — no filters, no images</summary>
        public static DefinitionConfig CustomerGroups => new()
        {
            MainTable = "Groups",
            FilterLevel = 0,
            HasImages = false,
            HasServiceColumn = false,
            TitleAr = "مجموعات العملاء",
            TitleEn = "Customer Groups",
            SubtitleAr = "إدارة مجموعات العملاء",
            SubtitleEn = "Manage customer groups"
        };
    }
}
