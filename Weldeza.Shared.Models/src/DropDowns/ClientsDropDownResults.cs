/*
 * Client drop-down result whose HasClients flag is set separately, not computed from Clients.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.DropDowns;

public record ClientsDropDownResults(
    ImmutableList<Client> Clients,
    bool HasClients
    ) : IDropDownResults;
