// Stand-in for UnityEngine.YieldInstruction: base of what a coroutine may yield to wait.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
