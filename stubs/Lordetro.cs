// Stand-in for the Influx platform (not the real one, which can't be had here): the Lordetro.Em2s types
// that the HydraulicModelIndicators module calls, keeping what the module registers and declares.
namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Names a module that this module needs.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute(Type moduleType) : Attribute
    {
        /// <summary>Gets the needed module's type.</summary>
        public Type ModuleType => moduleType;
    }
}

namespace Lordetro.Em2s.Application.Configurator
{
    using Lordetro.Em2s.Configuration.Services;

    /// <summary>A setting that can be attached to entities of a type.</summary>
    public sealed record AttachedSettingRegistration(string Name, Type TargetType, Type SettingType);

    /// <summary>Composes the configuration.</summary>
    public interface IConfigurationComposer
    {
        /// <summary>Registers settings that can be attached to entities.</summary>
        void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> registrations);
    }

    /// <summary>What a module registers with the configurator, kept for the host.</summary>
    public sealed class ConfiguratorOptions : IConfigurationComposer
    {
        /// <summary>Gets the configuration object types.</summary>
        public List<Type> Objects { get; } = new();

        /// <summary>Gets the attached properties, by target type.</summary>
        public List<(Type TargetType, Type PropertyType)> AttachedProperties { get; } = new();

        /// <summary>Gets the global settings.</summary>
        public List<(string Name, Type SettingType)> GlobalSettings { get; } = new();

        /// <summary>Gets the attached settings.</summary>
        public List<AttachedSettingRegistration> AttachedSettings { get; } = new();

        /// <summary>Gets the form metadata builder types.</summary>
        public List<Type> FormMetadataBuilders { get; } = new();

        /// <summary>Gets the tree builder types.</summary>
        public List<Type> TreeBuilders { get; } = new();

        /// <summary>Gets the auto-configurator types.</summary>
        public List<Type> AutoConfigurators { get; } = new();

        /// <summary>Registers a configuration object type.</summary>
        public void RegisterObject<T>() => this.Objects.Add(typeof(T));

        /// <summary>Registers a property attached to entities of the target type.</summary>
        public void RegisterAttachedProperty<TTarget, TProperty>() => this.AttachedProperties.Add((typeof(TTarget), typeof(TProperty)));

        /// <summary>Registers a form metadata builder.</summary>
        public void RegisterConfiguratorFormMetadataBuilder<T>()
            where T : IFormMetadataBuilder, new() => this.FormMetadataBuilders.Add(typeof(T));

        /// <summary>Registers a tree builder.</summary>
        public void RegisterConfiguratorTreeBuilder<T>()
            where T : IConfigurationTreeServiceBuilder, new() => this.TreeBuilders.Add(typeof(T));

        /// <summary>Registers an auto-configurator.</summary>
        public void RegisterAutoConfigurator<T>()
            where T : FendaVia.Em2s.Configuration.IConfigurationVersionAutoConfigurator, new() => this.AutoConfigurators.Add(typeof(T));

        /// <inheritdoc />
        public void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> registrations) => this.AttachedSettings.AddRange(registrations);
    }
}

namespace Lordetro.Em2s.Application.TimeSeries
{
    using FendaVia.Em2s.TimeSeries;

    /// <summary>Dispatches a task's results.</summary>
    public interface IComputeDispatcher : IDisposable
    {
        /// <summary>Dispatches observed samples of a series.</summary>
        void AppendObservedCompute(IEnumerable<DataSample<double>> samples, ScalarTimeSeries series);

        /// <summary>Dispatches a forecast of a series.</summary>
        void AppendForecastCompute(IEnumerable<DataSample<double>> samples, DateTime forecastTime, ScalarTimeSeries series);
    }

    /// <summary>Creates dispatchers.</summary>
    public interface IComputeDispatcherFactory
    {
        /// <summary>Creates a dispatcher for the named task.</summary>
        IComputeDispatcher Create(string name, bool immediate);
    }

    /// <summary>What a dispatcher was handed.</summary>
    public sealed record DispatchedCompute(string Dispatcher, ScalarTimeSeries Series, DateTime? ForecastTime, IReadOnlyList<DataSample<double>> Samples);

    /// <summary>Creates dispatchers that keep what they are handed for the host to report.</summary>
    public sealed class ComputeDispatcherFactory : IComputeDispatcherFactory
    {
        /// <summary>Gets what was dispatched.</summary>
        public List<DispatchedCompute> Dispatched { get; } = new();

        /// <inheritdoc />
        public IComputeDispatcher Create(string name, bool immediate) => new Dispatcher(name, this.Dispatched);

        private sealed class Dispatcher(string name, List<DispatchedCompute> dispatched) : IComputeDispatcher
        {
            public void AppendObservedCompute(IEnumerable<DataSample<double>> samples, ScalarTimeSeries series) =>
                dispatched.Add(new(name, series, null, samples.ToList()));

            public void AppendForecastCompute(IEnumerable<DataSample<double>> samples, DateTime forecastTime, ScalarTimeSeries series) =>
                dispatched.Add(new(name, series, forecastTime, samples.ToList()));

            public void Dispose()
            {
            }
        }
    }
}

namespace Lordetro.Em2s.Configuration.Services
{
    using System.Linq.Expressions;
    using System.Reflection;
    using FendaVia.Em2s;
    using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

    /// <summary>How a form's fields behave.</summary>
    public enum AllFieldsBehavior
    {
        /// <summary>The fields can be edited.</summary>
        Editable,
    }

    /// <summary>Declares configurator forms.</summary>
    public interface IFormMetadataBuilder
    {
        /// <summary>Declares the forms.</summary>
        void Configure(IFormMetadataService metadata);
    }

    /// <summary>Keeps the declared forms.</summary>
    public interface IFormMetadataService
    {
        /// <summary>Declares the form of a type.</summary>
        FormMetadata<T> ForType<T>(AllFieldsBehavior behavior);
    }

    /// <summary>A declared form.</summary>
    public class FormMetadata(Type type, AllFieldsBehavior behavior)
    {
        /// <summary>Gets the form's type.</summary>
        public Type Type => type;

        /// <summary>Gets the type's display name, from its LocalizableDisplayName.</summary>
        public string DisplayName => type.GetCustomAttribute<LocalizableDisplayNameAttribute>()?.DisplayName ?? type.Name;

        /// <summary>Gets the fields' behaviour.</summary>
        public AllFieldsBehavior Behavior => behavior;

        /// <summary>Gets the names of the shown properties.</summary>
        public List<string> ShownProperties { get; } = new();
    }

    /// <summary>A declared form of type T.</summary>
    public sealed class FormMetadata<T>(AllFieldsBehavior behavior) : FormMetadata(typeof(T), behavior)
    {
        /// <summary>Shows a property.</summary>
        public FormMetadata<T> Show<TProperty>(Expression<Func<T, TProperty>> property)
        {
            this.ShownProperties.Add(((MemberExpression)property.Body).Member.Name);
            return this;
        }
    }

    /// <summary>The form metadata service, in memory.</summary>
    public sealed class FormMetadataService : IFormMetadataService
    {
        /// <summary>Gets the declared forms.</summary>
        public List<FormMetadata> Forms { get; } = new();

        /// <inheritdoc />
        public FormMetadata<T> ForType<T>(AllFieldsBehavior behavior)
        {
            var form = new FormMetadata<T>(behavior);
            this.Forms.Add(form);
            return form;
        }
    }

    /// <summary>Declares configurator tree nodes.</summary>
    public interface IConfigurationTreeServiceBuilder
    {
        /// <summary>Declares the nodes.</summary>
        void Configure(IConfigurationTreeService service);
    }

    /// <summary>The configurator tree.</summary>
    public interface IConfigurationTreeService
    {
        /// <summary>The node of the models.</summary>
        ContainerTreeNode GetModelsNode();

        /// <summary>Adds a node under a parent.</summary>
        void AddNode(ContainerTreeNode node, Guid parentId);
    }

    /// <summary>The configurator tree, in memory.</summary>
    public sealed class ConfigurationTreeService : IConfigurationTreeService
    {
        private readonly ContainerTreeNode modelsNode = new ContainerTreeNode().WithName("Models");

        /// <summary>Gets the added nodes with their parent.</summary>
        public List<(ContainerTreeNode Node, ContainerTreeNode Parent)> Nodes { get; } = new();

        /// <inheritdoc />
        public ContainerTreeNode GetModelsNode() => this.modelsNode;

        /// <inheritdoc />
        public void AddNode(ContainerTreeNode node, Guid parentId) =>
            this.Nodes.Add((node, this.Nodes.Select(n => n.Node).Append(this.modelsNode).Single(n => n.Id == parentId)));
    }
}

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree
{
    using FendaVia.Em2s;

    /// <summary>A node of the configurator tree.</summary>
    public sealed class ContainerTreeNode
    {
        /// <summary>Gets the node's id.</summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Gets the node's name.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the node's display name.</summary>
        public LocalizableString DisplayName { get; private set; }

        /// <summary>Gets the type of the entities under the node.</summary>
        public Type EntityType { get; private set; }

        /// <summary>Gets a value indicating whether the entities are shown in their hierarchy.</summary>
        public bool HierarchicalMode { get; private set; }

        /// <summary>Sets the entity type.</summary>
        public ContainerTreeNode WithEntityType(Type entityType)
        {
            this.EntityType = entityType;
            return this;
        }

        /// <summary>Sets the hierarchical mode.</summary>
        public ContainerTreeNode WithHierarchicalMode(bool hierarchicalMode)
        {
            this.HierarchicalMode = hierarchicalMode;
            return this;
        }

        /// <summary>Sets the display name.</summary>
        public ContainerTreeNode WithDisplayName(LocalizableString displayName)
        {
            this.DisplayName = displayName;
            return this;
        }

        /// <summary>Sets the name.</summary>
        public ContainerTreeNode WithName(string name)
        {
            this.Name = name;
            return this;
        }

        /// <summary>Ends the node's declaration.</summary>
        public ContainerTreeNode Build() => this;
    }

    /// <summary>Declares nodes of entities.</summary>
    public static class EntityContainerNode
    {
        /// <summary>Starts a node of entities of type T.</summary>
        public static ContainerTreeNode Create<T>() => new ContainerTreeNode().WithEntityType(typeof(T));
    }
}
