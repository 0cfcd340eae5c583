/*
 * Starts and stops periodic live reading from a device at a given interval, optionally for given
 * channel infos, and delivers results as Measurements through DataReceived.
 */
using System;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.DeviceCommunication.LiveMeasurement
{
	public interface ILiveMeasurement
	{
		void Start(TimeSpan interval, IDevice device);
		void Start(TimeSpan interval, ChannelInfo[] channelsInfo, IDevice device);

		void Stop();

		bool IsRunning { get; }

		event EventHandler<Measurements> DataReceived;
	}
}
