// Stand-in for the Influx platform (not the real one, which can't be had here): the FendaVia.Influx types
// that the HydraulicModelIndicators module calls, in memory, with only the members it calls.
namespace FendaVia.Influx
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>An area of the network.</summary>
    public interface IArea
    {
        /// <summary>Gets the area's id.</summary>
        Guid Id { get; }

        /// <summary>The attached property of type T, or null.</summary>
        T GetAttachedProperty<T>();

        /// <summary>The attached series of that tag, or null.</summary>
        ScalarTimeSeries GetAttachedScalarTimeSeries(string tag);
    }

    /// <summary>An entity of the configuration.</summary>
    public abstract class InfluxEntity
    {
        /// <summary>Gets or sets the id.</summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the parent in the default hierarchy.</summary>
        public InfluxEntity Parent { get; set; }

        /// <summary>Gets the attached properties.</summary>
        public List<object> AttachedProperties { get; } = new();

        /// <summary>Gets the attached settings.</summary>
        public List<InfluxSettingItem> AttachedSettings { get; } = new();

        /// <summary>Gets the attached series, by tag.</summary>
        public Dictionary<string, ScalarTimeSeries> AttachedSeries { get; } = new();

        /// <summary>The attached property of type T, or null.</summary>
        public T GetAttachedProperty<T>() => this.AttachedProperties.OfType<T>().FirstOrDefault();

        /// <summary>The attached series of that tag, or null.</summary>
        public ScalarTimeSeries GetAttachedScalarTimeSeries(string tag) => this.AttachedSeries.GetValueOrDefault(tag);
    }

    /// <summary>A setting, attached to an entity or global.</summary>
    public abstract class InfluxSettingItem
    {
    }

    /// <summary>A setting stored as an entity.</summary>
    public abstract class InfluxSettingsEntity : InfluxEntity
    {
    }

    /// <summary>Resolves settings.</summary>
    public interface IInfluxSettingsService
    {
        /// <summary>The entity's setting of type T, else its nearest ancestor's, else the global one, else null.</summary>
        T GetSettingUsingDefaultHierarchy<T>(InfluxEntity entity)
            where T : InfluxSettingItem;
    }

    /// <summary>When a task runs.</summary>
    public sealed class InfluxSchedulerConfiguration
    {
        /// <summary>Gets or sets a value indicating whether the task runs.</summary>
        public bool Enable { get; set; }

        /// <summary>Gets or sets the period between runs.</summary>
        public PeriodSpan Period { get; set; }
    }

    /// <summary>The user interface's settings.</summary>
    public sealed class GuiSettings : InfluxEntity
    {
        /// <summary>Gets or sets the default forecast horizon.</summary>
        public TimeSpan DefaultForecast { get; set; }
    }

    /// <summary>Configuration checks.</summary>
    public static class InfluxConfigurationHelper
    {
        /// <summary>An error when the reference has no instance.</summary>
        public static IReadOnlyList<ObjectValidationError> CheckEntityReferenceIsNotNull<T>(object owner, EntityReference<T> reference)
            where T : class =>
            reference?.Instance is null
                ? [new ObjectValidationError(ObjectValidationErrorType.Context, $"{owner.GetType().Name}: the {typeof(T).Name} reference is not set")]
                : [];
    }

    /// <summary>The platform's core module.</summary>
    public sealed class InfluxCoreModule
    {
    }
}

namespace FendaVia.Influx.Entities
{
    using FendaVia.Em2s.TimeSeries;

    /// <summary>A geographic area.</summary>
    public interface IGeographicArea : IArea
    {
    }

    /// <summary>A collection system: a geographic area.</summary>
    public class CollectionSystemBase : InfluxEntity, IGeographicArea
    {
    }

    /// <summary>A storage tank.</summary>
    public class StorageTank : InfluxEntity
    {
        /// <summary>Gets or sets the maximum volume.</summary>
        public double MaximumVolume { get; set; }

        /// <summary>Gets or sets the observed volume series.</summary>
        public ScalarTimeSeries VolumeTimeSeries { get; set; }

        /// <summary>Gets or sets the model's volume series.</summary>
        public ScalarTimeSeries ModelVolumeTimeSeries { get; set; }
    }
}

namespace FendaVia.Influx.Model.Hydraulic
{
    using FendaVia.Em2s.TimeSeries;

    /// <summary>A hydraulic model.</summary>
    public class HydraulicModel : InfluxEntity
    {
    }

    /// <summary>A branch of a hydraulic model.</summary>
    public class ModelBranch : InfluxEntity
    {
        /// <summary>Gets or sets the mnemonic.</summary>
        public string Mnemonic { get; set; }

        /// <summary>Gets or sets the maximum storage volume.</summary>
        public double MaximumStorageVolume { get; set; }

        /// <summary>Gets or sets the volume series.</summary>
        public ScalarTimeSeries VolumeTimeSeries { get; set; }
    }

    /// <summary>The platform's hydraulic module.</summary>
    public sealed class HydraulicModule
    {
    }
}

namespace FendaVia.Influx.Configuration
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using Lordetro.Em2s.Application.Configurator;

    /// <summary>Registers what modules share.</summary>
    public static class ModuleRegistrationMediator
    {
        /// <summary>Registers a global setting.</summary>
        public static void RegisterGlobalSetting<T>(string name, ConfiguratorOptions options)
            where T : InfluxSettingItem => options.GlobalSettings.Add((name, typeof(T)));
    }

    /// <summary>Configures attached series.</summary>
    public static class AttachedSeriesExtensions
    {
        /// <summary>Sets the model source when no source is set.</summary>
        public static ScalarTimeSeries AssignModelSourceIfNotConfigured(this ScalarTimeSeries series)
        {
            series.Source ??= "Model";
            return series;
        }

        /// <summary>Sets the quantity when none is set.</summary>
        public static ScalarTimeSeries AssignStandardQuantityIfNotConfigured(this ScalarTimeSeries series, StandardQuantity quantity)
        {
            series.Quantity ??= quantity;
            return series;
        }
    }
}

namespace FendaVia.Influx.AutoConfigurators
{
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>Helpers of the auto-configurators.</summary>
    public static class AutoConfigurationContextExtensions
    {
        /// <summary>The entity's attached series of that tag, created when missing.</summary>
        public static ScalarTimeSeries GetOrCreateAttachedSeries(this IAutoConfigurationVersionContext context, InfluxEntity entity, string tag, string name)
        {
            if (!entity.AttachedSeries.TryGetValue(tag, out var series))
            {
                entity.AttachedSeries[tag] = series = new ScalarTimeSeries(name);
            }

            return series;
        }
    }
}

namespace FendaVia.Influx.Execution
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Execution;
    using FendaVia.Em2s.Runtime;
    using FendaVia.Em2s.TimeSeries;
    using Lordetro.Em2s.Application.TimeSeries;

    /// <summary>A module of the platform; the host calls its steps in order.</summary>
    public abstract class InfluxModule
    {
        /// <summary>Called when the module starts.</summary>
        public virtual void Starting(IExecutionApplicationModuleStartingContext context)
        {
        }

        /// <summary>Called once the module has started.</summary>
        public virtual void Started(IExecutionApplicationModuleStartedContext context)
        {
        }

        /// <summary>The host's call of <see cref="OnInitialize"/>.</summary>
        internal void Initialize(RuntimeInitializationContext context) => this.OnInitialize(context);

        /// <summary>The host's call of <see cref="OnConfigurationApplicationReady"/>.</summary>
        internal void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context) => this.OnConfigurationApplicationReady(context);

        /// <summary>Called first, to register with the configurator.</summary>
        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }

        /// <summary>Called when a configuration is applied.</summary>
        protected virtual void OnConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
        {
        }
    }

    /// <summary>A model: an entity that computes series.</summary>
    public abstract class Model : InfluxEntity
    {
        /// <summary>The series the model writes.</summary>
        public abstract IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
    }

    /// <summary>Something the host executes.</summary>
    public interface IExecutable
    {
        /// <summary>Executes.</summary>
        void Execute(IInfluxTaskExecutionContext context);

        /// <summary>The series it writes.</summary>
        IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
    }

    /// <summary>Reports a task's progress.</summary>
    public interface ITaskProgress
    {
        /// <summary>Reports the percentage done.</summary>
        void ReportProgress(double percent);
    }

    /// <summary>The context of a task run.</summary>
    public interface IInfluxTaskExecutionContext
    {
        /// <summary>Gets the current time.</summary>
        DateTime CurrentTime { get; }

        /// <summary>Gets the run's cancellation.</summary>
        CancellationToken CancellationToken { get; }

        /// <summary>Gets the services.</summary>
        IServiceProvider ServiceProvider { get; }

        /// <summary>Gets the progress.</summary>
        ITaskProgress Progress { get; }

        /// <summary>Gets the factory of result dispatchers.</summary>
        IComputeDispatcherFactory ComputeDispatcherFactory { get; }
    }

    /// <summary>A task run of the host: its time service gives the run's time; keeps the last progress and the fault.</summary>
    public sealed class InfluxTaskExecutionContext(Model model, DateTime currentTime, IServiceProvider services, IComputeDispatcherFactory dispatchers)
        : IInfluxTaskExecutionContext, ITaskProgress, ITimeService, IServiceProvider
    {
        /// <summary>Gets the executed model.</summary>
        public Model Model => model;

        /// <inheritdoc />
        public DateTime CurrentTime => currentTime;

        /// <inheritdoc />
        public CancellationToken CancellationToken => CancellationToken.None;

        /// <inheritdoc />
        public IServiceProvider ServiceProvider => this;

        /// <inheritdoc />
        public ITaskProgress Progress => this;

        /// <inheritdoc />
        public IComputeDispatcherFactory ComputeDispatcherFactory => dispatchers;

        /// <summary>Gets the last reported progress.</summary>
        public double LastProgress { get; private set; }

        /// <summary>Gets the fault of the run, or null.</summary>
        public Exception Fault { get; internal set; }

        /// <inheritdoc />
        public void ReportProgress(double percent) => this.LastProgress = percent;

        /// <inheritdoc />
        public object GetService(Type serviceType) => serviceType == typeof(ITimeService) ? this : services.GetService(serviceType);
    }

    /// <summary>Runs models.</summary>
    public static class TaskExecutionHelper
    {
        /// <summary>Runs the action; when it throws, reports the fault and goes on.</summary>
        public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(
            Model model, IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> action)
        {
            try
            {
                action(context);
            }
            catch (Exception exception) when (context is InfluxTaskExecutionContext run)
            {
                run.Fault = exception;
            }
        }
    }
}

namespace FendaVia.Influx.Execution.TasksManagement
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Execution;

    /// <summary>A task that the host runs on its scheduler.</summary>
    public interface IScheduledTask : IExecutable
    {
        /// <summary>Gets the scheduler.</summary>
        InfluxSchedulerConfiguration InfluxScheduler { get; }

        /// <summary>Registers the series whose changes the task computes.</summary>
        void RegisterTrackerDependencies(ITimeSeriesTrackerManager tracker, IEntityStore entityStore);
    }
}

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>The entities' hierarchy.</summary>
    public interface IHierarchyService
    {
        /// <summary>The descendants of type T below the entity, through parent links.</summary>
        IReadOnlyList<T> GetDescendantsUsingDefaultHierarchy<T>(Guid id);

        /// <summary>The same, filtered by the user's rights (the stand-in has none).</summary>
        IReadOnlyList<T> GetDescendantsUsingDefaultHierarchyAndRightsFilter<T>(Guid id);
    }
}

namespace FendaVia.Influx.Indicators
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Hierarchies;

    /// <summary>How values are aggregated.</summary>
    public enum AggregationFunction
    {
        /// <summary>The sum.</summary>
        Sum,

        /// <summary>The maximum.</summary>
        Maximum,
    }

    /// <summary>The context of an indicator's computation for one instance.</summary>
    public interface IIndicatorComputeContext
    {
        /// <summary>Gets the services.</summary>
        IServiceProvider ServiceProvider { get; }

        /// <summary>Gets the entities.</summary>
        IEntityStore EntityStore { get; }

        /// <summary>Gets the hierarchy.</summary>
        IHierarchyService HierarchyService { get; }

        /// <summary>Gets the period's start.</summary>
        DateTime StartTime { get; }

        /// <summary>Gets the period's end.</summary>
        DateTime EndTime { get; }

        /// <summary>Gets the snapshot time.</summary>
        DateTime SnapshotTime { get; }
    }

    /// <summary>The host's indicator compute context.</summary>
    public sealed record IndicatorComputeContext(
        IServiceProvider ServiceProvider, IEntityStore EntityStore, IHierarchyService HierarchyService,
        DateTime StartTime, DateTime EndTime, DateTime SnapshotTime) : IIndicatorComputeContext;

    /// <summary>An indicator: computes values for an instance.</summary>
    public abstract class Indicator(string key, LocalizableString displayName, string quantity, Func<object, IIndicatorComputeContext, Task<IEnumerable<object>>> compute)
    {
        /// <summary>Gets the key.</summary>
        public string Key => key;

        /// <summary>Gets the display name.</summary>
        public LocalizableString DisplayName => displayName;

        /// <summary>Gets the quantity.</summary>
        public string Quantity => quantity;

        /// <summary>Computes the values for the instance.</summary>
        public Task<IEnumerable<object>> ComputeAsync(object instance, IIndicatorComputeContext context) => compute(instance, context);
    }

    /// <summary>An indicator of samples.</summary>
    public sealed class ScalarIndicator : Indicator
    {
        private ScalarIndicator(string key, LocalizableString displayName, string quantity, Func<object, IIndicatorComputeContext, Task<IEnumerable<object>>> compute)
            : base(key, displayName, quantity, compute)
        {
        }

        /// <summary>Creates an indicator of instances of type T.</summary>
        public static ScalarIndicator Create<T>(
            string key, LocalizableString displayName, string quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DataSample<double>>>> compute) =>
            new(key, displayName, quantity, async (instance, context) => await compute((T)instance, context));
    }

    /// <summary>An indicator of named values.</summary>
    public sealed class InstantIndicator : Indicator
    {
        private InstantIndicator(string key, LocalizableString displayName, string quantity, Func<object, IIndicatorComputeContext, Task<IEnumerable<object>>> compute)
            : base(key, displayName, quantity, compute)
        {
        }

        /// <summary>Creates an indicator of instances of type T.</summary>
        public static InstantIndicator Create<T>(
            string key, LocalizableString displayName, string quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DoubleNamedValue>>> compute) =>
            new(key, displayName, quantity, async (instance, context) => await compute((T)instance, context));
    }

    /// <summary>A named value.</summary>
    public sealed record DoubleNamedValue(string Name, DataSample<double> Sample, string Quantity)
    {
        /// <summary>Creates a named value.</summary>
        public static DoubleNamedValue Create(string name, DataSample<double> sample, string quantity) => new(name, sample, quantity);
    }

    /// <summary>Registers indicators.</summary>
    public interface IIndicatorFactory
    {
        /// <summary>Registers the factory's indicators.</summary>
        void Build(IIndicatorManager indicatorManager, IServiceProvider serviceProvider);
    }

    /// <summary>Keeps the indicators.</summary>
    public interface IIndicatorManager
    {
        /// <summary>Registers an indicator.</summary>
        void Register(Indicator indicator);

        /// <summary>Builds a factory's indicators.</summary>
        void RegisterFactory(IIndicatorFactory factory);
    }

    /// <summary>The indicator manager, in memory.</summary>
    public sealed class IndicatorManager(IServiceProvider services) : IIndicatorManager
    {
        /// <summary>Gets the indicators, by key.</summary>
        public Dictionary<string, Indicator> Indicators { get; } = new();

        /// <inheritdoc />
        public void Register(Indicator indicator) => this.Indicators[indicator.Key] = indicator;

        /// <inheritdoc />
        public void RegisterFactory(IIndicatorFactory factory) => factory.Build(this, services);
    }

    /// <summary>Starts a scalar indicator's computation.</summary>
    public static class ScalarIndicatorContextBuilder
    {
        /// <summary>Starts from the compute context.</summary>
        public static IndicatorContext Create(IIndicatorComputeContext context) => new(context);
    }

    /// <summary>Starts an instant indicator's computation.</summary>
    public static class InstantIndicatorContextBuilder
    {
        /// <summary>Starts from the compute context.</summary>
        public static IndicatorContext Create(IIndicatorComputeContext context) => new(context);
    }

    /// <summary>What an indicator computer is asked to do.</summary>
    public sealed class IndicatorContext(IIndicatorComputeContext context)
    {
        private readonly List<ScalarTimeSeries> series = new();
        private bool positive;
        private AggregationFunction samplesFunction;
        private AggregationFunction seriesFunction;
        private AggregationFunction? resultsFunction;

        /// <summary>Adds the series.</summary>
        public IndicatorContext RegisterTimeSeries(IEnumerable<ScalarTimeSeries> timeSeries)
        {
            this.series.AddRange(timeSeries);
            return this;
        }

        /// <summary>Drops negative values.</summary>
        public IndicatorContext ShouldBePositive()
        {
            this.positive = true;
            return this;
        }

        /// <summary>Aggregates the series' values at each time.</summary>
        public IndicatorContext UseSamplesComputer(AggregationFunction function)
        {
            this.samplesFunction = function;
            return this;
        }

        /// <summary>Aggregates over the period.</summary>
        public IndicatorContext UseSeriesComputer(AggregationFunction function)
        {
            this.seriesFunction = function;
            return this;
        }

        /// <summary>Aggregates the results.</summary>
        public IndicatorContext UseResultsComputer(AggregationFunction function)
        {
            this.resultsFunction = function;
            return this;
        }

        /// <summary>Ends the declaration.</summary>
        public IndicatorContext BuildIndicatorContext() => this;

        /// <summary>The aggregated sample over the period, missing when no series has a value.</summary>
        internal async Task<DataSample<double>> ComputeAsync()
        {
            var all = new List<IReadOnlyList<DataSample<double>>>();
            foreach (var timeSeries in this.series)
            {
                all.Add(await timeSeries.GetDataSamplesWithPreviousValidAsync(context.StartTime, context.EndTime));
            }

            var values = new List<DataSample<double>>();
            foreach (var time in all.SelectMany(s => s).Select(s => s.Time).Where(t => t >= context.StartTime).Distinct().Order())
            {
                var latest = all.Select(s => s.LastOrDefault(sample => sample.Time <= time && !sample.IsMissing)).Where(s => s is not null);
                var value = Aggregate(this.samplesFunction, latest.Select(s => s.Value));
                if (!this.positive || value >= 0)
                {
                    values.Add(DataSample.Create(time, value));
                }
            }

            if (values.Count == 0)
            {
                return DataSampleHelper.CreateMissing<double>(context.EndTime);
            }

            var result = Aggregate(this.seriesFunction, values.Select(s => s.Value));
            result = Aggregate(this.resultsFunction ?? this.seriesFunction, [result]);
            return values.FirstOrDefault(s => s.Value == result) ?? DataSample.Create(context.EndTime, result);
        }

        private static double Aggregate(AggregationFunction function, IEnumerable<double> values) =>
            function == AggregationFunction.Sum ? values.Sum() : values.Max();
    }

    /// <summary>Computes scalar indicators.</summary>
    public interface IScalarIndicatorComputer
    {
        /// <summary>The aggregated samples.</summary>
        Task<IEnumerable<DataSample<double>>> ComputeAsync(IndicatorContext context);
    }

    /// <summary>Computes instant indicators.</summary>
    public interface IInstantIndicatorComputer
    {
        /// <summary>The aggregated sample.</summary>
        Task<DataSample<double>> ComputeAsync(IndicatorContext context);
    }

    /// <summary>The indicator computer of the host.</summary>
    public sealed class IndicatorComputer : IScalarIndicatorComputer, IInstantIndicatorComputer
    {
        /// <inheritdoc />
        async Task<IEnumerable<DataSample<double>>> IScalarIndicatorComputer.ComputeAsync(IndicatorContext context) =>
            await context.ComputeAsync() is { IsMissing: false } sample ? [sample] : [];

        /// <inheritdoc />
        public Task<DataSample<double>> ComputeAsync(IndicatorContext context) => context.ComputeAsync();
    }
}
