/*
 * Turns computation dependencies into compute queries. The impacted dependencies decide which
 * (area, volume data type) pairs need work. For each pair, the full dependency list supplies the
 * series, which are gathered into an AreaVolumeSerieTypeGrouping. That grouping yields up to three
 * queries (branch, storage tank and whole network), each carrying the area's matching total
 * capacity and the changes interval.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.HydraulicModelIndicators.Execute.Query;

namespace FendaVia.Influx.HydraulicModelIndicators;

internal static class NetworkIndicatorsComputeQueryBuilder
{
    public static List<NetworkIndicatorsComputeQuery> GetComputeQueries(
        List<NetworkComputationDependency> impactedComputationDependencies,
        List<NetworkComputationDependency> computationDependencies, IntervalTime changesMaxInterval,
        Dictionary<IArea, TotalCapacityInfo> totalCapacityByArea)
    {
        var computeQueries = new List<NetworkIndicatorsComputeQuery>();
        var queries = GroupByAreaAndVolumeTimeSerieType(impactedComputationDependencies, computationDependencies);
        foreach (var areaQueries in queries)
        {
            // An area with no entry keeps null here, and GetValueOrDefault later turns that into a
            // capacity of 0.
            TotalCapacityInfo totalCapacity = null;
            if (totalCapacityByArea.ContainsKey(areaQueries.Area))
            {
                totalCapacity = totalCapacityByArea[areaQueries.Area];
            }

            // Queries for each area are added in the order branch, storage tank, then network, and
            // a type with no series adds nothing. For example, an area with two branch series and
            // no tank series yields a branch query and a network query, each with two series.
            computeQueries.AddRange(GetComputeQueries(areaQueries,
                areaQueries.BranchesVolumeSeries, ComputeQueryType.Branch, changesMaxInterval,
                totalCapacity?.TotalVolumeBranches));
            computeQueries.AddRange(GetComputeQueries(areaQueries,
                areaQueries.StorageTankVolumeSeries, ComputeQueryType.StorageTank, changesMaxInterval,
                totalCapacity?.TotalVolumeStorageTanks));
            computeQueries.AddRange(GetComputeQueries(areaQueries,
                areaQueries.NetworkVolumeSeries, ComputeQueryType.Network, changesMaxInterval,
                totalCapacity?.TotalVolumeNetwork));
        }

        return computeQueries;
    }

    private static IEnumerable<NetworkIndicatorsComputeQuery> GetComputeQueries(
        AreaVolumeSerieTypeGrouping areaQueries, ReadOnlyCollection<ScalarTimeSeries> series,
        ComputeQueryType computeQueryType, IntervalTime changesMaxInterval, double? totalCapacity)
    {
        // Yields zero or one query. Start and End are read through .Value, so both must be set
        // whenever a query is produced.
        if (series.Any())
        {
            yield return new NetworkIndicatorsComputeQuery(
                areaQueries.Area, series.ToList(),
                areaQueries.VolumeTimeSerieDataType,
                computeQueryType, totalCapacity.GetValueOrDefault(),
                changesMaxInterval.Start.Value,
                changesMaxInterval.End.Value);
        }
    }

    private static List<AreaVolumeSerieTypeGrouping> GroupByAreaAndVolumeTimeSerieType(
        List<NetworkComputationDependency> impactedComputationDependencies,
        List<NetworkComputationDependency> computationDependencies)
    {
        var groupedQueries = new List<AreaVolumeSerieTypeGrouping>();
        // The key is an anonymous type, so groups are formed by comparing area and data type
        // together as values.
        foreach (var areaGroup in impactedComputationDependencies
                     .GroupBy(x => new
                     {
                         x.Area,
                         x.VolumeTimeSerieDataType
                     }))
        {
            var queriesGroup = new AreaVolumeSerieTypeGrouping(areaGroup.Key.Area,
                areaGroup.Key.VolumeTimeSerieDataType);
            // Series are drawn from the full dependency list, not only the impacted one. A group
            // therefore also picks up unchanged elements that share its area and data type.
            var volumeSeries = computationDependencies
                .Where(x => x.Area == areaGroup.Key.Area && x.VolumeTimeSerieDataType == areaGroup.Key.VolumeTimeSerieDataType);
            foreach (var serie in volumeSeries)
            {
                queriesGroup.AddVolumeSeries(serie);
            }

            groupedQueries.Add(queriesGroup);
        }

        return groupedQueries;
    }
}
