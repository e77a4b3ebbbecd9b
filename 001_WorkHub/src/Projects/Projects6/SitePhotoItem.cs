/*
 * Holds one row of the site photo archive, with its project, activity, engineer, file and GPS
 * fields, plus two read-only values for display: the photo date as yyyy-MM-dd or a dash when
 * missing, and a flag telling whether coordinates were recorded.
 */
using System;

namespace Work_Hub.Projects.Projects6;

// صف في أرشيف صور الموقع (site_photos)
public class SitePhotoItem
{
    public int      DbId         { get; set; }
    public string   Code         { get; set; } = "";
    public DateTime? PhotoDate   { get; set; }
    public string   ProjectCode  { get; set; } = "";
    public string   ProjectName  { get; set; } = "";
    public string   ActivityCode { get; set; } = "";
    public string   ItemDesc     { get; set; } = "";
    public string   Location     { get; set; } = "";
    public string   Description  { get; set; } = "";
    public string   FileName     { get; set; } = "";
    public string   FilePath     { get; set; } = "";
    public string   BlobUrl      { get; set; } = "";
    public string   EngineerCode { get; set; } = "";
    public string   EngineerName { get; set; } = "";
    public decimal  Latitude     { get; set; }
    public decimal  Longitude    { get; set; }
    public string   Notes        { get; set; } = "";

    private static int _lang = App.Language;

    public static void SetLanguage(int lang) => _lang = lang;

    public string PhotoDateDisplay => PhotoDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// Either coordinate being non-zero counts as having GPS, so 24.7 and 0 gives true; only
    /// exactly 0 and 0 gives false.
    /// </summary>
    public bool HasGps => Latitude != 0 || Longitude != 0;
}
