/*
 * Checks the rules the order jobs depend on by resolving the plug-in's own services from its
 * container, over a fresh PluginFront for each test. The rules are discount spreading, card and QR
 * validation, points spread over orders, promocode status, payment method naming, the
 * check-in-by-hand mark, the sent mark and split-order detection. The discount test uses the same
 * order as the job tests: two lattes at 250 and a cheesecake at 320, 820 in all.
 */
using FrontHost.Front;
using LazyCache;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Plugin.App.Workers;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog.Core;
using Xunit;
using static Plugin.App.Tests.PluginFront;

namespace Plugin.App.Tests;

/// <summary>
/// The rules the order jobs rest on, through the plug-in's own classes.
/// </summary>
public sealed class RuleTests : IDisposable
{
    private readonly PluginFront plugin = new();

    public void Dispose() => plugin.Dispose();

    [Fact]
    public void SailPlayDiscountIsSpreadOverTheItemsAndReplacedNotAdded()
    {
        var order = plugin.NewOrder(("1", 2), ("4", 1));
        plugin.Front.SetExternalData("promocodes", """["MINUS200"]""");
        var calc = plugin.Resolve<ILoyaltySailPlayService>().GetCalc(order);
        var discounts = plugin.Resolve<IOrderDiscountService>();
        // The promocode is stored in the order's external data before calc, so the 200 discount
        // comes from MINUS200.
        var discount = discounts.GetSailPlayDiscount(order, calc);

        // Applied twice to show a second update replaces the discount instead of adding one. 200
        // is spread by item sum: 200 × 500/820 = 121.95 on P-001 and 200 × 320/820 = 78.05 on
        // P-004, which add up to 200, leaving 620.
        discounts.UpdateDiscount(order, calc.Cart, discount, plugin.Front);
        discounts.UpdateDiscount(order, calc.Cart, discount, plugin.Front);

        Assert.Equal(200m, order.AppliedDiscounts.Single().DiscountSum);
        Assert.Equal((121.95m, 78.05m), (Item(order, "P-001").DiscountSum, Item(order, "P-004").DiscountSum));
        Assert.Equal(620m, order.ResultSum);
    }

    [Fact]
    public void CardLengthFollowsTheConfiguredRangeAndQuickCheckinItsPrefix()
    {
        var validate = plugin.Resolve<IValidateService>();

        // A setting of 10 means exactly 10 characters and 8-12 an inclusive range. The 9-digit
        // card, the 13-digit card and the card with a letter fail.
        Assert.Equal(
            new[] { true, false, true, false, false },
            new[] { validate.Card("1000000001", "10"), validate.Card("100000001", "10"), validate.Card("10000001", "8-12"),
                validate.Card("1000000000001", "8-12"), validate.Card("10000A0001", "10") });
        // A quick check-in QR is recognised by its s_p: prefix; a phone is not one.
        Assert.Equal((true, false), (validate.QuickCheckin("s_p:{}"), validate.QuickCheckin("79990000001")));
    }

    [Fact]
    public void PointsAreSpreadOverOrdersEvenlyUpToEachOrdersSum()
    {
        var latte = plugin.NewOrder(("1", 1));
        var espresso = plugin.NewOrder(("5", 1));
        var orders = new List<IOrder> { latte, espresso };

        // Latte 250, espresso 150. 100 splits evenly, 50 and 50. For 350, an even 175 exceeds the
        // espresso's 150, so the latte takes the rest, 200. For 420, both are filled to 250 and
        // 150, and the 20 left over is given to neither.
        Assert.Equal(new Dictionary<Guid, decimal> { [latte.Id] = 50, [espresso.Id] = 50 }, orders.GetPointToOrders(100));
        Assert.Equal(new Dictionary<Guid, decimal> { [latte.Id] = 200, [espresso.Id] = 150 }, orders.GetPointToOrders(350));
        Assert.Equal(new Dictionary<Guid, decimal> { [latte.Id] = 250, [espresso.Id] = 150 }, orders.GetPointToOrders(420));
    }

    [Fact]
    public void PromocodeStatusFollowsSailPlay()
    {
        var loyalty = plugin.Resolve<ILoyaltySailPlayService>();

        // The statuses come from the server: SALE10 Ok, NO-SUCH NotFound, OLD2020 NotAvailable,
        // and IVAN-LATTE Ok when checked with Ivan's phone.
        Assert.Equal(
            new[] { LoyaltySailPlayService.PromocodeStatus.Ok, LoyaltySailPlayService.PromocodeStatus.NotFound, LoyaltySailPlayService.PromocodeStatus.NotAvailable,
                LoyaltySailPlayService.PromocodeStatus.Ok },
            new[] { loyalty.CheckPromocode("SALE10"), loyalty.CheckPromocode("NO-SUCH"), loyalty.CheckPromocode("OLD2020"),
                loyalty.CheckPromocode("IVAN-LATTE", Ivan) });
    }

    [Fact]
    public void PaymentMethodIsNamedByTheKindsOfPaymentsButPoints()
    {
        var attributes = plugin.Resolve<ISailPlayAttributesService>();
        // Opens a fresh order for each call and adds a payment of 10 of each named type, one edit
        // session each.
        string PaidWith(params string[] types)
        {
            var order = plugin.NewOrder(("1", 1));
            foreach (var type in types)
            {
                var session = plugin.Front.CreateEditSession();
                session.AddPaymentItem(10, null, plugin.Front.PaymentTypes.Single(t => t.Name == type), order, null);
                plugin.Front.SubmitChanges(session, null);
            }

            return attributes.GetOrderAttributes(order).PaymentMethod;
        }

        // No payment gives none, one kind gives that kind's name, and two kinds give combined;
        // points are left out, so points plus cash count as cash.
        Assert.Equal(
            new[] { "none", "cash", "card_offline", "combined", "cash" },
            new[] { PaidWith(), PaidWith("Наличные"), PaidWith("Банковская карта"), PaidWith("Наличные", "Банковская карта"), PaidWith("Бонусы SailPlay", "Наличные") });
    }

    [Fact]
    public void CheckInByHandIsTheMarkElseAClientAddedInIiko()
    {
        var attributes = plugin.Resolve<ISailPlayAttributesService>();
        var order = plugin.NewOrder(("1", 1));
        // With no guest, CheckInByHand is null.
        var noGuest = attributes.GetOrderAttributes(order).CheckInByHand;
        var client = plugin.Front.CreateClient(Guid.NewGuid(), "Guest", null, null, DateTime.Now, null);
        var session = plugin.Front.CreateEditSession();
        session.AddClientToOrder(order, client);
        plugin.Front.SubmitChanges(session, null);
        // A client added through a front edit session, with no mark set, counts as checked in by
        // hand.
        var clientByHand = attributes.GetOrderAttributes(order).CheckInByHand;

        // Once the mark is set to false, it overrides the client added in the front.
        order.SetCheckInByHand(false, plugin.Front, null, Logger.None);

        Assert.Equal((null, true), (noGuest, clientByHand));
        Assert.False(order.GetCheckInByHand(plugin.Front));
        Assert.False(attributes.GetOrderAttributes(order).CheckInByHand);
    }

    [Fact]
    public void OrdersMarkedSentInTheOrderOrInTheCacheAreNotSent()
    {
        // The first order bears the older plain CheckSent mark; the second is marked only in the
        // app cache, under the id-keyed name; the third has no mark.
        var oldMark = plugin.NewOrder(("1", 1));
        plugin.Front.SetExternalData("CheckSent", "True");
        plugin.Front.Close();
        var cached = plugin.NewOrder(("2", 1));
        plugin.Front.Close();
        plugin.Resolve<IAppCache>().Add($"CheckSent-{cached.Id}", "True");
        var unsent = plugin.NewOrder(("3", 1));
        plugin.Front.Close();

        // Only the unmarked order is sent. The cache mark is copied into its order's external
        // data, while the plain mark is not turned into an id-keyed one.
        plugin.Resolve<SendOrdersWorker>().Elapsed();

        Assert.Equal(unsent.Id.ToString(), plugin.Locked(state => state.Purchases.Single().OrderNum));
        Assert.Equal("True", cached.ExternalData[$"CheckSent-{cached.Id}"]);
        Assert.False(oldMark.ExternalData.ContainsKey($"CheckSent-{oldMark.Id}"));
    }

    [Fact]
    public void SplitOrderIsOneWhoseParentKeepsItsParts()
    {
        var parent = plugin.NewOrder(("1", 1), ("6", 1));
        var children = plugin.Front.Split();
        var plain = plugin.NewOrder(("1", 1));
        var orphan = plugin.NewOrder(("2", 1));
        var unknownParent = Guid.NewGuid();
        plugin.Front.SetExternalData("ParentOrderId", unknownParent.ToString());
        var orders = plugin.Resolve<IOrderService>();

        // Every child is a split order, and GetOrders from any child returns all of its siblings;
        // a plain order returns only itself.
        Assert.All(children, child => Assert.True(orders.IsSplitOrder(child, null)));
        Assert.Equal(children.Select(child => child.Id), orders.GetOrders(children[1].Id).Select(order => order.Id));
        Assert.Equal(new[] { plain.Id }, orders.GetOrders(plain.Id).Select(order => order.Id));
        Assert.False(orders.IsSplitOrder(plain, null));
        // A ParentOrderId pointing at no known order is still returned by GetParentId, but does
        // not make the order a split one, and points added to it read back 0.
        Assert.Equal(unknownParent, orphan.GetParentId(plugin.Resolve<ISafeExternalDataService>(), plugin.Resolve<ILocalCacheService>()));
        Assert.False(orders.IsSplitOrder(orphan, null));
        var loyalty = plugin.Resolve<ILoyaltySailPlayService>();
        loyalty.AddProvisionalPoints(50, orphan);
        Assert.Equal(0m, loyalty.GetProvisionalPoints(orphan));
        // A child's parent is found with no external data service, from the local cache alone.
        Assert.Equal(parent.Id, children[0].GetParentId(null, plugin.Resolve<ILocalCacheService>()));
    }
}
