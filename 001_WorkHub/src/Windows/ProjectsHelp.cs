/*
 * Shows a modal help window for a screen picked by a string key. Show looks the key up in Map,
 * whose bilingual Def entries are built with the D and S helpers, and turns the chosen Def's
 * sections into one-language GenericHelpWindow sections. A missing key or null entry shows a
 * one-section placeholder window instead.
 */
using System.Collections.Generic;
using System.Linq;
using Work_Hub.Windows;

namespace Work_Hub.Windows
{
    /// <summary>
    /// دليل المساعدة لكل شاشات مشروعاتي — مفاتيح محددة (لا تعتمد على العنوان).
    /// </summary>
    public static partial class ProjectsHelp
    {
        // الشاشات التى لم يُكتب لها شرح بعد تعرض رسالة «لا يوجد شرح» (Show).
        private static readonly Dictionary<string, Def> Map = new();

        /// <summary>
        /// Builds one section holding both languages; Show picks the language later.
        /// </summary>
        private static Sec S(string icon, string titleAr, string titleEn, string bodyAr, string bodyEn) =>
            new Sec { Icon = icon, TitleAr = titleAr, TitleEn = titleEn, BodyAr = bodyAr, BodyEn = bodyEn };
        private static Def D(string icon, string color, string titleAr, string titleEn, string subAr, string subEn, params Sec[] sections) =>
            new Def { Icon = icon, Color = color, TitleAr = titleAr, TitleEn = titleEn, SubAr = subAr, SubEn = subEn, Sections = sections };

        /// <summary>
        /// A language of 0 selects the Arabic texts and any other value the English ones; any
        /// exception while building or showing a window is caught and dropped, so the caller sees
        /// no error.
        /// </summary>
        public static void Show(System.Windows.FrameworkElement owner, string key, int language)
        {
            try
            {
                // A null key is looked up as the empty string, since Dictionary throws on a null
                // key.
                if (!Map.TryGetValue(key ?? "", out var d) || d == null)
                {
                    var fallback = new GenericHelpWindow(language,
                        language == 0 ? "المساعدة" : "Help",
                        language == 0 ? "دليل الاستخدام" : "User Guide",
                        "📘", "#3B82F6",
                        new List<GenericHelpWindow.HelpSection>
                        {
                            new GenericHelpWindow.HelpSection
                            {
                                Icon = "📋",
                                Title = language == 0 ? "لا يوجد شرح لهذه الشاشة بعد" : "No help available yet",
                                Content = language == 0 ? "لم يتم إعداد محتوى مساعدة لهذه الشاشة حتى الآن." : "Help content has not been prepared for this screen yet."
                            }
                        });
                    // The dialog is owned by the window that hosts the element, and ShowDialog
                    // blocks until it closes.
                    fallback.Owner = System.Windows.Window.GetWindow(owner);
                    fallback.ShowDialog();
                    return;
                }

                // Sections keep their stored order and icons; only titles and bodies depend on the
                // language.
                var ss = d.Sections.Select(x => new GenericHelpWindow.HelpSection
                {
                    Icon = x.Icon, Title = language == 0 ? x.TitleAr : x.TitleEn,
                    Content = language == 0 ? x.BodyAr : x.BodyEn
                }).ToList();
                var w = new GenericHelpWindow(language, language == 0 ? d.TitleAr : d.TitleEn,
                    language == 0 ? d.SubAr : d.SubEn, d.Icon, d.Color, ss);
                w.Owner = System.Windows.Window.GetWindow(owner); w.ShowDialog();
            }
            catch { }
        }
    }
}
