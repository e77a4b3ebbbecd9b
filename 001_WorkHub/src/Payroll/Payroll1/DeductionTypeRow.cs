namespace Work_Hub.Payroll.Payroll1
{
    /// <summary>
    /// صف عرض نوع الخصم. يربط بيانات <c>Payroll_DeductionType</c>
    /// بأيقونات حالة (قفل للإلزامي، شارة تفعيل/تعطيل) للواجهة.
    /// </summary>
    public class DeductionTypeRow
    {
        /// <summary>معرف من قاعدة البيانات.</summary>
        public int Id { get; set; }

        /// <summary>كود نوع الخصم.</summary>
        public string code { get; set; } = "";

        /// <summary>اسم عربي.</summary>
        public string aname { get; set; } = "";

        /// <summary>اسم إنجليزي.</summary>
        public string ename { get; set; } = "";

        /// <summary>طريقة الحساب.</summary>
        public string calc_method { get; set; } = "";

        /// <summary>
        /// وصف مختصر لما سيُحتسب.
        /// </summary>
        public string calc_display { get; set; } = "";

        /// <summary>مبلغ افتراضي.</summary>
        public decimal default_value { get; set; }

        /// <summary>سقف شهري للخصم.</summary>
        public decimal max_value { get; set; }

        /// <summary>إلزامي.</summary>
        public bool is_mandatory { get; set; }

        /// <summary>قبل ضريبي.</summary>
        public bool is_pre_tax { get; set; }

        /// <summary>قيمة أيقونة قفل الإلزامية.</summary>
        public string mandatory_icon { get; set; } = "";

        /// <summary>قيمة شارة التفعيل.</summary>
        public string active_icon { get; set; } = "";

        /// <summary>حالة الاستقطاع — مفعّل أو معطّل.</summary>
        public bool is_active { get; set; }
    }
}
