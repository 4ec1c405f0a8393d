/*
 * Applies and removes a flexible-sum discount of the type named by DiscountName on a Front order,
 * using discount figures from a SailPlay calc cart. UpdateDiscount drives the flow. It skips
 * orders at or past Bill status and removes any discount of that name already applied. It then
 * looks up and validates the discount type and adds the total as one flexible-sum discount.
 * Finally it spreads the total over order items by walking products, compound components and
 * modifiers and matching each to a cart position by its SailPlay id. Before each change the order
 * is fetched again by id, and failures of those changes are logged, not rethrown.
 */
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Plugin.App.Extensions;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Plugin.App.Services.IikoFront;

public sealed class OrderDiscountService : IOrderDiscountService
{
	private readonly IOperationService _operationService;

	private readonly ICredentials _credentials;

	private readonly ILogger _logger;

	/// <summary>
	/// Matched case-insensitively against Front discount types, and used to find the discount
	/// already applied to an order.
	/// </summary>
	public string DiscountName => "SailPlayDiscountV8";

	public OrderDiscountService(IOperationService operationService, ICredentials credentials, ILogger logger)
	{
		_operationService = operationService;
		_credentials = credentials;
		_logger = logger;
	}

	/// <summary>
	/// Получить тип скидки из Front настроек
	/// </summary>
	public IDiscountType GetDiscountType()
	{
		// Yields null both when the type list is null and when no type has the name; if several
		// share the name, the first one is taken.
		IDiscountType discountType = _operationService.GetDiscountTypes()?.FirstOrDefault((IDiscountType x) => x.Name.Equals(DiscountName, StringComparison.OrdinalIgnoreCase));
		if (discountType == null)
		{
			return null;
		}
		// These flags fit the two calls UpdateDiscount makes with this type,
		// AddFlexibleSumDiscount and ChangeSelectiveDiscount. A type failing any of them shows a
		// Front warning, is logged as an error and is treated as absent.
		if (discountType.Deleted || !discountType.IsActive || !discountType.CanApplySelectively || !discountType.DiscountByFlexibleSum)
		{
			_operationService.AddWarningMessage("Не удалось применить скидку " + discountType.Name + ", скидка настроена некорректно");
			_logger.Error("Скидка {DiscountName}:{DiscountId} настроена неправильно", discountType.Name, discountType.Id);
			return null;
		}
		return discountType;
	}

	/// <summary>
	/// Получить сумму скидки, предоставленную в ответе от SailPlay
	/// </summary>
	public decimal GetSailPlayDiscount(IOrder order, CalcData calc)

	{
		// A missing cart or position list means no discount, and 0 is returned without logging.
		if (calc?.Cart == null || calc.Cart.Positions == null)
		{
			return 0m;
		}
		decimal oldPrice = calc.Cart.Positions.Sum((PurchaseCartPosition i) => i.Price);
		decimal newPrice = calc.Cart.Positions.Sum((PurchaseCartPosition i) => i.NewPrice);
		// For example, positions priced 100 and 50 with new prices 90 and 50 give 150 - 140 = 10.
		// If new prices exceed old ones the result is negative, and UpdateDiscount skips any
		// amount of zero or less.
		decimal discountAmount = oldPrice - newPrice;
		_logger.Information("Old SailPlay cart price for order {Number}:{Id} is: {OldPrice}", order.Number, order.Id, oldPrice);
		_logger.Information("New cart price from SailPlay: {NewPrice}", newPrice);
		_logger.Information("Estimated discount amount for substitution in receipt: {Discount}", discountAmount);
		return discountAmount;
	}

	/// <summary>
	/// Получить установленную скидку
	/// </summary>
	/// <param name="order">Заказ из которого нужно вытащить скидку</param>
	public decimal GetOrderDiscount(IOrder order)
	{
		// 0 when no discount with DiscountName is applied to the order.
		return order.GetAppliedSailPlayDiscount(DiscountName)?.DiscountSum ?? 0m;
	}

	/// <summary>
	/// Удалить все SailPlay скидки из заказа
	/// </summary>
	/// <param name="order">Заказ из которого нужно удалять скидки</param>
	/// <param name="operationService">Сервис для работы с заказом</param>
	public void DeleteDiscount(IOrder order, IOperationService operationService)
	{
		try
		{
			// From Bill status onward (by enum order) discounts are left untouched, and nothing is
			// logged.
			if (order.Status >= OrderStatus.Bill)
			{
				return;
			}
			IDiscountItem discountItem = order.GetAppliedSailPlayDiscount(DiscountName)?.Discount;
			if (discountItem != null)
			{
				// The order is fetched again by id so the delete runs against its current state
				// rather than the passed instance.
				order = operationService.GetOrderById(order.Id);
				operationService.DeleteDiscount(discountItem, order, _credentials);
			}
		}
		catch (Exception ex)
		{
			// Errors are only logged, so a caller such as UpdateDiscount goes on as if removal had
			// worked.
			_logger.Error(ex, "Не удалось удалить скидки из заказа {Num}: {ErMsg}", order.Number, ex.Message);
		}
	}

	/// <summary>
	/// Проверить наличие активных или заблокированных акций, которые могут применяться к заказу SailPlay
	/// Для SailPlay скидок — не более одной. При наличии более чем одной — удаляем все и добавляем одну
	/// </summary>
	/// <param name="order">Заказ к которому добавлять скидки</param>
	/// <param name="cartData">Данные корзины полученной от SailPlay</param>
	/// <param name="discount">Скидка полученная от SailPlay calc</param>
	/// <param name="operationService">Сервис для работы с заказом</param>
	public void UpdateDiscount(IOrder order, CartData cartData, decimal discount, IOperationService operationService)
	{
		// Same status guard as DeleteDiscount.
		if (order.Status >= OrderStatus.Bill)
		{
			_logger.Debug("Заказ был в пречеке, операция обновления скидкок пропущена");
			return;
		}
		if (cartData == null)
		{
			return;
		}
		if (discount <= 0m)
		{
			_logger.Debug("Calc не отдал скидку в заказ, установка скидки пропущена");
			return;
		}
		// Keeps at most one discount of this name: the old one is removed before the new total is
		// added. A failed removal is only logged, so the add still runs.
		if (order.GetAppliedSailPlayDiscount(DiscountName) != null)
		{
			DeleteDiscount(order, operationService);
		}
		// The type is looked up after removal, so a missing or misconfigured type leaves the order
		// with no SailPlay discount at all.
		IDiscountType discountType = GetDiscountType();
		if (discountType == null)
		{
			_logger.Debug("Не удалось получить скидочный тип оплаты, установка скидки пропущена");
			return;
		}
		try
		{
			order = operationService.GetOrderById(order.Id);
			// If adding the total fails, the method returns and no per-item split is tried.
			operationService.AddFlexibleSumDiscount(discount, discountType, order, _credentials);
			_logger.Information("Для заказа {Number} была применена скидка в размере {Discount}", order.Number, discount);
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "При установке скидки в заказ {Num} произошла ошибка: {ErMsg}", order.Number, ex.Message);
			return;
		}
		try
		{
			// Item amounts come straight from the calc cart, so they need not add up to the total.
			// For example, a total of 10 with items of 4 and 5 logs a mismatch of 9, and the 9 is
			// still applied.
			IReadOnlyList<(Guid Key, decimal Value)> itemsDiscounts = GetItemsDiscounts(order, cartData.Positions);
			if (itemsDiscounts.Sum(((Guid Key, decimal Value) x) => x.Value) != discount)
			{
				_logger.Error("Не удалось корректно распределить скидку по позициям для заказа {Num}, общая скидка: {Discount} скидка распределенная по позициям: {ItemsDiscount}", order.Number, discount, itemsDiscounts.Sum(((Guid Key, decimal Value) x) => x.Value));
			}
			// Fetched again because adding the discount changed the order.
			order = operationService.GetOrderById(order.Id);
			operationService.ChangeSelectiveDiscount(itemsDiscounts, order, discountType, _credentials);
			_logger.Information("Для заказа {Number} скидка в размере {Discount} была успешно разбита по позициям", order.Number, discount);
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "При размазывании скидки по продуктам в заказе {Num} произошла ошибка: {ErMsg}", order.Number, ex.Message);
		}
	}

	/// <summary>
	/// Takes the first cart position whose Num equals sailPlayId. A positive Discount is returned.
	/// When the lookup yields no value, the id goes into errorItemIds; a zero or negative discount
	/// returns 0 without being recorded.
	/// </summary>
	private decimal CheckDiscountInSailPlayCart(ReadOnlyCollection<PurchaseCartPosition> positions, int sailPlayId, ref List<string> errorItemIds)
	{
		decimal? discount = positions.FirstOrDefault((PurchaseCartPosition x) => x.Num == sailPlayId)?.Discount;
		if (discount.HasValue)
		{
			if (discount > 0m)
			{
				return discount.Value;
			}
		}
		else
		{
			errorItemIds.Add(sailPlayId.ToString());
		}
		return 0m;
	}

	/// <summary>
	/// Builds item id and discount pairs in order item order, and only for positive discounts.
	/// </summary>
	private List<(Guid Key, decimal Value)> GetItemsDiscounts(IOrder order, ReadOnlyCollection<PurchaseCartPosition> positions)
	{
		List<(Guid Key, decimal Value)> orderDiscounts = new List<(Guid, decimal)>();
		foreach (IOrderRootItem rootItem in order.Items)
		{
			CollectDiscountsForRootItem(rootItem, positions, ref orderDiscounts);
		}
		return orderDiscounts;
	}

	/// <summary>
	/// errorItemIds is fresh for each root item, so missing ids are logged once per root item. An
	/// unknown item kind is logged as Fatal and adds nothing.
	/// </summary>
	private void CollectDiscountsForRootItem(IOrderRootItem item, ReadOnlyCollection<PurchaseCartPosition> positions, ref List<(Guid Key, decimal Value)> orderDiscounts)
	{
		List<string> errorItemIds = new List<string>();
		if (item is IOrderProductItem productItem)
		{
			CollectDiscountsForProductItem(productItem, positions, ref orderDiscounts, ref errorItemIds);
		}
		else if (item is IOrderCompoundItem compoundItem)
		{
			CollectDiscountsForCompoundItem(compoundItem, positions, ref orderDiscounts, ref errorItemIds);
		}
		else if (item is IOrderServiceItem orderServiceItem)
		{
			// Service items are matched by their own SailPlay id, and no modifiers are walked for
			// them.
			decimal itemDiscount = CheckDiscountInSailPlayCart(positions, orderServiceItem.GetSailPlayId(), ref errorItemIds);
			if (itemDiscount > 0m)
			{
				orderDiscounts.Add((orderServiceItem.Id, itemDiscount));
			}
		}
		else
		{
			_logger.Fatal("Найден новый наследник IOrderRootItem: {ItemId}", item.Id);
		}
		if (errorItemIds.Any())
		{
			_logger.Error("В корзине Calc не было следующих SailPlay Id: {@ItemIds}", string.Join(", ", errorItemIds));
		}
	}

	private void CollectDiscountsForProductItem(IOrderProductItem productItem, ReadOnlyCollection<PurchaseCartPosition> positions, ref List<(Guid Key, decimal Value)> orderDiscounts, ref List<string> errorItemIds)
	{
		decimal itemDiscount = CheckDiscountInSailPlayCart(positions, productItem.GetSailPlayId(), ref errorItemIds);
		if (itemDiscount > 0m)
		{
			orderDiscounts.Add((productItem.Id, itemDiscount));
		}
		// Modifiers are matched using the product's id as parent.
		CollectDiscountsForModifierItems(productItem.AssignedModifiers, productItem.Id, positions, ref orderDiscounts, ref errorItemIds);
	}

	private void CollectDiscountsForCompoundItem(IOrderCompoundItem compoundItem, ReadOnlyCollection<PurchaseCartPosition> positions, ref List<(Guid Key, decimal Value)> orderDiscounts, ref List<string> errorItemIds)
	{
		// Components are matched using the compound item's id as parent, but their discounts are
		// stored under each component's own Id.
		CollectDiscountsForItemComponent(compoundItem.PrimaryComponent, compoundItem.Id, positions, ref orderDiscounts, ref errorItemIds);
		if (compoundItem.SecondaryComponent != null)
		{
			CollectDiscountsForItemComponent(compoundItem.SecondaryComponent, compoundItem.Id, positions, ref orderDiscounts, ref errorItemIds);
		}
		CollectDiscountsForModifierItems(compoundItem.CommonModifiers, compoundItem.Id, positions, ref orderDiscounts, ref errorItemIds);
	}

	private void CollectDiscountsForItemComponent(IOrderCompoundItemComponent itemComponent, Guid parentItemId, ReadOnlyCollection<PurchaseCartPosition> positions, ref List<(Guid Key, decimal Value)> orderDiscounts, ref List<string> errorItemIds)
	{
		decimal itemDiscount = CheckDiscountInSailPlayCart(positions, itemComponent.GetSailPlayId(parentItemId), ref errorItemIds);
		if (itemDiscount > 0m)
		{
			orderDiscounts.Add((itemComponent.Id, itemDiscount));
		}
		// Component modifiers pass on the compound item's id, not the component's, as parent.
		CollectDiscountsForModifierItems(itemComponent.Modifiers, parentItemId, positions, ref orderDiscounts, ref errorItemIds);
	}

	private void CollectDiscountsForModifierItems(IReadOnlyList<IOrderModifierItem> modifiers, Guid parentItemId, ReadOnlyCollection<PurchaseCartPosition> positions, ref List<(Guid Key, decimal Value)> orderDiscounts, ref List<string> errorItemIds)
	{
		// A null or empty modifier list adds nothing.
		if (modifiers == null || !modifiers.Any())
		{
			return;
		}
		foreach (IOrderModifierItem modifier in modifiers)
		{
			decimal itemDiscount = CheckDiscountInSailPlayCart(positions, modifier.GetSailPlayId(parentItemId), ref errorItemIds);
			if (itemDiscount > 0m)
			{
				orderDiscounts.Add((modifier.Id, itemDiscount));
			}
		}
	}
}
