using System;

namespace Plugin.Sdk.Wpf.Exceptions
{
    /// <summary>
    /// Для модели представления не найдено представление (IViewFor&lt;T&gt;)
    /// </summary>
    public sealed class ViewNotFoundException : Exception
    {
        /// <param name="viewModelType">Тип модели представления</param>
        public ViewNotFoundException(Type viewModelType)
            : base($"No view (IViewFor<{viewModelType.Name}>) is found for {viewModelType.FullName}")
        {
        }
    }
}
