using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>اسم البرنامج في عناوين رسائل الرواتب.</summary>
internal static class AppBrand
{
    public const string Name = "Work Hub";
}

/// <summary>رسالة خطأ/تنبيه بعنوان، مع تفاصيل الاستثناء عند وجوده.</summary>
internal static class MsgBox
{
    public static void Show(string title, string message, bool isError, Exception? ex = null)
        => MessageBox.Show(message + (ex?.InnerException != null ? "\n\n" + ex.InnerException.Message : ""), title,
            MessageBoxButton.OK, isError ? MessageBoxImage.Error : MessageBoxImage.Information);
}

/// <summary>نافذة إشعار بعنوان ونص بعد تحديث المسير.</summary>
internal static class Refresh
{
    public static Task CustomDialog(string title, string message, string icon = "")
    {
        MessageBox.Show(message, title, MessageBoxButton.OK, icon == "error" ? MessageBoxImage.Error : MessageBoxImage.Information);
        return Task.CompletedTask;
    }
}

/// <summary>نطاق المستخدم عند تشغيل المسير.</summary>
internal static class PayrollScope
{
    public static bool Ar => App.Language == 0;

    /// <summary>المستخدم مقيَّد بمشاريع بعينها: تشغيل مسير الشركة كلها ليس له.</summary>
    public static bool IsSubLockedProjectScoped() => UserProjectScope.Restricted;
}

/// <summary>حراسات تشغيل مسير «الرواتب 3»: حضور الفترة مسحوب، الفترة السابقة مقفلة، تواريخ الفترة على شهرها.</summary>
internal static class Payroll3Page
{
    internal static readonly AttendanceGate _attendanceGate = new();
    internal static readonly RunGuard _runGuard = new();

    /// <summary>جداول الحضور التي يُبنى عليها المسير.</summary>
    internal static readonly string[] AttendanceTables =
        { "daily_attendance", "absences", "overtime_entries", "penalties", "leave_requests" };

    /// <summary>يرسل كشوف الفترة ومسيّراتها كصفوف كاملة إلى المزامنة ثم يدفعها فوراً.</summary>
    internal static async Task SyncPeriodCodeAsync(int periodId, SyncService? sync)
    {
        if (sync == null || periodId == 0) return;
        await Task.Run(() =>
        {
            foreach (var (table, key) in new[] { ("payslips", "payslip_code"), ("payroll_runs", "run_code") })
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {table} WHERE pay_period_id = {periodId}");
                foreach (DataRow r in dt.Rows)
                {
                    var data = new Dictionary<string, object?>();
                    foreach (DataColumn c in dt.Columns)
                        if (c.ColumnName is not ("Id" or "Iding" or "pc_nm")) data[c.ColumnName] = r[c] == DBNull.Value ? null : r[c];
                    sync.TrackUpdate(table, 0, new Dictionary<string, object?> { [key] = r[key]?.ToString() }, data);
                }
            }
        });
        try { await Work_Hub.Helpers.SyncEngine.Instance.PushNow(); } catch { }
    }
}

/// <summary>يسحب حضور الفترة من خادم الشركة قبل التشغيل (مع المزامنة)، ويحفظ الصفحة الجاري تشغيلها لحارس التشغيل.</summary>
internal sealed class AttendanceGate
{
    public async Task<bool> EnsureFreshAsync(PayrollProcessingPage page, SyncService? sync)
    {
        Payroll3Page._runGuard.Page = page;
        if (sync == null || App.CompanyId <= 0) return true;   // بلا مزامنة: القاعدة المحلية هي المصدر
        try { return await Work_Hub.Helpers.SyncEngine.Instance.PullTablesAsync(Payroll3Page.AttendanceTables); }
        catch { return false; }
    }
}

/// <summary>قواعد الفترة قبل التشغيل.</summary>
internal sealed class RunGuard
{
    internal PayrollProcessingPage? Page;

    /// <summary>فترة سابقة لها كشوف ولم تُقفل: أقساطها وسلفها لم تُرحَّل بعد فيُخصم القسط مرتين — يسأل المستخدم.</summary>
    public Task<bool> EnsureMonthClosedAsync()
    {
        int id = Page?.RunPeriodId ?? 0;
        if (id == 0) return Task.FromResult(false);
        var open = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 p.code, ISNULL(p.{(PayrollScope.Ar ? "aname" : "ename")}, p.aname) AS nm
            FROM pay_periods p, pay_periods cur
            WHERE cur.code = {id} AND p.pay_year * 100 + p.pay_month < cur.pay_year * 100 + cur.pay_month
              AND ISNULL(p.period_status, N'Open') <> N'Closed'
              AND EXISTS (SELECT 1 FROM payslips s WHERE s.pay_period_id = p.code AND ISNULL(s.is_deleted, 0) = 0)
            ORDER BY p.pay_year DESC, p.pay_month DESC");
        if (open.Rows.Count == 0) return Task.FromResult(true);
        string nm = open.Rows[0]["nm"]?.ToString() ?? "";
        return Task.FromResult(Tools.msk_ask.Show(PayrollScope.Ar
            ? $"الفترة السابقة «{nm}» لم تُقفل بعد — أقساط القروض والسلف فيها لم تُرحَّل، فقد تُخصم مرة أخرى.\nهل تريد المتابعة؟"
            : $"The earlier period \"{nm}\" is not locked yet — its loan and advance installments are not posted and may be deducted again.\nContinue?"));
    }

    /// <summary>تواريخ الفترة يجب أن تقع في شهرها (نفس فحص القفل).</summary>
    public Task<bool> EnsureMonthAlignedAsync()
    {
        string problem = Page?.PeriodDatesProblem() ?? "";
        if (problem.Length > 0) Tools.msgs.Show(problem);
        return Task.FromResult(problem.Length == 0);
    }
}
