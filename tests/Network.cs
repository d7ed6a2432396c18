namespace FendaVia.Influx.HydraulicModelIndicators.Tests;

using System.Text.Json.Nodes;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.HydraulicModelIndicators.Example;

/// <summary>
/// The worked figures' network (area North: tank T1, branches B1, B2 and B3 without volume), read and started as the example host does.
/// </summary>
internal static class Network
{
    /// <summary>
    /// This matches the JSON "now", so scheduled runs happen at 02:00.
    /// </summary>
    public static readonly DateTime Now = T(2);

    /// <summary>
    /// Capacities: branches 200 + 300 + 0 = 500, tank 500, area 1000. B2's single sample is held in
    /// later hours. T1 has half-hourly measured samples and a model-volume forecast reaching 03:00.
    /// </summary>
    private const string Json = """
        { "now": "2026-03-01T02:00:00", "defaultForecast": "03:00:00", "quantities": ["Volume", "Percent"], "models": ["Main"],
          "branches": [
            { "mnemonic": "B1", "maximumStorageVolume": 200,
              "volume": { "samples": { "2026-03-01T00:00:00": 50, "2026-03-01T01:00:00": 80 },
                          "forecasts": { "2026-03-01T00:00:00": { "2026-03-01T00:00:00": 60, "2026-03-01T02:00:00": 90 } } } },
            { "mnemonic": "B2", "maximumStorageVolume": 300, "volume": { "samples": { "2026-03-01T00:00:00": 100 } } },
            { "mnemonic": "B3", "maximumStorageVolume": 0 } ],
          "areas": [ { "name": "North", "model": "Main", "branches": ["B1", "B2", "B3"], "storageTanks": [ { "name": "T1", "maximumVolume": 500,
            "volume": { "samples": { "2026-03-01T00:00:00": 200, "2026-03-01T00:30:00": 260, "2026-03-01T01:00:00": 240 } },
            "modelVolume": { "forecasts": { "2026-03-01T00:00:00": {
              "2026-03-01T00:00:00": 210, "2026-03-01T01:00:00": 230, "2026-03-01T02:00:00": 220, "2026-03-01T03:00:00": 250 } } } } ] } ] }
        """;

    /// <summary>
    /// Hours after midnight on the network's date. For example, T(1.5) is 01:30.
    /// </summary>
    public static DateTime T(double hours) => new DateTime(2026, 3, 1).AddHours(hours);

    /// <summary>Reads the network, changed as the test says, into a new host.</summary>
    public static (InfluxHost Host, HydraulicModelIndicatorsModule Module, List<(ScalarTimeSeries, SeriesInput)> Writes) Load(Action<JsonNode> change = null)
    {
        var node = JsonNode.Parse(Json);
        // Edits apply to the parsed JSON before the host reads it, so a test can add areas or null
        // out nodes.
        change?.Invoke(node);
        var host = new InfluxHost();
        // Samples and forecasts come back as pending writes, not stored. Only Start writes them.
        return (host, new HydraulicModelIndicatorsModule(), NetworkInput.Parse(node.ToJsonString()).Load(host));
    }

    /// <summary>Initializes the module and runs the auto-configurators.</summary>
    public static InfluxHost Configure(Action<JsonNode> change = null)
    {
        var (host, module, _) = Load(change);
        host.Initialize(module);
        host.AutoConfigure();
        return host;
    }

    /// <summary>Configures, applies the configuration and writes the samples and forecasts.</summary>
    public static InfluxHost Start(Action<JsonNode> change = null)
    {
        var (host, module, writes) = Load(change);
        host.Initialize(module);
        host.AutoConfigure();
        // The writes are stored last, after the configuration is applied.
        host.ApplyConfiguration(module);
        NetworkInput.WriteAsync(writes).GetAwaiter().GetResult();
        return host;
    }

    public static void AddArea(JsonNode network, string area) => network["areas"].AsArray().Add(JsonNode.Parse(area));

    /// <summary>
    /// Single makes a duplicated or absent area name fail the test.
    /// </summary>
    public static CollectionSystemBase Area(InfluxHost host, string name) => host.Store.GetAll<CollectionSystemBase>().Single(area => area.Name == name);

    /// <summary>The observed values of the area's attached series, null where missing.</summary>
    public static double?[] Observed(IArea area, string tag) =>
        area.GetAttachedScalarTimeSeries(tag).DataSamples.Select(s => s.IsMissing ? (double?)null : s.Value).ToArray();

    /// <summary>The values of the attached series' forecast at that time.</summary>
    public static double[] Forecast(IArea area, string tag, DateTime time) =>
        area.GetAttachedScalarTimeSeries(tag).Forecasts.Single(f => f.Forecast.Time == time).DataSamples.Select(s => s.Value).ToArray();
}
