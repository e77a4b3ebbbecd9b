/*
 * Holds one bank account record as a plain mutable data object, with an id, bank and account
 * details, contact fields and two flags.
 */
using System.Text.Json;
using System.Windows;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Work_Hub.Payroll.Payroll1
{
    public class BankAccountRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Every string property starts as an empty string, so a new row reads as blank text rather
        /// than null until a value is assigned.
        /// </summary>
        public string code { get; set; } = "";
        public string bank_name { get; set; } = "";
        public string bank_name_en { get; set; } = "";
        public string short_name { get; set; } = "";
        public string swift_code { get; set; } = "";
        public string branch { get; set; } = "";
        public string account_no { get; set; } = "";
        public string iban { get; set; } = "";
        public string currency { get; set; } = "";
        /// <summary>
        /// Both flags start false, so a new row counts as neither default nor active until set.
        /// </summary>
        public bool is_default { get; set; }
        public bool is_active { get; set; }
        public string contact_person { get; set; } = "";
        public string phone { get; set; } = "";
        public string commercial_reg { get; set; } = "";
        public string employer_eid { get; set; } = "";
        public string default_icon { get; set; } = "";
        public string active_icon { get; set; } = "";
    }
}
