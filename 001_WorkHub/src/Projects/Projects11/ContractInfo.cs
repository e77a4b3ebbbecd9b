/*
 * Two plain data holders: a contract record whose text fields start as empty strings and whose
 * dates may be unset, and a set of decimal totals with a count and a flag. Only Display derives a
 * value.
 */
using System;

namespace Work_Hub.Projects.Projects11
{
    public sealed class ContractInfo
    {
        public string Code         = "";
        public string ContractNo   = "";
        public string Project      = "";
        public string Quote        = "";
        public string Client       = "";
        public DateTime? ContractDate;
        public DateTime? Start;
        public DateTime? End;
        public decimal Gross;
        public decimal Discount;
        public string DiscountMode = "final";
        public decimal Value;
        public decimal RevisedGross;
        public string AdvRcv       = "";
        public decimal Advance;
        public decimal RetentionPct;
        public string RetRcv       = "";
        public decimal RevisedValue;
        public string Status       = "Active";
        public string Notes        = "";

        /// <summary>
        /// Separators appear only for non-empty parts, so Code "C1", ContractNo "" and Project
        /// "Roof" give "C1 | Roof"; Length needs both fields non-null.
        /// </summary>
        public string Display => Code + (ContractNo.Length > 0 ? " - " + ContractNo : "") + (Project.Length > 0 ? " | " + Project : "");
    }

    public sealed class ApprovedTotals
    {
        public decimal CumGross;
        public decimal Adv;
        public decimal Ret;
        public decimal Disc;
        public decimal Other;
        public decimal Net;
        public int Count;
        public bool HasFinal;
    }
}
