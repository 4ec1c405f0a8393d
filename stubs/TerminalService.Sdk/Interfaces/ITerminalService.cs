// Stand-in for the terminal service client SDK (TerminalService.Sdk): the service that hands terminal tasks
// to their subscribers and takes their completions.
using System;
using System.Threading.Tasks;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Interfaces
{
    /// <summary>
    /// Сервис терминальных задач
    /// </summary>
    public interface ITerminalService
    {
        /// <summary>
        /// Подписка на создание задачи с указанным методом
        /// </summary>
        /// <typeparam name="T">Тип полезной нагрузки задачи</typeparam>
        /// <param name="method">Название метода задачи</param>
        /// <param name="handler">Обработчик задачи</param>
        void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler);

        /// <summary>
        /// Завершение задачи
        /// </summary>
        /// <param name="taskId">Id задачи</param>
        /// <param name="status">Статус завершения</param>
        /// <param name="result">Результат выполнения</param>
        Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result);
    }
}
