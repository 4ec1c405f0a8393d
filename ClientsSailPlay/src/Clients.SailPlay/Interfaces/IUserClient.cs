/*
 * User calls: create, read, update and merge users, manage tags and custom variables, and list
 * categories. Most calls pick out the user with one identifier pair whose key is a UserIdParam,
 * such as UserPhone or OriginUserId. Request fields come as enum-keyed dictionaries. Calls that
 * only change state return an untyped RestResponse with no deserialized content.
 */
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;
using System.Collections.Generic;

namespace Clients.SailPlay.Interfaces
{
    public interface IUserClient
    {
        /// <summary>
        /// Unlike the other calls, this one takes a dictionary of identifiers, so phone and origin
        /// ID can both be sent; requestParams may be null.
        /// </summary>
        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> userIdParams, Dictionary<CreateUserParam, object> requestParams = null);
        RestResponse<MarketingActions> GetMarketingActions(KeyValuePair<UserIdParam, object> userIdParam);
        RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userIdParam);
        RestResponse<UserAttributes> GetUserAttributes(KeyValuePair<UserIdParam, object> userIdParam);
        /// <summary>
        /// history defaults to 1 when the caller omits it.
        /// </summary>
        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userIdParam, int history = 1);
        RestResponse<CategoriesResponceContent> GetCategoriesList();
        RestResponse<CategoryTagsResponceContent> GetCategoryTags(string parent_id);
        /// <summary>
        /// Overload that identifies the user by a bare phone string instead of an identifier pair;
        /// a null tags list is the default.
        /// </summary>
        RestResponse<UserTags> GetUserTags(string userPhone, List<string> tags = null);
        RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userIdParam, List<string> tags = null);
        /// <summary>
        /// Data moves from the user named by the FromUserParam pair to the user named by the
        /// ToUserParam pair.
        /// </summary>
        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> fromUserIdParam, KeyValuePair<ToUserParam, object> toUserIdParam);
        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> userIdParam, Dictionary<UpdateUserParam, object> requestParams);
        RestResponse AddCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string key, string value);
        RestResponse AddUserTags(KeyValuePair<UserIdParam, object> userId, AddTagsParams addTagsParam, List<string> tags);
        RestResponse RemoveUserTags(KeyValuePair<UserIdParam, object> userId, List<string> tags);
    }
}
