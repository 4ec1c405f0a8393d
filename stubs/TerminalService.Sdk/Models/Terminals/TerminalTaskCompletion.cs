// Stand-in for the terminal service client SDK (TerminalService.Sdk): a completion written out by LocalTerminalService.
using System;
using TerminalService.Sdk.Enums;

namespace TerminalService.Sdk.Models.Terminals
{
    /// <summary>
    /// Завершение задачи
    /// </summary>
    public class TerminalTaskCompletion
    {
        /// <summary>
        /// Id задачи
        /// </summary>
        public Guid TaskId { get; set; }

        /// <summary>
        /// Название метода задачи (null, если задача не была опубликована этим сервисом)
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// Статус завершения
        /// </summary>
        public TerminalTaskStatus Status { get; set; }

        /// <summary>
        /// Результат выполнения в JSON
        /// </summary>
        public string ResultJson { get; set; }
    }
}
