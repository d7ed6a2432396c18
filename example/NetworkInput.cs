namespace FendaVia.Influx.HydraulicModelIndicators.Example;

using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// The example's input file: the network, its series and the host's settings.
/// </summary>
public sealed record NetworkInput(
    DateTime Now,
    TimeSpan DefaultForecast,
    List<string> Quantities,
    bool? UseVirtualStorageTank,
    List<TaskSettingInput> TaskSettings,
    List<string> Models,
    PeriodInput Indicators,
    List<BranchInput> Branches,
    List<AreaInput> Areas)
{
    /// <summary>
    /// Reads an input from its JSON text.
    /// </summary>
    /// <param name="json">The JSON text.</param>
    /// <returns>The input.</returns>
    public static NetworkInput Parse(string json) => JsonSerializer.Deserialize<NetworkInput>(json, JsonSerializerOptions.Web);

    /// <summary>
    /// Writes the samples and forecasts into their series, as the platform's acquisition would.
    /// </summary>
    /// <param name="writes">The series with their input.</param>
    /// <returns>A task.</returns>
    public static async Task WriteAsync(IEnumerable<(ScalarTimeSeries Series, SeriesInput Data)> writes)
    {
        foreach (var (series, data) in writes)
        {
            await series.SaveDataSamplesAsync((data.Samples ?? []).Select(s => DataSample.Create(s.Key, s.Value)));
            foreach (var forecast in data.Forecasts ?? [])
            {
                await series.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(
                    new Forecast(forecast.Key), forecast.Value.Select(s => DataSample.Create(s.Key, s.Value)).ToList()));
            }
        }
    }

    /// <summary>
    /// Reads the input into the host's entities, properties and settings.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <returns>The series with the samples and forecasts to write once the module is started.</returns>
    public List<(ScalarTimeSeries Series, SeriesInput Data)> Load(InfluxHost host)
    {
        var writes = new List<(ScalarTimeSeries Series, SeriesInput Data)>();
        ScalarTimeSeries Series(SeriesInput data, string name)
        {
            var series = data is null ? null : new ScalarTimeSeries(name);
            if (series is not null)
            {
                writes.Add((series, data));
            }

            return series;
        }

        host.Quantities.UnionWith(this.Quantities ?? []);
        host.Store.Add(new GuiSettings { Name = "GUI settings", DefaultForecast = this.DefaultForecast });
        foreach (var setting in this.TaskSettings ?? [])
        {
            host.Store.Add(new NetworkIndicatorsTaskSetting
            {
                Name = "Network indicators task setting",
                InfluxScheduler = new InfluxSchedulerConfiguration { Enable = setting.Enable, Period = new PeriodSpan(setting.Hours, PeriodSpanUnit.Hour) },
            });
        }

        if (this.UseVirtualStorageTank is bool useVirtualStorageTank)
        {
            host.Attach(null, new HydraulicModelIndicatorsVirtualSettings { UseVirtualStorageTankForHydraulicModelIndicators = useVirtualStorageTank });
        }

        var models = (this.Models ?? []).ToDictionary(name => name, name => host.Store.Add(new HydraulicModel { Name = name }));
        foreach (var branch in this.Branches ?? [])
        {
            host.Store.Add(new ModelBranch
            {
                Name = branch.Mnemonic,
                Mnemonic = branch.Mnemonic,
                MaximumStorageVolume = branch.MaximumStorageVolume,
                VolumeTimeSeries = Series(branch.Volume, $"{branch.Mnemonic} volume") ?? new ScalarTimeSeries($"{branch.Mnemonic} volume"),
            });
        }

        foreach (var input in this.Areas ?? [])
        {
            var area = host.Store.Add(new CollectionSystemBase { Name = input.Name });
            if (input.Branches is not null || input.Model is not null)
            {
                host.Attach(area, new GeographicAreaStorageProperties
                {
                    Model = input.Model is null ? null : models.GetValueOrDefault(input.Model),
                    BranchesMnemonics = input.Branches ?? [],
                    TotalCapacity = input.TotalCapacity,
                });
            }

            if (input.UseVirtualStorageTank is bool areaUsesVirtualStorageTank)
            {
                host.Attach(area, new HydraulicModelIndicatorsVirtualSettings { UseVirtualStorageTankForHydraulicModelIndicators = areaUsesVirtualStorageTank });
            }

            foreach (var tank in input.StorageTanks ?? [])
            {
                host.Store.Add(new StorageTank
                {
                    Name = tank.Name,
                    Parent = area,
                    MaximumVolume = tank.MaximumVolume,
                    VolumeTimeSeries = Series(tank.Volume, $"{tank.Name} volume"),
                    ModelVolumeTimeSeries = Series(tank.ModelVolume, $"{tank.Name} model volume"),
                });
            }
        }

        return writes;
    }
}

/// <summary>A legacy task setting of the input.</summary>
public sealed record TaskSettingInput(bool Enable, int Hours);

/// <summary>The period of the indicators.</summary>
public sealed record PeriodInput(DateTime Start, DateTime End);

/// <summary>The samples by time and the forecasts by forecast time of a series.</summary>
public sealed record SeriesInput(Dictionary<DateTime, double> Samples, Dictionary<DateTime, Dictionary<DateTime, double>> Forecasts);

/// <summary>A model branch of the input.</summary>
public sealed record BranchInput(string Mnemonic, double MaximumStorageVolume, SeriesInput Volume);

/// <summary>A storage tank of the input.</summary>
public sealed record TankInput(string Name, double MaximumVolume, SeriesInput Volume, SeriesInput ModelVolume);

/// <summary>A collection system of the input.</summary>
public sealed record AreaInput(
    string Name, string Model, List<string> Branches, double TotalCapacity, bool? UseVirtualStorageTank, List<TankInput> StorageTanks);
