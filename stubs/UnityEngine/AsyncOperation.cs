// Stand-in for UnityEngine.AsyncOperation: a pending scene load; done once it is allowed to activate and has loaded.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		internal int startFrame;
		bool m_AllowSceneActivation = true;

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		internal bool isDone;
	}
}
