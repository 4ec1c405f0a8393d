namespace Plugin.App.Extensions
{
    using System.Collections.Generic;
    using Clients.SailPlay.Models;
    using Clients.SailPlay.Params;

    public static class UserDataExtensions
    {
        /// <summary>
        /// Идентификатор пользователя для запросов в SailPlay: номер карты (origin_user_id), иначе телефон
        /// </summary>
        /// <param name="userData">Данные пользователя SailPlay</param>
        public static KeyValuePair<UserIdParam, object> GetUserIdParam(this UserData userData)
        {
            // A blank or whitespace-only OriginUserId falls back to the phone, which is passed as
            // it is even if it is empty.
            return string.IsNullOrWhiteSpace(userData.OriginUserId)
                ? new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, userData.Phone)
                : new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, userData.OriginUserId);
        }
    }
}
