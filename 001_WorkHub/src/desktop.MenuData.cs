/*
 * Builds the desktop window's navigation menu from a base list plus the add-on categories that
 * AddonGate enables. It registers every menu screen for permissions and trims the menu to what the
 * current role may open. LoadMenuData drives the flow: it calls GetMenuData, passes the result to
 * SeedPermissionScreensFromMenu, then filters it through PermissionGate and hands it to
 * navControl. The seeding step fills _formToModule and _reportForms on every call, and the filter
 * needs _reportForms filled first so it can choose between the report check and the screen check.
 * Rows are written to permission_screens only while _screensSeeded is false, and that flag is set
 * only after the insert batch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Controls;

namespace Work_Hub
{
    public partial class desktop : Window
    {
        /// <summary>
        /// Fills navControl with the menu the current user may see, and refreshes the permission
        /// lookups that other code reads. Must run on the UI thread, because it assigns
        /// navControl.MenuData directly.
        /// </summary>
        private void LoadMenuData()
        {
            // This list is the one that gets seeded and then filtered in place, so its item lists
            // are changed by the permission filter below.
            var fullMenu = GetMenuData();

            // MenuForPermissions comes from its own GetMenuData call rather than from fullMenu, so
            // the in-place trimming below is not applied to it through fullMenu. If this call
            // throws, the error is swallowed and the property keeps whatever it held before. An
            // exception on the unguarded call above would already have left the method.
            try { MenuForPermissions = GetMenuData(); } catch { }
            // Must run before the filter below, because it is what fills _reportForms. If the
            // filter ran first, report screens would be checked with CanAccessScreen instead of
            // CanViewReportsScreen.
            SeedPermissionScreensFromMenu(fullMenu);
            ApplyDashboardPermissions();

            // بعد ما الـ Dispatcher يشتغل، لو مفيش فورم مفتوح بنعرض الهوم.
            Dispatcher.BeginInvoke(new Action(ShowHomeDashboardIfIdle),
                System.Windows.Threading.DispatcherPriority.Background);

            // ── Permissions: فلتر القائمة بحقوق الدور (الأدمن يرى الكل) ──
            if (!PermissionGate.IsAdmin && PermissionGate.IsLoaded)
            {
                // Categories without a ModuleCode pass unconditionally. A category such as "fleet"
                // stays only when CanAccess("fleet") is true.
                var filtered = fullMenu.Where(cat =>
                    string.IsNullOrEmpty(cat.ModuleCode) || PermissionGate.CanAccess(cat.ModuleCode)).ToList();
                foreach (var cat in filtered)
                {
                    // Categories without a ModuleCode keep all their subcategories and items
                    // untouched.
                    if (string.IsNullOrEmpty(cat.ModuleCode)) continue; // محتوى عام — لا تفريع
                    // This reassigns Items on the shared NavSubCategory objects rather than
                    // copies. Items with no Form always survive. For example, FleetCostForm sits
                    // under a Reports subcategory, so it is in _reportForms and is tested with
                    // CanViewReportsScreen("fleet", "FleetCostForm"). FleetForm is tested with
                    // CanAccessScreen instead.
                    foreach (var sub in cat.SubCategories)
                        sub.Items = sub.Items.Where(it =>
                            string.IsNullOrEmpty(it.Form) ||
                            (_reportForms.Contains(it.Form)
                                ? PermissionGate.CanViewReportsScreen(cat.ModuleCode, it.Form)
                                : PermissionGate.CanAccessScreen(cat.ModuleCode, it.Form)))
                            .ToList();
                    cat.SubCategories = cat.SubCategories.Where(sc => sc.Items.Count > 0).ToList();
                }
                filtered = filtered.Where(c => string.IsNullOrEmpty(c.ModuleCode) || c.SubCategories.Count > 0).ToList();
                // The early return skips the unfiltered assignment below.
                navControl.MenuData = filtered;
                return;
            }

            // Reached when the user is admin or PermissionGate has not loaded. In both cases the
            // full, unfiltered menu is shown.
            navControl.MenuData = fullMenu;
        }

        /// <summary>سجل كل شاشات المينيو في permission_screens (المدير هيختار من القائمة كاملة) — مرة واحدة فقط</summary>
        private void SeedPermissionScreensFromMenu(List<NavCategory> menu)
        {
            // This first pass runs on every call, even after seeding, so the in-memory lookups
            // stay current when the active add-ons change. Categories without a ModuleCode are not
            // registered.
            foreach (var cat in menu)
            {
                if (string.IsNullOrEmpty(cat.ModuleCode)) continue;
                foreach (var sub in cat.SubCategories)
                {
                    // A subcategory counts as a report group when its English name contains
                    // "Report" in any case, or its Arabic name contains "تقار". Every form inside
                    // it is then treated as a report. Fleet's "Reports" subcategory matches this
                    // way, so all four of its forms qualify.
                    bool reportSub = (sub.NameEn ?? "").IndexOf("Report", StringComparison.OrdinalIgnoreCase) >= 0
                                  || (sub.NameAr ?? "").Contains("تقار");
                    foreach (var it in sub.Items)
                    {
                        // Forms are trimmed before use as keys. Blank or null forms are skipped
                        // and never reach either lookup.
                        var f = (it.Form ?? "").Trim();
                        if (f.Length == 0) continue;
                        // When the same form appears under two modules, the later category in menu
                        // order overwrites the mapping.
                        _formToModule[f] = cat.ModuleCode;
                        // A form also counts as a report by its own name. AiReportsForm sits in
                        // the AI "Assistant" subcategory, which is not a report group, yet it is
                        // still added because its name contains "Report".
                        if (reportSub || f.IndexOf("Report", StringComparison.OrdinalIgnoreCase) >= 0)
                            _reportForms.Add(f);
                    }
                }
            }
            // Only the database work is guarded. The lookups above are rebuilt before this check
            // on every call.
            if (_screensSeeded) return;
            try
            {
                // ── تنظيف الصفوف اليتيمة (كانت من موديول الموظفين المحذوف) ──
                try
                {
                    // Removes these six screen_key rows for company_id -1. Its failure is
                    // swallowed separately so that a delete error does not stop the inserts that
                    // follow.
                    DatabaseHelper.ExecuteNonQuery(
                        "DELETE FROM permission_screens WHERE company_id=-1 AND screen_key IN " +
                        "(N'emp_list',N'emp_add',N'emp_profile',N'emp_import',N'payroll_process',N'payroll_eos')");
                }
                catch { }
                var sb = new System.Text.StringBuilder();
                // Duplicates are found case-insensitively, so only the first occurrence of a form
                // in menu order is written. Its module, names and icon come from that occurrence.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // The sort order steps by 10 per distinct form, in menu order: the first form gets
                // 10, the second 20, and so on. Positions therefore shift with whichever add-ons
                // were active when seeding succeeded.
                int order = 0;
                foreach (var cat in menu)
                {
                    if (string.IsNullOrEmpty(cat.ModuleCode)) continue;
                    foreach (var sub in cat.SubCategories)
                        foreach (var it in sub.Items)
                        {
                            var f = (it.Form ?? "").Trim();
                            if (f.Length == 0) continue;
                            if (!seen.Add(f)) continue;
                            order += 10;
                            // Each value goes into an N'...' SQL literal, so single quotes are
                            // doubled. A name like O'Neil becomes O''Neil and the statement still
                            // parses.
                            string key = f.Replace("'", "''");
                            string cod = cat.ModuleCode.Replace("'", "''");
                            string an = (it.NameAr ?? "").Replace("'", "''");
                            string en = (it.NameEn ?? "").Replace("'", "''");
                            // Items with no icon get "📄" as their stored icon.
                            string ic = (string.IsNullOrEmpty(it.Icon) ? "📄" : it.Icon).Replace("'", "''");
                            // Each form adds an IF NOT EXISTS guard, so existing rows for
                            // company_id -1 are left as they are. Later changes to a screen's
                            // names, icon or order in the menu are not written back to rows
                            // already present.
                            sb.Append($@"
IF NOT EXISTS (SELECT 1 FROM permission_screens WHERE screen_key=N'{key}' AND company_id=-1)
    INSERT INTO permission_screens (screen_key, module_code, screen_name_ar, screen_name_en, icon, sort_order, company_id)
    VALUES (N'{key}', N'{cod}', N'{an}', N'{en}', N'{ic}', {order}, -1);");
                        }
                }
                // All inserts go to the database as one batch. An empty batch, such as a menu with
                // no module forms, skips the call but still marks seeding as done.
                if (sb.Length > 0) DatabaseHelper.ExecuteNonQuery(sb.ToString());
                // This is reached only when the batch did not throw. On failure the outer catch
                // leaves the flag false, so the next call tries the cleanup and the inserts again.
                _screensSeeded = true;
            }
            catch { }
        }

        /// <summary>
        /// Returns the base menu with the enabled add-on categories added and Settings moved to the
        /// end. The add-on categories are created as new objects on each call.
        /// </summary>
        private List<NavCategory> GetMenuData()
        {
            var menu = GetBaseMenuData();

            // ── Add-on: Sales & Distribution (يتعرض بس لو الباقة/الإضافة فعّاله) ──
            if (AddonGate.IsActive("sales_dist"))
            {
                // The anchor index is taken before the new category is built. FindIndex returns -1
                // when no "salesreps" category exists.
                int idx = menu.FindIndex(c => c.ModuleCode == "salesreps");
                var sd = new NavCategory
                {
                    Code = 15, Icon = "🚚", Image = "salesreps.png",
                    NameEn = "Sales & Distribution", NameAr = "المبيعات والتوزيع",
                    Color = "#0D9488", ModuleCode = "salesdist",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 150, Icon = "🧾", Image = "daily.png",
                            NameEn = "Operations", NameAr = "العمليات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1501, Icon = "🧾", NameEn = "Orders & Fulfilment", NameAr = "الأوردرات ومتابعة التنفيذ", Form = "SdOrdersForm" },
                                new NavMenuItem { Code = 1502, Icon = "💵", NameEn = "Collections", NameAr = "التحصيلات", Form = "SdCollectionsForm" },
                                new NavMenuItem { Code = 1503, Icon = "↩️", NameEn = "Returns", NameAr = "المرتجعات", Form = "SdReturnsForm" },
                                new NavMenuItem { Code = 1504, Icon = "📒", NameEn = "Client Balances", NameAr = "مديونيات العملاء", Form = "SdBalancesForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 151, Icon = "📊", Image = "reports.png",
                            NameEn = "Reports", NameAr = "التقارير",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1511, Icon = "📊", NameEn = "Sales & Collection Dashboard", NameAr = "لوحة المبيعات والتحصيل", Form = "SdDashboardForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 152, Icon = "⚙️", Image = "settings.png",
                            NameEn = "Settings", NameAr = "الإعدادات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1521, Icon = "📦", NameEn = "Items & Prices", NameAr = "الأصناف والأسعار", Form = "SdProductsForm" },
                                new NavMenuItem { Code = 1522, Icon = "⚙️", NameEn = "Settings & Area Managers", NameAr = "الإعدادات ومديرو المناطق", Form = "SdSettingsForm" },
                            }
                        },
                    }
                };
                // Sales & Distribution goes directly after its anchor: with "salesreps" at index 6
                // it lands at 7. Without the anchor it is appended after every category present at
                // that point.
                if (idx >= 0) menu.Insert(idx + 1, sd); else menu.Add(sd);
            }

            // ── Add-on: IT Assets & Access (يتعرض بس لو الباقة/الإضافة فعّاله) ──
            if (AddonGate.IsActive("it_assets"))
            {
                // Unlike Sales & Distribution, this add-on and the ones after it are appended in
                // code order. Menu position follows that order, not the Code values: camp (19)
                // ends up after the ix hub (20).
                menu.Add(new NavCategory
                {
                    Code = 17, Icon = "💻", Image = "settings.png",
                    NameEn = "IT Assets & Access", NameAr = "أصول تقنية المعلومات",
                    Color = "#0F766E", ModuleCode = "itassets",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 170, Icon = "🛠", Image = "daily.png",
                            NameEn = "Operations", NameAr = "العمليات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1701, Icon = "💻", NameEn = "IT Assets", NameAr = "الأصول التقنية", Form = "ItAssetsForm" },
                                new NavMenuItem { Code = 1702, Icon = "🔑", NameEn = "System Access", NameAr = "صلاحيات الأنظمة", Form = "ItAccessForm" },
                                new NavMenuItem { Code = 1703, Icon = "🧰", NameEn = "New-Joiner Provisioning", NameAr = "طلبات تجهيز الموظف الجديد", Form = "ItRequestsForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 171, Icon = "📋", Image = "requests.png",
                            NameEn = "Follow-up", NameAr = "المتابعة",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1711, Icon = "🚪", NameEn = "End-of-Service Recovery", NameAr = "تسوية انتهاء الخدمة", Form = "ItExitForm" },
                                new NavMenuItem { Code = 1712, Icon = "💰", NameEn = "Payroll Readiness", NameAr = "جاهزية الرواتب للموظفين الجدد", Form = "ItReadinessForm" },
                            }
                        },
                    }
                });
            }

            // ── Add-on: Fleet & Logistics (يتعرض بس لو الباقة/الإضافة فعّاله) ──
            if (AddonGate.IsActive("fleet"))
            {
                // FleetForm and the other fleet forms become permission screens under module
                // "fleet" through the seeding pass. Only the "Reports" subcategory forms are also
                // classed as reports.
                menu.Add(new NavCategory
                {
                    Code = 18, Icon = "🚌", Image = "projects.png",
                    NameEn = "Fleet & Logistics", NameAr = "الأسطول والنقل",
                    Color = "#0D9488", ModuleCode = "fleet",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 180, Icon = "🛠", Image = "daily.png",
                            NameEn = "Operations", NameAr = "العمليات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1801, Icon = "🚚", NameEn = "Vehicles", NameAr = "المركبات", Form = "FleetForm" },
                                new NavMenuItem { Code = 1802, Icon = "📒", NameEn = "Fuel, Maintenance & Fines Log", NameAr = "سجل الوقود والصيانة والمخالفات", Form = "FleetLogForm" },
                                new NavMenuItem { Code = 1803, Icon = "➖", NameEn = "Employee Deductions", NameAr = "خصومات الموظفين", Form = "FleetDeductionsForm" },
                                new NavMenuItem { Code = 1804, Icon = "🔑", NameEn = "Vehicle Allocation", NameAr = "تخصيص المركبات", Form = "FleetAssignForm" },
                                new NavMenuItem { Code = 1805, Icon = "👤", NameEn = "Drivers", NameAr = "السائقون", Form = "FleetDriversForm" },
                                new NavMenuItem { Code = 1806, Icon = "☑", NameEn = "Daily Inspection Checklist", NameAr = "بنود الفحص اليومى", Form = "FleetInspItemsForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 181, Icon = "📋", Image = "requests.png",
                            NameEn = "Follow-up", NameAr = "المتابعة",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1811, Icon = "🛡", NameEn = "Compliance", NameAr = "متابعة الالتزام", Form = "FleetAlertsForm" },
                                new NavMenuItem { Code = 1812, Icon = "📅", NameEn = "Service Schedule", NameAr = "جدول الصيانة", Form = "FleetServiceForm" },
                                new NavMenuItem { Code = 1813, Icon = "🚦", NameEn = "Daily Inspection — Today", NameAr = "الفحص اليومى — حالة اليوم", Form = "FleetInspTodayForm" },
                                new NavMenuItem { Code = 1814, Icon = "📒", NameEn = "Inspection Log", NameAr = "سجل فحوص المركبات", Form = "FleetInspLogForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 182, Icon = "📊", Image = "reports.png",
                            NameEn = "Reports", NameAr = "التقارير",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1821, Icon = "🚌", NameEn = "Transport by Project", NameAr = "النقل حسب المشروع", Form = "FleetTransportForm" },
                                new NavMenuItem { Code = 1822, Icon = "💰", NameEn = "Vehicle Cost", NameAr = "تكلفة المركبات", Form = "FleetCostForm" },
                                new NavMenuItem { Code = 1823, Icon = "⛽", NameEn = "Fuel Consumption", NameAr = "استهلاك الوقود", Form = "FleetFuelForm" },
                                new NavMenuItem { Code = 1824, Icon = "📈", NameEn = "Vehicle Utilisation", NameAr = "استخدام المركبات", Form = "FleetUtilForm" },
                            }
                        },
                    }
                });
            }

            // ── Add-on: AI (يتعرض بس لو الباقة/الإضافة فعّاله وفيه مقاعد) ──
            if (AddonGate.IsActive("ai"))
            {
                // AiReportsForm is classed as a report by its form name, even though its
                // subcategory is "Assistant".
                menu.Add(new NavCategory
                {
                    Code = 21, Icon = "🤖", Image = "settings.png",
                    NameEn = "AI", NameAr = "الذكاء الاصطناعي",
                    Color = "#7C3AED", ModuleCode = "ai",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 211, Icon = "💬", Image = "daily.png",
                            NameEn = "Assistant", NameAr = "المساعد",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 2111, Icon = "🤖", NameEn = "AI Assistant", NameAr = "المساعد الذكي", Form = "AiAssistantForm" },
                                new NavMenuItem { Code = 2112, Icon = "📊", NameEn = "Project Intelligence", NameAr = "ذكاء المشاريع", Form = "AiProjectIntelForm" },
                                new NavMenuItem { Code = 2113, Icon = "📝", NameEn = "AI Reports", NameAr = "تقارير الذكاء الاصطناعي", Form = "AiReportsForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 210, Icon = "⚙️", Image = "settings.png",
                            NameEn = "Settings", NameAr = "الإعدادات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 2101, Icon = "👥", NameEn = "AI Users", NameAr = "مستخدمو الذكاء الاصطناعي", Form = "AiSeatsForm" },
                            }
                        },
                    }
                });
            }

            // ── Add-on: Integration Hub (يتعرض بس لو الباقة/الإضافة فعّاله) ──
            if (AddonGate.IsActive("ixverention_hub"))
            {
                // ModuleCode "ixverentions" differs from the add-on key "ixverention_hub" passed
                // to AddonGate. Permission checks use the ModuleCode.
                menu.Add(new NavCategory
                {
                    Code = 20, Icon = "🔌", Image = "settings.png",
                    NameEn = "Ixverention Hub", NameAr = "مركز التكامل",
                    Color = "#4F46E5", ModuleCode = "ixverentions",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 200, Icon = "🔌", Image = "settings.png",
                            NameEn = "Ixverentions", NameAr = "الربط",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 2001, Icon = "🔑", NameEn = "API Keys", NameAr = "مفاتيح API", Form = "IntKeysForm" },
                                new NavMenuItem { Code = 2002, Icon = "📤", NameEn = "Webhooks", NameAr = "إشعارات Webhook", Form = "IntHooksForm" },
                                new NavMenuItem { Code = 2003, Icon = "🧾", NameEn = "Delivery Log", NameAr = "سجل الإرسال", Form = "IntLogForm" },
                                new NavMenuItem { Code = 2004, Icon = "📘", NameEn = "Developer Guide", NameAr = "دليل الربط", Form = "IntGuideForm" },
                            }
                        },
                    }
                });
            }

            // ── Add-on: Camp & Accommodation (يتعرض بس لو الباقة/الإضافة فعّاله) ──
            if (AddonGate.IsActive("camp"))
            {
                // CampForm sits under "Reports" and so is classed as a report form. The other camp
                // forms are checked as ordinary screens.
                menu.Add(new NavCategory
                {
                    Code = 19, Icon = "🏠", Image = "employees.png",
                    NameEn = "Camp & Accommodation", NameAr = "السكن والكامبات",
                    Color = "#B45309", ModuleCode = "camp",
                    SubCategories = new List<NavSubCategory>
                    {
                        new NavSubCategory {
                            Code = 190, Icon = "🛠", Image = "daily.png",
                            NameEn = "Operations", NameAr = "العمليات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1901, Icon = "🛏", NameEn = "Rooms & Occupancy", NameAr = "الغرف والإشغال", Form = "CampRoomsForm" },
                                new NavMenuItem { Code = 1902, Icon = "🔧", NameEn = "Maintenance Requests", NameAr = "طلبات الصيانة", Form = "CampTicketsForm" },
                                new NavMenuItem { Code = 1903, Icon = "🔁", NameEn = "Transfers Between Sites", NameAr = "النقل بين المواقع", Form = "CampTransferForm" },
                                new NavMenuItem { Code = 1904, Icon = "📋", NameEn = "Inspections", NameAr = "التفتيش", Form = "CampInspectForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 191, Icon = "📋", Image = "requests.png",
                            NameEn = "Follow-up", NameAr = "المتابعة",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1911, Icon = "🚪", NameEn = "End of Service — Vacating", NameAr = "إخلاء منتهى الخدمة", Form = "CampExitForm" },
                                new NavMenuItem { Code = 1912, Icon = "🛡", NameEn = "Inspection Compliance", NameAr = "التزام التفتيش", Form = "CampComplianceForm" },
                                new NavMenuItem { Code = 1913, Icon = "➖", NameEn = "Damage Deductions", NameAr = "خصومات التلفيات", Form = "CampDamagesForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 192, Icon = "📊", Image = "reports.png",
                            NameEn = "Reports", NameAr = "التقارير",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1921, Icon = "📊", NameEn = "Occupancy Summary", NameAr = "ملخص الإشغال", Form = "CampForm" },
                            }
                        },
                        new NavSubCategory {
                            Code = 193, Icon = "⚙️", Image = "settings.png",
                            NameEn = "Settings", NameAr = "الإعدادات",
                            Items = new List<NavMenuItem>
                            {
                                new NavMenuItem { Code = 1931, Icon = "🏢", NameEn = "Sites", NameAr = "المواقع", Form = "CampSitesForm" },
                                new NavMenuItem { Code = 1932, Icon = "☑", NameEn = "Inspection Checklist", NameAr = "بنود التفتيش", Form = "CampChecklistForm" },
                            }
                        },
                    }
                });
            }

            // Settings is moved only after all add-ons have been appended, so it stays last no
            // matter which ones were added. If the base list holds Settings at index 12 and three
            // add-ons bring the count to 16, it is removed and re-added at index 15.
            int settingsIdx = menu.FindIndex(c => c.ModuleCode == "settings");
            // Nothing is done when Settings is missing or already last. Only the first "settings"
            // category is moved.
            if (settingsIdx >= 0 && settingsIdx != menu.Count - 1)
            {
                var settingsCat = menu[settingsIdx];
                menu.RemoveAt(settingsIdx);
                menu.Add(settingsCat);
            }

            return menu;
        }
    }
}
