/*
 * Drives the plug-in end to end through the in-memory front's events: scans, payment, bill, close,
 * split, storno and terminal tasks, each followed by checks on the order, printed lines, messages
 * and the server's recorded state. Background workers are run by calling Elapsed directly, so
 * their effect comes at a known point. Most amounts follow one order: two lattes at 250 (P-001)
 * and a cheesecake at 320 (P-004), 820 in all.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using FrontHost.Front.Screens;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.App.Workers;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Xunit;
using static Plugin.App.Tests.PluginFront;

namespace Plugin.App.Tests;

/// <summary>
/// Each order job of the plug-in, fired by the in-memory front's events against the SailPlay stand-in.
/// </summary>
public sealed class OrderJobTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server, config folder
    /// and plug-in, released in Dispose.
    /// </summary>
    private readonly PluginFront plugin = new();

    public void Dispose() => plugin.Dispose();

    [Fact]
    public void ScanOfAKnownPhoneOrCardChecksTheGuestIn()
    {
        // The order is opened first so the check-in below attaches the guest to it.
        var first = plugin.NewOrder(("1", 1));
        var byPhone = plugin.Front.Scan(Ivan);
        var client = plugin.Front.Clients.Single();
        // Renaming the front's client before the card scan shows the check-in restores the name
        // from SailPlay and reuses that client instead of adding another.
        client.Name = "Renamed in iiko";
        var second = plugin.NewOrder(("2", 1));
        var byCard = plugin.Front.Scan("1000000001");
        // A phone SailPlay does not know and a value that is neither phone nor card both return
        // false; each adds one error message, in this order.
        var unknown = plugin.Front.Scan("79995550000");
        var neither = plugin.Front.Scan("abc");

        Assert.Equal((true, true, false, false), (byPhone, byCard, unknown, neither));
        Assert.Equal(("Ivan", "1000000001", Ivan, "ivan@example.com"), (client.Name, client.CardNumber, client.Phones.Single().Value, client.Emails.Single().Value));
        Assert.Single(plugin.Front.Clients);
        Assert.All(new[] { first, second }, order =>
        {
            Assert.Equal(client.Id, order.CustomerIds.Single());
            Assert.Equal("False", order.ExternalData["CheckInByHandKey"]);
            // Ivan's VIP tag becomes the comment of the comment product item on both orders.
            Assert.Equal("VIP", Item(order, CommentProduct).Comment);
        });
        Assert.Equal(new[] { "error: Не удалось получить информацию о госте.", "error: Значение 'abc' не было определено как телефон или карта." }, plugin.Messages);
    }

    [Fact]
    public void QuickCheckinQrAddsTheGuestAndStoresThePromocode()
    {
        var order = plugin.NewOrder(("1", 1));
        // The QR carries Ivan's phone and SALE10, so one scan both checks the guest in and stores
        // the promocode.
        plugin.QuickCheckin("SALE10");
        var anonymous = plugin.NewOrder(("2", 1));
        // A QR with only a promocode keeps the order anonymous but still stores the code; the
        // broken JSON after the prefix only raises a warning.
        plugin.Front.Scan("""s_p:{"p_code":"MINUS200"}""");
        plugin.Front.Scan("s_p:{broken");

        Assert.Equal(plugin.Front.Clients.Single().Id, order.CustomerIds.Single());
        Assert.Equal("False", order.ExternalData["CheckInByHandKey"]);
        // The promocodes are kept in the order's external data as a JSON array of strings.
        Assert.Equal(new[] { "SALE10" }, JsonConvert.DeserializeObject<string[]>(order.ExternalData["promocodes"]));
        Assert.Empty(anonymous.CustomerIds);
        Assert.Equal(new[] { "MINUS200" }, JsonConvert.DeserializeObject<string[]>(anonymous.ExternalData["promocodes"]));
        Assert.Equal(new[] { "warning: Отсканирован некорректный qr-код" }, plugin.Messages);
    }

    [Fact]
    public void GoingToPaymentAppliesTheSailPlayDiscountByItemAndThePointsPayment()
    {
        // SALE10 takes 10%: 50 of P-001's 500 and 32 of P-004's 320. These add up to one SailPlay
        // discount of 82, split by item, and the 100 points become one payment of the points type.
        var order = CheckedInOrderWithPoints(100);

        Assert.True(plugin.Front.GoToPayment());

        var discount = order.AppliedDiscounts.Single();
        Assert.Equal(("SailPlayDiscountV8", 82m), (discount.Discount.DiscountType.Name, discount.DiscountSum));
        Assert.Equal((50m, 32m), (Item(order, "P-001").DiscountSum, Item(order, "P-004").DiscountSum));
        var points = order.Payments.Single();
        Assert.Equal(("Бонусы SailPlay", 100m), (points.Type.Name, points.Sum));
    }

    [Fact]
    public void AFailedCalcAsksAndIsRetriedOnYes()
    {
        var order = plugin.NewOrder(("1", 2), ("4", 1));
        plugin.QuickCheckin("SALE10");
        // Calc gets 503 until the cashier answers yes; the answer's action clears the flag just
        // before the answer is read, so the retry reaches a working server.
        plugin.RefuseCalc = true;
        plugin.Input.Add("yes", () => plugin.RefuseCalc = false);

        plugin.Front.GoToPayment();

        // The error prompt appears exactly once, and the retried calc still yields the 82
        // discount.
        Assert.Single(Regex.Matches(plugin.Text, "При расчете скидки SailPlay произошла ошибка"));
        Assert.Equal(82m, order.AppliedDiscounts.Single().DiscountSum);
    }

    [Fact]
    public void BillRemovesTheCommentAndPrintsThePointsOrTheSelfCheckinQr()
    {
        // The bill total traces as 820 - 82 discount - 100 points = 638; the comment item is taken
        // out of the order for the bill.
        var order = CheckedInOrderWithPoints(100);
        var bill = plugin.Front.Bill();
        var anonymous = plugin.NewOrder(("3", 1));
        var anonymousBill = plugin.Front.Bill();

        Assert.DoesNotContain(order.LiveItems, item => item.Product.Number == CommentProduct);
        Assert.Equal((82m, 100m), (order.AppliedDiscounts.Single().DiscountSum, order.Payments.Single().Sum));
        Assert.Equal(36m, Number(bill, "Будет накоплено бонусов:"));
        Assert.Equal(100m, Number(bill, "Будет списано бонусов:"));
        Assert.Equal(82m, Number(bill, "Скидка SailPlay:"));
        Assert.Equal(638m, Number(bill, "ИТОГО с учетом программы лояльности:"));
        // The anonymous bill prints a 10-digit self check-in QR ending in the order number padded
        // to six digits. Its JSON payload is cached under clients.payload. plus that code and
        // names the order and store department 1001.
        var qr = Regex.Match(string.Join("\n", anonymousBill), @"\[QR (\d{10})\]").Groups[1].Value;
        Assert.EndsWith(anonymous.Number.ToString("000000"), qr);
        var payload = JObject.Parse(plugin.Resolve<IAppCache>().Get<string>("clients.payload." + qr));
        Assert.Equal((anonymous.Id.ToString(), "1001"), ((string)payload["iiko_order_id"], (string)payload["store_department_id"]));
        // The lines starting with Будет (points to earn or spend) are printed only for a
        // checked-in guest.
        Assert.DoesNotContain(anonymousBill, line => line.StartsWith("Будет"));
    }

    [Fact]
    public void CancelledBillGetsTheCommentBackAndLosesTheSailPlayDiscount()
    {
        // No points, so only the SailPlay discount has to be undone.
        var order = CheckedInOrderWithPoints(0);
        plugin.Front.Bill();

        // Cancelling the bill must undo what Bill did: the comment item comes back and the
        // SailPlay discount leaves both the order and every item.
        plugin.Front.CancelBill();

        Assert.Equal("VIP", Item(order, CommentProduct).Comment);
        Assert.Empty(order.AppliedDiscounts);
        Assert.All(order.LiveItems, item => Assert.Equal(0m, item.DiscountSum));
    }

    [Fact]
    public void ChequeCarriesTheLoyaltyInformationUnlessItIsSwitchedOff()
    {
        // IVAN-LATTE makes the 250 latte a gift, and 50 points are written off, so the total
        // discount is -300 = -250 - 50. Points run 500 before, 50 spent and 16 earned, 466 after.
        plugin.NewOrder(("1", 1), ("4", 1));
        plugin.QuickCheckin("IVAN-LATTE");
        plugin.Task("write_off_points", """{"order_id":"$order","bonuses_spend":50}""");
        plugin.Front.GoToPayment();
        var cheque = plugin.Front.Close();
        // Switching PrintAdditionalInformation off in the live remote configuration affects the
        // next cheque, whose last line is then the cash payment.
        plugin.Resolve<RemoteConfigurationService<SailPlayPluginConfig>>().Get().PrintAdditionalInformation = false;
        plugin.NewOrder(("1", 1));
        plugin.Front.Scan(Ivan);
        var plainCheque = plugin.Front.Close();

        var text = string.Join("\n", cheque);
        Assert.Contains("Подробнее о заказе:\nLatte as a gift", text);
        Assert.Contains("Подарки:\n Latte", text);
        Assert.Equal(-250m, Number(cheque, "Скидка по акциям:"));
        Assert.Equal(-250m, Number(cheque, " Latte "));
        Assert.Equal(-300m, Number(cheque, "Итого скидка:"));
        // The points line is printed twice, once as -50 and once as 50.
        Assert.Equal(new[] { -50m, 50m }, Numbers(cheque, "Списано бонусов:"));
        Assert.Equal((500m, 16m, 466m), (Number(cheque, "Бонусов (до операции):"), Number(cheque, "Накоплено бонусов:"), Number(cheque, "Бонусов (после операции):")));
        Assert.StartsWith("Payment Наличные", plainCheque.Last());
    }

    [Fact]
    public void PointsPaymentByHandIsRefused()
    {
        var order = plugin.NewOrder(("1", 1));

        // Adding the points payment type by hand is refused: Pay returns null, no payment is
        // added, and the error message gives the reason.
        Assert.Null(plugin.Front.Pay("sp_points", 50));

        Assert.Empty(order.Payments);
        Assert.Equal(new[] { "error: Оплата Бонусы SailPlay отклонена: Данный тип оплаты не может быть добавлен вручную." }, plugin.Messages);
    }

    [Fact]
    public void ClosedOrderIsSentToSailPlayOnce()
    {
        var order = CheckedInOrderWithPoints(100);
        plugin.Front.GoToPayment();
        plugin.Front.Close();
        var worker = plugin.Resolve<SendOrdersWorker>();

        // Run twice, the worker still leaves one purchase, because the CheckSent-{id} mark it
        // writes on the order stops a second send.
        worker.Elapsed();
        worker.Elapsed();

        var purchase = plugin.Locked(state => state.Purchases.Single());
        // The purchase carries the order id as its number, user 1, 100 points written off, SALE10
        // and every item, the comment product included.
        Assert.Equal((order.Id.ToString(), "1", 100, "SALE10"), (purchase.OrderNum, purchase.UserId, purchase.Writeoff, purchase.Promocodes.Single()));
        Assert.Equal(new[] { "P-001 x2", "P-004 x1", CommentProduct + " x1" }, purchase.Positions.Select(p => $"{p.Sku} x{p.Quantity:0}"));
        Assert.Equal("True", order.ExternalData[$"CheckSent-{order.Id}"]);
        // The front's text includes the plug-in's log, where the sent request's close_date_time
        // appears.
        Assert.Contains("close_date_time", plugin.Text);
    }

    [Fact]
    public void SplitOrderIsSentOnceAllItsPartsAreClosed()
    {
        // Split leaves the first child open, so only that part is paid and closed here.
        var (parent, children) = SplitOrderWithPoints();
        var worker = plugin.Resolve<SendOrdersWorker>();
        plugin.Front.GoToPayment();
        plugin.Front.Close();
        // With one part still open, the worker sends nothing.
        worker.Elapsed();
        var sentBeforeLastPart = plugin.Locked(state => state.Purchases.Count);
        plugin.Front.SelectOrder(children[1].Number);
        plugin.Front.GoToPayment();
        plugin.Front.Close();

        // Once both parts are closed, exactly one purchase is sent: under the parent's id, with
        // all 200 points and both parts' items plus the comment product. Each child gets its own
        // sent mark.
        worker.Elapsed();
        worker.Elapsed();

        Assert.Equal(0, sentBeforeLastPart);
        var purchase = plugin.Locked(state => state.Purchases.Single());
        Assert.Equal((parent.Id.ToString(), "1", 200), (purchase.OrderNum, purchase.UserId, purchase.Writeoff));
        Assert.Equal(new[] { CommentProduct, "P-001", "P-006" }, purchase.Positions.Select(p => p.Sku).Order());
        Assert.All(children, child => Assert.Equal("True", child.ExternalData[$"CheckSent-{child.Id}"]));
    }

    [Fact]
    public void StornoDeletesThePurchaseInSailPlay()
    {
        // Two lattes (500) earn Ivan 25 points once sent, taking him from 500 to 525; Storno
        // deletes the purchase and brings him back to 500.
        var order = plugin.NewOrder(("1", 2));
        plugin.Front.Scan(Ivan);
        plugin.Front.Close();
        plugin.Resolve<SendOrdersWorker>().Elapsed();
        var sent = plugin.Locked(state => (state.Purchases.Count, state.Users[0].Points));

        plugin.Front.Storno(order.Number);

        Assert.Equal((1, 525m), sent);
        Assert.Equal((0, 500m), plugin.Locked(state => (state.Purchases.Count, state.Users[0].Points)));
    }

    [Fact]
    public void SplitKeepsTheParentOrderAndSpreadsItsPointsOverTheChildren()
    {
        var (parent, children) = SplitOrderWithPoints();

        // The parent survives in the local cache under order and its id, holding the child ids and
        // 200 points. Each child links back through ParentOrderId and holds 100, half of the 200.
        var sailPlayOrder = plugin.Resolve<ILocalCacheService>().Get<SailPlayOrder>("order", parent.Id);
        Assert.Equal(parent.Id.ToString(), sailPlayOrder.SailPlayOrderNumber);
        Assert.Equal(children.Select(child => child.Id), sailPlayOrder.ChildOrderIds);
        Assert.Equal(200m, sailPlayOrder.SailPointDiscount);
        Assert.All(children, child =>
        {
            Assert.Equal(parent.Id.ToString(), child.ExternalData["ParentOrderId"]);
            Assert.Equal(100m, plugin.Resolve<ILoyaltySailPlayService>().GetProvisionalPoints(child));
        });
    }

    [Fact]
    public void ScreenIsCachedAndTheOrderEditScreenRemovesTheSailPlayDiscount()
    {
        var order = CheckedInOrderWithPoints(0);
        plugin.Front.GoToPayment();
        var discountOnPayScreen = order.AppliedDiscounts.Count;
        var cache = plugin.Resolve<IAppCache>();
        // The current screen name is kept in the app cache under IikoCurrentScreenKey; moving to
        // the order edit screen drops the discount applied on the pay screen.
        var payScreen = cache.Get<string>(Constants.IikoCurrentScreenKey);

        plugin.Front.ChangeScreen(new OrderEditScreen());

        Assert.Equal((1, "OrderPayScreen"), (discountOnPayScreen, payScreen));
        Assert.Equal("OrderEditScreen", cache.Get<string>(Constants.IikoCurrentScreenKey));
        Assert.Empty(order.AppliedDiscounts);
        Assert.All(order.LiveItems, item => Assert.Equal(0m, item.DiscountSum));
    }

    [Fact]
    public void TerminalTasksCheckTheGuestInAndWriteOffPoints()
    {
        var order = plugin.NewOrder(("1", 1));

        // $order becomes the open order's id and Guid.Empty names no order. The check-in spends 50
        // and reports 12 total points from calc. Asking for 1000 writes off only the 125
        // available, and the task still completes. The missing order, the missing phone and the
        // unknown phone each end the task as Failed with its error_message.
        var checkin = plugin.Task("guest_checkin", $$"""{"order_id":"$order","guest_phone":"{{Ivan}}","bonuses_spend":50}""");
        var tooMany = plugin.Task("write_off_points", """{"order_id":"$order","bonuses_spend":1000}""");
        var missingOrder = plugin.Task("guest_checkin", $$"""{"order_id":"{{Guid.Empty}}","guest_phone":"{{Ivan}}"}""");
        var noGuest = plugin.Task("guest_checkin", """{"order_id":"$order"}""");
        var unknownGuest = plugin.Task("guest_checkin", """{"order_id":"$order","guest_phone":"79995550000"}""");
        var missingWriteOff = plugin.Task("write_off_points", $$"""{"order_id":"{{Guid.Empty}}","bonuses_spend":50}""");

        Assert.Equal(plugin.Front.Clients.Single().Id, order.CustomerIds.Single());
        var checkinResult = JObject.Parse(checkin.Result);
        Assert.Equal(("Completed", 50m, 12m), (checkin.Status, (decimal)checkinResult["write_off_result"]["bonuses_spend"], (decimal)checkinResult["calc_data"]["cart"]["total_points"]));
        var writeOff = JObject.Parse(tooMany.Result);
        Assert.Equal(("Completed", 125m, "В таске списания запрошено большее количество бонусов (1000) чем доступно (125)"),
            (tooMany.Status, (decimal)writeOff["bonuses_spend"], (string)writeOff["message"]));
        Assert.Equal(
            new[] { $"Failed: Order {Guid.Empty} not found", "Failed: Информация о госте не была передана, чекин не будет выполнен", "Failed: Не удалось получить информацию о госте, чекин не будет выполнен",
                $"Failed: Order {Guid.Empty} not found" },
            new[] { missingOrder, noGuest, unknownGuest, missingWriteOff }.Select(task => $"{task.Status}: {JObject.Parse(task.Result)["error_message"]}"));
    }

    [Fact]
    public void CheckInWorkerChecksInTheScannedValueOfExternalData()
    {
        var order = plugin.NewOrder(("1", 1));
        // The phone goes under the scanned-value key in the order's external data; the worker
        // checks the guest in and removes the key afterwards.
        plugin.Front.SetExternalData("lorneno.iikowaiter.checkinscannedvalue", Ivan);

        plugin.Resolve<CheckInWorker>().Elapsed();

        Assert.Equal(plugin.Front.Clients.Single().Id, order.CustomerIds.Single());
        Assert.False(order.ExternalData.ContainsKey("lorneno.iikowaiter.checkinscannedvalue"));
        Assert.Equal("VIP", Item(order, CommentProduct).Comment);
    }

    [Fact]
    public void TagsWorkerRefreshesTheTagCategories()
    {
        var users = plugin.Resolve<ISailPlayUserService>();
        // Tags are read once; then Gold is added on the server under the state lock, and the
        // worker's refresh must append it to the visible category.
        var before = users.GetCategoryTags(TagCategoryName.Visible, false).Select(tag => tag.TagValue).ToList();
        plugin.Locked(state => state.AddTag("Gold", "10"));

        plugin.Resolve<TagsWorker>().Elapsed();

        Assert.Equal(new[] { "VIP", "Birthday", "Newcomer" }, before);
        Assert.Equal(new[] { "VIP", "Birthday", "Newcomer", "Gold" }, users.GetCategoryTags(TagCategoryName.Visible, false).Select(tag => tag.TagValue));
    }

    /// <summary>Latte x2 and a cheesecake, Ivan checked in with SALE10 (10% off), the points written off by the guest app.</summary>
    private FrontHost.Front.Order CheckedInOrderWithPoints(decimal points)
    {
        var order = plugin.NewOrder(("1", 2), ("4", 1));
        plugin.QuickCheckin("SALE10");
        // The write-off runs only for a positive amount; $order targets the order just opened.
        if (points > 0)
        {
            plugin.Task("write_off_points", $$"""{"order_id":"$order","bonuses_spend":{{points}}}""");
        }

        return order;
    }

    /// <summary>A latte (cash register 1) and a salad (cash register 2) for Ivan with 200 points, split; the first part open.</summary>
    private (FrontHost.Front.Order Parent, List<FrontHost.Front.Order> Children) SplitOrderWithPoints()
    {
        // A latte on register 1 and a salad on register 2 give Split two child orders.
        var parent = plugin.NewOrder(("1", 1), ("6", 1));
        plugin.Front.Scan(Ivan);
        plugin.Task("write_off_points", """{"order_id":"$order","bonuses_spend":200}""");
        return (parent, plugin.Front.Split());
    }

    /// <summary>
    /// Number demands exactly one line with the label. Numbers parses, with the invariant culture,
    /// the last space-separated token of each line starting with the label, so a line ending in 82
    /// gives 82.
    /// </summary>
    private static decimal Number(List<string> lines, string label) => Numbers(lines, label).Single();

    private static decimal[] Numbers(List<string> lines, string label) => lines
        .Where(line => line.StartsWith(label))
        .Select(line => decimal.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last(), CultureInfo.InvariantCulture))
        .ToArray();
}
