/*
 * Maps each listed Feature to the workspace feature it requires; Calendar and RemindersReport
 * share one requirement.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Shared.Models
{
    public static class WorkspaceFeatureRequirements
    {
        /// <summary>
        /// Any Feature value outside the five listed throws InvalidOperationException instead of
        /// returning a default.
        /// </summary>
        public static WorkspaceFeatureId For(Feature feature) => feature switch
        {
            Feature.Calendar => WorkspaceFeatureId.Calendar,
            Feature.RemindersReport => WorkspaceFeatureId.Calendar,
            Feature.DurationInput => WorkspaceFeatureId.ActiveIcu,
            Feature.Reports => WorkspaceFeatureId.ReportsPack,
            Feature.CreateTags => WorkspaceFeatureId.TagsFull,
            _ => throw new InvalidOperationException($"Invalid feature {feature}")
        };
    }
}
