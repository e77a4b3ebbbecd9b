/*
 * Tests the sync engine's private SQL builders through reflection, and WhisperClient and the
 * Hikvision ISAPI connection against an HttpListener on the loopback address. Also covers plan
 * limits, declaration RTF, the project budget summary and SQL date literals under a Hijri culture.
 * Listen picks a free port and Answer serves one request on it. Each HTTP test starts Answer
 * before the client call and awaits it afterwards to read what was sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Xunit;

namespace WorkHub.Tests;

// The sync engine's SQL (push to the company server, pull into the local table), the public
// calls of the whisper client against a listener on this machine, and the plan limits.
public class ServicesTests
{
    /// <summary>
    /// Looks the member up on SyncEngine by name among non-public static and instance methods; pass
    /// null as the target for static ones. Reflection wraps any exception the method throws in
    /// TargetInvocationException.
    /// </summary>
    private static object Call(object target, string name, params object[] args) =>
        typeof(SyncEngine).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(target, args);

    private static SyncEngine.SyncTableDef Def(string table) =>
        ((List<SyncEngine.SyncTableDef>)Call(null, "GetSyncTables")).Single(d => d.TableName == table);

    [Fact]
    public void PushUpsertKeysOnCompanyAndLogicalKeyAndNormalizesDates()
    {
        // The quote in O'Brien is doubled and the serial 43527 becomes an ISO date. Id is left out
        // of the columns, company_code 7 leads them, and the conflict key is company_code with
        // emp_code, so every other column is overwritten on update.
        var sql = (string)Call(new SyncEngine(), "BuildUpsertSql", 7, "employees", 0,
            "{\"emp_code\":\"E1\",\"full_name_en\":\"O'Brien\",\"hire_date\":43527,\"Id\":5}");
        Assert.Equal("INSERT INTO employees (company_code, emp_code, full_name_en, hire_date, modified_at, is_deleted, modified_by_device) " +
                     "VALUES ('7', 'E1', 'O''Brien', '2019-03-03', NOW(), false, '') ON CONFLICT (company_code, emp_code) DO UPDATE SET " +
                     "full_name_en = EXCLUDED.full_name_en, hire_date = EXCLUDED.hire_date, modified_at = EXCLUDED.modified_at, " +
                     "is_deleted = EXCLUDED.is_deleted, modified_by_device = EXCLUDED.modified_by_device", sql);

        // without its logical key a change builds no statement
        Assert.Null(Call(new SyncEngine(), "BuildUpsertSql", 7, "employees", 0, "{\"full_name_en\":\"x\"}"));
    }

    [Fact]
    public void PulledRowUpdatesOrInsertsTheLocalRowAndServerDeletesRemoveIt()
    {
        var def = Def("departments");   // company_code, code, aname, ename, parent_dept_code, dept_phone, dept_email, is_deleted, ...
        // Pulled rows are keyed by position (f1 for the first server column), so every position
        // gets an empty value before the few the test needs are set: f2 is the code, f3 and f4 the
        // names, f8 is_deleted.
        var row = Enumerable.Range(1, def.ServerColumns.Length).ToDictionary(i => "f" + i, i => "");
        row["f2"] = "D1"; row["f3"] = "المبيعات"; row["f4"] = "Sales"; row["f8"] = "false";
        // Only columns present locally appear in the statement; others such as parent_dept_code
        // are dropped, and names are compared ignoring case.
        var local = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Id", "code", "aname", "ename" };

        var (sql, p) = ((string, Dictionary<string, object>))Call(null, "LocalUpsertSql", def, row, local);
        Assert.Equal("IF NOT EXISTS (SELECT 1 FROM [departments] WHERE [code] = @p0) INSERT INTO [departments] ([code], [aname], [ename]) " +
                     "VALUES (@p0, @p1, @p2) ELSE UPDATE [departments] SET [aname] = @p1, [ename] = @p2 WHERE [code] = @p0", sql);
        Assert.Equal(new object[] { "D1", "المبيعات", "Sales" }, p.Values.ToArray());

        // With is_deleted true, the pulled row becomes a delete by its key instead of an upsert.
        row["f8"] = "true";
        Assert.Equal("DELETE FROM [departments] WHERE [code] = @p0",
            (((string, Dictionary<string, object>))Call(null, "LocalUpsertSql", def, row, local)).Item1);

        // Without the key column locally there is nothing to match on, and the test expects an
        // InvalidOperationException inside the reflection wrapper.
        local.Remove("code");
        var ex = Assert.Throws<TargetInvocationException>(() => Call(null, "LocalUpsertSql", def, row, local));
        Assert.IsType<InvalidOperationException>(ex.InnerException);
    }

    private static (HttpListener Listener, string Url) Listen()
    {
        // Binding port 0 makes the OS choose a free port; the probe is stopped so HttpListener can
        // take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var l = new HttpListener();
        l.Prefixes.Add($"http://127.0.0.1:{port}/");
        l.Start();
        return (l, $"http://127.0.0.1:{port}");
    }

    private static async Task<(string Path, string Body)> Answer(HttpListener l, int status, string json)
    {
        // Serves exactly one request: reads its body, answers with the given status and JSON, and
        // returns the path and body so the test can check what the client sent.
        var ctx = await l.GetContextAsync();
        string body;
        using (var r = new StreamReader(ctx.Request.InputStream)) body = await r.ReadToEndAsync();
        ctx.Response.StatusCode = status;
        var bytes = Encoding.UTF8.GetBytes(json);
        await ctx.Response.OutputStream.WriteAsync(bytes);
        ctx.Response.Close();
        return (ctx.Request.Url!.AbsolutePath, body);
    }

    [Fact]
    public async Task PublicPostSendsThePayloadAndReadsTheAnswer()
    {
        var (l, url) = Listen();
        using var _ = l;
        // Started before the call so the listener is already waiting when the client posts;
        // awaited afterwards to read the request.
        var server = Answer(l, 200, "{\"ok\":true,\"plans\":[{\"code\":\"Basic\",\"price\":99}]}");
        var r = await WhisperClient.PostPublicAsync(url, "terms", new Dictionary<string, object> { ["app"] = "workhub", ["product"] = "hr" });
        var (path, body) = await server;
        Assert.Equal("/whisper/v1/terms", path);
        Assert.Equal("{\"app\":\"workhub\",\"product\":\"hr\"}", body);
        Assert.True(r.Ok);
        Assert.Equal(99, r.Data.GetProperty("plans")[0].GetProperty("price").GetInt32());
    }

    [Fact]
    public async Task PublicPostReportsARefusalAndAMissingService()
    {
        var (l, url) = Listen();
        using var _ = l;
        // HTTP 200 with ok false is reported as a refusal carrying the server's code and error.
        // The 404 with an empty body below yields code http_404 and a non-empty error.
        var server = Answer(l, 200, "{\"ok\":false,\"code\":\"invalid_discount\",\"error\":\"bad code\"}");
        var r = await WhisperClient.PostPublicAsync(url, "terms", new { discount = "X" });
        await server;
        Assert.False(r.Ok);
        Assert.Equal(("invalid_discount", "bad code"), (r.Code, r.Error));

        server = Answer(l, 404, "");
        r = await WhisperClient.PostPublicAsync(url, "register", new { });
        await server;
        Assert.False(r.Ok);
        Assert.Equal("http_404", r.Code);
        Assert.False(string.IsNullOrEmpty(r.Error));
    }

    [Fact]
    public void HikvisionConnectedOverIsapiOnlyReportsConnected()
    {
        var (l, url) = Listen();
        using var _ = l;
        // Answers every request until the listener is disposed, so the test does not depend on how
        // many requests Connect makes.
        Task.Run(async () => { while (l.IsListening) await Answer(l, 200, "<DeviceInfo/>"); });
        var device = new Work_Hub.Services.Devices.HikvisionDevice();   // no HCNetSDK here: ISAPI HTTP only
        Assert.True(device.Connect("127.0.0.1", new Uri(url).Port, "admin", "pw"));
        Assert.True(device.IsConnected);
    }

    [Fact]
    public void PlanLimitsFollowThePlanNameAndUnknownPlansGetFree()
    {
        // CORPORATE in capitals still parses. The name gold is not a plan name and gets the pair
        // the test name calls the Free limits.
        Assert.Equal((35, 2048L), SubscriptionHelper.GetLimits(SubscriptionHelper.ParsePlan("Basic")));
        Assert.Equal((1000, 102400L), SubscriptionHelper.GetLimits(SubscriptionHelper.ParsePlan("CORPORATE")));
        Assert.Equal((4, 100L), SubscriptionHelper.GetLimits(SubscriptionHelper.ParsePlan("gold")));
    }

    [Fact]
    public void DeclarationRtfKeepsItsGroupBraces()
    {
        // The output must be a single RTF group, from the opening rtf1 to the brace after the last
        // par, with no __LP__ marker left in it.
        var rtf = DeclarationHelper.ToRtf("Employee Name: Ali", false, 12, "#000000");
        Assert.StartsWith("{\\rtf1", rtf);
        Assert.EndsWith("\\par}", rtf);
        Assert.DoesNotContain("__LP__", rtf);
    }

    [Fact]
    public void ProjectBudgetCountsAMovedOutSlotOnce()
    {
        // The assignment ends mid-March, inside the period. The summary budget must still be one
        // headcount's 1000, not counted again for the freed slot.
        var s = new BudgetCompareReport.Source { From = new DateTime(2025, 3, 1), To = new DateTime(2025, 3, 31) };
        s.Plans.Add(new BudgetCompareReport.Plan { Code = "P1", Project = "PRJ", Headcount = 1, Sal = 1000m });
        s.Assigns.Add(new BudgetCompareReport.Assign { Plan = "P1", Emp = "E1", Start = new DateTime(2024, 1, 1), End = new DateTime(2025, 3, 15) });
        var sum = BudgetCompareReport.Sheets(s, BudgetCompareReport.Lines(s, "", false), "", false).Single(x => x.Name == "Project Summary");
        Assert.Equal(1000m, sum.Rows.Single()["budget"]);
    }

    [Fact]
    public void SqlDateLiteralsStayGregorianUnderAHijriCulture()
    {
        var was = System.Globalization.CultureInfo.CurrentCulture;
        // ar-SA uses a Hijri calendar by default, so culture-dependent formatting would print a
        // Hijri year. The culture is restored in finally so later tests on this thread keep
        // theirs.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ar-SA");
        try
        {
            Assert.Equal("'2025-03-01'", FleetSchema.DS(new DateTime(2025, 3, 1)));
            Assert.Equal("'2025-03-01'", ItAssetsSchema.DS(new DateTime(2025, 3, 1)));
            Assert.Equal("'2025-03-01'", ProSchema.DateSql(new DateTime(2025, 3, 1)));
            Assert.Equal("'2025-03-01 08:30:00'", Call(new SyncEngine(), "PgLiteral", new DateTime(2025, 3, 1, 8, 30, 0)));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = was; }
    }
}
