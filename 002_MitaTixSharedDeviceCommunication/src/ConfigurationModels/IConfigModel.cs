/*
 * Describes a whole-device configuration page model that loads, saves and resets itself, raises
 * Loaded and Saved, and exposes dirty, loading, saving and error state.
 */
using System;
using System.ComponentModel;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels
{
	/// <summary>
	/// Config whole device page.
	/// </summary>
	public interface IConfigModel : INotifyPropertyChanged
	{
		void Load();
		event EventHandler Loaded;

		void Save();
		event EventHandler Saved;

		void Reset();

		bool IsDirty { get; }

		bool HasLoaded { get; }

		bool HasLoadingError { get; }

		bool IsSaving { get; }

		bool HasSavingError { get; }
	}
}
