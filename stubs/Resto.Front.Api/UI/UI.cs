// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api.UI
{
    /// <summary>
    /// The front's screen, as a plug-in talks to the cashier.
    /// </summary>
    public interface IViewManager
    {
        /// <summary>
        /// Shows the message of the progress bar of the running operation.
        /// </summary>
        void ChangeProgressBarMessage(string message);

        /// <returns><c>true</c> when the cashier answers yes.</returns>
        bool ShowYesNoPopup(string title, string message);

        /// <summary>
        /// Asks the cashier to type a number or swipe a card, as <paramref name="types"/> allows.
        /// </summary>
        /// <returns>What was entered, or <c>null</c> when the cashier cancelled.</returns>
        InputDialogResult ShowInputDialog(string title, InputDialogTypes types);
    }

    [Flags]
    public enum InputDialogTypes
    {
        String = 1,
        Card = 2
    }

    /// <summary>
    /// What <see cref="IViewManager.ShowInputDialog"/> got.
    /// </summary>
    public abstract class InputDialogResult
    {
    }

    public sealed class StringInputDialogResult : InputDialogResult
    {
        public string Result { get; set; }
    }

    public sealed class CardInputDialogResult : InputDialogResult
    {
        public string FullCardTrack { get; set; }
    }

    /// <summary>
    /// The printer of the front's receipts.
    /// </summary>
    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Data.Screens
{
    /// <summary>
    /// A screen of the front (<see cref="INotificationService.ScreenChanged"/>); the plug-in tells them apart by type
    /// and by the name of the screen's class.
    /// </summary>
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
    }

    /// <summary>
    /// The payment screen; the plug-in expects its class to be named <c>OrderPayScreen</c>.
    /// </summary>
    public interface IOrderPayScreen : IScreen
    {
    }
}

namespace Resto.Front.Api.OperationContexts
{
    /// <summary>
    /// The context of <see cref="INotificationService.NavigatingToPaymentScreen"/>.
    /// </summary>
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}
