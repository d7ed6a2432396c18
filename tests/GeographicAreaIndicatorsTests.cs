/*
 * Computes the three area indicators from 00:00 to 02:00 at the network's time of 02:00. It checks
 * their figures, the empty case, and which setting lets a tank without its own volume count its
 * model volume.
 */
namespace FendaVia.Influx.HydraulicModelIndicators.Tests;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;
using static Network;

public class GeographicAreaIndicatorsTests
{
    [Fact]
    public async Task IndicatorsGiveTheMaximumInlineStoredVolumeAndTheNetworkVariation()
    {
        var host = Start();
        var north = Area(host, "North");

        // 180 at 01:00 is B1's 80 plus B2's 100, the larger of the two branch totals; at 00:00
        // they give 150.
        var maximum = (DataSample<double>)Assert.Single(await Compute(host, GeographicAreaIndicators.MaximumInlineStoredVolumeKey, north));
        var instant = (DoubleNamedValue)Assert.Single(await Compute(host, GeographicAreaIndicators.InstantMaximumInlineStoredVolumeKey, north));
        // 70 equals T1's rise from 200 to 240 plus the branches' rise from 150 to 180, timed at
        // the end of the period.
        var variation = (DoubleNamedValue)Assert.Single(await Compute(host, GeographicAreaIndicators.InstantNetworkStoredVolumeVariationKey, north));

        Assert.Equal((T(1), 180d), (maximum.Time, maximum.Value));
        Assert.Equal(("Maximum inline stored volume", 180d, "Volume"), (instant.Name, instant.Sample.Value, instant.Quantity));
        Assert.Equal(("Network stored volume variation", T(2), 70d), (variation.Name, variation.Sample.Time, variation.Sample.Value));
        Assert.Equal("Volume", host.Indicators.Indicators[GeographicAreaIndicators.InstantNetworkStoredVolumeVariationKey].Quantity);
    }

    [Fact]
    public async Task AreaWithoutStoragePropertiesOrTanksGivesNoValues()
    {
        // An area with no storage properties and no tanks must give an empty result for every
        // registered indicator, not throw.
        var host = Start(n => AddArea(n, """{ "name": "Empty" }"""));

        foreach (var key in host.Indicators.Indicators.Keys)
        {
            Assert.Empty(await Compute(host, key, Area(host, "Empty")));
        }
    }

    /// <summary>
    /// The area's setting wins when it is set, so false turns off a global true. The global setting
    /// applies only when the area's is null, and both null count nothing. 30 is T2's model rise
    /// from 40 to 70.
    /// </summary>
    [Theory]
    [InlineData(true, false, 30d)]
    [InlineData(null, true, 30d)]
    [InlineData(false, true, null)]
    [InlineData(null, null, null)]
    public async Task VariationCountsTheModelVolumeOfATankWithoutVolumeWhenTheAreaOrElseGlobalSettingIsOn(bool? area, bool? global, double? expected)
    {
        var host = Start(n =>
        {
            n["useVirtualStorageTank"] = global;
            AddArea(n, $$"""
                { "name": "South", "useVirtualStorageTank": {{(area is null ? "null" : area.ToString().ToLowerInvariant())}},
                    "storageTanks": [ { "name": "T2", "modelVolume": { "samples": { "2026-03-01T00:00:00": 40, "2026-03-01T01:30:00": 70 } } } ] }
                """);
        });

        var values = await Compute(host, GeographicAreaIndicators.InstantNetworkStoredVolumeVariationKey, Area(host, "South"));

        Assert.Equal(expected, values.Cast<DoubleNamedValue>().SingleOrDefault()?.Sample.Value);
    }

    private static Task<IEnumerable<object>> Compute(InfluxHost host, string key, IArea area) =>
        host.ComputeIndicatorAsync(key, area, T(0), T(2), Now);
}
