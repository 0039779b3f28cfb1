/*
 * Wraps a client's id and name as a focusable drop-down row with an optional select command.
 * Equality and hashing both use the id together with the name, so rows for the same client with a
 * changed name count as different.
 */
using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.DropDowns.Shared;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.DropDowns.Clients
{
    public class ClientDropDownItemViewModel : ReactiveObject, IClientDropDownItemViewModel, IDropDownItemViewModel, IEquatable<IDropDownItemViewModel>
    {
        [Reactive] public bool IsFocused { get; set; }

        public long Id { get; set; }
        public string Name { get; set; }

        public RelayCommand<ClientDropDownItemViewModel> Select { get; }

        public ClientDropDownItemViewModel(Client client, RelayCommand<ClientDropDownItemViewModel> select)
        {
            Id = client.Id;
            Name = client.Name;
            Select = select;
        }

        /// <summary>
        /// Builds a row without a select command, so Select is null on the result.
        /// </summary>
        public static ClientDropDownItemViewModel CreateFrom(Client client) => new ClientDropDownItemViewModel(client, null);

        public bool Equals(IDropDownItemViewModel other)
            => other is ClientDropDownItemViewModel model
               && model.Id == Id
               && model.Name == Name;

        /// <summary>
        /// Any object that is not a ClientDropDownItemViewModel, including null, becomes null
        /// through the cast and then fails the type pattern, giving false.
        /// </summary>
        public override bool Equals(object obj)
            => Equals(obj as ClientDropDownItemViewModel);
        public override int GetHashCode()
            => HashCode.Combine(Id, Name);
    }
}
