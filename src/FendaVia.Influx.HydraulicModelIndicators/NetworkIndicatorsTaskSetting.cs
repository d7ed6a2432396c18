/*
 * A serializable settings entity whose only value is the scheduler configuration of the network
 * indicators task.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulicindicators/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.NetworkIndicatorsTaskSetting))]
    [Obsolete("This class is not used anymore, but it should not be removed until all clients have migrated to version 3.4.")]
    public class NetworkIndicatorsTaskSetting : InfluxSettingsEntity
    {
        /// <summary>
        /// DataContract deserialization does not run constructors, so this enabled one-hour default
        /// applies only to instances created in code.
        /// </summary>
        public NetworkIndicatorsTaskSetting()
        {
            InfluxScheduler = new InfluxSchedulerConfiguration
            {
                Enable = true,
                Period = new PeriodSpan(1, PeriodSpanUnit.Hour)
            };
        }

        /// <summary>
        /// Serialized as a data member and persisted with the configuration. It is required, and
        /// its display name comes from the resources class.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicIndicatorsResources),
            nameof(HydraulicIndicatorsResources.InfluxScheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }
    }
}
