using System.Collections.Generic;
using System.Windows.Input;
using PRITEDEX.Freedom.Domain;
using Xamarin.Forms;

namespace SelneVel.ViewModel
{
	/// <summary>
	/// Property change support, plus the view model's commands by name, bound in XAML as
	/// Commands[Name].
	/// </summary>
	public class ViewModelBase : NotifyPropertyChangedBaseClass
	{
		public Dictionary<string, ICommand> Commands { get; } = new Dictionary<string, ICommand>();

		/// <summary>
		/// Makes the bound controls ask the named command again whether it can run.
		/// </summary>
		public void RaiseCommandCanExecute(string name)
		{
			if (Commands.TryGetValue(name, out var command))
				(command as Command)?.ChangeCanExecute();
		}
	}
}
