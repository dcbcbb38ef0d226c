namespace ProjectGenerator
{
    /// <summary>
    /// Relational Operators used in comparing tokens in make variables.
    /// </summary>
    public enum MakeRelationalOperator
    {
        [MakeFile("==")]
        Equals,

        [MakeFile("!=")]
        NotEquals,

        /// <summary>
        /// =~ and !~ map to Contains and NotContains. &amp;&amp; and || join comparisons but share
        /// this enum.
        /// </summary>
        [MakeFile("=~")]
        Contains,

        [MakeFile("!~")]
        NotContains,

        [MakeFile("&&")]
        And,

        [MakeFile("||")]
        Or,
        [MakeFile("INVALID")]
        Invalid,
    }
}
