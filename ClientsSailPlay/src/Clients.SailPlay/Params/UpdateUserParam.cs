using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// The EnumMember values are the parameter names. BirthDate is a DateTime and goes through the
    /// DateTime overload, which writes yyyy-MM-dd.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UpdateUserParam
    {
        [EnumMember(Value = "sex")]
        Sex, // Пол пользователя
        [EnumMember(Value = "first_name")]
        FirstName, // Имя пользователя
        [EnumMember(Value = "last_name")]
        LastName, // Фамилия пользователя
        [EnumMember(Value = "middle_name")]
        MiddleName, // Отчество пользователя
        [EnumMember(Value = "birth_date")]
        BirthDate, // День рождения пользователя в формате dd.mm.yyyy
        [EnumMember(Value = "add_phone")]
        AddPhone, // Дополнить или не перезаписывать телефон, если ID существующего пользователя и не зарегистрированного
        [EnumMember(Value = "new_phone")]
        NewPhone, // Сменить телефон пользователя, если ID существующего,
    }
}
