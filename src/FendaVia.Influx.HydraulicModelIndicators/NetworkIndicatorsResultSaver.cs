/*
 * Writes computed network indicators onto an area's attached time series and reports them to a
 * compute dispatcher. Each query type maps to two tags, one for stored volume and one for filling
 * percentage. CleanObservedAttachedTimeSeriesAsync removes a query's time range from both tagged
 * series. SaveResultAsync routes a result by its runtime class either to a realtime path, which
 * saves plain samples, or to a forecast path, which saves each forecast in turn. In both paths a
 * batch is saved before it is appended to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.HydraulicModelIndicators;

internal class NetworkIndicatorsResultSaver
{
    /// <summary>
    /// Both maps are read through the indexer, so a ComputeQueryType missing from them throws
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<ComputeQueryType, string> queryTypeVolumeTimeSeriesNames = new()
    {
        { ComputeQueryType.Network, AreaAutoConfigurator.NetworkStoredVolumeTag },
        { ComputeQueryType.StorageTank, AreaAutoConfigurator.StorageTankStoredVolumeTag },
        { ComputeQueryType.Branch, AreaAutoConfigurator.BranchStoredVolumeTag }
    };

    private readonly Dictionary<ComputeQueryType, string> queryTypePercentageVolumeTimeSeriesNames = new()
    {
        { ComputeQueryType.Network, AreaAutoConfigurator.NetworkFillingPercentageTag },
        { ComputeQueryType.StorageTank, AreaAutoConfigurator.StorageTankFillingPercentageTag },
        { ComputeQueryType.Branch, AreaAutoConfigurator.BranchFillingPercentageTag }
    };

    /// <summary>
    /// Deletes samples between query.Start and query.End from the volume series and then from the
    /// percentage series. A tag with no attached series on the area is skipped.
    /// </summary>
    public async Task CleanObservedAttachedTimeSeriesAsync(
        NetworkIndicatorsComputeQuery query,
        CancellationToken cancellationToken)
    {
        var attachedTimeSeriesVolume =
            query.Area.GetAttachedScalarTimeSeries(queryTypeVolumeTimeSeriesNames[query.ComputeQueryType]);
        if (attachedTimeSeriesVolume != null)
        {
            await attachedTimeSeriesVolume
                .DeleteDataSamplesAsync(
                    new DataSamplesDeletionCriteria(query.Start, query.End),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        var attachedTimeSeriesPercentageVolume =
            query.Area.GetAttachedScalarTimeSeries(queryTypePercentageVolumeTimeSeriesNames[query.ComputeQueryType]);
        if (attachedTimeSeriesPercentageVolume != null)
        {
            await attachedTimeSeriesPercentageVolume
                .DeleteDataSamplesAsync(
                    new DataSamplesDeletionCriteria(query.Start, query.End),
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }

    public async Task SaveResultAsync(
        INetworkIndicatorsComputeResult result,
        IComputeDispatcher dispatcher,
        CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(result);
        ValidationHelper.IsNotNull(dispatcher);

        // Only these two result classes are handled; any other implementation of the interface
        // throws NotImplementedException.
        if (result is NetworkIndicatorsComputeResult realtimeResult)
        {
            await SaveResultAsync(realtimeResult, dispatcher, cancellationToken).ConfigureAwait(false);
        }
        else if (result is NetworkIndicatorsComputeForecastResult forecastResult)
        {
            await SaveResultAsync(forecastResult, dispatcher, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            throw new NotImplementedException($"{result.GetType()} type not handled in {nameof(NetworkIndicatorsResultSaver)}");
        }
    }

    private async Task SaveResultAsync(
        NetworkIndicatorsComputeResult result,
        IComputeDispatcher dispatcher,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked once here, before any write. After that the token only reaches
        // the save calls, so volumes may already be saved when a percentage save is cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var volumeTimeSeriesName = queryTypeVolumeTimeSeriesNames[result.ComputeQueryType];
        // A null or empty sample set is skipped. The attached series is used without a null check,
        // so the area must have a series under this tag whenever samples exist.
        if (result.StoredVolumeSamples != null && result.StoredVolumeSamples.Any())
        {
            var attachedTimeSeries = result.Area.GetAttachedScalarTimeSeries(volumeTimeSeriesName);

            await attachedTimeSeries
                .SaveDataSamplesAsync(result.StoredVolumeSamples.ToList(), cancellationToken)
                .ConfigureAwait(false);

            // This runs only after the save completes, so an exception thrown by the save keeps
            // these samples from reaching the dispatcher.
            dispatcher.AppendObservedCompute(result.StoredVolumeSamples, attachedTimeSeries);
        }

        var percentageVolumeTimeSeriesName = queryTypePercentageVolumeTimeSeriesNames[result.ComputeQueryType];
        if (result.FillingPercentageSamples != null && result.FillingPercentageSamples.Any())
        {
            var attachedTimeSeries = result.Area.GetAttachedScalarTimeSeries(percentageVolumeTimeSeriesName);

            await attachedTimeSeries
                .SaveDataSamplesAsync(result.FillingPercentageSamples.ToList(), cancellationToken)
                .ConfigureAwait(false);

            dispatcher.AppendObservedCompute(result.FillingPercentageSamples, attachedTimeSeries);
        }
    }

    private async Task SaveResultAsync(
        NetworkIndicatorsComputeForecastResult result,
        IComputeDispatcher dispatcher,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var volumeTimeSeriesName = queryTypeVolumeTimeSeriesNames[result.ComputeQueryType];
        if (result.StoredVolumeSamples != null && result.StoredVolumeSamples.Any())
        {
            var attachedTimeSeries = result.Area.GetAttachedScalarTimeSeries(volumeTimeSeriesName);

            // Each forecast is saved and then dispatched with its own forecast time. If one save
            // throws, earlier forecasts stay saved and dispatched, and later ones are not written.
            foreach (var forecast in result.StoredVolumeSamples)
            {
                await attachedTimeSeries.SaveForecastDataSamplesAsync(forecast, cancellationToken)
                    .ConfigureAwait(false);

                dispatcher.AppendForecastCompute(forecast.DataSamples, forecast.Forecast.Time, attachedTimeSeries);
            }
        }

        var percentageVolumeTimeSeriesName = queryTypePercentageVolumeTimeSeriesNames[result.ComputeQueryType];
        if (result.FillingPercentageSamples != null && result.FillingPercentageSamples.Any())
        {
            var attachedTimeSeries = result.Area.GetAttachedScalarTimeSeries(percentageVolumeTimeSeriesName);

            // Filling-percentage forecasts go through the same save-then-dispatch sequence, and
            // only after every volume forecast has been handled.
            foreach (var forecast in result.FillingPercentageSamples)
            {
                await attachedTimeSeries.SaveForecastDataSamplesAsync(forecast, cancellationToken)
                    .ConfigureAwait(false);

                dispatcher.AppendForecastCompute(forecast.DataSamples, forecast.Forecast.Time, attachedTimeSeries);
            }
        }
    }
}
