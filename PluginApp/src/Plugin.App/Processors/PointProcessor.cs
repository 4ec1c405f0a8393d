/*
 * Implements a payment processor for a points payment type whose key and display name are the
 * constants below. Its only active check sits in CollectData, which rejects the payment when the
 * payment context carries no custom data, so the type cannot be added by hand. The other
 * IPaymentProcessor hooks do nothing: payment, return and cancellation methods are empty,
 * CanPaySilently always returns true and OnPreliminaryPaymentEditing always returns false.
 */
using System;
using System.Runtime.Remoting;
using System.Windows;
using Plugin.Sdk.Attributes;
using JetBrains.Annotations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using IUser = Resto.Front.Api.Data.Security.IUser;

namespace Plugin.App.Processors
{
    /// <summary>
    ///     Обработчик внутреннего типа оплаты Бонусы
    /// </summary>
    [Precreation]
    public sealed class PointProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        ///     Ключ цифрового типа оплаты
        /// </summary>
        public const string PointSystemKey = "sp_points";

        /// <summary>
        ///     Название типа оплаты
        /// </summary>
        public const string PointSystemName = "Points (SailPlay)";
            
        /// <summary>
        ///     Внутренний ключ системы оплаты
        /// </summary>
        [UsedImplicitly]
        public string PaymentSystemKey => PointSystemKey;

        /// <summary>
        ///     Имя системы оплаты
        /// </summary>
        [UsedImplicitly]
        public string PaymentSystemName => PointSystemName;

        /// <inheritdoc />
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoted processor alive for as long as it is referenced,
            // instead of letting it expire after the default lease time.
            return null;
        }

        #region IPaymentProcessor

        /// <inheritdoc />
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Проверка наличия в CustomData количества бонусов вычисленных в PaymentProccessor'e
            // должен быть сформирован в SailPlay PaymentProccessor
            try
            {
                // IsNullOrWhiteSpace treats null, an empty string and whitespace alike, so any of
                // them rejects the payment.
                if (string.IsNullOrWhiteSpace(context.GetCustomData()))
                {
                    // The message says this payment type cannot be added manually; the exception
                    // aborts data collection for this payment.
                    throw new PaymentActionFailedException("Данный тип оплаты не может быть добавлен вручную.", false);
                }
            }
            catch (PaymentActionFailedException)
            {
                // Rethrown explicitly because the general catch below would otherwise swallow the
                // rejection.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception while reading the context is only logged, and CollectData
                // then returns normally, so the payment is not blocked by it.
                Log.Error(ex, ex.Message);
            }
        }

        /// <inheritdoc />
        public void OnPaymentAdded(IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        /// <inheritdoc />
        public bool OnPreliminaryPaymentEditing(IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Returns false unconditionally, and no editing is performed for this payment type.
            return false;
        }


        /// <inheritdoc />
        public void EmergencyCancelPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }


        /// <inheritdoc />
        public void EmergencyCancelPaymentSilently(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }


        /// <inheritdoc />
        public void ReturnPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }


        /// <inheritdoc />
        public bool CanPaySilently(decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            IPaymentDataContext context)
        {
            // Returns true whatever the sum, order or context.
            return true;
        }


        /// <inheritdoc />
        public void Pay(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }


        /// <inheritdoc />
        public void ReturnPaymentWithoutOrder(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void PaySilently(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        /// <inheritdoc />
        public void ReturnPaymentSilently(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        /// <inheritdoc />
        public void OnPaymentDeleting(
            IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }
        

        #endregion
    }
}
