// Stand-in for the SailPlay API server: every endpoint the SailPlay clients call, answered from the state and the request.
namespace SailPlay.Server;

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The endpoints. Each answer is <c>{"status":"ok", ...}</c> or <c>{"status":"error","message":...}</c>.
/// </summary>
public sealed class SailPlayApi(SailPlayState state)
{
    /// <summary>
    /// The GET endpoints: each checks token and store_department_id first.
    /// </summary>
    public Dictionary<string, Func<IQueryCollection, object>> Routes => new()
    {
        ["api/v2/users/add"] = AddUser,
        ["api/v2/users/info"] = q => UserJson(RequiredUser(q), q.Get("history") == "1"),
        ["api/v2/users/update"] = UpdateUser,
        ["api/v2/users/merge"] = MergeUsers,
        ["api/v2/users/custom-vars/add"] = AddCustomVars,
        ["api/v2/users/attributes/get-values-by-user"] = UserAttributes,
        ["api/v2/tags/tree/flat-categories-list"] = CategoriesList,
        ["api/v2/tags/tree/flat-list"] = CategoryTags,
        ["api/v2/users/tags/list"] = UserTags,
        ["api/v2/users/tags/add"] = AddUserTags,
        ["api/v2/users/tags/delete"] = RemoveUserTags,
        ["api/v2/marketing-actions/list"] = q => new { MarketingActions = Actions(RequiredUser(q), false) },
        ["api/v2/marketing-actions/balance"] = q => new { MarketingActionsInfo = Actions(RequiredUser(q), true) },
        ["api/v2/marketing-actions/calc/light"] = Calc,
        ["api/v2/purchases/new"] = CreatePurchase,
        ["api/v1/purchases/delete"] = DeletePurchase,
        ["api/v2/promocodes/info"] = PromocodeInfo,
        ["api/v2/promocodes/search"] = SearchPromocodes,
        ["api/v2/promocodes/list-for-user"] = UserPromocodes,
        ["api/v2/basket/categories/add"] = AddBasketCategory,
        ["api/v2/basket/products/add"] = AddBasketProduct,
        ["api/v2/basket/products/edit"] = EditBasketProduct,
        ["api/v2/sender/messages/send/sms-code"] = SendSmsCode
    };

    /// <summary>
    /// Runs an endpoint under the state's lock and writes its answer; <paramref name="checkToken"/> for every call but login.
    /// </summary>
    public IResult Answer(HttpContext context, bool checkToken, Func<object> handler)
    {
        JsonObject answer;
        lock (state)
        {
            try
            {
                if (checkToken)
                {
                    CheckToken(context.Request.Query);
                }

                answer = JsonSerializer.SerializeToNode(handler(), SailPlayState.Json).AsObject();
                answer.Insert(0, "status", "ok");
            }
            catch (Exception exception)
            {
                answer = new JsonObject { ["status"] = "error", ["message"] = exception.Message };
            }
        }

        context.Items["answer"] = (string)answer["status"] == "ok" ? "ok" : $"error: {answer["message"]}";
        return Results.Text(answer.ToJsonString(SailPlayState.Json), "application/json");
    }

    #region Login

    public object Login(IFormCollection form)
    {
        string id = form["store_department_id"], key = form["store_department_key"], pin = form["pin_code"];
        var store = state.Stores.FirstOrDefault(s => s.StoreDepartmentId == id && s.StoreDepartmentKey == key && s.PinCode == pin)
            ?? throw new InvalidOperationException("Wrong store_department_id, store_department_key or pin_code");
        var token = Guid.NewGuid().ToString("N");
        state.Tokens[token] = store.StoreDepartmentId;
        return new { Token = token, Enabled = true };
    }

    private void CheckToken(IQueryCollection q)
    {
        var token = q.Get("token");
        if (token == null || !state.Tokens.TryGetValue(token, out var storeId))
        {
            throw new InvalidOperationException("Invalid token");
        }
        if (storeId != q.Get("store_department_id"))
        {
            throw new InvalidOperationException("store_department_id does not match the token");
        }
    }

    #endregion

    #region Users

    private object AddUser(IQueryCollection q)
    {
        var phone = Phone(q.Get("user_phone"));
        var originUserId = q.Get("origin_user_id");
        if (phone == null && originUserId == null)
        {
            throw new InvalidOperationException("user_phone or origin_user_id is required");
        }
        if (phone != null && state.Users.Any(u => u.Phone == phone))
        {
            throw new InvalidOperationException("User with this phone already exists");
        }
        if (originUserId != null && state.Users.Any(u => u.OriginUserId == originUserId))
        {
            throw new InvalidOperationException("User with this origin_user_id already exists");
        }

        var user = new User
        {
            Id = (state.Users.Select(u => int.Parse(u.Id)).DefaultIfEmpty().Max() + 1).ToString(),
            Phone = phone,
            OriginUserId = originUserId
        };
        SetUserFields(user, q);
        state.Users.Add(user);
        return UserJson(user, false);
    }

    private object UpdateUser(IQueryCollection q)
    {
        var originUserId = q.Get("origin_user_id");
        var addPhone = Phone(q.Get("add_phone"));
        var user = originUserId != null && addPhone != null && state.Users.All(u => u.OriginUserId != originUserId)
            ? state.Users.FirstOrDefault(u => u.Phone == addPhone)
            : null;
        if (user != null)
        {
            // A card not known yet, sent with the phone of a known user: the card becomes that user's.
            user.OriginUserId = originUserId;
        }

        user ??= RequiredUser(q);
        SetUserFields(user, q);
        if (Phone(q.Get("new_phone")) is { } newPhone)
        {
            user.Phone = FreePhone(newPhone, user);
        }
        if (addPhone != null && user.Phone == null)
        {
            user.Phone = FreePhone(addPhone, user);
        }

        return UserJson(user, false);
    }

    private object MergeUsers(IQueryCollection q)
    {
        var from = FindUser(q, "from_phone", "from_oid") ?? throw new InvalidOperationException("from_phone or from_oid is required");
        var to = FindUser(q, "to_phone", "to_oid") ?? throw new InvalidOperationException("to_phone or to_oid is required");
        if (from == to)
        {
            throw new InvalidOperationException("Cannot merge a user into itself");
        }

        state.Users.Remove(from);
        to.Points += from.Points;
        to.Spent += from.Spent;
        to.History.AddRange(from.History);
        to.Tags.AddRange(from.Tags.Except(to.Tags));
        foreach (var mark in from.TagMarks)
        {
            to.TagMarks.TryAdd(mark.Key, mark.Value);
        }
        foreach (var customVar in from.CustomVars)
        {
            to.CustomVars.TryAdd(customVar.Key, customVar.Value);
        }
        to.Phone ??= from.Phone;
        to.OriginUserId ??= from.OriginUserId;
        state.Purchases.Where(p => p.UserId == from.Id).ToList().ForEach(p => p.UserId = to.Id);
        state.Promocodes.Where(p => p.OwnerId == from.Id).ToList().ForEach(p => p.OwnerId = to.Id);
        return UserJson(to, true);
    }

    private object AddCustomVars(IQueryCollection q)
    {
        var user = RequiredUser(q);
        var vars = JsonSerializer.Deserialize<Dictionary<string, string>>(Required(q, "vars"));
        foreach (var customVar in vars)
        {
            user.CustomVars[customVar.Key] = customVar.Value;
        }

        return new { user.CustomVars };
    }

    private object UserAttributes(IQueryCollection q)
    {
        var user = RequiredUser(q);
        var attributes = new Dictionary<string, List<string>>(user.Attributes);
        var favourite = state.Purchases.Where(p => p.UserId == user.Id)
            .SelectMany(p => p.Positions)
            .GroupBy(p => p.Sku)
            .OrderByDescending(g => g.Sum(p => p.Quantity))
            .Take(3)
            .Select(g => g.Key)
            .ToList();
        if (favourite.Count > 0)
        {
            attributes["Favourite Dish"] = favourite;
        }

        return new
        {
            Result = attributes.ToDictionary(
                a => a.Key,
                a => new[] { new { Value = new { RefType = "sku", RefId = string.Join(", ", a.Value) } } })
        };
    }

    private void SetUserFields(User user, IQueryCollection q)
    {
        user.FirstName = q.Get("first_name") ?? user.FirstName;
        user.LastName = q.Get("last_name") ?? user.LastName;
        user.MiddleName = q.Get("middle_name") ?? user.MiddleName;
        if (q.Get("sex") is { } sex)
        {
            user.Sex = int.Parse(sex);
        }
        if (q.Get("birth_date") is { } birthDate)
        {
            user.BirthDate = DateTime.ParseExact(birthDate, ["yyyy-MM-dd", "dd.MM.yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None)
                .ToString("yyyy-MM-dd");
        }
    }

    private string FreePhone(string phone, User user)
    {
        return state.Users.Any(u => u.Phone == phone && u != user)
            ? throw new InvalidOperationException("User with this phone already exists")
            : phone;
    }

    private object UserJson(User user, bool history) => new
    {
        user.Id,
        user.Phone,
        user.OriginUserId,
        user.FirstName,
        user.LastName,
        user.MiddleName,
        user.Email,
        user.Sex,
        user.BirthDate,
        Points = new { Confirmed = (int)user.Points, Total = user.Points, user.Spent, SpentExtra = 0, Unconfirmed = 0 },
        user.CustomVars,
        History = history ? user.History : null
    };

    /// <summary>
    /// The user named by origin_user_id or else user_phone (or the names given); null when neither is sent.
    /// </summary>
    private User FindUser(IQueryCollection q, string phoneName = "user_phone", string originUserIdName = "origin_user_id")
    {
        var originUserId = q.Get(originUserIdName);
        var phone = Phone(q.Get(phoneName));
        if (originUserId == null && phone == null)
        {
            return null;
        }

        return (originUserId != null
                ? state.Users.FirstOrDefault(u => u.OriginUserId == originUserId)
                : state.Users.FirstOrDefault(u => u.Phone == phone))
            ?? throw new InvalidOperationException("User not found");
    }

    private User RequiredUser(IQueryCollection q)
    {
        return FindUser(q) ?? throw new InvalidOperationException("user_phone or origin_user_id is required");
    }

    private static string Phone(string value)
    {
        var digits = value == null ? "" : new string(value.Where(char.IsDigit).ToArray());
        return digits.Length == 0 ? null : digits;
    }

    #endregion

    #region Tags

    private object CategoriesList(IQueryCollection q) => new
    {
        Data = state.TagCategories.Select(c => new
        {
            c.Id,
            IsCategory = true,
            Kind = "category",
            c.Name,
            IsDeletable = false,
            HasChildren = state.Tags.Any(t => t.ParentId == c.Id),
            c.CategoryColor,
            IsSystem = false
        })
    };

    private object CategoryTags(IQueryCollection q)
    {
        var parentId = Required(q, "parent_id");
        if (state.TagCategories.All(c => c.Id != parentId))
        {
            throw new InvalidOperationException("Category not found");
        }

        var perPage = int.Parse(q.Get("per_page") ?? "20");
        var page = int.Parse(q.Get("page") ?? "1");
        var tags = state.Tags.Where(t => t.ParentId == parentId).ToList();
        return new
        {
            LastPage = Math.Max(1, (tags.Count + perPage - 1) / perPage),
            PerPage = perPage,
            Page = page,
            Total = tags.Count,
            Data = tags.Skip((page - 1) * perPage).Take(perPage).Select(t => new
            {
                t.Id,
                t.ParentId,
                IsCategory = false,
                Kind = "tag",
                t.Name,
                IsDeletable = true,
                HasChildren = false,
                IsSystem = false
            })
        };
    }

    private object UserTags(IQueryCollection q)
    {
        var user = RequiredUser(q);
        var filter = q.Get("tags") is { } tags ? List(tags) : null;
        return TagEvents(user, filter);
    }

    private object AddUserTags(IQueryCollection q)
    {
        var user = RequiredUser(q);
        var senderName = q.Get("params") is { } parameters ? (string)JsonNode.Parse(parameters)?["cashier_name"] : null;
        foreach (var name in List(Required(q, "tags")).Where(name => !user.Tags.Contains(name)))
        {
            user.Tags.Add(name);
            user.TagMarks[name] = (DateTimeOffset.Now, senderName);
        }

        return TagEvents(user, null);
    }

    private object RemoveUserTags(IQueryCollection q)
    {
        var user = RequiredUser(q);
        foreach (var name in List(Required(q, "tags")))
        {
            user.Tags.Remove(name);
            user.TagMarks.Remove(name);
        }

        return TagEvents(user, null);
    }

    private object TagEvents(User user, List<string> filter) => new
    {
        Events = user.Tags.Where(name => filter == null || filter.Contains(name)).Select(name =>
        {
            var tag = state.Tags.FirstOrDefault(t => t.Name == name) ?? state.AddTag(name, null);
            var mark = user.TagMarks.GetValueOrDefault(name, (Date: state.LoadedAt, SenderName: null));
            return new
            {
                tag.Id,
                IsCategory = false,
                Kind = "tag",
                CreateDate = mark.Date,
                tag.ParentId,
                CategoryColor = state.TagCategories.FirstOrDefault(c => c.Id == tag.ParentId)?.CategoryColor,
                mark.SenderName,
                IsChainsEvent = false,
                IsCampaignsEvent = false,
                IsFuture = false,
                tag.Name
            };
        })
    };

    #endregion

    #region Marketing actions

    private IEnumerable<object> Actions(User user, bool limitedOnly)
    {
        return state.MarketingActions
            .Where(a => (!limitedOnly || a.LimitPerUser > 0) && a.TillDate >= DateTimeOffset.Now && (a.Tag == null || user.Tags.Contains(a.Tag)))
            .Select(a => ActionJson(a, user));
    }

    private bool CanApply(MarketingAction action, User user)
    {
        return action.TillDate >= DateTimeOffset.Now
            && (action.Tag == null || user?.Tags.Contains(action.Tag) == true)
            && (action.LimitPerUser == 0 || (user != null && TimesUsed(action, user) < action.LimitPerUser));
    }

    private int TimesUsed(MarketingAction action, User user)
    {
        return state.Purchases.Count(p => p.UserId == user.Id && p.ActionIds.Contains(action.Id));
    }

    private object ActionJson(MarketingAction action, User user) => new
    {
        action.Id,
        action.Name,
        Status = action.TillDate >= DateTimeOffset.Now ? 1 : 0,
        action.ClientMsg,
        action.Description,
        Rewards = new[] { new { action.Type, GiftPrice = action.Value, action.Skus } },
        action.Alias,
        action.TillDate,
        RemainingCount = action.LimitPerUser > 0 && user != null ? action.LimitPerUser - TimesUsed(action, user) : (int?)null
    };

    #endregion

    #region Calc and purchases

    private sealed class Position
    {
        public int Num;
        public string Sku;
        public string Name;
        public decimal Quantity;
        public decimal Price;
        public decimal NewPrice;
        public decimal DiscountPointsMax;
        public decimal DiscountPoints;
        public decimal Points;
    }

    private object Calc(IQueryCollection q)
    {
        var user = FindUser(q);
        var (positions, applied) = PriceCart(q, user, 0);
        return CalcJson(positions, applied, user);
    }

    private object CreatePurchase(IQueryCollection q)
    {
        var orderNum = Required(q, "order_num");
        if (state.Purchases.Any(p => p.OrderNum == orderNum))
        {
            throw new InvalidOperationException($"Purchase with order_num {orderNum} already exists");
        }

        var user = FindUser(q);
        var writeoff = (int)Number(q.Get("discount_points_writeoff"));
        if (writeoff > 0 && (user == null || writeoff > user.Points))
        {
            throw new InvalidOperationException("Not enough points to write off");
        }

        var (positions, applied) = PriceCart(q, user, writeoff);
        var purchase = new Purchase
        {
            Id = (++state.LastPurchaseId).ToString(),
            OrderNum = orderNum,
            UserId = user?.Id,
            StoreDepartmentId = q.Get("store_department_id"),
            Date = DateTimeOffset.Now,
            Price = positions.Sum(p => p.NewPrice),
            PointsDelta = (int)positions.Sum(p => p.Points),
            Writeoff = writeoff,
            Promocodes = applied.Select(a => a.Promocode.Number).ToList(),
            ActionIds = applied.Select(a => a.Action.Id).ToList(),
            Positions = positions.Select(p => (p.Sku, p.Quantity)).ToList()
        };
        state.Purchases.Add(purchase);
        if (user != null)
        {
            user.Points += purchase.PointsDelta - writeoff;
            user.Spent += writeoff;
            user.History.Add(new HistoryRow
            {
                Id = purchase.Id,
                Name = "Purchase",
                Action = "purchase",
                ActionDate = purchase.Date,
                IsCompleted = true,
                PointsDelta = purchase.PointsDelta,
                OrderNum = orderNum,
                Price = purchase.Price,
                DebitedPointsDelta = writeoff,
                StoreDepartmentId = int.Parse(purchase.StoreDepartmentId)
            });
        }

        return new
        {
            Purchase = new
            {
                purchase.Id,
                IsCompleted = true,
                purchase.StoreDepartmentId,
                CompletedDate = purchase.Date,
                purchase.OrderNum,
                purchase.PointsDelta,
                purchase.UserId,
                PurchaseDate = purchase.Date,
                purchase.Price
            },
            Cart = CalcJson(positions, applied, user)
        };
    }

    private object DeletePurchase(IQueryCollection q)
    {
        var orderNum = Required(q, "order_num");
        var purchase = state.Purchases.FirstOrDefault(p => p.OrderNum == orderNum)
            ?? throw new InvalidOperationException($"Purchase with order_num {orderNum} not found");
        state.Purchases.Remove(purchase);
        if (state.Users.FirstOrDefault(u => u.Id == purchase.UserId) is { } user)
        {
            user.Points -= purchase.PointsDelta - purchase.Writeoff;
            user.Spent -= purchase.Writeoff;
            user.History.RemoveAll(h => h.OrderNum == orderNum);
        }

        return new { purchase.Id, purchase.OrderNum };
    }

    /// <summary>
    /// Prices the cart sent: the promocodes' actions give the new prices, then the points written off are spread
    /// over the positions (each up to its share payable with points), and each position earns points by the rate
    /// on what is left to pay.
    /// </summary>
    private (List<Position> Positions, List<(Promocode Promocode, MarketingAction Action)> Applied) PriceCart(
        IQueryCollection q, User user, int writeoff)
    {
        var cart = JsonNode.Parse(Required(q, "cart"));
        var items = cart is JsonObject positionsByNum
            ? positionsByNum.Select(p => (Num: int.Parse(p.Key), Node: p.Value))
            : cart.AsArray().Select((node, index) => (Num: node["num"] == null ? index + 1 : (int)Number(node["num"]), Node: node));
        var positions = items.Select(item => new Position
        {
            Num = item.Num,
            Sku = (string)item.Node["sku"],
            Name = (string)item.Node["name"],
            Quantity = Number(item.Node["quantity"]),
            Price = Number(item.Node["price"]),
            NewPrice = Number(item.Node["price"])
        }).ToList();

        var applied = new List<(Promocode, MarketingAction)>();
        foreach (var number in (q.Get("promocodes") is { } promocodes ? List(promocodes) : []).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var promocode = FindPromocode(number);
            if (promocode != null && CanApply(promocode, user))
            {
                var action = state.MarketingActions.First(a => a.Id == promocode.ActionId);
                ApplyAction(action, positions);
                applied.Add((promocode, action));
            }
        }

        foreach (var position in positions)
        {
            position.DiscountPointsMax = Math.Floor(position.NewPrice * state.DiscountPointsMaxShare);
        }
        if (writeoff > positions.Sum(p => p.DiscountPointsMax))
        {
            throw new InvalidOperationException("Points written off exceed the maximum for this cart");
        }
        foreach (var position in positions)
        {
            position.DiscountPoints = Math.Min(writeoff, position.DiscountPointsMax);
            writeoff -= (int)position.DiscountPoints;
            position.Points = Math.Floor((position.NewPrice - position.DiscountPoints) * state.PointsRate);
        }

        return (positions, applied);
    }

    private static void ApplyAction(MarketingAction action, List<Position> positions)
    {
        var eligible = positions.Where(p => action.Skus.Count == 0 || action.Skus.Contains(p.Sku)).ToList();
        if (action.Type == "percent")
        {
            eligible.ForEach(p => p.NewPrice -= Math.Round(p.NewPrice * action.Value / 100, 2));
        }
        else if (action.Type == "fixed")
        {
            var totalLeft = eligible.Sum(p => p.NewPrice);
            var discountLeft = Math.Min(action.Value, totalLeft);
            foreach (var position in eligible)
            {
                var part = totalLeft == 0 ? 0 : Math.Round(discountLeft * position.NewPrice / totalLeft, 2);
                discountLeft -= part;
                totalLeft -= position.NewPrice;
                position.NewPrice -= part;
            }
        }
    }

    private object CalcJson(List<Position> positions, List<(Promocode Promocode, MarketingAction Action)> applied, User user)
    {
        var totalDiscountPointsMax = (int)positions.Sum(p => p.DiscountPointsMax);
        return new
        {
            MarketingActionsApplied = applied.Select(a => ActionJson(a.Action, user)),
            PossibleMarketingActions = state.Promocodes
                .Where(p => user != null && p.OwnerId == user.Id && applied.All(a => a.Promocode != p) && CanApply(p, user))
                .Select(p => ActionJson(state.MarketingActions.First(a => a.Id == p.ActionId), user)),
            Cart = new
            {
                PositionsCount = positions.Count,
                TotalPrice = positions.Sum(p => p.NewPrice),
                TotalPoints = positions.Sum(p => p.Points),
                TotalDiscountPointsMax = totalDiscountPointsMax,
                TotalDiscountPointsMaxForUser = user == null ? 0 : Math.Min(totalDiscountPointsMax, (int)user.Points),
                TextBlocks = applied.Select(a => new { MarketingAction = ActionJson(a.Action, user), Value = a.Action.ClientMsg }),
                Positions = positions.Select(p => new
                {
                    p.Num,
                    Product = new { p.Sku, p.Name },
                    Category = state.BasketCategories
                        .Where(c => c.Sku == state.BasketProducts.FirstOrDefault(b => b.Sku == p.Sku)?.CategorySku)
                        .Select(c => new { c.Sku, c.Name })
                        .FirstOrDefault(),
                    p.Price,
                    p.NewPrice,
                    p.Quantity,
                    PointsRate = state.PointsRate,
                    p.Points,
                    p.DiscountPointsMax,
                    p.DiscountPoints
                })
            },
            Recommendations = (user?.Attributes.GetValueOrDefault("Recommended Dish") ?? [])
                .Where(sku => positions.All(p => p.Sku != sku))
        };
    }

    #endregion

    #region Promocodes

    private object PromocodeInfo(IQueryCollection q)
    {
        var promocode = FindPromocode(Required(q, "number")) ?? throw new InvalidOperationException("Promocode not found");
        return new { Promocodes = new[] { PromocodeJson(promocode, null) } };
    }

    private object SearchPromocodes(IQueryCollection q)
    {
        var number = q.Get("number");
        var user = FindUser(q);
        return new
        {
            Promocodes = state.Promocodes
                .Where(p => number == null || p.Number.Contains(number, StringComparison.OrdinalIgnoreCase))
                .Where(p => p.OwnerId == null || p.OwnerId == user?.Id)
                .Select(p => PromocodeJson(p, user))
        };
    }

    private object UserPromocodes(IQueryCollection q)
    {
        var user = RequiredUser(q);
        var number = q.Get("number");
        return new
        {
            Promocodes = state.Promocodes
                .Where(p => p.OwnerId == user.Id && (number == null || p.Number.Equals(number, StringComparison.OrdinalIgnoreCase)))
                .Select(p => PromocodeJson(p, user))
        };
    }

    private Promocode FindPromocode(string number)
    {
        return state.Promocodes.FirstOrDefault(p => p.Number.Equals(number, StringComparison.OrdinalIgnoreCase));
    }

    private bool CanApply(Promocode promocode, User user)
    {
        return promocode.TillDate >= DateTimeOffset.Now
            && (promocode.MaxUses == 0 || state.Purchases.Count(p => p.Promocodes.Contains(promocode.Number)) < promocode.MaxUses)
            && (promocode.OwnerId == null || promocode.OwnerId == user?.Id)
            && CanApply(state.MarketingActions.First(a => a.Id == promocode.ActionId), user);
    }

    private object PromocodeJson(Promocode promocode, User user)
    {
        var action = state.MarketingActions.First(a => a.Id == promocode.ActionId);
        var purchases = state.Purchases.Where(p => p.Promocodes.Contains(promocode.Number)).ToList();
        return new
        {
            CanBeApplied = CanApply(promocode, user),
            promocode.Number,
            purchases.LastOrDefault()?.OrderNum,
            PossibleMarketingAction = new[] { ActionJson(action, user) },
            MarketingAction = purchases.Count > 0 ? new[] { ActionJson(action, user) } : [],
            AppliedCount = purchases.Count,
            AppliedTimes = purchases.Count,
            IsExpired = promocode.TillDate < DateTimeOffset.Now,
            promocode.IsReferral,
            IsPublished = true
        };
    }

    #endregion

    #region Basket

    private object AddBasketCategory(IQueryCollection q)
    {
        var category = new BasketCategory { Sku = Required(q, "sku"), Name = Required(q, "name"), ParentSku = q.Get("parent_sku") };
        if (state.BasketCategories.Any(c => c.Sku == category.Sku))
        {
            throw new InvalidOperationException($"Category with sku {category.Sku} already exists");
        }
        if (category.ParentSku != null && state.BasketCategories.All(c => c.Sku != category.ParentSku))
        {
            throw new InvalidOperationException($"Parent category with sku {category.ParentSku} not found");
        }

        state.BasketCategories.Add(category);
        return new { Category = category };
    }

    private object AddBasketProduct(IQueryCollection q)
    {
        var sku = Required(q, "sku");
        if (state.BasketProducts.Any(p => p.Sku == sku))
        {
            throw new InvalidOperationException($"Product with sku {sku} already exists");
        }

        var product = new BasketProduct { Sku = sku, Name = Required(q, "name"), CategorySku = BasketCategorySku(q) };
        state.BasketProducts.Add(product);
        return new { Product = product };
    }

    private object EditBasketProduct(IQueryCollection q)
    {
        var sku = Required(q, "sku");
        var product = state.BasketProducts.FirstOrDefault(p => p.Sku == sku)
            ?? throw new InvalidOperationException($"Product with sku {sku} not found");
        product.Name = q.Get("name") ?? product.Name;
        product.CategorySku = BasketCategorySku(q) ?? product.CategorySku;
        return new { Product = product };
    }

    private string BasketCategorySku(IQueryCollection q)
    {
        var sku = q.Get("category_sku");
        return sku != null && state.BasketCategories.All(c => c.Sku != sku)
            ? throw new InvalidOperationException($"Category with sku {sku} not found")
            : sku;
    }

    #endregion

    #region SMS

    private object SendSmsCode(IQueryCollection q)
    {
        var phone = Phone(Required(q, "phone")) ?? throw new InvalidOperationException("Wrong phone");
        var code = Random.Shared.Next(1000, 10000).ToString();
        state.SmsCodes[phone] = code;
        // The message is only written to this server's console, with the code in place of
        // $[sms_code], unlike SailPlay, which sends it as an SMS to the phone.
        Console.WriteLine($"  SMS to {phone}: {(q.Get("text") ?? "$[sms_code]").Replace("$[sms_code]", code)}");
        return new { SmsCode = code };
    }

    #endregion

    #region Parameters

    private static string Required(IQueryCollection q, string name)
    {
        return q.Get(name) ?? throw new InvalidOperationException($"{name} is required");
    }

    /// <summary>
    /// A list sent as a JSON array or as comma-separated values.
    /// </summary>
    private static List<string> List(string value)
    {
        return value.TrimStart().StartsWith('[')
            ? JsonSerializer.Deserialize<List<string>>(value)
            : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }

    private static decimal Number(JsonNode node)
    {
        return node == null ? 0 : Number(node.ToString());
    }

    private static decimal Number(string value)
    {
        return string.IsNullOrEmpty(value) ? 0 : decimal.Parse(value.Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    #endregion
}

public static class QueryExtensions
{
    /// <summary>
    /// The parameter's value, or null when it is not sent or empty.
    /// </summary>
    public static string Get(this IQueryCollection query, string name)
    {
        return query.TryGetValue(name, out var value) && !string.IsNullOrEmpty(value) ? value.ToString() : null;
    }
}
