/*
 * Collects, for one area and one volume data type, the volume series of network elements, sorted
 * into buckets by element type. AddVolumeSeries adds each dependency's series to the bucket for
 * its element type and creates that bucket the first time the type is seen. The three read-only
 * properties rebuild their views from those buckets on every read, so they always reflect what has
 * been added so far.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.HydraulicModelIndicators.Execute.Query;

namespace FendaVia.Influx.HydraulicModelIndicators;

using FendaVia.Em2s;

internal class AreaVolumeSerieTypeGrouping
{
    /// <summary>
    /// Holds one entry per distinct element type. Entries are appended in the order the types are
    /// first seen and are never removed.
    /// </summary>
    private readonly List<NetworkElementVolumeSeriesGrouping> networkElementVolumeSeries = new();

    public AreaVolumeSerieTypeGrouping(IArea area, VolumeTimeSerieDataType volumeTimeSerieDataType)
    {
        Area = area;
        VolumeTimeSerieDataType = volumeTimeSerieDataType;
    }

    public IArea Area { get; init; }

    public VolumeTimeSerieDataType VolumeTimeSerieDataType { get; init; }

    /// <summary>
    /// Flattens every bucket whatever its element type, so it holds the branch series, the
    /// storage-tank series and the series of any other element type that was added.
    /// </summary>
    public ReadOnlyCollection<ScalarTimeSeries> NetworkVolumeSeries =>
        networkElementVolumeSeries.SelectMany(x => x.VolumeSeries).ToReadOnlyCollection();

    public ReadOnlyCollection<ScalarTimeSeries> StorageTankVolumeSeries => networkElementVolumeSeries
        .Where(x => x.NetworkElementType == NetworkElementType.StorageTank)
        .SelectMany(x => x.VolumeSeries)
        .ToReadOnlyCollection();

    public ReadOnlyCollection<ScalarTimeSeries> BranchesVolumeSeries => networkElementVolumeSeries
        .Where(x => x.NetworkElementType == NetworkElementType.Branch)
        .SelectMany(x => x.VolumeSeries)
        .ToReadOnlyCollection();

    internal void AddVolumeSeries(NetworkComputationDependency dependency)
    {
        var networkElementVolumeSeriesGrouping =
            networkElementVolumeSeries.FirstOrDefault(x => x.NetworkElementType == dependency.NetworkElementType);
        if (networkElementVolumeSeriesGrouping == null)
        {
            networkElementVolumeSeriesGrouping = new NetworkElementVolumeSeriesGrouping
            {
                NetworkElementType = dependency.NetworkElementType
            };
            networkElementVolumeSeries.Add(networkElementVolumeSeriesGrouping);
        }

        // There is no duplicate check, so adding the same dependency twice lists its series twice
        // in every view that includes its type.
        networkElementVolumeSeriesGrouping.VolumeSeries.Add(dependency.VolumeSeries);
    }
}
