/*
 * Icons a goal can show, explicitly numbered 0 to 15, so reordering members keeps each member's
 * value.
 */
namespace Weldeza.Shared.Models.Goals;

public enum GoalIcon
{
    Radar = 0,
    Dollar = 1,
    Chart = 2,
    Book = 3,
    Code = 4,
    Mind = 5,
    Game = 6,
    Spa = 7,
    Users = 8,
    Envelope = 9,
    Flag = 10,
    Pencil = 11,
    Stopwatch = 12,
    Yoga = 13,
    Handshake = 14,
    Spanner = 15
}
