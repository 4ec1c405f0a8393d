/*
 * Purchase calls: calculation, creation and deletion by order number, each returning a RestSharp
 * response typed to its content and taking request fields as an enum-keyed dictionary.
 */
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;
using System.Collections.Generic;

namespace Clients.SailPlay.Interfaces
{
    public interface IPurchaseClient
    {
        /// <summary>
        /// A default userIdParam has key UserPhone, the enum's first member, and a null value;
        /// timeout stays null unless given.
        /// </summary>
        RestResponse<CalcData> Calc(Dictionary<CalcParam, object> requestParams, KeyValuePair<UserIdParam, object> userIdParam = default, int? timeout = default);
        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> requestParams, KeyValuePair<UserIdParam, object> userIdParam = default);
        RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum);
    }
}
