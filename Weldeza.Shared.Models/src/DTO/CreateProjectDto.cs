/*
 * Mutable input for creating a project, filled in by setting its properties one by one.
 */
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO
{
    public class CreateProjectDto
    {
        public bool IsPrivate { get; set; }
        public long? ClientId { get; set; }
        /// <summary>
        /// Name and Color start as empty strings, so a new instance never holds null for them
        /// unless a caller sets null.
        /// </summary>
        public string Name { get; set; } = "";
        public string Color { get; set; } = "";
        public long WorkspaceId { get; set; }
        public bool? IsBillable { get; set; }
        public EntityCreationOrigin EntityCreationOrigin { get; set; }
        public EntityCreationAction EntityCreationAction { get; set; }
    }
}
