using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.HydraulicModelIndicators;

/// <summary>
/// Class defining HydraulicModelIndicators specific settings.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/influx/hydraulicindicators/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicIndicatorsResources),
    nameof(HydraulicIndicatorsResources.HydraulicModelIndicatorsVirtualSettings))]
public class HydraulicModelIndicatorsVirtualSettings : InfluxSettingItem
{
    /// <summary>
    /// Gets or sets value that defines if the virtual storage tank is used for area indicators.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicIndicatorsResources),
        nameof(HydraulicIndicatorsResources.UseVirtualStorageTankForHydraulicModelIndicators))]
    public bool UseVirtualStorageTankForHydraulicModelIndicators { get; set; }
}
