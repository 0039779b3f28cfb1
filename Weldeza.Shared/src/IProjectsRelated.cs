/*
 * Marks types that link to several projects and tasks through sequences of ids.
 */
using System.Collections.Generic;
namespace Weldeza.Shared.Models
{
    public interface IProjectsRelated
    {
        IEnumerable<long> ProjectIds { get; }

        IEnumerable<long> TaskIds { get; }
    }
}
