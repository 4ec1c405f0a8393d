// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }

        PaymentTypeKind Kind { get; }
    }

    public enum PaymentTypeKind
    {
        Unknown,
        Cash,
        Card,
        Credit,
        Writeoff,
        Voucher,
        External,
        SmartSale,
        Sberbank,
        Trpos
    }

    /// <summary>
    /// A payment of an order (<see cref="IOrder.Payments"/>).
    /// </summary>
    public interface IPaymentItem
    {
        IPaymentType Type { get; }

        decimal Sum { get; }

        PaymentStatus Status { get; }

        /// <summary>
        /// What the payment system keeps with the payment; <c>null</c> when nothing.
        /// </summary>
        PaymentItemAdditionalData AdditionalData { get; }
    }

    /// <summary>
    /// What a payment system keeps with a payment (<see cref="IPaymentItem.AdditionalData"/>).
    /// </summary>
    public abstract class PaymentItemAdditionalData
    {
    }

    /// <summary>
    /// The data of a payment of a plug-in's payment system.
    /// </summary>
    public sealed class ExternalPaymentItemAdditionalData : PaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    /// <summary>
    /// The data of a payment by iikoCard.
    /// </summary>
    public sealed class IikoCard51PaymentItemAdditionalData : PaymentItemAdditionalData
    {
    }

    /// <summary>
    /// The data of a write-off payment.
    /// </summary>
    public sealed class WriteoffPaymentItemAdditionalData : PaymentItemAdditionalData
    {
    }

    /// <summary>
    /// The payment being made, as a payment processor sees it.
    /// </summary>
    public interface IPaymentDataContext
    {
        /// <returns>The payment's <see cref="ExternalPaymentItemAdditionalData.CustomData"/>, or <c>null</c>.</returns>
        string GetCustomData();
    }
}
