/*
 * Checks that the host keeps every registration the module makes, in order, and that a host never
 * auto-configured refuses the configuration.
 */
namespace FendaVia.Influx.HydraulicModelIndicators.Tests;

using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.HydraulicModelIndicators.Entities;
using Lordetro.Em2s.Application.Configurator;

public class ModuleLifeTests
{
    [Fact]
    public void HostStepsKeepAndUseWhatTheModuleRegisters()
    {
        // Start runs Initialize, AutoConfigure and ApplyConfiguration, so both the registrations
        // and their effects, the attached storage properties and the model singleton, can be
        // checked.
        var host = Network.Start();
        var registered = host.Registrations;

        Assert.Equal(new[] { typeof(GeographicAreaStorageProperties), typeof(NetworkIndicatorsTaskSetting), typeof(NetworkIndicatorsModel) }, registered.Objects);
        Assert.Equal(new[] { (typeof(IGeographicArea), typeof(GeographicAreaStorageProperties)) }, registered.AttachedProperties);
        Assert.Equal(new[] { ("Hydraulic model indicators settings", typeof(HydraulicModelIndicatorsVirtualSettings)) }, registered.GlobalSettings);
        Assert.Equal(
            new[] { new AttachedSettingRegistration("Hydraulic model indicators settings", typeof(CollectionSystemBase), typeof(HydraulicModelIndicatorsVirtualSettings)) },
            registered.AttachedSettings);
        Assert.Equal(new[] { typeof(HydraulicIndicatorsFormBuilder) }, registered.FormMetadataBuilders);
        Assert.Equal(new[] { typeof(HydraulicModelIndicatorsTreeBuilder) }, registered.TreeBuilders);
        // The area auto-configurator is registered before the network one.
        Assert.Equal(new[] { typeof(AreaAutoConfigurator), typeof(NetworkIndicatorsAutoConfigurator) }, registered.AutoConfigurators);
        // Indicator keys are compared in registration order.
        Assert.Equal(
            new[] { "MaximumInlineStoredVolume", "InstantMaximumInlineStoredVolume", "InstantNetworkStoredVolumeVariation" },
            host.Indicators.Indicators.Keys);
        Assert.NotNull(Network.Area(host, "North").GetAttachedProperty<GeographicAreaStorageProperties>());
        Assert.NotNull(host.Store.GetSingleton<NetworkIndicatorsModel>());
    }

    [Fact]
    public void StartedWithoutNetworkIndicatorsModelThrows()
    {
        // Skipping AutoConfigure means the NetworkIndicatorsModel is never created, and
        // ApplyConfiguration then throws.
        var (host, module, _) = Network.Load();
        host.Initialize(module);

        Assert.Throws<InvalidConfigurationVersionException>(() => host.ApplyConfiguration(module));
    }
}
