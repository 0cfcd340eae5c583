using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Marks a parameter as a regular expression pattern.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class RegexPatternAttribute : Attribute
	{
	}
}
