/*
 * Builds a nested payload of job fields and candidate profile fields, runs the "workhub.cv_match"
 * AI workflow with it, and maps the JSON reply into a JobMatchResult. Any failure returns null
 * instead of throwing for the cases handled here, and the reason is put in the shared static
 * LastError. LastError is cleared at the start of each call, so reading it right after a null
 * result explains that call. CVProfile carries the input side and JobMatchResult the output side.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Work_Hub.Services;

/// <summary>
/// Asks the AI workflow "workhub.cv_match" to score one candidate against one job opening, and
/// returns a tidy result.
///
/// The workflow does the thinking; this class only ferries fields in and out.
/// </summary>
public static class CVJobMatcher
{
    /// <summary>Why the last MatchAsync call returned null.</summary>
    public static string LastError = "";

    /// <summary>
    /// candidate is dereferenced before any try block, so a null candidate throws; null job strings
    /// are sent as empty strings instead.
    /// </summary>
    public static async Task<JobMatchResult?> MatchAsync(string jobTitle, string jobDescription,
        string requiredSkills, int minExperienceYears, CVProfile candidate)
    {
        LastError = "";
        // named fields (not Item1/Item2) so the payload reads as job.title / candidate.skills
        var args = new
        {
            job = new
            {
                title = jobTitle ?? "",
                description = jobDescription ?? "",
                requiredSkills = requiredSkills ?? "",
                minExperienceYears
            },
            candidate = new
            {
                name = candidate.Name,
                currentTitle = candidate.CurrentTitle,
                currentEmployer = candidate.CurrentEmployer,
                experienceYears = candidate.ExperienceYears,
                qualification = candidate.Qualification,
                faculty = candidate.Faculty,
                skills = candidate.Skills,
                certificates = candidate.Certificates,
                experienceSummary = candidate.ExperienceSummary,
                objective = candidate.Objective
            }
        };

        // When the workflow reports Ok false, its Message becomes LastError and no parsing is
        // attempted.
        var res = await WorkHubAi.RunAsync("workhub.cv_match", args);
        if (!res.Ok)
        {
            LastError = res.Message;
            return null;
        }

        try
        {
            // Malformed text throws JsonException, which is caught below; a reply of literal JSON
            // null yields a null node and its own error.
            var json = JsonNode.Parse(res.Text);
            if (json == null) { LastError = "رد غير صالح من خدمة الذكاء الاصطناعي"; return null; }

            var strengths = new List<string>();
            // A missing "strengths" key gives an empty list. Null or empty entries are dropped,
            // and every other entry is kept as its ToString text.
            foreach (var n in json["strengths"]?.AsArray() ?? new JsonArray())
                if (!string.IsNullOrEmpty(n?.ToString())) strengths.Add(n!.ToString());

            var gaps = new List<string>();
            foreach (var n in json["gaps"]?.AsArray() ?? new JsonArray())
                if (!string.IsNullOrEmpty(n?.ToString())) gaps.Add(n!.ToString());

            // Score is read as text, so both 85 and "85" parse. Out-of-range values are clamped,
            // so 130 becomes 100 and -5 becomes 0. A non-integer such as 87.5 fails TryParse and
            // gives 0.
            return new JobMatchResult
            {
                Score = int.TryParse(json["score"]?.ToString(), out var s) ? Math.Clamp(s, 0, 100) : 0,
                Strengths = strengths,
                Gaps = gaps,
                Recommendation = json["recommendation"]?.ToString() ?? ""
            };
        }
        catch (System.Text.Json.JsonException ex)
        {
            LastError = "رد غير صالح من خدمة الذكاء الاصطناعي: " + ex.Message;
            return null;
        }
    }
}

/// <summary>
/// Candidate fields copied into the match payload; CandidateCode is the one property not sent.
/// </summary>
public class CVProfile
{
    public string CandidateCode { get; set; } = "";
    public string Name { get; set; } = "";
    public string CurrentTitle { get; set; } = "";
    public string CurrentEmployer { get; set; } = "";
    public int ExperienceYears { get; set; }
    public string Qualification { get; set; } = "";
    public string Faculty { get; set; } = "";
    public string Skills { get; set; } = "";
    public string Certificates { get; set; } = "";
    public string ExperienceSummary { get; set; } = "";
    public string Objective { get; set; } = "";
}

/// <summary>
/// Defaults are empty lists and an empty string, so a parsed reply missing any key still yields a
/// usable object.
/// </summary>
public class JobMatchResult
{
    public int Score { get; set; }                 // 0–100
    public List<string> Strengths { get; set; } = new();
    public List<string> Gaps { get; set; } = new();
    public string Recommendation { get; set; } = "";
}
