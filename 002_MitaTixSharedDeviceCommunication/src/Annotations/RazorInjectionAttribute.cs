/*
 * Declares at assembly level, repeatably, an injected type and its field name; both are plain
 * strings, so the type is named rather than held as a Type object.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Razor 標記語法：在組件上宣告注入的型別與欄位名稱。
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorInjectionAttribute : Attribute
	{
		public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
		{
			Type = type;
			FieldName = fieldName;
		}

		[NotNull]
		public string Type { get; private set; }

		[NotNull]
		public string FieldName { get; private set; }
	}
}
