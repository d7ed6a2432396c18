/*
 * Wires the hydraulic model indicators into the host application through four lifecycle overrides,
 * each calling its base first. Runtime initialization registers the configurator types, settings,
 * tree and form builders and auto configurators. Once the configuration application is ready, the
 * virtual settings are attached to collection systems. At start the geographic area indicator
 * factory is registered. After start the single network indicators model is fetched and its
 * tracker dependencies are registered, so execution cannot proceed without that model.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.HydraulicModelIndicators.Entities;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Model.Hydraulic;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace FendaVia.Influx.HydraulicModelIndicators;

[ModuleDependency(typeof(InfluxCoreModule))]
[ModuleDependency(typeof(HydraulicModule))]
// Exclude from code coverage. It is not possible to unit test this class.
[ExcludeFromCodeCoverage]
public class HydraulicModelIndicatorsModule : InfluxModule
{
    /// <inheritdoc/>
    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);

        context.GetService<IIndicatorManager>().RegisterFactory(new GeographicAreaIndicators());
    }

    /// <inheritdoc/>
    public override void Started(IExecutionApplicationModuleStartedContext context)
    {
        base.Started(context);

        var trackerManager = context.GetService<ITimeSeriesTrackerManager>();
        // SingleOrDefault yields null when the store holds no model and throws when it holds more
        // than one.
        var networkIndicatorsModel = context.EntityStore.GetEntities<NetworkIndicatorsModel>().SingleOrDefault();

        if (networkIndicatorsModel is null)
        {
            // Without the model no tracker dependencies can be registered, so startup fails and
            // asks for a new configuration version.
            throw new InvalidConfigurationVersionException(
                "NetworkIndicatorsModel not found. Please apply a new configuration version.");
        }

        networkIndicatorsModel.RegisterTrackerDependencies(trackerManager, context.EntityStore);
    }

    /// <inheritdoc/>
    protected override void OnConfigurationApplicationReady(
        ConfigurationApplicationStartedContext context)
    {
        base.OnConfigurationApplicationReady(context);

        // Makes the virtual settings available as an attached setting on collection system
        // entities, keyed by the same resource name used for the global setting below.
        context.Application.GetService<IConfigurationComposer>().RegisterAttachedSettings(
            new List<AttachedSettingRegistration>
            {
                new AttachedSettingRegistration(
                    HydraulicIndicatorsResources.HydraulicModelIndicatorsVirtualSettings,
                    typeof(CollectionSystemBase),
                    typeof(HydraulicModelIndicatorsVirtualSettings)),
            });
    }

    /// <inheritdoc/>
    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        base.OnInitialize(context);

        context.Features.Configurator(options =>
        {
            ModuleRegistrationMediator.RegisterGlobalSetting<HydraulicModelIndicatorsVirtualSettings>(
                HydraulicIndicatorsResources.HydraulicModelIndicatorsVirtualSettings, options);
            // Registers the persisted object types the configurator must know, including the
            // network indicators model that Started later looks up.
            options.RegisterObject<GeographicAreaStorageProperties>();
            options.RegisterObject<NetworkIndicatorsTaskSetting>();
            options.RegisterObject<NetworkIndicatorsModel>();

            // Lets geographic areas carry the storage properties as an attached property.
            options.RegisterAttachedProperty<IGeographicArea, GeographicAreaStorageProperties>();

            options.RegisterConfiguratorFormMetadataBuilder<HydraulicIndicatorsFormBuilder>();

            options.RegisterConfiguratorTreeBuilder<HydraulicModelIndicatorsTreeBuilder>();

            options.RegisterAutoConfigurator<AreaAutoConfigurator>();
            options.RegisterAutoConfigurator<NetworkIndicatorsAutoConfigurator>();
        });
    }
}
