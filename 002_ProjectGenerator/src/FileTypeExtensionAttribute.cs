namespace ProjectGenerator
{
    using System;

    /// <summary>
    /// The path token attribute class
    /// </summary>
    public class FileTypeExtensionAttribute : Attribute
    {
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// The text is the key the extension cache matches names against.
        /// </summary>
        public FileTypeExtensionAttribute(string text)
        {
            this.Text = text;
        }
    }
}
