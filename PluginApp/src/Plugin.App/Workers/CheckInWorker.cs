/*
 * Every 10 seconds, finds orders that are still before the bill stage and do not contain the
 * product with SKU _artickle. For each one, it reads the value stored under the check-in key in
 * the order's external data. The value is treated as a card number or a phone number, and the
 * matching user is fetched from ISailPlayUserService. When the response status is Ok, that user is
 * compared with the user already attached to the order: a match gets a commented product added,
 * otherwise the user is attached and the check-in key is deleted. Errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Awesome.Worker.Base;
using Clients.SailPlay;
using Clients.SailPlay.Models;
using Plugin.App.Extensions;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;

using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

using Serilog;

namespace Plugin.App.Workers
{
	[PrecreationAttribute]
	public class CheckInWorker : BaseWorker
	{
		private readonly string _artickle = "13579024680135790123";
		private readonly string _checkInScannedValueKey = "lorneno.iikowaiter.checkinscannedvalue";
		/// <summary>
		/// Card length rule, read from the remote configuration once, in the constructor.
		/// </summary>
		private readonly string _rangeCountCharCardNumber;

		private readonly ICredentials _credentials;
		private readonly IOperationService _operationService;
		private readonly IValidateService _validateService;
		private readonly ISailPlayUserService _sailPlayUserService;
		private readonly IOrderUserService _orderUserService;
		private readonly IOrderProductCommentService _orderProductCommentService;

		public CheckInWorker(ILogger logger
			, ICredentials credentials
			, IOperationService operationService
			, IValidateService validateService
			, ISailPlayUserService sailPlayUserService
			, IOrderUserService orderUserService
			, IOrderProductCommentService orderProductCommentService
			, RemoteConfigurationService<SailPlayPluginConfig> configurationService
			) : base("SendOrdersWorker", TimeSpan.FromSeconds(10), false, logger)
		{
			_credentials = credentials;
			_operationService = operationService;
			_validateService = validateService;
			_sailPlayUserService = sailPlayUserService;
			_orderUserService = orderUserService;
			_orderProductCommentService = orderProductCommentService;
			_rangeCountCharCardNumber = configurationService.Get().RangeCountCharCardNumber;

			// Starts the timer as soon as the dependencies are set, so Elapsed can run right after
			// construction.
			Start();
		}

		public override void Elapsed()
		{
			try
			{
				var orders = _operationService.GetOrders(false, true)
					.Where(o => o.Status < OrderStatus.Bill)
					.Where(o => o.Items != null && !o.Items.GetProducts().Any(p => p.Sku == _artickle))
					.ToList();

				TryAddCommentByOrderExternalData(orders);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, ex.Message);
			}
		}

		/// <summary>
		/// Returns true if at least one order had a user resolved with an Ok status. The try wraps
		/// the whole loop, so one exception stops the remaining orders from being processed until
		/// the next tick.
		/// </summary>
		private bool TryAddCommentByOrderExternalData(IEnumerable<IOrder> orders)
		{
			var result = false;

			try
			{
				foreach (var order in orders)
				{
					// Reads the order again by id before its external data is read and edited.
					var _order = _operationService.GetOrderById(order.Id);
					var value = _operationService.TryGetOrderExternalDataByKey(_order, _checkInScannedValueKey);
					UserData userData = null;

					if (!string.IsNullOrEmpty(value))
					{
						// The card check runs before the phone check, so a value that passes both
						// is looked up as a card. A value that passes neither leaves userData
						// null: the order is skipped and its key stays for the next tick.
						if (CardValidate(value))
						{
							userData = _sailPlayUserService.GetUserData(value);
						}
						else if (PhoneValidate(value))
						{
							userData = _sailPlayUserService.GetUserDataByPhone(value);
						}

						if (userData != null)
						{
							if (userData.Status == Clients.SailPlay.Enums.ResponceStatus.Ok)
							{
								var checkinUserData = _orderUserService.GetUserData(_order);

								if (userData == checkinUserData)
								{
									_orderProductCommentService.AddCommentedProductToOrder(
											_operationService,
											_order,
											userData
										);
								}
								else
								{
									_orderUserService.AddUser(_order, userData, _operationService);

									// The order is fetched again after AddUser so that the key is
									// deleted from its current state. Once the key is gone, later
									// ticks find no value for this order and skip it.
									_order = _operationService.GetOrderById(_order.Id);

									_operationService.DeleteOrderExternalData(_checkInScannedValueKey, _order, _credentials);
								}

								result = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, ex.Message);
			}

			return result;
		}
		private bool PhoneValidate(string phoneNumber)
		{
			return _validateService.Phone(phoneNumber);
		}

		private bool CardValidate(string cardNumber)
		{
			return _validateService.Card(cardNumber, _rangeCountCharCardNumber);
		}
	}
}
