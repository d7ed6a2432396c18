/*
 * Carries the output of a network indicator computation for one area: the stored volume samples
 * and the filling percentage samples, tagged with the volume data type and the query type that
 * produced them.
 */
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    public record NetworkIndicatorsComputeResult : INetworkIndicatorsComputeResult
    {
        /// <summary>
        /// The samples are passed as stored volume first, then filling percentage; both sequences
        /// are kept as the references given, so a lazy sequence is evaluated only when read.
        /// </summary>
        public NetworkIndicatorsComputeResult(IArea area, VolumeTimeSerieDataType type, ComputeQueryType computeQueryType, IEnumerable<DataSample<double>> storedVolumeSamples, IEnumerable<DataSample<double>> fillingPercentageSamples)
        {
            this.Area = area;
            this.VolumeTimeSerieDataType = type;
            this.ComputeQueryType = computeQueryType;
            this.FillingPercentageSamples = fillingPercentageSamples;
            this.StoredVolumeSamples = storedVolumeSamples;
        }

        public IArea Area { get; init; }

        /// <summary>
        /// This is the only property with a public setter, so it can change after construction
        /// while the others are fixed once initialised.
        /// </summary>
        public VolumeTimeSerieDataType VolumeTimeSerieDataType { get; set; }

        public IEnumerable<DataSample<double>> StoredVolumeSamples { get; init; }

        public IEnumerable<DataSample<double>> FillingPercentageSamples { get; init; }

        public ComputeQueryType ComputeQueryType { get; init; }
    }
}
