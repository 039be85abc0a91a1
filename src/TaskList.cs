using System;
using System.Linq;
using Nest.Core.Domain;
using Nest.Core.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Concurrent;

using IEnumerator = System.Collections.IEnumerator;

/// <summary>
/// Runs queued tasks one at a time on a coroutine. Tasks added since the last pass are sorted by
/// priority before they join the queue, so a higher priority only reorders tasks within the same
/// batch.
/// </summary>
public class TaskList : MonoBehaviour {
    /// <summary>
    /// Tasks run from taskQueue in order. newTasks holds the unsorted batch for the next pass.
    /// cachedTasks holds tasks until ReleaseCache is called.
    /// </summary>
    readonly ConcurrentQueue<Task> taskQueue   = new ConcurrentQueue<Task>();
    readonly List<Tuple<int, Task>> newTasks   = new List<Tuple<int, Task>>();
    readonly List<Tuple<int, Task>> cachedTasks = new List<Tuple<int, Task>>();

    // Data structure for storing tasks

    /// <summary>
    /// Stores task information
    ///
    class Task {
        public readonly Action SyncTask;
        public readonly IEnumerator AsyncTask;
        public readonly bool IsAsync;
        public readonly int Id;

        Task() {
            Id = RNG.NextId;
        }

        public Task(Action syncTask, bool isAsync=false) : this() {
            SyncTask = syncTask;
            IsAsync = isAsync;
            // An async Action runs inside a wrapper that waits one frame before invoking it.
            if (isAsync)
                AsyncTask = SyncTaskHandler();
        }

        public Task(IEnumerator asyncTask) : this() {
            AsyncTask = AsyncTaskHandler(asyncTask);
            IsAsync = true;
        }

        IEnumerator AsyncTaskHandler(IEnumerator task) {
            // Waits one frame, then yields the routine as a nested coroutine, so the queue only
            // moves on once that routine ends.
            yield return null;

            yield return task;
        }

        IEnumerator SyncTaskHandler() {
            yield return null;

            SyncTask();
        }
    }

    // Properties

    /// <summary>
    /// Pause the execution of all tasks
    public bool IsPaused;

    public bool AutoPlay = true;

    /// <summary>
    /// Includes cached tasks, although they never run until ReleaseCache moves them.
    /// </summary>
    public int RemainingTasks {
        get {
            return
                taskQueue.Count +
                newTasks.Count +
                cachedTasks.Count;

        }
    }

    int executedTasks;

    public bool IsPlaying { get; private set; }

    public string currentTaskDebug;

    /// <summary>
    /// Sets name and initiates execution if set to autoplay
    public void Start() {
        name = "TaskList (Ready)";

        if (AutoPlay)
            Play();
    }

    IEnumerator WaitHandler(float time) {
        yield return null;

        yield return new WaitForSeconds(time);
    }
    IEnumerator VisualSequenceHandler(VisualSequence sequence) {
        yield return null;

        var finished = false;
        sequence.Play(() => {
            finished = true;
        });
        yield return new WaitUntil(() => finished);
    }

    /// <summary>
    /// Enqueue a new visual sequence
    /// </summary>
    public void EnqeueVisualSequence(VisualSequence sequence, int priority=1) {
        EnqueueTask(VisualSequenceHandler(sequence), priority);
    }

    /// <summary>
    /// Enqueue a new delay
    /// </summary>
    public void EnqueueDelay(float time, int priority=1) {
        EnqueueTask(WaitHandler(time), priority);
    }

    /// <summary>
    /// Enqueue a new sync or async task
    /// </summary>
    public void EnqueueTask(Action task, int priority = 1, bool isAsync = false) {
        var t = new Task(task, isAsync);
        newTasks.Add(new Tuple<int, Task>(priority, t));
    }

    /// <summary>
    /// Enqueue a new asynchronous task
    /// </summary>
    public void EnqueueTask(IEnumerator task, int priority = 1) {
        var t = new Task(task);
        newTasks.Add(new Tuple<int, Task>(priority, t));
    }

    /// <summary>
    /// Places task in cache. Can be enqueued by calling ReleaseCache
    /// </summary>
    public void CacheTask(Action task, int priority = 1, bool isAsync = false) {
        var t = new Task(task, isAsync);
        cachedTasks.Add(new Tuple<int, Task>(priority, t));
    }

    /// <summary>
    /// Places task in cache. Can be enqueued by calling ReleaseCache
    /// </summary>
    public void CacheTask(IEnumerator task, int priority = 1) {
        var t = new Task(task);
        cachedTasks.Add(new Tuple<int, Task>(priority, t));
    }

    /// <summary>
    /// Release all cached tasks to be enqueued at next available time
    /// </summary>
    public void ReleaseCache() {
        newTasks.AddRange(cachedTasks);
        cachedTasks.Clear();
    }

    // Queue handling

    /// <summary>
    /// Ensures that new tasks are enqueued in correct order
    /// </summary>
    public void SortAndClearRecentTasks() {
        if (!newTasks.Any())
            return;

        // OrderByDescending is stable, so tasks with equal priority keep the order they were added
        // in. For example, A(1), B(3), C(1) are enqueued as B, A, C.
        newTasks.OrderByDescending(t => t.Item1)
                .Select       (t => t.Item2)
                .ToList()
                .ForEach      (t => taskQueue.Enqueue(t));

        newTasks.Clear();
    }

    /// <summary>
    /// Handles the execution of each task
    /// </summary>
    IEnumerator TaskHandler() {
        IsPlaying = true;

        while (true) {
            SortAndClearRecentTasks();

            // Pause is checked only between tasks. A task that has already started runs to its
            // end.
            if (!IsPaused && taskQueue.Any()) {
                if (taskQueue.TryDequeue(out var task)) {
                    executedTasks++;

                    if (task.IsAsync) {
                        // The loop waits for the whole routine before it takes the next task.
                        yield return task.AsyncTask;
                    } else {
                        try {
                            task.SyncTask();
                        } catch(Exception e) {
                            // A failing sync task is logged and the loop goes on to the next task.
                            Debug.LogWarning($"Task failed. ({e.Message + e.StackTrace})");
                        }
                    }
                } else {
                    yield return null;
                }
            } else {
                yield return null;
            }
            var statusText = IsPaused ? "Paused" : IsPlaying ? "Playing" : "Ready";
            // For example, 3 executed and 2 remaining gives "TaskList (Playing) [3/5]".
            name = $"TaskList ({statusText}) [{executedTasks}/{executedTasks + RemainingTasks}]";
        }
    }

    // Public methods

    /// <summary>
    /// Start or resume execution
    /// </summary>
    public void Play() {
        IsPaused = false;
        // A handler that is already running is kept, so an async task that is mid-run goes on.
        // Otherwise any earlier handler is stopped so that two loops never dequeue at once.
        if (IsPlaying)
            return;
        StopAllCoroutines();
        StartCoroutine(TaskHandler());
    }

    /// <summary>
    /// Stop
    /// </summary>
    public void Stop() {
        StopAllCoroutines();
        IsPlaying = false;
        // Only taskQueue is emptied. Pending and cached tasks stay, and they run after the next
        // Play.
        ClearAll();
    }

    /// <summary>
    /// Pause the execution of tasks without losing progress
    /// </summary>
    public void Pause() { IsPaused = true; }

    /// <summary>
    /// Removes all tasks in the task queue.
    /// Internal queue used for tasks sorted by priority is unaffected.
    /// </summary>
    public void ClearAll() {
        while (!taskQueue.IsEmpty) {
            taskQueue.TryDequeue(out _);
        }
    }
}
