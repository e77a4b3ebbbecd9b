/*
 * Defines a plain row model for an approval inbox entry, with strings defaulting to empty.
 */
namespace Work_Hub.Organization
{
    public class InboxRow
    {
        public string Code { get; set; } = "";
        public string Requester { get; set; } = "";
        public string TypeName { get; set; } = "";
        public string Title { get; set; } = "";
        public string Details { get; set; } = "";
        public string StepName { get; set; } = "";
        /// <summary>
        /// Both flags default to true, so a row permits reject and return unless set otherwise.
        /// </summary>
        public bool AllowReject { get; set; } = true;
        public bool AllowReturn { get; set; } = true;
    }
}
