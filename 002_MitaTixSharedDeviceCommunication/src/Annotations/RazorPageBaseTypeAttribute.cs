/*
 * Names, at assembly level and possibly several times, the base type for Razor files, with an
 * optional page name.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Razor 標記語法：描述 Razor 檔的父型別。
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorPageBaseTypeAttribute : Attribute
	{
		public RazorPageBaseTypeAttribute([NotNull] string baseType)
		{
			BaseType = baseType;
		}

		/// <summary>
		/// PageName stays null when the single-argument constructor is used, which is why it alone
		/// is marked as possibly null.
		/// </summary>
		public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
		{
			BaseType = baseType;
			PageName = pageName;
		}

		[NotNull]
		public string BaseType { get; private set; }

		[CanBeNull]
		public string PageName { get; private set; }
	}
}
