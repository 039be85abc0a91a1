using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UntamedTactics.Overworld.Domain.Other;

namespace UntamedTactics.Overworld.Domain
{
    /// <summary>
    /// Keeps the achievements and their progress; a storefront subclass builds the list and
    /// reports progress and unlocks to the store. The list is built on first use, not in the
    /// constructor, so a subclass can set its own fields first.
    /// </summary>
    public abstract class BaseAchievementsController
    {
        /// <summary>
        /// The attribute under which an achievement keeps its current progress.
        /// </summary>
        public const string ProgressKey = "Progress";

        protected readonly ISessionController sessionController;

        protected List<Achievement> Achievements { get; } = new List<Achievement>();

        /// <summary>
        /// Raised with the achievement name when it is completed.
        /// </summary>
        public Action<string> OnCompleteAchievement;

        /// <summary>
        /// Raised with the achievement name, its new progress and its maximum.
        /// </summary>
        public Action<string, int, int> OnProgressAchievement;

        private bool constructed;

        protected BaseAchievementsController(ISessionController sessionController)
        {
            this.sessionController = sessionController;
        }

        /// <summary>
        /// Fills Achievements.
        /// </summary>
        protected abstract void ConstructAchievements();

        /// <summary>
        /// Reports the progress of a multi-step achievement to the store.
        /// </summary>
        protected abstract void UpdateAchievement(string name, int progress, int maxProgress);

        /// <summary>
        /// Reports a single-step achievement as unlocked to the store.
        /// </summary>
        protected abstract void CompleteAchievement(string name);

        /// <summary>
        /// The progress the store holds for the achievement.
        /// </summary>
        public abstract Task<int> GetAchievementProgressAsync(string name);

        /// <summary>
        /// Reads every achievement's progress from the store and marks those at their maximum as
        /// complete. A task handed back unstarted is run here.
        /// </summary>
        public void SyncAchievements()
        {
            EnsureConstructed();

            foreach (var achievement in Achievements.Where(a => a != null).ToList())
            {
                var task = GetAchievementProgressAsync(achievement.Name);
                if (task == null)
                {
                    continue;
                }

                if (task.Status == TaskStatus.Created)
                {
                    task.RunSynchronously();
                }

                var progress = task.Result;
                achievement.UpdateValue(ProgressKey, progress);
                achievement.IsComplete = achievement.IsComplete || progress >= achievement.MaxProgress;
            }
        }

        /// <summary>
        /// The achievement with this name (the name of its type), or null.
        /// </summary>
        public Achievement GetAchievement(string name)
        {
            EnsureConstructed();

            return Achievements.FirstOrDefault(a => a != null && (a.Name == name || a.AchievementId.ToString() == name));
        }

        /// <summary>
        /// Adds progress to an achievement that is not complete yet, reports it, and completes the
        /// achievement when the progress reaches its maximum.
        /// </summary>
        public void ProgressAchievement(Achievement.AchievementType type, int amount)
        {
            var achievement = GetAchievement(type.ToString());
            if (achievement == null || achievement.IsComplete)
            {
                return;
            }

            var name = type.ToString();
            var maxProgress = Math.Max(1, achievement.MaxProgress);
            var progress = Math.Min(maxProgress, Math.Max(0, achievement.GetValue<int>(ProgressKey) + amount));
            achievement.UpdateValue(ProgressKey, progress);

            if (maxProgress > 1)
            {
                UpdateAchievement(name, progress, maxProgress);
            }

            OnProgressAchievement?.Invoke(name, progress, maxProgress);

            if (progress >= maxProgress)
            {
                if (maxProgress == 1)
                {
                    CompleteAchievement(name);
                }

                OnCompleteAchievement?.Invoke(name);
                achievement.IsComplete = true;
            }
        }

        private void EnsureConstructed()
        {
            if (constructed)
            {
                return;
            }

            constructed = true;
            ConstructAchievements();
        }
    }
}
