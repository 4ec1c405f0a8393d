using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Serilog.Core;
using Xunit;
using static Clients.SailPlay.Tests.SailPlayServerFixture;

namespace Clients.SailPlay.Tests;

/// <summary>
/// Each job of the library, through the real clients against the SailPlay stand-in.
/// </summary>
[Collection(nameof(SailPlayServerFixture))]
public sealed class ClientJobTests(SailPlayServerFixture server)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own cache, and all the
    /// clients that test builds share it.
    /// </summary>
    private readonly IAppCache cache = NewCache();

    [Fact]
    public void LoginIssuesATokenThatAuthenticatesRequests()
    {
        // A new LoginClient logs in by itself. The call after the assertions then shows that the
        // token it got is accepted by an authenticated GET.
        var login = Login().Login().Data;

        Assert.Equal(ResponceStatus.Ok, login.Status);
        Assert.NotEmpty(login.Token);
        Assert.Equal(ResponceStatus.Ok, Users().GetUserInfo(Phone("79990000001")).Data.Status);
    }

    [Fact]
    public void UsersAreCreatedReadUpdatedMergedAndGetCustomVars()
    {
        var users = Users();
        // The user is created with both a phone and an origin id, so that the merge below can find
        // it by origin id.
        var created = users.CreateUser(
            new() { [UserIdParam.UserPhone] = "79990001001", [UserIdParam.OriginUserId] = "CARD1001" },
            new() { [CreateUserParam.FirstName] = "Anna", [CreateUserParam.Sex] = Gender.Female }).Data;
        var updated = users.UpdateUser(
            Phone("79990001001"),
            new() { [UpdateUserParam.LastName] = "Smirnova", [UpdateUserParam.BirthDate] = new DateTime(1991, 2, 3) }).Data;
        users.CreateUser(new() { [UserIdParam.UserPhone] = "79990001002" });
        var customVar = users.AddCustomVar(Phone("79990001002"), "drink", "tea");
        // Moves the phone-only user into CARD1001. The merged answer then carries the custom var
        // "drink" set on the user being merged away, and that user's phone is no longer found.
        var merged = users.MergeUsers(new(FromUserParam.FromPhone, "79990001002"), new(ToUserParam.ToOid, "CARD1001"));

        Assert.Equal(("Anna", Gender.Female, "CARD1001"), (created.FirstName, created.Sex, created.OriginUserId));
        Assert.Equal(("Smirnova", new DateTime(1991, 2, 3)), (updated.LastName, updated.BirthDate));
        Assert.True(customVar.IsSuccessful);
        Assert.Equal("tea", (string)JObject.Parse(merged.Content)["custom_vars"]["drink"]);
        Assert.Equal("User not found", users.GetUserInfo(Phone("79990001002")).Data.Message);
        // Looks up a seeded user by origin id rather than by phone and checks the order number of
        // its single history row.
        Assert.Equal("1001-000017", users.GetUserInfo(new(UserIdParam.OriginUserId, "1000000001")).Data.History.Single().OrderNum);
    }

    [Fact]
    public void TagsAreListedByCategoryAndAddedToAndRemovedFromAUser()
    {
        var users = Users();
        var visible = users.GetCategoriesList().Data.Data.Single(category => category.Name == "Visible");
        // The tags are added on behalf of cashier "Test" and one of them is then removed. The user
        // ends with the tag it already had plus "Vegetarian", in that order.
        users.AddUserTags(Phone("79990000003"), new AddTagsParams { CashierName = "Test" }, ["Vegetarian", "Likes spicy"]);
        users.RemoveUserTags(Phone("79990000003"), ["Likes spicy"]);

        Assert.Contains("VIP", users.GetCategoryTags(visible.Id).Data.Data.Select(tag => tag.Name));
        Assert.Equal(new[] { "Newcomer", "Vegetarian" }, users.GetUserTags("79990000003").Data.Events.Select(tag => tag.Name));
    }

    [Fact]
    public void MarketingActionsBalanceAndAttributesFollowTheUser()
    {
        var users = Users();

        // The action "vip_desserts" is offered to user …001 and not to user …002, so the answer
        // depends on which user asks.
        Assert.Contains("vip_desserts", users.GetMarketingActions(Phone("79990000001")).Data.MarketingActionItems.Select(a => a.Alias));
        Assert.DoesNotContain("vip_desserts", users.GetMarketingActions(Phone("79990000002")).Data.MarketingActionItems.Select(a => a.Alias));
        Assert.Equal(1m, users.GetUserActionsBalance(Phone("79990000001")).Data.MarketingActionInfo.Single().RemainingCount);
        Assert.Equal(new[] { "P-003" }, users.GetUserAttributes(Phone("79990000001")).Data.Result.RecommendedDish.Single().Value.GetSkus());
    }

    [Fact]
    public void PromocodesAreFoundByNumberAndByOwner()
    {
        var promocodes = new PromocodeClient(Login(), server.Config(), Logger.None, cache);
        var own = promocodes.GetPromocodesForUser(Phone("79990000001"), null).Data.Promocodes.Single();

        Assert.True(promocodes.GetPromocodeInfo("SALE10").Data.Promocodes.Single().CanBeApplied);
        Assert.True(promocodes.GetPromocodeInfo("OLD2020").Data.Promocodes.Single().IsExpired);
        // The lower-case query "sale" still finds SALE10, and it finds only SALE10.
        Assert.Equal(new[] { "SALE10" }, promocodes.SearchPromocode("sale", Phone("79990000002")).Data.Promocodes.Select(p => p.Number));
        Assert.Equal(("IVAN-LATTE", "free_latte"), (own.Number, own.PossibleMarketingAction.Single().Alias));
    }

    [Fact]
    public void CalcPricesTheCartAndAPurchaseMovesPointsUntilItIsDeleted()
    {
        var purchases = new PurchaseClient(Login(), server.Config(), Logger.None, cache);
        var users = Users();
        var cart = new Dictionary<int, Product>
        {
            [1] = new() { Sku = "P-001", Name = "Latte", Price = 200, Quantity = 1 },
            [2] = new() { Sku = "P-004", Name = "Cheesecake", Price = 300, Quantity = 2 }
        };
        // Calc prices the cart with the promocode MINUS200 but records nothing. The purchase below
        // is made without that promocode.
        var calc = purchases.Calc(new() { [CalcParam.Cart] = cart, [CalcParam.Promocodes] = new[] { "MINUS200" } }, Phone("79990000002")).Data.Cart;
        var before = users.GetUserInfo(Phone("79990000002")).Data.Points.Total;
        var purchase = purchases.CreatePurchase(
            new() { [CreatePurchaseParam.OrderNum] = "T-1", [CreatePurchaseParam.Cart] = cart, [CreatePurchaseParam.DiscountPointsWriteoff] = 100 },
            Phone("79990000002")).Data.Purchase;
        var afterPurchase = users.GetUserInfo(Phone("79990000002")).Data.Points.Total;
        var deleted = purchases.DeletePurchase("T-1").Data;

        Assert.Equal(new[] { 120m, 180m }, calc.Positions.Select(position => position.NewPrice));
        Assert.Equal((15m, 150), (calc.TotalPoints, calc.TotalDiscountPointsMaxForUser));
        Assert.Equal(20m, purchase.PointsDelta);
        // The balance after the purchase is the earlier total minus the 100 points written off
        // plus the 20 earned. Deleting the purchase by order number "T-1" brings the balance back
        // to the earlier total.
        Assert.Equal(before - 100 + 20, afterPurchase);
        Assert.Equal("T-1", deleted.OrderNum);
        Assert.Equal(before, users.GetUserInfo(Phone("79990000002")).Data.Points.Total);
        // The parameter enums of different clients serialize to their snake_case wire names, not
        // to their C# names.
        Assert.Equal("""["cart","discount_points_writeoff","birth_date"]""",
            JsonConvert.SerializeObject(new Enum[] { CalcParam.Cart, CreatePurchaseParam.DiscountPointsWriteoff, UpdateUserParam.BirthDate }));
    }

    [Fact]
    public void BasketAddsCategoriesAndProductsAndAnswersAlreadyExistForAKnownSku()
    {
        var basket = new BasketClient(Login(), server.Config(), Logger.None, cache);

        Assert.Equal("ok", Status(basket.AddCategory("Tea", "G-T1", "G-01")));
        Assert.Equal("ok", Status(basket.AddProduct("Green", "P-T1", "G-T1")));
        // Adding the same SKU a second time is not an "ok" answer: the raw content says that it
        // already exists.
        Assert.Contains("already exist", basket.AddProduct("Green", "P-T1", "G-T1").Content);
        Assert.Equal("Green tea", (string)JObject.Parse(basket.EditProduct("Green tea", "P-T1", "G-T1").Content)["product"]["name"]);
    }

    [Fact]
    public void SmsCodeIsMade()
    {
        var sms = new SenderClient(Login(), server.Config(), Logger.None, cache).SendSmsCode("79990000001").Data;

        Assert.Equal(ResponceStatus.Ok, sms.Status);
        // The code the server returns is exactly four digits.
        Assert.Matches("^[0-9]{4}$", sms.SmsCode);
    }

    private LoginClient Login() => new(server.Config(), Logger.None, cache);

    private UserClient Users() => new(Login(), server.Config(), Logger.None, cache);

    /// <summary>
    /// Identifies a user by phone, in the key/value form that the clients' user-id parameters take.
    /// </summary>
    private static KeyValuePair<UserIdParam, object> Phone(string phone) => new(UserIdParam.UserPhone, phone);

    /// <summary>
    /// Reads the top-level "status" field from the raw JSON, for answers that the tests check
    /// without a typed model.
    /// </summary>
    private static string Status(RestResponse response) => (string)JObject.Parse(response.Content)["status"];
}
