/*
 * Shows server-side announcements as cards and lets the user hide each one for themself. Loading
 * runs whenever the control fires Loaded. LoadAsync queries active, non-deleted rows that have no
 * dismissal for the current user and company, then rebuilds the panel with one card per row
 * through BuildCard. Each card's button captures its row id and calls DismissAsync, which inserts
 * a dismissal row and, on success, reruns LoadAsync so the dismissed card drops out of the query
 * result. Server and exception messages go to the status label, and the close handler shuts
 * whichever window hosts the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Reads the shared whats_new stream: rows not yet dismissed by the current
    /// company+user are shown newest-first; "Dismiss" records it and reloads the list.
    /// </summary>
    public partial class WhatsNewWindow : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The title is set only once here, so a later language switch is not reflected until a new
        /// instance is created. Loading is tied to Loaded rather than the constructor, and because
        /// Loaded can fire more than once, the query reruns each time.
        /// </summary>
        public WhatsNewWindow()
        {
            InitializeComponent();
            lblTitle.Text = App.Language == 0 ? "ما الجديد" : "What's New";
            Loaded += async (_, __) => await LoadAsync();
        }

        /// <summary>
        /// Converts a hex color string to a brush, creating a new converter and brush on every
        /// call.
        /// </summary>
        private static Brush B(string hex) => (Brush)new BrushConverter().ConvertFromString(hex);

        /// <summary>
        /// Returns the text in the UI language and falls back to the other language when that one
        /// is blank. For example, with English selected, en = "" and ar = "X" gives "X". A null
        /// fallback becomes "".
        /// </summary>
        private static string Pick(string ar, string en)
        {
            bool isAr = App.Language == 0;
            string primary = isAr ? ar : en;
            string secondary = isAr ? en : ar;
            return string.IsNullOrWhiteSpace(primary) ? (secondary ?? "") : primary;
        }

        private async System.Threading.Tasks.Task LoadAsync()
        {
            bool isAr = App.Language == 0;
            try
            {
                lblStatus.Text = "";
                // User and company codes pass through SafePg because they are interpolated
                // directly into the SQL text.
                string u = ServerSyncHelper.SafePg(App.UserCode.ToString());
                string c = ServerSyncHelper.SafePg(App.CompanyId.ToString());
                // The loop below reads the seven selected columns as keys f1 to f7, in select
                // order. COALESCE turns null text into empty strings, treats a null is_active as
                // active and a null is_deleted as not deleted. NOT EXISTS drops rows this user and
                // company already dismissed, and the highest ids come first, capped at 200.
                var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync(
                    "SELECT w.id, COALESCE(w.version,''), COALESCE(w.title_ar,''), COALESCE(w.title_en,''), " +
                    "COALESCE(w.body_ar,''), COALESCE(w.body_en,''), TO_CHAR(w.published_date,'YYYY-MM-DD') " +
                    "FROM whats_new w WHERE COALESCE(w.is_active,TRUE) AND NOT COALESCE(w.is_deleted,FALSE) " +
                    "AND NOT EXISTS (SELECT 1 FROM whats_new_dismissals d " +
                    $"WHERE d.whats_new_id = w.id AND d.user_code = '{u}' AND d.company_code = '{c}') " +
                    "ORDER BY w.id DESC LIMIT 200", 7);

                // The panel is cleared before the result is checked, so a failed or empty load
                // replaces any cards already shown with a single message.
                itemsPanel.Children.Clear();
                // ok decides which message appears: a successful query with zero rows reports
                // nothing new, while a failed query reports that the server could not be reached.
                if (!ok || rows == null || rows.Count == 0)
                {
                    itemsPanel.Children.Add(new TextBlock
                    {
                        Text = ok ? (isAr ? "لا يوجد جديد حالياً." : "Nothing new yet.")
                                 : (isAr ? "تعذّر الاتصال بالسيرفر." : "Could not reach the server."),
                        Foreground = B("#64748B"), FontSize = 13,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 30, 0, 0),
                    });
                    return;
                }

                foreach (var r in rows)
                {
                    // Missing keys fall back to empty strings, so a malformed row still produces a
                    // card instead of an exception. An empty id later makes that card's Dismiss
                    // button do nothing.
                    string id = r.TryGetValue("f1", out var v) ? v : "";
                    string ver = r.TryGetValue("f2", out var v2) ? v2 : "";
                    string title = Pick(r.TryGetValue("f3", out var t) ? t : "", r.TryGetValue("f4", out var t4) ? t4 : "");
                    string body = Pick(r.TryGetValue("f5", out var b1) ? b1 : "", r.TryGetValue("f6", out var b2) ? b2 : "");
                    string date = r.TryGetValue("f7", out var d) ? d : "";
                    itemsPanel.Children.Add(BuildCard(id, ver, title, body, date));
                }
            }
            catch (Exception ex) { lblStatus.Text = ex.Message; }
        }

        /// <summary>
        /// Lays out a card as a three-row grid: a header with the title and meta, then the body,
        /// then the Dismiss button aligned right. The header's star column lets the title wrap,
        /// while the auto-width meta column keeps the version and date together.
        /// </summary>
        private Border BuildCard(string id, string version, string title, string body, string date)
        {
            bool isAr = App.Language == 0;
            var card = new Border
            {
                Background = Brushes.White, BorderBrush = B("#E2E8F0"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10), Padding = new Thickness(14), Margin = new Thickness(0, 0, 0, 10),
            };
            var sp = new Grid();
            sp.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sp.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sp.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var tTitle = new TextBlock { Text = title, FontWeight = FontWeights.Bold, FontSize = 14, Foreground = B("#0F172A"), TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(tTitle, 0);
            header.Children.Add(tTitle);
            var meta = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 2, 0, 0) };
            // The version badge appears only for a non-blank version and gets a v prefix, so "2.1"
            // shows as "v2.1". The date text is added even when it is empty.
            if (!string.IsNullOrWhiteSpace(version))
                meta.Children.Add(new Border
                {
                    Background = B("#DBEAFE"), CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(0, 0, 6, 0),
                    Child = new TextBlock { Text = "v" + version, FontSize = 10, Foreground = B("#1D4ED8") }
                });
            meta.Children.Add(new TextBlock { Text = date, FontSize = 11, Foreground = B("#64748B"), VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(meta, 1);
            header.Children.Add(meta);
            Grid.SetRow(header, 0);
            sp.Children.Add(header);

            var tBody = new TextBlock { Text = body, FontSize = 13, TextWrapping = TextWrapping.Wrap, Foreground = B("#334155"), Margin = new Thickness(0, 6, 0, 0) };
            Grid.SetRow(tBody, 1);
            sp.Children.Add(tBody);

            var btn = new Button
            {
                Content = isAr ? "إخفاء" : "Dismiss",
                FontSize = 11, Foreground = B("#64748B"), Background = Brushes.Transparent,
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0),
            };
            // The handler captures this card's id, so each button dismisses only its own row.
            btn.Click += async (_, __) => await DismissAsync(id);
            Grid.SetRow(btn, 2);
            sp.Children.Add(btn);
            card.Child = sp;
            return card;
        }

        private async System.Threading.Tasks.Task DismissAsync(string id)
        {
            try
            {
                // An id that does not parse as an integer makes the method return silently, and
                // only the parsed number is written into the SQL.
                if (!int.TryParse(id, out int wid)) return;
                string u = ServerSyncHelper.SafePg(App.UserCode.ToString());
                string c = ServerSyncHelper.SafePg(App.CompanyId.ToString());
                var (ok, msg) = await ServerSyncHelper.ExecuteOnServerAsync(
                    "INSERT INTO whats_new_dismissals (company_code, user_code, whats_new_id) VALUES " +
                    $"('{c}', '{u}', {wid})");
                // Reloading after a successful insert is what removes the card from view. On
                // failure the label turns red and stays red for later messages, because LoadAsync
                // resets only the text.
                if (ok) await LoadAsync();
                else { lblStatus.Foreground = B("#DC2626"); lblStatus.Text = msg; }
            }
            catch (Exception ex) { lblStatus.Text = ex.Message; }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // If the control is not hosted in a window, GetWindow returns null and nothing
            // happens; any exception raised while closing is swallowed.
            try { Window.GetWindow(this)?.Close(); } catch { }
        }
    }
}
