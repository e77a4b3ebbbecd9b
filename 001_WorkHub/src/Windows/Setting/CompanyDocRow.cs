/*
 * Holds one company document as a flat set of settable properties; every text field starts as an
 * empty string, so none is null until something assigns null.
 */
using System;
using System.Net.Http;
using System.Windows;
using Microsoft.Win32;

namespace Work_Hub.Windows.Setting
{
    /// <summary>Flat DTO for Company Documents.</summary>
    public class CompanyDocRow
    {
        public int    Id                 { get; set; }
        public string doc_code           { get; set; } = "";
        public string doc_type           { get; set; } = "";
        public string doc_name           { get; set; } = "";
        public string doc_number         { get; set; } = "";
        public string issuing_authority  { get; set; } = "";
        /// <summary>
        /// Both dates are nullable, so a document can exist with no issue or expiry date recorded.
        /// </summary>
        public DateTime? issue_date      { get; set; }
        public DateTime? expiry_date     { get; set; }
        /// <summary>
        /// Unless set, this is 0 and is_critical is false.
        /// </summary>
        public int    renewal_period_months { get; set; }
        public bool   is_critical        { get; set; }
        public string file_path          { get; set; } = "";
        public string notes              { get; set; } = "";
        public string days_display       { get; set; } = "";
        public string severity           { get; set; } = "";
    }
}
