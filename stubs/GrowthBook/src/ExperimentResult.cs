// Stands in for GrowthBook.ExperimentResult (GrowthBook C# SDK).
using Newtonsoft.Json.Linq;

namespace GrowthBook
{
    public class ExperimentResult
    {
        public bool InExperiment { get; set; }

        public int VariationId { get; set; }

        public JToken Value { get; set; }

        public string HashAttribute { get; set; }

        public string HashValue { get; set; }

        /// <summary>The assigned variation converted to T (default when the experiment has no variations).</summary>
        public T GetValue<T>() => Value == null ? default : Value.ToObject<T>();
    }
}
