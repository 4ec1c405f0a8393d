// Stand-in for the terminal service client SDK (TerminalService.Sdk): an in-memory terminal service.
// The host publishes a task by method name and JSON payload, the subscriber of that method gets it,
// and each completion is written out and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Services
{
    /// <summary>
    /// Сервис терминальных задач в памяти
    /// </summary>
    public class LocalTerminalService : ITerminalService
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Action<Guid, string>> _subscribers = new Dictionary<string, Action<Guid, string>>();
        private readonly Dictionary<Guid, string> _methods = new Dictionary<Guid, string>();
        private readonly List<TerminalTaskCompletion> _completions = new List<TerminalTaskCompletion>();
        private readonly TextWriter _output;

        /// <summary>
        /// Конструктор: завершения пишутся в консоль
        /// </summary>
        public LocalTerminalService()
            : this(Console.Out)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="output">Куда писать завершения задач</param>
        public LocalTerminalService(TextWriter output)
        {
            _output = output;
        }

        /// <summary>
        /// Завершенные задачи в порядке завершения
        /// </summary>
        public IReadOnlyList<TerminalTaskCompletion> Completions
        {
            get
            {
                lock (_lock)
                {
                    return _completions.ToArray();
                }
            }
        }

        /// <inheritdoc />
        public void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler)
        {
            lock (_lock)
            {
                _subscribers[method] = (id, payloadJson) => handler(new TerminalTask<T>
                {
                    Id = id,
                    Method = method,
                    Payload = JsonConvert.DeserializeObject<T>(payloadJson)
                });
            }
        }

        /// <summary>
        /// Создание задачи: передает ее подписчику метода
        /// </summary>
        /// <param name="method">Название метода задачи</param>
        /// <param name="payloadJson">Полезная нагрузка в JSON</param>
        /// <returns>Id задачи</returns>
        public Guid Publish(string method, string payloadJson)
        {
            var id = Guid.NewGuid();
            Action<Guid, string> subscriber;
            lock (_lock)
            {
                _methods[id] = method;
                _subscribers.TryGetValue(method, out subscriber);
            }

            if (subscriber == null)
            {
                Write($"task {id} ({method}): no subscriber");
                return id;
            }

            subscriber(id, payloadJson);
            return id;
        }

        /// <inheritdoc />
        public Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result)
        {
            var completion = new TerminalTaskCompletion
            {
                TaskId = taskId,
                Status = status,
                ResultJson = JsonConvert.SerializeObject(result)
            };

            lock (_lock)
            {
                _methods.TryGetValue(taskId, out var method);
                completion.Method = method;
                _completions.Add(completion);
            }

            Write($"task {completion.TaskId} ({completion.Method}) {completion.Status}: {completion.ResultJson}");
            return Task.CompletedTask;
        }

        private void Write(string line)
        {
            lock (_output)
            {
                _output.WriteLine(line);
                _output.Flush();
            }
        }
    }
}
