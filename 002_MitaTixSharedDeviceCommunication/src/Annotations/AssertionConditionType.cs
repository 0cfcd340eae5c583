// ReSharper disable InconsistentNaming

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Specifies the condition checked by an assertion parameter.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>The parameter is expected to be true.</summary>
		IS_TRUE = 0,

		/// <summary>The parameter is expected to be false.</summary>
		IS_FALSE = 1,

		/// <summary>The parameter is expected to be null.</summary>
		IS_NULL = 2,

		/// <summary>The parameter is expected to be not null.</summary>
		IS_NOT_NULL = 3,
	}
}
