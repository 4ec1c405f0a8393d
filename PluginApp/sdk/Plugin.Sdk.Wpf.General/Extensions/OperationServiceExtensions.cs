using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Plugin.Sdk.Extensions
{
    /// <summary>
    /// Операции iiko, которые не бросают исключение, если сущность не найдена
    /// </summary>
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Клиент по Id, null если его нет
        /// </summary>
        public static IClient TryGetClientById(this IOperationService operationService, Guid clientId)
        {
            // Only a missing client becomes null; any other failure from iiko still throws.
            try
            {
                return operationService.GetClientById(clientId);
            }
            catch (EntityNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Клиент по номеру телефона (сравниваются цифры номера), null если его нет
        /// </summary>
        public static IClient TryGetClientByPhone(this IOperationService operationService, string phone, ICredentials credentials)
        {
            var digits = GetDigits(phone);
            // With no digits the search string would be empty, so null is returned before
            // searching.
            if (digits.Length == 0)
            {
                return null;
            }

            // The search may match loosely, so a client is returned only if one of its phones has
            // exactly these digits: "+7 (900) 123-45-67" matches "79001234567".
            return operationService.SearchClients(digits, credentials)
                .FirstOrDefault(client => client.Phones.Any(item => GetDigits(item.Value) == digits));
        }

        private static string GetDigits(string value) =>
            new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
    }
}
