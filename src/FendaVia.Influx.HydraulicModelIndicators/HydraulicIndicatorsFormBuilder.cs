/*
 * Configures forms for the area storage properties, network indicator task settings, virtual
 * settings and network indicators model, making every field editable and showing the listed
 * properties.
 */
namespace FendaVia.Influx.HydraulicModelIndicators;

using FendaVia.Influx.HydraulicModelIndicators.Entities;
using Lordetro.Em2s.Configuration.Services;

/// <inheritdoc cref="IFormMetadataBuilder" />
public class HydraulicIndicatorsFormBuilder : IFormMetadataBuilder
{
    /// <inheritdoc />
    public void Configure(IFormMetadataService metadata)
    {
        // TotalCapacity is not among the properties passed to Show for the storage properties.
        metadata.ForType<GeographicAreaStorageProperties>(AllFieldsBehavior.Editable)
            .Show(p => p.Model)
            .Show(p => p.BranchesMnemonics);

        metadata.ForType<NetworkIndicatorsTaskSetting>(AllFieldsBehavior.Editable)
            .Show(e => e.InfluxScheduler);

        metadata.ForType<HydraulicModelIndicatorsVirtualSettings>(AllFieldsBehavior.Editable)
            .Show(e => e.UseVirtualStorageTankForHydraulicModelIndicators);

        metadata.ForType<NetworkIndicatorsModel>(AllFieldsBehavior.Editable)
            .Show(e => e.InfluxScheduler)
            .Show(e => e.ForecastHorizon);
    }
}
