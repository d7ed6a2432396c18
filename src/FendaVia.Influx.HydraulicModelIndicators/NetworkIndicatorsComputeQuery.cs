using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// NetworkIndicatorsComputeQuery.
    /// </summary>
    public record NetworkIndicatorsComputeQuery
    {
        /// <summary>
        /// NetworkIndicatorsComputeQuery.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="series">The series.</param>
        /// <param name="volumeTimeSerieDataType">The type of the network or storage tank volume time series.</param>
        /// <param name="computeQueryType">The compute query type.</param>
        /// <param name="areaTotalCapacity">The area capacity in liters or cubic meters.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public NetworkIndicatorsComputeQuery(
            IArea area,
            List<ScalarTimeSeries> series,
            VolumeTimeSerieDataType volumeTimeSerieDataType,
            ComputeQueryType computeQueryType,
            double? areaTotalCapacity,
            System.DateTime start,
            System.DateTime end)
        {
            // Arguments are not checked. The Series list is stored as given, so later changes by
            // the caller show through.
            this.Area = area;
            this.Series = series;
            this.VolumeTimeSerieDataType = volumeTimeSerieDataType;
            this.Start = start;
            this.End = end;
            this.AreaTotalCapacity = areaTotalCapacity;
            this.ComputeQueryType = computeQueryType;
        }

        /// <summary>
        /// The chosen computation area.
        /// </summary>
        internal IArea Area { get; init; }

        /// <summary>
        /// The start of the computation time interval.
        /// </summary>
        internal System.DateTime Start { get; init; }

        /// <summary>
        /// The end of the computation time interval.
        /// </summary>
        internal System.DateTime End { get; init; }

        /// <summary>
        /// The type of the network or storage tank volume time series.
        /// </summary>
        internal VolumeTimeSerieDataType VolumeTimeSerieDataType { get; init; }

        /// <summary>
        /// The list of data series to compute.
        /// </summary>
        internal List<ScalarTimeSeries> Series { get; init; }

        /// <summary>
        /// The area capacity in liters or cubic meters.
        /// </summary>
        internal double? AreaTotalCapacity { get; init; }

        /// <summary>
        /// The compute query type.
        /// </summary>
        internal ComputeQueryType ComputeQueryType { get; init; }
    }
}
