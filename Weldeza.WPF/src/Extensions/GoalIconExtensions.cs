using System.Windows;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.WPF.Extensions
{
    public static class GoalIconExtensions
    {
        /// <summary>
        /// Looks up a key of the form "Weldeza.Goal.&lt;PascalCase name&gt;Icon". TryFindResource
        /// returns null instead of throwing when the key is missing.
        /// </summary>
        public static object ToIconResource(this GoalIcon icon)
            => Application.Current.TryFindResource($"Weldeza.Goal.{icon.ToString().ToPascalCase()}Icon");
    }
}
