/*
 * Holds one employee's exit-permit data as a plain display row with settable properties and
 * non-null defaults; it raises no change notifications, so values changed after binding don't
 * refresh by themselves.
 */
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Employee.Employee2
{
    /// Simple row class for the exit permit grid
    public class ExitPermitRow
    {
        /// <summary>
        /// String properties start as empty strings, not null, so a row with unset values still
        /// binds as blank text.
        /// </summary>
        public string EmpCode { get; set; } = "";
        public string EeNo { get; set; } = "";
        public string Name { get; set; } = "";
        public string JobTitle { get; set; } = "";
        public string ExitPermit { get; set; } = "";
        public bool Requires { get; set; }
        public string RequiresText { get; set; } = "";
        public string StatusText { get; set; } = "";
        public bool HasDoc { get; set; }
        public string DocPath { get; set; } = "";
        public string UploadText { get; set; } = "⬆ Upload";
        public string ViewText { get; set; } = "👁 View";
        public string RawPermit { get; set; } = "";
        public string RequestStatus { get; set; } = "";
        public string RequestText { get; set; } = "";
        public string DetailsText { get; set; } = "";
        public string DeleteText { get; set; } = "";
        /// <summary>
        /// Starts Collapsed, so the delete control stays hidden and takes no layout space until the
        /// row sets it to Visible.
        /// </summary>
        public Visibility DeleteVisibility { get; set; } = Visibility.Collapsed;
    }
}
