/*
 * Holds one labor cost record and formats its numbers and active flag as display strings; the
 * Arabic or English choice for the status label comes from a language value shared by every row.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Work_Hub.Projects.Projects9
{
	public class LaborRow
	{
		public int       DbId         { get; set; }
		public string    Code         { get; set; } = "";
		public string    JobTitle     { get; set; } = "";
		public string    Specialty    { get; set; } = "";
		public decimal   MonthlyCost  { get; set; }
		public int       WorkDays     { get; set; } = 26;
		public decimal   DayHours     { get; set; } = 8m;
		/// <summary>
		/// DailyCost and HourlyCost are stored as set; nothing here derives them from MonthlyCost,
		/// WorkDays or DayHours.
		/// </summary>
		public decimal   DailyCost    { get; set; }
		public decimal   HourlyCost   { get; set; }
		public bool      IsActive     { get; set; } = true;
		public string    Notes        { get; set; } = "";
		/// <summary>
		/// Static, so one value serves every row, read from App.Language when the type initializes;
		/// SetLanguage changes it for all rows at once.
		/// </summary>
		static int _lang = App.Language;
		
		public static void SetLanguage(int lang) { _lang = lang; }

		/// <summary>
		/// Invariant culture keeps output fixed whatever the user's locale, e.g. 1234.5 gives
		/// "1,234.50".
		/// </summary>
		public string MonthlyCostDisplay => MonthlyCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
		public string DayHoursDisplay    => DayHours.ToString("N1", System.Globalization.CultureInfo.InvariantCulture);
		public string DailyCostDisplay   => DailyCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
		public string HourlyCostDisplay  => HourlyCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
		/// <summary>
		/// Language 0 selects the Arabic labels; any other value selects English.
		/// </summary>
		public string ActiveDisplay      => IsActive ? (_lang == 0 ? "نشط" : "Active") : (_lang == 0 ? "موقوف" : "Inactive");
	}
}
