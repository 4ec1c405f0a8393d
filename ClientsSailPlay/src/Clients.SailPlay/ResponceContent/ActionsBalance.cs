/*
 * Defines the response-content types for API replies: marketing action balance, cart calculation,
 * category and paged tag lists, deleted purchase, login token, marketing actions, promocodes,
 * purchase, SMS code, user attributes and user tags. The envelope classes derive from
 * BaseSailPlayResponceContent and map one JSON shape onto the Models types, while the
 * UserAttributesResult classes are plain nested parts. The only logic is
 * UserAttributesResultValueData.GetSkus, which turns a comma-separated RefId into SKU strings and
 * logs a failure instead of throwing it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;

namespace Clients.SailPlay.ResponceContent
{
    #region Разное
    #region MarketingActions
    public class ActionsBalance : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "marketing_actions_info")]
        public ReadOnlyCollection<MarketingAction> MarketingActionInfo { get; set; }
    }
    #endregion
    #region CartCalc
    /// <summary>
    /// Uses the same keys and types as PurchaseCart, but as response content in its own right
    /// rather than nested under a purchase.
    /// </summary>
    public class CalcData : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "marketing_actions_applied")]
        public ReadOnlyCollection<MarketingAction> MarketingActionsApplied { get; set; }

        [JsonProperty(PropertyName = "possible_marketing_actions")]
        public ReadOnlyCollection<MarketingAction> PossibleMarketingActions { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public CartData Cart { get; set; }

        [JsonProperty(PropertyName = "recommendations")]
        public ReadOnlyCollection<string> Recommendations { get; set; }
    }
    #endregion
    #region CategoryTags
    public class CategoriesResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "data")]
        public ReadOnlyCollection<TagCategory> Data { get; set; }
    }

    /// <summary>
    /// Data holds the entries, while Page, PerPage, LastPage and Total are taken as sent and are
    /// not checked against Data's count.
    /// </summary>
    public class CategoryTagsResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "last_page")]
        public int LastPage { get; set; }

        [JsonProperty(PropertyName = "per_page")]
        public int PerPage { get; set; }

        [JsonProperty(PropertyName = "page")]
        public int Page { get; set; }

        [JsonProperty(PropertyName = "total")]
        public int Total { get; set; }

        [JsonProperty(PropertyName = "data")]
        public ReadOnlyCollection<TagCategory> Data { get; set; }
    }
    #endregion
    #region DeletedPurchase
    /// <summary>
    /// Identifies a deleted purchase by its id and order number, both strings.
    /// </summary>
    public class DeletedPurchaseResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "order_num")]
        public string OrderNum { get; set; }
    }
    #endregion
    #region Login
    public class LoginResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
        /// <summary>
        /// Enabled is a plain flag that this class does not act on.
        /// </summary>
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; }
    }
    #endregion
    #region MarketingActions
    public class MarketingActions : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "marketing_actions")]
        public ReadOnlyCollection<MarketingAction> MarketingActionItems { get; set; }
    }
    #endregion
    #region PromocodesList
    public class PromocodesResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "promocodes")]
        public ReadOnlyCollection<Promocode> Promocodes { get; set; }
    }
    #endregion
    #region Purchase
    /// <summary>
    /// Reads the purchase record and its PurchaseCart side by side from one reply.
    /// </summary>
    public class PurchaseResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "purchase")]
        public PurchaseData Purchase { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public PurchaseCart Cart { get; set; }
    }
    #endregion
    #region SmsCode
    public class SmsCodeResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "sms_code")]
        public string SmsCode { get; set; }
    }
    #endregion
    #region UserAttributes
    public class UserAttributes : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "result")]
        public UserAttributesResult Result { get; set; }
    }

    /// <summary>
    /// Maps three fixed JSON keys that contain spaces onto lists; if one of those keys is absent,
    /// its list stays null.
    /// </summary>
    public class UserAttributesResult
    {
        [JsonProperty(PropertyName = "Favourite Dish")]
        public List<UserAttributesResultValue> FavouriteDish { get; set; }

        [JsonProperty(PropertyName = "Recommended Dish")]
        public List<UserAttributesResultValue> RecommendedDish { get; set; }

        [JsonProperty(PropertyName = "Bonus Dish")]
        public List<UserAttributesResultValue> BonusDish { get; set; }
    }
    public class UserAttributesResultValue
    {
        [JsonProperty(PropertyName = "value")]
        public UserAttributesResultValueData Value { get; set; }
    }

    /// <summary>
    /// RefId holds the SKUs as one string, which GetSkus splits.
    /// </summary>
    public class UserAttributesResultValueData
    {
        [JsonProperty(PropertyName = "ref_type")]
        public string RefType { get; set; }

        [JsonProperty(PropertyName = "ref_id")]
        public string RefId { get; set; }

        /// <summary>
        /// Возвращает коллекцию SKU товаров из RefId
        /// </summary>
        public IEnumerable<string> GetSkus()
        {
            try
            {
                // Strips every space and then splits on commas, so "A, B,C" gives A, B and C; an
                // empty RefId gives one empty string, a trailing comma adds an empty entry, and
                // tabs are not removed.
                return RefId.Replace(" ", "").Split(',').AsEnumerable();
            }
            catch (System.Exception ex)
            {
                // A null RefId throws inside the try, so the error is logged through Serilog and
                // an empty sequence is returned instead of the exception.
                Serilog.Log.Error(ex, ex.Message);
                return Enumerable.Empty<string>();
            }
        }
    }
    #endregion
    #region UserTags
    /// <summary>
    /// Events holds Models.UserTag items read from the "events" key.
    /// </summary>
    public class UserTags : BaseSailPlayResponceContent
    {
        [JsonProperty(PropertyName = "events")]
        public ReadOnlyCollection<Models.UserTag> Events { get; set; }
    }
    #endregion
    #endregion
}
