using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// ASP 控制檔標記語法：把屬性標記為一種處理方法。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AspMethodPropertyAttribute : Attribute
	{
	}
}
