/*
 * Lets a class carry one or more attribute names it requires; each instance holds a single name,
 * fixed at construction.
 */
using System;

// ReSharper disable InconsistentNaming

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// ASP 控制檔的標記語法：表明類別須要配置的屬性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AspRequiredAttributeAttribute : Attribute
	{
		public AspRequiredAttributeAttribute([NotNull] string attribute)
		{
			Attribute = attribute;
		}

		[NotNull]
		public string Attribute { get; private set; }
	}
}
