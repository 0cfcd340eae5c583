using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Marks a parameter as the condition of an assertion.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AssertionConditionAttribute : Attribute
	{
		public AssertionConditionAttribute(AssertionConditionType conditionType)
		{
			ConditionType = conditionType;
		}

		/// <summary>
		/// Set only through the constructor, so it cannot change after the attribute is built.
		/// </summary>
		public AssertionConditionType ConditionType { get; private set; }
	}
}
