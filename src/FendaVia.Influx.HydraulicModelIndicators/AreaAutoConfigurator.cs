/*
 * Ensures that every CollectionSystemBase entity in an auto-configuration context carries six
 * attached series: a filling percentage and a stored volume for each of network, storage tank and
 * branch. Configure looks up the volume and percent standard quantities first and registers
 * nothing unless both are found. RegisterAttachedSeries then visits each entity and, for each tag,
 * fetches or creates the series and pushes a model source and the matching quantity through the
 * IfNotConfigured calls. The public tag constants are the keys for these series.
 */
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.AutoConfigurators;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// The <see cref="AreaAutoConfigurator"/> is for adding attached series to CollectionSystem.
    /// </summary>
    public sealed class AreaAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantMaximumNetworkFillingPercentage</c>.
        /// </summary>
        public static readonly string NetworkFillingPercentageTag = "MaximumNetworkFillingPercentage";
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantMaximumNetworkStoredVolume</c>.
        /// </summary>
        public static readonly string NetworkStoredVolumeTag = "MaximumNetworkStoredVolume";
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantStorageTankFillingPercentage</c>.
        /// </summary>
        public static readonly string StorageTankFillingPercentageTag = "MaximumStorageTankFillingPercentage";
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantStorageTankStoredVolume</c>.
        /// </summary>
        public static readonly string StorageTankStoredVolumeTag = "MaximumStorageTankStoredVolume";
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantBranchFillingPercentage</c>.
        /// </summary>
        public static readonly string BranchFillingPercentageTag = "MaximumBranchFillingPercentage";
        /// <summary>
        /// Tag of indicator <c>HydraulicIndicatorsResources.InstantBranchStoredVolume</c>.
        /// </summary>
        public static readonly string BranchStoredVolumeTag = "MaximumBranchStoredVolume";

        /// <summary>
        /// Configures this instance.
        /// </summary>
        /// <param name="context">The context.</param>
        public void Configure(IAutoConfigurationVersionContext context)
        {
            // Only CollectionSystemBase entities are kept; any other entity in the context gets no
            // attached series from this configurator.
            IEnumerable<CollectionSystemBase> entities = context.Entities.OfType<CollectionSystemBase>();

            var volumeQuantity = context.GetQuantity(StandardQuantities.Volume);
            var percentQuantity = context.GetQuantity(StandardQuantities.Percent);

            // Both quantities are needed because the six series split evenly between them; if
            // either lookup returns null the method returns at once and no series is created for
            // any entity.
            if (volumeQuantity == null || percentQuantity == null)
            {
                return;
            }

            // The filtered CollectionSystemBase sequence is passed where IEnumerable<InfluxEntity>
            // is expected, which compiles through interface covariance because
            // CollectionSystemBase converts to InfluxEntity.
            RegisterAttachedSeries(context, entities, volumeQuantity, percentQuantity);
        }

        /// <summary>
        /// Registers the attached series.
        /// </summary>
        /// <param name="context">The configuration version context.</param>
        /// <param name="entities">The entities.</param>
        /// <param name="volumeQuantity">The quantity volume.</param>
        /// <param name="percentQuantity">The percent quantity.</param>
        private void RegisterAttachedSeries(
            IAutoConfigurationVersionContext context,
            IEnumerable<InfluxEntity> entities,
            StandardQuantity volumeQuantity,
            StandardQuantity percentQuantity)
        {
            // Each entity gets all six tags in a fixed order: network, storage tank, branch, with
            // the filling percentage before the stored volume each time.
            foreach (InfluxEntity entity in entities)
            {
                // The tag is the key for the series on this entity, and the resource string is
                // passed alongside it; the same attachedSeries variable is then reused for the
                // next tag.
                var attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    NetworkFillingPercentageTag,
                    HydraulicIndicatorsResources.InstantMaximumNetworkFillingPercentage);
                // The chained calls return a value that is discarded. Percentage tags always take
                // percentQuantity and stored-volume tags always take volumeQuantity, so pairing a
                // new tag with the wrong quantity would label its data with the wrong unit.
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(percentQuantity);

                attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    NetworkStoredVolumeTag,
                    HydraulicIndicatorsResources.InstantMaximumNetworkStoredVolume);
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(volumeQuantity);

                attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    StorageTankFillingPercentageTag,
                    HydraulicIndicatorsResources.InstantStorageTankFillingPercentage);
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(percentQuantity);

                attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    StorageTankStoredVolumeTag,
                    HydraulicIndicatorsResources.InstantStorageTankStoredVolume);
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(volumeQuantity);

                attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    BranchFillingPercentageTag,
                    HydraulicIndicatorsResources.InstantBranchFillingPercentage);
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(percentQuantity);

                attachedSeries = context.GetOrCreateAttachedSeries(
                    entity,
                    BranchStoredVolumeTag,
                    HydraulicIndicatorsResources.InstantBranchStoredVolume);
                _ = attachedSeries.AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(volumeQuantity);
            }
        }
    }
}
