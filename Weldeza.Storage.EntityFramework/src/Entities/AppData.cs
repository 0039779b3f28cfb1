/*
 * Maps a stored key/value pair to a database row with a local Id.
 */
namespace Weldeza.Storage.EntityFramework.Entities
{
    internal class AppData : IEntity
    {
        public AppData() { }

        public long Id { get; set; }
        public string Key { get; set; } = null!;
        public string Value { get; set; }
    }
}
