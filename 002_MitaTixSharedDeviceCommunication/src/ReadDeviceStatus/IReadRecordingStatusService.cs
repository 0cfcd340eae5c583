/*
 * Reads a device's recording state as one of four values, from not recording to waiting for an
 * event or start time.
 */
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadDeviceStatus
{
	public interface IReadRecordingStatusService
	{
		RecordingStatus ReadRecordingStatus(IDevice device);
	}

	public enum RecordingStatus
	{
		NotRecording = 0x0,
		Recording = 0x1,
		WaitingForEvent = 0x2,
		WaitingForStartTime = 0x3,
	}
}
