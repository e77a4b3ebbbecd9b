/*
 * Holds one request's display fields for a list. Every property is a plain settable value, and the
 * strings default to empty rather than null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Organization;

public class RequestRow
{
    public string Code { get; set; } = "";
    public string TypeName { get; set; } = "";
    public string Title { get; set; } = "";
    public string WorkflowCode { get; set; } = "";
    public int CurrentStep { get; set; }
    public string Status { get; set; } = "";
    public string StepDisplay { get; set; } = "";
    public string StatusDisplay { get; set; } = "";
}
