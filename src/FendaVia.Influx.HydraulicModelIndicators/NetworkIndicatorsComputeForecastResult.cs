using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// Computations of network indicators.
    /// </summary>
    public record NetworkIndicatorsComputeForecastResult : INetworkIndicatorsComputeResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkIndicatorsComputeForecastResult"/> record.
        /// </summary>
        /// <param name="area">Computation area.</param>
        /// <param name="volumeTimeSerieDataType">The type of volume of network or storage tank </param>
        /// <param name="computeQueryType">Computation mode.</param>
        /// <param name="storedVolumeSamples">Computed data samples for the property <see cref="NetworkIndicatorsComputeForecastResult.StoredVolumeSamples"/>.</param>
        /// <param name="fillingPercentageSamples">Computed data samples for the property <see cref="NetworkIndicatorsComputeForecastResult.FillingPercentageSamples"/>.</param>
        public NetworkIndicatorsComputeForecastResult(
            IArea area,
            VolumeTimeSerieDataType volumeTimeSerieDataType,
            ComputeQueryType computeQueryType,
            IEnumerable<ForecastDataSamples<double>> storedVolumeSamples,
            IEnumerable<ForecastDataSamples<double>> fillingPercentageSamples)
        {
            // No argument is checked here, so a null area or null sample sequence is stored as is
            // and fails only when read.
            this.Area = area;
            this.VolumeTimeSerieDataType = volumeTimeSerieDataType;
            // The compute mode is passed through unchanged for consumers of
            // INetworkIndicatorsComputeResult.
            this.ComputeQueryType = computeQueryType;
            // The sample sequences are kept by reference, not copied. A lazy sequence is
            // re-enumerated on every read of these properties.
            this.StoredVolumeSamples = storedVolumeSamples;
            this.FillingPercentageSamples = fillingPercentageSamples;
        }

        /// <summary>
        /// The chosen computation area.
        /// </summary>
        public IArea Area { get; init; }

        /// <summary>
        /// The type of volume of network or storage tank.
        /// </summary>
        public VolumeTimeSerieDataType VolumeTimeSerieDataType { get; init; }

        /// <inheritdoc />
        public IEnumerable<ForecastDataSamples<double>> StoredVolumeSamples { get; init; }

        /// <inheritdoc />
        public IEnumerable<ForecastDataSamples<double>> FillingPercentageSamples { get; init; }

        /// <inheritdoc />
        public ComputeQueryType ComputeQueryType { get; init; }
    }
}
