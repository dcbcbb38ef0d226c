/*
 * Holds six lists of solution-wide rules as key/value pairs: project configuration strings and
 * build and deploy flags, each keyed to a regular expression, plus three string-to-string
 * dependency lists.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RSG.Base.Extensions;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using RSG.SourceControl.Perforce;
using System;
using System.Xml.Serialization;
using ProjectGenerator;
using ProjectGenerator.Independent;

namespace ProjectGenerator
{
    public class SolutionRules
    {
        public List<KeyValuePair<String, Regex>> ProjectConfig;
        public List<KeyValuePair<bool, Regex>> Build;
        public List<KeyValuePair<bool, Regex>> Deploy;
        public List<KeyValuePair<String, String>> AutoDepsRules;
        public List<KeyValuePair<String, String>> AutoDepsPathRules;
        public List<KeyValuePair<String, String>> AutoDeps;

        /// <summary>
        /// Every list starts empty rather than null, so callers can add rules or iterate straight
        /// away.
        /// </summary>
        public SolutionRules()
        {
            ProjectConfig = new List<KeyValuePair<string, Regex>>();
            Build = new List<KeyValuePair<bool, Regex>>();
            Deploy = new List<KeyValuePair<bool, Regex>>();
            AutoDepsRules = new List<KeyValuePair<string, string>>();
            AutoDepsPathRules = new List<KeyValuePair<string, string>>();
            AutoDeps = new List<KeyValuePair<string, string>>();
        }
    }

}
