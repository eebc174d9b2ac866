// Stand-in for U3D.Threading.Tasks.Task: runs the work as a long-running System.Threading.Tasks task.
using System;
using System.Threading.Tasks;

namespace U3D.Threading.Tasks
{
	public class Task
	{
		readonly System.Threading.Tasks.Task task;

		Task(System.Threading.Tasks.Task task)
		{
			this.task = task;
		}

		public static Task Run(Action action)
		{
			return new Task(System.Threading.Tasks.Task.Factory.StartNew(action, System.Threading.CancellationToken.None,
				TaskCreationOptions.LongRunning, TaskScheduler.Default));
		}

		public void Wait()
		{
			task.Wait();
		}
	}
}
