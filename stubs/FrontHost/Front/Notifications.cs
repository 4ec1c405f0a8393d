// Stand-in for iikoFront (the host): its events, fired by the front's actions.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace FrontHost.Front
{
    /// <summary>
    /// A host event: <see cref="Fire"/> calls each subscriber in turn; a subscriber's exception stops it and reaches the caller.
    /// </summary>
    public sealed class HostEvent<T> : IObservable<T>
    {
        private ImmutableList<IObserver<T>> _observers = ImmutableList<IObserver<T>>.Empty;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            ImmutableInterlocked.Update(ref _observers, list => list.Add(observer));
            return new Unsubscriber(() => ImmutableInterlocked.Update(ref _observers, list => list.Remove(observer)));
        }

        public void Fire(T value)
        {
            foreach (var observer in _observers)
            {
                observer.OnNext(value);
            }
        }
    }

    /// <summary>
    /// A host event whose subscribers answer it.
    /// </summary>
    public sealed class HostEventWithResult<T, TResult> : IObservableWithResult<T, TResult>
    {
        private ImmutableList<Func<T, TResult>> _handlers = ImmutableList<Func<T, TResult>>.Empty;

        public IDisposable Subscribe(Func<T, TResult> handler)
        {
            ImmutableInterlocked.Update(ref _handlers, list => list.Add(handler));
            return new Unsubscriber(() => ImmutableInterlocked.Update(ref _handlers, list => list.Remove(handler)));
        }

        /// <summary>
        /// The subscribers' answers, asked lazily in turn.
        /// </summary>
        public IEnumerable<TResult> Fire(T value) => _handlers.Select(handler => handler(value));
    }

    public sealed class Unsubscriber : IDisposable
    {
        private Action _dispose;

        public Unsubscriber(Action dispose) => _dispose = dispose;

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }

    public sealed class Notifications : INotificationService
    {
        public HostEvent<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new();
        public HostEvent<IScreen> ScreenChanged { get; } = new();
        public HostEvent<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; } = new();
        public HostEvent<(IOrder order, IUser user)> OrderBillCancelled { get; } = new();
        public HostEventWithResult<Guid, BillCheque> BillChequePrinting { get; } = new();
        public HostEvent<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService operationService, IViewManager viewManager)> BeforeDoCheque { get; } = new();
        public HostEvent<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; } = new();
        public HostEvent<(IOrder order, Guid[] childOrderIds, IUser responsible)> OrderSplittedByCashRegisters { get; } = new();
        public HostEvent<(IOrder order, Guid, IUser user)> OrderStorned { get; } = new();
        public HostEventWithResult<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager), bool> OrderEditBarcodeScanned { get; } = new();

        IObservable<EntityChangedEventArgs<IOrder>> INotificationService.OrderChanged => OrderChanged;
        IObservable<IScreen> INotificationService.ScreenChanged => ScreenChanged;
        IObservable<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> INotificationService.BeforeOrderBill => BeforeOrderBill;
        IObservable<(IOrder order, IUser user)> INotificationService.OrderBillCancelled => OrderBillCancelled;
        IObservableWithResult<Guid, BillCheque> INotificationService.BillChequePrinting => BillChequePrinting;
        IObservable<(IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService operationService, IViewManager viewManager)> INotificationService.BeforeDoCheque => BeforeDoCheque;
        IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> INotificationService.NavigatingToPaymentScreen => NavigatingToPaymentScreen;
        IObservable<(IOrder order, Guid[] childOrderIds, IUser responsible)> INotificationService.OrderSplittedByCashRegisters => OrderSplittedByCashRegisters;
        IObservable<(IOrder order, Guid, IUser user)> INotificationService.OrderStorned => OrderStorned;
        IObservableWithResult<(string barcode, IOrder order, IOperationService operationService, IViewManager viewManager), bool> INotificationService.OrderEditBarcodeScanned => OrderEditBarcodeScanned;
    }
}
