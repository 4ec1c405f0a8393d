/*
 * Serves two terminal tasks registered in the constructor: a guest check-in that attaches a
 * SailPlay user to an order and can also spend bonuses, and a stand-alone bonus write-off. Both
 * handlers load the order by Id and send a failed completion with a message through
 * SendTaskFailedWithLog when a step fails. When all steps succeed, they finish the task with
 * TaskCompleteAsync and a result object. ApplyWriteOff is shared by both and limits the requested
 * amount to the maximum the loyalty service allows for the order. Any exception inside a handler
 * becomes a failed task carrying the exception message.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Models.Tasks;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Serilog;
using System;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработчик тасков
    /// </summary>
    [Precreation]
    public sealed class TaskHandler : IEventsHandler        
    {
        #region Fields

        /// <summary>
        /// Предоставляет информацию о процессе заказа
        /// </summary>
        private readonly IOperationService _operationService;

        private readonly IOrderUserService _orderUserService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ITerminalService _terminalService;
        
        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILogger _logger;

        #endregion        
        /// <summary>
        /// Resolved from PluginContext.Container each time the property is read, not injected
        /// through the constructor.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();
        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public TaskHandler(IOperationService operationService,
            ITerminalService terminalService,
            IOrderUserService orderUserService,
            ISailPlayUserService sailPlayUserService,
            ILogger logger
            )
        {
            _terminalService = terminalService;
            _operationService = operationService;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            _logger = logger;

            // Each method name is bound to its payload type; tasks created under these names are
            // routed to OnCheckin and OnWriteOff.
            _terminalService.SubscribeTaskCreated<GuestCheckinPayload>("guest_checkin", OnCheckin);
            _terminalService.SubscribeTaskCreated<WriteOffPayload>("write_off_points", OnWriteOff);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Обработка создания таска на чекин гостя
        /// </summary>
        private void OnCheckin(TerminalTask<GuestCheckinPayload> task)
        {
            try
            {

                var order = _operationService.GetOrderById(task.Payload.OrderId);
                // If no order matches the payload's OrderId, the task fails and nothing else runs.
                if (order == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, $"Не удалось найти заказ по Id:{task.Payload.OrderId}");
                    return;
                }

                Clients.SailPlay.Models.UserData user;
                // A phone number takes precedence over a card number when both are sent; a blank
                // or whitespace-only value counts as absent.
                if (!string.IsNullOrWhiteSpace(task.Payload.GuestPhone))
                {
                    user = _sailPlayUserService.GetUserDataByPhone(task.Payload.GuestPhone);
                }
                else if (!string.IsNullOrWhiteSpace(task.Payload.GuestCard))
                {
                    user = _sailPlayUserService.GetUserData(task.Payload.GuestCard);
                }
                else
                {
                    SendTaskFailedWithLog(task.Id, task.Method, "Информация о госте не была передана, чекин не будет выполнен");
                    return;
                }

                // Only a null user stops the check-in here; the returned user is passed to AddUser
                // without further checks.
                if (user == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, "Не удалось получить информацию о госте, чекин не будет выполнен");
                    return;
                }

                // The guest is added before GetCalc and ApplyWriteOff run for this order.
                _orderUserService.AddUser(order, user, _operationService);
                var calc = LoyaltyService.GetCalc(order);

                // WriteOffResult is null when the payload asks for no spending (BonusesSpend not
                // positive and IsBonusesSpendMax false); the check-in still completes with the
                // calculation data.
                var result = new GuestCheckinResult
                {
                    CalcData = calc,
                    WriteOffResult = ApplyWriteOff(order, task.Payload.BonusesSpend, task.Payload.IsBonusesSpendMax)
                };

                _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Completed, result);
            }
            catch (Exception ex)
            {
                SendTaskFailedWithLog(task.Id, task.Method, ex.Message);
            }
        }

        /// <summary>
        /// Обработка создания списания бонусов
        /// </summary>
        private void OnWriteOff(TerminalTask<WriteOffPayload> task)
        {
            try
            {
                var order = _operationService.GetOrderById(task.Payload.OrderId);
                if (order == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, $"Не удалось найти заказ по Id:{task.Payload.OrderId}");
                    return;
                }

                // The task fails only when IsBonusesSpendMax is false and BonusesSpend is zero or
                // negative. For example, BonusesSpend 0 with the max flag set passes, and
                // BonusesSpend 150 passes whatever the flag is.
                if (!(task.Payload.IsBonusesSpendMax || !(task.Payload.BonusesSpend <= 0)))
                {
                    SendTaskFailedWithLog(task.Id, task.Method, $"В теле запроса не было информации о списании");
                    return;
                }

                var result = ApplyWriteOff(order, task.Payload.BonusesSpend, task.Payload.IsBonusesSpendMax);
                _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Completed, result);
            }
            catch (Exception ex)
            {
                SendTaskFailedWithLog(task.Id, task.Method, ex.Message);
            }
        }

        /// <summary>
        /// Reloads the order by Id so GetPointsMax works on the order as it is now, after any
        /// changes made earlier in the task. A positive bonusesSpend wins over the max flag. For
        /// example, a request for 500 with pointsMax 300 logs a warning, spends 300 and returns
        /// that warning. A request for 0 with the flag set spends pointsMax. A request for 0
        /// without the flag returns null and spends nothing.
        /// </summary>
        private WriteOffResult ApplyWriteOff(IOrder order, decimal bonusesSpend, bool isBonusesSpendMax) 
        {
            order = _operationService.GetOrderById(order.Id);
            var pointsMax = LoyaltyService.GetPointsMax(order);
            string warningMessage = null;
            if (bonusesSpend > 0)
            {
                if (pointsMax < bonusesSpend)
                {
                    warningMessage = $"В таске списания запрошено большее количество бонусов ({bonusesSpend}) чем доступно ({pointsMax})";
                    bonusesSpend = pointsMax;
                    _logger.Error(warningMessage);
                }
            }
            else if (isBonusesSpendMax)
            {
                bonusesSpend = pointsMax;
            }
            else 
            {
                return null;
            }

            // The amount passed here is the capped or maximum value, and the returned
            // WriteOffResult reports the same figure.
            LoyaltyService.AddProvisionalPoints(bonusesSpend, order, false);

            return new WriteOffResult
            {
                BonusesSpend = bonusesSpend,
                WarnMessage = warningMessage
            };
        }

        /// <summary>
        /// Логирование и отправка ошибки выполнения таска
        /// </summary>        
        /// <param name="taskId">ID выполняемого таска</param>
        /// <param name="taskName">Название выполняемого таска</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        private void SendTaskFailedWithLog(Guid taskId, string taskName, string errorMessage)
        {
            // The failure is logged through the WithoutSentry logger before the terminal service
            // is told about it.
            _logger.WithoutSentry().Error("task {TaskName}, error message: {Message}", taskName, errorMessage);
            // The error message is sent back to the terminal inside TaskFailedResult with status
            // Failed.
            _terminalService.TaskCompleteAsync(taskId, TerminalTaskStatus.Failed, new TaskFailedResult { ErrorMessage = errorMessage });
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Отписка от событий
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
