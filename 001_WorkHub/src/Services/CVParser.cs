/*
 * Turns a CV file into structured candidate fields. It picks a text extractor by file extension,
 * sends the text to the "workhub.cv_parse" AI workflow, and maps the JSON reply onto
 * CVParseResult. PDF pages go through PdfPig, Word files through Open XML, and RTF through regex
 * stripping of control words. ParseAsync reports problems in RawError rather than throwing.
 * ParsedByAI and RawText are set only after the AI call succeeds and its reply has been mapped.
 */
using DocumentFormat.OpenXml.Packaging;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// Every value is kept as the returned text, including ExperienceYears and ExpectedSalary. An empty
/// RawError means no step reported a problem.
/// </summary>
public class CVParseResult
{
    public string FullNameAr { get; set; } = "";
    public string FullNameEn { get; set; } = "";
    public string BirthDate { get; set; } = "";
    public string Gender { get; set; } = "";
    public string Nationality { get; set; } = "";
    public string NationalId { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Email { get; set; } = "";
    public string Address { get; set; } = "";
    public string GradYear { get; set; } = "";
    public string Faculty { get; set; } = "";
    public string Qualification { get; set; } = "";
    public string CurrentEmployer { get; set; } = "";
    public string CurrentTitle { get; set; } = "";
    public string ExperienceYears { get; set; } = "";
    public string ExpectedSalary { get; set; } = "";
    public string Skills { get; set; } = "";
    public string Certificates { get; set; } = "";
    public string Experience { get; set; } = "";
    public string Objective { get; set; } = "";
    public string RawText { get; set; } = "";
    public string RawError { get; set; } = "";
    public bool ParsedByAI { get; set; }
}

public static class CVParser
{
    /// <summary>
    /// ParsedByAI is set after ParseJson even when ParseJson recorded a JSON error in RawError, so
    /// callers should check RawError as well as ParsedByAI.
    /// </summary>
    public static async Task<CVParseResult> ParseAsync(string filePath)
    {
        var result = new CVParseResult();
        try
        {
            // An unsupported extension yields an empty string and therefore the "Could not extract
            // text" error, without calling the workflow.
            string text = ExtractText(filePath);
            if (string.IsNullOrWhiteSpace(text))
            {
                result.RawError = "Could not extract text from file";
                return result;
            }

            // Only the first 6000 characters are sent; a 9000-character CV loses its last 3000
            // characters from the AI input. RawText still keeps the full extracted text.
            var ai = await WorkHubAi.RunTextAsync("workhub.cv_parse", text.Length > 6000 ? text.Substring(0, 6000) : text);
            if (!ai.Ok) { result.RawError = ai.Message; return result; }
            string json = ai.Text;
            result = ParseJson(json);
            result.ParsedByAI = true;
            result.RawText = text;
        }
        catch (Exception ex)
        {
            // Catches exceptions from PdfPig, the RTF file read and the workflow call.
            result.RawError = ex.Message;
        }
        return result;
    }

    private static string ExtractText(string filePath)
    {
        // Lower-casing makes the match case-insensitive, so "CV.PDF" is handled like "cv.pdf".
        string ext = Path.GetExtension(filePath).ToLower();
        return ext switch
        {
            ".pdf" => ExtractFromPdf(filePath),
            ".docx" => ExtractFromDocx(filePath),
            ".doc" => ExtractFromDocx(filePath),
            ".rtf" => ExtractFromRtf(filePath),
            _ => ""
        };
    }

    private static string ExtractFromPdf(string path)
    {
        var sb = new StringBuilder();
        // Each page's text is followed by a newline, so page boundaries stay visible in the text.
        using var pdf = PdfDocument.Open(path);
        foreach (Page page in pdf.GetPages())
            sb.AppendLine(page.Text);
        return sb.ToString();
    }

    private static string ExtractFromDocx(string path)
    {
        try
        {
            using var doc = WordprocessingDocument.Open(path, false);
            // InnerText concatenates the body's text without separators, so paragraphs are not
            // split by newlines. Any exception while opening or reading yields an empty string.
            return doc.MainDocumentPart?.Document?.Body?.InnerText ?? "";
        }
        catch
        {
            return "";
        }
    }

    private static string ExtractFromRtf(string path)
    {
        string raw = File.ReadAllText(path, Encoding.Default);
        // Removes lowercase control words with their digits and one trailing space, then removes
        // braces. For example, "{\b Bold}" becomes "{ Bold}" and then " Bold".
        string clean = Regex.Replace(raw, @"\\[a-z]+\d*\s?", " ");
        clean = Regex.Replace(clean, @"[{}]", "");
        return clean;
    }

    private static CVParseResult ParseJson(string json)
    {
        var result = new CVParseResult();
        try
        {
            // Clean JSON
            json = json.Replace("```json", "").Replace("```", "").Trim();

            var node = JsonNode.Parse(json);
            if (node == null) return result;

            // Each missing key leaves its field as an empty string.
            result.FullNameAr = node["full_name_ar"]?.ToString() ?? "";
            result.FullNameEn = node["full_name_en"]?.ToString() ?? "";
            result.Gender = node["gender"]?.ToString() ?? "";
            result.Nationality = node["nationality"]?.ToString() ?? "";
            result.NationalId = node["national_id"]?.ToString() ?? "";
            result.BirthDate = node["birth_date"]?.ToString() ?? "";
            result.Phone = node["phone"]?.ToString() ?? "";
            result.Mobile = node["mobile"]?.ToString() ?? "";
            result.Email = node["email"]?.ToString() ?? "";
            result.Address = node["address"]?.ToString() ?? "";
            result.Qualification = node["qualification"]?.ToString() ?? "";
            result.GradYear = node["grad_year"]?.ToString() ?? "";
            result.Faculty = node["faculty"]?.ToString() ?? "";
            result.CurrentEmployer = node["current_employer"]?.ToString() ?? "";
            result.CurrentTitle = node["current_title"]?.ToString() ?? "";
            result.ExperienceYears = node["experience_years"]?.ToString() ?? "";
            result.ExpectedSalary = node["expected_salary"]?.ToString() ?? "";
            result.Objective = node["objective"]?.ToString() ?? "";

            // Skills array
            var skillsArr = node["skills"]?.AsArray();
            if (skillsArr != null)
            {
                var skills = new List<string>();
                foreach (var s in skillsArr)
                    if (!string.IsNullOrEmpty(s?.ToString())) skills.Add(s!.ToString());
                // Non-empty entries are joined with " | ", so ["C#","SQL"] becomes "C# | SQL".
                result.Skills = string.Join(" | ", skills);
            }

            // Certificates array
            var certArr = node["certificates"]?.AsArray();
            if (certArr != null)
            {
                var certs = new List<string>();
                foreach (var c in certArr)
                    if (!string.IsNullOrEmpty(c?.ToString())) certs.Add(c!.ToString());
                result.Certificates = string.Join(" | ", certs);
            }

            // Experience array
            var expArr = node["experience"]?.AsArray();
            if (expArr != null)
            {
                var expParts = new StringBuilder();
                foreach (var e in expArr)
                {
                    string title = e?["title"]?.ToString() ?? "";
                    string company = e?["company"]?.ToString() ?? "";
                    string from = e?["from"]?.ToString() ?? "";
                    string to = e?["to"]?.ToString() ?? "";
                    // An entry needs a title or a company to be kept. One with only title
                    // "Developer" and from "2019" becomes "Developer @  (2019 - )".
                    if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(company))
                        expParts.AppendLine($"{title} @ {company} ({from} - {to})");
                }
                result.Experience = expParts.ToString().Trim();
            }
        }
        catch (Exception ex)
        {
            // Fields filled before the exception are kept. The message includes the first 200
            // characters of the cleaned reply.
            result.RawError = "JSON Parse error: " + ex.Message + " | Raw: " + json.Substring(0, Math.Min(200, json.Length));
        }
        return result;
    }
}
