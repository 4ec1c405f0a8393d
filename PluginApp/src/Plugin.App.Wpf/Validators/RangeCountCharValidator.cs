/*
 * Checks the card-number length setting as a whole string against a given regular expression and
 * reports errors under one fixed property name.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.App.Wpf.Validators
{
    /// <summary>
    /// Проверка настройки количества символов номера карты ("10" или диапазон "8-12")
    /// </summary>
    public class RangeCountCharValidator : AbstractValidator<string>
    {
        /// <param name="pattern">Регулярное выражение допустимого значения</param>
        public RangeCountCharValidator(string pattern)
        {
            RuleFor(value => value)
                .Matches(pattern)
                .OverridePropertyName("RangeCountCharCardNumber");
        }

        /// <inheritdoc />
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            // Null is rejected here because FluentValidation's regex rule lets null values pass;
            // an empty string still goes to the pattern.
            if (context.InstanceToValidate != null)
            {
                return true;
            }

            result.Errors.Add(new ValidationFailure("RangeCountCharCardNumber", "Количество символов карты не указано"));
            return false;
        }
    }
}
