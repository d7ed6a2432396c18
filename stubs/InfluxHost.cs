// Stand-in for the Influx platform (not the real one, which can't be had here): the host program's steps
// (module life, auto-configuration, validation, forms and tree, task run, indicators), in one class that the
// example and the tests call, with its in-memory entity store and services.
namespace FendaVia.Influx
{
    using System.Collections;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Execution;
    using FendaVia.Em2s.Runtime;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Execution.TasksManagement;
    using FendaVia.Influx.Hierarchies;
    using FendaVia.Influx.Indicators;
    using Lordetro.Em2s.Application.Configurator;
    using Lordetro.Em2s.Application.TimeSeries;
    using Lordetro.Em2s.Configuration.Services;

    /// <summary>The in-memory entity store.</summary>
    public sealed class EntityStore(IServiceProvider services) : IExecutionEntityStore
    {
        private readonly List<InfluxEntity> entities = new();

        /// <inheritdoc />
        public IEnumerable<InfluxEntity> Entities => this.entities;

        /// <summary>Adds the entity.</summary>
        public T Add<T>(T entity)
            where T : InfluxEntity
        {
            this.entities.Add(entity);
            return entity;
        }

        /// <inheritdoc />
        public IEnumerable<T> GetEntities<T>() => this.entities.OfType<T>();

        /// <inheritdoc />
        public IReadOnlyList<T> GetAll<T>() => this.entities.OfType<T>().ToList();

        /// <inheritdoc />
        public T GetSingleton<T>() => this.entities.OfType<T>().SingleOrDefault();

        /// <inheritdoc />
        public object GetService(Type serviceType) => services.GetService(serviceType);

        /// <inheritdoc />
        public IEnumerator<InfluxEntity> GetEnumerator() => this.entities.GetEnumerator();

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>The host: loads a module and takes it through the platform's steps.</summary>
    public sealed class InfluxHost : IServiceProvider, IInfluxSettingsService, IHierarchyService, IAutoConfigurationVersionContext,
        IExecutionApplicationModuleStartingContext, IExecutionApplicationModuleStartedContext
    {
        private readonly List<(InfluxEntity Target, object Item)> pending = new();
        private readonly Dictionary<Type, object> services = new();

        /// <summary>Initializes a new instance of the <see cref="InfluxHost"/> class.</summary>
        public InfluxHost()
        {
            this.Store = new EntityStore(this);
            this.Indicators = new IndicatorManager(this);
            var computer = new IndicatorComputer();
            object[] all = [this, this.Registrations, this.Indicators, this.Tracker, computer];
            foreach (var service in all)
            {
                foreach (var type in service.GetType().GetInterfaces())
                {
                    this.services.TryAdd(type, service);
                }
            }
        }

        /// <summary>Gets the entities.</summary>
        public EntityStore Store { get; }

        /// <summary>Gets the names of the configuration's quantities.</summary>
        public HashSet<string> Quantities { get; } = new();

        /// <summary>Gets the global settings.</summary>
        public List<InfluxSettingItem> GlobalSettings { get; } = new();

        /// <summary>Gets what the module registered with the configurator.</summary>
        public ConfiguratorOptions Registrations { get; } = new();

        /// <summary>Gets the registered indicators.</summary>
        public IndicatorManager Indicators { get; }

        /// <summary>Gets the series tracker.</summary>
        public TimeSeriesTrackerManager Tracker { get; } = new();

        /// <summary>Gets the result dispatchers, with what they were handed.</summary>
        public ComputeDispatcherFactory Dispatchers { get; } = new();

        /// <summary>Gets the forms that the registered builders declared.</summary>
        public FormMetadataService Forms { get; } = new();

        /// <summary>Gets the tree that the registered builders declared.</summary>
        public ConfigurationTreeService Tree { get; } = new();

        /// <inheritdoc />
        IEntityStore IAutoConfigurationVersionContext.Entities => this.Store;

        /// <inheritdoc />
        IExecutionEntityStore IExecutionApplicationModuleStartedContext.EntityStore => this.Store;

        /// <summary>Attaches a property or setting to the entity (null: a global setting) once the module has registered its type.</summary>
        public void Attach(InfluxEntity target, object item)
        {
            this.pending.Add((target, item));
            this.AttachRegistered();
        }

        /// <summary>Step 1: the module registers with the configurator.</summary>
        public void Initialize(InfluxModule module)
        {
            module.Initialize(new RuntimeInitializationContext(this.Registrations));
            this.AttachRegistered();
        }

        /// <summary>Step 2: runs the registered auto-configurators.</summary>
        public void AutoConfigure()
        {
            foreach (var type in this.Registrations.AutoConfigurators)
            {
                ((IConfigurationVersionAutoConfigurator)Activator.CreateInstance(type)).Configure(this);
            }
        }

        /// <summary>Step 3: validates the entities' attached properties; gives each error with its entity's name.</summary>
        public IReadOnlyList<string> Validate()
        {
            var errors = new List<string>();
            foreach (var entity in this.Store)
            {
                foreach (var property in entity.AttachedProperties)
                {
                    var context = new ValidationContext(this.Store);
                    (property as IContextualValidatableObject)?.Validate(context);
                    (property as IConfigurationVersionValidatableObject)?.Validate(context);
                    errors.AddRange(context.Errors.Select(error => $"{entity.Name}: {error.Message}"));
                }
            }

            return errors;
        }

        /// <summary>Step 4: runs the registered form metadata and tree builders.</summary>
        public void BuildConfigurator()
        {
            foreach (var type in this.Registrations.FormMetadataBuilders)
            {
                ((IFormMetadataBuilder)Activator.CreateInstance(type)).Configure(this.Forms);
            }

            foreach (var type in this.Registrations.TreeBuilders)
            {
                ((IConfigurationTreeServiceBuilder)Activator.CreateInstance(type)).Configure(this.Tree);
            }
        }

        /// <summary>Step 5: applies the configuration: OnConfigurationApplicationReady, Starting, Started.</summary>
        public void ApplyConfiguration(InfluxModule module)
        {
            module.ConfigurationApplicationReady(new ConfigurationApplicationStartedContext(this));
            this.AttachRegistered();
            module.Starting(this);
            module.Started(this);
        }

        /// <summary>Step 6: executes the scheduled tasks whose scheduler is enabled, at that time; gives the runs.</summary>
        public IReadOnlyList<InfluxTaskExecutionContext> RunScheduledTasks(DateTime now)
        {
            var runs = new List<InfluxTaskExecutionContext>();
            foreach (var task in this.Store.GetEntities<IScheduledTask>().Where(task => task.InfluxScheduler?.Enable == true))
            {
                var run = new InfluxTaskExecutionContext((Execution.Model)task, now, this, this.Dispatchers);
                task.Execute(run);
                runs.Add(run);
            }

            return runs;
        }

        /// <summary>Step 7: computes a registered indicator for the instance over [start, end] at the snapshot time.</summary>
        public Task<IEnumerable<object>> ComputeIndicatorAsync(string key, IArea instance, DateTime start, DateTime end, DateTime snapshotTime) =>
            this.Indicators.Indicators[key].ComputeAsync(instance, new IndicatorComputeContext(this, this.Store, this, start, end, snapshotTime));

        /// <inheritdoc />
        public object GetService(Type serviceType) => this.services.GetValueOrDefault(serviceType);

        /// <inheritdoc />
        public T GetSettingUsingDefaultHierarchy<T>(InfluxEntity entity)
            where T : InfluxSettingItem
        {
            for (var current = entity; current is not null; current = current.Parent)
            {
                if (current.AttachedSettings.OfType<T>().FirstOrDefault() is { } setting)
                {
                    return setting;
                }
            }

            return this.GlobalSettings.OfType<T>().FirstOrDefault();
        }

        /// <inheritdoc />
        public IReadOnlyList<T> GetDescendantsUsingDefaultHierarchy<T>(Guid id) =>
            this.Store.Where(entity => IsBelow(entity.Parent, id)).OfType<T>().ToList();

        /// <inheritdoc />
        public IReadOnlyList<T> GetDescendantsUsingDefaultHierarchyAndRightsFilter<T>(Guid id) => this.GetDescendantsUsingDefaultHierarchy<T>(id);

        /// <inheritdoc />
        public StandardQuantity GetQuantity(string name) => this.Quantities.Contains(name) ? new StandardQuantity(name) : null;

        /// <inheritdoc />
        public void AddEntity(InfluxEntity entity) => this.Store.Add(entity);

        private static bool IsBelow(InfluxEntity parent, Guid id) => parent is not null && (parent.Id == id || IsBelow(parent.Parent, id));

        private void AttachRegistered()
        {
            var registered = this.Registrations.AttachedProperties
                .Concat(this.Registrations.AttachedSettings.Select(r => (r.TargetType, r.SettingType)))
                .Concat(this.Registrations.GlobalSettings.Select(r => ((Type)null, r.SettingType)))
                .ToList();
            foreach (var (target, item) in this.pending.ToList())
            {
                if (!registered.Any(r => r.Item2 == item.GetType() && (target is null ? r.Item1 is null : r.Item1?.IsInstanceOfType(target) == true)))
                {
                    continue;
                }

                if (target is null)
                {
                    this.GlobalSettings.Add((InfluxSettingItem)item);
                }
                else if (item is InfluxSettingItem setting)
                {
                    target.AttachedSettings.Add(setting);
                }
                else
                {
                    target.AttachedProperties.Add(item);
                }

                this.pending.Remove((target, item));
            }
        }

        private sealed class ValidationContext(IEntityStore store) : IConfigurationVersionObjectValidationContext
        {
            public List<ObjectValidationError> Errors { get; } = new();

            public IEntityStore EntityStore => store;

            public void AddError(ObjectValidationError error) => this.Errors.Add(error);

            public void AddError(string message) => this.AddError(new ObjectValidationError(ObjectValidationErrorType.Context, message));
        }
    }
}
