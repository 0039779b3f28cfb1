// Stands in for GrowthBook.Experiment (GrowthBook C# SDK).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GrowthBook
{
    public class Experiment
    {
        /// <summary>Names the experiment and seeds the hash that places users.</summary>
        public string Key { get; set; }

        /// <summary>An inactive experiment places nobody; everyone gets the first variation.</summary>
        public bool Active { get; set; } = true;

        /// <summary>The values handed out; the first is the control, also given to users outside the experiment.</summary>
        public JArray Variations { get; set; } = new JArray();

        /// <summary>Share of each variation; equal shares when missing or not summing to 1.</summary>
        public IList<double> Weights { get; set; }

        /// <summary>Share of users, from 0 to 1, that take part.</summary>
        public double Coverage { get; set; } = 1;

        public string HashAttribute { get; set; } = "id";
    }
}
