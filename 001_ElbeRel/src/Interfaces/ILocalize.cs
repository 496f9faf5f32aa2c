using System.Globalization;

namespace ElbeRel.Interfaces
{
    /// <summary>
    /// The phone's language, supplied by the iOS and Android projects through DependencyService.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo cultureInfo);
    }
}
