using System;
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using RestSharp;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class SailPlayUserService : ISailPlayUserService
    {
        /// <summary>
        /// The client returns raw REST responses; callers of this service get null on any failure
        /// (see GetOkData).
        /// </summary>
        private readonly IUserClient _userClient;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        public SailPlayUserService(IUserClient userClient, IAppCache appCache, ILogger logger)
        {
            _userClient = userClient;
            _appCache = appCache;
            _logger = logger;
        }

        /// <inheritdoc />
        public UserData GetUserData(string card)
        {
            return GetUserData(new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, card));
        }

        /// <inheritdoc />
        public UserData GetUserDataByPhone(string phone)
        {
            return GetUserData(new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, phone));
        }

        /// <inheritdoc />
        public List<TagModel> GetTags(string originUserId)
        {
            return ToUserTags(_userClient.GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, originUserId)));
        }

        /// <inheritdoc />
        public List<TagModel> GetTagsByPhone(string phone)
        {
            return ToUserTags(_userClient.GetUserTags(phone));
        }

        /// <inheritdoc />
        public List<TagModel> GetCategoryTags(TagCategoryName category, bool refresh)
        {
            // One cache entry per category, so Manual and Visible expire and refresh
            // independently.
            var key = $"SailPlayUserService category tags {category}";
            // With refresh the entry is dropped first, so GetOrAdd below always calls SailPlay
            // again.
            if (refresh)
            {
                _appCache.Remove(key);
            }

            return _appCache.GetOrAdd(key, entry =>
            {
                // Пустой результат не кэшируем
                entry.AbsoluteExpiration = DateTimeOffset.Now;
                var categoryName = Enum.GetName(typeof(TagCategoryName), category);
                var categories = _userClient.GetCategoriesList().Data;
                // The category is matched by enum name, ignoring case, and only among items
                // flagged as categories.
                var tagCategory = categories?.Data?.FirstOrDefault(item =>
                    item.IsCategory && string.Equals(item.Name, categoryName, StringComparison.OrdinalIgnoreCase));
                if (tagCategory == null)
                {
                    _logger.Warning("Tag category {CategoryName} was not found in SailPlay", categoryName);
                    return new List<TagModel>();
                }

                var tags = _userClient.GetCategoryTags(tagCategory.Id).Data;
                if (tags == null || tags.Status != ResponceStatus.Ok || tags.Data == null)
                {
                    _logger.Warning("Failed to get tags of category {CategoryName}: {ErMsg}", categoryName, tags?.Message);
                    return new List<TagModel>();
                }

                // Only a fully successful fetch reaches here and keeps the list for one hour.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
                // Category entries inside the result are skipped; each tag is stamped with the
                // requested category.
                return tags.Data
                    .Where(item => !item.IsCategory)
                    .Select(item => new TagModel { TagValue = item.Name, TagCategory = category })
                    .ToList();
            });
        }

        /// <inheritdoc />
        public UserData CreateGuest(string phone, string card)
        {
            var userIdParams = new Dictionary<UserIdParam, object>
            {
                { UserIdParam.UserPhone, phone },
                { UserIdParam.OriginUserId, string.IsNullOrWhiteSpace(card) ? null : card }
            };

            return GetOkData(_userClient.CreateUser(userIdParams), "create guest");
        }

        /// <inheritdoc />
        public UserData CreateNewCard(string phone, string card)
        {
            var requestParams = new Dictionary<UpdateUserParam, object>
            {
                { UpdateUserParam.AddPhone, phone }
            };

            // Looks the user up by card and adds the phone to that user.
            return GetOkData(
                _userClient.UpdateUser(new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, card), requestParams),
                "create new card");
        }

        /// <inheritdoc />
        public UserData UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender)
        {
            var requestParams = new Dictionary<UpdateUserParam, object>
            {
                { UpdateUserParam.FirstName, firstName },
                { UpdateUserParam.LastName, lastName },
                { UpdateUserParam.MiddleName, middleName },
                { UpdateUserParam.BirthDate, birthDate },
                { UpdateUserParam.Sex, gender }
            };

            return GetOkData(
                _userClient.UpdateUser(new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, phone), requestParams),
                "update user");
        }

        private UserData GetUserData(KeyValuePair<UserIdParam, object> userIdParam)
        {
            return GetOkData(_userClient.GetUserInfo(userIdParam), "get user info");
        }

        /// <summary>
        /// Gives null for a missing response, missing body or non-Ok status. The logged text
        /// prefers the SailPlay message and falls back to the transport error.
        /// </summary>
        private UserData GetOkData(RestResponse<UserData> response, string action)
        {
            var data = response?.Data;
            if (data == null || data.Status != ResponceStatus.Ok)
            {
                _logger.Information("SailPlay failed to {Action}: {ErMsg}", action, data?.Message ?? response?.ErrorMessage);
                return null;
            }

            return data;
        }

        /// <summary>
        /// Теги пользователя, входящие в категории Visible и Manual
        /// </summary>
        private List<TagModel> ToUserTags(RestResponse<UserTags> response)
        {
            var data = response?.Data;
            if (data == null || data.Status != ResponceStatus.Ok)
            {
                _logger.Information("SailPlay failed to get user tags: {ErMsg}", data?.Message ?? response?.ErrorMessage);
                // Null rather than an empty list, so callers can tell a failed request from a user
                // without tags.
                return null;
            }

            // Manual comes first, so a name present in both categories resolves to Manual.
            var categoryTags = GetCategoryTags(TagCategoryName.Manual, false)
                .Concat(GetCategoryTags(TagCategoryName.Visible, false))
                .ToList();

            // User tags not found in Manual or Visible are dropped. New models are built because
            // the matched ones belong to the cached lists, and a caller's changes would otherwise
            // reach the cache.
            return (data.Events ?? Enumerable.Empty<UserTag>())
                .Select(item => categoryTags.FirstOrDefault(tag => tag.TagValue == item.Name))
                .Where(tag => tag != null)
                .Distinct(new TagModelValueComparer())
                .Select(tag => new TagModel { TagValue = tag.TagValue, TagCategory = tag.TagCategory })
                .ToList();
        }
    }
}
