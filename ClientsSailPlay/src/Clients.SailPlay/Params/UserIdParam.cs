using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Параметры получения пользователя
    /// </summary>
    /// <remarks>
    /// Параметр user_phone является обязательным для запроса
    /// Параметр origin_user_id является опциональным для запроса
    /// </remarks>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserIdParam
    {
        /// <summary>
        /// StringEnumConverter writes these EnumMember names; UserPhone is value 0, so default
        /// pairs carry it.
        /// </summary>
        [EnumMember(Value = "user_phone")]
        UserPhone, //Номер телефона пользователя
        [EnumMember(Value = "origin_user_id")]
        OriginUserId, //Идентификатор пользователя в вашей системе
    }
}
