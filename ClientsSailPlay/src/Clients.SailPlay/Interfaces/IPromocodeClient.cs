/*
 * Contract for promocode lookups by number. It covers plain info, a search optionally limited to
 * one user (null means no user filter), and a lookup for a given user.
 */
namespace Clients.SailPlay.Interfaces;

using Params;
using ResponceContent;
using RestSharp;

public interface IPromocodeClient
{
    RestResponse<PromocodesResponceContent> GetPromocodeInfo(string number);
    RestResponse<PromocodesResponceContent> SearchPromocode(string number, KeyValuePair<UserIdParam, object>? userIdParam = null);
    RestResponse<PromocodesResponceContent> GetPromocodesForUser(KeyValuePair<UserIdParam, object> userIdParam, string number);
}
