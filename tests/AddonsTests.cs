/*
 * Exercises the employee-voice and integration-hub services without a database. The CSV test
 * builds per-question results by hand and checks the exported lines one by one. The save test
 * expects each bad survey to be refused with an empty code and a message. The sentiment test hands
 * VoiceSentimentCore a lambda that records every SQL text and returns fixed rows, then checks the
 * counts, average, themes and attention list it builds from them.
 */
using Work_Hub.Services;
using Xunit;
using Voice = Work_Hub.Services.EmployeeVoiceService;

namespace WorkHub.Tests;

// Employee voice: a survey's results as the Results page exports them, the rules a survey is saved under,
// and the sentiment insight over the analysed answers. (Fleet cost/utilisation and camp occupancy are
// worked out inside SQL Server queries in FleetSchema/CampSchema and can't run here.)
public class EmployeeVoiceTests
{
    [Fact]
    public void ResultsCsvCarriesEachQuestionsBreakdownAndTheDepartments()
    {
        var s = new Voice.Survey { TitleAr = "رضا الموظفين", TitleEn = "Staff satisfaction" };
        // Stars is indexed by star value, so two 4-star answers and one 5-star give 4×2 + 5 = 13
        // over 3 answers; the export shows this average as "4.33".
        var rating = new Voice.QResult { Q = new Voice.Question { TextEn = "Pay", Type = "Rating" }, Answered = 3, Avg = 13 / 3.0 };
        rating.Stars[4] = 2; rating.Stars[5] = 1;
        var choice = new Voice.QResult { Q = new Voice.Question { TextEn = "Shift", Type = "Choice", Options = "Day|Night" }, Answered = 2 };
        choice.Counts.Add(("Day", 2)); choice.Counts.Add(("Night", 0));
        var text = new Voice.QResult { Q = new Voice.Question { TextEn = "Other", Type = "Text" }, Answered = 1 };
        text.Texts.Add("More \"shade\" please");
        var res = new List<Voice.QResult> { rating, choice, text };
        var depts = new List<Voice.DeptRow> { new() { Dept = "Site A", Responses = 6, Avg = 4.5 } };

        // The test checks only the title, the three question rows and the first department row
        // (index 7), so the lines between them are not pinned here.
        var lines = Voice.ResultsCsv(s, res, depts, false).Split(Environment.NewLine);

        Assert.Equal("\"Staff satisfaction\"", lines[0]);
        // A rating row carries the type label, the answered count, the average to two decimals,
        // and every star count from 1 to 5 joined by " · ", zeros included.
        Assert.Equal("\"Pay\",\"Rating 1–5\",\"3\",\"4.33\",\"1★=0 · 2★=0 · 3★=0 · 4★=2 · 5★=1\"", lines[2]);
        Assert.Equal("\"Shift\",\"Multiple choice\",\"2\",\"\",\"Day=2 · Night=0\"", lines[3]);
        // The free-text answer's quotes are doubled inside the quoted field, as CSV requires.
        Assert.Equal("\"Other\",\"Free text\",\"1\",\"\",\"More \"\"shade\"\" please\"", lines[4]);
        Assert.Equal("\"Site A\",\"6\",\"4.50\"", lines[7]);
        // The last argument switches the export to Arabic, so the Arabic title leads the file
        // instead of the English one.
        Assert.StartsWith("\"رضا الموظفين\"", Voice.ResultsCsv(s, res, depts, true));
    }

    [Fact]
    public async Task SurveyIsRefusedBeforeItReachesTheServer()
    {
        var q = new Voice.Question { TextEn = "Pay", Type = "Rating" };
        // Every call must fail with an empty code, so each message below is a refusal raised
        // before any save.
        async Task<string> Save(Voice.Survey sv, params Voice.Question[] qs)
        {
            var (ok, code, msg) = await Voice.SaveSurveyAsync(sv, qs.ToList(), false);
            Assert.False(ok);
            Assert.Equal("", code);
            return msg;
        }

        // Each case breaks one more rule than the one before it: missing title, no questions, a
        // question without text, then a choice question with "Day| ", whose blank second option
        // leaves only one usable option.
        Assert.Equal("Enter the survey title", await Save(new Voice.Survey(), q));
        Assert.Equal("Add at least one question", await Save(new Voice.Survey { TitleEn = "T" }));
        Assert.Equal("A question has no text", await Save(new Voice.Survey { TitleEn = "T" }, q, new Voice.Question()));
        Assert.StartsWith("A multiple-choice question needs at least two options",
            await Save(new Voice.Survey { TitleEn = "T" }, new Voice.Question { TextEn = "Shift", Type = "Choice", Options = "Day| " }));
        // A survey that already has a code and 4 responses is refused even though its title and
        // question are valid.
        Assert.Equal("A survey that has responses cannot be edited", await Save(new Voice.Survey { Code = "SV1", TitleEn = "T", Responses = 4 }, q));
    }

    [Fact]
    public async Task SurveyInsightCountsSentimentsAndGroupsThemes()
    {
        // Builds a row under the keys f1 to f5. The test's expected counts show f1 is read as the
        // sentiment, f2 gives the High count, f3 holds "|"-separated themes, f4 the score and f5
        // the summary.
        static Dictionary<string, string> R(string s, string u, string themes, string score, string summary) =>
            new() { ["f1"] = s, ["f2"] = u, ["f3"] = themes, ["f4"] = score, ["f5"] = summary };
        var rows = new List<Dictionary<string, string>>
        {
            R("negative", "high", "Housing|Pay", "-0.8", "Salary late"),
            R("positive", "low", "housing", "0.6", "Good rooms"),
            R("neutral", "medium", "", "0", ""),
            R("negative", "low", "Pay", "-0.4", "Low pay"),
        };
        var asked = new List<string>();
        // The lambda returns no rows for any SQL that mentions ev_ai_overall and the four rows for
        // every other query; asked keeps the SQL texts in call order.
        var core = new VoiceSentimentCore(
            (sql, n) => { asked.Add(sql); return Task.FromResult(sql.Contains("ev_ai_overall") ? new List<Dictionary<string, string>>() : rows); },
            _ => Task.FromResult(true), (m, i) => Task.FromResult((false, "", "")), "7", false, "tester");

        var ins = await core.InsightAsync("survey:SV1");

        // Average score: (-0.8 + 0.6 + 0 - 0.4) / 4 = -0.15. Themes are grouped without regard to
        // case, so "Housing" and "housing" count as one theme of 2, and each tuple's last number
        // is how many of that theme's rows are negative.
        Assert.Equal((4, 1, 1, 2, 1), (ins.Total, ins.Positive, ins.Neutral, ins.Negative, ins.High));
        Assert.Equal(-0.15m, ins.AvgScore);
        Assert.Equal(new[] { ("Housing", 2, 1), ("Pay", 2, 2) }, ins.Themes);
        Assert.Equal(new[] { "Salary late", "Low pay" }, ins.Attention.Select(a => a.summary));
        // The first query is filtered on the code that follows "survey:" in the key given to
        // InsightAsync.
        Assert.Contains("a.survey_code = 'SV1'", asked[0]);
    }
}

// Integration hub: a webhook only goes to an outside https address.
public class IntegrationHubTests
{
    [Fact]
    public void WebhookUrlMustBeOutsideHttps()
    {
        // A null result means the address is accepted; any other result is the message to show.
        Assert.Null(IntegrationHubService.UrlProblem("https://hooks.example.com/workhub", false));
        Assert.Equal("The URL must start with https://", IntegrationHubService.UrlProblem("http://hooks.example.com/workhub", false));
        Assert.Equal("The URL must start with https://", IntegrationHubService.UrlProblem("hooks.example.com", false));
        // Using https is not enough: a localhost host is still refused.
        Assert.Equal("Local addresses are not allowed", IntegrationHubService.UrlProblem("https://localhost:8443/x", false));
    }
}
