/*
 * Defines the four makefile assignment tokens plus an Invalid fallback, and converts between token
 * strings and enum values through one shared CacheEnum keyed on the MakeFile attributes.
 */
using System;
using RSG.Base.Extensions;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using ProjectGenerator;
using ProjectGenerator.Independent;

namespace ProjectGenerator
{
    #region MakeAssignmentOperator Enum
    public enum MakeAssignmentOperator
    {

        [MakeFile("+=")]
        Add,

        [MakeFile("<<")]
        Append, // Last element of array instead always and is to be left for backwards compatibility`

        [MakeFile(">>")]
        Prepend,

        [MakeFile("=")]
        Set,

        [MakeFile("Inavlid")]
        Invalid
    }
    public static class MakeAssignmentOperatorExtensions
    {
        private static CacheEnum<MakeAssignmentOperator, MakeFileAttribute> cache =
           new CacheEnum<MakeAssignmentOperator, MakeFileAttribute>(MakeAssignmentOperator.Invalid);
        /// <summary>
        /// Invalid is the value handed to the cache at construction. A result of Invalid is logged
        /// but still returned, so callers must check for it.
        /// </summary>
        public static MakeAssignmentOperator Create(IUniversalLog log, String op)
        {
            MakeAssignmentOperator myOperator = cache[op];
            if (myOperator == MakeAssignmentOperator.Invalid)
            {
                log.Error("Invalid MakeAssignmentOperator {0}", op);
            }
            return myOperator;
        }
        /// <summary>
        /// Reverse lookup through the same cache, giving the token text for an operator.
        /// </summary>
        public static String EnumToString(this MakeAssignmentOperator makeAssignmentOperator)
        {
            return cache[makeAssignmentOperator];
        }

    }

    #endregion
}
