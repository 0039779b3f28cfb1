// Stands in for GrowthBook.Context (GrowthBook C# SDK).
using System;
using Newtonsoft.Json.Linq;

namespace GrowthBook
{
    public class Context
    {
        /// <summary>The user's attributes; an experiment's HashAttribute names the one that assigns its variation.</summary>
        public JObject Attributes { get; set; } = new JObject();

        /// <summary>Called once per experiment and variation that a user is placed in.</summary>
        public Action<Experiment, ExperimentResult> TrackingCallback { get; set; }
    }
}
