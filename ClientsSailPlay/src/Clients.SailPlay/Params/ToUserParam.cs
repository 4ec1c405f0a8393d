using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Параметры для получения усера, на которого мы переносим данные, при обьединении юзеров
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ToUserParam
    {
        /// <summary>
        /// A merge takes one of these to pick the target user, paired with a FromUserParam.
        /// </summary>
        [EnumMember(Value = "to_phone")]
        ToPhone, //Номер телефона пользователя
        [EnumMember(Value = "to_oid")]
        ToOid, //Идентификатор пользователя в вашей системе
    }
}
