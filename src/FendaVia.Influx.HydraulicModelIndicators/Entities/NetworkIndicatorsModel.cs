/*
 * Computes network indicators for each collection-system area from the volume series of its
 * storage tanks and model branches. GetDependencies rebuilds the shared state: the target areas,
 * each area's total capacity, and a list of dependencies that pairs a volume series with an
 * observed or forecast type. RegisterTrackerDependencies hands that list to the tracker. Execute
 * later turns the tracker's pending changes into compute queries, routes each query to the
 * observed or forecast computer, and saves the results through a dispatcher. GetDependencies must
 * run before Execute or GetOutputTimeSeries, because both read the state it fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.HydraulicModelIndicators;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Model.Hydraulic;

namespace FendaVia.Influx.HydraulicModelIndicators.Entities
{
	using Model = FendaVia.Influx.Execution.Model;

	/// <summary>
	/// Network indicator model
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulicindicators/1.0.0")]
	[LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.NetworkIndicatorsModel))]
	public class NetworkIndicatorsModel : Model, IScheduledTask
	{
		/// <summary>
		/// Filled by GetDependencies and read by GetOutputTimeSeries; it stays empty until
		/// dependencies have been gathered.
		/// </summary>
		private readonly List<IArea> targetAreas = new List<IArea>();
		private readonly NetworkIndicatorsResultSaver resultSaver = new NetworkIndicatorsResultSaver();
		private readonly NetworkIndicatorsComputer observedComputer = new NetworkIndicatorsComputer();
		/// <summary>
		/// Holds the capacity split per area. The query builder receives it.
		/// </summary>
		private readonly Dictionary<IArea, TotalCapacityInfo> totalCapacityByArea = new Dictionary<IArea, TotalCapacityInfo>();

		/// <summary>
		/// Not readonly because GetDependencies replaces it with a de-duplicated copy.
		/// </summary>
		private List<NetworkComputationDependency> computationDependencies = new List<NetworkComputationDependency>();
		/// <summary>
		/// Stays null until ComputeSeriesAsync builds it, so forecast queries can only be computed
		/// inside a run.
		/// </summary>
		private NetworkIndicatorsForecastComputer forecastComputer;

		/// <summary>
		/// Constructor
		/// </summary>
		public NetworkIndicatorsModel()
		{
			// This fixed Id is the key for both dependency registration and GetChanges, so
			// changing it would orphan existing tracker registrations.
			Id = Guid.Parse("DA8807FD-ACA4-4A93-A26F-54E095A5151D");
		}

		/// <summary>
		/// The forecast time horizon
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.ForecastHorizon))]
		[PositiveValue(false)]
		public TimeSpan ForecastHorizon { get; set; }

		/// <summary>
		/// Scheduler
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.Scheduler))]
		[Required]
		public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

		/// <inheritdoc cref="IExecutable.GetOutputTimeSeries" />
		[ExcludeFromCodeCoverage]
		public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
		{
			var outputTimeSeries = new List<ITimeSeriesBase>();

			// Gives six series per area in a fixed order. With no target areas the list is empty.
			foreach (var area in targetAreas)
			{
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.NetworkStoredVolumeTag));
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.StorageTankStoredVolumeTag));
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.BranchStoredVolumeTag));
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.NetworkFillingPercentageTag));
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.StorageTankFillingPercentageTag));
				outputTimeSeries.Add(area.GetAttachedScalarTimeSeries(AreaAutoConfigurator.BranchFillingPercentageTag));
			}

			return outputTimeSeries;
		}

		/// <inheritdoc cref="IScheduledTask.RegisterTrackerDependencies" />
		[ExcludeFromCodeCoverage]
		public void RegisterTrackerDependencies(ITimeSeriesTrackerManager tracker, IEntityStore entityStore)
		{
			tracker.RegisterDependencies(Id, GetDependencies(entityStore), true);
		}

		/// <inheritdoc cref="IExecutable.Execute" />
		public void Execute(IInfluxTaskExecutionContext context)
		{
			// The helper wraps ExecuteTask; the discarded lambda argument is not used.
			TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(this, context, _ => ExecuteTask(context));
		}

		internal void ExecuteTask(IInfluxTaskExecutionContext context)
		{
			if (context.CancellationToken.IsCancellationRequested)
			{
				// Returns before the change set is read, so nothing is committed on this run.
				return;
			}

			var tracker = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();
			// Null when the tracker has no changes for this model.
			var changeSet = GetRecomputeSeriesTrackerChangeSet(tracker);

			if (changeSet != null)
			{
				AsyncHelper.RunSynchronously(() => ComputeSeriesAsync(changeSet, context));
				// The commit runs only after every query has been computed and saved. If
				// ComputeSeriesAsync throws, the changes are left uncommitted.
				tracker.CommitChangeSet(changeSet);
			}
		}

		internal IEnumerable<ScalarTimeSeries> GetDependencies(IEntityStore entityStore)
		{
			var influxSettingsService = entityStore.GetService<IInfluxSettingsService>();
			var hierarchyService = entityStore.GetService<IHierarchyService>();

			// Clearing all three collections makes each registration replace the previous state
			// instead of adding to it.
			targetAreas.Clear();
			totalCapacityByArea.Clear();
			computationDependencies.Clear();

			// Only CollectionSystemBase entities become target areas.
			targetAreas.AddRange(entityStore.Entities.OfType<CollectionSystemBase>());

			foreach (var area in targetAreas)
			{
				var storageTanks = hierarchyService.GetDescendantsUsingDefaultHierarchyAndRightsFilter<StorageTank>(area.Id);
				var branches = GetBranches(area, entityStore);
				var totalCapacity = CalculateAreaTotalCapacity(storageTanks, branches);

				// If an area appears twice, the capacity found first is kept and Add is never
				// called for the duplicate key.
				if (!totalCapacityByArea.ContainsKey(area))
				{
					totalCapacityByArea.Add(area, totalCapacity);
				}

				computationDependencies.AddRange(GetDependenciesFromStorageTanks(storageTanks, area, influxSettingsService));
				computationDependencies.AddRange(GetDependenciesFromBranches(branches, area));
			}

			// Drops repeated dependencies according to the type's equality before the list is
			// stored for query building.
			computationDependencies = computationDependencies.Distinct().ToList();
			// Each volume series is returned once. A branch contributes both an observed and a
			// forecast dependency on the same series, so without this Distinct that series would
			// be registered twice.
			return computationDependencies.Select(dependency => dependency.VolumeSeries).Distinct();
		}

		private TotalCapacityInfo CalculateAreaTotalCapacity(IEnumerable<StorageTank> storageTanks, IEnumerable<ModelBranch> branches)
		{
			// Worked example: tanks with 100 and 50 and one branch with 30 give 150, 30 and 180.
			// Empty inputs sum to 0.
			var sumOfStorageTanksCapacity = storageTanks.Select(x => x.MaximumVolume).Sum();
			var sumOfBranchesCapacity = branches.Select(x => x.MaximumStorageVolume).Sum();
			var totalCapacity = sumOfStorageTanksCapacity + sumOfBranchesCapacity;

			return new TotalCapacityInfo(sumOfStorageTanksCapacity, sumOfBranchesCapacity, totalCapacity);
		}

		private async Task ComputeSeriesAsync(TimeSeriesTrackerChangeSet changeSet, IInfluxTaskExecutionContext context)
		{
			// Materialised into an array so that Length can drive the progress percentage.
			var computeQueries = (await GetComputeQueriesFromTrackerChangesAsync(
				changeSet,
				context.ServiceProvider.GetService<ITimeService>(),
				context.CancellationToken
			)).ToArray();

			// Rebuilt on every run so that the current ForecastHorizon is used.
			forecastComputer = new NetworkIndicatorsForecastComputer(ForecastHorizon);
			context.CancellationToken.ThrowIfCancellationRequested();

			// The dispatcher is disposed when the method ends, after all results have been saved.
			using var dispatcher = context.ComputeDispatcherFactory.Create(Name, false);
			for (var queryIndex = 0; queryIndex < computeQueries.Length; queryIndex++)
			{
				var query = computeQueries[queryIndex];
				var result = await ComputeAsync(query, context.CurrentTime, context.CancellationToken).ConfigureAwait(false);

				await resultSaver.SaveResultAsync(result, dispatcher, context.CancellationToken).ConfigureAwait(false);
				// Worked example: with 4 queries the progress reported is 25, 50, 75 and 100. With
				// zero queries the loop never runs, so there is no division.
				context.Progress.ReportProgress((queryIndex + 1) * 100.0 / computeQueries.Length);
			}
		}

		private async Task<IEnumerable<NetworkIndicatorsComputeQuery>> GetComputeQueriesFromTrackerChangesAsync(
			TimeSeriesTrackerChangeSet changeSet,
			ITimeService timeService,
			CancellationToken cancellationToken
		)
		{
			// The queries cover the extended interval from the change set, not only the changed
			// points.
			var impactedInterval = await changeSet.GetExtendedComputeIntervalTimeAsync(timeService, cancellationToken)
												  .ConfigureAwait(false);
			var impactedSeries = changeSet.Changes.SelectNonNull(change => change.TimeSeries).Distinct();
			// Keeps the dependencies whose volume series changed. The builder also receives the
			// full list and the capacities.
			var impactedDependencies = computationDependencies.Where(
				dependency => impactedSeries.Contains(dependency.VolumeSeries)
			).ToList();

			return NetworkIndicatorsComputeQueryBuilder.GetComputeQueries(impactedDependencies, computationDependencies,
				impactedInterval, totalCapacityByArea);
		}

		private async Task<NetworkIndicatorsComputeResult> CleanThenComputeAsync(NetworkIndicatorsComputeQuery query,
			DateTime currentTime, CancellationToken cancellationToken)
		{
			// Observed output series are cleaned before recomputing, so values from an earlier
			// computation are not left alongside the new ones.
			await resultSaver.CleanObservedAttachedTimeSeriesAsync(query, cancellationToken).ConfigureAwait(false);
			return await observedComputer.ComputeAsync(query, currentTime, cancellationToken).ConfigureAwait(false);
		}

		private async Task<INetworkIndicatorsComputeResult> ComputeAsync(NetworkIndicatorsComputeQuery query, DateTime currentTime,
			CancellationToken cancellationToken)
		{
			// Observed queries go through cleaning and observedComputer. Forecast queries go to
			// the forecastComputer built for this run. Any other type throws.
			switch (query.VolumeTimeSerieDataType)
			{
				case VolumeTimeSerieDataType.Observed:
					return await CleanThenComputeAsync(query, currentTime, cancellationToken).ConfigureAwait(false);
				case VolumeTimeSerieDataType.Forecast:
					return await forecastComputer.ComputeAsync(query, cancellationToken).ConfigureAwait(false);
				default:
					throw new NotImplementedException(
						$"Network indicators computer for type {query.VolumeTimeSerieDataType} is not implemented");
			}
		}

		private TimeSeriesTrackerChangeSet GetRecomputeSeriesTrackerChangeSet(ITimeSeriesTrackerManager tracker)
		{
			var changeSet = tracker.GetChanges(Id);

			// An empty change set is treated like null, so ExecuteTask neither computes nor
			// commits.
			if (changeSet != null && changeSet.Changes.Any())
			{
				return changeSet;
			}

			return null;
		}

		private IEnumerable<ModelBranch> GetBranches(IArea area, IEntityStore entityStore)
		{
			var storageProperties = area.GetAttachedProperty<GeographicAreaStorageProperties>();

			// An area with no storage properties or no branch mnemonics has no branches.
			if (storageProperties == null || !storageProperties.BranchesMnemonics.Any())
			{
				return Enumerable.Empty<ModelBranch>();
			}

			// This query is lazy, so the entity store is queried again on each enumeration.
			// GetDependencies enumerates it twice: once for capacity and once for dependencies.
			return entityStore.GetEntities<ModelBranch>()
							  .Where(branch => storageProperties.BranchesMnemonics.Contains(branch.Mnemonic));
		}

		private IEnumerable<NetworkComputationDependency> GetDependenciesFromStorageTanks(
			IEnumerable<StorageTank> storageTanks,
			IArea area,
			IInfluxSettingsService influxSettingsService)
		{
			return storageTanks.SelectMany(
				storageTank => GetDependenciesFromStorageTank(storageTank, area, influxSettingsService));
		}

		private IEnumerable<NetworkComputationDependency> GetDependenciesFromStorageTank(StorageTank storageTank, IArea area,
			IInfluxSettingsService influxSettingsService)
		{
			// Rules: a model volume series yields a Forecast dependency. A real volume series
			// yields an Observed one. Without a real series, the model series is reused as
			// Observed only when the area is an InfluxEntity and the settings enable virtual
			// storage tanks. Example: a tank with only a model series and that setting on yields
			// Forecast and Observed on the same series.
			var hasModelVolumeSeries = storageTank.ModelVolumeTimeSeries != null;
			var hasVolumeSeries = storageTank.VolumeTimeSeries != null;

			if (hasModelVolumeSeries)
			{
				yield return new NetworkComputationDependency(area, storageTank.ModelVolumeTimeSeries,
					VolumeTimeSerieDataType.Forecast, NetworkElementType.StorageTank);
			}

			if (hasVolumeSeries)
			{
				yield return new NetworkComputationDependency(area, storageTank.VolumeTimeSeries, VolumeTimeSerieDataType.Observed,
					NetworkElementType.StorageTank);
			}
			else if (hasModelVolumeSeries &&
					 area is InfluxEntity influxEntity &&
					 influxSettingsService.UseVirtualStorageTankForAreaIndicatorsInSettings(influxEntity))
			{
				yield return new NetworkComputationDependency(area, storageTank.ModelVolumeTimeSeries,
					VolumeTimeSerieDataType.Observed, NetworkElementType.StorageTank);
			}
		}

		private IEnumerable<NetworkComputationDependency> GetDependenciesFromBranches(
			IEnumerable<ModelBranch> branches,
			IArea area)
		{
			// Branches without a volume series are skipped. Each remaining branch yields Observed
			// and Forecast entries on the same series.
			return branches.Where(branch => branch.VolumeTimeSeries != null)
						   .SelectMany(branch => GetDependenciesFromBranch(branch, area));
		}

		private IEnumerable<NetworkComputationDependency> GetDependenciesFromBranch(ModelBranch branch, IArea area)
		{
			yield return new NetworkComputationDependency(area, branch.VolumeTimeSeries, VolumeTimeSerieDataType.Observed,
				NetworkElementType.Branch);
			yield return new NetworkComputationDependency(area, branch.VolumeTimeSeries, VolumeTimeSerieDataType.Forecast,
				NetworkElementType.Branch);
		}
	}
}
