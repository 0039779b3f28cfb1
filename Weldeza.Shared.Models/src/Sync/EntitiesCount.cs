/*
 * Counts synced entities per kind, each defaulting to zero; IsEmpty holds only when all five are
 * zero.
 */
namespace Weldeza.Shared.Models.Sync;

public record EntitiesCount(int Tags = 0, int Clients = 0, int Projects = 0, int Tasks = 0, int TimeEntries = 0)
{
    public bool IsEmpty => Tags == 0 && Clients == 0 && Projects == 0 && Tasks == 0 && TimeEntries == 0;

    public static EntitiesCount Empty => new(0, 0, 0, 0, 0);
}
