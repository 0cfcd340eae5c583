using System;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Describes the kind of access for a collection.
	/// </summary>
	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>
		/// The item/collection will not be changed.
		/// </summary>
		None = 0,

		/// <summary>
		/// The collection will be read.
		/// </summary>
		Read = 0b01,

		/// <summary>
		/// The collection's existing data will be modified.
		/// </summary>
		ModifyExistingContent = 0b10,

		/// <summary>
		/// The collection will be updated. The result will be in memory rather than being persisted.
		/// </summary>
		UpdatedContent = ModifyExistingContent | 0b100
	}
}
