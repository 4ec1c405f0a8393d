/*
 * Links orders that were split across cash registers and answers which orders belong together. On
 * a split event it builds a SailPlayOrder from the parent's items, first customer and provisional
 * points. It tags each child with the parent id in external data and the local cache, spreads the
 * parent's points over the children, and caches the SailPlayOrder under the parent id with key
 * "order". GetOrders and IsSplitOrder read that cache entry back. When the bill of a child order
 * is cancelled, a warning dialog is shown.
 */
using Plugin.App.EventsHandlers;
using Plugin.App.Extensions;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;

namespace Plugin.App.Services.IikoFront;

public class OrderService : IOrderService
{
	/// <summary>
	/// Holds the two event subscriptions made in the constructor.
	/// </summary>
	private readonly CompositeDisposable _disposable = new CompositeDisposable();

	private readonly ISafeExternalDataService _externalDataService;

	private readonly ILocalCacheService _localCacheService;

	private readonly ILoyaltySailPlayService _loyaltySailPlayService;

	private readonly IOperationService _operationService;

	private readonly ICredentials _credentials;

	private readonly ILogger _logger;

	private readonly IDialogService _dialogService;

	public OrderService(ISafeExternalDataService safeExternalDataService, ILocalCacheService localCacheService, ICredentials credentials, IOperationService operationService, INotificationService notificationService, ILogger logger, ILoyaltySailPlayService loyaltySailPlayService, IDialogService dialogService)
	{
		_externalDataService = safeExternalDataService;
		_localCacheService = localCacheService;
		_operationService = operationService;
		_credentials = credentials;
		_logger = logger;
		_dialogService = dialogService;
		_loyaltySailPlayService = loyaltySailPlayService;
		// Subscribing here means split and bill-cancel events are handled from construction
		// onward.
		notificationService.OrderSplittedByCashRegisters.Subscribe(OrderSplitHandler).DisposeWith(_disposable);
		notificationService.OrderBillCancelled.Subscribe(delegate((IOrder Order, IUser User) args)
		{
			OrderBillCancelledHandler(args);
		}).DisposeWith(_disposable);
	}

	private void OrderBillCancelledHandler((IOrder Order, IUser User) args)
	{
		// Only orders that resolve to a parent id, that is children of a split, trigger the
		// warning.
		if (args.Order.GetParentId(_externalDataService, _localCacheService).HasValue)
		{
			_dialogService.ShowNotification(title: "Предупреждение", message: "Внесение изменений в заказ может повлиять на корректность передаваемых данных в SailPlay. Это может исказить расчет скидок и баллов.", btnMessage: "Продолжить");
		}
	}

	/// <summary>
	/// Обработка события разделения счета на несколько разных заказов с выбором касс
	/// </summary>
	private void OrderSplitHandler((IOrder Order, Guid[] ChildOrderIds, IUser Responsible) args)
	{
		try
		{
			// Children are taken from current non-suspended orders, so a child id not found there
			// is left out of childOrders and gets no tags or points.
			List<IOrder> childOrders = _operationService.GetOrders(suspended: false, anyTimeOrders: false).Where((IOrder order) => args.ChildOrderIds.Contains(order.Id)).ToList();
			decimal parentPoints = _loyaltySailPlayService.GetParentProvisionalPoints(args.Order.Id);
			SailPlayOrder sailPlayOrder = new SailPlayOrder
			{
				ParentOrderId = args.Order.Id,
				ChildOrderIds = args.ChildOrderIds,
				Products = args.Order.Items.GetCart(),
				CheckInGuest = args.Order.CustomerIds.FirstOrDefault(),
				SailPointDiscount = parentPoints,
				SailPlayOrderNumber = OrderNumSailPlayHelper.GetOrderNum(args.Order),
				Attributes = new OrderAttributes
				{
					ChildOrders = string.Join(",", childOrders.Select((IOrder o) => $"{o.Number}:{o.Id}")),
					IsOrderSplit = true
				}
			};
			// If the returned dictionary lacks a child's id, the indexer below throws and the
			// catch ends the handler.
			Dictionary<Guid, decimal> pointToOrders = childOrders.GetPointToOrders(parentPoints);
			foreach (IOrder item in childOrders)
			{
				// The parent id is written to both external data and the local cache, so each
				// child can be linked back to its parent.
				_externalDataService.SafeSetExternalData(OrderExtensions._extDataKey, sailPlayOrder.ParentOrderId.ToString(), item, false, _credentials);
				_localCacheService.Insert(OrderExtensions._extDataKey, sailPlayOrder.ParentOrderId, item.Id);
				decimal points = pointToOrders[item.Id];
				if (points > 0m)
				{
					_loyaltySailPlayService.AddProvisionalPoints(points, item, true);
				}
			}
			// Cached under the parent id, the key that GetOrders and IsSplitOrder look up.
			_localCacheService.Insert("order", sailPlayOrder, args.Order.Id);
			RxEventHandler.OrderSplitHandler.OnNext(args.Order);
			_logger?.Information("[{Method}] Order [{Num}/{Id}] is split to {OrderCount} orders:\r\n{@AbstractOrder}", "OrderSplitHandler", args.Order.Number, args.Order.Id, args.ChildOrderIds.Length, sailPlayOrder);
		}
		catch (Exception ex)
		{
			// Errors are logged at Information level and swallowed; children tagged before the
			// failure keep their tags.
			_logger?.Information(ex, "{0}", ex.Message);
		}
	}

	/// <summary>
	/// Получить указанный заказ и все его дочерние заказы
	/// </summary>
	/// <param name="orderId">Id интересующего заказа</param>
	public IReadOnlyCollection<IOrder> GetOrders(Guid orderId)
	{
		List<IOrder> list = new List<IOrder>();
		IReadOnlyList<IOrder> orders = _operationService.GetOrders(suspended: false, anyTimeOrders: false);
		// Throws EntityNotFoundException when the id is not among current non-suspended orders.
		IOrder order = orders.FirstOrDefault((IOrder entity) => entity.Id.Equals(orderId)) ?? throw new EntityNotFoundException(orderId, "Not found order with id {0}", orderId);
		// A failed parse leaves Guid.Empty, and then the order's own id is the cache key. So a
		// parent finds its children directly, and a child finds its siblings through its parent.
		Guid.TryParse(_operationService.TryGetOrderExternalDataByKey(order, OrderExtensions._extDataKey), out var parentOrderId);
		SailPlayOrder customSailPlayOrder = _localCacheService.Get<SailPlayOrder>("order", parentOrderId == Guid.Empty ? orderId : parentOrderId);
		if (customSailPlayOrder != null && customSailPlayOrder.ChildOrderIds.Any())
		{
			list.AddRange(orders.Where((IOrder entity) => customSailPlayOrder.ChildOrderIds.Contains(entity.Id)));
		}
		// The requested order is put first unless it is already in the list, for example as one of
		// the children.
		if (!list.Contains(order))
		{
			list.Insert(0, order);
		}
		return list.ToImmutableList();
	}

	/// <summary>
	/// Проверить, является ли счет разделенным
	/// </summary>
	/// <param name="order">Интересующий заказ</param>
	/// <param name="operationService">Сервис для работы с заказом</param>
	public bool IsSplitOrder(IOrder order, IOperationService operationService)
	{
		operationService = operationService ?? _operationService;
		Guid? parentId = order.GetParentId(_externalDataService, _localCacheService);
		bool isSplit;
		if (parentId.HasValue)
		{
			SailPlayOrder sailPlayOrder = _localCacheService.Get<SailPlayOrder>("order", parentId.Value);
			// An order counts as split only if it has a parent id and the cached entry for that
			// parent lists at least one child.
			isSplit = sailPlayOrder != null && sailPlayOrder.ChildOrderIds.Any();
		}
		else
		{
			isSplit = false;
		}
		return isSplit;
	}
}
