/*
 * Holds one area together with its volume time series, that series' volume data type and the
 * network element type, as one record that is visible only inside its assembly.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Metadata;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    internal record NetworkComputationDependency
    {
        /// <summary>
        /// Each argument is stored directly in its property with no null or consistency checks.
        /// </summary>
        public NetworkComputationDependency(IArea area, ScalarTimeSeries volumeSeries, VolumeTimeSerieDataType volumeTimeSerieDataType, NetworkElementType networkElementType)
        {
            this.Area = area;
            this.VolumeSeries = volumeSeries;
            this.VolumeTimeSerieDataType = volumeTimeSerieDataType;
            this.NetworkElementType = networkElementType;
        }

        /// <summary>
        /// Properties are init-only, so they can still be replaced in an object initializer or a
        /// with-expression but not afterwards.
        /// </summary>
        public IArea Area { get; init; }

        public ScalarTimeSeries VolumeSeries { get; init; }

        public VolumeTimeSerieDataType VolumeTimeSerieDataType { get; init; }

        public NetworkElementType NetworkElementType { get; init; }
    }
}
