/*
 * Creates the plugin's view models through Autofac and shows them, either on the router of an
 * existing screen or in a modal AppRouterScreen window. Opening a window blocks the caller until
 * it closes. Each view model gets its own child lifetime scope and receives the screen, view
 * manager, operation service and order as typed constructor parameters. Errors raised while a
 * window is built or shown are captured and rethrown on the calling thread. The action choice flow
 * keeps its error handler per screen, so returning to action choice in the same window reports to
 * the variable ShowActionChoiceDialog checks after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autofac;
using Autofac.Core;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.SailPlay;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    /// <inheritdoc />
    public sealed class ViewService : IViewService
    {
        /// <summary>
        /// Обработчики ошибок окон выбора действия: закрытие выбора действия отменяет действие iiko, открывшее окно
        /// </summary>
        private static readonly ConditionalWeakTable<IScreen, Action<Exception>> ActionChoiceErrorHandlers =
            new ConditionalWeakTable<IScreen, Action<Exception>>();

        /// <summary>
        /// Parent scope for the per-view child scopes created in Resolve.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;

        public ViewService(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        /// <inheritdoc />
        public void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            // The handler only records the exception. ShowWindow blocks until the window closes,
            // so error is read after every view in that window has had its chance to report.
            Exception error = null;
            Action<Exception> onError = exception => error = exception;
            ShowWindow(screen =>
            {
                // Keys are held weakly, so the entry goes away with the screen and this table does
                // not keep a closed window's handler alive.
                ActionChoiceErrorHandlers.AddOrUpdate(screen, onError);
                return CreateActionChoiceViewModel(screen, viewManager, operationService, order, onError);
            });

            if (error != null)
            {
                // Rethrows the recorded exception itself with its original stack trace, without
                // wrapping it.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <inheritdoc />
        public void ShowSailPlayConfigurator(IViewManager viewManager)
        {
            ShowWindow(screen => Resolve<SailPlayConfiguratorViewModel>(
                new TypedParameter(typeof(IViewManager), viewManager),
                new TypedParameter(typeof(IScreen), screen)));
        }

        /// <inheritdoc />
        public void ShowOrNavigateToLoyalty(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions windowOptions)
        {
            // With an existing screen the view model is pushed onto its router. With null, a new
            // window opens and this call blocks until it closes. WindowOptions is appended after
            // the four order parameters.
            ShowOrNavigate(screen, host => Resolve<LoyaltyViewModel>(
                OrderParameters(host, viewManager, operationService, order, new TypedParameter(typeof(WindowOptions), windowOptions))));
        }

        /// <inheritdoc />
        public void ShowOrNavigateToAnonymousPromocode(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions windowOptions)
        {
            ShowOrNavigate(screen, host => Resolve<AnonymousPromocodeViewModel>(
                OrderParameters(host, viewManager, operationService, order, new TypedParameter(typeof(WindowOptions), windowOptions))));
        }

        /// <inheritdoc />
        public List<TagModel> ShowTagsEditDialog(IViewManager viewManager, string phone, string card)
        {
            // Assigned inside the factory, which may run on the window's own thread. It is read
            // only after ShowWindow returns, when that thread has finished.
            TagsEditViewModel viewModel = null;
            ShowWindow(screen => viewModel = Resolve<TagsEditViewModel>(
                new NamedParameter("phone", phone),
                new NamedParameter("card", card),
                new TypedParameter(typeof(IScreen), screen)));

            // The null-conditional covers the case where the factory never assigned a view model.
            return viewModel?.Result;
        }

        /// <inheritdoc />
        public void NavigateToActionChoiceDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            // Looks up the handler registered when ShowActionChoiceDialog opened this screen, so
            // going back to action choice keeps reporting to that same caller.
            if (!ActionChoiceErrorHandlers.TryGetValue(screen, out var onError))
            {
                // окно открыто не выбором действия: отменять нечего
                onError = _ => { };
            }

            Navigate(screen, CreateActionChoiceViewModel(screen, viewManager, operationService, order, onError));
        }

        /// <inheritdoc />
        public void NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            // TypedParameter matches constructor parameters by exact type, so onError reaches a
            // parameter declared as Action<Exception>.
            Navigate(screen, Resolve<GuestCheckinViewModel>(
                OrderParameters(screen, viewManager, operationService, order, new TypedParameter(typeof(Action<Exception>), onError))));
        }

        /// <inheritdoc />
        public void NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            NavigateToPrimaryUserEditor(screen, viewManager, operationService, order, PrimaryUserEditorMode.Registration);
        }

        /// <inheritdoc />
        public void NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            NavigateToPrimaryUserEditor(screen, viewManager, operationService, order, PrimaryUserEditorMode.NewCard);
        }

        /// <inheritdoc />
        public void NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            Navigate(screen, Resolve<SecondaryUserEditorViewModel>(OrderParameters(screen, viewManager, operationService, order)));
        }

        /// <inheritdoc />
        public void NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            Navigate(screen, Resolve<AnonymousPromocodeViewModel>(OrderParameters(screen, viewManager, operationService, order)));
        }

        /// <inheritdoc />
        public void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            Navigate(screen, Resolve<LoyaltyViewModel>(OrderParameters(screen, viewManager, operationService, order)));
        }

        /// <inheritdoc />
        public void NavigateToModifyChangeDialog(IScreen screen, AddProductItem productItem, IReadOnlyList<IGroupModifier> modifiers)
        {
            // The modifier list is matched by its declared type, IReadOnlyList<IGroupModifier>,
            // not by the runtime type of the list passed in.
            Navigate(screen, Resolve<ModifyChangeViewModel>(
                new TypedParameter(typeof(IScreen), screen),
                new TypedParameter(typeof(AddProductItem), productItem),
                new TypedParameter(typeof(IReadOnlyList<IGroupModifier>), modifiers)));
        }

        /// <inheritdoc />
        public IRoutableViewModel NavigateToPointsHistory(RoutingState router, IScreen screen, IOrder order)
        {
            // Only builds the view model and returns it; showing it in a router is left to the
            // caller.
            return Resolve<PointsHistoryViewModel>(ScreenParameters(screen, order));
        }

        /// <inheritdoc />
        public IRoutableViewModel NavigateToOrdersHistory(RoutingState router, IScreen screen, IOrder order)
        {
            return Resolve<OrdersHistoryViewModel>(ScreenParameters(screen, order));
        }

        /// <inheritdoc />
        public IRoutableViewModel NavigateToUserPrivilege(RoutingState router, IScreen screen, IOrder order)
        {
            return Resolve<UserPrivilegeViewModel>(ScreenParameters(screen, order));
        }

        /// <inheritdoc />
        public IRoutableViewModel NavigateToOffers(RoutingState router, IScreen screen, IOperationService operationService, IOrder order)
        {
            // Passes the operation service as well as the screen and order, unlike the points,
            // orders and privilege models.
            return Resolve<OffersViewModel>(
                new TypedParameter(typeof(IScreen), screen),
                new TypedParameter(typeof(IOperationService), operationService),
                new TypedParameter(typeof(IOrder), order));
        }

        private void NavigateToPrimaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, PrimaryUserEditorMode editorMode)
        {
            var viewModel = Resolve<PrimaryUserEditorViewModel>(OrderParameters(screen, viewManager, operationService, order));
            // The mode is set on the resolved instance before Navigate, so it is in place when the
            // view is routed to. Registration and new card use this one view model.
            viewModel.EditorMode = editorMode;
            Navigate(screen, viewModel);
        }

        private ActionChoiceViewModel CreateActionChoiceViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            return Resolve<ActionChoiceViewModel>(
                OrderParameters(screen, viewManager, operationService, order, new TypedParameter(typeof(Action<Exception>), onError)));
        }

        /// <summary>
        /// The four common parameters come first and any extras are appended, for example
        /// WindowOptions or the error handler.
        /// </summary>
        private static Parameter[] OrderParameters(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, params Parameter[] parameters)
        {
            return new Parameter[]
            {
                new TypedParameter(typeof(IScreen), screen),
                new TypedParameter(typeof(IViewManager), viewManager),
                new TypedParameter(typeof(IOperationService), operationService),
                new TypedParameter(typeof(IOrder), order)
            }.Concat(parameters).ToArray();
        }

        /// <summary>
        /// Only screen and order, for view models that take no view manager or operation service.
        /// </summary>
        private static Parameter[] ScreenParameters(IScreen screen, IOrder order)
        {
            return new Parameter[]
            {
                new TypedParameter(typeof(IScreen), screen),
                new TypedParameter(typeof(IOrder), order)
            };
        }

        /// <summary>
        /// Создать модель представления через контейнер: новую для каждого окна и перехода
        /// </summary>
        private T Resolve<T>(params Parameter[] parameters)
        {
            // T is registered in the child scope, so view model types need not be registered in
            // the parent container. ExternallyOwned keeps the scope from disposing the instance,
            // and a new scope per call gives a new instance each time.
            var scope = _lifetimeScope.BeginLifetimeScope(builder => builder.RegisterType<T>().AsSelf().ExternallyOwned());
            return scope.Resolve<T>(parameters);
        }

        private static void Navigate(IScreen screen, IRoutableViewModel viewModel)
        {
            // Executes the router's Navigate command, which makes the view model the current one
            // on that screen.
            screen.Router.Navigate.Execute(viewModel).RunAsync();
        }

        /// <summary>
        /// Перейти в <paramref name="screen"/>, а если окна нет - открыть новое
        /// </summary>
        private void ShowOrNavigate(IScreen screen, Func<IScreen, IRoutableViewModel> createViewModel)
        {
            // A null screen means no plugin window is open yet for this flow.
            if (screen != null)
            {
                Navigate(screen, createViewModel(screen));
                return;
            }

            ShowWindow(createViewModel);
        }

        /// <summary>
        /// Открыть окно плагина с моделью представления и дождаться его закрытия.
        /// Окно WPF создается в STA потоке: в текущем, если он такой (окно из окна плагина), иначе в новом
        /// </summary>
        private static void ShowWindow(Func<AppRouterScreen, IRoutableViewModel> createViewModel)
        {
            // Captured instead of thrown, so an exception on the worker thread reaches the caller
            // after Join rather than ending that thread unhandled.
            ExceptionDispatchInfo error = null;

            void Show()
            {
                try
                {
                    // The first view model is navigated to before ShowDialog, so the window opens
                    // showing it. ShowDialog blocks until the window closes.
                    var screen = new AppRouterScreen();
                    Navigate(screen, createViewModel(screen));
                    screen.ShowDialog();
                }
                catch (Exception exception)
                {
                    // Also catches failures in createViewModel itself, so a resolve error surfaces
                    // the same way as one raised while the window is open.
                    error = ExceptionDispatchInfo.Capture(exception);
                }
            }

            // WPF windows need an STA thread. When the caller is already on one, for example a
            // plugin window opening another, the window is shown modally on that thread.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Show();
            }
            else
            {
                var thread = new Thread(() =>
                {
                    Show();
                    // Shuts down the dispatcher WPF created for this thread, once the window has
                    // closed.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();
                })
                {
                    // A background thread does not keep the process alive if it exits while the
                    // window is still open.
                    IsBackground = true
                };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Join makes this branch block like the STA branch: the caller waits until the
                // window closes.
                thread.Join();
            }

            // Rethrows on the calling thread with the original stack trace; a null error means the
            // window closed without one.
            error?.Throw();
        }
    }
}
