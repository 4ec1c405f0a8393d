using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// The EnumMember values are the parameter names, and StringEnumConverter writes them in JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CreateUserParam
    {
        [EnumMember(Value = "sex")]
        Sex, //Пол пользователя
        [EnumMember(Value = "first_name")]
        FirstName, // Имя пользователя
        [EnumMember(Value = "last_name")]
        LastName, // Фамилие пользователя
        [EnumMember(Value = "middle_name")]
        MiddleName, // Отчество пользователя
        [EnumMember(Value = "birth_date")]
        BirthDate, //День рождения пользователя в формате dd.mm.yyyy
    }
}
