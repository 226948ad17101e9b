// Stand-in for Lean Localization: it keeps the current language that the scripts set; no text is
// translated.
namespace Lean.Localization
{
    public static class LeanLocalization
    {
        public static string CurrentLanguage { get; set; }
        public static void SetCurrentLanguageAll(string newLanguage) => CurrentLanguage = newLanguage;
    }
}
