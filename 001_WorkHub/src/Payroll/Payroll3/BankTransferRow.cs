/*
 * Holds one employee's payroll line for a bank transfer, with department and bank identifiers,
 * identity and account details, salary components and a payment type.
 */
using System.Security.Cryptography;
using Work_Hub;

namespace Work_Hub.Payroll.Payroll3
{
    public class BankTransferRow
    {
        public int dept_id { get; set; }
        public int bank_id { get; set; }
        public int transfer_bank_id { get; set; }
        /// <summary>
        /// Text properties start as empty strings, so they are not null unless a caller assigns
        /// null.
        /// </summary>
        public string emp_code { get; set; } = "";
        public string emp_name_en { get; set; } = "";
        public string emp_name_display { get; set; } = "";
        public string national_id { get; set; } = "";
        public string passport_no { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string bank_short_name { get; set; } = "";
        public string bank_swift { get; set; } = "";
        public string bank_account_no { get; set; } = "";
        public string iban { get; set; } = "";
        /// <summary>
        /// Net salary is set directly; nothing here derives it from the income components or
        /// deductions.
        /// </summary>
        public decimal net_salary { get; set; }
        public decimal basic_salary { get; set; }
        public decimal housing_allowance { get; set; }
        public decimal transport_allowance { get; set; }
        public decimal food_allowance { get; set; }
        public decimal overtime_amount { get; set; }
        public decimal other_income { get; set; }
        public decimal total_deductions { get; set; }
        public int working_days { get; set; }
        /// <summary>
        /// Unless a caller assigns another value, this is "NORMAL PAYMENT".
        /// </summary>
        public string payment_type { get; set; } = "NORMAL PAYMENT";
    }
}
