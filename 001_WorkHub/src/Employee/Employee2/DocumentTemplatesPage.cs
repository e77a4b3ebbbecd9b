/*
 * Lets a user create, edit, soft-delete and seed bilingual text templates (Arabic and English
 * bodies with placeholder tokens) stored per company in the document_templates table. The
 * constructor checks access, makes sure the margin column exists, builds the placeholder chips and
 * the font, field-size and margin lists, then loads the company's non-deleted rows into _items,
 * which is bound to the grid. Choosing a grid row copies it into the form and sets _editCode.
 * Saving uses that code to choose between an UPDATE and a generated-code INSERT, then reloads and
 * clears the form. When a SyncService could be created, each insert, update and delete is also
 * reported to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows.Employee;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>صفحة تكوين القوالب النصية للطلبات والإقرارات (تُطبع لاحقاً من شاشة الموظف)</summary>
    public partial class DocumentTemplatesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used in every query on this page, including the INSERT batches passed to
        /// GenerateSequentialCode.
        /// </summary>
        private const string TABLE_NAME = "document_templates";
        /// <summary>
        /// Bound once as the grid's ItemsSource; LoadData clears and refills it in place, so the
        /// grid follows every reload without being rebound.
        /// </summary>
        private readonly ObservableCollection<TemplateItem> _items = new();
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws, and every use
        /// checks for null, so the page still works without sync.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Body box that last had focus; both chip insertion and selection formatting act on it. It
        /// starts as the Arabic body.
        /// </summary>
        private TextBox _lastBody;
        /// <summary>
        /// False while the constructor fills the combos, so the SelectionChanged raised by setting
        /// cmbFieldSize.SelectedIndex does not rewrite the template bodies.
        /// </summary>
        private bool _fmtReady;
        /// <summary>
        /// Code of the template loaded in the form; empty means new-entry mode. Save uses it to
        /// choose UPDATE or INSERT, and Delete does nothing while it is empty.
        /// </summary>
        private string _editCode = "";

        public DocumentTemplatesPage()
        {
            InitializeComponent();
            // Without access the constructor returns here, so no handlers are attached, no lists
            // are built and no data is loaded.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // Runs on Loaded so the per-button permissions are applied once the buttons exist in
            // the visual tree.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "employees");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A failure to create the sync service is swallowed; saving then goes only to the
            // database.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // تتبّع مربع النص الأخير الذي حصل على التركيز (لإدراج الحقول فيه)
            _lastBody = txtBodyAr;
            // Each body box claims _lastBody on focus, so clicking a chip (which takes focus
            // itself) still targets the body edited last.
            txtBodyAr.GotFocus += (_, _) => _lastBody = txtBodyAr;
            txtBodyEn.GotFocus += (_, _) => _lastBody = txtBodyEn;

            // تنسيق الحقول المُدرَجة — قابل للتطبيق على حقل محدد أو على القالب كله
            cmbFieldSize.SelectionChanged += (_, _) => { if (_fmtReady) ApplyFieldFormatToExisting(); };
            chkFieldBold.Click += (_, _) => ApplyFieldFormatToExisting();

            // الهامش قد يكون جدولاً قديماً بدونه — أضف العمود إن لم يكن موجوداً
            try
            {
                // COL_LENGTH returns NULL when the column is missing, so the ALTER runs only on
                // tables without page_margin_cm and gives new rows a 0.5 default. Errors are
                // ignored because ReadMargin also copes with the column being absent.
                DatabaseHelper.ExecuteNonQuery(
                    "IF COL_LENGTH('document_templates','page_margin_cm') IS NULL " +
                    "ALTER TABLE document_templates ADD page_margin_cm DECIMAL(4,2) DEFAULT 0.5");
            }
            catch { }

            // The lists must be filled before BtnNew_Click below, which selects default items in
            // them.
            BuildPlaceholderChips();
            BuildFontControls();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Binding comes before LoadData so the first rows appear as they are added.
            dgData.ItemsSource = _items;
            LoadData();
            // Starts in new-entry mode with default size 13, black colour and a 0.5 cm margin.
            BtnNew_Click(null, null); // حالة إدخال قالب جديد فارغ
            // Set last, so the combo changes made during setup did not trigger reformatting.
            _fmtReady = true;
        }

        /// <summary>
        /// يطبّق حجم الحقل/عريضته على الرموز — إن حُدّد مقطع من النص
        /// فيُطبَّق عليه فقط، وإلا فعلى القالب كله (يعمل على نص العربي والإنجليزية معاً).
        /// التنسيق يُحفظ داخل الرمز نفسه.
        /// </summary>
        private void ApplyFieldFormatToExisting()
        {
            // An empty Tag is the "same as text" entry, meaning no explicit size.
            string size = (cmbFieldSize.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            bool bold = chkFieldBold.IsChecked == true;
            // Falls back to the Arabic body if nothing has claimed focus.
            TextBox tb = _lastBody ?? txtBodyAr;
            int changed = 0;

            // With a selection, only tokens inside that range of the focused box are changed. The
            // other language's body is left alone.
            if (tb.SelectionLength > 0) // طبّق على المحدد فقط
            {
                int ss = tb.SelectionStart;
                int sl = tb.SelectionLength;
                // Returns the rewritten text and how many tokens it changed; a count of 0 leaves
                // the box untouched.
                var (text, cnt) = DeclarationHelper.ApplyTokenFormat(tb.Text, ss, sl, size, bold);
                if (cnt > 0)
                {
                    tb.Text = text;
                    // Widens the selection by 8 characters per changed token so it still covers
                    // the reformatted range, clamped to the end of the text. For example, start
                    // 10, length 20 and 2 tokens gives Min(36, Length - 10).
                    tb.Select(ss, Math.Min(sl + 8 * cnt, text.Length - ss)); // يبقى المحدد
                }
                changed = cnt;
            }
            else // طبّق على القالب كله (النصين معاً — الرموز واحدة)
            {
                // Without a selection, both bodies are processed with an empty range, which the
                // helper treats as the whole text.
                foreach (var tb2 in new[] { txtBodyAr, txtBodyEn })
                {
                    var (text, cnt) = DeclarationHelper.ApplyTokenFormat(tb2.Text, 0, 0, size, bold);
                    if (cnt > 0)
                    {
                        // Replacing Text resets the caret, so the old position is restored,
                        // clamped in case the text became shorter.
                        int caret = tb2.CaretIndex;
                        tb2.Text = text;
                        tb2.CaretIndex = Math.Min(caret, text.Length);
                    }
                    changed += cnt;
                }
            }

            // Reports only when at least one token changed. The change lives only in the text
            // boxes until the template is saved.
            if (changed > 0) UpdateStatus(_language == 0
                ? $"تم تطبيق التنسيق على {changed} حقل — احفظ القالب لاعتماده"
                : $"Formatting applied to {changed} field(s) — save the template to keep it", true);
        }

        // ─────────────────────────────────────────────
        // الحقول (Placeholders)
        // ─────────────────────────────────────────────
        private void BuildPlaceholderChips()
        {
            // Cleared first because ApplyLanguage rebuilds the chips, and they would otherwise be
            // duplicated.
            pnlPlaceholders.Children.Clear();
            // The fourth element of each placeholder entry is not used here. The chip's Tag keeps
            // the first element, which PlaceholderChip_Click matches against the entries' ar value
            // to find the English form.
            foreach (var (token, ar, en, _) in DeclarationHelper.Placeholders)
            {
                string label = _language == 0 ? ar : en;
                // رقم الموظف يُعرض بالاسم المُفعّل في الإعدادات (فهو نفسه المُدرَج في القوالب)
                if (token == "{كود_الموظف}")
                {
                    // If reading EmpNoDisplay.Enabled throws, the label falls back to the "code"
                    // wording.
                    bool empNo = false;
                    try { empNo = EmpNoDisplay.Enabled; } catch { }
                    label = empNo ? (_language == 0 ? "رقم الموظف" : "Employee No")
                                  : (_language == 0 ? "كود الموظف" : "Employee Code");
                }
                // Chip colours are fixed hex values and do not follow the dark or light theme.
                var chip = new Button
                {
                    Content = label,
                    Tag = token,
                    Margin = new Thickness(3),
                    Padding = new Thickness(8, 3, 8, 3),
                    FontSize = 12,
                    Cursor = Cursors.Hand,
                    Background = TB("#E0F2FE"),
                    Foreground = TB("#075985"),
                    BorderBrush = TB("#7DD3FC"),
                    BorderThickness = new Thickness(1)
                };
                chip.Click += PlaceholderChip_Click;
                pnlPlaceholders.Children.Add(chip);
            }
        }

        /// <summary>هامش القالب بالسنتيمتر (افتراضي 0.5)</summary>
        internal static decimal ReadMargin(DataRow r)
        {
            // Returns the stored margin only when the column exists, is not NULL, parses with the
            // invariant culture and is above zero; anything else gives 0.5. For example, a stored
            // 1.50 gives 1.50, while 0 or a missing column gives 0.5.
            try
            {
                if (r.Table.Columns.Contains("page_margin_cm")
                    && r["page_margin_cm"] != DBNull.Value
                    && decimal.TryParse(Convert.ToString(r["page_margin_cm"], System.Globalization.CultureInfo.InvariantCulture),
                        System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var m)
                    && m > 0)
                    return m;
            }
            catch { }
            return 0.5m;
        }

        /// <summary>
        /// Decimal equality ignores scale, so a 1.50 read from DECIMAL(4,2) matches the 1.5 item. A
        /// value not in Margins, such as 0.75, falls back to the first item, 0.5.
        /// </summary>
        private void SetMargin(decimal m)
        {
            foreach (ComboBoxItem it in cmbPageMargin.Items)
                if (it.Tag is decimal d && d == m) { cmbPageMargin.SelectedItem = it; return; }
            cmbPageMargin.SelectedIndex = 0;
        }
        /// <summary>
        /// Returns 0.5 when nothing is selected.
        /// </summary>
        private decimal GetMargin() =>
            (cmbPageMargin.SelectedItem as ComboBoxItem)?.Tag is decimal m ? m : 0.5m;
        /// <summary>
        /// The invariant culture keeps "." as the decimal separator in the SQL text whatever the
        /// machine culture is. For example, 0.5 gives "0.5", 1.5 gives "1.5" and 2 gives "2.0".
        /// </summary>
        private string MarginSql() => GetMargin().ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture);

        // ─────────────────────────────────────────────
        // حجم خط القالب ولونه (يُحفظان في body_font_size / body_color)
        // ─────────────────────────────────────────────
        private static readonly (string Ar, string Hex)[] FontColors =
        {
            ("أسود", "#1F2937"), ("كحلي", "#1E3A8A"), ("رمادي", "#475569"),
            ("أخضر", "#166534"), ("بني", "#7C2D12"), ("أزرق", "#1D4ED8")
        };

        /// <summary>
        /// The only selectable margins in cm; the first one is the default and the fallback used by
        /// SetMargin.
        /// </summary>
        private static readonly decimal[] Margins = { 0.5m, 1m, 1.5m, 2m, 2.5m, 3m };

        /// <summary>
        /// Tags carry the stored values (a string size, a decimal margin, a hex colour), and the
        /// Get/Set helpers read and match on those Tags rather than on the displayed text.
        /// </summary>
        private void BuildFontControls()
        {
            // حجم الحقل المُدرَج — الفارغ يعني "مثل نص القالب"
            cmbFieldSize.Items.Clear();
            // The empty-Tag item means an inserted token carries no size of its own.
            cmbFieldSize.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— مثل النص —" : "— Same as text —", Tag = "" });
            foreach (int s in new[] { 12, 14, 16, 18, 20, 22, 24, 28 })
                cmbFieldSize.Items.Add(new ComboBoxItem { Content = s.ToString(), Tag = s.ToString() });
            cmbFieldSize.SelectedIndex = 0;

            // هامش الصفحة (سم)
            cmbPageMargin.Items.Clear();
            foreach (decimal m in Margins)
                cmbPageMargin.Items.Add(new ComboBoxItem { Content = m.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), Tag = m });
            cmbPageMargin.SelectedIndex = 0;

            cmbFontSize.Items.Clear();
            foreach (int s in new[] { 10, 11, 12, 13, 14, 16, 18, 20, 22, 24 })
                cmbFontSize.Items.Add(new ComboBoxItem { Content = s.ToString(), Tag = s.ToString() });

            cmbFontColor.Items.Clear();
            // In Arabic the colour name is shown; in English the hex code is shown, because
            // FontColors holds only Arabic names.
            foreach (var (ar, hex) in FontColors)
                cmbFontColor.Items.Add(new ComboBoxItem { Content = _language == 0 ? ar : hex, Tag = hex });
        }

        /// <summary>
        /// Sizes are compared as strings against the Tag. A size not in the list, such as 15, falls
        /// back to the item at index 3.
        /// </summary>
        private void SetFontSize(int size)
        {
            foreach (ComboBoxItem it in cmbFontSize.Items)
                if ((it.Tag)?.ToString() == size.ToString()) { cmbFontSize.SelectedItem = it; return; }
            cmbFontSize.SelectedIndex = 3; // 13
        }

        /// <summary>
        /// Matching ignores case, so a stored "#1f2937" still selects the black item.
        /// </summary>
        private void SetFontColor(string hex)
        {
            foreach (ComboBoxItem it in cmbFontColor.Items)
                if (string.Equals((it.Tag)?.ToString(), hex, StringComparison.OrdinalIgnoreCase)) { cmbFontColor.SelectedItem = it; return; }
            cmbFontColor.SelectedIndex = 0; // أسود افتراضي
        }

        /// <summary>
        /// Defaults match BtnNew_Click: 13 and the black entry of FontColors.
        /// </summary>
        private int GetFontSize() =>
            int.TryParse((cmbFontSize.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out var v) ? v : 13;
        private string GetFontColor() =>
            (cmbFontColor.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "#1F2937";

        private void PlaceholderChip_Click(object sender, RoutedEventArgs e)
        {
            // Inserts into the same body box that selection formatting would use.
            TextBox tb = _lastBody ?? txtBodyAr;
            string token = (sender as Button)?.Tag?.ToString() ?? "";
            // للنص الإنجليزي نُدرج الشكل الإنجليزي للرمز
            if (tb == txtBodyEn)
                foreach (var p in DeclarationHelper.Placeholders)
                    if (p.ar == token) { token = p.en; break; }

            // حجم/عريضة الحقل المُدرَج: {اسم_الشركة:16:b}
            string size = (cmbFieldSize.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            bool bold = chkFieldBold.IsChecked == true;
            // A size or bold adds a suffix inside the braces. For example, {اسم_الشركة} with 16
            // and bold becomes {اسم_الشركة:16:b}, bold alone gives {اسم_الشركة:0:b}, and 14 alone
            // gives {اسم_الشركة:14}.
            if (size.Length > 0 || bold)
                token = token.TrimEnd('}') + ":" + (size.Length > 0 ? size : "0") + (bold ? ":b" : "") + "}";

            // Inserts at the caret without replacing any selected text, then moves the caret past
            // the token and returns focus to the box.
            int pos = tb.CaretIndex;
            tb.Text = tb.Text.Insert(pos, token);
            tb.CaretIndex = pos + token.Length;
            tb.Focus();
        }

        // ─────────────────────────────────────────────
        // تحميل وحفظ
        // ─────────────────────────────────────────────
        private void LoadData()
        {
            // Leaves edit mode, so after a reload a save inserts unless a row is chosen again.
            _items.Clear();
            _editCode = "";
            try
            {
                // is_deleted is cast to lowercase text with NULL treated as '0', so both a bit 1
                // and a text 'true' count as deleted. Rows are limited to the current company and
                // ordered by code.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM {TABLE_NAME} WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} ORDER BY code");
                foreach (DataRow r in dt.Rows)
                {
                    // Every text column is trimmed except the bodies, which keep their spacing and
                    // line breaks.
                    string ar = r["name_ar"]?.ToString()?.Trim() ?? "";
                    string en = r["name_en"]?.ToString()?.Trim() ?? "";
                    // Font size and colour default to 13 and black when their columns are missing
                    // or NULL. A NULL is_active counts as active, and DisplayName falls back to
                    // the other language's name when the current one is empty.
                    _items.Add(new TemplateItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NameAr = ar,
                        NameEn = en,
                        BodyAr = r["body_ar"]?.ToString() ?? "",
                        BodyEn = r["body_en"]?.ToString() ?? "",
                        FontSize = r.Table.Columns.Contains("body_font_size") && r["body_font_size"] != DBNull.Value ? Convert.ToInt32(r["body_font_size"]) : 13,
                        Color = r.Table.Columns.Contains("body_color") && r["body_color"] != DBNull.Value && !string.IsNullOrWhiteSpace(r["body_color"].ToString()) ? r["body_color"].ToString().Trim() : "#1F2937",
                        PageMarginCm = ReadMargin(r),
                        IsActive = r["is_active"] == DBNull.Value || Convert.ToBoolean(r["is_active"]),
                        DisplayName = (_language == 0
                            ? (string.IsNullOrEmpty(ar) ? en : ar)
                            : (string.IsNullOrEmpty(en) ? ar : en))
                    });
                }
                // Shows how many non-deleted templates the company has.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} قالب" : $"{_items.Count} templates";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit mode needs the edit permission and new mode needs the add permission.
            bool edit = !string.IsNullOrEmpty(_editCode);
            if (edit ? !PermissionGate.CanEdit("employees") : !PermissionGate.CanAdd("employees"))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // Guards against a second click while a save is running. The finally block re-enables
            // the button even after the validation returns below.
            if (!btnSave.IsEnabled) return;
            btnSave.IsEnabled = false;
            try
            {
                string ar = txtNameAr.Text?.Trim() ?? "";
                string en = txtNameEn.Text?.Trim() ?? "";
                // Either name is enough, and either non-blank body is enough.
                if (string.IsNullOrEmpty(ar) && string.IsNullOrEmpty(en))
                { msgs.Show(_language == 0 ? "يرجى إدخال اسم القالب" : "Enter template name"); return; }
                string bodyAr = txtBodyAr.Text ?? "";
                string bodyEn = txtBodyEn.Text ?? "";
                if (string.IsNullOrWhiteSpace(bodyAr) && string.IsNullOrWhiteSpace(bodyEn))
                { msgs.Show(_language == 0 ? "يرجى إدخال نص الإقرار" : "Enter declaration body"); return; }

                int active = chkActive.IsChecked == true ? 1 : 0;
                int fSize = GetFontSize();
                string fColor = GetFontColor();

                if (edit)
                {
                    // Text values go in as N'' Unicode literals after SafeString. Rows are matched
                    // by code and company, so the Id is not needed.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            name_ar = N'{DatabaseHelper.SafeString(ar)}',
                            name_en = N'{DatabaseHelper.SafeString(en)}',
                            body_ar = N'{DatabaseHelper.SafeString(bodyAr)}',
                            body_en = N'{DatabaseHelper.SafeString(bodyEn)}',
                            body_font_size = {fSize},
                            body_color = N'{DatabaseHelper.SafeString(fColor)}',
                            page_margin_cm = {MarginSql()},
                            is_active = {active},
                            modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE code = N'{DatabaseHelper.SafeString(_editCode)}' AND company_id={App.CompanyId}");
                    if (_syncService != null)
                    {
                        // The same snapshot is passed as both arguments with id 0, so the row is
                        // identified to the sync service only by the code inside the payload.
                        var data = new { code = _editCode, name_ar = ar, name_en = en, body_ar = bodyAr, body_en = bodyEn, body_font_size = fSize, body_color = fColor, page_margin_cm = GetMargin(), is_active = active == 1 };
                        _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // نولّد الكود ونُدخل السجل في دفعة واحدة — لتفادي سباق التوليد بين مستخدمين متزامنين
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "TPL-", 3, $@"
                        DELETE FROM {TABLE_NAME} WHERE code = @code AND company_id={App.CompanyId} ;
                        INSERT INTO {TABLE_NAME}
                            (code, name_ar, name_en, body_ar, body_en, body_font_size, body_color, page_margin_cm, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code, N'{DatabaseHelper.SafeString(ar)}', N'{DatabaseHelper.SafeString(en)}',
                             N'{DatabaseHelper.SafeString(bodyAr)}', N'{DatabaseHelper.SafeString(bodyEn)}',
                             {fSize}, N'{DatabaseHelper.SafeString(fColor)}', {MarginSql()},
                             {active}, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", scopeFilter: $"company_id={App.CompanyId}");
                    // The new Id is read back by code because GenerateSequentialCode returns only
                    // the code.
                    if (_syncService != null)
                    {
                        int nid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {TABLE_NAME} WHERE code = N'{DatabaseHelper.SafeString(code)}' AND company_id={App.CompanyId}");
                        _syncService.TrackInsert(TABLE_NAME, nid, new { code, name_ar = ar, name_en = en, body_ar = bodyAr, body_en = bodyEn, body_font_size = fSize, body_color = fColor, page_margin_cm = GetMargin(), is_active = active == 1 });
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Reloads the grid and then clears the form, so the next save starts as a new
                // template.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnSave.IsEnabled = true; }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editCode = "";
            txtNameAr.Text = "";
            txtNameEn.Text = "";
            txtBodyAr.Text = "";
            txtBodyEn.Text = "";
            chkActive.IsChecked = true;
            SetFontSize(13);
            SetFontColor("#1F2937");
            SetMargin(0.5m);
            dgData.SelectedItem = null;
            txtNameAr.Focus();
        }

        /// <summary>قوالب إقرارات جاهزة — تُضاف فقط إن لم يوجد قالب بنفس الاسم العربي</summary>
        private static readonly (string Ar, string En, string BodyAr, string BodyEn)[] ReadyTemplates =
        {
            ("خطاب لمن يهمه الأمر", "To Whom It May Concern",
             "إلى من يهمه الأمر\n\nتشهد {اسم_الشركة} بأن السيد/ {اسم_الموظف} — رقم البطاقة {رقم_البطاقة} — يعمل لدينا بوظيفة {المسمى_الوظيفي} بقسم {القسم}، وهو على رأس عمله حتى تاريخه، براتب أساسي قدره {الراتب_الأساسي}.\n\nوقد أُعطيت له هذه الشهادة بناءً على طلبه دون أدنى مسؤولية على الشركة تجاه الغير.\n\nوتفضلوا بقبول فائق الاحترام،،",
             "To Whom It May Concern\n\nThis is to certify that Mr./Ms. {اسم_الموظف} — ID No. {رقم_البطاقة} — is working at {اسم_الشركة} as {المسمى_الوظيفي} in the {القسم} department, and is currently employed with a basic salary of {الراتب_الأساسي}.\n\nThis certificate has been issued upon his/her request without any liability on the company towards third parties.\n\nBest regards,"),
            ("إقرار استلام سيارة", "Vehicle Receipt Acknowledgement",
             "إقرار استلام سيارة\n\nأقر أنا/ {اسم_الموظف} — رقم البطاقة {رقم_البطاقة} — باستلامي السيارة الخاصة بـ {اسم_الشركة} بتاريخ {التاريخ}، وألتزم بالمحافظة عليها واستخدامها في أغراض العمل فقط، وأتحمل المسؤولية الكاملة عن أي مخالفات أو أضرار تنتج عن استخدامي لها.",
             "Vehicle Receipt Acknowledgement\n\nI, {اسم_الموظف} — ID No. {رقم_البطاقة} — acknowledge receiving the company vehicle of {اسم_الشركة} on {التاريخ}. I undertake to keep it in good condition, use it for work purposes only, and bear full responsibility for any violations or damages resulting from my use."),
            ("إقرار تسليم جواز سفر", "Passport Handover Acknowledgement",
             "إقرار تسليم جواز سفر\n\nأقر أنا/ {اسم_الموظف} — رقم الجواز {رقم_الجواز} — بأنني سلّمت جواز سفري إلى {اسم_الشركة} بتاريخ {التاريخ} بمحض إرادتي لحفظه، ولي الحق في استرجاعه عند الطلب.",
             "Passport Handover Acknowledgement\n\nI, {اسم_الموظف} — Passport No. {رقم_الجواز} — acknowledge that I have voluntarily handed over my passport to {اسم_الشركة} on {التاريخ} for safekeeping, and I have the right to retrieve it upon request.")
        };

        /// <summary>
        /// Inserts each ready-made template whose Arabic name is not already used by a non-deleted
        /// template of the company. Running it again adds nothing new.
        /// </summary>
        private void BtnSeed_Click(object s, RoutedEventArgs e)
        {
            if (!PermissionGate.CanAdd("employees")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                int added = 0;
                foreach (var t in ReadyTemplates)
                {
                    // The duplicate check uses only the Arabic name; a differing English name does
                    // not make a template count as new.
                    if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND company_id={App.CompanyId} AND name_ar=N'{DatabaseHelper.SafeString(t.Ar)}'") > 0) continue;
                    // Seeded rows use size 13, black and active, and they leave page_margin_cm to
                    // the column default.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "TPL-", 3, $@"
                        DELETE FROM {TABLE_NAME} WHERE code = @code AND company_id={App.CompanyId} ;
                        INSERT INTO {TABLE_NAME}
                            (code, name_ar, name_en, body_ar, body_en, body_font_size, body_color, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code, N'{DatabaseHelper.SafeString(t.Ar)}', N'{DatabaseHelper.SafeString(t.En)}',
                             N'{DatabaseHelper.SafeString(t.BodyAr)}', N'{DatabaseHelper.SafeString(t.BodyEn)}',
                             13, N'#1F2937', 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", scopeFilter: $"company_id={App.CompanyId}");
                    if (_syncService != null)
                    {
                        int nid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM {TABLE_NAME} WHERE code = N'{DatabaseHelper.SafeString(code)}' AND company_id={App.CompanyId}");
                        _syncService.TrackInsert(TABLE_NAME, nid, new { code, name_ar = t.Ar, name_en = t.En, body_ar = t.BodyAr, body_en = t.BodyEn, body_font_size = 13, body_color = "#1F2937", is_active = true });
                    }
                    added++;
                }
                // The count reports only the templates actually inserted in this run.
                LoadData();
                UpdateStatus(_language == 0 ? $"✅ تم إضافة {added} قالب جاهز" : $"✅ Added {added} ready templates", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing unless a template is loaded into the form.
            if (string.IsNullOrEmpty(_editCode)) return;
            // Deletion is a soft-delete UPDATE, so it checks the edit permission and not a delete
            // permission.
            if (!PermissionGate.CanEdit("employees")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا القالب؟" : "Delete this template?")) return;
            try
            {
                // Only is_deleted is set. LoadData's filter then hides the row, while it stays in
                // the table.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{DatabaseHelper.SafeString(_editCode)}' AND company_id={App.CompanyId}");
                // Reported as an update carrying is_deleted = true, keyed by code.
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editCode }, new { code = _editCode, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A null selection, such as the one set by BtnNew_Click, leaves the form as it is.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is TemplateItem i)
            {
                // Setting _editCode switches Save to UPDATE for this code.
                _editCode = i.Code;
                txtNameAr.Text = i.NameAr;
                txtNameEn.Text = i.NameEn;
                txtBodyAr.Text = i.BodyAr;
                txtBodyEn.Text = i.BodyEn;
                SetFontSize(i.FontSize);
                SetFontColor(i.Color);
                SetMargin(i.PageMarginCm);
                chkActive.IsChecked = i.IsActive;
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Shown modally and owned by the page's window, using the page's language and theme.
            var help = new DocumentTemplatesHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Only hides the page, so the form contents and edit mode stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host window the page is closed through the host; otherwise it is
            // detached from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so that the status line and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Part of IThemeable. Refreshing the grid items makes existing rows redraw with the new
        /// theme styles.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
            // Refresh can throw while the grid is in an edit or add transaction, so the error is
            // ignored.
            try { dgData.Items.Refresh(); } catch { }
        }

        private void ApplyLanguage()
        {
            // Sets every label and button text and the layout direction; the chips are rebuilt
            // afterwards because their labels depend on the language too.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قوالب الطلبات والإقرارات";
                txtPageSubtitle.Text = "تكوين قوالب الإقرارات وحفظها للطباعة من ملف الموظف";
                lblListTitle.Text = "القوالب المحفوظة";
                colCode.Header = "الكود";
                colName.Header = "اسم القالب";
                lblNameAr.Text = "اسم القالب (عربي) *";
                lblNameEn.Text = "اسم القالب (إنجليزي)";
                lblBodyAr.Text = "نص الإقرار (عربي) *";
                lblBodyEn.Text = "نص الإقرار (إنجليزي)";
                lblFontSize.Text = "حجم الخط:";
                lblFontColor.Text = "لون الخط:";
                lblFieldSize.Text = "حجم الحقل المُدرَج:";
                chkFieldBold.Content = "عريض";
                lblPageMargin.Text = "هامش الصفحة (سم):";
                lblPlaceholdersTitle.Text = "الحقول المتاحة (اضغط لإدراجها في النص):";
                chkActive.Content = "نشط";
                btnSave.Content = "💾 حفظ";
                btnNew.Content = "➕ جديد";
                btnSeed.Content = "📋 قوالب جاهزة";
                btnDelete.Content = "🗑 حذف";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Request & Declaration Templates";
                txtPageSubtitle.Text = "Configure declaration templates and print them from the employee profile";
                lblListTitle.Text = "Saved Templates";
                colCode.Header = "Code";
                colName.Header = "Template Name";
                lblNameAr.Text = "Template Name (Ar) *";
                lblNameEn.Text = "Template Name (En)";
                lblBodyAr.Text = "Declaration Body (Ar) *";
                lblBodyEn.Text = "Declaration Body (En)";
                lblFontSize.Text = "Font Size:";
                lblFontColor.Text = "Font Color:";
                lblFieldSize.Text = "Inserted field size:";
                chkFieldBold.Content = "Bold";
                lblPageMargin.Text = "Page margin (cm):";
                lblPlaceholdersTitle.Text = "Available fields (click to insert):";
                chkActive.Content = "Active";
                btnSave.Content = "💾 Save";
                btnNew.Content = "➕ New";
                btnSeed.Content = "📋 Ready Templates";
                btnDelete.Content = "🗑 Delete";
                txtStatus.Text = "Ready";
            }
            // إعادة بناء الحقول باللغة الحالية
            BuildPlaceholderChips();
        }
        /// <summary>
        /// Turns a hex string into a new brush; ConvertFromString throws on text it cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
