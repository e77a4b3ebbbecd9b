using System.Globalization;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// AI seats. The «AI» add-on grants the service; the seats decide who may use it.
    /// Seats are read from the server, never from a local table.
    /// </summary>
    public static class AiSeat
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Monthly price per user.</summary>
        public const int PricePerUserMonth = 1200;

        /// <summary>
        /// Both flags stay false until LoadAsync finishes, so Has is false before the first load.
        /// </summary>
        private static bool _loaded, _mine;

        /// <summary>May THIS employee use AI category 2 — add-on active AND an assigned seat?</summary>
        public static bool Has => AddonGate.IsActive("ai") && _loaded && _mine;

        private static string Co => App.CompanyId.ToString(Inv);
        private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
        private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;

        /// <summary>Read this user's seat from the server.</summary>
        public static async Task LoadAsync()
        {
            _loaded = false; _mine = false;
            // With the add-on off, nothing is queried: the state counts as loaded, and as having
            // no seat.
            if (!AddonGate.IsActive("ai")) { _loaded = true; return; }
            try
            {
                var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(
                    $"SELECT COUNT(*)::text FROM ai_seats WHERE company_code = {Q(Co)} AND user_code = {Q(App.UserCode.ToString(Inv))}", 1);
                // The count arrives as text. Any value other than "0" means a seat. A failed query
                // or an exception means no seat.
                _mine = ok && rows?.Count > 0 && rows[0].TryGetValue("f1", out var v) && v?.Trim() != "0";
            }
            catch { _mine = false; }
            _loaded = true;
        }

        private static int _limit = -1;

        /// <summary>Seats purchased: the users of the company's live «ai» add-on tier on the master server
        /// (0 = none live, -1 = could not be read).</summary>
        public static async Task<int> LimitAsync()
        {
            // The highest max_users among Active or Trial tiers that have not ended. With no such
            // row, COALESCE yields 0.
            var (ok, rows, _) = await MasterDb.QueryAsync(
                "SELECT COALESCE(MAX(c.max_users), 0)::text FROM company_addons a LEFT JOIN addon_catalog c ON c.addon_key = a.addon_key AND c.tier_no = a.tier_no " +
                $"WHERE a.company_code = {App.CompanyId} AND a.addon_key = 'ai' AND a.status IN ('Active','Trial') AND a.end_date >= CURRENT_DATE", 1);
            // -1 when the query fails or the value does not parse. Assignment refuses on -1.
            _limit = ok && rows?.Count > 0 && int.TryParse(rows[0].GetValueOrDefault("f1"), NumberStyles.Integer, Inv, out var n) ? n : -1;
            return _limit;
        }

        /// <summary>Give a user a seat, while the purchased seats are not all taken.</summary>
        public static async Task<(bool Ok, string Error)> AssignAsync(UserRow u, bool ar)
        {
            // The limit is re-read on every assignment instead of using the cached value.
            int limit = await LimitAsync();
            if (limit < 0) return (false, ar ? "تعذّر قراءة عدد المقاعد المشتراة — حاول لاحقاً." : "Could not read the purchased seats — try again later.");
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync($"SELECT COUNT(*)::text FROM ai_seats WHERE company_code = {Q(Co)}", 1);
            if (!ok) return (false, err);
            // A count that does not parse is taken as 0 seats used.
            int used = int.TryParse(rows?.Count > 0 ? rows[0].GetValueOrDefault("f1") : "", NumberStyles.Integer, Inv, out var c) ? c : 0;
            // A limit of 0 refuses every assignment.
            if (used >= limit)
                return (false, ar ? $"كل المقاعد المشتراة ({limit}) مستخدمة. اسحب مقعداً أو اشترِ مقاعد أكثر من «بيانات الشركة» ← الإضافات."
                                  : $"All purchased seats ({limit}) are assigned. Remove a seat or buy more from «Company Profile» ← Add-ons.");
            // NOT EXISTS turns a repeat assignment of the same user into a no-op instead of a
            // duplicate row.
            var (done, e) = await ServerSyncHelper.ExecuteOnServerAsync(
                $"INSERT INTO ai_seats (company_code, user_code, assigned_at, assigned_by) SELECT {Q(Co)}, {Q(u.Code)}, NOW(), {Q(Who)} " +
                $"WHERE NOT EXISTS (SELECT 1 FROM ai_seats WHERE company_code = {Q(Co)} AND user_code = {Q(u.Code)})", "", "", "");
            // Updates the current user's flag directly, without a reload.
            if (done && u.Code == App.UserCode.ToString(Inv)) _mine = true;
            return (done, e);
        }

        public sealed class UserRow
        {
            public string Code = "", Name = "", AssignedAt = "", AssignedBy = "";
            public bool Seat;
        }

        /// <summary>Every employee of the company, with the seat state — read from the SERVER.</summary>
        public static async Task<(bool Ok, List<UserRow> Rows, string Error)> UsersAsync()
        {
            // is_deleted is compared as text so numeric and boolean columns both work. Seated
            // users sort first (column 3 descending), then by name.
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT p.code::text, COALESCE(p.name,''),
                    CASE WHEN s.user_code IS NULL THEN '0' ELSE '1' END, COALESCE(to_char(s.assigned_at,'YYYY-MM-DD'),''), COALESCE(s.assigned_by,'')
                FROM pass p LEFT JOIN ai_seats s ON s.company_code = {Q(Co)} AND s.user_code = p.code::text
                WHERE p.company_code::text = {Q(Co)} AND COALESCE(p.is_deleted::text,'false') NOT IN ('1','true','t')
                ORDER BY 3 DESC, 2", 5);
            var list = new List<UserRow>();
            if (ok && rows != null)
                foreach (var r in rows)
                    list.Add(new UserRow
                    {
                        Code = (r.GetValueOrDefault("f1") ?? "").Trim(), Name = (r.GetValueOrDefault("f2") ?? "").Trim(),
                        Seat = (r.GetValueOrDefault("f3") ?? "") == "1",
                        AssignedAt = (r.GetValueOrDefault("f4") ?? "").Trim(), AssignedBy = (r.GetValueOrDefault("f5") ?? "").Trim()
                    });
            return (ok, list, err);
        }

        /// <summary>Take a user's seat away.</summary>
        public static async Task<(bool Ok, string Error)> RemoveAsync(UserRow u)
        {
            var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                $"DELETE FROM ai_seats WHERE company_code = {Q(Co)} AND user_code = {Q(u.Code)}", "", "", "");
            // The current user loses access immediately, without a reload.
            if (ok && u.Code == App.UserCode.ToString(Inv)) _mine = false;
            return (ok, err);
        }

        /// <summary>The message when an employee lacks the seat — opening the add-on is the admin's place, so it is named.</summary>
        public static string NoSeatText(bool ar)
        {
            // The wording depends on whether the add-on itself is active.
            if (AddonGate.IsActive("ai"))
                return ar
                    ? "ليس لك مقعد فى الذكاء الاصطناعى. يمنحه مدير النظام من «الذكاء الاصطناعى» ← «مستخدمو الذكاء الاصطناعى»."
                    : "You do not have an AI seat. An administrator can assign one from «AI» ← «AI users».";
            return ar
                ? "إضافة «الذكاء الاصطناعى» غير مفعّلة لشركتك. يمكن الاشتراك من «بيانات الشركة» ← الإضافات."
                : "The «AI» add-on is not active for your company. Subscribe from «Company Profile» ← Add-ons.";
        }
    }
}
