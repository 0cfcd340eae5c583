/*
 * Describes a configuration tile that loads asynchronously, reports its load state, and offers a
 * Navigate command alongside a CanNavigate flag.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels
{
	public interface IConfigTileModel : System.ComponentModel.INotifyPropertyChanged
	{
		Task Load();
		event EventHandler Loaded;

		void PrepareReload();

		bool CanNavigate { get; }
		bool HasLoadingError { get; }
		bool HasLoaded { get; }

		ICommand Navigate { get;  }
	}
}
