/*
 * Holds one client visit row and one follow-up row, and turns their raw fields into display
 * strings and WPF brushes for binding. ClientVisitItem keeps raw values such as times, counts, a
 * visit-status code and a deal-stage code. Its read-only properties format those values, map codes
 * to Arabic or English labels and pick background and text colors. The language choice is one
 * static value shared by every instance. VisitFollowupItem does the same for a single follow-up
 * task.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps3
{

	/// <summary>One client visit row with display helpers.</summary>
	public class ClientVisitItem : INotifyPropertyChanged
	{
		public string Code       { get; set; } = "";
		public string RepId      { get; set; } = "";
		public string RepName    { get; set; } = "";
		public string ClientId   { get; set; } = "";
		public string ClientName { get; set; } = "";
		public int    DbId       { get; set; }
		public DateTime VisitDate {  get; set; }
		public string VisitDateDisplay => VisitDate.ToString("yyyy-MM-dd");
		public string VisitTypeId {get; set; } = "";
		public string VisitTypeName {  get; set; } = "";
		public string SubsidiaryName { get; set; } = "";
		public TimeSpan? CheckIn {  get; set; }
		/// <summary>
		/// The "hh\:mm" format shows only the hours and minutes parts of the TimeSpan, so 9h05m
		/// gives "09:05" and any whole days are dropped; null gives "—".
		/// </summary>
		public string CheckInDisplay => CheckIn?.ToString(@"hh\:mm") ?? "—";
		public TimeSpan? CheckOut { get; set; }
		public string CheckOutDisplay => CheckOut?.ToString(@"hh\:mm") ?? "—";
		public int DurationMinutes { get; set; }
		/// <summary>
		/// Zero or negative minutes show "—", so a zero-length visit looks the same as one with no
		/// duration.
		/// </summary>
		public string DurationDisplay => DurationMinutes > 0 ? DurationMinutes.ToString() : "—";
		public int TasksCount { get; set; }
		/// <summary>وقت الزيارة المُخطط.</summary>
        public TimeSpan? PlannedTime { get; set; }
        public string PlannedTimeDisplay => PlannedTime?.ToString(@"hh\:mm") ?? "—";

		/// <summary>Next step + when, if set.</summary>
		public string NextStepDisplay
			=> !string.IsNullOrWhiteSpace(NextStep)
				? NextActionDate.HasValue
					? $"{NextStep} ({NextActionDate.Value:dd/MM})"
					: NextStep
				: "";
		/// <summary>
		/// Appears only inside NextStepDisplay, and only when NextStep is not blank: "Call back"
		/// due 5 March shows as "Call back (05/03)".
		/// </summary>
		public DateTime? NextActionDate { get; set; }

        public decimal? ExpectedAmount { get; set; }
		public DateTime? ReminderAt { get; set; }
		/// <summary>
		/// FollowupsDisplay treats open items as part of the total and shows done/total as Total
		/// minus Open: Total 4 with Open 1 gives "3/4", and Total 0 gives "—".
		/// </summary>
		public int FollowupsOpen { get; set; }
		public int FollowupsTotal { get; set; }

		/// <summary>Done/total: "3/4" = 3 done of 4 total.</summary>
		public string FollowupsDisplay => FollowupsTotal != 0
			? $"{FollowupsTotal - FollowupsOpen}/{FollowupsTotal}" : "—";
		/// <summary>
		/// "Planned", "InProgress", "Completed" and "Cancelled" get labels and colors. Any other
		/// value is shown as it is, with slate colors.
		/// </summary>
		public string VisitStatus { get; set; } = "Planned";
		public string Notes { get; set; } = "";
		public string Outcome { get; set; } = "";
		public string NextStep { get; set; } = "";

		// ── Pipeline / deal-stage support ──
		public string DealStage { get; set; } = "";

		/// <summary>
		/// Read from App.Language when the type initializes and changed only by SetLanguage. 0
		/// selects Arabic and any other value selects English, for all instances at once.
		/// </summary>
		private static int _lang = App.Language;

		/// <summary>Call when language changes.</summary>
		public static void SetLanguage(int lang) => _lang = lang;
		/// <summary>Fixed code list; index 0 = none.</summary>
		public static readonly string[] StageCodes =
			{ "", "Prospect", "Quoted", "Negotiation", "Won", "Lost", "OnHold" };

		/// <summary>
		/// Maps a deal-stage code to a localized display name.
		/// Unknown or blank codes map to "none".
		/// </summary>
		public static string StageName(string? code, int lang)
		{
			// Trimming lets " Won " match "Won", and null becomes the "none" label. StageBrush and
			// StageTextBrush compare DealStage exactly, without trimming.
			return (code ?? "").Trim() switch
			{
				"Prospect"     => lang == 0 ? "فرصة جديدة" : "Prospect",
				"Quoted"       => lang == 0 ? "تم إرسال عرض السعر" : "Quoted",
				"Negotiation"  => lang == 0 ? "تفاوض" : "Negotiation",
				"Won"          => lang == 0 ? "تم البيع" : "Won",
				"Lost"         => lang == 0 ? "لم تتم" : "Lost",
				"OnHold"       => lang == 0 ? "مؤجلة" : "On hold",
				_              => lang == 0 ? "— بدون —" : "— None —"
			};
		}

		/// <summary>
		/// Returns a localized deal-stage string.
		/// </summary>
		public string DealStageDisplay =>
			!string.IsNullOrWhiteSpace(DealStage)
				? StageName(DealStage, _lang)
				: "";

		/// <summary>
		/// A blank or unknown stage gets "#00FFFFFF", which has alpha 0 and so is fully
		/// transparent.
		/// </summary>
		public SolidColorBrush StageBrush => DealStage switch
		{
			"Prospect"     => TB("#E0F2FE"),
			"Quoted"       => TB("#EDE9FE"),
			"Negotiation"  => TB("#FEF3C7"),
			"Won"          => TB("#DCFCE7"),
			"Lost"         => TB("#FEE2E2"),
			"OnHold"       => TB("#F1F5F9"),
			_              => TB("#00FFFFFF"),
		};

		/// <summary>
		/// "OnHold" has no case here, so it takes the same slate text color as blank or unknown
		/// stages.
		/// </summary>
		public SolidColorBrush StageTextBrush => DealStage switch
		{
			"Prospect"     => TB("#0369A1"),
			"Quoted"       => TB("#6D28D9"),
			"Negotiation"  => TB("#B45309"),
			"Won"          => TB("#15803D"),
			"Lost"         => TB("#B91C1C"),
			_              => TB("#475569"),
		};

		// ── Visit-status styling ──
		public string StatusDisplay => VisitStatus switch
		{
			"Planned"    => _lang == 0 ? "📋 مخططة" : "📋 Planned",
			"InProgress" => _lang == 0 ? "🔄 جارية" : "🔄 In Progress",
			"Completed"  => _lang == 0 ? "✅ مكتملة" : "✅ Completed",
			"Cancelled"  => _lang == 0 ? "❌ ملغية" : "❌ Cancelled",
			_            => VisitStatus
		};

		public SolidColorBrush StatusBrush => VisitStatus switch
		{
			"Completed"  => TB("#DCFCE7"),
			"InProgress" => TB("#DBEAFE"),
			"Planned"    => TB("#FEF3C7"),
			"Cancelled"  => TB("#FEE2E2"),
			_            => TB("#F1F5F9"),
		};

		public SolidColorBrush StatusTextBrush => VisitStatus switch
		{
			"Completed"  => TB("#166534"),
			"InProgress" => TB("#1E40AF"),
			"Planned"    => TB("#92400E"),
			"Cancelled"  => TB("#991B1B"),
			_            => TB("#475569"),
		};

		/// <summary>
		/// Builds a new brush on every property read. ColorConverter accepts "#AARRGGBB" and
		/// "#RRGGBB" strings.
		/// </summary>
		private static SolidColorBrush TB(string hex)
			=> new((Color)ColorConverter.ConvertFromString(hex));

		public event PropertyChangedEventHandler? PropertyChanged;
	}

	// ══════════════════ Follow-ups ══════════════════
	public class VisitFollowupItem
	{
		public string Code { get; set; } = "";
		public string ItemText { get; set; } = "";
		public DateTime? DueAt { get; set; }
		public DateTime? ReminderAt { get; set; }
		public bool IsDone { get; set; }
		public string DoneMark => IsDone ? "✓" : "○";
		/// <summary>
		/// Shows the due time as day/month and 24-hour time, for example "05/03 14:30".
		/// </summary>
		public string DueDisplay => DueAt?.ToString("dd/MM HH:mm") ?? "—";
		/// <summary>
		/// The bell shows only while a reminder is set and the item is not done, so marking the
		/// item done hides it.
		/// </summary>
		public string BellMark => ReminderAt.HasValue && !IsDone ? "🔔" : "";
	}
}
