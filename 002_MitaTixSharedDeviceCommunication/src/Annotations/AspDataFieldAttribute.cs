using System;

namespace MitaTix.Shared.DeviceCommunication.Annotations
{
	/// <summary>
	/// ASP 控制檔的語法標記：將屬性或方法標記為資料欄位。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class AspDataFieldAttribute : Attribute
	{
	}
}
