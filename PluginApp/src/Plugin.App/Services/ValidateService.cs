/*
 * Checks scanned or typed input: phone and card shape through the SDK validators, card length
 * against a configured range, and quick check-in codes by their prefix.
 */
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Services
{
    /// <inheritdoc />
    public sealed class ValidateService : IValidateService
    {
        /// <summary>
        /// Префикс qr-кода быстрого чек-ина из приложения гостя
        /// </summary>
        private const string QuickCheckinPrefix = "s_p:";

        /// <inheritdoc />
        public bool Phone(string value)
        {
            return new PhoneValidator().Validate(value).IsValid;
        }

        /// <inheritdoc />
        public bool Card(string value, string rangeCountCharCardNumber)
        {
            if (!new CardNumberValidator().Validate(value).IsValid)
            {
                return false;
            }

            // "10" - ровно 10 символов, "8-12" - от 8 до 12, пустая граница диапазона не ограничивает
            var range = (rangeCountCharCardNumber ?? string.Empty).Split('-');
            // Worked cases: "10" gives min 10 and max 10; "8-12" gives 8 and 12; "8-" gives 8 with
            // no upper bound. "", null or "0" give min 0, and the branch below then lifts the
            // upper bound, so any length passes.
            var min = int.TryParse(range[0], out var from) ? from : 0;
            var max = range.Length == 1 ? min : int.TryParse(range[1], out var to) ? to : int.MaxValue;
            if (range.Length == 1 && min == 0)
            {
                max = int.MaxValue;
            }

            return value.Length >= min && value.Length <= max;
        }

        /// <inheritdoc />
        public bool QuickCheckin(string value)
        {
            // Null or empty is rejected before StartsWith, which would throw on a null instance.
            return !string.IsNullOrEmpty(value) && value.StartsWith(QuickCheckinPrefix);
        }
    }
}
