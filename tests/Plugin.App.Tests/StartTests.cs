/*
 * Tests the plug-in's start and stop against the PluginFront host, the nomenclature upload behind
 * its button, and the admin-PIN check that guards that upload. Each test builds its own
 * PluginFront, queues PIN answers in Input before the prompt, and checks the logged Text and
 * Messages or the state read through Locked.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Extensions;
using Xunit;

namespace Plugin.App.Tests;

/// <summary>
/// The plug-in's start in the iikoFront stand-in, the nomenclature sync, and the rules they rest on.
/// </summary>
public sealed class StartTests
{
    [Fact]
    public void StartJoinsThePluginToTheFrontAndDisposeStopsIt()
    {
        var plugin = new PluginFront(http: true);
        // Types marked directly with PrecreationAttribute are the ones the start is expected to
        // create; LoadableTypes keeps this lookup working when some types in the assembly fail to
        // load.
        var precreated = LoadableTypes(typeof(Plugin.EntryPoint).Assembly).Where(type => type.IsDefined(typeof(PrecreationAttribute), false)).ToList();
        var saved = JObject.Parse(File.ReadAllText(Path.Combine(plugin.ConfigDir, "sailplay_plugin_config.json")));

        Assert.Contains("Container built", plugin.Text);
        Assert.Contains($"Configuration loaded from {Path.Combine(plugin.ConfigDir, "base.sailplay_plugin_config.json")}", plugin.Text);
        Assert.StartsWith("https://localhost:", (string)saved["FirstSailPlayAccount"]["Server"]);
        // Twelve marked types are expected, so adding or removing the attribute on a type changes
        // this count.
        Assert.Equal(12, precreated.Count);
        Assert.All(precreated, type => Assert.Contains($"Created {type.FullName}", plugin.Text));
        Assert.Equal(
            new[] { ("Конфигурация SailPlay", false), ("Отправка номенклатуры SailPlay", false), ("Лояльность", true) },
            plugin.Front.Buttons.Select(button => (button.Caption, button.OrderEditScreen)));
        Assert.Equal("ChequeTaskProcessor", plugin.Front.ChequeTaskProcessors.Single().GetType().Name);
        Assert.Equal("sp_points", plugin.Front.PaymentProcessors.Single().PaymentSystemKey);

        // SendOrdersWorker reads the saved config 2 s after the save, through PluginContext.Container, and throws on a
        // timer thread if the plug-in is already disposed: let it read first
        Thread.Sleep(2500);
        // After disposal every button and processor registered at start must be gone and the
        // shared container cleared.
        plugin.Dispose();

        Assert.Empty(plugin.Front.Buttons);
        Assert.Empty(plugin.Front.ChequeTaskProcessors);
        Assert.Empty(plugin.Front.PaymentProcessors);
        Assert.Null(PluginContext.Container);
        Assert.Contains("Plug-in stopped", plugin.Text);
    }

    [Fact]
    public void NomenclatureWithAnAdminPinReachesSailPlay()
    {
        using var plugin = new PluginFront();
        plugin.Front.Products.Single(product => product.Number == "P-001").Name = "Latte grande";
        // The queued PIN 1111 answers the admin prompt, and the renamed product checks that the
        // current name is what gets uploaded.
        plugin.Input.Add("1111");

        plugin.Front.PressButton("Отправка номенклатуры SailPlay");

        Assert.True(plugin.WaitForMessage("notification: Завершена синхронизация номенклатуры."));
        // Results are sorted so the order of upload does not matter; G-04 has G-03 as parent, the
        // other categories have none and show as "-".
        Assert.Equal(
            new[] { "G-01 Coffee -", "G-02 Desserts -", "G-03 Kitchen -", "G-04 Soups G-03" },
            plugin.Locked(state => state.BasketCategories.Select(c => $"{c.Sku} {c.Name} {c.ParentSku ?? "-"}").Order().ToArray()));
        Assert.Equal(
            new[] { $"{PluginFront.CommentProduct} -", "P-001 G-01 Latte grande", "P-002 G-01", "P-003 G-01", "P-004 G-02", "P-005 G-01", "P-006 G-03", "P-007 G-04" },
            plugin.Locked(state => state.BasketProducts
                .Select(p => $"{p.Sku} {p.CategorySku ?? "-"}{(p.Sku == "P-001" ? " " + p.Name : string.Empty)}").Order().ToArray()));
    }

    [Fact]
    public void NomenclatureWithAPinWithoutRightsSendsNothing()
    {
        using var plugin = new PluginFront();
        // PIN 2222 belongs to a user without the admin right, so the upload must stop before it
        // starts.
        plugin.Input.Add("2222");

        plugin.Front.PressButton("Отправка номенклатуры SailPlay");

        Assert.Contains("the user has no admin permission", plugin.Text);
        Assert.DoesNotContain("notification: Запущена синхронизация номенклатуры.", plugin.Messages);
        // The counts stay at two categories and four products, showing nothing was added.
        Assert.Equal((2, 4), plugin.Locked(state => (state.BasketCategories.Count, state.BasketProducts.Count)));
    }

    [Fact]
    public void AdminPermissionNeedsThePinOfAUserWithTheRight()
    {
        using var plugin = new PluginFront();
        // Answers are consumed one per check: unknown PIN, empty input, a user with the right,
        // then 0111, whose callback first sets the first user's PIN to 0111.
        plugin.Input.Add("9999").Add("").Add("1111").Add("0111", () => plugin.Front.Users[0].Pin = "0111");
        var viewManager = plugin.Front.ViewManager;

        Assert.Equal(
            new[] { false, false, true, true },
            new[] { viewManager.CheckAdminPermission(), viewManager.CheckAdminPermission(), viewManager.CheckAdminPermission(), viewManager.CheckAdminPermission() });
    }

    /// <summary>
    /// On ReflectionTypeLoadException the types that did load are returned, with the null entries
    /// for failed ones dropped.
    /// </summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(type => type != null);
        }
    }
}
