/*
 * Pairs a condition group with a list of actions. Process tests the group against the target
 * through the shared result cache and, only when it passes, runs every action in list order and
 * returns true.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.Collections.Generic;

namespace ProjectGenerator
{
    public class MakeRule
    {
        [field: CopyNotClone]
        private IUniversalLog Log { get; set; }
        public List<MakeAction> Actions { get; set; }
        public MakeConditionGroup ConditionGroup { get; set; }

        public MakeRule(IUniversalLog log)
        {
            Log = log;
            Actions = new List<MakeAction>();
            ConditionGroup = new MakeConditionGroup(Log);
        }

        /// <summary>
        /// A null action or condition is skipped; with no condition the group is an empty AND
        /// group, which always passes.
        /// </summary>
        public MakeRule(IUniversalLog log, MakeAction action, MakeCondition condition)
        {
            Log = log;
            Actions = new List<MakeAction>();
            ConditionGroup = new MakeConditionGroup(Log);

            if (action != null)
            {
                Actions.Add(action);
            }

            if (condition != null)
            {
                ConditionGroup.Conditions.Add(condition);
            }
        }

        public bool Process(Dictionary<string, bool> cache, PropertySetter target)
        {
            if (ConditionGroup.MeetsConditions(cache, target))
            {
                RunActions(target);
                return true;
            }

            return false;
        }

        private void RunActions(PropertySetter target)
        {
            foreach (MakeAction action in Actions)
            {
                action.Run(target);
            }
        }
    }
}
