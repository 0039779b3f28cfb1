/*
 * Immutable record that pairs a client's numeric identifier with its display name.
 */
namespace Weldeza.Shared.Models.AutoComplete;

public record ClientDropDownDto(
    long Id,
    string Name);
