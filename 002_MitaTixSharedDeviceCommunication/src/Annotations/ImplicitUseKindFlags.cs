using System;

// ReSharper disable InconsistentNaming

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// This enumeration is used to indicate how a method, class, field or property is referenced by "implicit use".
	/// Can be used independently or in combination with <see cref="ImplicitUseTargetFlags"/>.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>Indicate default behaviour.</summary>
		Default = 7,

		/// <summary>Indicate usage by reading from field/property.</summary>
		Access = 1,

		/// <summary>Indicate usage by writing to field/property.</summary>
		Assign = 2,

		/// <summary>
		/// Indicate usage as constructor with fixed signature.
		/// Includes all implicit assignments from the DI-container.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,

		/// <summary>
		/// Indicate implicit instantiation without reference to a constructor.
		/// E.g. Mapster/AutoFixture.
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}
}
