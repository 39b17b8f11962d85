using System.Collections.Generic;
using UnityEngine;

using Language = MagickaServerUtil.Data.Language;

/// <summary>
/// General helper functions for localisation.
/// </summary>
public static class LocalisationUtility
{
    private static Dictionary<string, System.Globalization.CultureInfo> cultureMap =
        new Dictionary<string, System.Globalization.CultureInfo>();
    
    /// <summary>
    /// Converts a SystemLanguage to ISO 639-1 name.
    /// </summary>
    /// <param name="language">Language</param>
    /// <returns>ISO string</returns>
    public static string ToISO639_1(SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.Afrikaans: return "af";
            case SystemLanguage.Arabic: return "ar";
            case SystemLanguage.Basque: return "eu";
            case SystemLanguage.Belarusian: return "be";
            case SystemLanguage.Bulgarian: return "bg";
            case SystemLanguage.Catalan: return "ca";
            case SystemLanguage.Chinese: return "zh";
            case SystemLanguage.Czech: return "cs";
            case SystemLanguage.Danish: return "da";
            case SystemLanguage.Dutch: return "nl";
            case SystemLanguage.English: return "en";
            case SystemLanguage.Estonian: return "et";
            case SystemLanguage.Faroese: return "fo";
            case SystemLanguage.Finnish: return "fi";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Greek: return "el";
            case SystemLanguage.Hebrew: return "he";
            case SystemLanguage.Hungarian: return "hu";
            case SystemLanguage.Icelandic: return "is";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Latvian: return "lv";
            case SystemLanguage.Lithuanian: return "lt";
            case SystemLanguage.Norwegian: return "no";
            case SystemLanguage.Polish: return "pl";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Romanian: return "ro";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.SerboCroatian: return "sr";
            case SystemLanguage.Slovak: return "sk";
            case SystemLanguage.Slovenian: return "sl";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.Swedish: return "sv";
            case SystemLanguage.Thai: return "th";
            case SystemLanguage.Turkish: return "tr";
            case SystemLanguage.Ukrainian: return "uk";
            case SystemLanguage.ChineseSimplified: return "???";
            case SystemLanguage.Vietnamese: return "vi";
            default: return language.ToString();
        }

    }

    /// <summary>
    /// Converts custom Language structure to ISO 639-1 name.
    /// </summary>
    /// <param name="language">Language</param>
    /// <returns>ISO string</returns>
    public static string ToISO639_1(this Language language)
    {
        switch (language)
        {
            case Language.French: return "fr";
            case Language.German: return "de";
            case Language.UKEnglish: return "en";
            case Language.Spanish: return "es";
            case Language.LatamSpanish: return "es";
            case Language.Russian: return "ru";
            default: return language.ToString();
        }
    }

    /// <summary>
    /// Formats a price with a given currency.
    /// </summary>
    /// <param name="price">Price to format</param>
    /// <param name="culture">Culture to format with</param>
    /// <returns>Formatted price</returns>
    private static string PrintCurrency(string price, System.Globalization.CultureInfo culture)
    {
        return decimal.Parse(price).ToString("C", culture);
    }

    /// <summary>
    /// Takes a value and prints it out in currency format.
    /// </summary>
    /// <param name="price">The price that should be formatted</param>
    /// <param name="currencySymbol">The currency symbol used by this price.</param>
    /// <returns>Formatted string.</returns>
    public static string FormatCurrency(string price, string currencySymbol)
    {
        // Do we have a cached symbol?
        System.Globalization.CultureInfo foundCulture;
        if (cultureMap.TryGetValue(currencySymbol, out foundCulture))
        {
            return PrintCurrency(price, foundCulture);
        }
        
        // Try current culture first.
        foundCulture = System.Globalization.CultureInfo.CurrentCulture;
        Debug.Log(foundCulture.NumberFormat.CurrencySymbol);
        if (foundCulture.NumberFormat.CurrencySymbol == currencySymbol)
        {
            // Cache this.
            cultureMap.Add(currencySymbol, foundCulture);
            return PrintCurrency(price, foundCulture);
        }
        else
        {
            // Loop through all available cultures to find a match based on the currency symbol.
            System.Globalization.CultureInfo[] cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
            foreach (System.Globalization.CultureInfo c in cultures)
            {
                if (c.NumberFormat.CurrencySymbol == currencySymbol)
                {
                    cultureMap.Add(currencySymbol, c);
                    return PrintCurrency(price, c);
                }
            }
        }
        return price;
    }
}
