/*
 * Reads the virtual storage tank flag for an entity through the default settings hierarchy,
 * falling back to false.
 */
namespace FendaVia.Influx.HydraulicModelIndicators;

internal static class InfluxSettingsExtension
{
    internal static bool UseVirtualStorageTankForAreaIndicatorsInSettings(
        this IInfluxSettingsService influxSettingsService,
        InfluxEntity instance)
    {
        var useVirtualStorageTank = influxSettingsService.GetSettingUsingDefaultHierarchy<
            HydraulicModelIndicatorsVirtualSettings>(instance)?.
              UseVirtualStorageTankForHydraulicModelIndicators;

        // Yields false when no setting resolves for the entity.
        return useVirtualStorageTank ?? false;
    }
}
