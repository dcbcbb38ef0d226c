/*
 * Extends SettingExtender with three image text settings: output filename, additional sections and
 * title id.
 */
using System;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class Image : SettingExtender
    {
        /// <summary>
        /// All three start as empty strings rather than null.
        /// </summary>
        public Image()
        {
            this.OutputFilename = string.Empty;
            this.AdditionalSections = string.Empty;
            this.TitleId = string.Empty;
        }

        public String OutputFilename
        {
            get;
            set;
        }

        public String AdditionalSections
        {
            get;
            set;
        }

        public String TitleId
        {
            get;
            set;
        }
    }
}
