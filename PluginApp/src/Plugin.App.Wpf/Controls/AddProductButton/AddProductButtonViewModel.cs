/*
 * Backs a button that adds one product to an order. The command runs AddProductToOrder on a
 * background task, and that method passes all its work to the dispatcher of the screen's view, so
 * the order is edited on that UI thread. Every input comes from the Product item: its order,
 * operation service, view service, screen and credentials. A product with group modifiers opens a
 * modifier dialog instead of being added directly.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Plugin.App.Extensions;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Unit = System.Reactive.Unit;

namespace Plugin.App.Wpf.Controls
{
    public class AddProductButtonViewModel : ReactiveObject, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly AddProductButton _view;

        public AddProductButtonViewModel(AddProductButton view)
        {
            _view = view;
            AddProductCommand = ReactiveCommand.CreateFromObservable(AddProduct);
            // Subscribing to ThrownExceptions keeps ReactiveUI from passing command failures to
            // its default exception handler. The empty handler discards them.
            _disposables = new CompositeDisposable { AddProductCommand.ThrownExceptions.Subscribe(ex => { }) };
        }

        [Reactive]
        public AddProductItem Product { get; set; }

        public ReactiveCommand<Unit, Unit> AddProductCommand { get; }

        /// <summary>
        /// Wraps the background work in an observable so the command can run it. The completion is
        /// delivered on RxApp's main-thread scheduler.
        /// </summary>
        private IObservable<Unit> AddProduct()
        {
            return Observable
                .StartAsync(
                    () => Task.Factory.StartNew(() => { AddProductToOrder(); }),
                    RxApp.MainThreadScheduler);
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        /// <summary>
        /// Does nothing unless Product.Screen is an AppRouterScreen, because only that type
        /// supplies the view whose dispatcher runs the edit. A missing order or operation service
        /// also ends the call without a message.
        /// </summary>
        private void AddProductToOrder()
        {
	        (Product.Screen as AppRouterScreen)?.View.Dispatcher.Invoke(() =>
	        {
		        try
		        {
			        if (Product.Order == null)
			        {
				        return;
			        }

			        if (Product.OperationService == null)
			        {
				        return;
			        }

			        var product = Product.OperationService.GetProductById(Product.Id);
			        // Takes the order's first guest. If the order has no guests, this is null.
			        var guest = Product.Order.Guests.AsEnumerable().FirstOrDefault();

			        var modifiers = Product.OperationService.GetGroupModifiers(product);

			        // When the product has group modifiers, the dialog receives the item and its
			        // modifiers, and nothing is added here.
			        if (modifiers.Any())
			        {
				        Product.ViewService.NavigateToModifyChangeDialog(Product.Screen, Product, modifiers);
				        return;
			        }

			        var editSession = Product.OperationService.CreateEditSession();
			        var orderStub = Product.OperationService.GetOrderById(Product.Order.Id);

			        // Adds a quantity of exactly one to the freshly fetched order. The session is
			        // then committed with the item's credentials, and the notification is shown
			        // only after the submit returns.
			        editSession.AddOrderProductItem(1, product, orderStub, guest);

			        Product.OperationService.SubmitChanges(editSession, Product.Credentials);

			        Product.OperationService.AddNotificationMessage($"Блюдо '{product?.Name}' было добавлено.");
		        }
		        catch (EntityNotFoundException)
		        {
			        Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
		        }
		        catch (ConstraintViolationException)
		        {
			        Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
		        }
		        catch (Exception)
		        {
			        Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
		        }
	        });
        }
    }
}
