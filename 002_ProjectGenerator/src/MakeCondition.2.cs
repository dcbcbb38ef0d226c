/*
 * Evaluates and parses make conditions. A MakeConditionGroup combines its own conditions and then
 * its nested groups with either AND or OR. Evaluation short-circuits and shares a cache of
 * results, keyed by condition text, that the caller supplies. AddConditions turns one condition
 * string into one new nested group, splitting on the operator texts that
 * MakeRelationalOperatorExtensions reads from the enum's MakeFileAttribute values.
 */
using RSG.Base.Logging.Universal;
using ProjectGenerator.Independent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectGenerator
{
    public class MakeConditionGroup
    {
        /// <summary>
        /// The logger is static, so each new group replaces the single logger that all groups and
        /// their parsing share.
        /// </summary>
        [field: CopyNotClone]
        static IUniversalLog Log { get; set; }
        public List<MakeCondition> Conditions;
        public List<MakeConditionGroup> ConditionGroups;
        /// <summary>
        /// When true the group passes if any condition or nested group passes; when false all of
        /// them must pass.
        /// </summary>
        public bool Or;

        public MakeConditionGroup(IUniversalLog log)
        {
            ConditionGroups = new List<MakeConditionGroup>();
            Conditions = new List<MakeCondition>();
            Or = false;
            Log = log;
        }

        /// <summary>
        /// Conditions are checked before nested groups, and evaluation stops at the first deciding
        /// result, so later conditions may never run. A result already in the cache under the same
        /// condition text is reused instead of calling Eval again. An empty OR group returns false,
        /// while an empty AND group returns true.
        /// </summary>
        public bool MeetsConditions(Dictionary<string, bool> cache, PropertySetter target)
        {         
            if (Or)
            {
                foreach (var c in Conditions)
                {
                    bool value;
                    if(!cache.TryGetValue(c.Condition, out value))
                    {
                        value = c.Eval(target);
                        cache[c.Condition] = value;
                    }

                    if (value)
                        return true;
                }

                foreach (var cg in ConditionGroups)
                {
                    if (cg.MeetsConditions(cache,target))
                        return true;
                }

                return false;
            }
            else
            {
                foreach (var c in Conditions)
                {
                    bool value;
                    if (!cache.TryGetValue(c.Condition, out value))
                    {
                        value = c.Eval(target);
                        cache[c.Condition] = value;
                    }

                    if (!value)
                        return false;
                }

                foreach (var cg in ConditionGroups)
                {
                    if (!cg.MeetsConditions(cache, target))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only an empty string returns 0 without change; any other input adds a new nested group,
        /// even when nothing in it parses. Mixed AND and OR, or parentheses, are only logged, and
        /// parsing continues. The return is the number of pieces that matched the regex.
        /// </summary>
        public int AddConditions(string compositeConditions, bool or = false)
        {
            var count = 0;

            if (compositeConditions == string.Empty)
            {
                return count;
            }

            // Split and Contains compare these texts ordinally, so an operator written in a
            // different case is not treated as a separator.
            var AND = MakeRelationalOperator.And.EnumToString();
            var OR = MakeRelationalOperator.Or.EnumToString();
            var sAND = new string[] { AND };
            var sOR = new string[] { OR };

            MakeConditionGroup group = new MakeConditionGroup(Log);
            ConditionGroups.Add(group);

            if (compositeConditions.Contains(AND) && compositeConditions.Contains(OR))
            {
                Log.Error("Both {0} and {1} are not supported in condition {2}", AND, OR, compositeConditions);
            }

            if (compositeConditions.Contains("(") || compositeConditions.Contains(")"))
            {
                Log.Error("() is not supported in condition {0}", compositeConditions);
            }

            var subConditions = compositeConditions.Split(sAND, StringSplitOptions.RemoveEmptyEntries);
            foreach(var subCondition in subConditions)
            {
                // check for internal OR
                var internalOrConditions = subCondition.Split(sOR, StringSplitOptions.RemoveEmptyEntries);

                // if there is more than one split of internal OR conditions
                // then we set the MakeConditionGroup to Or
                if (internalOrConditions.Count() > 1)
                {
                    // The flag covers the whole group, so with mixed operators every piece ends up
                    // joined by OR. For example, a string with one OR text and no AND text gives
                    // one part, two pieces, an OR group and a return of 2.
                    group.Or = true;
                }

                foreach(var IOC in internalOrConditions )
                {
                    var match = Makefile.MAKEFILE_INTERNAL_CONDITION_REGEX.Match(IOC.Trim());
                    if(match.Success)
                    {
                        // Group 0 is the whole regex match, passed alongside the three captured
                        // groups.
                        MakeCondition condition = new MakeCondition(Log, match.Groups[0].Value.Trim(), match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim(), match.Groups[3].Value.Trim());
                        group.Conditions.Add(condition);
                        count++;
                    }
                    else
                    {
                        Log.Error("Invalid Condition {0} in {1}", subCondition, subConditions);
                    }
                }
            }

            return count;
        }
    }

    public static class MakeRelationalOperatorExtensions
    {
        /// <summary>
        /// The lookup trims the text and ignores case; unknown text yields Invalid, which is logged
        /// and still returned.
        /// </summary>
        public static MakeRelationalOperator Create(IUniversalLog log, string op)
        {
            MakeRelationalOperator value = cache[op];
            if (value == MakeRelationalOperator.Invalid)
            {
                log.Error("Invalid MakeRelationalOperator {0}", op);
            }

            return value;
        }
        /// <summary>
        /// Returns the MakeFileAttribute text, or an empty string for a member without one.
        /// </summary>
        public static string EnumToString(this MakeRelationalOperator makeRelationalOperator)
        {
            return cache[makeRelationalOperator];
        }
        static CacheEnum<MakeRelationalOperator, MakeFileAttribute> cache = new CacheEnum<MakeRelationalOperator, MakeFileAttribute>(MakeRelationalOperator.Invalid);
    }
}
