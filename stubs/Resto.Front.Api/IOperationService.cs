// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The host's operations: reading its data, editing orders, clients, messages and buttons.
    /// Single edits of an order (add a client, a discount, external data...) are in
    /// <see cref="Extensions.OperationServiceExtensions"/>: an edit session submitted with credentials.
    /// </summary>
    public interface IOperationService
    {
        #region Plug-in

        /// <summary>
        /// The plug-in's own credentials.
        /// </summary>
        ICredentials GetCredentials();

        /// <summary>
        /// Registers the plug-in's cheque task processor; disposing the result unregisters it.
        /// </summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);

        /// <summary>
        /// Registers a payment processor; the host ties it to the payment type of its <see cref="IPaymentProcessor.PaymentSystemKey"/>.
        /// Disposing the result unregisters it.
        /// </summary>
        IDisposable RegisterPaymentProcessor(IPaymentProcessor processor);

        #endregion

        #region Users

        /// <summary>
        /// The credentials of the user whose PIN (or card track) this is.
        /// </summary>
        /// <exception cref="Exceptions.EntityNotFoundException">No user has this PIN.</exception>
        ICredentials AuthenticateByPin(string pinCode);

        /// <returns><c>true</c> when the user of <paramref name="credentials"/> has the permission.</returns>
        bool CheckPermission(ICredentials credentials, string permissionCode);

        #endregion

        #region Orders

        IReadOnlyList<IOrder> GetOrders(bool suspended = false, bool anyTimeOrders = false);

        /// <exception cref="Exceptions.EntityNotFoundException">No order has this id.</exception>
        IOrder GetOrderById(Guid orderId);

        /// <returns>The order, or <c>null</c> when no order has this id.</returns>
        IOrder TryGetOrderById(Guid orderId);

        /// <summary>
        /// Calls <paramref name="edit"/> with the order open on the order edit screen, if there is one.
        /// </summary>
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> edit);

        /// <returns>The order's external data under <paramref name="key"/>, or <c>null</c>.</returns>
        string TryGetOrderExternalDataByKey(IOrder order, string key);

        /// <summary>
        /// Tells whether the order must be split before payment.
        /// </summary>
        SplitOrderCheckResult NeedToSplitOrderBeforePayment(IOrder order);

        IEditSession CreateEditSession();

        /// <summary>
        /// Applies the changes of the edit session.
        /// </summary>
        /// <exception cref="Exceptions.EntityAlreadyInUseException">An order of the session is being edited elsewhere.</exception>
        void SubmitChanges(IEditSession editSession, ICredentials credentials);

        #endregion

        #region Reference data

        IReadOnlyList<IDiscountType> GetDiscountTypes();

        IReadOnlyList<IPaymentType> GetPaymentTypes();

        /// <returns>The key of the payment system the payment type belongs to, or <c>null</c>.</returns>
        string GetPaymentSystemKey(IPaymentType paymentType);

        IReadOnlyList<IRemovalType> GetActiveRemovalTypes();

        IReadOnlyList<IProduct> GetAllProducts();

        /// <exception cref="Exceptions.EntityNotFoundException">No product has this id.</exception>
        IProduct GetProductById(Guid productId);

        IReadOnlyList<IProductGroup> GetProductGroups();

        /// <summary>
        /// The modifier groups of the product.
        /// </summary>
        IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product);

        IRestaurant GetHostRestaurant();

        ITerminalsGroup GetHostTerminalsGroup();

        ITerminal GetHostTerminal();

        #endregion

        #region Clients

        /// <exception cref="Exceptions.EntityNotFoundException">No client has this id.</exception>
        IClient GetClientById(Guid clientId);

        /// <summary>
        /// Clients found by <paramref name="searchValue"/> (the plug-in passes a card number).
        /// </summary>
        IReadOnlyList<IClient> SearchClients(string searchValue, ICredentials credentials);

        IClient CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials);

        void ChangeClientName(string name, IClient client, ICredentials credentials);

        void ChangeClientEmails(IEnumerable<EmailDto> emails, IClient client, ICredentials credentials);

        #endregion

        #region Messages and buttons

        void AddNotificationMessage(string message);

        void AddWarningMessage(string message);

        void AddErrorMessage(string message);

        /// <summary>
        /// Adds a button to the plug-ins menu; disposing the result removes it.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback);

        /// <summary>
        /// Adds a button to the order edit screen; disposing the result removes it.
        /// </summary>
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);

        #endregion
    }
}
