using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.HydraulicModelIndicators.Entities;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.HydraulicModelIndicators;

/// <summary>
/// HydraulicModelIndicators tree builder which configures the required entities in the tree.
/// </summary>
// Exclude from code coverage. It is not possible to unit test this class.
[ExcludeFromCodeCoverage]
public class HydraulicModelIndicatorsTreeBuilder
    : IConfigurationTreeServiceBuilder
{
    /// <inheritdoc />
    public void Configure(IConfigurationTreeService service)
    {
        service.IsNotNull();

        var modelsNode = service.GetModelsNode();

        // Hierarchical mode is on for this container, and the display name is localized while the
        // node name takes the resource value directly.
        ContainerTreeNode networkIndicatorsNode =
            EntityContainerNode.Create<NetworkIndicatorsModel>()
                .WithEntityType(typeof(NetworkIndicatorsModel))
                .WithHierarchicalMode(true)
                .WithDisplayName(LocalizableString.FromResource(() =>
                    HydraulicIndicatorsResources.LabelNetworkIndicatorsModel))
                .WithName(HydraulicIndicatorsResources.LabelNetworkIndicatorsModel)
                .Build();

        // Added beneath the models node so the network indicators model is listed among the other
        // models.
        service.AddNode(networkIndicatorsNode, modelsNode.Id);
    }
}
