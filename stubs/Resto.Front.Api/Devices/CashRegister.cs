// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Devices
{
    /// <summary>
    /// A cash register.
    /// </summary>
    public interface ICashRegisterInfo
    {
    }

    /// <summary>
    /// A plug-in's part in the cash register's operations
    /// (see <see cref="IOperationService.RegisterChequeTaskProcessor"/>).
    /// </summary>
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }

        /// <summary>
        /// Before a cheque is printed.
        /// </summary>
        /// <returns>What to add to the cheque, or <c>null</c>.</returns>
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);

        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);

        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);

        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);

        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);

        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);

        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);

        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);

        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);

        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);

        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);

        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Data.Device
{
    /// <summary>
    /// Additions the host makes to a cheque.
    /// </summary>
    public class CashRegisterChequeExtensions
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    /// <summary>
    /// A cheque the cash register is to print.
    /// </summary>
    public class ChequeTask
    {
        public System.Guid OrderId { get; set; }

        public int OrderNumber { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    /// <summary>
    /// What <see cref="Devices.IChequeTaskProcessor.BeforeDoCheckAction"/> adds to the cheque.
    /// </summary>
    public class BeforeDoCheckActionResult
    {
        /// <summary>
        /// Documents printed after the cheque.
        /// </summary>
        public List<Document> AfterCheque { get; set; }
    }

    /// <summary>
    /// The result of a cash register's operation.
    /// </summary>
    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    /// <summary>
    /// A printed document.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// The document's markup (elements <c>left</c>, <c>center</c>, <c>pair</c>, <c>line</c>, <c>np</c>, <c>qrcode</c>...).
        /// </summary>
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    /// <summary>
    /// What a plug-in adds to a bill (<see cref="INotificationService.BillChequePrinting"/>).
    /// </summary>
    public class BillCheque
    {
        /// <summary>
        /// Markup printed before the bill's footer (see <see cref="Print.Document.Markup"/>).
        /// </summary>
        public XElement BeforeFooter { get; set; }
    }
}
