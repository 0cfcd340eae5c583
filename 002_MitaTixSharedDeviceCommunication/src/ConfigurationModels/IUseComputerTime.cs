/*
 * Lets a model be handed a computer time as a DateTime.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels
{
	public interface IUseComputerTime
	{
		void UpdateComputerTime(DateTime time);
	}
}
