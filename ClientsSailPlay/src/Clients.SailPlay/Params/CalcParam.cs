using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Параметры для метода Calc
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CalcParam
    {
        /// <summary>
        /// The EnumMember values are the parameter names. StringEnumConverter writes these values
        /// in JSON instead of the enum numbers.
        /// </summary>
        [EnumMember(Value = "user_phone")]
        UserPhone, //Номер телефона пользователя
        [EnumMember(Value = "origin_user_id")]
        OriginUserId, //Идентификатор пользователя в вашей системе
        [EnumMember(Value = "cart")]
        Cart, //Корзина пользователя
        [EnumMember(Value = "promocodes")]
        Promocodes, //Промо-коды пользователя
        [EnumMember(Value = "card_numbers")]
        CardNumbers, //Номера карт пользователя
        [EnumMember(Value = "verbose")]
        Verbose,
        [EnumMember(Value = "attrs")]
        Attrs,
        /// <summary>
        /// A key with a null value is not added to the request.
        /// </summary>
        [EnumMember(Value = "test_request")]
        TestRequest, //Тестовый запрос
    }
}
