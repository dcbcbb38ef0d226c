/*
 * Holds one string key/value pair, which the constructor sets to the default pair whose key and
 * value are both null.
 */
namespace ProjectGenerator
{
    using System.Collections.Generic;

    /// <summary>
    /// The embedded lib platform scope
    /// </summary>
    public class EmbeddedLibPlatformScope
    {
        public EmbeddedLibPlatformScope()
        {
            this.EmbeddedLibPlatform = new KeyValuePair<string, string>();
        }

        public KeyValuePair<string, string> EmbeddedLibPlatform
        {
            get;
            set;
        }
    }
}
