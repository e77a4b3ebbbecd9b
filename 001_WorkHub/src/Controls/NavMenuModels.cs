using System;
using System.Collections.Generic;

namespace Work_Hub.Controls
{
    /// <summary>عنصر في القائمة الجانبية: يفتح شاشة بمفتاحها (Form)</summary>
    public class NavMenuItem
    {
        public int Code { get; set; }
        public string Icon { get; set; } = "";
        public string Image { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public string Form { get; set; } = "";
    }

    /// <summary>تصنيف فرعي داخل وحدة (الإعدادات، الإدارة، التقارير...)</summary>
    public class NavSubCategory
    {
        public int Code { get; set; }
        public string Icon { get; set; } = "";
        public string Image { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public List<NavMenuItem> Items { get; set; } = new List<NavMenuItem>();
    }

    /// <summary>وحدة رئيسية في القائمة؛ ModuleCode يربطها بالصلاحيات</summary>
    public class NavCategory
    {
        public int Code { get; set; }
        public string Icon { get; set; } = "";
        public string Image { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public string Color { get; set; } = "#3B82F6";
        public string ModuleCode { get; set; } = "";
        public List<NavSubCategory> SubCategories { get; set; } = new List<NavSubCategory>();
    }

    public class NavItemClickedEventArgs : EventArgs
    {
        public NavMenuItem Item { get; }
        public NavItemClickedEventArgs(NavMenuItem item) { Item = item; }
    }
}
