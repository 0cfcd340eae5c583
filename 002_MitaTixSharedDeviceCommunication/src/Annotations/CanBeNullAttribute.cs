using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// The marked element may hold or return null.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}
}
