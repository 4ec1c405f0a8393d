using System;
using System.Collections.Generic;
using System.Globalization;

namespace Plugin.Sdk.Wpf.Helpers
{
    /// <summary>
    /// Номера телефонов
    /// </summary>
    public static class PhoneHelper
    {
        /// <summary>
        /// Код страны, если регион культуры неизвестен
        /// </summary>
        public const string DefaultPhoneCode = "+7";

        /// <summary>
        /// RU and KZ share +7; a region not listed here gets DefaultPhoneCode.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> PhoneCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["RU"] = "+7",
            ["KZ"] = "+7",
            ["BY"] = "+375",
            ["UA"] = "+380",
            ["UZ"] = "+998",
            ["KG"] = "+996",
            ["TJ"] = "+992",
            ["AM"] = "+374",
            ["AZ"] = "+994",
            ["GE"] = "+995",
            ["MD"] = "+373"
        };

        /// <summary>
        /// Код страны для начала ввода номера телефона ("+7") по региону культуры
        /// </summary>
        public static string GetPhoneCode(CultureInfo culture)
        {
            try
            {
                // "ru-RU" gives region RU and code +7; "en-US" gives US, which is not listed, so
                // also +7.
                var region = new RegionInfo(culture.Name).TwoLetterISORegionName;
                return PhoneCodes.TryGetValue(region, out var code) ? code : DefaultPhoneCode;
            }
            catch (ArgumentException)
            {
                // нейтральная или инвариантная культура
                return DefaultPhoneCode;
            }
        }
    }
}
