namespace Work_Hub.Services;

/// <summary>Application settings as the pages read them: the UI language codes (App.Language: 0 = Arabic).</summary>
public static class SettingsService
{
    public static class Lang
    {
        /// <summary>
        /// Must stay 0, the App.Language value the summary gives Arabic.
        /// </summary>
        public const int Arabic = 0;
    }
}
