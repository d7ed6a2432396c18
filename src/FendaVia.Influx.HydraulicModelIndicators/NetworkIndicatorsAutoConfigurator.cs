/*
 * Adds one NetworkIndicatorsModel to a configuration that does not have one yet. Its name comes
 * from resources, its forecast horizon from the GuiSettings singleton, and its scheduler is copied
 * from a single NetworkIndicatorsTaskSetting if one exists, or otherwise set to enabled with a
 * one-day period.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.HydraulicModelIndicators.Entities;

namespace FendaVia.Influx.HydraulicModelIndicators
{
    /// <summary>
    /// The <see cref="NetworkIndicatorsAutoConfigurator"/> is for configuring projects(*.idp) that contains
    /// <see cref="NetworkIndicatorsModel"/>
    /// </summary>
    public sealed class NetworkIndicatorsAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        /// <summary>
        /// Configures a project.
        /// </summary>
        /// <param name="context">The auto configuration context.</param>
        /// <exception cref="InvalidOperationException">Several NetworkIndicatorsTaskSetting found in configuration.</exception>
        public void Configure(IAutoConfigurationVersionContext context)
        {
            // A null context fails here, before any entity lookup.
            _ = ValidationHelper.IsNotNull(context);

            // An existing model ends the run. A second run therefore adds nothing, and the
            // task-setting count below is never checked.
            if (context.Entities.GetAll<NetworkIndicatorsModel>().Count > 0)
            {
                return;
            }

            IReadOnlyList<NetworkIndicatorsTaskSetting> tasksSettings = context.Entities.GetAll<NetworkIndicatorsTaskSetting>();

            // Zero or one task setting is accepted. With two or more the configuration throws and
            // no model is added.
            if (tasksSettings.Count > 1)
            {
                throw new InvalidOperationException("Several NetworkIndicatorsTaskSetting found in configuration.");
            }

            // GetSingleton is expected to yield the GuiSettings entity, whose DefaultForecast
            // becomes the model's ForecastHorizon.
            var project = context.Entities.GetSingleton<GuiSettings>();

            // With exactly one task setting, Enable and Period are copied into a new
            // InfluxSchedulerConfiguration instead of sharing the setting's object. With none, the
            // model is enabled with a period of one day.
            var networkIndicatorModel = new NetworkIndicatorsModel()
            {
                Name = HydraulicIndicatorsResources.NetworkIndicatorsModel,
                ForecastHorizon = project.DefaultForecast,
                InfluxScheduler = tasksSettings.Count == 1 ?
                        new InfluxSchedulerConfiguration
                        {
                            Enable = tasksSettings[0].InfluxScheduler.Enable,
                            Period = tasksSettings[0].InfluxScheduler.Period,
                        } : new InfluxSchedulerConfiguration
                        {
                            Enable = true,
                            Period = new PeriodSpan(1, PeriodSpanUnit.Day),
                        },
            };

            context.AddEntity(networkIndicatorModel);
        }
    }
}
