/*
 * Reads a device's whole memory, optionally with its configuration, as an array of strings,
 * cancellable, with progress reported as an integer.
 */
using System;
using System.Threading;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadMemory
{
	public interface IReadMemory
	{
		string[] ReadWholeMemory(IDevice device, CancellationToken cancellationToken = default);

        string[] ReadWholeMemoryAndConfiguration(IDevice device, CancellationToken cancellationToken = default);

        event EventHandler<int> ProgressChanged;
    }
}
