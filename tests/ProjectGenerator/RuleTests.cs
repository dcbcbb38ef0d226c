/*
 * Calls the parser types directly, with no workspace or generation run. The ConsoleLog's HasErrors
 * flag tells accepted input from rejected input.
 */
using System.Collections.Generic;
using global::ProjectGenerator;
using global::ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// The rule language the makefiles rest on: assignment tokens and condition groups.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AssignmentTokensOfTheParserReachTheirOperators()
        {
            var log = new ConsoleLog();
            Assert.Equal(MakeAssignmentOperator.Append, MakeAssignmentOperatorExtensions.Create(log, "<<"));
            Assert.Equal(MakeAssignmentOperator.Prepend, MakeAssignmentOperatorExtensions.Create(log, ">>"));
            Assert.Equal(MakeAssignmentOperator.Add, MakeAssignmentOperatorExtensions.Create(log, "+="));
            Assert.Equal(MakeAssignmentOperator.Set, MakeAssignmentOperatorExtensions.Create(log, "="));
            Assert.False(log.HasErrors);
            // An unknown token yields Invalid and logs an error rather than throwing.
            Assert.Equal(MakeAssignmentOperator.Invalid, MakeAssignmentOperatorExtensions.Create(log, "<="));
            Assert.True(log.HasErrors);
        }

        /// <summary>
        /// Each row is evaluated for target Win64 Debug. The first two rows show that Win64
        /// compares as Platform x64. The third holds because ebu matches within Debug. The fourth
        /// fails because Debug equals Debug and contains eb, so both negated tests are false.
        /// </summary>
        [Theory]
        [InlineData("Config == Debug && Platform == x64", true)]
        [InlineData("Config == Debug && Platform == Win64", false)]
        [InlineData("Config == Release || Config =~ ebu", true)]
        [InlineData("Config != Debug || Config !~ eb", false)]
        public void ConditionGroupsJoinWithAndOrOr(string condition, bool met)
        {
            var log = new ConsoleLog();
            var group = new MakeConditionGroup(log);
            group.AddConditions(condition);
            Assert.Equal(met, group.MeetsConditions(new Dictionary<string, bool>(), new Target(log, "Win64", "Debug")));
            Assert.False(log.HasErrors);
        }
    }
}
