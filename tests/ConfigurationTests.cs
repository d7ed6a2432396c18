/*
 * Checks what the module sets up before any task runs: the series the area auto-configurator
 * attaches, the NetworkIndicatorsModel the network auto-configurator creates from legacy task
 * settings, the validation messages, and the configurator's forms and tree. Each test builds its
 * host from the shared network, changed through a JSON edit, so the names and figures asserted
 * below come from that network.
 */
namespace FendaVia.Influx.HydraulicModelIndicators.Tests;

using System.Text.Json.Nodes;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.HydraulicModelIndicators.Entities;

public class ConfigurationTests
{
    [Fact]
    public void AreaAutoConfiguratorAttachesSixModelSeriesAndKeepsWhatIsConfigured()
    {
        // Load without Initialize lets the test attach a custom series first; the assert shows the
        // auto-configurator keeps it and adds Model series only for the five tags still missing.
        var (host, module, _) = Network.Load();
        var north = Network.Area(host, "North");
        north.AttachedSeries[AreaAutoConfigurator.NetworkStoredVolumeTag] = new ScalarTimeSeries("Custom") { Source = "Sensor", Quantity = new StandardQuantity("Flow") };
        host.Initialize(module);
        host.AutoConfigure();

        Assert.Equal(
            new[]
            {
                "MaximumBranchFillingPercentage: Branches filling percentage, Model, Percent",
                "MaximumBranchStoredVolume: Branches stored volume, Model, Volume",
                "MaximumNetworkFillingPercentage: Maximum network filling percentage, Model, Percent",
                "MaximumNetworkStoredVolume: Custom, Sensor, Flow",
                "MaximumStorageTankFillingPercentage: Storage tanks filling percentage, Model, Percent",
                "MaximumStorageTankStoredVolume: Storage tanks stored volume, Model, Volume",
            },
            north.AttachedSeries.OrderBy(p => p.Key).Select(p => $"{p.Key}: {p.Value.Name}, {p.Value.Source}, {p.Value.Quantity.Name}"));
    }

    [Fact]
    public void AreaAutoConfiguratorAddsNothingWithoutThePercentQuantity()
    {
        // With only Volume declared, the Percent quantity is absent, and the area gets no series
        // at all, not just no percentage ones.
        var host = Network.Configure(n => n["quantities"] = new JsonArray("Volume"));

        Assert.Empty(Network.Area(host, "North").AttachedSeries);
    }

    [Fact]
    public void NetworkIndicatorsModelTakesTheLegacySchedulerElseADailyOne()
    {
        // The single legacy setting, disabled with 2 hours, gives the model a disabled 2-hour
        // scheduler; the 3-hour horizon comes from the network's defaultForecast. Without a legacy
        // setting, the model gets an enabled daily scheduler.
        var legacy = Network.Configure(n => n["taskSettings"] = JsonNode.Parse("""[ { "enable": false, "hours": 2 } ]"""))
            .Store.GetSingleton<NetworkIndicatorsModel>();
        var fresh = Network.Configure().Store.GetSingleton<NetworkIndicatorsModel>();

        Assert.Equal(
            ("Network indicators", TimeSpan.FromHours(3), false, new PeriodSpan(2, PeriodSpanUnit.Hour)),
            (legacy.Name, legacy.ForecastHorizon, legacy.InfluxScheduler.Enable, legacy.InfluxScheduler.Period));
        Assert.Equal((true, new PeriodSpan(1, PeriodSpanUnit.Day)), (fresh.InfluxScheduler.Enable, fresh.InfluxScheduler.Period));
    }

    [Fact]
    public void NetworkIndicatorsAutoConfiguratorKeepsAModelAndRefusesSeveralLegacySettings()
    {
        var host = Network.Configure();
        var model = host.Store.GetSingleton<NetworkIndicatorsModel>();
        // Configure has already run the auto-configurators once, so this second run must reuse the
        // existing model rather than add another.
        host.AutoConfigure();
        // Two legacy settings let Initialize succeed but make AutoConfigure throw.
        var (several, module, _) = Network.Load(n => n["taskSettings"] = JsonNode.Parse("""[ { "enable": true, "hours": 1 }, { "enable": true, "hours": 2 } ]"""));
        several.Initialize(module);

        Assert.Same(model, Assert.Single(host.Store.GetAll<NetworkIndicatorsModel>()));
        Assert.Equal("Several NetworkIndicatorsTaskSetting found in configuration.", Assert.Throws<InvalidOperationException>(several.AutoConfigure).Message);
    }

    [Fact]
    public void ValidationReportsUnknownMnemonicsZeroCapacityAndMissingModel()
    {
        var host = Network.Configure(n =>
        {
            // B0 alone has zero capacity. North also holds the zero-capacity B3 yet is not
            // reported, since its total capacity is 500.
            n["branches"].AsArray().Add(JsonNode.Parse("""{ "mnemonic": "B0", "maximumStorageVolume": 0 }"""));
            // Both unknown mnemonics go into one message for the area, joined with a comma.
            Network.AddArea(n, """{ "name": "Unknown", "model": "Main", "branches": ["B1", "BX", "BY"] }""");
            Network.AddArea(n, """{ "name": "Empty", "model": "Main", "branches": ["B0"] }""");
            Network.AddArea(n, """{ "name": "Unmodelled", "branches": ["B1"] }""");
        });

        Assert.Equal(
            new[]
            {
                "Unknown: Branch mnemonic doesn't exist: BX, BY",
                "Empty: Total capacity can't be zero",
                "Unmodelled: GeographicAreaStorageProperties: the HydraulicModel reference is not set",
            },
            host.Validate());
    }

    [Fact]
    public void ConfiguratorShowsTheFormsAndTheNetworkIndicatorsNodeUnderModels()
    {
        var host = Network.Configure();
        host.BuildConfigurator();

        // Forms are kept in the order the builder declares them, and each lists only the
        // properties it shows.
        Assert.Equal(
            new[]
            {
                "Storage properties: Model, BranchesMnemonics",
                "Network indicators task setting: InfluxScheduler",
                "Hydraulic model indicators settings: UseVirtualStorageTankForHydraulicModelIndicators",
                "Network indicators: InfluxScheduler, ForecastHorizon",
            },
            host.Forms.Forms.Select(f => $"{f.DisplayName}: {string.Join(", ", f.ShownProperties)}"));
        // Exactly one node is added, and its parent is the Models node the tree service returns.
        var (node, parent) = Assert.Single(host.Tree.Nodes);
        Assert.Equal(
            ("Network indicators", typeof(NetworkIndicatorsModel), true, "Models"),
            (node.DisplayName.ToString(), node.EntityType, node.HierarchicalMode, parent.Name));
    }
}
