// The start: plays the Influx host's part for the HydraulicModelIndicators module, through the platform
// stand-in (stubs/), on an input file: dotnet run --project example -- example/network.json
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.HydraulicModelIndicators;
using FendaVia.Influx.HydraulicModelIndicators.Entities;
using FendaVia.Influx.HydraulicModelIndicators.Example;

// Reads the file named by the first argument, or example/network.json relative to the working
// directory; JSON that does not parse throws before anything else runs.
var input = NetworkInput.Parse(File.ReadAllText(args.Length > 0 ? args[0] : "example/network.json"));
var host = new InfluxHost();
// Load fills the host's store and settings before the module is initialized, but the series data
// it returns is held back until after configuration is applied.
var writes = input.Load(host);
var module = new HydraulicModelIndicatorsModule();
// The collection systems are read once here and reused both for listing attached series and for
// computing indicators.
var areas = host.Store.GetAll<CollectionSystemBase>();

host.Initialize(module);
// Step prints an exception instead of letting it end the run, so a failed auto-configuration still
// lets every later stage report what it finds.
Step("Auto-configuration", host.AutoConfigure);
foreach (var area in areas)
{
    Console.WriteLine($"Attached series of {area.Name}:");
    foreach (var (tag, series) in area.AttachedSeries)
    {
        Console.WriteLine($"  {tag}: {series.Name}, source {series.Source}, quantity {series.Quantity?.Name}");
    }
}

// GetSingleton may give null, in which case that is printed and the output-series loop below has
// nothing to iterate.
var model = host.Store.GetSingleton<NetworkIndicatorsModel>();
Console.WriteLine(model is null
    ? "No NetworkIndicatorsModel."
    : $"Model {model.Name}: forecast horizon {model.ForecastHorizon}, scheduler enabled {model.InfluxScheduler.Enable}, every {model.InfluxScheduler.Period}");

// Validation errors are only printed; they do not stop the later stages.
var errors = host.Validate();
Console.WriteLine(errors.Count == 0 ? "The configuration is valid." : "Validation errors:\n  " + string.Join("\n  ", errors));

host.BuildConfigurator();
foreach (var form in host.Forms.Forms)
{
    Console.WriteLine($"Form {form.DisplayName} ({form.Type.Name}), {form.Behavior}: {string.Join(", ", form.ShownProperties)}");
}

foreach (var (node, parent) in host.Tree.Nodes)
{
    Console.WriteLine($"Tree node {node.DisplayName} ({node.Name}, {node.EntityType.Name}, hierarchical {node.HierarchicalMode}) under {parent.Name}");
}

// A failure here is printed by Step, and the registrations are listed regardless.
Step("Configuration application", () => host.ApplyConfiguration(module));
var registered = host.Registrations;
Console.WriteLine($"Registered objects: {string.Join(", ", registered.Objects.Select(t => t.Name))}");
Console.WriteLine($"Attached properties: {string.Join(", ", registered.AttachedProperties.Select(p => $"{p.PropertyType.Name} on {p.TargetType.Name}"))}");
Console.WriteLine($"Global settings: {string.Join(", ", registered.GlobalSettings.Select(s => $"{s.Name} ({s.SettingType.Name})"))}");
Console.WriteLine($"Attached settings: {string.Join(", ", registered.AttachedSettings.Select(s => $"{s.Name} ({s.SettingType.Name} on {s.TargetType.Name})"))}");
Console.WriteLine($"Form metadata builders: {string.Join(", ", registered.FormMetadataBuilders.Select(t => t.Name))}");
Console.WriteLine($"Tree builders: {string.Join(", ", registered.TreeBuilders.Select(t => t.Name))}");
Console.WriteLine($"Auto-configurators: {string.Join(", ", registered.AutoConfigurators.Select(t => t.Name))}");
Console.WriteLine($"Indicators: {string.Join(", ", host.Indicators.Indicators.Keys)}");

// The samples and forecasts are saved only now, after configuration is applied, so the scheduled
// run below can read them.
await NetworkInput.WriteAsync(writes);
// Each run is evaluated at the input's Now, and the dispatched count is the host's running total,
// not a per-run figure.
foreach (var run in host.RunScheduledTasks(input.Now))
{
    Console.WriteLine(run.Fault is null
        ? $"Task {run.Model.Name} ran at {input.Now:s}: progress {run.LastProgress}%, {host.Dispatchers.Dispatched.Count} results dispatched"
        : $"Task {run.Model.Name} faulted: {run.Fault.Message}");
}

// Entries may be null and are printed as "(not configured)" with no samples or forecasts.
foreach (ScalarTimeSeries series in model?.GetOutputTimeSeries(host.Store) ?? [])
{
    Console.WriteLine($"Output series {series?.Name ?? "(not configured)"}:");
    foreach (var sample in series?.DataSamples ?? [])
    {
        Console.WriteLine($"  {Show(sample)}");
    }

    foreach (var forecast in series?.Forecasts ?? [])
    {
        Console.WriteLine($"  forecast {forecast.Forecast.Time:s}: {string.Join("; ", forecast.DataSamples.Select(Show))}");
    }
}

// Without an indicator period no indicator is computed; otherwise each indicator is computed for
// each area over Start to End, with Now as the current time.
foreach (var indicator in input.Indicators is null ? [] : host.Indicators.Indicators.Values.ToList())
{
    foreach (var area in areas)
    {
        var values = await host.ComputeIndicatorAsync(indicator.Key, area, input.Indicators.Start, input.Indicators.End, input.Now);
        // Plain samples and named values are formatted through Show, and any other value falls
        // back to its own string form.
        Console.WriteLine($"Indicator {indicator.Key} ({indicator.DisplayName}, {indicator.Quantity}) of {area.Name}: {string.Join("; ", values.Select(
            v => v is DataSample<double> sample ? Show(sample) : v is FendaVia.Influx.Indicators.DoubleNamedValue named ? $"{named.Name} = {Show(named.Sample)}" : v))}");
    }
}

// For example, a missing sample prints its sortable time, then "missing" instead of its value,
// then its status.
static string Show(DataSample<double> sample) => $"{sample.Time:s} {(sample.IsMissing ? "missing" : sample.Value)} {sample.Status}";

static void Step(string name, Action action)
{
    try
    {
        action();
    }
    catch (Exception exception)
    {
        Console.WriteLine($"{name} failed: {exception.Message}");
    }
}
