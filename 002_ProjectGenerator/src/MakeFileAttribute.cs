/*
 * Attaches text to a member; the enum caches read its Text property.
 */
using System;

namespace ProjectGenerator
{
    public class MakeFileAttribute : Attribute
    {
        public string Text { get; set; }
        public MakeFileAttribute(string text)
        {
            Text = text;
        }
    }
}
