// Stand-in for UnityEngine.ISerializationCallbackReceiver: Resources.Load calls OnAfterDeserialize after filling an object.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
