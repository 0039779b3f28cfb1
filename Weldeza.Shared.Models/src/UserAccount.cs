/*
 * Minimal account record holding both ids, a display name and the email as a plain string.
 */
namespace Weldeza.Shared.Models
{
    public record UserAccount(long Id, long ServerId, string Name, string Email);
}
