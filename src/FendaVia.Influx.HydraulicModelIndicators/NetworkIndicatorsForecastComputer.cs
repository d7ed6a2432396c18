/*
 * Computes forecast network indicators over a query window. For each distinct forecast time found
 * in the query's series between Start and End, it fetches every series' forecast samples for the
 * period from that time to the end of the forecast horizon. It then sums those samples per
 * aggregation step and derives stored volume and filling percentage through the base class. The
 * results for all forecast times are returned ordered by forecast time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.Metadata;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    public class NetworkIndicatorsForecastComputer : NetworkIndicatorsComputerBase
    {
        /// <summary>
        /// Length of time after each forecast time over which samples are fetched and computed.
        /// </summary>
        private readonly TimeSpan forecastHorizon;
        private readonly DataSamplesSumAggregator aggregator;

        public NetworkIndicatorsForecastComputer(TimeSpan forecastHorizon)
        {
            this.forecastHorizon = forecastHorizon;
            // AggregationTimeSpan is read from the base class here, so the aggregator keeps the
            // step value current at construction.
            this.aggregator = new DataSamplesSumAggregator(AggregationTimeSpan);
        }

        public async Task<NetworkIndicatorsComputeForecastResult> ComputeAsync(NetworkIndicatorsComputeQuery query, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(query);

            var forecastSeries = query.Series;

            // Distinct lets a forecast time shared by several series be computed once; the query
            // runs only when the loop enumerates it.
            var forecastTimes = forecastSeries
                .SelectMany(serie => serie.GetAllForecastTimes(query.Start, query.End))
                .Distinct();

            var allForecasts = new List<ForecastComputationResult>();

            // Forecasts are computed one after another, each awaited before the next starts.
            foreach (var forecastTime in forecastTimes)
            {
                allForecasts.Add(
                    await this.ComputeForecastAsync(forecastTime, forecastSeries, query.AreaTotalCapacity, cancellationToken).ConfigureAwait(false));
            }

            // Both sequences are ordered by forecast time, whatever order the times were found in.
            return new NetworkIndicatorsComputeForecastResult(
                query.Area,
                query.VolumeTimeSerieDataType,
                query.ComputeQueryType,
                allForecasts.Select(f => f.StoredVolumeSamples).OrderBy(f => f.Forecast.Time),
                allForecasts.Select(f => f.FillingPercentageSamples).OrderBy(f => f.Forecast.Time));
        }

        private async Task<ForecastComputationResult> ComputeForecastAsync(DateTime forecastTime, IEnumerable<ScalarTimeSeries> series, double? areaTotalCapacity, CancellationToken cancellationToken)
        {
            // The horizon is added before rounding, and the period start is the rounded forecast
            // time rather than the forecast time itself.
            DateTime endTimeQuery = forecastTime.Add(this.forecastHorizon).RoundDateToUpper(this.AggregationTimeSpan);
            DateTime periodStart = forecastTime.RoundDateToUpper(this.AggregationTimeSpan);

            var computePeriod = ComputePeriod.Create(periodStart, endTimeQuery, AggregationTimeSpan);

            var allTimeSeriesSamples = new List<TimeSeriesDataSamples<double>>();

            foreach (var serie in series)
            {
                // Cancellation is checked before each series fetch, because the fetch call itself
                // receives no token.
                cancellationToken.ThrowIfCancellationRequested();

                // Each series is asked for the forecast issued at forecastTime, limited to the
                // rounded period.
                var forecastDataIntervalQuery = new TimeSeriesForecastDataIntervalQuery(forecastTime, new IntervalTimeSeriesQuery(periodStart, endTimeQuery));
                var forecastDataSamples = await serie.GetForecastDataSamplesAsync(forecastDataIntervalQuery).ConfigureAwait(false);

                // A series with no forecast is skipped, so it adds nothing to the sum instead of
                // failing the whole forecast.
                if (forecastDataSamples is not null)
                {
                    var dataSamples = forecastDataSamples.DataSamples.ToArray();

                    allTimeSeriesSamples.Add(
                        new TimeSeriesDataSamples<double>(serie, dataSamples));
                }
            }

            // Samples from all kept series are summed per aggregation step, starting at
            // periodStart.
            var aggregateSamples = await this.aggregator.AggregateSamplesAsync(allTimeSeriesSamples, periodStart, cancellationToken).ConfigureAwait(false);

            var computationResult = this.ComputeSeriesOnComputePeriod(computePeriod, aggregateSamples.ToArray(), areaTotalCapacity);

            // Both lists carry the same forecast time, which ComputeAsync uses to order them.
            return new ForecastComputationResult()
            {
                StoredVolumeSamples = new ForecastDataSamples<double>(new Forecast(forecastTime), computationResult.NetworkStoredVolumeSamples.ToList()),
                FillingPercentageSamples = new ForecastDataSamples<double>(new Forecast(forecastTime), computationResult.NetworkFillingPercentageSamples.ToList()),
            };
        }

        /// <summary>
        /// Pairs the two outputs of one forecast so ComputeAsync can split them into separate
        /// sequences.
        /// </summary>
        private record ForecastComputationResult
        {
            public ForecastDataSamples<double> StoredVolumeSamples { get; set; }

            public ForecastDataSamples<double> FillingPercentageSamples { get; set; }
        }
    }
}
