using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Plugin.App.Models.SailPlay;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис управления клиентами в SailPlay
    /// </summary>
    public interface ISailPlayUserService
    {
        /// <summary>
        /// Получить данные пользователя по номеру карты (origin_user_id)
        /// </summary>
        /// <param name="card">Номер карты</param>
        /// <returns>Данные пользователя, null если пользователь не найден</returns>
        UserData GetUserData(string card);

        /// <summary>
        /// Получить данные пользователя по номеру телефона
        /// </summary>
        /// <param name="phone">Номер телефона</param>
        /// <returns>Данные пользователя, null если пользователь не найден</returns>
        UserData GetUserDataByPhone(string phone);

        /// <summary>
        /// Получить теги пользователя по номеру карты (origin_user_id)
        /// </summary>
        List<TagModel> GetTags(string originUserId);

        /// <summary>
        /// Получить теги пользователя по номеру телефона
        /// </summary>
        List<TagModel> GetTagsByPhone(string phone);

        /// <summary>
        /// Получить теги категории SailPlay, названной как <paramref name="category"/>
        /// </summary>
        /// <param name="category">Категория тегов</param>
        /// <param name="refresh">Принудительно обновить кэш</param>
        List<TagModel> GetCategoryTags(TagCategoryName category, bool refresh);

        /// <summary>
        /// Зарегистрировать нового гостя
        /// </summary>
        /// <param name="phone">Номер телефона</param>
        /// <param name="card">Номер карты (не обязателен)</param>
        /// <returns>Данные созданного пользователя, null если пользователь не был создан</returns>
        UserData CreateGuest(string phone, string card);

        /// <summary>
        /// Выпустить гостю новую карту: телефон привязывается к пользователю с origin_user_id равным номеру карты
        /// </summary>
        /// <param name="phone">Номер телефона</param>
        /// <param name="card">Номер карты</param>
        /// <returns>Данные пользователя, null если карта не была зарегистрирована</returns>
        UserData CreateNewCard(string phone, string card);

        /// <summary>
        /// Обновить данные пользователя по номеру телефона
        /// </summary>
        /// <param name="phone">Номер телефона</param>
        /// <param name="birthDate">Дата рождения (yyyy-MM-dd)</param>
        /// <param name="lastName">Фамилия</param>
        /// <param name="firstName">Имя</param>
        /// <param name="middleName">Отчество</param>
        /// <param name="gender">Пол</param>
        /// <returns>Данные пользователя, null если данные не были обновлены</returns>
        UserData UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender);
    }
}
