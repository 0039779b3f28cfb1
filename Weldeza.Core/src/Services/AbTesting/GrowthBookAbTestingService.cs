/*
 * Answers A/B test questions with GrowthBook. The constructor subscribes to user changes. Each
 * change with a non-null server id rebuilds the GrowthBook instance with that id as its only
 * attribute and disposes the previous one. Experiment definitions come from the injected provider
 * by key; when the lookup returns null, the caller gets false or its own default value. When
 * GrowthBook reports an experiment exposure through the tracking callback, an analytics event is
 * sent with the experiment key and the result value as a string.
 */
using System;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using GrowthBookExperiment = GrowthBook.Experiment;

namespace Weldeza.Core.Services.AbTesting
{
    public class GrowthBookAbTestingService : IAbTestingService
    {
        private GrowthBook.GrowthBook growthBook;
        private readonly IGrowthBookExperimentsProvider growthBookExperimentsProvider;
        private readonly IAnalyticsService analyticsService;

        public GrowthBookAbTestingService(
            IInteractorFactory interactorFactory,
            IGrowthBookExperimentsProvider growthBookExperimentsProvider,
            IAnalyticsService analyticsService)
        {
            this.growthBookExperimentsProvider = growthBookExperimentsProvider;
            this.analyticsService = analyticsService;

            // Null users and users without a server id are filtered out, so GrowthBook is only
            // built once a server id is known.
            interactorFactory.User.ObserveChanges().Execute()
                .Select(user => user?.ServerId)
                .WhereHasValue()
                .Subscribe(updateGrowthBook);
        }

        private void updateGrowthBook(long userId)
        {
            var attributes = new JObject
            {
                ["id"] = userId
            };

            var growthBookContext = new GrowthBook.Context
            {
                Attributes = attributes,
                TrackingCallback = trackExperiment
            };

            growthBook?.Dispose();
            growthBook = new GrowthBook.GrowthBook(growthBookContext);
        }

        public bool IsExperimentEnabled(string experimentKey)
        {
            var experiment = growthBookExperimentsProvider.GetExperiment(experimentKey);
            // Reads only the definition's Active flag; no user is evaluated here.
            return experiment?.Active ?? false;
        }

        public T GetExperimentValue<T>(string experimentKey, T defaultValue)
        {
            var experiment = growthBookExperimentsProvider.GetExperiment(experimentKey);
            if (experiment == null)
                return defaultValue;

            var experimentResult = growthBook.Run(experiment);
            return experimentResult.GetValue<T>();
        }

        private void trackExperiment(GrowthBookExperiment experiment, GrowthBook.ExperimentResult result)
        {
            var experimentEvent = new ExperimentViewedEvent(experiment.Key, result.GetValue<string>());
            analyticsService.Track(experimentEvent);
        }
    }
}
