using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Обработчик событий iiko: подписывается в конструкторе, отписывается в Dispose
    /// </summary>
    public interface IEventsHandler : IDisposable
    {
    }
}
