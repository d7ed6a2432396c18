/*
 * Computes three volume indicators for a geographic area and registers them with an indicator
 * manager. The volume series come from model branches whose mnemonics are listed in the area's
 * attached storage properties. For the variation indicator, they also come from storage tanks
 * below the area in the default hierarchy. The two maximum indicators hand the series to the
 * scalar or instant computer resolved from the service provider, while the variation indicator
 * sums the start and end samples itself. Each compute method returns an empty result when no
 * series is found.
 */
namespace FendaVia.Influx.HydraulicModelIndicators
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Hierarchies;
    using FendaVia.Influx.Indicators;
    using FendaVia.Influx.Model.Hydraulic;

    /// <summary>
    /// GeographicArea hydraulic indicators.
    /// </summary>
    public class GeographicAreaIndicators : IIndicatorFactory
    {
        /// <summary>
        /// <see cref="Indicator"/> key for Maximum Inline Stored Volume.
        /// </summary>
        public static readonly string MaximumInlineStoredVolumeKey = "MaximumInlineStoredVolume";

        /// <summary>
        /// <see cref="InstantIndicator"/> key for Instant Maximum Inline Stored Volume.
        /// </summary>
        public static readonly string InstantMaximumInlineStoredVolumeKey = "InstantMaximumInlineStoredVolume";

        /// <summary>
        /// <see cref="InstantIndicator"/> key for Instant Network Stored Volume Variation.
        /// </summary>
        public static readonly string InstantNetworkStoredVolumeVariationKey =
            "InstantNetworkStoredVolumeVariation";

        /// <summary>
        /// Compute the Maximum Inline Stored Volume.
        /// </summary>
        /// <param name="instance">The geographic area instance.</param>
        /// <param name="context">The indicator compute context.</param>
        /// <returns>The computed time series.</returns>
        public static Task<IEnumerable<DataSample<double>>> ComputeMaximumInlineStoredVolume(
            IArea instance,
            IIndicatorComputeContext context)
        {
            instance.IsNotNull();
            context.IsNotNull();

            // Empty when the area has no storage properties, lists no mnemonics, or none of the
            // listed mnemonics match a branch in the entity store.
            var volumeTimeSeries = GetBranchesVolumeTimeSeries(instance, context);

            // Returning early means the scalar computer is never called with zero series; the
            // caller gets an empty sequence rather than a sample.
            if (volumeTimeSeries.Length == 0)
            {
                return Task.FromResult(Enumerable.Empty<DataSample<double>>());
            }

            // The series are registered with Sum as the samples computer, Maximum as the series
            // computer and a positivity requirement; how these are applied is decided by
            // IScalarIndicatorComputer.
            var scalarComputeContext = ScalarIndicatorContextBuilder.Create(context)
                .RegisterTimeSeries(volumeTimeSeries)
                .ShouldBePositive()
                .UseSamplesComputer(AggregationFunction.Sum)
                .UseSeriesComputer(AggregationFunction.Maximum)
                .BuildIndicatorContext();

            return context.ServiceProvider.GetService<IScalarIndicatorComputer>().ComputeAsync(scalarComputeContext);
        }

        /// <summary>
        /// Compute the Instant Maximum Inline Stored Volume.
        /// </summary>
        /// <param name="instance">The geographic area instance.</param>
        /// <param name="context">The indicator compute context.</param>
        /// <returns>The computed time series.</returns>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeInstantMaximumInlineStoredVolume(
            IArea instance,
            IIndicatorComputeContext context)
        {
            instance.IsNotNull();
            context.IsNotNull();

            var volumeTimeSeries = GetBranchesVolumeTimeSeries(instance, context);

            if (volumeTimeSeries.Length == 0)
            {
                return Enumerable.Empty<DoubleNamedValue>();
            }

            // Differs from the scalar configuration only by the added Maximum results computer;
            // the awaited result is a single sample that is passed to DoubleNamedValue.Create
            // below.
            var instantComputeContext = InstantIndicatorContextBuilder.Create(context)
                .RegisterTimeSeries(volumeTimeSeries)
                .ShouldBePositive()
                .UseSamplesComputer(AggregationFunction.Sum)
                .UseSeriesComputer(AggregationFunction.Maximum)
                .UseResultsComputer(AggregationFunction.Maximum)
                .BuildIndicatorContext();

            var valueSample = await context.ServiceProvider.GetService<IInstantIndicatorComputer>().ComputeAsync(instantComputeContext);

            // Wraps the sample with the resource text as its name and Volume as its quantity,
            // returned as a one-element sequence.
            return DoubleNamedValue.Create(
                HydraulicIndicatorsResources.InstantMaximumInlineStoredVolume,
                valueSample,
                StandardQuantities.Volume).AsEnumerable();
        }

        /// <summary>
        /// Compute the Instant Network Stored Volume Variation.
        /// </summary>
        /// <param name="instance">The geographic area instance.</param>
        /// <param name="context">The indicator compute context.</param>
        /// <returns>The computed instant sample.</returns>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeInstantNetworkStoredVolumeVariation(
            IArea instance,
            IIndicatorComputeContext context)
        {
            instance.IsNotNull();
            context.IsNotNull();

            // Unlike the maximum indicators, this also includes storage tank volumes, so an area
            // with tanks but no branches still yields a result.
            var volumeTimeSeries = GetBranchesAndStorageTanksVolumeTimeSeries(instance, context);

            if (volumeTimeSeries.Length == 0)
            {
                return Enumerable.Empty<DoubleNamedValue>();
            }

            // Missing samples are skipped, so they count as zero in their sum rather than making
            // the whole result missing.
            var startSumValue = 0d;
            var endSumValue = 0d;

            foreach (var ts in volumeTimeSeries)
            {
                var startValueSample = await ts
                    .GetValidDataSampleAsync(context.StartTime, context.SnapshotTime)
                    .ConfigureAwait(false);

                if (startValueSample.IsNotMissing())
                {
                    startSumValue += startValueSample.Value;
                }

                var endValueSample = await ts
                    .GetValidDataSampleAsync(context.EndTime, context.SnapshotTime)
                    .ConfigureAwait(false);

                if (endValueSample.IsNotMissing())
                {
                    endSumValue += endValueSample.Value;
                }
            }

            // The result is the end total minus the start total, stamped at EndTime. For example,
            // series A at 100 then 120 and series B at 50 then missing give 120 - 150 = -30, so
            // the value can be negative even when no series decreased.
            return DoubleNamedValue.Create(
                HydraulicIndicatorsResources.InstantNetworkStoredVolumeVariation,
                DataSample.Create(context.EndTime, endSumValue - startSumValue),
                StandardQuantities.Volume).AsEnumerable();
        }

        /// <inheritdoc />
        public void Build(IIndicatorManager indicatorManager, IServiceProvider serviceProvider)
        {
            indicatorManager.IsNotNull();
            serviceProvider.IsNotNull();

            // Registers the three indicators for IGeographicArea under the public keys above. The
            // scalar one passes a lambda for its label, while the two instant ones receive the
            // resource text as read when Build runs.
            indicatorManager.Register(ScalarIndicator.Create<IGeographicArea>(
                MaximumInlineStoredVolumeKey,
                LocalizableString.FromResource(() => HydraulicIndicatorsResources.MaximumInlineStoredVolume),
                StandardQuantities.Volume,
                ComputeMaximumInlineStoredVolume));

            indicatorManager.Register(InstantIndicator.Create<IGeographicArea>(
                InstantMaximumInlineStoredVolumeKey,
                LocalizableString.FromString(HydraulicIndicatorsResources.InstantMaximumInlineStoredVolume),
                StandardQuantities.Volume,
                ComputeInstantMaximumInlineStoredVolume));

            indicatorManager.Register(InstantIndicator.Create<IGeographicArea>(
                InstantNetworkStoredVolumeVariationKey,
                LocalizableString.FromString(HydraulicIndicatorsResources.InstantNetworkStoredVolumeVariation),
                StandardQuantities.Volume,
                ComputeInstantNetworkStoredVolumeVariation));
        }

        /// <summary>
        /// Branches are matched by mnemonic against every ModelBranch in the entity store. Listed
        /// mnemonics with no branch are dropped, and several branches sharing a listed mnemonic are
        /// all included.
        /// </summary>
        private static IReadOnlyList<ModelBranch> GetModelBranchesFromArea(IArea instance, IIndicatorComputeContext context)
        {
            var storageProperties = instance.GetAttachedProperty<GeographicAreaStorageProperties>();
            // No attached properties or an empty mnemonic list short-circuits to an empty list
            // without scanning the store.
            if (storageProperties == null || !storageProperties.BranchesMnemonics.Any())
            {
                return new List<ModelBranch>();
            }

            return context.EntityStore.GetEntities<ModelBranch>()
                .Where(branch => storageProperties.BranchesMnemonics.Contains(branch.Mnemonic)).ToList();
        }

        private static IReadOnlyList<StorageTank> GetStorageTanks(IArea instance, IIndicatorComputeContext context)
        {
            // Tanks are taken from all descendants of the area in the default hierarchy,
            // independent of the branch mnemonics.
            return context.HierarchyService.GetDescendantsUsingDefaultHierarchy<StorageTank>(instance.Id);
        }

        private static ScalarTimeSeries[] GetBranchesVolumeTimeSeries(IArea instance, IIndicatorComputeContext context)
        {
            return GetModelBranchesFromArea(instance, context)
                .Select(branch => branch.VolumeTimeSeries).ToArray();
        }

        private static ScalarTimeSeries[] GetBranchesAndStorageTanksVolumeTimeSeries(IArea instance, IIndicatorComputeContext context)
        {
            // Resolved lazily below, once at most and only if some tank lacks its own
            // VolumeTimeSeries.
            IInfluxSettingsService influxSettingsService = null;
            var storageTanks = GetStorageTanks(instance, context);

            var volumeTs = GetModelBranchesFromArea(instance, context)
                .Select(branch => branch.VolumeTimeSeries).ToList();
            foreach (var storageTank in storageTanks)
            {
                // A tank's own volume series takes precedence; its model series is not considered
                // when this one exists.
                if (storageTank.VolumeTimeSeries != null)
                {
                    volumeTs.Add(storageTank.VolumeTimeSeries);
                    continue;
                }

                influxSettingsService ??= context.ServiceProvider.GetService<IInfluxSettingsService>();
                // The model series is used only when the area is an InfluxEntity and the settings
                // service enables virtual storage tanks for it; otherwise the tank contributes no
                // series.
                if (storageTank.ModelVolumeTimeSeries != null && instance is InfluxEntity influxEntity &&
                    influxSettingsService.UseVirtualStorageTankForAreaIndicatorsInSettings(
                        influxEntity))
                {
                    volumeTs.Add(storageTank.ModelVolumeTimeSeries);
                }
            }

            return volumeTs.ToArray();
        }
    }
}
