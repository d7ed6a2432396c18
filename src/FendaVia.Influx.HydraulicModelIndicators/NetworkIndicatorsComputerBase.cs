/*
 * Holds the shared one-hour aggregation span and the reduction from one time-ordered sample array
 * to two hourly sequences, stored volume and filling percentage. Derived computers build the
 * ComputePeriod and the merged samples and then call ComputeSeriesOnComputePeriod. For every
 * interval, both output lists receive exactly one sample stamped at the interval start, so the two
 * sequences stay aligned.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// Base class for network indicators computers.
    /// </summary>
    public abstract class NetworkIndicatorsComputerBase
    {
        /// <summary>
        /// Fixed at one hour and read-only, so derived classes cannot change it, and each interval
        /// of a ComputePeriod built from it spans one hour.
        /// </summary>
        private readonly TimeSpan aggregationTimeSpan = TimeSpan.FromHours(1);

        /// <summary>
        /// Gets the aggregation TimeSPan.
        /// </summary>
        protected TimeSpan AggregationTimeSpan => this.aggregationTimeSpan;

        /// <summary>
        /// Computes the series on compute period.
        /// </summary>
        /// <param name="computePeriod">The compute period.</param>
        /// <param name="serieSamples">The series samples.</param>
        /// <param name="totalCapacity">The area total capacity.</param>
        /// <returns>the computation result.</returns>
        protected ComputationResult ComputeSeriesOnComputePeriod(
            ComputePeriod computePeriod,
            DataSample<double>[] serieSamples,
            double? totalCapacity)
        {
            // iterator persists across intervals, so each sample is read once; the other three
            // values are reset at the end of every interval.
            var iterator = 0;
            double accumulate = 0;
            var outputStatus = DataSampleStatus.User;
            var setValueFromSample = false;
            var networkStoredVolumeSamples = new List<DataSample<double>>();
            var networkFillingPercentageSamples = new List<DataSample<double>>();

            foreach (var interval in computePeriod.Intervals)
            {
                // Only the interval end is checked, so samples dated before the first interval's
                // start are counted in the first interval. This single pass relies on serieSamples
                // being sorted ascending by Time.
                while (iterator < serieSamples.Length && serieSamples[iterator].Time < interval.EndTime)
                {
                    setValueFromSample = true;
                    // The interval keeps the largest value, not a sum. Because accumulate starts
                    // at 0, values of zero or less never replace it, so an interval whose samples
                    // are all non-positive reports 0. Example: 4, 9 and 7 give 9.
                    if (accumulate < serieSamples[iterator].Value)
                    {
                        accumulate = serieSamples[iterator].Value;

                        // Status is taken only from samples that raise the maximum, and only when
                        // their Priority number is strictly lower; otherwise the interval keeps
                        // User.
                        if (serieSamples[iterator].Status.Priority < outputStatus.Priority)
                        {
                            outputStatus = serieSamples[iterator].Status;
                        }
                    }

                    iterator++;
                }

                if (setValueFromSample)
                {
                    networkStoredVolumeSamples.Add(new DataSample<double>(interval.StartTime, accumulate, outputStatus));
                    // Filling is a fraction of capacity, not multiplied by 100. Example: a maximum
                    // of 9 with a capacity of 30 gives 0.3. A null or non-positive capacity yields
                    // a missing sample instead, avoiding division by zero.
                    if (totalCapacity.HasValue && totalCapacity.Value > 0)
                    {
                        networkFillingPercentageSamples.Add(new DataSample<double>(interval.StartTime, accumulate / totalCapacity.Value, outputStatus));
                    }
                    else
                    {
                        AppendLowStatusMissingDataSample(networkFillingPercentageSamples, interval.StartTime);
                    }
                }
                else
                {
                    // An interval with no samples still produces entries in both lists, so their
                    // counts always equal the interval count.
                    AppendLowStatusMissingDataSample(networkStoredVolumeSamples, interval.StartTime);
                    AppendLowStatusMissingDataSample(networkFillingPercentageSamples, interval.StartTime);
                }

                // The reset keeps one interval's maximum and status from carrying into the next.
                accumulate = 0;
                outputStatus = DataSampleStatus.User;
                setValueFromSample = false;
            }

            return new ComputationResult
            {
                NetworkStoredVolumeSamples = networkStoredVolumeSamples,
                NetworkFillingPercentageSamples = networkFillingPercentageSamples,
            };
        }

        /// <summary>
        /// Builds a missing sample at the given time and re-marks it Estimated before adding it to
        /// the list.
        /// </summary>
        private static void AppendLowStatusMissingDataSample(ICollection<DataSample<double>> sourceDataSampleCollection, DateTime dateTime) =>
            sourceDataSampleCollection.Add(DataSampleHelper.CreateMissing<double>(dateTime).DuplicateWithStatus(DataSampleStatus.Estimated));

        /// <summary>
        /// Represents the computation result.
        /// </summary>
        protected class ComputationResult
        {
            /// <summary>
            /// Gets or sets the network stored volume samples.
            /// </summary>
            public IEnumerable<DataSample<double>> NetworkStoredVolumeSamples { get; set; }

            /// <summary>
            /// Gets or sets the network filling percentage samples.
            /// </summary>
            public IEnumerable<DataSample<double>> NetworkFillingPercentageSamples { get; set; }
        }
    }
}
