/*
 * Asks for an employee PIN or a card swipe through the iiko input dialog, authenticates it and
 * checks for the ADMIN permission. It logs the outcome and returns false on cancel or on any
 * authentication or permission error. Services come from PluginContext.Container, so the container
 * must be set before the call.
 */
using System;
using Autofac;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
    /// <summary>
    /// Окна iiko
    /// </summary>
    public static class ViewManagerExtensions
    {
        /// <summary>
        /// Право администратора
        /// </summary>
        public const string AdminPermissionCode = "ADMIN";

        /// <summary>
        /// Запрашивает пин-код (или карту) сотрудника и проверяет, есть ли у него право администратора
        /// </summary>
        /// <returns>true, если пин-код принадлежит сотруднику с правом администратора</returns>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            // Depends on PluginContext.Container, which is null after the plugin stops, so this
            // cannot work then.
            var logger = PluginContext.Container.Resolve<ILogger>();
            var operations = PluginContext.Container.Resolve<IOperationService>();

            var input = viewManager.ShowInputDialog("Введите пин-код администратора", InputDialogTypes.String | InputDialogTypes.Card);
            string pinCode;
            switch (input)
            {
                case StringInputDialogResult text:
                    pinCode = text.Result;
                    break;
                case CardInputDialogResult card:
                    // The full track of a swiped card is used as the PIN value, so card input goes
                    // through the same AuthenticateByPin call.
                    pinCode = card.FullCardTrack;
                    break;
                // Any result that is neither a string nor a card counts as a cancelled input.
                default:
                    logger.Information("Admin permission check: PIN input cancelled");
                    return false;
            }

            try
            {
                var credentials = operations.AuthenticateByPin(pinCode);
                var allowed = operations.CheckPermission(credentials, AdminPermissionCode);
                logger.Information("Admin permission check: {Result}", allowed ? "allowed" : "the user has no admin permission");
                return allowed;
            }
            catch (Exception e)
            {
                // A failure of either call is logged as a warning and treated as no permission
                // instead of being passed on.
                logger.Warning("Admin permission check: PIN not accepted: {Message}", e.Message);
                return false;
            }
        }
    }
}
