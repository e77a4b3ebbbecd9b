/*
 * Plain data shapes for guided tours: a TourFile holds shared UI strings and a list of tours, each
 * tour has an ordered list of steps, and each step carries title and body text in three languages.
 */
namespace Work_Hub.Services;

/// <summary>A bilingual+Turkish string.</summary>
public sealed class TourText { public string? ar { get; set; } public string? en { get; set; } public string? tr { get; set; } }

/// <summary>One page of a tour.</summary>
public sealed class TourStepDef
{
    public string id { get; set; } = "";
    public int ver { get; set; } = 1;
    public string target { get; set; }
    public string? form { get; set; }
    /// <summary>
    /// Marks a step as meant for administrators only.
    /// </summary>
    public bool adminOnly { get; set; }
    public TourText title { get; set; }
    public TourText body { get; set; }
}

public sealed class TourDef
{
    public string id { get; set; } = "";
    public List<TourStepDef> steps { get; set; } = new();
}

public sealed class TourFile
{
    /// <summary>
    /// Maps a key to translated text for the tour's own interface strings.
    /// </summary>
    public Dictionary<string, TourText> ui { get; set; } = new();
    public List<TourDef> tours { get; set; } = new();
}
