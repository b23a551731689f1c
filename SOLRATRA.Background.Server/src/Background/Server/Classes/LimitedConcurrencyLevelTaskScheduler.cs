using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRATRA.Background.Server.Classes
{
	/// <summary>
	/// Runs queued tasks on the thread pool in the order they were queued, with at most the given
	/// number of them running at once.
	/// </summary>
	public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
	{
		private readonly Queue<Task> tasks = new Queue<Task>();
		private readonly int maximumConcurrencyLevel;
		private int runningWorkers;

		public LimitedConcurrencyLevelTaskScheduler(int maximumConcurrencyLevel)
		{
			this.maximumConcurrencyLevel = maximumConcurrencyLevel;
		}

		public override int MaximumConcurrencyLevel => maximumConcurrencyLevel;

		protected override void QueueTask(Task task)
		{
			lock (tasks)
			{
				tasks.Enqueue(task);

				// A new worker starts only while fewer than the limit are draining the queue.
				if (runningWorkers == maximumConcurrencyLevel)
				{
					return;
				}

				runningWorkers++;
			}

			ThreadPool.UnsafeQueueUserWorkItem(_ => runQueuedTasks(), null);
		}

		private void runQueuedTasks()
		{
			while (true)
			{
				Task task;

				lock (tasks)
				{
					if (tasks.Count == 0)
					{
						runningWorkers--;
						return;
					}

					task = tasks.Dequeue();
				}

				TryExecuteTask(task);
			}
		}

		/// <summary>
		/// Running a task inline would pass the limit and the order, so it is always refused.
		/// </summary>
		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			lock (tasks)
			{
				return tasks.ToArray();
			}
		}
	}
}
