using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// Provides shared constants.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class Consts
    {
        /// <summary>
        /// This namespace URI is only an identifier for data contracts. Changing it renames every
        /// contract that uses it.
        /// </summary>
        public const string DataContractNamespace = "http://schemas.hydraulics.example/influx/hydraulicindicators/1.0.0";

        /// <summary>
        /// Creates a TraceSource for this namespace.
        /// </summary>
        /// <returns>a TraceSource.</returns>
        public static TraceSource CreateTraceSource() => TraceSourceExtensions.Create(typeof(Consts).Namespace);
    }
}
