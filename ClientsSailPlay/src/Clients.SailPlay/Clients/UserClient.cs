/*
 * Wraps the SailPlay user endpoints: creating, reading, updating and merging users, managing user
 * tags and tag categories, reading action balances, attributes and marketing actions, and adding
 * custom variables. Every method builds a GET RestRequest for one of the relative paths below,
 * adds its parameters and runs it through the RestClient inherited from BaseClient, whose
 * authenticator appends the token and store department id. Several reads go through CachedExecute
 * with the inherited AppCache. Each method catches any exception, logs it and returns a
 * RestResponse carrying it in ErrorException and ErrorMessage, so callers inspect the response
 * instead of catching.
 */
namespace Clients.SailPlay.Clients;

using Base;
using Extensions;
using General.Extensions;
using General.Settings;
using Interfaces;
using LazyCache;
using Models;
using Newtonsoft.Json;
using Params;
using ResponceContent;
using RestSharp;
using Serilog;

public class UserClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
    : BaseClient(loginClient, sailPlayConfig, logger, appCache), IUserClient
{
    #region UriParams

    /// <summary>
    /// Paths are relative to the SailPlayConfig.Server base URL set in BaseClient.
    /// </summary>
    private const string UriPathForAdd = "api/v2/users/add";
    private const string UriPathForGetInfo = "api/v2/users/info";
    private const string UriPathForUpdate = "api/v2/users/update";
    private const string UriPathForMerge = "api/v2/users/merge";

    private const string UriPathForGetCategoriesList = "api/v2/tags/tree/flat-categories-list";
    private const string UriPathForGetCategoryTagList = "api/v2/tags/tree/flat-list";
    private const string UriPathForGetTagList = "api/v2/users/tags/list";
    /// <summary>
    /// The tag add and delete paths end with a slash, unlike the others, and the resource is sent
    /// as written.
    /// </summary>
    private const string UriPathForAddTagList = "api/v2/users/tags/add/";
    private const string UriPathForRemoveTagList = "api/v2/users/tags/delete/";

    private const string UriPathForGetActionsBalance = "api/v2/marketing-actions/balance";
    private const string UriPathForGetUserAttributes = "api/v2/users/attributes/get-values-by-user";
    private const string UriPathForAddCustomVars = "api/v2/users/custom-vars/add";
    private const string UriPathForMarketingActions = "api/v2/marketing-actions/list";

    /// <summary>
    /// Default for the history parameter of GetUserInfo.
    /// </summary>
    private const int HistoryDefaultValue = 1;

    #endregion


    /// <summary>
    /// Adds every identifier and then any extra create parameters, skipping entries whose value is
    /// null; requestParams may be null. A null userIdParams makes Where throw
    /// ArgumentNullException, which is caught and returned as an error response.
    /// </summary>
    public RestResponse<UserData> CreateUser(
        Dictionary<UserIdParam, object> userIdParams,
        Dictionary<CreateUserParam, object> requestParams = null)
    {
        try
        {
            // The 10-second request timeout replaces the client's 30-second default for this call
            // only.
            var request = new RestRequest { Resource = UriPathForAdd, Method = Method.Get, Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds };

            userIdParams.Where(param => param.Value != null).ToList()
                .ForEach(param => request.AddParameterIfNotNull(param));

            if (requestParams != null)
            {
                // Null values are filtered here, before AddParameterIfNotNull is reached.
                requestParams.Where(param => param.Value != null)
                .ToList().ForEach(param => request.AddParameterIfNotNull(param));
            }

            return RestClient.Execute<UserData>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while creating the user: {ErrorMessage}", exception.Message);
            return new RestResponse<UserData>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    
    
    /// <summary>
    /// Sends one user identifier plus history, which is 1 unless the caller passes another value.
    /// </summary>
    public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userIdParam, int history = HistoryDefaultValue)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForGetInfo, Method = Method.Get, Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds };

            request.AddParameterIfNotNull(userIdParam);
            request.AddParameterIfNotNull("history", history);

            return RestClient.Execute<UserData>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while requesting user information: {ErrorMessage}", exception.Message);
            return new RestResponse<UserData>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    
    /// <summary>
    /// Sets no request timeout, so the client's 30 seconds applies. requestParams is required: null
    /// makes Where throw, and the exception comes back inside the response.
    /// </summary>
    public RestResponse<UserData> UpdateUser(
        KeyValuePair<UserIdParam, object> userIdParam, 
        Dictionary<UpdateUserParam, object> requestParams)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForUpdate, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);

            requestParams.Where(param => param.Value != null)
                .ToList().ForEach(param => request.AddParameterIfNotNull(param));

            return RestClient.Execute<UserData>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while updating user data: {ErrorMessage}", exception.Message);
            return new RestResponse<UserData>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    
    /// <summary>
    /// The source and target users use distinct key types, so the two identifiers cannot be passed
    /// in swapped parameter positions.
    /// </summary>
    public RestResponse<UserData> MergeUsers(
        KeyValuePair<FromUserParam, object> fromUserIdParam,
        KeyValuePair<ToUserParam, object> toUserIdParam)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForMerge, Method = Method.Get };

            request.AddParameterIfNotNull(fromUserIdParam);
            request.AddParameterIfNotNull(toUserIdParam);

            return RestClient.Execute<UserData>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while merging users: {ErrorMessage}", exception.Message);
            return new RestResponse<UserData>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    
    /// <summary>
    /// Tags are joined with commas, so ["vip","new"] becomes "vip,new" and an empty list becomes an
    /// empty string; null tags make string.Join throw, which is caught. The extra parameters are
    /// sent as one JSON string under "params".
    /// </summary>
    public RestResponse AddUserTags(KeyValuePair<UserIdParam, object> userId, 
        AddTagsParams requestParams, List<string> tags)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForAddTagList, Method = Method.Get };

            // This writes into the caller's AddTagsParams object, so the value is in the
            // serialized JSON and remains set on that object afterwards.
            requestParams.StoreDepartmentId = SailPlayConfig.StoreDepartmentId;

            request.AddParameterIfNotNull(userId);
            request.AddParameterIfNotNull("tags", string.Join(",", tags));
            request.AddParameterIfNotNull("params", JsonConvert.SerializeObject(requestParams));

            // The response is read as UserTags, but the method's return type is the non-generic
            // RestResponse base.
            return RestClient.Execute<UserTags>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while adding user tags: {ErrorMessage}", exception.Message);
            return new RestResponse<UserTags>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    
    
    
    /// <summary>
    /// Uses the same comma-joined tag format as AddUserTags, but sends no params JSON.
    /// </summary>
    public RestResponse RemoveUserTags(KeyValuePair<UserIdParam, object> userId, List<string> tags)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForRemoveTagList, Method = Method.Get };

            request.AddParameterIfNotNull(userId);
            request.AddParameterIfNotNull("tags", string.Join(",", tags));

            return RestClient.Execute<UserTags>(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while removing user tags: {ErrorMessage}", exception.Message);
            return new RestResponse<UserTags>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    

    /// <summary>
    /// The category list goes through CachedExecute with a 15-minute span and content-format
    /// logging.
    /// </summary>
    public RestResponse<CategoriesResponceContent> GetCategoriesList()
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForGetCategoriesList, Method = Method.Get };
            return RestClient.CachedExecute<CategoriesResponceContent>(
                request, 
                Logger, 
                AppCache, 
                TimeSpan.FromMinutes(15), 
                loggingSettings: new LoggingSettings { LoggingFormat = General.Enums.LoggingType.Content }
            );
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting categories list: {ErrorMessage}", exception.Message);
            return new RestResponse<CategoriesResponceContent>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    /// <summary>
    /// Requests only page 1 with per_page set to 1000, so it returns at most the first 1000 tags
    /// under parent_id.
    /// </summary>
    public RestResponse<CategoryTagsResponceContent> GetCategoryTags(string parent_id)
    {
        try
        {
            var pageCount = "1000";
            var page = "1";
            var request = new RestRequest 
            { 
                Resource = UriPathForGetCategoryTagList, 
                Method = Method.Get,
            };
            // AddParameter is used here rather than AddParameterIfNotNull, so these three
            // parameters are added unconditionally.
            request.AddParameter("per_page", pageCount);
            request.AddParameter("page", page);
            request.AddParameter("parent_id", parent_id);
            return RestClient.Execute<CategoryTagsResponceContent>(
                request, 
                Logger,
                new LoggingSettings { LoggingFormat = General.Enums.LoggingType.Content }
            );
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting category tags: {ErrorMessage}", exception.Message);
            return new RestResponse<CategoryTagsResponceContent>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    /// <summary>
    /// Wraps the phone number as a UserPhone identifier and delegates to the general overload.
    /// </summary>
    public RestResponse<UserTags> GetUserTags(string userPhone, List<string> tags = null)
    {
        return GetUserTags(
            new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, userPhone),
            tags
        );
    }
    
    
    /// <summary>
    /// The tags list is passed to AddParameterIfNotNull as a list rather than being joined into a
    /// string as in AddUserTags.
    /// </summary>
    public RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userIdParam, List<string> tags = null)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForGetTagList, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);
            request.AddParameterIfNotNull("tags", tags);
            return RestClient.Execute<UserTags>(
                request,
                Logger, 
                new LoggingSettings { ContentHandling = General.Enums.HandlingType.Wrote });
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting user tags: {ErrorMessage}", exception.Message);
            return new RestResponse<UserTags>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    
    
    
    /// <summary>
    /// Calls CachedExecute without an explicit span, so the extension's own default applies.
    /// </summary>
    public RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userIdParam)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForGetActionsBalance, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);
            return RestClient.CachedExecute<ActionsBalance>(request, Logger, AppCache);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting the user's share balance: {ErrorMessage}", exception.Message);
            return new RestResponse<ActionsBalance>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }

    
    public RestResponse<UserAttributes> GetUserAttributes(KeyValuePair<UserIdParam, object> userIdParam)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForGetUserAttributes, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);
            // Attributes use a 20-second span, much shorter than the 15 minutes used for
            // categories.
            return RestClient.CachedExecute<UserAttributes>(request, Logger, AppCache, TimeSpan.FromSeconds(20));
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting user attributes: {ErrorMessage}", exception.Message);
            return new RestResponse<UserAttributes>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    
    
    /// <summary>
    /// Wraps the single pair in a dictionary and serializes it, so key "city" with value "Paris" is
    /// sent as vars={"city":"Paris"}. A null key makes the dictionary throw, and the exception is
    /// returned in the response. SafeExecute is used with no typed body.
    /// </summary>
    public RestResponse AddCustomVar(KeyValuePair<UserIdParam, object> userIdParam, string key, string value)
    {
        try
        {
            var custom_vars = new Dictionary<string, string> { { key, value } };
            var jsonCustomVars = JsonConvert.SerializeObject(custom_vars);
            
            var request = new RestRequest { Resource = UriPathForAddCustomVars, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);
            request.AddParameter("vars", jsonCustomVars);

            return RestClient.SafeExecute(request, Logger);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while set user's custom var: {ErrorMessage}", exception.Message);
            return new RestResponse
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
    
    
    /// <summary>
    /// Calls CachedExecute with its default span and sets ContentHandling to Wrote in the logging
    /// settings.
    /// </summary>
    public RestResponse<MarketingActions> GetMarketingActions(KeyValuePair<UserIdParam, object> userIdParam)
    {
        try
        {
            var request = new RestRequest { Resource = UriPathForMarketingActions, Method = Method.Get };

            request.AddParameterIfNotNull(userIdParam);
            
            return RestClient.CachedExecute<MarketingActions>(
                request, Logger, AppCache, loggingSettings: new LoggingSettings { ContentHandling = General.Enums.HandlingType.Wrote });
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "An error occurred while getting user shares: {ErrorMessage}", exception.Message);
            return new RestResponse<MarketingActions>
            {
                ErrorException = exception, ErrorMessage = exception.Message
            };
        }
    }
}
