// Stand-in for the terminal service client SDK (TerminalService.Sdk): the status a terminal task is completed with.
namespace TerminalService.Sdk.Enums
{
    /// <summary>
    /// Статус завершения задачи
    /// </summary>
    public enum TerminalTaskStatus
    {
        /// <summary>
        /// Выполнена
        /// </summary>
        Completed,

        /// <summary>
        /// Не выполнена
        /// </summary>
        Failed
    }
}
