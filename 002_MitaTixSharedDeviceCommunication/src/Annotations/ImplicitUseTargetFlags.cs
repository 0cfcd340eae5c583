using System;

// ReSharper disable InconsistentNaming

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// This enumeration is used to specify the target for "implicit use".
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>The symbol itself is used.</summary>
		Default = Itself,

		/// <summary>The symbol itself is used.</summary>
		Itself = 1,

		/// <summary>Members of the symbol are used.</summary>
		Members = 2,

		/// <summary>Everything related to the symbol is used.</summary>
		WithMembers = Itself | Members
	}
}
