/*
 * Builds one of three screens for daily vehicle pre-use inspections, chosen by the section passed
 * to the constructor: the day's board of vehicles with their inspection result, a dated inspection
 * log, or the checklist items themselves. Each section adds its own filters and buttons, then
 * gives a Load delegate that calls the matching FleetInspection async method and turns its rows
 * into a DataTable. Person and Result turn raw values into display text. ShowLines opens the
 * checklist lines of the selected log, and EditItem opens the form that creates or updates a
 * checklist item.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Work_Hub.Addons;
using Work_Hub.Services;

namespace Work_Hub.Projects.Fleet
{
    /// <summary>
    /// The value order must match the order of the Sections array, because the constructor indexes
    /// that array with (int)section.
    /// </summary>
    public enum FleetInspectionSection { Today, History, Report }

    /// <summary>Vehicle pre-use inspection (add-on "fleet"): the day's board, the log, and the checklist items,
    /// over FleetInspection (server side).</summary>
    public class FleetInspectionPage : AddonPage
    {
        /// <summary>
        /// One entry per FleetInspectionSection in enum order: the form key passed to Open, then
        /// the Arabic and English titles.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("FleetInspTodayForm", "🚦 الفحص اليومى — حالة اليوم", "🚦 Daily Inspection — Today"),
            ("FleetInspLogForm", "📒 سجل فحوص المركبات", "📒 Inspection Log"),
            ("FleetInspItemsForm", "☑ بنود الفحص اليومى", "☑ Daily Inspection Checklist"),
        };

        public FleetInspectionPage(FleetInspectionSection section)
        {
            var s = Sections[(int)section];
            // Pairs of heading and help text, in the page language, passed to Open together with
            // the title.
            var help = Ar
                ? new[] { ("الفحص اليومى", "يملأ السائق قائمة الفحص من التطبيق قبل استخدام المركبة، وتراجعها هذه الشاشة."),
                          ("حالة اليوم", "كل مركبة فى الخدمة مع سائقها، والمركبات التى لم تُفحص أو فشل فحصها تظهر أولاً."),
                          ("البنود", "البند الحرج إذا لم يطابق يجعل نتيجة الفحص غير مطابقة.") }
                : new[] { ("Daily inspection", "The driver fills in the checklist in the app before using the vehicle; this screen reviews it."),
                          ("Today", "Every active vehicle with its driver; vehicles not inspected or failed come first."),
                          ("Items", "A critical item that fails makes the inspection a failure.") };
            // When Open returns false the constructor stops here, so no buttons, Load or Summary
            // are set and Start is never called.
            if (!Open(AddonGate.Keys.Fleet, "fleet", s.Form, Ar ? s.Ar : s.En, help)) return;

            switch (section)
            {
                case FleetInspectionSection.Today:
                    // The picker starts on today; if it is cleared, Load falls back to today as
                    // well.
                    var day = Pick("اليوم:", "Day:", DateBox(DateTime.Today));
                    Act("btnLines", "📋 بنود الفحص", "📋 Checklist lines", "#475569", ShowLines);
                    Load = async () =>
                    {
                        // A failed call becomes an exception carrying the server's error text
                        // instead of an empty table.
                        var (ok, rows, err) = await FleetInspection.DayAsync(day.SelectedDate ?? DateTime.Today);
                        if (!ok) throw new Exception(err);
                        // Each column spec after the first is name|Arabic|English; the first
                        // column, log, has no labels and carries the inspection code that
                        // ShowLines reads.
                        var dt = Cap(new DataTable(), "log", "plate|اللوحة|Plate", "type|النوع|Type", "driver|السائق|Driver", "project|المشروع|Project", "result|النتيجة|Result",
                            "time|الوقت|Time", "odometer|العداد|Odometer", "failed|بنود غير مطابقة|Failed items", "critical|حرجة|Critical", "by|بواسطة|By");
                        // Result gets the log code, so a vehicle with no inspection that day shows
                        // as not inspected whatever its result field holds.
                        foreach (var r in rows)
                            dt.Rows.Add(r.LogCode, r.Plate, FleetSchema.TypeLabel(r.Type, Ar), Person(r.DriverNo, r.Driver, r.DriverAr, r.DriverEn), r.Project,
                                Result(r.LogCode, r.Result), r.Time, r.Odometer, r.Failed, r.CriticalFailed, r.By);
                        return dt;
                    };
                    // Inspected counts rows with a non-empty log code. The result column holds
                    // display text, not the raw value, so failures are matched against Result("x",
                    // "Fail"): any non-empty log with "Fail" gives the fail label.
                    Summary = dt => Ar
                        ? $"المركبات: {dt.Rows.Count} · فُحصت: {dt.Rows.Cast<DataRow>().Count(r => FleetSchema.T(r["log"]).Length > 0)} · غير مطابقة: {dt.Rows.Cast<DataRow>().Count(r => FleetSchema.T(r["result"]) == Result("x", "Fail"))}"
                        : $"Vehicles: {dt.Rows.Count} · inspected: {dt.Rows.Cast<DataRow>().Count(r => FleetSchema.T(r["log"]).Length > 0)} · failed: {dt.Rows.Cast<DataRow>().Count(r => FleetSchema.T(r["result"]) == Result("x", "Fail"))}";
                    break;

                case FleetInspectionSection.History:
                    // The range starts 30 days before today; a cleared picker falls back to today
                    // in Load.
                    var from = Pick("من:", "From:", DateBox(DateTime.Today.AddDays(-30)));
                    var to = Pick("إلى:", "To:", DateBox(DateTime.Today));
                    var only = Pick("عرض:", "Show:", Choice(Opts(new[] { "all", "failed" }, x => x == "all" ? (Ar ? "كل الفحوص" : "All inspections") : (Ar ? "غير المطابقة فقط" : "Failed only"))));
                    Act("btnLines", "📋 بنود الفحص", "📋 Checklist lines", "#475569", ShowLines);
                    Load = async () =>
                    {
                        // The third argument is true only when the Show choice is "failed", which
                        // asks the server for failed inspections only.
                        var (ok, rows, err) = await FleetInspection.LogAsync(from.SelectedDate ?? DateTime.Today, to.SelectedDate ?? DateTime.Today, Convert.ToString(only.SelectedValue) == "failed");
                        if (!ok) throw new Exception(err);
                        var dt = Cap(new DataTable(), "log", "date|التاريخ|Date", "time|الوقت|Time", "plate|اللوحة|Plate", "emp|الموظف|Employee", "project|المشروع|Project",
                            "result|النتيجة|Result", "odometer|العداد|Odometer", "lines|البنود|Items", "failed|غير مطابقة|Failed", "critical|حرجة|Critical", "notes|ملاحظات|Notes",
                            "by|بواسطة|By", "source|المصدر|Source");
                        foreach (var r in rows)
                            dt.Rows.Add(r.Code, r.Date, r.Time, r.Plate, Person(r.EmpNo, r.Emp, r.EmpAr, r.EmpEn), r.Project, Result(r.Code, r.Result), r.Odometer,
                                r.Lines, r.Failed, r.CriticalFailed, r.Notes, r.By, r.Source);
                        return dt;
                    };
                    break;

                case FleetInspectionSection.Report:
                    Act("btnAdd", "➕ بند جديد", "➕ New item", "#16A34A", () => EditItem(new FleetInspection.Item()));
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () =>
                    {
                        // Picked guards the edit: with no selected row the button does nothing.
                        if (!Picked("code", out var c)) return Task.CompletedTask;
                        // The Item is rebuilt from the grid cells. Crit and active hold "✓" or "",
                        // so a non-empty cell means true. A sort cell that does not parse as an
                        // int becomes 0.
                        return EditItem(new FleetInspection.Item { Code = c, NameAr = V("ar"), NameEn = V("en"), Sort = int.TryParse(V("sort"), out var n) ? n : 0,
                            Critical = V("crit").Length > 0, Active = V("active").Length > 0 });
                    });
                    Act("btnDelete", "🗑 حذف", "🗑 Delete", "#DC2626", async () =>
                    {
                        // Nothing is deleted unless a row is selected and the user confirms.
                        if (!Picked("code", out var c) || !Confirm("حذف البند المختار؟", "Delete the selected item?")) return;
                        var (ok, msg) = await FleetInspection.DeleteItemAsync(c);
                        await Done(ok ? (Ar ? "✅ حُذف البند" : "✅ Item deleted") : msg, ok);
                    });
                    Act("btnAddDefaults", "📋 البنود الافتراضية", "📋 Default items", "#0D9488", async () =>
                    {
                        var (ok, msg) = await FleetInspection.SeedDefaultsAsync();
                        await Done(ok ? (Ar ? "✅ أُضيفت البنود الافتراضية" : "✅ Default items loaded") : msg, ok);
                    });
                    Load = async () =>
                    {
                        var (ok, items, err) = await FleetInspection.ItemsAsync();
                        if (!ok) throw new Exception(err);
                        var dt = Cap(new DataTable(), "code", "sort|الترتيب|Order", "ar|البند (عربى)|Item (Arabic)", "en|البند (إنجليزى)|Item (English)", "crit|حرج|Critical", "active|نشط|Active");
                        // Critical and Active are shown as "✓" or empty text. The Edit button
                        // turns them back into booleans from that text.
                        foreach (var i in items) dt.Rows.Add(i.Code, i.Sort, i.NameAr, i.NameEn, i.Critical ? "✓" : "", i.Active ? "✓" : "");
                        return dt;
                    };
                    break;
            }
            Start();
        }

        /// <summary>
        /// Picks the name in the page language and falls back to the other language when it is
        /// empty. The id is the number when present, otherwise the code. Example: no "", code "E7",
        /// ar "", en "X" in English gives "E7 — X"; with both names empty it gives just "E7".
        /// </summary>
        private string Person(string no, string code, string ar, string en)
        {
            var name = Ar ? (ar.Length > 0 ? ar : en) : (en.Length > 0 ? en : ar);
            var id = no.Length > 0 ? no : code;
            return name.Length > 0 ? id + " — " + name : id;
        }

        /// <summary>
        /// An empty log code wins over any result and gives the not-inspected label. Otherwise
        /// "Fail" and "Pass" become labelled text, and any other result is shown as it stands.
        /// </summary>
        private string Result(string log, string result) =>
            log.Length == 0 ? (Ar ? "⏳ لم يُفحص" : "⏳ Not inspected")
            : result == "Fail" ? (Ar ? "❌ غير مطابق" : "❌ Fail")
            : result == "Pass" ? (Ar ? "✅ مطابق" : "✅ Pass") : result;

        /// <summary>
        /// Needs a selected row with a log code. It loads that inspection's lines and shows them in
        /// a separate table, reporting a load error in the status line instead of throwing.
        /// </summary>
        private async Task ShowLines()
        {
            if (!Picked("log", out var log)) return;
            var (ok, lines, err) = await FleetInspection.LinesAsync(log);
            if (!ok) { Status(err, false); return; }
            var dt = Cap(new DataTable(), "item|البند|Item", "ok|النتيجة|Result", "crit|حرج|Critical", "note|ملاحظة|Note", "photo|الصورة|Photo");
            foreach (var l in lines) dt.Rows.Add(l.Item, l.Ok ? (Ar ? "✅ مطابق" : "✅ OK") : (Ar ? "❌ غير مطابق" : "❌ Failed"), l.Critical ? "✓" : "", l.Note, l.Photo);
            ShowTable(Ar ? "بنود الفحص" : "Checklist lines", dt);
        }

        /// <summary>
        /// Shared by New and Edit: the form is filled from the given Item, and the same object is
        /// updated from the answers and sent to SaveItemAsync.
        /// </summary>
        private async Task EditItem(FleetInspection.Item it)
        {
            var f = new AddonForm(Ar ? "بند الفحص" : "Checklist item", Ar)
                .Text("ar", Ar ? "الاسم بالعربى" : "Arabic name", it.NameAr).Text("en", Ar ? "الاسم بالإنجليزى" : "English name", it.NameEn)
                .Text("sort", Ar ? "الترتيب" : "Order", it.Sort.ToString()).Check("crit", Ar ? "بند حرج" : "Critical item", it.Critical)
                .Check("active", Ar ? "نشط" : "Active", it.Active);
            // Returns without saving when the form is not accepted.
            if (!f.Ask()) return;
            it.NameAr = f.S("ar"); it.NameEn = f.S("en"); it.Sort = f.I("sort"); it.Critical = f.B("crit"); it.Active = f.B("active");
            var (ok, msg) = await FleetInspection.SaveItemAsync(it, Ar);
            await Done(ok ? (Ar ? "✅ حُفظ البند" : "✅ Item saved") : msg, ok);
        }
    }
}
