/*
 * Walks the operator through each modifier group of a dish that was just added, one group at a
 * time, then commits every chosen modifier to the order in one edit session. The constructor opens
 * the session, loads group 0 through SetValue and adds one unit of the product for the order's
 * last guest. The returned line becomes the parent of every modifier added later. The add and
 * remove commands change per-item Amount and recompute AddedModifyCount, which gates all three
 * selection commands. AddModifyToOrder queues the current group's modifiers and moves
 * _indexModifyGroup forward; after the last group it submits the session and navigates back.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;

using DynamicData.Binding;

using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.ViewModels;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

using Serilog;

#endregion

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Выбор модификаторов для добавленного блюда.
    /// </summary>
    public class ModifyChangeViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <inheritdoc />
        public ModifyChangeViewModel(
            IScreen screen,
            AddProductItem productItem,
            IReadOnlyList<IGroupModifier> modifiers,
            ICredentials credentials,
            ILogger logger
        )
        {
            // Every change made on this screen goes into this session, and nothing reaches the
            // order until SubmitChanges runs after the last group.
            _editSession = productItem.OperationService.CreateEditSession();
            _modifiers = modifiers;
            _productItem = productItem;
            _credentials = credentials;
            _logger = logger;
            HostScreen = screen;
            // Requires at least one group, because the indexer on an empty list throws before the
            // command setup below is reached.
            SetValue(_modifiers[_indexModifyGroup]);
            // The product and order are fetched again by id. The returned stub lives only inside
            // the session and is passed as the parent to each AddOrderModifierItem call.
            _newPosition = _editSession.AddOrderProductItem(
                1,
                _productItem.OperationService.GetProductById(_productItem.Id),
                _productItem.OperationService.GetOrderById(_productItem.Order.Id),
                _productItem.Order.Guests.Last()
            );

            BackNavigateCommand =
                ReactiveCommand.Create(
                        () =>
                        {
                            HostScreen.Router.NavigateBack.Execute().Subscribe();
                        })
                    .DisposeWith(_disposable);

            // Confirm is allowed once the selected total reaches the group minimum. For example,
            // with minimum 1 and defaults summing to 0, it stays disabled until one item is added.
            AddModifyToOrderCommand =
                ReactiveCommand.Create(
                        AddModifyToOrder,
                        this.WhenAnyValue(x => x.AddedModifyCount, x => x.MinModifyCount, (count, min) => count >= min))
                    .DisposeWith(_disposable);

            // The predicate is re-evaluated only when AddedModifyCount changes, and it reads
            // MaxModifyCount at that moment. Adding is allowed while the total is below the group
            // maximum.
            AddedModifyCommand =
                ReactiveCommand.Create<ModifyItem>(
                        AddedModify,
                        this.WhenAnyValue(x => x.AddedModifyCount, count => count < MaxModifyCount))
                    .DisposeWith(_disposable);

            // Removal is allowed while at least one modifier is selected across the group.
            RemoveModifyCommand =
                ReactiveCommand.Create<ModifyItem>(
                        RemoveModify,
                        this.WhenAnyValue(x => x.AddedModifyCount, count => count > 0))
                    .DisposeWith(_disposable);
        }

        #region Commands

        /// <summary>
        /// Команда назад.
        /// </summary>
        public ReactiveCommand<Unit, Unit> BackNavigateCommand { get; }

        /// <summary>
        /// Команда добавления модификаторов в заказ.
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddModifyToOrderCommand { get; }

        /// <summary>
        /// Команда добавления модификаторов.
        /// </summary>
        public ReactiveCommand<ModifyItem, Unit> AddedModifyCommand { get; }

        /// <summary>
        /// Команда удаления модификатора.
        /// </summary>
        public ReactiveCommand<ModifyItem, Unit> RemoveModifyCommand { get; }

        #endregion

        #region Properties

        /// <inheritdoc />
        public string UrlPathSegment { get; } = "ModifyChangeViewModel";

        /// <inheritdoc />
        public IScreen? HostScreen { get; }

        /// <summary>
        /// When the host is not an AppRouterScreen this is null, and the add and remove handlers
        /// skip their work because of the null-conditional Invoke.
        /// </summary>
        private Dispatcher? Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        /// <summary>
        /// Коллекция модификаторов.
        /// </summary>
        [Reactive]
        public ObservableCollection<ModifyItem> ModifyItems { get; set; }

        /// <summary>
        /// Минимальное количество модификаторов в группе модификаторов.
        /// </summary>
        [Reactive]
        public int MinModifyCount { get; set; }

        /// <summary>
        /// Максимальное количество модификаторов в группе модификаторов.
        /// </summary>
        [Reactive]
        public int MaxModifyCount { get; set; }

        /// <summary>
        /// Количество выбранных модификаторов.
        /// </summary>
        [Reactive]
        public int AddedModifyCount { get; set; }

        #endregion

        #region private fileds

        private CompositeDisposable _disposable = new();

        private readonly AddProductItem _productItem;

        private readonly ILogger _logger;

        private readonly ICredentials _credentials;

        private readonly IEditSession _editSession;

        /// <summary>
        /// Position of the group currently shown. It only moves forward, in AddModifyToOrder.
        /// </summary>
        private int _indexModifyGroup = 0;

        private readonly IReadOnlyList<IGroupModifier> _modifiers;

        /// <summary>
        /// The product line created in the constructor, to which every modifier from every group is
        /// attached.
        /// </summary>
        private readonly INewOrderProductItemStub _newPosition;

        #endregion

        #region private methods

        private void RemoveModify(ModifyItem modifyItem)
        {
            Dispatcher?.Invoke(() =>
            {
                // Per-item floor: an item already at zero is left unchanged.
                if (modifyItem.Amount > 0)
                {
                    var modify = ModifyItems.FirstOrDefault(q => q.Id.Equals(modifyItem.Id));
                    // Decrements, then recomputes the cap flag. For example, with MaxAmount 2,
                    // Amount goes from 2 to 1 and IsFullAmount becomes false.
                    modify.IsFullAmount = (--modify.Amount).Equals(modifyItem.MaxAmount);
                    // Replacing the collection makes the [Reactive] property raise a change
                    // notification, so bindings to ModifyItems re-read the changed amounts.
                    ModifyItems = new ObservableCollection<ModifyItem>(ModifyItems);
                    // The total across all items is what the command predicates watch.
                    AddedModifyCount = ModifyItems.Sum(s => s.Amount);
                }
            });
        }

        private void AddedModify(ModifyItem modifyItem)
        {
            Dispatcher?.Invoke(() =>
            {
                // Per-item cap. With MaxAmount 1, the first add sets Amount to 1 and IsFullAmount
                // to true, so a second add is skipped.
                if (!modifyItem.IsFullAmount)
                {
                    var modify = ModifyItems.FirstOrDefault(q => q.Id.Equals(modifyItem.Id));
                    // Increments, then marks the item full when it reaches its own maximum.
                    modify.IsFullAmount = (++modify.Amount).Equals(modifyItem.MaxAmount);
                    ModifyItems = new ObservableCollection<ModifyItem>(ModifyItems);
                    AddedModifyCount = ModifyItems.Sum(s => s.Amount);
                }
            });
        }

        private void SetValue(IGroupModifier groupModifier)
        {
            // Counting starts from the defaults, so a group with preselected items may already
            // satisfy its minimum.
            AddedModifyCount = groupModifier.Items.Sum(s => s.DefaultAmount);
            MaxModifyCount = groupModifier.MaximumAmount;
            MinModifyCount = groupModifier.MinimumAmount;
            // Each item's Amount starts at its default, which keeps the sum equal to
            // AddedModifyCount.
            ModifyItems = new ObservableCollectionExtended<ModifyItem>(
                groupModifier.Items.Select(
                    s => new ModifyItem
                    {
                        Id = s.Product.Id,
                        Name = s.Product.Name,
                        Amount = s.DefaultAmount,
                        MaxAmount = s.MaximumAmount,
                    }
                )
            );
        }

        private void AddModifyToOrder()
        {
            try
            {
                var modifier = _modifiers[_indexModifyGroup];
                var order = _productItem.OperationService.GetOrderById(_productItem.Order.Id);
                // Items left at zero are not sent to the order.
                foreach (var modifyItem in ModifyItems.Where(q => q.Amount > 0))
                {
                    // Each modifier is tied to this group's ProductGroup and to the new product
                    // line.
                    _editSession.AddOrderModifierItem(
                        modifyItem.Amount,
                        _productItem.OperationService.GetProductById(modifyItem.Id),
                        modifier.ProductGroup,
                        order,
                        _newPosition
                    );
                }

                // While more groups remain, the screen reloads with the next group instead of
                // committing.
                if (!_modifiers.Last().Equals(modifier))
                {
                    ++_indexModifyGroup;
                    SetValue(_modifiers[_indexModifyGroup]);
                }
                else
                {
                    // Commits the product line and all queued modifiers together.
                    _productItem.OperationService.SubmitChanges(_editSession, _credentials);
                    BackNavigateCommand.Execute().RunAsync();
                }
            }
            catch (Exception ex)
            {
                // On failure the error is only logged. If it occurs before the increment, the same
                // group stays on screen.
                _logger?.Error(ex, ex?.Message);
            }
        }

        #endregion
    }
}
