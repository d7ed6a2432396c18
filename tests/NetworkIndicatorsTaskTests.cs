/*
 * Runs the scheduled indicators task on the shared network at 02:00 and checks the hourly figures
 * it saves to the area's attached series, observed and forecast. It also covers missing values,
 * sample status, and the sum aggregator on its own. Observed figures take the largest sample in
 * each hour. Filling percentages divide by the summed maximum volumes: 500 for T1, 500 for the
 * branches and 1000 for the network.
 */
namespace FendaVia.Influx.HydraulicModelIndicators.Tests;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using static FendaVia.Influx.HydraulicModelIndicators.AreaAutoConfigurator;
using static Network;

public class NetworkIndicatorsTaskTests
{
    [Fact]
    public void ObservedTaskSavesHourlyMaximaOfStoredVolumeAndFillingPercentage()
    {
        // Without forecasts, the latest change is T1's sample at 01:00: its hour is computed up to the run's time.
        var host = Start(n => n["branches"][0]["volume"]["forecasts"] = n["areas"][0]["storageTanks"][0]["modelVolume"] = null);
        // A single run is expected; its Fault stays null on success and LastProgress reaches 100.
        var run = Assert.Single(host.RunScheduledTasks(Now));
        var north = Area(host, "North");

        Assert.Null(run.Fault);
        // Hour 00:00 takes the larger of 200 and 260, and hour 01:00 the lone 240; 260/500 gives
        // 0.52.
        Assert.Equal(new double?[] { 260, 240 }, Observed(north, StorageTankStoredVolumeTag));
        Assert.Equal(new double?[] { 0.52, 0.48 }, Observed(north, StorageTankFillingPercentageTag));
        // B2's single 00:00 value of 100 is held into the second hour: 50+100=150, then
        // 80+100=180, over a capacity of 200+300+0.
        Assert.Equal(new double?[] { 150, 180 }, Observed(north, BranchStoredVolumeTag));
        Assert.Equal(new double?[] { 0.3, 0.36 }, Observed(north, BranchFillingPercentageTag));
        // Network figures add tank and branches: 260+150=410 and 240+180=420, over 1000.
        Assert.Equal(new double?[] { 410, 420 }, Observed(north, NetworkStoredVolumeTag));
        Assert.Equal(new double?[] { 0.41, 0.42 }, Observed(north, NetworkFillingPercentageTag));
        Assert.Equal(T(0), north.GetAttachedScalarTimeSeries(NetworkStoredVolumeTag).DataSamples[0].Time);
        Assert.Equal(100, run.LastProgress);
        Assert.Contains(host.Dispatchers.Dispatched, d => d.Series == north.GetAttachedScalarTimeSeries(NetworkStoredVolumeTag) && d.ForecastTime is null);
        // Saving the figures leaves no tracked change on the model.
        Assert.Empty(host.Tracker.GetChanges(run.Model.Id).Changes);
    }

    [Fact]
    public void ForecastTaskSavesHourlyFiguresOverTheHorizon()
    {
        var host = Start();
        host.RunScheduledTasks(Now);
        var north = Area(host, "North");

        // T1's 03:00 value of 250 falls outside the three-hour horizon counted from the 00:00
        // forecast.
        Assert.Equal(new double[] { 210, 230, 220 }, Forecast(north, StorageTankStoredVolumeTag, T(0)));
        Assert.Equal(new double[] { 0.42, 0.46, 0.44 }, Forecast(north, StorageTankFillingPercentageTag, T(0)));
        // B1's 60 is held at 01:00, and B2 has no forecast, so 210+60, 230+60 and 220+90 give the
        // network figures.
        Assert.Equal(new double[] { 60, 60, 90 }, Forecast(north, BranchStoredVolumeTag, T(0)));
        Assert.Equal(new double[] { 270, 290, 310 }, Forecast(north, NetworkStoredVolumeTag, T(0)));
        Assert.Equal(new double[] { 0.27, 0.29, 0.31 }, Forecast(north, NetworkFillingPercentageTag, T(0)));
    }

    [Fact]
    public void VirtualStorageTankCountsTheModelVolumeOnlyWhenTheSettingIsOn()
    {
        var host = Start(n =>
        {
            AddArea(n, """
                { "name": "South", "useVirtualStorageTank": true, "storageTanks": [ { "name": "T2", "maximumVolume": 100,
                    "modelVolume": { "samples": { "2026-03-01T00:00:00": 40, "2026-03-01T01:30:00": 70 } } } ] }
                """);
            AddArea(n, """
                { "name": "West", "useVirtualStorageTank": false, "storageTanks": [ { "name": "T3", "maximumVolume": 100,
                    "modelVolume": { "samples": { "2026-03-01T00:00:00": 40 } } } ] }
                """);
        });
        host.RunScheduledTasks(Now);

        // South counts T2's model volume, 40 and then the hour's 70, over a capacity of 100;
        // West's off setting leaves its series empty.
        Assert.Equal(new double?[] { 40, 70 }, Observed(Area(host, "South"), StorageTankStoredVolumeTag));
        Assert.Equal(new double?[] { 0.4, 0.7 }, Observed(Area(host, "South"), NetworkFillingPercentageTag));
        Assert.Empty(Observed(Area(host, "West"), StorageTankStoredVolumeTag));
    }

    [Fact]
    public void HoursWithoutSamplesAndZeroCapacityGiveMissingEstimatedSamples()
    {
        var host = Start(n => AddArea(n, """
            { "name": "Dry", "storageTanks": [ { "name": "T4", "maximumVolume": 0,
                "volume": { "samples": { "2026-03-01T00:00:00": 10 } } } ] }
            """));
        host.RunScheduledTasks(Now);
        var dry = Area(host, "Dry");

        // The 01:00 hour has no sample and gives a missing value; zero capacity makes every
        // percentage missing, and all are marked Estimated.
        Assert.Equal(new double?[] { 10, null }, Observed(dry, StorageTankStoredVolumeTag));
        Assert.Equal(new double?[] { null, null }, Observed(dry, StorageTankFillingPercentageTag));
        Assert.Equal(
            new[] { DataSampleStatus.Estimated, DataSampleStatus.Estimated },
            dry.GetAttachedScalarTimeSeries(StorageTankFillingPercentageTag).DataSamples.Select(s => s.Status));
    }

    [Fact]
    public void EachHourTakesTheStatusOfItsOwnSamples()
    {
        var host = Start(n => AddArea(n, """
            { "name": "Mixed", "storageTanks": [ { "name": "T5", "maximumVolume": 100,
                "volume": { "samples": { "2026-03-01T00:00:00": 10, "2026-03-01T01:00:00": 20 } } } ] }
            """));
        // Rewriting the 00:00 sample as Estimated changes only the first hour's status.
        host.Store.GetAll<StorageTank>().Single(t => t.Name == "T5").VolumeTimeSeries
            .SaveDataSamplesAsync([new(T(0), 10, DataSampleStatus.Estimated)]).GetAwaiter().GetResult();
        host.RunScheduledTasks(Now);

        Assert.Equal(
            new[] { DataSampleStatus.Estimated, DataSampleStatus.Valid },
            Area(host, "Mixed").GetAttachedScalarTimeSeries(StorageTankStoredVolumeTag).DataSamples.Select(s => s.Status));
    }

    [Fact]
    public void TaskWhoseAreaSeriesAreNotConfiguredIsReportedAsFaulted()
    {
        // Without Percent, no area series are attached, and the run reports the resulting
        // NullReferenceException in Fault instead of throwing.
        var host = Start(n => n["quantities"] = new System.Text.Json.Nodes.JsonArray("Volume"));

        Assert.IsType<NullReferenceException>(Assert.Single(host.RunScheduledTasks(Now)).Fault);
    }

    [Fact]
    public async Task AggregatorHoldsLatestValuesWithTheWeakestStatusFromTheFirstValue()
    {
        var samples = new[]
        {
            new TimeSeriesDataSamples<double>(new ScalarTimeSeries("A"), [new(T(1), 10, DataSampleStatus.User), DataSampleHelper.CreateMissing<double>(T(2))]),
            new TimeSeriesDataSamples<double>(new ScalarTimeSeries("B"), [new(T(2), 5, DataSampleStatus.Estimated)]),
        };

        // Without a step, a point is made at each sample time. A's missing sample at 02:00 keeps
        // its held 10, so B's 5 gives 15 with B's weaker Estimated status.
        var bySample = await new DataSamplesSumAggregator().AggregateSamplesAsync(samples, T(0));
        // A 30-minute step from 00:00 adds 01:30 but no point before 01:00, where the first value
        // appears.
        var byStep = await new DataSamplesSumAggregator(TimeSpan.FromMinutes(30)).AggregateSamplesAsync(samples, T(0));

        Assert.Equal(new[] { (T(1), 10d, "User"), (T(2), 15d, "Estimated") }, bySample.Select(s => (s.Time, s.Value, s.Status.Name)));
        Assert.Equal(new[] { (T(1), 10d), (T(1.5), 10d), (T(2), 15d) }, byStep.Select(s => (s.Time, s.Value)));
    }
}
