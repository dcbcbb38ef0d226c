namespace ProjectGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using RSG.Base.Logging.Universal;

    /**
     * Utility to simply run tasks but only has n instanced running at once
     * this way we don't get issues where too many processes are up trying
     * to do stuff at once which can cause IO/CPU starvation and
     * IO deadlocks (due to the file size of large projects pushing past the write buffer size)
     */
    public class BuildTask
    {
        /// <summary>
        /// Holds only dependencies that were queued or running when added; CanRunTask drops entries
        /// as they finish.
        /// </summary>
        public List<BuildTask> dependencies = new List<BuildTask>();
        public delegate void OnCompelteDelegate(BuildTask t);
        public OnCompelteDelegate OnComplete;

        public Task task;
        public string name;

        public BuildTask(Task t, string inName)
        {
            task = t;
            name = inName;
        }
    };

    public class Tasker
    {
        IUniversalLog log;
        List<BuildTask> tasks = new List<BuildTask>();

        /// <summary>
        /// Half the logical cores; a machine with one core gives zero, and FillUp then never starts
        /// anything.
        /// </summary>
        private int maxThreads = Environment.ProcessorCount / 2;
        List<BuildTask> running = null;

        private bool setConsoleTitle = true;

        public Tasker(IUniversalLog inLog)
        {
            log = inLog;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                log.Debug("Tasker: Limiting threads to {0} due to being debugged.", maxThreads);
            }

            // Sized to maxThreads only as an initial capacity; the limit is enforced in FillUp.
            running = new List<BuildTask>(maxThreads);
        }

        /// <summary>
        /// Add task after another set of pre-existing tasks
        /// </summary>
        /// <param name="preTasks">Pre-existing tasks to follow</param>
        /// <param name="t">Task to do work</param>
        /// <param name="name">Task name</param>
        /// <param name="onComplete">On complete callback</param>
        /// <returns>The build task created</returns>
        public BuildTask AddTaskAfter(Task[] preTasks, Task t, string name, BuildTask.OnCompelteDelegate onComplete = null)
        {
            log.Debug("Task adding {0}", name);
            var task = new BuildTask(t, name);
            if (onComplete != null)
            {
                task.OnComplete += onComplete;
            }

            // The continuation refills the free slot, so queued work starts as soon as any task
            // finishes without waiting for WaitAll.
            t.ContinueWith(action =>
            {
                if (task.OnComplete != null)
                {
                    task.OnComplete(task);
                }

                log.Debug("Task finished {0}", name);
                FillUp();
            });

            // Tasks must be added unstarted; FillUp calls Start on them, which throws on a task
            // that is already running.
            lock (tasks)
            {
                int target = preTasks.Length;
                int index = -1;

                int foundCount = 0; // if we find all of our tasks then break out of the loop
                int count = 0; // our index while we run
                if (preTasks.Length > 0)
                {
                    foreach (BuildTask buildTask in tasks)
                    {
                        foreach (var subtask in preTasks)
                        {
                            if ((object)subtask == (object)buildTask.task)
                            {
                                index = count;
                                foundCount++;
                                task.dependencies.Add(buildTask);
                                break;
                            }
                        }

                        if (foundCount == target)
                        {
                            break;
                        }

                        count++;
                    }
                }

                // When a preceding task is still queued the new one goes right after the last
                // match found; otherwise it goes to the end.
                if (index >= 0)
                {
                    tasks.Insert(index + 1, task);
                }
                else
                {
                    tasks.Add(task);
                }

                lock (running)
                {
                    task.dependencies.AddRange(running.Where(a => preTasks.Any(p => (object)p == (object)a.task)));
                }
            }
            FillUp();

            return task;
        }

        /// <summary>
        /// Add general task, it must have no dependents
        /// </summary>
        /// <param name="t">Task to do work</param>
        /// <param name="name">Task name</param>
        /// <param name="onComplete">On complete callback</param>
        /// <returns>The build task created</returns>
        public BuildTask AddTask(Task t, string name, BuildTask.OnCompelteDelegate onComplete = null)
        {
            log.Debug("Task adding {0}", name);
            var task = new BuildTask(t, name);
            if (onComplete != null)
            {
                task.OnComplete += onComplete;
            }

            t.ContinueWith(action =>
            {
                if (task.OnComplete != null)
                {
                    task.OnComplete(task);
                }

                log.Debug("Task finished {0}", name);
                FillUp();
            });

            lock (tasks)
            {
                tasks.Add(task);
            }

            FillUp();
            return task;
        }

        /// <summary>
        /// Add general task with dependents
        /// </summary>
        /// <param name="t">Task to do work</param>
        /// <param name="name">Task name</param>
        /// <param name="dependentTasks">Tasks that we depend on</param>
        /// <param name="onComplete">On complete callback</param>
        /// <returns>The build task created</returns>
        public BuildTask AddTask(Task t, string name, List<Task> dependentTasks, BuildTask.OnCompelteDelegate onComplete = null)
        {
            log.Debug("Task adding {0}", name);
            var task = new BuildTask(t, name);
            if (onComplete != null)
            {
                task.OnComplete += onComplete;
            }

            // Only dependencies still queued or running are recorded; one that already finished or
            // was never added is just logged and ignored.
            foreach (Task th in dependentTasks)
            {
                if (th != null)
                {
                    BuildTask tho = null;
                    lock (tasks)
                    {
                        lock (running)
                        {
                            tho = tasks.FirstOrDefault(a => (object)a.task == (object)th);
                            if (tho == null)
                            {
                                tho = running.FirstOrDefault(a => (object)a.task == (object)th);
                            }
                        }
                    }

                    if (tho == null)
                    {
                        log.Debug("Task adding {0} but one of is dependencies is missing", name);
                    }
                    else
                    {
                        task.dependencies.Add(tho);
                    }
                }
            }

            // The continuation is attached before queueing so completion is never missed even if
            // FillUp starts the task at once.
            t.ContinueWith(action =>
            {
                if (task.OnComplete != null)
                {
                    task.OnComplete(task);
                }

                log.Debug("Task finished {0}", name);
                FillUp();
            });

            lock (tasks)
            {
                tasks.Add(task);
            }
            FillUp();
            return task;
        }

        // NOTE: this is locked for the delegate execute, so careful what you do ifnyou invoke while processing this
        public delegate void OnFindDelegate(BuildTask t);

        /// <summary>
        /// Find a task
        /// </summary>
        /// <param name="name">Name of task to find</param>
        /// <param name="onFind">Callback if task found, it will be locked if this function called</param>
        /// <returns>The task if found, null otherwise</returns>
        public BuildTask FindTask(string name, OnFindDelegate onFind)
        {
            BuildTask task = null;

            lock (tasks)
            {
                lock (running)
                {
                    task = tasks.FirstOrDefault(a => string.Compare(a.name, name, true) == 0);
                    if (task == null)
                    {
                        task = running.FirstOrDefault(a => string.Compare(a.name, name, true) == 0);
                    }

                    if (task != null && onFind != null)
                    {
                        onFind(task);  // NOTE: this means we block the main thread and or running tasks, be quick/careful!
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Drains every finished task from running, logging the inner exception of faulted ones, so
        /// their slots are free before FillUp fills them.
        /// </summary>
        private void CheckCompleted()
        {
            int removed = -1;
            do
            {
                lock (running)
                {
                    do
                    {
                        var subtaskRunning = running.Select(a => a.task).ToArray();
                        // A timeout of zero only polls; it returns -1 as soon as nothing has
                        // finished.
                        removed = Task.WaitAny(subtaskRunning, 0);
                        if (removed >= 0)
                        {
                            if (subtaskRunning[removed].Exception != null)
                            {
                                var r = subtaskRunning[removed];
                                log.ToolException(r.Exception.InnerException, "Task exception");
                            }
                            running.RemoveAt(removed);
                        }
                    } while (removed >= 0);
                }
            } while (removed >= 0);
        }

        /// <summary>
        /// Called from every add and every completion, possibly on several threads at once; the
        /// locks on tasks then running keep the two lists consistent.
        /// </summary>
        private void FillUp()
        {
            CheckCompleted();

            lock (tasks)
            {
                lock (running)
                {
                    // Check for threads that are working on their own
                    for (int i = 0; i < tasks.Count && running.Count < maxThreads; i++)
                    {
                        for (int index = i; index < tasks.Count; index++)
                        {
                            BuildTask t = tasks[index];
                            if (CanRunTask(t))
                            {
                                log.Debug("Task starting {0}", t.name);

                                tasks.RemoveAt(index);

                                lock (running)
                                {
                                    running.Add(t);
                                }
                                t.task.Start();
                                break;
                            }
                        }
                    }
                }
            }

            if (setConsoleTitle)
            {
                Console.Title = string.Format("{0}-{1} tasks", running.Count, tasks.Count);
            }
        }

        /// <summary>
        /// A dependency blocks only while it is still queued or running; finished ones are removed
        /// so later checks are cheaper.
        /// </summary>
        private bool CanRunTask(BuildTask task)
        {
            bool canRun = true;

            lock (tasks)
            {
                for (int i = 0; i < task.dependencies.Count; i++)
                {
                    var subtask = task.dependencies[i];
                    bool remove = true;
                    lock (tasks)
                    {
                        lock (running)
                        {
                            if (running.Exists(a => (object)a.task == (object)subtask.task))
                            {
                                canRun = false;
                                remove = false;
                            }
                        }

                        lock (tasks)
                        {
                            if (remove)
                            {
                                if (tasks.Exists(a => (object)a.task == (object)subtask.task))
                                {
                                    canRun = false;
                                    remove = false;
                                }
                            }
                        }

                        if (remove)
                        {
                            // no need to search for it again at this point
                            task.dependencies.RemoveAt(i);
                            // Step back because RemoveAt shifted the next dependency into slot i.
                            i--;
                        }
                    }
                }
            }

            return canRun;
        }

        /// <summary>
        /// Runs until both lists are empty; if tasks remain queued but none can start, the loop
        /// keeps warning rather than ending.
        /// </summary>
        public void WaitAll()
        {
            while ((tasks.Count + running.Count) != 0)
            {
                FillUp();

                if (running.Count == 0 && tasks.Count > 0)
                {
                    log.Warning("Tasker is starving for some reason");
                }

                if (running.Count > 0 || ((tasks.Count + running.Count) > 0))
                {
                    log.Debug("Task running {0}, total {1}", running.Count, (tasks.Count + running.Count));
                }

                CheckCompleted();

                List<Task> subtaskRunning = new List<Task>();
                lock (running)
                {
                    subtaskRunning.AddRange(running.Select(a => a.task));
                }

                // Blocks until some running task finishes, then loops to refill the free slots.
                Task.WaitAny(subtaskRunning.ToArray());
            }

            log.Debug("Tasker complete");
        }
    }
}
