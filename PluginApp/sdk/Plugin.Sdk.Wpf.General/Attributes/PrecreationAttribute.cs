using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// Класс плагина, который создается при старте (обработчики событий, воркеры, процессоры)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
