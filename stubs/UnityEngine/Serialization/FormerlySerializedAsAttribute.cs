// Stand-in for Unity's serialization rename attribute.
using System;

namespace UnityEngine.Serialization
{
	/// <summary>
	/// Records a field's earlier serialized name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute { public string oldName { get; } public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}
