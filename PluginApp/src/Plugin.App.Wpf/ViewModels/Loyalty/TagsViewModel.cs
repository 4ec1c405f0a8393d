/*
 * Loads a customer's loyalty tags and lets the cashier replace the manual ones through a dialog.
 * Each command runs its method on a thread-pool task started by Observable.StartAsync, and every
 * write of Tags from the worker goes through the host view's Dispatcher. The lookup key depends on
 * Card: an empty card means lookup by phone. When the list is not empty, both paths put a "+"
 * pseudo-tag last, and the edit path strips it before merging. Errors are caught and logged inside
 * each method, and the commands' ThrownExceptions are logged too.
 */
using Autofac;
using Plugin.App.Enums;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    /// <summary>
    /// Модель представления формы добавления тегов
    /// </summary>
    public class TagsViewModel : ReactiveObject, IRoutableViewModel, IScreen
    {
        /// <summary>
        /// Holds the subscriptions that log command errors.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        /// <summary>
        /// Phone and card are fixed at construction and are what the service and the dialog
        /// receive; the Phone property is never assigned in this class.
        /// </summary>
        private readonly string _phone;
        private readonly string _card;
        private readonly Action<bool> _visibilityChange;
        private readonly IOrder _order;

        /// <summary>
        /// Конструктор модели
        /// </summary>
        public TagsViewModel(ILogger logger, IViewService viewService, IViewManager viewManager, ISailPlayUserService sailPlayUserService, IOrder order, string phone, string card, IScreen screen, Action <bool> visibilityChange)
        {
            Router = new RoutingState();
            _logger = logger;
            _viewService = viewService;
            ViewManager = viewManager;
            _sailPlayUserService = sailPlayUserService;
            _order = order;
            _phone = phone;
            _card = card;
            // LoadTags tests this property to choose the lookup mode, but it passes _card to the
            // service.
            Card = card;
            HostScreen = screen;
            _visibilityChange = visibilityChange;

            // Each command invokes a factory that starts its work on a background task, so the UI
            // thread stays free while the service is called.
            LoadTagsCommand = ReactiveCommand.CreateFromObservable(LoadTagsObservable);
            OpenTagsEditCommand = ReactiveCommand.CreateFromObservable(OpenTagsEditObservable);

            Tags = new ObservableCollection<TagModel>();
            WindowVisible = true;

            // Both command error streams feed the logger.
            _disposables = new CompositeDisposable
            {
                OpenTagsEditCommand.ThrownExceptions.Subscribe(ex =>
                    _logger.Error(ex, ex.Message)),
                LoadTagsCommand.ThrownExceptions.Subscribe(ex =>
                    _logger.Error(ex, ex.Message)),
            };
        }

        /// <summary>
        /// Телефонный номер клиента
        /// </summary>
        [Reactive]
        public string Phone { get; set; }

        /// <summary>
        /// Номер карты клиента
        /// </summary>
        [Reactive]
        public string Card { get; set; }

        /// <summary>
        /// Теги
        /// </summary>
        [Reactive]
        public ObservableCollection<TagModel> Tags { get; set; }
        /// <summary>
        /// Свойство видимости окна
        /// </summary>
        [Reactive]
        public bool WindowVisible { get; set; }

        /// <summary>
        /// Диспетчер для прослушивания событий в потоке WPF
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen)?.View.Dispatcher;
        public string UrlPathSegment => "ActionChoiceView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public ReactiveCommand<Unit, Unit> LoadTagsCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenTagsEditCommand { get; }
        /// <summary>
        /// The model is also an IScreen, so it carries its own routing state besides HostScreen.
        /// </summary>
        public RoutingState Router { get; }

        /// <summary>
        /// Загрузка тегов клиента
        /// </summary>
        public void LoadTags()
        {
            List<TagModel> tags;
            try
            {
                // Example: Card is "" so GetTagsByPhone(_phone) is called; a null result from
                // either service call becomes an empty list.
                if (string.IsNullOrEmpty(Card))
                    tags = _sailPlayUserService.GetTagsByPhone(_phone)?.ToList() ?? new List<TagModel>();
                else
                    tags = _sailPlayUserService.GetTags(_card)?.ToList() ?? new List<TagModel>();
                // OrderBy on a bool puts false first, so non-manual tags come before manual ones,
                // and the stable sort keeps their order within each group. An empty list gets no
                // "+".
                if (tags.Any())
                    //Добавляем тег для отображения кнопки
                    tags = tags
                        .OrderBy(tag => tag.TagCategory == TagCategoryName.Manual)
                        //Теги со значением плюс
                        .Append(new TagModel() { TagValue = "+", TagCategory = TagCategoryName.Unknown })
                        .ToList();
                // LoadTags runs on a worker thread, so Tags is set on the view's UI thread. The
                // cast throws if HostScreen is not an AppRouterScreen, and a null HostScreen gives
                // a null Dispatcher; either failure lands in the catch.
                Dispatcher.Invoke(() =>
                {
                    Tags = new ObservableCollection<TagModel>(tags);
                });
            }
            catch (Exception ex)
            {
                // On any failure the list is reset to empty and the error is logged.
                Tags = new ObservableCollection<TagModel>();
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Запуск выгрузки и загрузки тегов в отдельном потоке
        /// </summary>
        /// <returns>Поток загрузки тегов</returns>
        public IObservable<Unit> LoadTagsObservable()
        {
            // The work runs on the thread pool, and completion is observed on the main-thread
            // scheduler.
            return Observable.StartAsync(
                () => Task.Factory.StartNew(LoadTags),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Открытие окна редактирования тегов
        /// </summary>
        public void OpenTagsEdit()
        {
            List<TagModel> manualTags;
            List<TagModel> userTags;
            try
            {
                // The lists are assigned up front because the lambda below captures manualTags.
                manualTags = new List<TagModel>();
                userTags = new List<TagModel>();
                //Вызываем диалоговое окно со списком ручных тегов в основном потоке WPF
                Dispatcher.Invoke(() =>
                {
                    // This window is hidden and the caller notified before the modal dialog, then
                    // both are restored after it returns. The worker thread blocks in Invoke until
                    // the dialog closes.
                    WindowVisible = false;
                    _visibilityChange.Invoke(false);
                    //Открываем диалоговое окно
                    manualTags = _viewService.ShowTagsEditDialog(ViewManager, _phone, _card);
                    _visibilityChange.Invoke(true);
                    WindowVisible = true;
                });
                // A null result leaves Tags unchanged. Otherwise the old manual tags and "+" are
                // dropped and the new ones appended. Example: [A, M1, +] with a dialog result of
                // [M2] gives [A, M2, +]. The order's cached loyalty calculation is then cleared.
                if (manualTags != null)
                {
                    //Пересобираем список тегов после изменений на форме
                    userTags = Tags.ToList();
                    //Отсеиваем ранее добавленные вручную теги
                    userTags.RemoveAll(x => x.TagCategory == TagCategoryName.Manual || x.TagValue == "+");
                    //Добавляем новые ручные теги
                    userTags.AddRange(manualTags);
                    //Добавляем тег для отображения кнопки
                    if (userTags.Any())
                        userTags
                            .Add(new TagModel() { TagValue = "+", TagCategory = TagCategoryName.Unknown });
                    //Очищаем кэш расчета скидки лояльности
                    PluginContext.Container.Resolve<ILoyaltySailPlayService>().ClearCalcCache(_order);
                    //Отображаем обновленный список тегов в главной форме
                    Dispatcher.Invoke(() => Tags = new ObservableCollection<TagModel>(userTags));
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; Tags keeps its previous value.
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Создает поток добавления тегов пользователю
        /// </summary>
        /// <returns>Поток для добавления тегов</returns>
        public IObservable<Unit> OpenTagsEditObservable()
        {
            // Same pattern as LoadTagsObservable, running the dialog flow off the UI thread.
            return Observable.StartAsync(
                () => Task.Factory.StartNew(OpenTagsEdit),
                RxApp.MainThreadScheduler);
        }
    }
}
