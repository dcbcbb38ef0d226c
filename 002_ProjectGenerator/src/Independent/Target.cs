/*
 * Describes one build target: a configuration on a platform, with its language, settings, scratch
 * data, project type and Xcode settings. The logging constructor starts a target as an active
 * library with no language. The parameterless one sets no properties, leaving them for the JSON
 * reader.
 */
using RSG.Base.Logging.Universal;
using System;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class Target : PropertySetter
    {
        public Target(IUniversalLog log, String platform, String config)
            : base(log)
        {
            Log = log;
            ProjectType = new ProjectType(ProjectType.StandardValues.Lib);
            // The platform string is turned into a Platform value through
            // PlatformExtensions.Create, using the log just stored.
            Platform = PlatformExtensions.Create(Log, platform);
            Config = config;
            Language = ProjectGenerator.Language.None;
            Settings = new Settings();
            Scratch = new Scratch();
            ScratchList = new ScratchList();
            Active = true;    
            XCodeSettings = new XCodeSettings();
        }

        /// <summary>
        /// For reading a target back from JSON; the properties are then set one by one.
        /// </summary>
        public Target()
            : base(null)
        {
        }

        public String Name
        {
            // Joins the configuration and platform text with '|', so config "Debug" gives "Debug|"
            // followed by the platform's string form.
            get { return Config + "|" + PlatformExtensions.EnumToString(Platform); }
        }

        public Platform Platform { get; set; }

        public String Config { get; set; }

        public Language Language { get; set; }

        public Settings Settings { get; set; }

        public ProjectType ProjectType { get; set; }

        public Exporter Exporter { get; set; }

        public Boolean Active { get; set; }


        [field: CopyNotClone]
        private IUniversalLog Log { get; set; }

        public XCodeSettings XCodeSettings { get; set; }
    }
}
