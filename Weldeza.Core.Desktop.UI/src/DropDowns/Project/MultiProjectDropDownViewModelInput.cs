/*
 * Carries the starting selection for a multi-project drop-down: the analytics origin for created
 * entities, plus the chosen project and task ids.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
    public record MultiProjectDropDownViewModelInput(
        EntityCreationOrigin EntityCreationOrigin,
        ImmutableHashSet<long> ProjectIds,
        ImmutableHashSet<long> TaskIds)
    {
        /// <summary>
        /// Builds an input with no projects or tasks selected, keeping only the origin.
        /// </summary>
        public static MultiProjectDropDownViewModelInput Empty(EntityCreationOrigin entityCreationOrigin)
            => new MultiProjectDropDownViewModelInput(entityCreationOrigin, ImmutableHashSet.Create<long>(), ImmutableHashSet.Create<long>());
    }
}
