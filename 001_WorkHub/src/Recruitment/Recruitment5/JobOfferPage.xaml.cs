/*
 * Edits a single job offer record. The constructor checks add or edit permission, fills the lookup
 * combos from fixed lists and from the candidates, job_postings and departments tables, then
 * either loads an existing offer by code or generates the next OFR code for a new one. Picking a
 * candidate fills a summary card from the candidates table and the newest interview evaluation,
 * and the salary boxes keep a running package total. Saving builds SQL text from the form, inserts
 * or updates job_offers, marks the candidate Offered for any non-draft status and reports the
 * change to the optional sync service. _editingCode decides insert versus update, and it is set
 * after the first insert so later saves on the same page update that row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Recruitment.Recruitment5
{
    public partial class JobOfferPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language; the code treats 0 as Arabic (right-to-left, Arabic
        /// captions) and any other value as English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its construction throws, so every use
        /// goes through ?. or a null check.
        /// </summary>
        private readonly SyncService _syncService;
        /// <summary>
        /// The parameterless form passes an empty code, which takes the new-offer path: CanAdd is
        /// checked and InitNew generates a code.
        /// </summary>
        public JobOfferPage() : this("") { }

        /// <summary>
        /// Empty means the next save inserts; non-empty holds the offer_code used in the UPDATE's
        /// WHERE clause. It starts as the code passed in and is set to the generated code after a
        /// successful insert.
        /// </summary>
        private string _editingCode = "";

        public JobOfferPage(string offerCode)
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A null code is treated like an empty one, so both open a new offer.
            _editingCode = offerCode ?? "";
            // Editing needs the edit right and creating needs the add right on "recruitment"; on
            // denial the constructor returns at once, so combos, language, theme and data are
            // never set up.
            if (!(!string.IsNullOrEmpty(_editingCode)
                ? PermissionGate.CanEdit("recruitment")
                : PermissionGate.CanAdd("recruitment")))
            { PermissionGate.DenyAndClose(this, null); return; }
            // Button permissions are applied on Loaded rather than here, so the buttons exist in
            // the visual tree when they are checked.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language and theme run before the data load because LoadExisting and InitNew then
            // overwrite txtPageTitle with the edit or new caption.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Combos must be filled before LoadExisting, because its SelectedValue assignments
            // only take effect when a matching Code is already in ItemsSource.
            LoadCombos();

            if (!string.IsNullOrEmpty(_editingCode))
                LoadExisting(_editingCode);
            else
                InitNew();
        }

        /// <summary>
        /// Runs after the single-argument constructor has finished, including the combo load, so
        /// the candidate code can be matched against the loaded list.
        /// </summary>
        public JobOfferPage(string offerCode, string candidateCode) : this(offerCode)
        {
            // Pre-select the candidate after combos load
            if (!string.IsNullOrEmpty(candidateCode))
            {
                // A code not in the list leaves the combo on whatever it already showed; any
                // exception, such as when the permission check returned early, is swallowed.
                try { cmbCandidate.SelectedValue = candidateCode; }
                catch { }
            }
        }

        // ============================================================
        // Helpers
        // ============================================================
        private static int    CleanInt (string val) => string.IsNullOrEmpty(val) || val == "NULL"
            ? 0 : int.TryParse(val.Replace("N'","").Replace("'","").Trim(), out int r) ? r : 0;
        private static string CleanStr (string val) => string.IsNullOrEmpty(val) || val == "NULL"
            ? "" : val.Replace("N'","").Replace("'","").Trim();

        // ============================================================
        // Combos
        // ============================================================
        private void LoadCombos()
        {
            // cId is assigned but none of the lookup queries filter by it.
            int cId  = App.CompanyId;
            bool ar = _language == 0;

            // Status
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Code";
            // Each LookupOption pairs the stored Code with a caption in the current language;
            // SelectedValuePath = "Code" makes SelectedValue the stored string that SaveOffer
            // writes.
            cmbStatus.ItemsSource = new[] {
                new LookupOption { Code = "Draft",       Name = ar ? "مسودة"         : "Draft"       },
                new LookupOption { Code = "Sent",        Name = ar ? "تم الإرسال"     : "Sent"        },
                new LookupOption { Code = "Accepted",    Name = ar ? "مقبول"          : "Accepted"    },
                new LookupOption { Code = "Declined",    Name = ar ? "مرفوض"          : "Declined"    },
                new LookupOption { Code = "Negotiating", Name = ar ? "تفاوض"          : "Negotiating" },
                new LookupOption { Code = "Expired",     Name = ar ? "منتهي"          : "Expired"     },
                new LookupOption { Code = "Withdrawn",   Name = ar ? "سُحب"           : "Withdrawn"   },
            };
            // Index 0 is "Draft", the default status for a new offer.
            cmbStatus.SelectedIndex = 0;

            // Candidates
            try
            {
                // The ISNULL order prefers the name in the current language and falls back to the
                // other one when it is NULL.
                string nc = ar ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";
                DataTable candidatesDt = DatabaseHelper.ExecuteQuery(
                    "SELECT candidate_code, " + nc + " AS cname " +
                    "FROM candidates " +
                    "ORDER BY candidate_code DESC");
                // The first entry has an empty Code; SaveOffer and CmbCandidate_Changed treat an
                // empty SelectedValue as "no candidate chosen".
                var candList = new List<object> { new LookupOption { Code = "", Name = ar ? "— اختر مرشح —" : "— Select —" } };
                foreach (DataRow r in candidatesDt.Rows)
                    candList.Add(new { Code = r["candidate_code"]?.ToString() ?? "", Name = r["candidate_code"] + " — " + r["cname"] });
                cmbCandidate.DisplayMemberPath = "Name"; cmbCandidate.SelectedValuePath = "Code";
                cmbCandidate.ItemsSource = candList;
                cmbCandidate.SelectedIndex = 0;
            }
            catch { }

            // Job Postings
            try
            {
                // Same fallback pattern as the candidate names: the title in the current language
                // first, the other language if NULL.
                string tc = ar ? "ISNULL(job_title_ar, job_title)" : "ISNULL(job_title, job_title_ar)";
                DataTable postingsDt = DatabaseHelper.ExecuteQuery(
                    "SELECT posting_code, " + tc + " AS title " +
                    "FROM job_postings " +
                    "ORDER BY posting_date DESC");
                // The empty-code "None" entry lets an offer have no linked posting; ComboVal turns
                // it into SQL NULL on save.
                var pList = new List<object> { new LookupOption { Code = "", Name = ar ? "— بدون ربط —" : "— None —" } };
                foreach (DataRow r in postingsDt.Rows)
                    pList.Add(new { Code = r["posting_code"]?.ToString() ?? "", Name = r["posting_code"] + " — " + r["title"] });
                cmbPosting.DisplayMemberPath = "Name"; cmbPosting.SelectedValuePath = "Code";
                cmbPosting.ItemsSource = pList;
                cmbPosting.SelectedIndex = 0;
            }
            catch { }

            // Departments
            try
            {
                // The ORDER BY reuses the same ISNULL expression, so departments are sorted by the
                // name as displayed.
                string dc = ar ? "ISNULL(aname, ename)" : "ISNULL(ename, aname)";
                DataTable depsDt = DatabaseHelper.ExecuteQuery(
                    "SELECT code, " + dc + " AS dname " +
                    "FROM departments " +
                    "ORDER BY " + dc);
                // Empty-code placeholder; ComboVal stores it as NULL in department_id.
                var dList = new List<object> { new LookupOption { Code = "", Name = ar ? "— القسم —" : "— Dept —" } };
                foreach (DataRow r in depsDt.Rows)
                    dList.Add(new { Code = r["code"]?.ToString() ?? "", Name = r["dname"]?.ToString() ?? "" });
                cmbDepartment.DisplayMemberPath = "Name"; cmbDepartment.SelectedValuePath = "Code";
                cmbDepartment.ItemsSource = dList;
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }

            // Currency
            cmbCurrency.DisplayMemberPath = "Name"; cmbCurrency.SelectedValuePath = "Code";
            // Currency codes are shown untranslated in both languages; the first is preselected
            // and is also SaveOffer's fallback.
            cmbCurrency.ItemsSource = new[] {
                new LookupOption { Code = "QAR", Name = "QAR" }, new LookupOption { Code = "SAR", Name = "SAR" },
                new LookupOption { Code = "AED", Name = "AED" }, new LookupOption { Code = "OMR", Name = "OMR" },
                new LookupOption { Code = "USD", Name = "USD" }, new LookupOption { Code = "EGP", Name = "EGP" },
            };
            cmbCurrency.SelectedIndex = 0;

            // Pay cycle
            cmbPayCycle.DisplayMemberPath = "Name"; cmbPayCycle.SelectedValuePath = "Code";
            // BiWeekly is the stored code while the caption differs by language.
            cmbPayCycle.ItemsSource = new[] {
                new LookupOption { Code = "Monthly",   Name = ar ? "شهري" : "Monthly"     },
                new LookupOption { Code = "BiWeekly",  Name = ar ? "نصف شهري" : "Bi-Weekly" },
                new LookupOption { Code = "Weekly",    Name = ar ? "أسبوعي" : "Weekly"    },
                new LookupOption { Code = "Annual",    Name = ar ? "سنوي" : "Annual"       },
            };
            cmbPayCycle.SelectedIndex = 0;

            // Probation
            cmbProbation.DisplayMemberPath = "Name"; cmbProbation.SelectedValuePath = "Code";
            // Codes are month counts as text; SaveOffer writes the selected one unquoted into the
            // numeric probation_months column.
            cmbProbation.ItemsSource = new[] {
                new LookupOption { Code = "0", Name = ar ? "بدون" : "None" },
                new LookupOption { Code = "1", Name = ar ? "شهر" : "1 month" },
                new LookupOption { Code = "2", Name = ar ? "شهرين" : "2 months" },
                new LookupOption { Code = "3", Name = ar ? "3 أشهر" : "3 months" },
                new LookupOption { Code = "6", Name = ar ? "6 أشهر" : "6 months" },
            };
            // Index 3 selects the "3" months entry, matching the "3" fallback used in LoadExisting
            // and SaveOffer.
            cmbProbation.SelectedIndex = 3;

            // Contract type
            cmbContractType.DisplayMemberPath = "Name"; cmbContractType.SelectedValuePath = "Code";
            cmbContractType.ItemsSource = new[] {
                new LookupOption { Code = "FullTime",  Name = ar ? "دوام كامل" : "Full-Time"   },
                new LookupOption { Code = "PartTime",  Name = ar ? "دوام جزئي" : "Part-Time"   },
                new LookupOption { Code = "Contract",  Name = ar ? "عقد محدد" : "Contract"     },
                new LookupOption { Code = "Temporary", Name = ar ? "مؤقت" : "Temporary"         },
            };
            cmbContractType.SelectedIndex = 0;

            // Work schedule
            cmbWorkSchedule.DisplayMemberPath = "Name"; cmbWorkSchedule.SelectedValuePath = "Code";
            cmbWorkSchedule.ItemsSource = new[] {
                new LookupOption { Code = "5Days",  Name = ar ? "5 أيام/أسبوع" : "5 days/week"  },
                new LookupOption { Code = "6Days",  Name = ar ? "6 أيام/أسبوع" : "6 days/week"  },
                new LookupOption { Code = "Flexible", Name = ar ? "مرن" : "Flexible"              },
                new LookupOption { Code = "Remote",   Name = ar ? "عن بعد" : "Remote"              },
                new LookupOption { Code = "Hybrid",   Name = ar ? "هجين" : "Hybrid"               },
            };
            // The "5Days" default here is the same value LoadExisting and SaveOffer fall back to.
            cmbWorkSchedule.SelectedIndex = 0;

            // Default dates
            dpOfferDate.SelectedDate = DateTime.Today;
            // Start date defaults to 30 days after today.
            dpStartDate.SelectedDate = DateTime.Today.AddDays(30);
            // Expiry defaults to 14 days after today, before the default start date.
            dpExpiry.SelectedDate    = DateTime.Today.AddDays(14);
        }

        // ============================================================
        // Salary changed
        // ============================================================
        private void CmbCandidate_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder entry has an empty Code, so choosing it, or no selection at all,
            // hides the card.
            string sCand = cmbCandidate.SelectedValue as string ?? "";
            if (string.IsNullOrEmpty(sCand))
            {
                candidateInfoCard.Visibility = Visibility.Collapsed;
                return;
            }

            try
            {
                bool ar = _language == 0;
                int cId = App.CompanyId;

                // Candidate basic info
	                string sid = sCand.Replace("'", "''");
	                // ISNULL turns missing rating and experience into 0, which the display below
	                // shows as "—".
	                var cDt = DatabaseHelper.ExecuteQuery(
	                    "SELECT ISNULL(rating, 0) AS rating, ISNULL(experience_years, 0) AS exp " +
	                    "FROM candidates " +
	                    "WHERE candidate_code = N'" + sid + "'  ");
	                // With no matching candidate row, the rating and experience texts keep their
	                // previous values.
	                if (cDt.Rows.Count > 0) {
                    int rating = Convert.ToInt32(cDt.Rows[0]["rating"]);
                    int exp    = Convert.ToInt32(cDt.Rows[0]["exp"]);
                    // Draws filled stars for the rating and hollow ones up to five, e.g. rating 3
                    // gives ★★★☆☆. A rating above 5 makes the hollow count negative, which throws,
                    // and the catch collapses the card.
                    txtInfoRating.Text = rating > 0 ? new string('★', rating) + new string('☆', 5 - rating) : "—";
                    // Experience 4 shows "4 yrs" in English or the Arabic year form; 0 shows "—".
                    txtInfoExp.Text    = exp > 0 ? (ar ? $"{exp} سنة" : $"{exp} yrs") : "—";
                }

                // Latest interview evaluation
	                var evDt = DatabaseHelper.ExecuteQuery(@"
	                    SELECT TOP 1 ev.grade, ev.recommendation
	                    FROM   interview_evaluations ev
	                    INNER  JOIN interviews i ON ev.interview_id = i.interview_code
	                    WHERE  i.candidate_id = N'" + sid + @"'
	                      
	                    ORDER  BY i.interview_date DESC");
	                if (evDt.Rows.Count > 0) {
                    txtInfoGrade.Text = evDt.Rows[0]["grade"]?.ToString() ?? "—";
                    string rec = evDt.Rows[0]["recommendation"]?.ToString() ?? "";
                    // Only these five recommendation codes map to icons; any other value,
                    // including empty or NULL, shows "—".
                    txtInfoRec.Text = rec switch {
                        "StrongHire"   => "✅✅",
                        "Hire"         => "✅",
                        "Maybe"        => "🤔",
                        "NoHire"       => "❌",
                        "StrongNoHire" => "❌❌",
                        _              => "—"
                    };
                } else {
                    // No evaluation found clears both fields, so values from a previously picked
                    // candidate do not linger.
                    txtInfoGrade.Text = "—";
                    txtInfoRec.Text   = "—";
                }

                // The card is shown only after both queries succeed; any exception lands in the
                // catch and hides it.
                candidateInfoCard.Visibility = Visibility.Visible;
            }
            catch { candidateInfoCard.Visibility = Visibility.Collapsed; }
        }

        private void Salary_Changed(object sender, TextChangedEventArgs e)
        {
            // A box that fails to parse, including an empty one, counts as 0 because TryParse
            // leaves the out value at zero.
            double.TryParse(txtBaseSalary.Text, out double b);
            double.TryParse(txtHousing.Text,    out double h);
            double.TryParse(txtTransport.Text,  out double t);
            double.TryParse(txtOtherAllow.Text, out double o);
            double total = b + h + t + o;
            // Example: 5000 base, 1500 housing, 500 transport and an empty other box give 7000,
            // shown with the current culture's group separators and no decimals.
            txtTotalPkg.Text = total.ToString("N0");
        }

        // ============================================================
        // New / Load
        // ============================================================
        private void InitNew()
        {
            // GenerateCode hits the database, so a new offer's code reflects the highest OFR code
            // at open time, not at save time.
            txtCode.Text       = GenerateCode();
            txtPageTitle.Text  = _language == 0 ? "عرض وظيفي جديد" : "New Job Offer";
        }

        private void LoadExisting(string code)
        {
            try
            {
                int cId = App.CompanyId;
                // Single quotes are doubled for the string literal in the SELECT.
                string ec = code.Replace("'","''");
	                var dt = DatabaseHelper.ExecuteQuery(
	                    "SELECT * FROM job_offers WHERE offer_code = N'" + ec + "'  ");
	                // An unknown code falls back to a blank new offer with a freshly generated
	                // code, while _editingCode still holds the code passed in.
	                if (dt.Rows.Count == 0) { InitNew(); return; }
	                DataRow r = dt.Rows[0];

                // Store values for deferred combo selection
                var candidateVal = r["candidate_id"]?.ToString() ?? "";
                var postingVal   = r["posting_id"]?.ToString()   ?? "";
                var deptVal      = r["department_id"]?.ToString() ?? "";

                txtCode.Text              = r["offer_code"].ToString();
                // Null-coalescing only guards a C# null; a DBNull column becomes an empty string,
                // which matches no status item.
                cmbStatus.SelectedValue   = r["status"]?.ToString() ?? "Draft";
                txtJobTitle.Text          = r["job_title"]?.ToString() ?? "";
                // DBNull clears the date picker instead of keeping the default date set by
                // LoadCombos.
                dpOfferDate.SelectedDate  = r["offer_date"]    == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["offer_date"]);
                // Amounts are shown with no decimals ("F0"), so fractional stored amounts are
                // rounded in the box and that rounded value is what a later save writes back.
                txtBaseSalary.Text        = r["base_salary"]        != DBNull.Value ? Convert.ToDouble(r["base_salary"]).ToString("F0") : "";
                txtHousing.Text           = r["housing_allowance"]  != DBNull.Value ? Convert.ToDouble(r["housing_allowance"]).ToString("F0") : "";
                txtTransport.Text         = r["transport_allowance"]!= DBNull.Value ? Convert.ToDouble(r["transport_allowance"]).ToString("F0") : "";
                txtOtherAllow.Text        = r["other_allowance"]    != DBNull.Value ? Convert.ToDouble(r["other_allowance"]).ToString("F0") : "";
                cmbCurrency.SelectedValue = r["currency"]?.ToString() ?? "QAR";
                cmbPayCycle.SelectedValue = r["pay_cycle"]?.ToString() ?? "Monthly";
                dpStartDate.SelectedDate  = r["start_date"]   == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["start_date"]);
                dpExpiry.SelectedDate     = r["expiry_date"]  == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["expiry_date"]);
                // probation_months is converted to its integer text so it can match the "0"–"6"
                // Codes; NULL selects "3".
                cmbProbation.SelectedValue  = r["probation_months"] != DBNull.Value ? Convert.ToInt32(r["probation_months"]).ToString() : "3";
                cmbContractType.SelectedValue = r["contract_type"]?.ToString() ?? "FullTime";
                cmbWorkSchedule.SelectedValue = r["work_schedule"]?.ToString() ?? "5Days";
                txtBenefits.Text   = r["benefits"]?.ToString()   ?? "";
                txtConditions.Text = r["conditions"]?.ToString() ?? "";
                txtNotes.Text      = r["notes"]?.ToString()      ?? "";

                // Set combo selections once the page has loaded (Dispatcher.BeginInvoke)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => {
                    cmbCandidate.SelectedValue = candidateVal.Trim();
                    cmbPosting.SelectedValue   = postingVal.Trim();
                    cmbDepartment.SelectedValue = deptVal.Trim();
                }));

                // Candidate already Hired/Rejected/Withdrawn → hide the save buttons
	                var statusDt = DatabaseHelper.ExecuteQuery(
	                    "SELECT COUNT(*) " +
	                    "FROM candidates " +
	                    "WHERE status   IN ('Hired','Rejected','Withdrawn') " +
	                    "AND candidate_code= '" + candidateVal.Replace("'", "''") + "'");
	                int hired = statusDt.Rows.Count > 0 ? Convert.ToInt32(statusDt.Rows[0][0]) : 0;
                if (hired > 0)
                {
                    // For such candidates the save buttons are hidden, so the offer is view-only
                    // on this page.
                    Saves.Visibility = Visibility.Collapsed;
                }

                // Replaces the generic caption set by ApplyLanguage.
                txtPageTitle.Text = _language == 0 ? "تعديل العرض الوظيفي" : "Edit Job Offer";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); InitNew(); }
        }

        /// <summary>
        /// Returns "OFR" plus the highest existing numeric suffix plus one, padded to five digits:
        /// if MAX(offer_code) is OFR00042, the suffix "00042" parses to 42 and the result is
        /// OFR00043.
        /// </summary>
        private string GenerateCode()
        {
            try
            {
                int cId = App.CompanyId;
                string pre = "OFR";
	                // MAX compares the codes as text; the fixed five-digit padding keeps text
	                // order equal to numeric order.
	                var dt = DatabaseHelper.ExecuteQuery(
	                    "SELECT MAX(offer_code) FROM job_offers WHERE offer_code LIKE N'" + pre + "%'  ");
	                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
	                    if (int.TryParse(dt.Rows[0][0].ToString().Substring(pre.Length), out int n))
	                        return pre + (n + 1).ToString("D5");
	                // Reached when the table has no OFR codes or the highest one has a non-numeric
	                // suffix.
	                return pre + "00001";
            }
            catch { return "OFR" + DateTime.Now.ToString("yyMMddHHmm"); }
        }

        // ============================================================
        // SAVE
        // ============================================================
        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e) => SaveOffer("Draft");
        /// <summary>
        /// Saves with the status chosen in the combo, "Sent" only when nothing is selected; the
        /// draft button always forces "Draft".
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e) =>
            SaveOffer(cmbStatus.SelectedValue as string ?? "Sent");

        /// <summary>
        /// forceStatus is the status written to the row and decides the approval check, the
        /// candidate update, the message text and whether the window closes.
        /// </summary>
        private void SaveOffer(string forceStatus)
        {
            try
            {
                string code   = txtCode.Text.Trim();
                string sCand  = cmbCandidate.SelectedValue as string ?? "";
                // A candidate is required; without one nothing is written and only the status
                // message shows.
                if (string.IsNullOrEmpty(sCand)) { UpdateStatus(_language == 0 ? "اختر مرشحاً" : "Select candidate", false); return; }

                int    cId   = App.CompanyId;
                // Text values are escaped by doubling single quotes before they are placed inside
                // N'...' literals in the SQL below.
                string sCode = code.Replace("'","''");
                string sCand2= sCand.Replace("'","''");
                // ComboVal returns either a complete N'...' literal or NULL, so these two are
                // inserted into the SQL without surrounding quotes.
                string sPost  = ComboVal(cmbPosting);
                string sDept  = ComboVal(cmbDepartment);
                string sTitle = txtJobTitle.Text.Trim().Replace("'","''");
                string sStatus= forceStatus;

                // Workflow gate: when approvals are required, an offer must be
                // Approved before it is Sent / Negotiating / Accepted
                if ((sStatus == "Sent" || sStatus == "Negotiating" || sStatus == "Accepted")
                    && code.Length > 0
                    && RecruitFlowSchema.ApprovalRequired()
                    && RecruitFlowSchema.ApprovalStatus(code) != "Approved")
                {
                    // Returns without saving; the message tells the user to save a draft and
                    // submit it for approval elsewhere.
                    UpdateStatus(_language == 0
                        ? "⚠ لا يُرسَل العرض قبل اعتماده. احفظه مسودة ثم قدّمه من «مسار التوظيف» ← «اعتماد العروض»."
                        : "⚠ The offer cannot be sent before approval. Save it as a draft, then submit it in «Recruitment workflow» ← «Offer approvals».", false);
                    return;
                }

                // Each date becomes a quoted yyyy-MM-dd literal, or the bare word NULL when the
                // picker is empty, so it can be dropped straight into the SQL.
                string sOfferD= dpOfferDate.SelectedDate.HasValue ? $"'{dpOfferDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                string sStart = dpStartDate.SelectedDate.HasValue ? $"'{dpStartDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                string sExp   = dpExpiry.SelectedDate.HasValue    ? $"'{dpExpiry.SelectedDate.Value:yyyy-MM-dd}'"   : "NULL";

                // Same parsing as Salary_Changed, so the total saved equals the total shown;
                // unparseable boxes save as 0.
                double.TryParse(txtBaseSalary.Text,  out double b);
                double.TryParse(txtHousing.Text,     out double h);
                double.TryParse(txtTransport.Text,   out double t);
                double.TryParse(txtOtherAllow.Text,  out double o);
                double total = b + h + t + o;
                string sCurr  = cmbCurrency.SelectedValue as string ?? "QAR";
                string sCycle = cmbPayCycle.SelectedValue as string ?? "Monthly";
                // sProb is one of the probation Codes and is written unquoted into a numeric
                // column.
                string sProb  = cmbProbation.SelectedValue as string ?? "3";
                string sCTyp  = cmbContractType.SelectedValue as string ?? "FullTime";
                string sSched = cmbWorkSchedule.SelectedValue as string ?? "5Days";
                string sBenef = txtBenefits.Text.Trim().Replace("'","''");
                string sConds = txtConditions.Text.Trim().Replace("'","''");
                string sNote  = txtNotes.Text.Trim().Replace("'","''");

                // Decided from _editingCode, not from the code box, so an edited code does not
                // change which row is updated.
                bool isEdit = !string.IsNullOrEmpty(_editingCode);
                // CleanStr strips every N' and single quote from the already escaped values, e.g.
                // sPost N'P001' becomes P001 and NULL becomes an empty string; the date fields
                // keep their quoted or NULL text.
                var syncValues = new {
                    offer_code = CleanStr(sCode), candidate_id = CleanStr(sCand2), posting_id = CleanStr(sPost),
                    department_id = CleanStr(sDept), job_title = CleanStr(sTitle), status = sStatus,
                    offer_date = sOfferD, base_salary = b, housing_allowance = h,
                    transport_allowance = t, other_allowance = o, total_package = total,
                    currency = sCurr, pay_cycle = sCycle, start_date = sStart, expiry_date = sExp,
                    probation_months = sProb, contract_type = sCTyp, work_schedule = sSched,
                    benefits = sBenef, conditions = sConds, notes = sNote
                };

                if (isEdit)
                {
                    // The row is located by the code the page was opened or first inserted with,
                    // not by the current content of the code box.
                    string rc = _editingCode.Replace("'","''");
	                    DatabaseHelper.ExecuteNonQuery($@"
	                        UPDATE job_offers SET
	                            candidate_id        = N'{sCand2}',
	                            posting_id          = {sPost},
	                            department_id       = {sDept},
	                            job_title           = N'{sTitle}',
	                            status              = N'{sStatus}',
	                            offer_date          = {sOfferD},
	                            base_salary         = {b},
	                            housing_allowance   = {h},
	                            transport_allowance = {t},
	                            other_allowance     = {o},
	                            total_package       = {total},
	                            currency            = N'{sCurr}',
	                            pay_cycle           = N'{sCycle}',
	                            start_date          = {sStart},
	                            expiry_date         = {sExp},
	                            probation_months    = {sProb},
	                            contract_type       = N'{sCTyp}',
	                            work_schedule       = N'{sSched}',
	                            benefits            = N'{sBenef}',
	                            conditions          = N'{sConds}',
	                            notes               = N'{sNote}',
	                            Iding               = {App.UserCode},
	                            pc_nm               = N'{Environment.MachineName}'
	                        WHERE offer_code = N'{rc}'  ");
	                    // Reports the update with id 0 and the same object as both value
	                    // arguments.
	                    _syncService?.TrackUpdate("job_offers", 0, syncValues, syncValues);

                    // If not draft: mark candidate as Offered (unless already Hired)
                    if (sStatus != "Draft")
                    {
                        // A non-draft save also moves the candidate to Offered, unless the
                        // candidate is already Hired.
                        MarkCandidateOffered(sCand2);
                    }
                }
                else
                {
	                    // company_id, created_by and Iding are set only on insert; created_by and
	                    // Iding both take App.UserCode.
	                    DatabaseHelper.ExecuteNonQuery($@"
	                        INSERT INTO job_offers
	                            (offer_code, candidate_id, posting_id, department_id,
	                             job_title, status, offer_date,
	                             base_salary, housing_allowance, transport_allowance,
	                             other_allowance, total_package,
	                             currency, pay_cycle, start_date, expiry_date,
	                             probation_months, contract_type, work_schedule,
	                             benefits, conditions, notes,
	                             company_id, created_by, Iding, pc_nm)
	                        VALUES
	                            (N'{sCode}', N'{sCand2}', {sPost}, {sDept},
	                             N'{sTitle}', N'{sStatus}', {sOfferD},
	                             {b}, {h}, {t},
	                             {o}, {total},
	                             N'{sCurr}', N'{sCycle}', {sStart}, {sExp},
	                             {sProb}, N'{sCTyp}', N'{sSched}',
	                             N'{sBenef}', N'{sConds}', N'{sNote}',
	                             {cId}, {App.UserCode}, {App.UserCode}, N'{Environment.MachineName}')");
	                    // After the first insert the page switches to edit mode, so pressing save
	                    // again updates this row instead of inserting a duplicate code.
	                    _editingCode = code;
	                    if (_syncService != null)
	                    {
	                        // The new row's Id is read as MAX(Id) after the insert and is queried
	                        // only when a sync service exists.
	                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM job_offers");
	                        _syncService.TrackInsert("job_offers", newId, syncValues);
	                    }

                    if (sStatus != "Draft") MarkCandidateOffered(sCand2);
                }

                // Only non-draft saves close the page; a draft save keeps it open for further
                // editing.
                bool wasDraft = sStatus == "Draft";
                UpdateStatus(_language == 0
                    ? (wasDraft ? "تم حفظ المسودة" : "تم حفظ وإرسال العرض")
                    : (wasDraft ? "Draft saved" : "Offer saved & sent"), true);
                if (!wasDraft) CloseParentWindow();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Turns a combo's selection into SQL text: "P1" gives N'P1', a value with a quote such as
        /// A'B gives N'A''B', and the empty placeholder gives NULL.
        /// </summary>
        private string ComboVal(ComboBox cmb)
        {
            string v = cmb.SelectedValue as string ?? "";
            return !string.IsNullOrEmpty(v) ? "N'" + v.Replace("'","''") + "'" : "NULL";
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally, owned by the window hosting this page when one can be found; a
            // failure to set the owner is ignored.
            var win = new Work_Hub.Windows.JobOfferHelpWindow(_language);
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; it stays in memory with its data intact.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => CloseParentWindow();
        /// <summary>
        /// Tries the closing routes in order: a Window stored in Tag, the desktop host's
        /// CloseCurrentPage, the hosting window itself, and finally detaching from a ContentControl
        /// parent.
        /// </summary>
        private void CloseParentWindow()
        {
            if (Tag is Window tw) { tw.Close(); return; }
            var win = Window.GetWindow(this);
            if (win is desktop d) d.CloseCurrentPage();
            else if (win != null) win.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ============================================================
        // Mark candidate as Offered (respects Hired status)
        // ============================================================
        private void MarkCandidateOffered(string sCand)
        {
            try
            {
	                // Candidates with status Hired are left unchanged; ISNULL lets a NULL status
	                // be updated as well. Rejected or Withdrawn candidates are not excluded here.
	                int rows = DatabaseHelper.ExecuteNonQuery(
	                    "UPDATE candidates SET status = N'Offered', modified_date = GETDATE(), " +
	                    $"Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}' " +
	                    "WHERE candidate_code = N'" + sCand + "' " +
	                    "AND ISNULL(status,'') NOT IN ('Hired')");
	                // The sync service is told only when a row actually changed; the doubled
	                // quotes are turned back to single ones so it receives the plain candidate
	                // code.
	                if (rows > 0)
	                    _syncService?.TrackUpdate("candidates", 0,
	                        new { candidate_code = sCand.Replace("''","'") },
	                        new { candidate_code = sCand.Replace("''","'"), status = "Offered" });
	            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// ok picks the success or error indicator color; the message always goes to txtStatus even
        /// if the toast fails.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); }
            catch { }
            txtStatus.Text   = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter
                .ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brushes in this control's own Resources, so elements that reference these keys
        /// dynamically repaint without reloading; mainGrid's background is set directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex color string and wraps it in a new SolidColorBrush on each call.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets text flow and every caption from _language; called once from the constructor, with
        /// no live switching.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // FlowDirection is set on the whole control, so all child layout mirrors for Arabic.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text       = ar ? "عرض وظيفي" : "Job Offer";
            txtPageSubtitle.Text    = ar ? "إنشاء وتعديل العروض الوظيفية" : "Create and edit job offers";
            lblSec1.Text            = ar ? "بيانات العرض" : "Offer Details";
            lblCode.Text            = ar ? "كود العرض" : "Offer Code";
            lblStatus.Text          = ar ? "الحالة" : "Status";
            lblOfferDate.Text       = ar ? "تاريخ العرض" : "Offer Date";
            lblCandidate.Text       = ar ? "المرشح" : "Candidate";
            lblPosting.Text         = ar ? "الإعلان الوظيفي" : "Job Posting";
            lblJobTitle.Text        = ar ? "المسمى الوظيفي" : "Job Title";
            lblDepartment.Text      = ar ? "القسم" : "Department";
            lblInfoRating.Text      = ar ? "التقييم" : "Rating";
            lblInfoExp.Text         = ar ? "الخبرة" : "Exp";
            lblInfoGrade.Text       = ar ? "تقدير المقابلة" : "Int. Grade";
            lblInfoRec.Text         = ar ? "التوصية" : "Recommend";
            lblSec2.Text            = ar ? "الراتب والتعويضات" : "Salary & Compensation";
            lblBaseSalary.Text      = ar ? "الراتب الأساسي" : "Base Salary";
            lblHousing.Text         = ar ? "بدل السكن" : "Housing";
            lblTransport.Text       = ar ? "بدل النقل" : "Transport";
            lblOtherAllow.Text      = ar ? "بدلات أخرى" : "Other";
            lblCurrency.Text        = ar ? "العملة" : "Currency";
            lblPayCycle.Text        = ar ? "دورة الدفع" : "Pay Cycle";
            lblTotalPkg.Text        = ar ? "إجمالي الحزمة الشهرية:" : "Total Monthly Package:";
            lblSec3.Text            = ar ? "التواريخ والشروط" : "Dates & Conditions";
            lblStartDate.Text       = ar ? "تاريخ البدء" : "Start Date";
            lblExpiry.Text          = ar ? "انتهاء العرض" : "Offer Expiry";
            lblProbation.Text       = ar ? "فترة التجربة" : "Probation";
            lblContractType.Text    = ar ? "نوع العقد" : "Contract";
            lblWorkSchedule.Text    = ar ? "جدول العمل" : "Work Schedule";
            lblBenefits.Text        = ar ? "المزايا" : "Benefits";
            lblConditions.Text      = ar ? "الشروط" : "Conditions";
            lblNotes.Text           = ar ? "ملاحظات" : "Notes";
            txtDraftBtn.Text        = ar ? "📝 حفظ مسودة" : "📝 Save Draft";
            txtSaveBtn.Text         = ar ? "📨 حفظ وإرسال" : "📨 Save & Send";
            txtStatus.Text          = ar ? "جاهز" : "Ready";
        }
    }
}
