using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Параметры для получения усера, с которого мы переносим данные, при обьединении юзеров
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FromUserParam
    {
        /// <summary>
        /// A merge takes one of these to pick the source user.
        /// </summary>
        [EnumMember(Value = "from_phone")]
        FromPhone, //Номер телефона пользователя
        [EnumMember(Value = "from_oid")]
        FromOid,
    }
}
