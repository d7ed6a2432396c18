// Stand-in for the Influx platform (not the real one, which can't be had here): the FendaVia.Em2s types
// that the HydraulicModelIndicators module calls, in memory, with only the members it calls.
namespace FendaVia.Em2s
{
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Reflection;
    using FendaVia.Influx;

    /// <summary>Argument checks.</summary>
    public static class ValidationHelper
    {
        /// <summary>Gives the value back, or throws when it is null.</summary>
        public static T IsNotNull<T>(this T value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value;
        }
    }

    /// <summary>Helpers on services, sequences and times.</summary>
    public static class Em2sExtensions
    {
        /// <summary>Gets the service of type T, or null.</summary>
        public static T GetService<T>(this IServiceProvider provider) => (T)provider.GetService(typeof(T));

        /// <summary>Copies the items into a read-only collection.</summary>
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items) => new(items.ToList());

        /// <summary>Projects the items and leaves out the null results.</summary>
        public static IEnumerable<TResult> SelectNonNull<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector) =>
            items.Select(selector).Where(result => result is not null);

        /// <summary>A sequence of the one item.</summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item) => new[] { item };

        /// <summary>Rounds the time down to a multiple of the span.</summary>
        public static DateTime RoundDate(this DateTime time, TimeSpan span) => new(time.Ticks - (time.Ticks % span.Ticks), time.Kind);

        /// <summary>Rounds the time up to a multiple of the span.</summary>
        public static DateTime RoundDateToUpper(this DateTime time, TimeSpan span) =>
            time.RoundDate(span) == time ? time : time.RoundDate(span) + span;

        /// <summary>The earlier of the two times.</summary>
        public static DateTime Min(this DateTime time, DateTime other) => time < other ? time : other;
    }

    /// <summary>Creates trace sources.</summary>
    public static class TraceSourceExtensions
    {
        /// <summary>Creates the trace source of that name.</summary>
        public static TraceSource Create(string name) => new(name);
    }

    /// <summary>A time interval whose ends may be open.</summary>
    public sealed record IntervalTime(DateTime? Start, DateTime? End);

    /// <summary>The names of the standard quantities.</summary>
    public static class StandardQuantities
    {
        /// <summary>Volume.</summary>
        public const string Volume = "Volume";

        /// <summary>Percent.</summary>
        public const string Percent = "Percent";
    }

    /// <summary>A quantity of the configuration.</summary>
    public sealed record StandardQuantity(string Name);

    /// <summary>A text read when it is shown.</summary>
    public sealed class LocalizableString
    {
        private readonly Func<string> read;

        private LocalizableString(Func<string> read) => this.read = read;

        /// <summary>A text read from a resource.</summary>
        public static LocalizableString FromResource(Func<string> resource) => new(resource);

        /// <summary>A fixed text.</summary>
        public static LocalizableString FromString(string text) => new(() => text);

        /// <inheritdoc />
        public override string ToString() => this.read();
    }

    /// <summary>A display name read from a resource property.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableDisplayNameAttribute(Type resourceType, string resourceName) : Attribute
    {
        /// <summary>Gets the resource's text.</summary>
        public string DisplayName => (string)resourceType
            .GetProperty(resourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .GetValue(null);
    }

    /// <summary>The unit of a period.</summary>
    public enum PeriodSpanUnit
    {
        /// <summary>Hours.</summary>
        Hour,

        /// <summary>Days.</summary>
        Day,
    }

    /// <summary>A period: a count of units.</summary>
    public sealed record PeriodSpan(int Value, PeriodSpanUnit Unit)
    {
        /// <inheritdoc />
        public override string ToString() => $"{this.Value} {this.Unit}";
    }

    /// <summary>The platform's time.</summary>
    public interface ITimeService
    {
        /// <summary>Gets the current time.</summary>
        DateTime CurrentTime { get; }
    }

    /// <summary>The configuration's entities.</summary>
    public interface IEntityStore : IEnumerable<InfluxEntity>, IServiceProvider
    {
        /// <summary>Gets all entities.</summary>
        IEnumerable<InfluxEntity> Entities { get; }

        /// <summary>The entities of type T.</summary>
        IEnumerable<T> GetEntities<T>();

        /// <summary>The entities of type T, as a list.</summary>
        IReadOnlyList<T> GetAll<T>();

        /// <summary>The one entity of type T, or null.</summary>
        T GetSingleton<T>();
    }
}

namespace FendaVia.Em2s.Core
{
    /// <summary>Runs asynchronous work synchronously.</summary>
    public static class AsyncHelper
    {
        /// <summary>Runs the work and waits for it.</summary>
        public static void RunSynchronously(Func<Task> work) => Task.Run(work).GetAwaiter().GetResult();
    }
}

namespace FendaVia.Em2s.Configuration
{
    using FendaVia.Influx;

    /// <summary>Marks a property that the configuration saves.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationPersistableAttribute : Attribute
    {
    }

    /// <summary>Marks a property whose value must be positive.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PositiveValueAttribute(bool strict = true) : Attribute
    {
        /// <summary>Gets a value indicating whether zero is refused.</summary>
        public bool Strict => strict;
    }

    /// <summary>A property attached to entities of type T.</summary>
    public abstract class AttachedProperty<T>
    {
    }

    /// <summary>A reference to an entity.</summary>
    public sealed class EntityReference<T>
        where T : class
    {
        /// <summary>Gets or sets the referenced entity.</summary>
        public T Instance { get; set; }
    }

    /// <summary>The kinds of validation errors.</summary>
    public enum ObjectValidationErrorType
    {
        /// <summary>An error of the object in its context.</summary>
        Context,
    }

    /// <summary>A validation error.</summary>
    public sealed record ObjectValidationError(ObjectValidationErrorType Type, string Message);

    /// <summary>Collects an object's validation errors.</summary>
    public interface IObjectValidationContext
    {
        /// <summary>Adds an error.</summary>
        void AddError(ObjectValidationError error);
    }

    /// <summary>Collects an object's validation errors against the configuration version.</summary>
    public interface IConfigurationVersionObjectValidationContext : IObjectValidationContext
    {
        /// <summary>Gets the configuration's entities.</summary>
        IEntityStore EntityStore { get; }

        /// <summary>Adds an error.</summary>
        void AddError(string message);
    }

    /// <summary>An object that validates itself.</summary>
    public interface IContextualValidatableObject
    {
        /// <summary>Validates the object.</summary>
        void Validate(IObjectValidationContext context);
    }

    /// <summary>An object that validates itself against the configuration version.</summary>
    public interface IConfigurationVersionValidatableObject
    {
        /// <summary>Validates the object.</summary>
        void Validate(IConfigurationVersionObjectValidationContext context);
    }

    /// <summary>The configuration version can't be applied.</summary>
    public class InvalidConfigurationVersionException(string message) : Exception(message)
    {
    }

    /// <summary>Completes a configuration version.</summary>
    public interface IConfigurationVersionAutoConfigurator
    {
        /// <summary>Configures the version.</summary>
        void Configure(IAutoConfigurationVersionContext context);
    }

    /// <summary>The configuration version being auto-configured.</summary>
    public interface IAutoConfigurationVersionContext
    {
        /// <summary>Gets the version's entities.</summary>
        IEntityStore Entities { get; }

        /// <summary>The configuration's quantity of that name, or null.</summary>
        StandardQuantity GetQuantity(string name);

        /// <summary>Adds an entity to the version.</summary>
        void AddEntity(InfluxEntity entity);
    }

    /// <summary>The context of a started configuration application.</summary>
    public sealed class ConfigurationApplicationStartedContext(IServiceProvider application)
    {
        /// <summary>Gets the application's services.</summary>
        public IServiceProvider Application => application;
    }
}

namespace FendaVia.Em2s.Execution
{
    using FendaVia.Em2s.TimeSeries;

    /// <summary>The context of a starting module.</summary>
    public interface IExecutionApplicationModuleStartingContext : IServiceProvider
    {
    }

    /// <summary>The context of a started module.</summary>
    public interface IExecutionApplicationModuleStartedContext : IServiceProvider
    {
        /// <summary>Gets the entities.</summary>
        IExecutionEntityStore EntityStore { get; }
    }

    /// <summary>The entities at run time.</summary>
    public interface IExecutionEntityStore : IEntityStore
    {
    }

    /// <summary>Watches series for the tasks that depend on them.</summary>
    public interface ITimeSeriesTrackerManager
    {
        /// <summary>Watches the series for the task.</summary>
        void RegisterDependencies(Guid taskId, IEnumerable<ScalarTimeSeries> series, bool trackChanges);

        /// <summary>The task's pending changes.</summary>
        TimeSeriesTrackerChangeSet GetChanges(Guid taskId);

        /// <summary>Removes the changes of the set.</summary>
        void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet);
    }

    /// <summary>A change of a watched series: the times it touched.</summary>
    public sealed class TimeSeriesChange(ScalarTimeSeries timeSeries, DateTime start, DateTime end)
    {
        /// <summary>Gets the changed series.</summary>
        public ScalarTimeSeries TimeSeries => timeSeries;

        /// <summary>Gets the first time touched.</summary>
        public DateTime Start => start;

        /// <summary>Gets the last time touched.</summary>
        public DateTime End => end;
    }

    /// <summary>A task's pending changes.</summary>
    public sealed record TimeSeriesTrackerChangeSet(Guid TaskId, IReadOnlyList<TimeSeriesChange> Changes)
    {
        /// <summary>The interval from the earliest time of the changes to the later of their latest time and the current time.</summary>
        public Task<IntervalTime> GetExtendedComputeIntervalTimeAsync(ITimeService timeService, CancellationToken cancellationToken) =>
            Task.FromResult(new IntervalTime(this.Changes.Min(c => c.Start), new[] { this.Changes.Max(c => c.End), timeService.CurrentTime }.Max()));
    }

    /// <summary>The tracker, in memory.</summary>
    public sealed class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
    {
        private readonly Dictionary<Guid, List<TimeSeriesChange>> pending = new();

        /// <inheritdoc />
        public void RegisterDependencies(Guid taskId, IEnumerable<ScalarTimeSeries> series, bool trackChanges)
        {
            var changes = this.pending.TryGetValue(taskId, out var list) ? list : this.pending[taskId] = new();
            foreach (var watched in trackChanges ? series : [])
            {
                watched.Changed += (changed, start, end) => changes.Add(new TimeSeriesChange(changed, start, end));
            }
        }

        /// <inheritdoc />
        public TimeSeriesTrackerChangeSet GetChanges(Guid taskId) =>
            this.pending.TryGetValue(taskId, out var changes) ? new(taskId, changes.ToList()) : null;

        /// <inheritdoc />
        public void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet) =>
            this.pending[changeSet.TaskId].RemoveAll(change => changeSet.Changes.Contains(change));
    }
}

namespace FendaVia.Em2s.Runtime
{
    using Lordetro.Em2s.Application.Configurator;

    /// <summary>The context of a module's initialization.</summary>
    public sealed class RuntimeInitializationContext(ConfiguratorOptions options)
    {
        /// <summary>Gets the features the module can register with.</summary>
        public RuntimeFeatures Features { get; } = new(options);
    }

    /// <summary>The features a module can register with.</summary>
    public sealed class RuntimeFeatures(ConfiguratorOptions options)
    {
        /// <summary>Registers with the configurator.</summary>
        public void Configurator(Action<ConfiguratorOptions> configure) => configure(options);
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    using FendaVia.Em2s.TimeSeries.ForecastData;

    /// <summary>A time series.</summary>
    public interface ITimeSeriesBase
    {
        /// <summary>Gets the series' name.</summary>
        string Name { get; }
    }

    /// <summary>The status of a sample: the lower the priority, the weaker.</summary>
    public sealed record DataSampleStatus(string Name, int Priority)
    {
        /// <summary>An estimated value.</summary>
        public static readonly DataSampleStatus Estimated = new(nameof(Estimated), 0);

        /// <summary>A valid value.</summary>
        public static readonly DataSampleStatus Valid = new(nameof(Valid), 1);

        /// <summary>A value set by a user, the strongest.</summary>
        public static readonly DataSampleStatus User = new(nameof(User), 2);

        /// <inheritdoc />
        public override string ToString() => this.Name;
    }

    /// <summary>A sample of a series.</summary>
    public sealed record DataSample<T>(DateTime Time, T Value, DataSampleStatus Status)
    {
        /// <summary>Gets a value indicating whether the sample has no value, whatever its status.</summary>
        public bool IsMissing { get; init; }

        /// <summary>The same sample with another status.</summary>
        public DataSample<T> DuplicateWithStatus(DataSampleStatus status) => this with { Status = status };
    }

    /// <summary>Creates samples.</summary>
    public static class DataSample
    {
        /// <summary>A valid sample.</summary>
        public static DataSample<T> Create<T>(DateTime time, T value) => new(time, value, DataSampleStatus.Valid);
    }

    /// <summary>Helpers on samples.</summary>
    public static class DataSampleHelper
    {
        /// <summary>A missing sample.</summary>
        public static DataSample<T> CreateMissing<T>(DateTime time) => new(time, default, DataSampleStatus.Valid) { IsMissing = true };

        /// <summary>Whether the sample has a value.</summary>
        public static bool IsNotMissing<T>(this DataSample<T> sample) => !sample.IsMissing;
    }

    /// <summary>The interval of samples to delete, both ends included.</summary>
    public sealed record DataSamplesDeletionCriteria(DateTime Start, DateTime End);

    /// <summary>One interval of a compute period.</summary>
    public sealed record ComputeInterval(DateTime StartTime, DateTime EndTime);

    /// <summary>A period cut into intervals of one span.</summary>
    public sealed class ComputePeriod
    {
        private ComputePeriod(IReadOnlyList<ComputeInterval> intervals) => this.Intervals = intervals;

        /// <summary>Gets the intervals [t, t + span) for t from the start while t is before the end.</summary>
        public IReadOnlyList<ComputeInterval> Intervals { get; }

        /// <summary>Cuts the period.</summary>
        public static ComputePeriod Create(DateTime start, DateTime end, TimeSpan span)
        {
            var intervals = new List<ComputeInterval>();
            for (var time = start; time < end; time += span)
            {
                intervals.Add(new ComputeInterval(time, time + span));
            }

            return new ComputePeriod(intervals);
        }
    }

    /// <summary>The samples read from one series.</summary>
    public sealed record TimeSeriesDataSamples<T>(ITimeSeriesBase TimeSeries, IEnumerable<DataSample<T>> DataSamples);

    /// <summary>A series of double values, in memory: observed samples by time and forecasts by forecast time.</summary>
    public sealed class ScalarTimeSeries(string name) : ITimeSeriesBase
    {
        private readonly SortedList<DateTime, DataSample<double>> samples = new();
        private readonly SortedList<DateTime, ForecastDataSamples<double>> forecasts = new();

        /// <summary>Raised on each save or delete with the first and last time touched.</summary>
        internal event Action<ScalarTimeSeries, DateTime, DateTime> Changed;

        /// <inheritdoc />
        public string Name { get; } = name;

        /// <summary>Gets or sets where the values come from.</summary>
        public string Source { get; set; }

        /// <summary>Gets or sets the quantity.</summary>
        public StandardQuantity Quantity { get; set; }

        /// <summary>Gets the observed samples.</summary>
        public IReadOnlyList<DataSample<double>> DataSamples => this.samples.Values.ToList();

        /// <summary>Gets the forecasts.</summary>
        public IReadOnlyList<ForecastDataSamples<double>> Forecasts => this.forecasts.Values.ToList();

        /// <summary>Inserts or replaces the samples by time.</summary>
        public Task SaveDataSamplesAsync(IEnumerable<DataSample<double>> samples, CancellationToken cancellationToken = default)
        {
            var saved = samples.ToList();
            saved.ForEach(sample => this.samples[sample.Time] = sample);
            if (saved.Count > 0)
            {
                this.Changed?.Invoke(this, saved.Min(s => s.Time), saved.Max(s => s.Time));
            }

            return Task.CompletedTask;
        }

        /// <summary>Removes the samples of the interval, both ends included.</summary>
        public Task DeleteDataSamplesAsync(DataSamplesDeletionCriteria criteria, CancellationToken cancellationToken = default)
        {
            foreach (var time in this.samples.Keys.Where(t => t >= criteria.Start && t <= criteria.End).ToList())
            {
                this.samples.Remove(time);
            }

            this.Changed?.Invoke(this, criteria.Start, criteria.End);
            return Task.CompletedTask;
        }

        /// <summary>The samples in [start, end] and the last non-missing one before start.</summary>
        public Task<IReadOnlyList<DataSample<double>>> GetDataSamplesWithPreviousValidAsync(
            DateTime start, DateTime end, CancellationToken cancellationToken = default)
        {
            var previous = this.samples.Values.LastOrDefault(s => s.Time < start && !s.IsMissing);
            var inside = this.samples.Values.Where(s => s.Time >= start && s.Time <= end);
            return Task.FromResult<IReadOnlyList<DataSample<double>>>((previous is null ? inside : inside.Prepend(previous)).ToList());
        }

        /// <summary>The last non-missing sample at or before the time, else a missing sample.</summary>
        public Task<DataSample<double>> GetValidDataSampleAsync(DateTime time, DateTime snapshotTime) =>
            Task.FromResult(this.samples.Values.LastOrDefault(s => s.Time <= time && !s.IsMissing) ?? DataSampleHelper.CreateMissing<double>(time));

        /// <summary>Saves a forecast, replacing the one of the same forecast time.</summary>
        public Task SaveForecastDataSamplesAsync(ForecastDataSamples<double> forecast, CancellationToken cancellationToken = default)
        {
            this.forecasts[forecast.Forecast.Time] = forecast;
            this.Changed?.Invoke(this, forecast.Forecast.Time, forecast.DataSamples.Select(s => s.Time).Append(forecast.Forecast.Time).Max());
            return Task.CompletedTask;
        }

        /// <summary>The forecast times in [start, end].</summary>
        public IEnumerable<DateTime> GetAllForecastTimes(DateTime start, DateTime end) =>
            this.forecasts.Keys.Where(time => time >= start && time <= end).ToList();

        /// <summary>The forecast's samples inside the query's interval, or null when there is no forecast at that time.</summary>
        public Task<ForecastDataSamples<double>> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query)
        {
            var interval = query.Interval;
            return Task.FromResult(this.forecasts.TryGetValue(query.ForecastTime, out var forecast)
                ? forecast with { DataSamples = forecast.DataSamples.Where(s => s.Time >= interval.Start && s.Time <= interval.End).ToList() }
                : null);
        }
    }
}

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    using FendaVia.Em2s.TimeSeries.Metadata;

    /// <summary>A forecast, by its time.</summary>
    public sealed record Forecast(DateTime Time);

    /// <summary>The samples of a forecast.</summary>
    public sealed record ForecastDataSamples<T>(Forecast Forecast, IReadOnlyList<DataSample<T>> DataSamples);

    /// <summary>A query of a forecast's samples in an interval.</summary>
    public sealed record TimeSeriesForecastDataIntervalQuery(DateTime ForecastTime, IntervalTimeSeriesQuery Interval);
}

namespace FendaVia.Em2s.TimeSeries.Metadata
{
    /// <summary>An interval of a series, both ends included.</summary>
    public sealed record IntervalTimeSeriesQuery(DateTime Start, DateTime End);
}
