/*
 * Holds one provider record as plain settable properties; every string starts empty rather than
 * null.
 */
namespace Work_Hub.Training.Training1;

public class ProviderRow
{
    public int Id { get; set; }
    public string code { get; set; } = "";
    public string aname { get; set; } = "";
    public string ename { get; set; } = "";
    public string display_name { get; set; } = "";
    public string contact_person { get; set; } = "";
    public string phone { get; set; } = "";
    public string email { get; set; } = "";
    public string website { get; set; } = "";
    public string address { get; set; } = "";
    public string specialization { get; set; } = "";
    public int rating { get; set; }
    /// <summary>
    /// Set separately from rating; this class never keeps the two in step, so callers must update
    /// both.
    /// </summary>
    public string rating_display { get; set; } = "";
    public bool is_active { get; set; }
    /// <summary>
    /// Likewise independent of is_active, so changing one does not change the other.
    /// </summary>
    public string active_icon { get; set; } = "";
}
