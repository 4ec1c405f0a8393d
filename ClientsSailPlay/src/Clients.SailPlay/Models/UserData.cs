/*
 * User profile response content: names, id and origin id, gender, phone, email, birth date,
 * referral promocode, auth hash, the UserPoints balance and the HistoryRow list.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class UserData : BaseSailPlayResponceContent
    {
        #region Basic

        [JsonProperty(PropertyName = "last_name")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "middle_name")]
        public string MiddleName { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "origin_user_id")]
        public string OriginUserId { get; set; }

        [JsonProperty(PropertyName = "sex")]
        public Enums.Gender Sex { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "referral_promocode")]
        public string ReferralPromocode { get; set; }

        /// <summary>
        /// BirthDate is a nullable DateTime, so an absent or null birth date stays null rather than
        /// becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "birth_date")]
        public DateTime? BirthDate { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "auth_hash")]
        public string AuthHash { get; set; }

        [JsonProperty(PropertyName = "points")]
        public UserPoints Points { get; set; }

        /// <summary>
        /// Points and History are nested objects read from the same payload, so a single reply
        /// fills the profile, the balance and the history together.
        /// </summary>
        [JsonProperty(PropertyName = "history")]
        public ReadOnlyCollection<HistoryRow> History { get; set; }
        #endregion
    }
}
