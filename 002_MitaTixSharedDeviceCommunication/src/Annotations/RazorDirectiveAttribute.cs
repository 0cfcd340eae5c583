/*
 * Declares a Razor directive at assembly level; the attribute may repeat, and each instance stores
 * one directive string, set by its constructor and read-only afterwards.
 */
using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// Razor 標記語法：在組件上宣告指示詞。
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorDirectiveAttribute : Attribute
	{
		public RazorDirectiveAttribute([NotNull] string directive)
		{
			Directive = directive;
		}

		// ReSharper disable once NotNullMemberIsNotInitialized
		[NotNull]
		public string Directive { get; private set; }
	}
}
