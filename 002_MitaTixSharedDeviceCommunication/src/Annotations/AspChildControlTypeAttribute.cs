/*
 * Attaches a child-control tag name and the control type it maps to onto a class, possibly several
 * times; both values are fixed in the constructor and read-only afterwards.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// ASP 控制檔標記語法：描述類別的子控制項標籤及其型別。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AspChildControlTypeAttribute : Attribute
	{
		public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
		{
			TagName = tagName;
			ControlType = controlType;
		}

		[NotNull]
		public string TagName { get; private set; }

		[NotNull]
		public Type ControlType { get; private set; }
	}
}
