using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Marks a method as a LINQ tunnel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LinqTunnelAttribute : Attribute
	{
	}
}
