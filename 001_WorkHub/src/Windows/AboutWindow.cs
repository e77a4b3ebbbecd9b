using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    /// <summary>عن البرنامج: الإصدار، الشركة، الخطة، قاعدة البيانات، واتفاقية الترخيص.</summary>
    public class AboutWindow : ToolPageBase
    {
        public AboutWindow()
            : base("ℹ️", "#3B82F6", "عن البرنامج", "About", "معلومات الإصدار والاشتراك", "Version and subscription information")
        {
            string version = "";
            // If the version cannot be read, the string stays empty and Add shows it as a dash.
            try { version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? ""; } catch { }
            // Prefers the company name in the UI language and falls back to the other language
            // when that one is empty.
            string company = Ar ? (string.IsNullOrEmpty(App.CompanyNameAr) ? App.CompanyNameEn : App.CompanyNameAr)
                                : (string.IsNullOrEmpty(App.CompanyNameEn) ? App.CompanyNameAr : App.CompanyNameEn);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            int row = 0;
            // Appends one auto-height row, with the label in the 200 px column and the value in
            // the star column. Blank values are shown as "—".
            void Add(string label, string value)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var l = Label(label); Grid.SetRow(l, row); grid.Children.Add(l);
                var v = Themed(new TextBlock { Text = string.IsNullOrWhiteSpace(value) ? "—" : value, FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 8, 0, 3), TextWrapping = TextWrapping.Wrap }, "ValueForegroundBrush");
                Grid.SetRow(v, row); Grid.SetColumn(v, 1); grid.Children.Add(v);
                row++;
            }
            Add(Ar ? "البرنامج" : "Program", "Work Hub");
            Add(Ar ? "الإصدار" : "Version", version);
            Add(Ar ? "الشركة" : "Company", company);
            // A company id of zero or less is shown as a dash.
            Add(Ar ? "كود الشركة" : "Company code", App.CompanyId > 0 ? App.CompanyId.ToString() : "");
            Add(Ar ? "الخطة" : "Plan", App.CurrentPlan.ToString());
            Add(Ar ? "الحد الأقصى للموظفين" : "Employee limit", SubscriptionHelper.EffectiveMaxEmployees().ToString());
            Add(Ar ? "المستخدم" : "User", App.UserName);
            Add(Ar ? "الخادم / قاعدة البيانات" : "Server / database", App.ServerName + " / " + App.DatabaseName);
            Add(Ar ? "الجهاز" : "Computer", System.Environment.MachineName);
            Body.Children.Add(grid);

            var buttons = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
            buttons.Children.Add(Btn(Ar ? "📜 اتفاقية الترخيص" : "📜 Licence Agreement", "#475569", (s, e) =>
            {
                var w = new LicenseAgreementWindow(false, Ar);
                // A failure to set the owner is ignored so the licence dialog still opens.
                try { w.Owner = Window.GetWindow(this); } catch { }
                w.ShowDialog();
            }));
            Body.Children.Add(buttons);
            // The year is taken from the clock when the window is built.
            Body.Children.Add(Label("© " + System.DateTime.Today.Year + " Work Hub. " + (Ar ? "جميع الحقوق محفوظة." : "All rights reserved.")));
        }

        protected override List<(string, string)> HelpSections() => Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "تعرض إصدار البرنامج المثبّت، وبيانات الشركة، وخطة الاشتراك الحالية وحدّ الموظفين، والخادم وقاعدة البيانات المتصل بها."),
                ("الترقية والتجديد", "تغيير الخطة يتم من «ملف الشركة»، ولا تتغير الخطة إلا بعد تأكيد بوابة الدفع أن الفاتورة مدفوعة."),
                ("الدعم", "عند التواصل مع الدعم اذكر رقم الإصدار وكود الشركة الظاهرين هنا.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "Shows the installed version, the company details, the current subscription plan and employee limit, and the server and database in use."),
                ("Upgrade and renewal", "The plan is changed from «Company Profile»; it changes only after the payment provider confirms that the invoice is paid."),
                ("Support", "When contacting support, give the version and company code shown here.")
            };
    }
}
