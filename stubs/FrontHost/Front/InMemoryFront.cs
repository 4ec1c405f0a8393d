// Stand-in for iikoFront (the host): the in-memory front — its data and the operations it offers a plug-in (IOperationService).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHost.Front
{
    public sealed partial class InMemoryFront : IOperationService
    {
        /// <summary>The system key of the SailPlay points payment type.</summary>
        public const string PointsSystemKey = "sp_points";

        /// <summary>Guards every change of the front's data (workers of the plug-in read it from other threads).</summary>
        public readonly object Sync = new object();

        private readonly TextReader _input;
        private readonly TextWriter _output;
        private int _lastOrderNumber;

        /// <param name="menuPath">The menu seed (menu.json).</param>
        /// <param name="input">Where pop-ups and PIN prompts read their answers (the next line).</param>
        /// <param name="output">Where messages, the log and prints go.</param>
        public InMemoryFront(string menuPath, TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            ViewManager = new ConsoleViewManager(this);
            Log = new ConsoleLog(this);

            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate
            };
            var menu = JsonSerializer.Deserialize<MenuSeed>(File.ReadAllText(menuPath), options);
            menu.Groups.ForEach(group => AddGroup(group, null));
            Products.AddRange(menu.Products);

            Users.Add(new User { Name = "Администратор", Pin = "1111", Rights = new[] { AdminRight } });
            Users.Add(new User { Name = "Кассир", Pin = "2222" });
            CurrentUser = Users[1];
            PluginUser = new User { Name = "Plug-in" };

            PaymentTypes.Add(new PaymentType { Name = "Наличные", Kind = PaymentTypeKind.Cash });
            PaymentTypes.Add(new PaymentType { Name = "Банковская карта", Kind = PaymentTypeKind.Card });
            PaymentTypes.Add(new PaymentType { Name = "Бонусы SailPlay", Kind = PaymentTypeKind.External, PaymentSystemKey = PointsSystemKey });
            DiscountTypes.Add(new DiscountType { Name = "SailPlayDiscountV8", CanApplySelectively = true, DiscountByFlexibleSum = true });
        }

        /// <summary>The right a user needs to configure plug-ins.</summary>
        public const string AdminRight = "ADMIN";

        public List<ProductGroup> Groups { get; } = new List<ProductGroup>();
        public List<Product> Products { get; } = new List<Product>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<Client> Clients { get; } = new List<Client>();
        public List<User> Users { get; } = new List<User>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();
        public List<Button> Buttons { get; } = new List<Button>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public List<IPaymentProcessor> PaymentProcessors { get; } = new List<IPaymentProcessor>();

        /// <summary>Messages shown to the cashier, as "notification: …", "warning: …", "error: …".</summary>
        public List<string> Messages { get; } = new List<string>();
        public Notifications Notifications { get; } = new Notifications();
        public ConsoleViewManager ViewManager { get; }
        public ConsoleLog Log { get; }
        public Device Device { get; } = new Device();
        public User CurrentUser { get; set; }
        public User PluginUser { get; }
        public Order CurrentOrder { get; set; }
        public IScreen CurrentScreen { get; private set; }
        public Named Restaurant { get; } = new Named { Name = "Demo restaurant" };
        public Named TerminalsGroup { get; } = new Named { Name = "Hall" };
        public Named Terminal { get; } = new Named { Name = "Cash desk 1" };

        /// <summary>Echo each answer read from the input (for scripted runs).</summary>
        public bool Echo { get; set; }

        public void Write(string line)
        {
            lock (_output)
            {
                _output.WriteLine(line);
                _output.Flush();
            }
        }

        /// <returns>The next input line, or <c>null</c> at the end of the input.</returns>
        public string Ask(string prompt)
        {
            Write(prompt);
            lock (_input)
            {
                var answer = _input.ReadLine();
                if (Echo)
                {
                    Write($"> {answer}");
                }

                return answer;
            }
        }

        private void AddGroup(ProductGroup group, ProductGroup parent)
        {
            group.Parent = parent;
            Groups.Add(group);
            group.Products.ForEach(product => product.Parent = group);
            Products.AddRange(group.Products);
            group.Groups.ForEach(child => AddGroup(child, group));
        }

        public Order Order(Guid orderId) => TryGetOrderById(orderId) as Order ?? throw new EntityNotFoundException(orderId, "Order {0} not found", orderId);

        private sealed class MenuSeed
        {
            public List<ProductGroup> Groups { get; } = new List<ProductGroup>();
            public List<Product> Products { get; } = new List<Product>();
        }

        #region IOperationService

        public ICredentials GetCredentials() => new Credentials(PluginUser);

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            lock (Sync) ChequeTaskProcessors.Add(processor);
            Write($"[front] cheque task processor registered: {processor.GetType().Name}");
            return new Unsubscriber(() => { lock (Sync) ChequeTaskProcessors.Remove(processor); });
        }

        public IDisposable RegisterPaymentProcessor(IPaymentProcessor processor)
        {
            lock (Sync) PaymentProcessors.Add(processor);
            Write($"[front] payment processor registered: {processor.PaymentSystemKey} ({processor.PaymentSystemName})");
            return new Unsubscriber(() => { lock (Sync) PaymentProcessors.Remove(processor); });
        }

        public ICredentials AuthenticateByPin(string pinCode) =>
            new Credentials(Users.FirstOrDefault(user => user.Pin == pinCode) ?? throw new EntityNotFoundException(Guid.Empty, "No user has the PIN {0}", pinCode));

        public bool CheckPermission(ICredentials credentials, string permissionCode) => ((Credentials)credentials).User.Rights.Contains(permissionCode);

        public IReadOnlyList<IOrder> GetOrders(bool suspended = false, bool anyTimeOrders = false)
        {
            lock (Sync) return Orders.Where(order => !order.SplitUp).ToArray();
        }

        public IOrder GetOrderById(Guid orderId) => Order(orderId);

        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (Sync) return Orders.FirstOrDefault(order => order.Id == orderId);
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> edit)
        {
            var order = CurrentOrder;
            if (order != null)
            {
                edit((order, this, ViewManager));
            }
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) => Order(order.Id).ExternalData.GetValueOrDefault(key);

        public SplitOrderCheckResult NeedToSplitOrderBeforePayment(IOrder order) => new SplitOrderCheckResult
        {
            CheckSplitRequiredResult = Order(order.Id).LiveItems.Select(item => ((Product)item.Product).CashRegister).Distinct().Count() > 1 ? 1 : 0
        };

        public IEditSession CreateEditSession() => new EditSession(this);

        public void SubmitChanges(IEditSession editSession, ICredentials credentials) => ((EditSession)editSession).Submit();

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => DiscountTypes;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;

        public IReadOnlyList<IRemovalType> GetActiveRemovalTypes() => new[] { new RemovalType() };

        public IReadOnlyList<IProduct> GetAllProducts() => Products;

        public IProduct GetProductById(Guid productId) =>
            Products.FirstOrDefault(product => product.Id == productId) ?? throw new EntityNotFoundException(productId, "Product {0} not found", productId);

        public IReadOnlyList<IProductGroup> GetProductGroups() => Groups;

        public IReadOnlyList<IGroupModifier> GetGroupModifiers(IProduct product) => Array.Empty<IGroupModifier>();

        public IRestaurant GetHostRestaurant() => Restaurant;

        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public ITerminal GetHostTerminal() => Terminal;

        public IClient GetClientById(Guid clientId)
        {
            lock (Sync) return Clients.FirstOrDefault(client => client.Id == clientId) ?? throw new EntityNotFoundException(clientId, "Client {0} not found", clientId);
        }

        /// <summary>
        /// Clients whose card number or a phone is the value.
        /// </summary>
        public IReadOnlyList<IClient> SearchClients(string searchValue, ICredentials credentials)
        {
            lock (Sync) return Clients.Where(client => !string.IsNullOrEmpty(searchValue) && (client.CardNumber == searchValue || client.Phones.Any(phone => phone.Value == searchValue))).ToArray();
        }

        public IClient CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials)
        {
            var client = new Client
            {
                Id = id,
                Name = name,
                CardNumber = cardNumber,
                Phones = (phones ?? Enumerable.Empty<PhoneDto>()).Select(phone => new ClientPhone { IsMain = phone.IsMain, Value = phone.PhoneValue }).ToArray()
            };
            lock (Sync) Clients.Add(client);
            Write($"[front] client created: {Printing.Client(client)}");
            return client;
        }

        public void ChangeClientName(string name, IClient client, ICredentials credentials)
        {
            var stored = (Client)GetClientById(client.Id);
            stored.Name = name;
            Write($"[front] client name changed: {Printing.Client(stored)}");
        }

        public void ChangeClientEmails(IEnumerable<EmailDto> emails, IClient client, ICredentials credentials)
        {
            var stored = (Client)GetClientById(client.Id);
            stored.Emails = emails.Select(email => new ClientEmail { Value = email.EmailValue }).ToArray();
            Write($"[front] client e-mails changed: {Printing.Client(stored)}");
        }

        public void AddNotificationMessage(string message) => AddMessage("notification", message);

        public void AddWarningMessage(string message) => AddMessage("warning", message);

        public void AddErrorMessage(string message) => AddMessage("error", message);

        private void AddMessage(string kind, string message)
        {
            lock (Sync) Messages.Add($"{kind}: {message}");
            Write($"[{kind}] {message}");
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback) =>
            AddButton(new Button { Caption = caption, PluginsMenuCallback = callback });

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback) =>
            AddButton(new Button { Caption = caption, OrderEditScreen = true, OrderEditCallback = callback });

        private IDisposable AddButton(Button button)
        {
            lock (Sync) Buttons.Add(button);
            Write($"[front] button added to the {(button.OrderEditScreen ? "order edit screen" : "plugins menu")}: {button.Caption}");
            return new Unsubscriber(() => { lock (Sync) Buttons.Remove(button); });
        }

        #endregion
    }
}
