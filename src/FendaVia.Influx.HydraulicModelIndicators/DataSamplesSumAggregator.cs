using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// Sums several series into one.
    /// </summary>
    internal class DataSamplesSumAggregator
    {
        private readonly TimeSpan? step;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSamplesSumAggregator"/> class that sums at the start
        /// and at every later sample time of any series.
        /// </summary>
        public DataSamplesSumAggregator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSamplesSumAggregator"/> class that sums at the start
        /// and at every step after it, up to the last sample time.
        /// </summary>
        /// <param name="step">The step between two sums.</param>
        public DataSamplesSumAggregator(TimeSpan step)
        {
            this.step = step;
        }

        /// <summary>
        /// Sums the series: at each time, the sum over the series of each one's latest non-missing sample at or
        /// before that time, with the weakest status of those samples; no sample where no series has a value yet.
        /// </summary>
        /// <param name="seriesSamples">The samples of each series.</param>
        /// <param name="start">The first time.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The summed samples.</returns>
        public Task<IEnumerable<DataSample<double>>> AggregateSamplesAsync(
            IEnumerable<TimeSeriesDataSamples<double>> seriesSamples,
            DateTime start,
            CancellationToken cancellationToken = default)
        {
            // Missing samples are dropped and each series is sorted by time, so the LastOrDefault
            // below finds the latest sample at or before a time.
            var series = seriesSamples
                .Select(samples => samples.DataSamples.Where(sample => sample.IsNotMissing()).OrderBy(sample => sample.Time).ToArray())
                .ToArray();
            // Start is always the first time, so only later sample times are collected here.
            var laterTimes = series.SelectMany(samples => samples).Select(sample => sample.Time).Where(time => time > start).ToList();
            var times = new List<DateTime> { start };

            if (this.step.HasValue)
            {
                // With no sample after start, last is start and the loop adds nothing. Example:
                // start 00:00, step 1h, last sample 02:30 gives times 00:00, 01:00 and 02:00. The
                // time 02:30 itself is not a sum time.
                var last = laterTimes.DefaultIfEmpty(start).Max();
                for (var time = start + this.step.Value; time <= last; time += this.step.Value)
                {
                    times.Add(time);
                }
            }
            else
            {
                // Distinct keeps one sum when several series have a sample at the same time.
                times.AddRange(laterTimes.Distinct().Order());
            }

            var sums = new List<DataSample<double>>();
            foreach (var time in times)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A series with no sample at or before the time is left out of the sum, not
                // counted as zero. Example: A has 10 from 00:00 and B has 5 from 01:00, which
                // gives 10 at 00:00 and 15 at 01:00.
                var latest = series.Select(samples => samples.LastOrDefault(sample => sample.Time <= time))
                    .Where(sample => sample != null)
                    .ToArray();

                // No sample is written before the first time any series has a value, so the result
                // can start after start.
                if (latest.Length > 0)
                {
                    sums.Add(new DataSample<double>(
                        time,
                        latest.Sum(sample => sample.Value),
                        latest.Select(sample => sample.Status).MinBy(status => status.Priority)));
                }
            }

            return Task.FromResult<IEnumerable<DataSample<double>>>(sums);
        }
    }
}
