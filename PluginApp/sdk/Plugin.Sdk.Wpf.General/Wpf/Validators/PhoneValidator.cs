/*
 * Validates a phone number as 11 to 15 digits with an optional leading "+" and reports errors
 * under the name Phone.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.Sdk.Wpf.Validators
{
    /// <summary>
    /// Номер телефона: 11-15 цифр, можно с "+" впереди
    /// </summary>
    public class PhoneValidator : AbstractValidator<string>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PhoneValidator()
        {
            // Separators are not allowed: "+79001234567" passes, while "+7 900 123-45-67" fails.
            RuleFor(phone => phone)
                .Matches(@"^\+?\d{11,15}$")
                .OverridePropertyName("Phone")
                .WithMessage("Номер телефона должен состоять из 11-15 цифр");
        }

        /// <inheritdoc />
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            // Blank input is rejected here with its own "not specified" message, and the regex
            // rule is skipped.
            if (!string.IsNullOrWhiteSpace(context.InstanceToValidate))
            {
                return true;
            }

            result.Errors.Add(new ValidationFailure("Phone", "Номер телефона не указан"));
            return false;
        }
    }
}
