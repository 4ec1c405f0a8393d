// An example of the SailPlay client library: one command per client job; prints the answer (status and content).
// Settings: SAILPLAY_SERVER, SAILPLAY_STORE_DEPARTMENT_ID, SAILPLAY_STORE_DEPARTMENT_KEY, SAILPLAY_PIN_CODE.
// A user is a phone, or card:<origin_user_id>, or "-" for none; a cart is SKU:price[:quantity],...
using System.Globalization;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using LazyCache;
using RestSharp;

// Each setting falls back to a local demo value when its environment variable is not set.
var config = new SailPlayConfig
{
    Server = Environment.GetEnvironmentVariable("SAILPLAY_SERVER") ?? "https://localhost:5443/",
    StoreDepartmentId = Environment.GetEnvironmentVariable("SAILPLAY_STORE_DEPARTMENT_ID") ?? "1001",
    StoreDepartmentKey = Environment.GetEnvironmentVariable("SAILPLAY_STORE_DEPARTMENT_KEY") ?? "demo-key-1001",
    PinCode = Environment.GetEnvironmentVariable("SAILPLAY_PIN_CODE") ?? "1234"
};
// Logger.None discards every event, so the printed status and content are the only output.
var logger = Serilog.Core.Logger.None;
var cache = new CachingService();
// The other clients take this login client, and all of them share one config, logger and cache.
var login = new LoginClient(config, logger, cache);
var users = new UserClient(login, config, logger, cache);
var promocodes = new PromocodeClient(login, config, logger, cache);
var purchases = new PurchaseClient(login, config, logger, cache);
var basket = new BasketClient(login, config, logger, cache);
var sender = new SenderClient(login, config, logger, cache);

// A missing argument reads as null instead of throwing, so trailing optional arguments can be left
// out.
string Arg(int index) => args.Length > index ? args[index] : null;
// "-" or a missing argument gives the default pair, whose value is null. "card:42" gives
// OriginUserId "42", and anything else is taken as a phone.
KeyValuePair<UserIdParam, object> User(string value) => value is null or "-"
    ? default
    : value.StartsWith("card:") ? new(UserIdParam.OriginUserId, value[5..]) : new(UserIdParam.UserPhone, value);
// A missing tag list throws here, since Split is called on null.
List<string> Tags(string value) => value.Split(',').ToList();
// Keys are 1-based positions, and the invariant culture makes "." the decimal separator. Example:
// "A:10.5,B:3:2" gives {1: A, price 10.5, quantity 1; 2: B, price 3, quantity 2}. An item without
// a price throws.
Dictionary<int, Product> Cart(string value) => value.Split(',').Select(item => item.Split(':')).Select((item, index) => (item, index))
    .ToDictionary(p => p.index + 1, p => new Product
    {
        Sku = p.item[0],
        Price = decimal.Parse(p.item[1], CultureInfo.InvariantCulture),
        Quantity = p.item.Length > 2 ? decimal.Parse(p.item[2], CultureInfo.InvariantCulture) : 1
    });

// An unknown or missing command gives null, which prints the usage text.
RestResponse response = Arg(0) switch
{
    "login" => login.Login(),
    "user-create" => users.CreateUser(
        new() { [UserIdParam.UserPhone] = Arg(1), [UserIdParam.OriginUserId] = Arg(2) },
        new() { [CreateUserParam.FirstName] = Arg(3), [CreateUserParam.LastName] = Arg(4) }),
    "user-info" => users.GetUserInfo(User(Arg(1))),
    "user-update" => users.UpdateUser(User(Arg(1)), new()
    {
        [UpdateUserParam.FirstName] = Arg(2),
        [UpdateUserParam.LastName] = Arg(3),
        [UpdateUserParam.BirthDate] = Arg(4) == null ? null : DateTime.ParseExact(Arg(4), "yyyy-MM-dd", CultureInfo.InvariantCulture),
        [UpdateUserParam.Sex] = Arg(5) switch { "m" => Gender.Male, "f" => Gender.Female, _ => null }
    }),
    "user-merge" => users.MergeUsers(new(FromUserParam.FromPhone, Arg(1)), new(ToUserParam.ToPhone, Arg(2))),
    "user-var" => users.AddCustomVar(User(Arg(1)), Arg(2), Arg(3)),
    "tag-categories" => users.GetCategoriesList(),
    "category-tags" => users.GetCategoryTags(Arg(1)),
    "user-tags" => users.GetUserTags(User(Arg(1))),
    "tags-add" => users.AddUserTags(User(Arg(1)), new AddTagsParams { CashierName = "example" }, Tags(Arg(2))),
    "tags-remove" => users.RemoveUserTags(User(Arg(1)), Tags(Arg(2))),
    "actions" => users.GetMarketingActions(User(Arg(1))),
    "actions-balance" => users.GetUserActionsBalance(User(Arg(1))),
    "attributes" => users.GetUserAttributes(User(Arg(1))),
    "promo-info" => promocodes.GetPromocodeInfo(Arg(1)),
    "promo-search" => promocodes.SearchPromocode(Arg(1), Arg(2) == null ? null : User(Arg(2))),
    "promo-list" => promocodes.GetPromocodesForUser(User(Arg(1)), Arg(2)),
    "calc" => purchases.Calc(
        new() { [CalcParam.Cart] = Cart(Arg(2)), [CalcParam.Promocodes] = Arg(3)?.Split(',') },
        User(Arg(1))),
    "purchase" => purchases.CreatePurchase(
        new()
        {
            [CreatePurchaseParam.OrderNum] = Arg(2),
            [CreatePurchaseParam.Cart] = Cart(Arg(3)),
            [CreatePurchaseParam.DiscountPointsWriteoff] = int.Parse(Arg(4) ?? "0"),
            [CreatePurchaseParam.Promocodes] = Arg(5)?.Split(',')
        },
        User(Arg(1))),
    "purchase-delete" => purchases.DeletePurchase(Arg(1)),
    "basket-category" => basket.AddCategory(Arg(2), Arg(1), Arg(3)),
    "basket-product" => basket.AddProduct(Arg(2), Arg(1), Arg(3)),
    "basket-edit" => basket.EditProduct(Arg(2), Arg(1), Arg(3)),
    "sms" => sender.SendSmsCode(Arg(1)),
    _ => null
};

if (response == null)
{
    Console.WriteLine("""
        Commands:
          login
          user-create PHONE [CARD] [FIRST_NAME] [LAST_NAME]    user-info USER
          user-update USER FIRST_NAME LAST_NAME [yyyy-MM-dd] [m|f]
          user-merge FROM_PHONE TO_PHONE                       user-var USER KEY VALUE
          tag-categories    category-tags CATEGORY_ID    user-tags USER
          tags-add USER TAG,TAG    tags-remove USER TAG,TAG
          actions USER    actions-balance USER    attributes USER
          promo-info NUMBER    promo-search NUMBER [USER]    promo-list USER [NUMBER]
          calc USER CART [PROMOCODE,PROMOCODE]
          purchase USER ORDER_NUM CART [POINTS] [PROMOCODE,PROMOCODE]    purchase-delete ORDER_NUM
          basket-category SKU NAME [PARENT_SKU]    basket-product SKU NAME [CATEGORY_SKU]    basket-edit SKU NAME [CATEGORY_SKU]
          sms PHONE
        """);
    // Exit codes are 2 for usage, 1 for a failed answer and 0 for success.
    return 2;
}

// TrimEnd drops the trailing space when ErrorMessage is null.
Console.WriteLine($"{(int)response.StatusCode} {response.StatusCode} {response.ErrorMessage}".TrimEnd());
Console.WriteLine(response.Content);
return response.IsSuccessful ? 0 : 1;
