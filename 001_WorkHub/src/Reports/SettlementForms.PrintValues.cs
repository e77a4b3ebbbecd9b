/*
 * Holds the values a settlement form prints, as public static fields on the report class, grouped
 * into company info, header, employee details, leave and end-of-service figures, pay sections and
 * totals. All values are stored as preformatted strings, and nothing here computes them. Because
 * the fields are static, one set of values is shared by every instance and stays in place until it
 * is overwritten. The nested PrintHeader class is the exception: each of its instances holds its
 * own values.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Stimulsoft.Base.Json;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Export;

namespace Reports
{
    public partial class SettlementForms : StiReport
    {
        // company info
        public static string comp_name = "";
        public static string comp_tagline = "";

        // header
        public static string settle_date = "";
        public static string chk_leave = "";
        public static string chk_salary = "";
        public static string chk_final = "";

        // employee block
        public static string emp_no = "";
        public static string emp_name = "";
        public static string dept = "";
        public static string designation = "";
        public static string sponsor = "";
        public static string wps = "";
        public static string join_date = "";
        public static string iban = "";
        public static string last_returned = "";
        public static string last_working = "";

        // table 1: leave / EOS basics
        public static string total_days_worked = "";
        public static string accrued_days = "";
        public static string basic_salary = "";
        public static string total_allowances = "";
        public static string gross_salary = "";
        public static string leave_per_year = "";
        public static string eos_per_year = "";
        public static string unaccrued = "";
        public static string unaccrued_ov = "";
        public static string unaccrued_em = "";
        public static string total_worked_days = "";
        public static string accrued_days_eos = "";
        public static string total_worked_years = "";

        // section 1./2.
        public static string a_month = "";
        public static string a_gross = "";
        public static string a_days = "";
        public static string a_amount = "";
        /// <summary>
        /// These overtime fields start as a zero hour count paired with a dash for the amount, so
        /// an unset section shows zero hours and no amount.
        /// </summary>
        public static string a_ot_not_hours = "0";
        public static string a_ot_not_amount = "-";
        public static string a_ot_fri_hours = "0";
        public static string a_ot_fri_amount = "-";
        public static string a_adj_reason = "";
        public static string a_adj_amount = "0";

        public static string b_from = "";
        public static string b_to = "";
        public static string b_basic = "";
        public static string b_days = "";
        public static string b_amount = "";
        /// <summary>
        /// The b2_ fields form a second row with the same five parts as the b_ group.
        /// </summary>
        public static string b2_from = "";
        public static string b2_to = "";
        public static string b2_basic = "";
        public static string b2_days = "";
        public static string b2_amount = "";

        public static string c_from = "";
        public static string c_to = "";
        public static string c_amount = "";

        /// <summary>
        /// Totals are plain strings, so any sum or formatting must already be done by whoever
        /// assigns them.
        /// </summary>
        public static string total_dues = "";
        public static string deductions = "";
        public static string deductions_detail = "";
        public static string final_dues = "";
        /// <summary>
        /// The currency defaults to "QAR" and, being static, any change carries over to later
        /// prints.
        /// </summary>
        public static string currency = "QAR";
        public static string in_words = "";
        public static string remarks = "";

        /// <summary>
        /// This stays null, meaning no logo data, until bytes are assigned.
        /// </summary>
        public static byte[] logo_bytes = null;

        /// <summary>
        /// Logo is nullable, and each string field starts empty.
        /// </summary>
        public sealed class PrintHeader
        {
            public bool FromSponsor;
            public byte[]? Logo;
            public string Line1 = "";
            public string Line2 = "";
            public string Warning = "";
        }
    }
}
