// Stand-in for UnityEngine.SerializeField: marks a private field as serialized (Instantiate copies it, Resources.Load fills it).
namespace UnityEngine
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class SerializeField : System.Attribute
	{
	}
}
