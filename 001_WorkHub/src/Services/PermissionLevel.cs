namespace Work_Hub.Services
{
    /// <summary>
    /// مستويات الصلاحية كما تُحفظ في user_permissions.permission_level
    /// (المدير يُزرع بالقيمة 3 = صلاحية كاملة).
    /// </summary>
    public static class PermissionLevel
    {
        public const int NoAccess = 0;   // 🚫 ممنوع
        public const int ReadOnly = 1;   // 👁️ قراءة فقط
        /// <summary>
        /// AddOnly grants adding but not reading, so checks compare levels by equality, not by
        /// order.
        /// </summary>
        public const int AddOnly = 2;    // 📝 إدخال فقط
        public const int FullAccess = 3; // ✏️ صلاحية كاملة
    }
}
