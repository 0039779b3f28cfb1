/*
 * Models a client header row in a project drop-down, whose text is upper-cased and whose equality
 * and hash rest on that text alone.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.DropDowns.Project
{
	public class ClientItemViewModel : IGroupViewModel, IEquatable<IGroupViewModel>, IFocusableListItemViewModel
	{
		public ClientItemViewModel(string text)
		{
			// A null name falls back to the no-client label, upper-cased like any other name.
			Text = text?.ToUpper() ?? Resources.NoClient.ToUpper();
		}

		public string Text { get; }
		public bool IsExpanded { get; set; }

		public bool Equals(IGroupViewModel other)
			=> other is ClientItemViewModel otherClient && otherClient.Text == Text;

		public override bool Equals(object obj) => Equals(obj as ClientItemViewModel);

		public override int GetHashCode() => Text.GetHashCode();

		public bool IsFocused { get; set; }

		/// <summary>
		/// Client rows report that they cannot take focus.
		/// </summary>
		public bool CanFocus => false;
	}
}
