namespace DormeLia.Droid
{
    /// <summary>
    /// Splits a platform culture string such as "de-CH"; LanguageCode is the part before the "-".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}
