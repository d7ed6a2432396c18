namespace FendaVia.Influx.HydraulicModelIndicators.Execute.Query;

using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

/// <summary>
/// Record used for grouping of timeseries by networkElementType.
/// </summary>
internal record NetworkElementVolumeSeriesGrouping
{
    /// <summary>
    /// Initializes a new instance of the <see
    ///     cref="NetworkElementVolumeSeriesGrouping"/> class.
    /// </summary>
    public NetworkElementVolumeSeriesGrouping()
    {
        // Starts with an empty list so callers can add series without a null check, while the init
        // setter can still replace it at construction.
        this.VolumeSeries = [];
    }

    /// <summary>
    /// Gets or sets the type of the network element.
    /// </summary>
    public NetworkElementType NetworkElementType { get; init; }

    /// <summary>
    /// Gets or sets the combined volume series of all elements of same type.
    /// </summary>
    public List<ScalarTimeSeries> VolumeSeries { get; init; }
}
