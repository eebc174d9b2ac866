// Stand-in for U3D.Threading.Dispatcher: nothing is ever sent back to the main thread, so there is nothing to set up.
namespace U3D.Threading
{
	public class Dispatcher
	{
		public static void Initialize()
		{
		}
	}
}
