/*
 * Computes hourly network indicators for one query. ComputeAsync rounds the query window to the
 * base class's one-hour aggregation span and caps its end at the caller's current time. It then
 * reads samples from each series in turn, merges them with the sum aggregator and lets
 * ComputeSeriesOnComputePeriod reduce them to one stored-volume and one filling-percentage sample
 * per interval. Those two sample sequences are wrapped, together with the query's area and types,
 * into the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// Network reference indicators computer.
    /// </summary>
    public class NetworkIndicatorsComputer : NetworkIndicatorsComputerBase
    {
        /// <summary>
        /// A single aggregator is created per computer and reused by every ComputeAsync call on
        /// that instance.
        /// </summary>
        private readonly DataSamplesSumAggregator aggregator;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkIndicatorsComputer"/> class.
        /// </summary>
        public NetworkIndicatorsComputer()
            : base()
        {
            this.aggregator = new DataSamplesSumAggregator();
        }

        /// <summary>
        /// Computes the query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="currentTime">The current time to compute future samples.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the computation result.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="query"/> is <see langword="null" />.</exception>
        public async Task<NetworkIndicatorsComputeResult> ComputeAsync(
            NetworkIndicatorsComputeQuery query,
            DateTime currentTime,
            CancellationToken cancellationToken = default)
        {
            _ = ValidationHelper.IsNotNull(query);

            // Both ends are rounded with the same one-hour AggregationTimeSpan that ComputePeriod
            // uses, so the intervals line up on hour boundaries.
            var startTime = query.Start.RoundDate(this.AggregationTimeSpan);
            // Min caps the window at currentTime so no interval is built past now. For example, if
            // the rounded-up end is 15:00 and currentTime is 13:30, endTime becomes 13:30, which
            // is not re-rounded afterwards.
            var endTime = query.End.RoundDateToUpper(this.AggregationTimeSpan).Min(currentTime);
            var computePeriod = ComputePeriod.Create(startTime, endTime, this.AggregationTimeSpan);
            var allTimeSeriesSamples = new List<TimeSeriesDataSamples<double>>();

            // Series are read one at a time. Cancellation is checked before each read and also
            // passed into it, so a cancelled token stops the loop with an
            // OperationCanceledException.
            foreach (var serie in query.Series)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var serieSamples = await serie.GetDataSamplesWithPreviousValidAsync(startTime, endTime, cancellationToken).ConfigureAwait(false);
                allTimeSeriesSamples.Add(new TimeSeriesDataSamples<double>(serie, serieSamples));
            }

            // The per-series samples are merged into one sequence starting at startTime.
            // ComputeSeriesOnComputePeriod walks that sequence once, in order, so it must come
            // back sorted by time.
            var aggSeriesSamples = await this.aggregator.AggregateSamplesAsync(allTimeSeriesSamples, startTime, cancellationToken).ConfigureAwait(false);
            var result = this.ComputeSeriesOnComputePeriod(computePeriod, aggSeriesSamples.ToArray(), query.AreaTotalCapacity);

            // Only the area and the two types are taken from the query. Start, end and capacity
            // shape the samples but are not part of the result.
            return new NetworkIndicatorsComputeResult(
                query.Area,
                query.VolumeTimeSerieDataType,
                query.ComputeQueryType,
                result.NetworkStoredVolumeSamples,
                result.NetworkFillingPercentageSamples);
        }
    }
}
