/*
 * Marks a property as a type reference and records one flag, fixed at construction, saying whether
 * constructor references are to be created.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// ASP 控制檔標記語法：指出屬性是種型別參照。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AspTypePropertyAttribute : Attribute
	{
		public AspTypePropertyAttribute(bool createConstructorReferences)
		{
			CreateConstructorReferences = createConstructorReferences;
		}

		public bool CreateConstructorReferences { get; private set; }
	}
}
