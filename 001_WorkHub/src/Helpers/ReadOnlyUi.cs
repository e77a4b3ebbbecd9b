using System.Windows;
using Work_Hub.Data;

namespace Work_Hub.Helpers;

/// <summary>بوابة وضع الاستعلام فقط: عند تفعيله لا حفظ ولا تعديل ولا حذف.
/// نقطة موحّدة بدل تعطيل الأزرار شاشةً شاشة.</summary>
public static class ReadOnlyUi
{
    /// <summary>True إذا كان وضع القراءة فقط مفعّلاً — يُعرض تنبيه ويجب إيقاف الإجراء.</summary>
    public static bool Blocked(DependencyObject owner = null)
    {
        // When the gate is off, nothing is shown and the caller proceeds.
        if (!ReadOnlyGate.Enabled) return false;
        string msg = App.Language == 0
            ? "الاشتراك منتهٍ — البرنامج يعمل حالياً بوضع الاستعلام فقط.\nيمكن عرض البيانات وطباعتها، ولا يمكن الإدخال أو التعديل حتى تجديد الاشتراك."
            : "Subscription expired — the program is running in query-only mode.\nData can be viewed and printed; entry and editing resume after renewal.";
        string why = ReadOnlyGate.Reason;
        // A gate reason, if there is one, goes above the standard message.
        if (!string.IsNullOrWhiteSpace(why)) msg = why + "\n\n" + msg;
        string cap = App.Language == 0 ? "وضع الاستعلام فقط" : "Query-only mode";
        var win = owner as Window;
        // A non-window element is resolved to its window so the box is owned. If that fails, the
        // box is shown unowned.
        if (win == null && owner != null)
        {
            try { win = Window.GetWindow(owner); }
            catch { win = null; }
        }
        if (win != null) MessageBox.Show(win, msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
        else MessageBox.Show(msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
        return true;
    }
}
