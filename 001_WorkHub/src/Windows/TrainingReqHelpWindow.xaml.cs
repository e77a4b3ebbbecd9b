/*
 * Shows a help dialog explaining the training requests screen. The constructor chooses between
 * Arabic right-to-left text and English left-to-right text, then writes a title, a subtitle, the
 * OK caption and three headed sections. ApplyTheme is optional and, when asked for dark mode,
 * replaces five brushes held in the window's resources. Both buttons simply close the dialog.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingReqHelpWindow : Window
    {
        /// <summary>
        /// The choice is binary. Only 0 gives Arabic, and any other integer, 2 included, gives
        /// English rather than an error.
        /// </summary>
        public TrainingReqHelpWindow(int language = 0)
        {
            // The named controls used below exist only after the XAML has been loaded here. Moving
            // the text assignments above this call would throw.
            InitializeComponent();
            if (language == 0)
            {
                // Right-to-left flow mirrors the layout for the Arabic strings. The English branch
                // resets it to left-to-right explicitly instead of relying on the default.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - طلبات التدريب";
                txtSubtitle.Text = "Training Requests";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة طلبات التدريب تدير دورة حياة طلبات التدريب.\n\nالبيانات من جدول training_requests مع ربط:\n— employees (الموظف مقدم الطلب)\n— training_categories (تصنيف التدريب)\n\n6 مؤشرات KPI: إجمالي، قيد الانتظار، موافق، مرفوض، مكتمل، إجمالي التكلفة المقدرة.";
                lblS2.Text = "سير العمل والموافقات";
                // This is fixed descriptive text. The statuses, colours and approval rule it lists
                // are not enforced or checked anywhere in this window.
                txtS2.Text = "5 حالات للطلب:\n⏳ قيد الانتظار (Pending) — أصفر: طلب جديد ينتظر القرار\n✅ موافق (Approved) — أخضر: تمت الموافقة\n❌ مرفوض (Rejected) — أحمر: تم الرفض\n🏁 مكتمل (Completed) — أزرق: تم تنفيذ التدريب\n⬜ ملغي (Cancelled) — رمادي\n\n3 مستويات أولوية ملونة: عالي (أحمر)، عادي (أزرق)، منخفض (رمادي)\n\nأزرار الموافقة/الرفض تعمل فقط على الطلبات المعلقة.";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 'طلب جديد' يفتح نموذج تقديم طلب تدريب\n💡 النقر المزدوج يفتح الطلب للتعديل\n💡 انقر بطاقات KPI لفلترة حسب الحالة\n💡 فلتر التصنيف والبحث متوفران\n💡 يُسجل المعتمِد وتاريخ الاعتماد تلقائياً\n💡 التصدير يحفظ القائمة المُفلترة";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Requests";
                txtSubtitle.Text = "Training Requests Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Training Requests manages the lifecycle of training requests.\n\nData from training_requests joined with:\n— employees (requesting employee)\n— training_categories (training category)\n\n6 KPIs: Total, Pending, Approved, Rejected, Completed, Total Estimated Cost.";
                lblS2.Text = "Workflow & Approvals";
                txtS2.Text = "5 request statuses:\n⏳ Pending — Yellow: new request awaiting decision\n✅ Approved — Green: approved\n❌ Rejected — Red: rejected\n🏁 Completed — Blue: training executed\n⬜ Cancelled — Gray\n\n3 color-coded priority levels: High (red), Normal (blue), Low (gray)\n\nApprove/Reject buttons only work on Pending requests.";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 'New Request' opens training request form\n💡 Double-click opens request for editing\n💡 Click KPI cards to filter by status\n💡 Category filter and search available\n💡 Approver and approval date logged automatically\n💡 Export saves filtered list";
            }
        }

        /// <summary>
        /// A call with false is a no-op. Light colours come from whatever the XAML defines, and a
        /// window that was switched to dark cannot be switched back through this method.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each assignment creates a fresh SolidColorBrush from a hex string. The Color
                // cast is needed because ColorConverter returns object.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers end the dialog the same way. They leave DialogResult unset and pass
        /// nothing back to the opener.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}
