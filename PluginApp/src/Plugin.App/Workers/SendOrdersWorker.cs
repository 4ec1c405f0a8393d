/*
 * Every 30 seconds, sends closed orders opened in the last three days to ILoyaltySailPlayService
 * and records a sent flag so each order goes out once. The flag is the string True, stored under
 * CheckSent-{order id} in the order's external data and in IAppCache. CheckSent also reads a
 * legacy CheckSent key and the local cache. Orders split from a parent are recognised by
 * GetParentId, skip the first pass and are handled by CheckSplitSent; marking one split order
 * marks all of its sibling orders. The loyalty service is resolved again from the container
 * whenever the remote configuration changes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using Autofac;

using Awesome.Worker.Base;

using LazyCache;

using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;

using ReactiveUI;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

using Serilog;

namespace Plugin.App.Workers
{
	[PrecreationAttribute]
	public class SendOrdersWorker : BaseWorker
	{
		private readonly ICredentials _credentials;
		private readonly IOperationService _operationService;
		private readonly IAppCache _appCache;
		private readonly ILocalCacheService _localCacheService;
		private readonly ISafeExternalDataService _safeExternalDataService;

		/// <summary>
		/// Resolved from the container at construction and replaced by the config subscription
		/// below, so sends after a change use the instance registered then.
		/// </summary>
		private ILoyaltySailPlayService _loyaltyService { get; set; } = PluginContext.Container.Resolve<ILoyaltySailPlayService>();

		public SendOrdersWorker(ILogger logger
			, ICredentials credentials
			, IAppCache appCache
			, IOperationService operationService
			, ILocalCacheService localCacheService
			, ISafeExternalDataService safeExternalDataService
			, RemoteConfigurationService<SailPlayPluginConfig> config)
			: base("SendOrdersWorker", TimeSpan.FromSeconds(30), false, logger)
		{
			_appCache = appCache;
			_credentials = credentials;
			_operationService = operationService;
			_localCacheService = localCacheService;
			_safeExternalDataService = safeExternalDataService;

			config.Changed
				.WhereNotNull()
				.Throttle(TimeSpan.FromSeconds(2))
				.Subscribe(_ =>
				{
					_loyaltyService = PluginContext.Container.Resolve<ILoyaltySailPlayService>();
				});

			Start();
		}

		public override void Elapsed()
		{
			try
			{
				var entities = _operationService.GetOrders(false, true)
						.Where(item => item.Status == OrderStatus.Closed
									   && item.OpenTime > DateTime.Now.Subtract(TimeSpan.FromDays(3)))
					.AsQueryable();

				var items = entities.Where(item => !CheckSent(item)).ToList();

				if (items.Any())
				{
					Logger.Information("[{WorkerName}] Заказы подлежащие отправке: {Orders}", nameof(SendOrdersWorker), items.Select(x => $"{x.Number.ToString()}:{x.Id.ToString()}"));

					items.ForEach(item =>
					{
						// Only a non-null result marks the order. A null result leaves it unsent,
						// so it is retried on the next tick; the split pass below works the same
						// way.
						var result = _loyaltyService.SendOrder(item);

						if (result != null)
						{
							AsSent(item);
						}
					});
				}

				var splitOrders = entities.Where(entity => CheckSplitSent(entity)).ToList();

				if (splitOrders.Any())
				{
					Logger.Information("[{WorkerName}] Разделенные заказы подлежащие отправке: {Orders}", nameof(SendOrdersWorker), splitOrders.Select(x => $"{x.Number.ToString()}:{x.Id.ToString()}"));

					splitOrders.ForEach(item =>
					{
						var result = _loyaltyService.SendOrder(item);

						if (result != null)
						{
							AsSent(item, true);
						}
					});
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, ex.Message);
			}
		}

		/// <summary>
		/// Returns true when a split order still needs sending. External data is read first, and
		/// the app cache only when that is null. Example: stored True gives checkValue true and a
		/// result of false; False, null or unparseable text gives true.
		/// </summary>
		private bool CheckSplitSent(IOrder entity)
		{
			var parentId = entity.GetParentId(_safeExternalDataService, _localCacheService);

			if (!parentId.HasValue)
			{
				return false;
			}

			return !bool.TryParse(_operationService.TryGetOrderExternalDataByKey(entity, GetSentKey(entity.Id))
								  ?? _appCache.Get<string>(GetSentKey(entity.Id)),
								  out bool checkValue
								  ) || !checkValue;
		}

		/// <summary>
		/// Split orders return true here so the first pass skips them. Otherwise the checks run in
		/// order: the per-order key, the legacy CheckSent key, then the app or local cache. A flag
		/// found only in a cache is written back to the order through AsSent. Any exception counts
		/// as not sent, so the order is picked up for sending.
		/// </summary>
		private bool CheckSent(IOrder order)
		{
			try
			{
				var parentId = order.GetParentId(_safeExternalDataService, _localCacheService);

				if (parentId.HasValue)
				{
					return true;
				}

				if (bool.TryParse(_operationService.TryGetOrderExternalDataByKey(order, GetSentKey(order.Id)), out bool result))
				{
					return result;
				}

				if (bool.TryParse(_operationService.TryGetOrderExternalDataByKey(order, "CheckSent"), out bool oldResult))
				{
					return oldResult;
				}

				if (bool.TryParse(_appCache.Get<string>(GetSentKey(order.Id)) ?? _localCacheService.Get<string>(GetSentKey(order.Id), order.Id), out bool cachedResult))
				{
					Logger.Information("The information that order [{OrderNumber}] has been sent has been removed from the local cache.", order.Number);
					_appCache.Remove(GetSentKey(order.Id));
					AsSent(order);
					return cachedResult;
				}

				return false;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, ex.Message);
				return false;
			}
		}

		private void AsSent(IOrder order, bool isSplitOrder = false)
		{
			// The id is captured first because order may be replaced by null below, and the id is
			// still needed for the app cache entry.
			var orderId = order.Id;

			try
			{
				if (!isSplitOrder)
				{
					order = _operationService.TryGetOrderById(order.Id);

					if (order != null)
					{
						_operationService.AddOrderExternalData(GetSentKey(order.Id), true.ToString(), false, order, _credentials);
					}
				}
				else
				{
					var parentId = order.GetParentId(_safeExternalDataService, _localCacheService);

					if (parentId.HasValue)
					{
						// The cached SailPlayOrder for the parent lists the child order ids. Each
						// child present in GetOrders gets the flag in both its external data and
						// the app cache.
						var splitData = _localCacheService.Get<SailPlayOrder>("order", parentId.Value);

						_operationService.GetOrders(false, false)
							.Where(entity => splitData.ChildOrderIds.Contains(entity.Id))
							.ToList()
							.ForEach(entity =>
							{
								_operationService.AddOrderExternalData(GetSentKey(entity.Id), true.ToString(), false, entity, _credentials);
								_appCache.Add(GetSentKey(entity.Id), true.ToString());
							});
					}
				}

				_appCache.Add(GetSentKey(orderId), true.ToString());
			}
			catch (EntityAlreadyInUseException ex)
			{
				Logger.Information("Failed to mark order [{OrderNumber}] as sent, the information will be written to the local cache. {ErMsg}", order.Number, ex.Message);
				_appCache.Add(GetSentKey(order.Id), true.ToString());
			}
		}

		/// <summary>
		/// For an order id, this gives CheckSent- followed by the Guid's default string form.
		/// </summary>
		private string GetSentKey(Guid orderId)
		{
			return $"CheckSent-{orderId}";
		}
	}
}
