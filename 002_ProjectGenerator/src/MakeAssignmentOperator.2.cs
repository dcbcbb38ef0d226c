using System;

namespace ProjectGenerator {
    /// <summary>
    /// Operators used in assignment for Make Attributes.
    /// </summary>
    /// 
    #region Enum
    public enum MakeAssignmentOperator {
        /// <summary>
        /// The MakeFile strings are the operator tokens. &lt;&lt; maps to Append and &gt;&gt; to
        /// Prepend.
        /// </summary>
        [MakeFile("<<")]
        Append,
        [MakeFile(">>")]
        Prepend,
        [MakeFile("+=")]
        Add,
        [MakeFile("=")]
        Set,

        [MakeFile("INVALID")]
        Invalid,
    }
    #endregion
}
