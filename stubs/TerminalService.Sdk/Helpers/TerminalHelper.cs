// Stand-in for the terminal service client SDK (TerminalService.Sdk): the terminal number of this machine.
using System.Linq;
using LazyCache;

namespace TerminalService.Sdk.Helpers
{
    /// <summary>
    /// Помощник терминала
    /// </summary>
    public static class TerminalHelper
    {
        /// <summary>
        /// Ключ номера терминала в кэше
        /// </summary>
        private const string TerminalNumberKey = "terminal_service.terminal_number";

        /// <summary>
        /// Номер терминала: из кэша, иначе цифры в конце имени машины (1, если их нет), запомненные в кэше
        /// </summary>
        public static int GetTerminalNumber(this IAppCache appCache)
        {
            return appCache.GetOrAdd(TerminalNumberKey, () => FromMachineName(System.Environment.MachineName));
        }

        private static int FromMachineName(string machineName)
        {
            var digits = new string(machineName.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            digits = digits.Length > 4 ? digits.Substring(digits.Length - 4) : digits;

            return int.TryParse(digits, out var number) && number > 0 ? number : 1;
        }
    }
}
