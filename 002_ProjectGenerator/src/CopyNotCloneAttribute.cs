/*
 * Declares an empty marker attribute, put on log properties' backing fields.
 */
using System;

namespace ProjectGenerator
{
    public class CopyNotCloneAttribute : Attribute
    {
        public CopyNotCloneAttribute()
        {
        }
    }
}
