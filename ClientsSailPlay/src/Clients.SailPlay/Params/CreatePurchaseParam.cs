/*
 * Keys for the CreatePurchase request dictionary. Newtonsoft.Json writes each member as its
 * EnumMember string, so DiscountPointsWriteoff becomes "discount_points_writeoff".
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Without StringEnumConverter, Newtonsoft.Json would write members as integers, such as
    /// OrderNum as 0 and Cart as 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CreatePurchaseParam
    {
        [EnumMember(Value = "order_num")]
        OrderNum, // Уникальный номер чека
        [EnumMember(Value = "cart")]
        Cart,
        [EnumMember(Value = "cart_id")]
        CartId,
        [EnumMember(Value = "promocodes")]
        Promocodes,
        [EnumMember(Value = "discount_points_writeoff")]
        DiscountPointsWriteoff,
        [EnumMember(Value = "force_complete")]
        ForceComplete,
        [EnumMember(Value = "attrs")]
        Attrs, //Пользовательские атрибуты покупки
        [EnumMember(Value = "test_request")]
        TestRequest //Тестовый запрос
    }
}
