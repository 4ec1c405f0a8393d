/*
 * Contract for turning a scanned barcode into quick check-in data and for handling a scan against
 * an order, reporting whether it was handled.
 */
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IQuickCheckinService
    {
        /// <summary>
        /// Преобразовывает значение штрихкода, полученного при сканировании
        /// </summary>
        QuickCheckinData ConvertFromBarcode(string scanValue);

        bool TryHandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService operationService = null, IScreen screen = null);
    }
}
