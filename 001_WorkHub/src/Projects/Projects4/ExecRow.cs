/*
 * Holds one row: string fields, two flags, an optional asynchronous Open callback that may be
 * null, and two keyed maps of text and numeric values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Work_Hub.Projects.Projects4
{
    public sealed class ExecRow
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
        public string Star { get; set; } = "";
        public string Search { get; set; } = "";
        public bool IsProj { get; set; }
        public bool Bad { get; set; }
        public Func<Task>? Open { get; set; }
        /// <summary>
        /// Keys match ordinal and case-insensitive, so "Total" and "total" address the same entry.
        /// </summary>
        public Dictionary<string, string> C { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, double> V { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
