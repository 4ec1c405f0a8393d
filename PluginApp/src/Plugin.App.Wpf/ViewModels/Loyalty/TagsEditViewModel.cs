/*
 * Dialog for a guest's manually set tags. Load fetches every manual-category tag and the guest's
 * current manual tags on a worker thread, SelectTag toggles entries in SelectedTags, and Save
 * sends the difference from the loaded tags to the loyalty service before closing the view.
 * _userTags, set by Load, is the baseline Save compares against. The guest is looked up by card
 * when one is given, otherwise by phone. Cancel closes without setting Result.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Clients.SailPlay.Interfaces;
    using Clients.SailPlay.Params;
    using Enums;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Serilog;

    /// <summary>
    /// Модель представления диалога ручной установки тегов гостя
    /// </summary>
    public class TagsEditViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IUserClient _userClient;
        private readonly IDialogService _dialogService;
        private readonly string _phone;
        private readonly string _card;
        /// <summary>
        /// Starts empty, so if Load fails, Save treats every selected tag as newly added and
        /// removes nothing.
        /// </summary>
        private List<TagModel> _userTags = new List<TagModel>();

        public TagsEditViewModel(
            ILogger logger,
            ISailPlayUserService sailPlayUserService,
            IUserClient userClient,
            IDialogService dialogService,
            string phone,
            string card,
            IScreen screen)
        {
            _logger = logger;
            _sailPlayUserService = sailPlayUserService;
            _userClient = userClient;
            _dialogService = dialogService;
            _phone = phone;
            _card = card;
            HostScreen = screen;
            Tags = new ObservableCollection<TagModel>();
            SelectedTags = new ObservableCollection<TagModel>();

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            SaveCommand = ReactiveCommand.CreateFromObservable(SaveObservable);
            CancelCommand = ReactiveCommand.Create(Close);
            SelectTagCommand = ReactiveCommand.Create<TagModel>(SelectTag);

            LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            SaveCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            // Started last, once every field Load reads is assigned.
            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Все теги ручной установки
        /// </summary>
        [Reactive]
        public ObservableCollection<TagModel> Tags { get; set; }

        /// <summary>
        /// Выбранные теги ручной установки
        /// </summary>
        [Reactive]
        public ObservableCollection<TagModel> SelectedTags { get; set; }

        /// <summary>
        /// Сохранённые теги ручной установки, null если диалог был закрыт без сохранения
        /// </summary>
        public List<TagModel> Result { get; private set; }

        /// <summary>
        /// Null unless the host screen is an AppRouterScreen; Load and Save then skip their UI
        /// updates and the closing.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "TagsEditView";
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<TagModel, Unit> SelectTagCommand { get; }

        /// <summary>
        /// Загрузка тегов ручной установки и тегов гостя
        /// </summary>
        public void Load()
        {
            try
            {
                var tags = _sailPlayUserService.GetCategoryTags(TagCategoryName.Manual, false);
                var userTags = string.IsNullOrEmpty(_card)
                    ? _sailPlayUserService.GetTagsByPhone(_phone)
                    : _sailPlayUserService.GetTags(_card);
                // Only manual-category tags count as the guest's; a null result becomes an empty
                // list.
                _userTags = userTags?.Where(tag => tag.TagCategory == TagCategoryName.Manual).ToList() ?? new List<TagModel>();

                // Runs on a worker thread, so the bound collections are replaced on the view's
                // dispatcher.
                Dispatcher?.Invoke(() =>
                {
                    Tags = new ObservableCollection<TagModel>(tags);
                    SelectedTags = new ObservableCollection<TagModel>(_userTags);
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> LoadObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(Load), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Выбрать тег или снять выбор
        /// </summary>
        public void SelectTag(TagModel tag)
        {
            // Matched by TagValue, not by reference, so clicking a tag in Tags unselects an
            // equal-valued tag loaded from the guest. Example: the guest already has "vip";
            // clicking "vip" in Tags removes it from SelectedTags.
            var selected = SelectedTags.FirstOrDefault(item => item.TagValue == tag.TagValue);
            if (selected != null)
            {
                SelectedTags.Remove(selected);
            }
            else
            {
                SelectedTags.Add(tag);
            }
        }

        /// <summary>
        /// Сохранение тегов гостя в SailPlay
        /// </summary>
        public void Save()
        {
            try
            {
                // The card takes precedence; the phone is used only when the card is null or
                // empty.
                var userId = string.IsNullOrEmpty(_card)
                    ? new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, _phone)
                    : new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, _card);
                var selectedTags = SelectedTags.ToList();
                var comparer = new TagModelValueComparer();

                // Example: loaded {a, b} and selected {b, c} give added [c] here and removed [a]
                // below, with TagModelValueComparer deciding equality. No call is made for an
                // empty list.
                var addedTags = selectedTags.Except(_userTags, comparer).Select(tag => tag.TagValue).ToList();
                if (addedTags.Any() && !_userClient.AddUserTags(userId, new AddTagsParams(), addedTags).IsSuccessful)
                {
                    _dialogService.ShowNotification("Ошибка", "Не удалось добавить теги гостю.", "Назад");
                    // The dialog stays open with Result null, and the removal step is skipped.
                    return;
                }

                var removedTags = _userTags.Except(selectedTags, comparer).Select(tag => tag.TagValue).ToList();
                if (removedTags.Any() && !_userClient.RemoveUserTags(userId, removedTags).IsSuccessful)
                {
                    _dialogService.ShowNotification("Ошибка", "Не удалось удалить теги гостя.", "Назад");
                    // Tags added above stay applied; the dialog stays open with Result null.
                    return;
                }

                // Set only after both steps succeed or are skipped, recording the selection as
                // manual-category tags.
                Result = selectedTags
                    .Select(tag => new TagModel { TagValue = tag.TagValue, TagCategory = TagCategoryName.Manual })
                    .ToList();
                // Closing goes through the dispatcher because Save runs on a worker thread.
                Dispatcher?.Invoke(Close);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                _dialogService.ShowNotification("Ошибка", "Не удалось сохранить теги гостя.", "Назад");
            }
        }

        public IObservable<Unit> SaveObservable()
        {
            // Same pattern as LoadObservable: Save runs on a thread-pool task and catches its own
            // errors.
            return Observable.StartAsync(() => Task.Factory.StartNew(Save), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Closes the host window; Result stays null unless Save set it first.
        /// </summary>
        private void Close()
        {
            (HostScreen as AppRouterScreen)?.View.Close();
        }
    }
}
