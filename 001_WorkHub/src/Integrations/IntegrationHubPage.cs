using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Addons;
using Work_Hub.Services;
using Hub = Work_Hub.Services.IntegrationHubService;

namespace Work_Hub.Integrations
{
    /// <summary>
    /// Each value is an index into Sections, so this order must match that array.
    /// </summary>
    public enum IntegrationHubSection { ApiKeys, Webhooks, DeliveryHistory, Examples }

    /// <summary>Integration hub (add-on "ixverention_hub"): API keys, webhooks, the delivery log and the
    /// developer guide — over IntegrationHubService (server side).</summary>
    public class IntegrationHubPage : AddonPage
    {
        /// <summary>
        /// Indexed by (int)IntegrationHubSection; keep both in the same order.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("IntKeysForm", "🔑 مفاتيح API", "🔑 API Keys"),
            ("IntHooksForm", "📤 إشعارات Webhook", "📤 Webhooks"),
            ("IntLogForm", "🧾 سجل الإرسال", "🧾 Delivery Log"),
            ("IntGuideForm", "📘 دليل الربط", "📘 Developer Guide"),
        };

        private List<Hub.HookRow> _hooks = new List<Hub.HookRow>();

        public IntegrationHubPage(IntegrationHubSection section)
        {
            var s = Sections[(int)section];
            var help = Ar
                ? new[] { ("مفاتيح API", "يُعرض المفتاح مرة واحدة عند إنشائه ولا يُحفظ إلا بصمته؛ انسخه فوراً. لكل مفتاح صلاحيات قراءة محددة وحد للطلبات فى الدقيقة."),
                          ("Webhooks", "رابط https خارجى يستقبل دفعات التغييرات للأحداث المختارة، موقّعة بسرّ يظهر مرة واحدة عند الإنشاء أو التدوير."),
                          ("السجل", "كل دفعة أُرسلت: الحدث وعدد العناصر وحالة الرد، بلا أسماء موظفين.") }
                : new[] { ("API keys", "A key is shown once when created and only its fingerprint is kept; copy it right away. Each key has fixed read scopes and a per-minute limit."),
                          ("Webhooks", "An external https URL receives batches of changes for the chosen events, signed with a secret shown once on creation or rotation."),
                          ("Log", "Every batch sent: the event, item count and response status, with no employee names.") };
            // When Open returns false the constructor stops here: no actions, no Load and no
            // Start().
            if (!Open(AddonGate.Keys.IxverentionHub, "ixverentions", s.Form, Ar ? s.Ar : s.En, help)) return;

            switch (section)
            {
                case IntegrationHubSection.ApiKeys:
                    Act("btnAdd", "➕ مفتاح جديد", "➕ New key", "#16A34A", async () =>
                    {
                        var f = new AddonForm(Ar ? "مفتاح API جديد" : "New API key", Ar).Text("name", Ar ? "الاسم (الجهة المستخدمة)" : "Name (who uses it)")
                            .Checks("scopes", Ar ? "الصلاحيات" : "Scopes", Hub.Scopes.Select(x => new LookupOption { Id = x.Key, Name = Ar ? x.Ar : x.En }), Array.Empty<string>())
                            .Text("rate", Ar ? "الحد الأقصى للطلبات فى الدقيقة (10–600)" : "Requests per minute (10–600)", "120");
                        if (!f.Ask()) return;
                        // This result is the only place the plain key is available, so it is shown
                        // through Once before the status message.
                        var (ok, plain, err) = await Hub.CreateKeyAsync(f.S("name"), f.L("scopes"), f.I("rate"));
                        if (ok) Once(Ar ? "المفتاح (يظهر هذه المرة فقط):" : "The key (shown this time only):", plain);
                        // Only the exact service error "no scopes" gets a localized hint; any
                        // other error text is shown as received.
                        await Done(ok ? (Ar ? "✅ أُنشئ المفتاح" : "✅ Key created") : err == "no scopes" ? (Ar ? "اختر صلاحية واحدة على الأقل" : "Choose at least one scope") : err, ok);
                    });
                    Act("btnDeleteRevoke", "⛔ إيقاف المفتاح", "⛔ Revoke key", "#DC2626", async () =>
                    {
                        if (!Picked("id", out var id) || !Confirm("إيقاف المفتاح نهائياً؟", "Revoke the key for good?")) return;
                        var (ok, err) = await Hub.RevokeKeyAsync(id);
                        await Done(ok ? (Ar ? "✅ أُوقف المفتاح" : "✅ Key revoked") : err, ok);
                    });
                    Load = async () =>
                    {
                        var (ok, rows, err) = await Hub.KeysAsync();
                        if (!ok) throw new Exception(err);
                        // Rows.Add fills columns by position, so the values below must follow this
                        // column order.
                        var dt = Cap(new DataTable(), "id", "name|الاسم|Name", "prefix|البادئة|Prefix", "scopes|الصلاحيات|Scopes", "rate|طلبات/دقيقة|Per minute", "active|الحالة|Status",
                            "calls|الطلبات|Calls", "last|آخر استخدام|Last used", "created|أُنشئ|Created", "by|بواسطة|By", "revoked|أُوقف|Revoked");
                        foreach (var r in rows)
                            dt.Rows.Add(r.Id, r.Name, r.Prefix + "…", r.Scopes, r.Rate, r.Active ? (Ar ? "✅ نشط" : "✅ Active") : (Ar ? "⛔ موقوف" : "⛔ Revoked"),
                                r.Calls, r.LastUsed, r.Created, r.By, r.Revoked);
                        return dt;
                    };
                    break;

                case IntegrationHubSection.Webhooks:
                    // A new hook starts out active.
                    Act("btnAdd", "➕ Webhook جديد", "➕ New webhook", "#16A34A", () => EditHook(new Hub.HookRow { Active = true }));
                    // Editing needs the full row, which comes from the list cached by the last
                    // Load. If nothing is picked or the code is not in that list, nothing happens.
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => Picked("code", out var c) && _hooks.FirstOrDefault(h => h.Code == c) is { } h ? EditHook(h) : Task.CompletedTask);
                    Act("btnUpdateSecret", "🔄 تدوير السر", "🔄 Rotate secret", "#0D9488", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("إنشاء سر جديد؟ يتوقف السر الحالى فوراً.", "Create a new secret? The current one stops working at once.")) return;
                        // The new secret appears only in this result, and the old one stops
                        // working at once.
                        var (ok, secret, err) = await Hub.RegenSecretAsync(c);
                        if (ok) Once(Ar ? "السر الجديد (يظهر هذه المرة فقط):" : "The new secret (shown this time only):", secret);
                        await Done(ok ? (Ar ? "✅ دُوّر السر" : "✅ Secret rotated") : err, ok);
                    });
                    Act("btnDelete", "🗑 حذف", "🗑 Delete", "#DC2626", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("حذف الـ Webhook؟", "Delete the webhook?")) return;
                        var (ok, err) = await Hub.DeleteHookAsync(c);
                        await Done(ok ? (Ar ? "✅ حُذف" : "✅ Deleted") : err, ok);
                    });
                    Load = async () =>
                    {
                        var (ok, rows, err) = await Hub.HooksAsync();
                        if (!ok) throw new Exception(err);
                        // Cached so the Edit action can look up the selected hook by its code.
                        _hooks = rows;
                        var dt = Cap(new DataTable(), "code", "url|الرابط|URL", "events|الأحداث|Events", "active|الحالة|Status", "fails|إخفاقات متتالية|Failures",
                            "status|آخر رد|Last status", "error|آخر خطأ|Last error", "sent|آخر إرسال|Last sent");
                        foreach (var r in rows)
                            dt.Rows.Add(r.Code, r.Url, r.Events, r.Active ? (Ar ? "✅ نشط" : "✅ Active") : (Ar ? "⏸ موقوف" : "⏸ Paused"), r.Fails, r.LastStatus, r.LastError, r.LastSent);
                        return dt;
                    };
                    break;

                case IntegrationHubSection.DeliveryHistory:
                    var days = Pick("آخر (يوم):", "Last (days):", Choice(Opts(new[] { "1", "7", "30", "90" }, x => x), 1));
                    Load = async () =>
                    {
                        var (ok, rows, err) = await Hub.LogAsync(int.Parse(Convert.ToString(days.SelectedValue) ?? "7"));
                        if (!ok) throw new Exception(err);
                        var dt = Cap(new DataTable(), "at|الوقت|Time", "hook|Webhook|Webhook", "event|الحدث|Event", "items|العناصر|Items", "status|الرد|Status", "error|الخطأ|Error");
                        // Each log row's items are added in their own order, so they must line up
                        // with the six columns above.
                        foreach (var r in rows) dt.Rows.Add(r.Cast<object>().ToArray());
                        return dt;
                    };
                    break;

                case IntegrationHubSection.Examples:
                    Act("btnCopy", "📋 نسخ العنوان", "📋 Copy base URL", "#475569", async () =>
                    {
                        // A clipboard or service failure is ignored, and no status message is
                        // shown.
                        try { Clipboard.SetText(await Hub.BaseUrlAsync()); Status(Ar ? "✅ نُسخ العنوان" : "✅ Copied", true); } catch { }
                    });
                    Load = async () =>
                    {
                        var dt = Cap(new DataTable(), "topic|البند|Topic", "value|القيمة|Value", "about|الوصف|Description");
                        // The base URL is fetched again on every load.
                        dt.Rows.Add(Ar ? "عنوان الواجهة" : "Base URL", await Hub.BaseUrlAsync(), Ar ? "كل الطلبات على هذا العنوان." : "Every request goes to this address.");
                        dt.Rows.Add(Ar ? "المفتاح" : "Key", "whk_…", Ar ? "يُنشأ من «مفاتيح API» ويظهر مرة واحدة." : "Created under «API Keys», shown once.");
                        foreach (var x in Hub.Scopes) dt.Rows.Add(Ar ? "صلاحية" : "Scope", x.Key, Ar ? x.Ar : x.En);
                        foreach (var x in Hub.Events) dt.Rows.Add(Ar ? "حدث" : "Event", x.Key, Ar ? x.Ar : x.En);
                        dt.Rows.Add(Ar ? "سر الـ Webhook" : "Webhook secret", "whsec_…", Ar ? "لتوقيع الرسائل والتحقق منها؛ يظهر عند الإنشاء أو التدوير." : "Signs the messages; shown on creation or rotation.");
                        return dt;
                    };
                    break;
            }
            Start();
        }

        /// <summary>A key or secret that is shown once: copied to the clipboard and shown.</summary>
        private void Once(string title, string value)
        {
            try { Clipboard.SetText(value); } catch { }
            new AddonForm(Ar ? "انسخ القيمة الآن" : "Copy it now", Ar).Text("v", title + (Ar ? " (نُسخ إلى الحافظة)" : " (copied to the clipboard)"), value).Ask();
        }

        /// <summary>
        /// Used for both New and Edit.
        /// </summary>
        private async Task EditHook(Hub.HookRow h)
        {
            var f = new AddonForm("Webhook", Ar).Text("url", Ar ? "الرابط (https)" : "URL (https)", h.Url)
                .Checks("ev", Ar ? "الأحداث" : "Events", Hub.Events.Select(x => new LookupOption { Id = x.Key, Name = Ar ? x.Ar : x.En }), h.Events.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Check("active", Ar ? "نشط" : "Active", h.Active);
            if (!f.Ask()) return;
            // The URL is checked locally first; if it fails, the problem is shown and nothing
            // reaches the service.
            var problem = Hub.UrlProblem(f.S("url"), Ar);
            if (!string.IsNullOrEmpty(problem)) { await Done(problem, false); return; }
            var (ok, secret, err) = await Hub.SaveHookAsync(h.Code, f.S("url"), f.L("ev"), f.B("active"));
            // A secret is shown only when the service returns a non-empty one.
            if (ok && secret.Length > 0) Once(Ar ? "سر التوقيع (يظهر هذه المرة فقط):" : "The signing secret (shown this time only):", secret);
            await Done(ok ? (Ar ? "✅ حُفظ" : "✅ Saved") : err, ok);
        }
    }
}
