using System;

namespace Plugin.Sdk.Exceptions
{
    /// <summary>
    /// Файл конфигурации не удалось прочитать
    /// </summary>
    public sealed class ConfigurationException : Exception
    {
        /// <param name="path">Путь к файлу</param>
        /// <param name="innerException">Ошибка чтения</param>
        public ConfigurationException(string path, Exception innerException)
            : base($"Configuration file {path} can't be read: {innerException.Message}", innerException)
        {
        }
    }
}
