// Stand-in for the terminal service client SDK (TerminalService.Sdk): a terminal task as its subscriber gets it.
using System;

namespace TerminalService.Sdk.Models.Terminals
{
    /// <summary>
    /// Задача терминала
    /// </summary>
    /// <typeparam name="T">Тип полезной нагрузки</typeparam>
    public class TerminalTask<T>
    {
        /// <summary>
        /// Id задачи
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название метода задачи
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// Полезная нагрузка
        /// </summary>
        public T Payload { get; set; }
    }
}
