// Stand-in for the SailPlay API server: the state it keeps in memory, seeded from a JSON file (seed.json).
namespace SailPlay.Server;

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The state of the stand-in: read from the seed file, changed by the requests.
/// </summary>
public sealed class SailPlayState
{
    /// <summary>
    /// Names in the seed file and in the answers: snake_case, nulls left out.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public List<StoreDepartment> Stores { get; set; } = new();

    /// <summary>
    /// Points earned per unit of money paid.
    /// </summary>
    public decimal PointsRate { get; set; }

    /// <summary>
    /// The share of a position's price that may be paid with points.
    /// </summary>
    public decimal DiscountPointsMaxShare { get; set; }

    public List<TagCategory> TagCategories { get; set; } = new();
    public List<MarketingAction> MarketingActions { get; set; } = new();
    public List<Promocode> Promocodes { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<BasketCategory> BasketCategories { get; set; } = new();
    public List<BasketProduct> BasketProducts { get; set; } = new();

    [JsonIgnore] public List<Tag> Tags { get; } = new();
    [JsonIgnore] public List<Purchase> Purchases { get; } = new();
    [JsonIgnore] public Dictionary<string, string> Tokens { get; } = new();
    [JsonIgnore] public Dictionary<string, string> SmsCodes { get; } = new();
    [JsonIgnore] public DateTimeOffset LoadedAt { get; } = DateTimeOffset.Now;
    [JsonIgnore] public int LastPurchaseId { get; set; }

    public static SailPlayState Load(string path)
    {
        var state = JsonSerializer.Deserialize<SailPlayState>(File.ReadAllText(path), Json);
        foreach (var category in state.TagCategories)
        {
            category.Tags.ForEach(name => state.AddTag(name, category.Id));
        }

        return state;
    }

    public Tag AddTag(string name, string categoryId)
    {
        var tag = new Tag { Id = (1000 + Tags.Count + 1).ToString(), Name = name, ParentId = categoryId };
        Tags.Add(tag);
        return tag;
    }
}

public sealed class StoreDepartment
{
    public string StoreDepartmentId { get; set; }
    public string StoreDepartmentKey { get; set; }
    public string PinCode { get; set; }
}

public sealed class TagCategory
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string CategoryColor { get; set; }
    public List<string> Tags { get; set; } = new();
}

public sealed class Tag
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string ParentId { get; set; }
}

/// <summary>
/// A marketing action: a discount of <see cref="Type"/> "percent" or "fixed" by <see cref="Value"/>
/// on the positions of <see cref="Skus"/> (all when empty).
/// </summary>
public sealed class MarketingAction
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string Description { get; set; }
    public string ClientMsg { get; set; }
    public string Type { get; set; }
    public decimal Value { get; set; }
    public List<string> Skus { get; set; } = new();
    public DateTimeOffset TillDate { get; set; }

    /// <summary>
    /// How many purchases of one user the action may apply to (0: no limit).
    /// </summary>
    public int LimitPerUser { get; set; }

    /// <summary>
    /// The tag a user needs for the action (none: every user).
    /// </summary>
    public string Tag { get; set; }
}

public sealed class Promocode
{
    public string Number { get; set; }
    public string ActionId { get; set; }

    /// <summary>
    /// The user the promocode belongs to (none: anyone may use it).
    /// </summary>
    public string OwnerId { get; set; }

    /// <summary>
    /// How many purchases may use it (0: no limit).
    /// </summary>
    public int MaxUses { get; set; }

    public DateTimeOffset TillDate { get; set; }
    public bool IsReferral { get; set; }
}

public sealed class User
{
    public string Id { get; set; }
    public string Phone { get; set; }
    public string OriginUserId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string MiddleName { get; set; }
    public string Email { get; set; }
    public string BirthDate { get; set; }
    public int Sex { get; set; }
    public decimal Points { get; set; }
    public int Spent { get; set; }
    public List<string> Tags { get; set; } = new();
    public Dictionary<string, string> CustomVars { get; set; } = new();

    /// <summary>
    /// Attribute name ("Recommended Dish", "Bonus Dish", ...) to SKUs.
    /// </summary>
    public Dictionary<string, List<string>> Attributes { get; set; } = new();

    public List<HistoryRow> History { get; set; } = new();

    /// <summary>
    /// When and by whom each tag added by a request was set.
    /// </summary>
    [JsonIgnore] public Dictionary<string, (DateTimeOffset Date, string SenderName)> TagMarks { get; } = new();
}

public sealed class HistoryRow
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Action { get; set; }
    public DateTimeOffset ActionDate { get; set; }
    public bool IsCompleted { get; set; }
    public int PointsDelta { get; set; }
    public string OrderNum { get; set; }
    public decimal Price { get; set; }
    public int DebitedPointsDelta { get; set; }
    public int StoreDepartmentId { get; set; }
}

public sealed class BasketCategory
{
    public string Sku { get; set; }
    public string Name { get; set; }
    public string ParentSku { get; set; }
}

public sealed class BasketProduct
{
    public string Sku { get; set; }
    public string Name { get; set; }
    public string CategorySku { get; set; }
}

public sealed class Purchase
{
    public string Id { get; set; }
    public string OrderNum { get; set; }
    public string UserId { get; set; }
    public string StoreDepartmentId { get; set; }
    public DateTimeOffset Date { get; set; }
    public decimal Price { get; set; }
    public int PointsDelta { get; set; }
    public int Writeoff { get; set; }
    public List<string> Promocodes { get; set; }
    public List<string> ActionIds { get; set; }
    public List<(string Sku, decimal Quantity)> Positions { get; set; }
}
