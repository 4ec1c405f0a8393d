// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The host's events.
    /// </summary>
    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }

        IObservable<IScreen> ScreenChanged { get; }

        /// <summary>
        /// Before the order goes to the bill.
        /// </summary>
        IObservable<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; }

        IObservable<(IOrder order, IUser user)> OrderBillCancelled { get; }

        /// <summary>
        /// While the bill of the order (by id) is printed: each subscriber returns what to add to it.
        /// </summary>
        IObservableWithResult<Guid, BillCheque> BillChequePrinting { get; }

        IObservable<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService operationService, IViewManager viewManager)> BeforeDoCheque { get; }

        /// <summary>
        /// Before the payment screen opens; a subscriber's <see cref="OperationCanceledException"/> keeps it closed.
        /// </summary>
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }

        IObservable<(IOrder order, Guid[] childOrderIds, IUser responsible)> OrderSplittedByCashRegisters { get; }

        IObservable<(IOrder order, Guid, IUser user)> OrderStorned { get; }

        /// <summary>
        /// A barcode scanned on the order edit screen: subscribers are asked in turn until one returns <c>true</c> (handled).
        /// </summary>
        IObservableWithResult<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager), bool> OrderEditBarcodeScanned { get; }
    }

    /// <summary>
    /// A host event whose subscribers answer it.
    /// </summary>
    public interface IObservableWithResult<T, TResult>
    {
        /// <returns>What unsubscribes the handler when disposed.</returns>
        IDisposable Subscribe(Func<T, TResult> handler);
    }
}
