/*
 * Validates a card number as a string of 4 to 20 digits and reports errors under the name Card.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.Sdk.Wpf.Validators
{
    /// <summary>
    /// Номер карты: 4-20 цифр
    /// </summary>
    public class CardNumberValidator : AbstractValidator<string>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public CardNumberValidator()
        {
            RuleFor(card => card)
                .Matches(@"^\d{4,20}$")
                .OverridePropertyName("Card")
                .WithMessage("Номер карты должен состоять из 4-20 цифр");
        }

        /// <inheritdoc />
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            // Blank input (null, empty or whitespace) ends validation here with a "not specified"
            // error, so the regex only sees non-blank strings: "  " fails here and "12a4" fails
            // the regex.
            if (!string.IsNullOrWhiteSpace(context.InstanceToValidate))
            {
                return true;
            }

            result.Errors.Add(new ValidationFailure("Card", "Номер карты не указан"));
            return false;
        }
    }
}
