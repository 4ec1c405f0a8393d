using System;

namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    /// События открытых окон плагина
    /// </summary>
    public interface IDialogNotifyService
    {
        /// <summary>
        /// Штрих-код, отсканированный, пока открыто окно плагина (ввод сканера с клавиатуры окна)
        /// </summary>
        IObservable<string> BarcodeScanned { get; }
    }
}
