/*
 * Writes an Xcode scheme file as XML, using the strings in a SchemeInfo. Export builds the XML
 * declaration and the Scheme root. AddActions then appends the build, test, launch, profile,
 * analyze and archive elements in that fixed order, which is the order they appear in the file.
 * Config becomes buildConfiguration on every action except the build action, and the identifier
 * and name fields go into each BuildableReference through one shared helper. After saving, the
 * output path is added to the caller's collection of exported files.
 */
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace ProjectGenerator.Exporters
{
    class XCodeSchemeExporter
    {
        /// <summary>
        /// Plain carrier of the six strings one scheme needs; any field left unset stays null.
        /// </summary>
        public struct SchemeInfo
        {
            /// <summary>
            /// Parameters map to fields in the order given, and BlueprintIdentifier comes last here
            /// even though BuildableReference writes it second. Positional callers must keep this
            /// order, because all six parameters are strings and a swap still compiles.
            /// </summary>
            public SchemeInfo(string _filePath, string _config, string _buildableName, string _blueprintName, string _XcodeProjName, string _blueprintIdentifier)
            {
                this.OutputFilePath = _filePath;
                this.Config = _config;
                this.BuildableName = _buildableName;
                this.BlueprintName = _blueprintName;
                this.XCodeProjName = _XcodeProjName;
                this.BlueprintIdentifier = _blueprintIdentifier;
            }

            /// <summary>
            /// Full path of the scheme file to create; any existing file at that path is
            /// overwritten.
            /// </summary>
            public string OutputFilePath;
            /// <summary>
            /// Build configuration name copied into buildConfiguration on the test, launch,
            /// profile, analyze and archive actions.
            /// </summary>
            public string Config;
            public string BuildableName;
            public string BlueprintName;
            /// <summary>
            /// Written after the prefix "container:" as ReferencedContainer.
            /// </summary>
            public string XCodeProjName;
            public string BlueprintIdentifier;
        }
            
        /// <summary>
        /// Builds the whole document in memory before touching the disk, so a failure while
        /// building leaves no partial file. The ExportedFile is added to o_filenamesExported only
        /// after Save returns, so an exception while opening or writing leaves the collection
        /// unchanged.
        /// </summary>
        public static void Export(SchemeInfo _info, ICollection<ExportedFile> o_filenamesExported)
        {
            XmlDocument document = new XmlDocument();

            //--xml declaration--
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            // XmlDocument accepts a declaration only as its first node, so it must be appended
            // before the Scheme root. The empty standalone argument leaves standalone out of the
            // declaration.
            document.AppendChild(xmldecl);

            //--scheme root element--
            XmlElement schemeElement = document.CreateElement("Scheme");

            XmlAttribute schemeLastUpgradeVersionAttribute = document.CreateAttribute("LastUpgradeVersion");
            // Both root attribute values are fixed strings and are not taken from SchemeInfo.
            schemeLastUpgradeVersionAttribute.Value = "0640";
            schemeElement.Attributes.Append(schemeLastUpgradeVersionAttribute);

            XmlAttribute schemeVersionAttribute = document.CreateAttribute("version");
            schemeVersionAttribute.Value = "1.3";
            schemeElement.Attributes.Append(schemeVersionAttribute);

            // The root is attached before the actions are added. AddActions only appends children
            // to schemeElement, so swapping these two steps would not change the output.
            document.AppendChild(schemeElement);

            //Actions
            AddActions(ref _info, ref document, ref schemeElement);

            //Create the file, write and close it
            ExportedFile file = new ExportedFile(_info.OutputFilePath);
            // FileMode.Create truncates an existing file or creates a new one, and FileShare.Read
            // lets other readers open the file while it is written.
            using(FileStream outputStream = new FileStream(_info.OutputFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                document.Save(outputStream);
                outputStream.Close();
            }

            // Records the path only. The collection belongs to the caller and is appended to,
            // never cleared.
            o_filenamesExported.Add(file);
        }

        /// <summary>
        /// The call order fixes the order of the action elements under Scheme, because each helper
        /// appends to the end of the parent. SchemeInfo is a struct, so passing it by ref avoids a
        /// copy per call. The document and element are reference types and no helper reassigns
        /// them, so passing them by ref changes nothing.
        /// </summary>
        static void AddActions(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            AddBuildAction(ref _info, ref _doc, ref _parentElement);
            AddTestAction(ref _info, ref _doc, ref _parentElement);
            AddLaunchAction(ref _info, ref _doc, ref _parentElement);
            AddProfileAction(ref _info, ref _doc, ref _parentElement);
            AddAnalyzeAction(ref _info, ref _doc, ref _parentElement);
            AddArchiveAction(ref _info, ref _doc, ref _parentElement);
        }

        /// <summary>
        /// Appends a BuildAction with one BuildActionEntry that sets all five buildFor flags to YES
        /// and points at the target through a BuildableReference.
        /// </summary>
        static void AddBuildAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement buildElement = _doc.CreateElement("BuildAction");
            // Attaching the element before its attributes are set works, because attributes and
            // children added later still serialise with it.
            _parentElement.AppendChild(buildElement);

            XmlAttribute parallelizeBuildablesAtt = _doc.CreateAttribute("parallelizeBuildables");
            parallelizeBuildablesAtt.Value = "YES";
            buildElement.Attributes.Append(parallelizeBuildablesAtt);

            XmlAttribute buildImplicitDependenciesAtt = _doc.CreateAttribute("buildImplicitDependencies");
            buildImplicitDependenciesAtt.Value = "YES";
            buildElement.Attributes.Append(buildImplicitDependenciesAtt);

            XmlElement buildActionEntriesElement = _doc.CreateElement("BuildActionEntries");
            
            XmlElement buildActionEntryElement = _doc.CreateElement("BuildActionEntry");

            // Attributes are appended in the order they are created below, and that is the order
            // they are written in the entry.
            XmlAttribute buildForTestingAtt = _doc.CreateAttribute("buildForTesting");
            XmlAttribute buildForRunningAtt = _doc.CreateAttribute("buildForRunning");
            XmlAttribute buildForProfilingAtt = _doc.CreateAttribute("buildForProfiling");
            XmlAttribute buildForArchivingAtt = _doc.CreateAttribute("buildForArchiving");
            XmlAttribute buildForAnalyzingAtt = _doc.CreateAttribute("buildForAnalyzing");

            buildForTestingAtt.Value = "YES";
            buildForRunningAtt.Value = "YES";
            buildForProfilingAtt.Value = "YES";
            buildForArchivingAtt.Value = "YES";
            buildForAnalyzingAtt.Value = "YES";

            buildActionEntryElement.Attributes.Append(buildForTestingAtt);
            buildActionEntryElement.Attributes.Append(buildForRunningAtt);
            buildActionEntryElement.Attributes.Append(buildForProfilingAtt);
            buildActionEntryElement.Attributes.Append(buildForArchivingAtt);
            buildActionEntryElement.Attributes.Append(buildForAnalyzingAtt);

            // The entry gets its reference first and is then wrapped, giving BuildAction >
            // BuildActionEntries > BuildActionEntry > BuildableReference.
            AddBuildableReference(ref _info, ref _doc, ref buildActionEntryElement);
            buildActionEntriesElement.AppendChild(buildActionEntryElement);
            buildElement.AppendChild(buildActionEntriesElement);
        }
        
        /// <summary>
        /// The only action with no BuildableReference. Testables is written empty, so the scheme
        /// lists no test targets.
        /// </summary>
        static void AddTestAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement testElement = _doc.CreateElement("TestAction");
            _parentElement.AppendChild(testElement);

            XmlAttribute debuggerAtt = _doc.CreateAttribute("selectedDebuggerIdentifier");
            XmlAttribute launcherAtt = _doc.CreateAttribute("selectedLauncherIdentifier");
            XmlAttribute shouldUseLaunchSchemeArgsEnvAtt = _doc.CreateAttribute("shouldUseLaunchSchemeArgsEnv");
            XmlAttribute buildConfigAtt = _doc.CreateAttribute("buildConfiguration");

            // The test and launch actions name the same LLDB debugger and launcher strings.
            debuggerAtt.Value = "Xcode.DebuggerFoundation.Debugger.LLDB";
            launcherAtt.Value = "Xcode.DebuggerFoundation.Launcher.LLDB";
            shouldUseLaunchSchemeArgsEnvAtt.Value = "YES";
            // Config is copied as given, so an empty Config gives an empty buildConfiguration.
            buildConfigAtt.Value = _info.Config;

            testElement.Attributes.Append(debuggerAtt);
            testElement.Attributes.Append(launcherAtt);
            testElement.Attributes.Append(shouldUseLaunchSchemeArgsEnvAtt);
            testElement.Attributes.Append(buildConfigAtt);
            
            XmlElement testableElement = _doc.CreateElement("Testables");
            testElement.AppendChild(testableElement);
        }
        
        /// <summary>
        /// Every launch attribute except buildConfiguration is a fixed string. The runnable
        /// reference is appended before the empty AdditionalOptions element, which fixes that child
        /// order in the output.
        /// </summary>
        static void AddLaunchAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement launchElement = _doc.CreateElement("LaunchAction");
            _parentElement.AppendChild(launchElement);

            XmlAttribute debuggerAtt = _doc.CreateAttribute("selectedDebuggerIdentifier");
            XmlAttribute launcherAtt = _doc.CreateAttribute("selectedLauncherIdentifier");
            XmlAttribute launchStyleAtt = _doc.CreateAttribute("launchStyle");
            XmlAttribute customWorkingDirAtt = _doc.CreateAttribute("useCustomWorkingDirectory");
            XmlAttribute buildConfigAtt = _doc.CreateAttribute("buildConfiguration");
            XmlAttribute ignoresPersistAtt = _doc.CreateAttribute("ignoresPersistentStateOnLaunch");
            XmlAttribute debugDocVersioningAtt = _doc.CreateAttribute("debugDocumentVersioning");
            XmlAttribute allowLocSimAtt = _doc.CreateAttribute("allowLocationSimulation");

            debuggerAtt.Value = "Xcode.DebuggerFoundation.Debugger.LLDB";
            launcherAtt.Value = "Xcode.DebuggerFoundation.Launcher.LLDB";
            // launchStyle and the YES/NO flags are fixed text and are never derived from
            // SchemeInfo.
            launchStyleAtt.Value = "0";
            customWorkingDirAtt.Value = "NO";
            buildConfigAtt.Value = _info.Config;
            ignoresPersistAtt.Value = "NO";
            debugDocVersioningAtt.Value = "YES";
            allowLocSimAtt.Value = "YES";

            launchElement.Attributes.Append(debuggerAtt);
            launchElement.Attributes.Append(launcherAtt);
            launchElement.Attributes.Append(launchStyleAtt);
            launchElement.Attributes.Append(customWorkingDirAtt);
            launchElement.Attributes.Append(buildConfigAtt);
            launchElement.Attributes.Append(ignoresPersistAtt);
            launchElement.Attributes.Append(debugDocVersioningAtt);
            launchElement.Attributes.Append(allowLocSimAtt);
                        
            AddBuildableProductRunnable(ref _info, ref _doc, ref launchElement);

            XmlElement optionsElement = _doc.CreateElement("AdditionalOptions");
            launchElement.AppendChild(optionsElement);
        }
        
        /// <summary>
        /// Same shape as the runnable part of the launch action, but with no AdditionalOptions
        /// element and no debugger or launcher identifiers.
        /// </summary>
        static void AddProfileAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement profileElement = _doc.CreateElement("ProfileAction");
            _parentElement.AppendChild(profileElement);

            XmlAttribute usesLaunchSchemeArgsAtt = _doc.CreateAttribute("shouldUseLaunchSchemeArgsEnv");
            XmlAttribute savedToolAtt = _doc.CreateAttribute("savedToolIdentifier");
            XmlAttribute customWorkingDirAtt = _doc.CreateAttribute("useCustomWorkingDirectory");
            XmlAttribute buildConfigAtt = _doc.CreateAttribute("buildConfiguration");
            XmlAttribute debugDocVersioningAtt = _doc.CreateAttribute("debugDocumentVersioning");

            usesLaunchSchemeArgsAtt.Value = "YES";
            // savedToolIdentifier is written with an empty value rather than left out.
            savedToolAtt.Value = "";
            customWorkingDirAtt.Value = "NO";
            buildConfigAtt.Value = _info.Config;
            debugDocVersioningAtt.Value = "YES";

            profileElement.Attributes.Append(usesLaunchSchemeArgsAtt);
            profileElement.Attributes.Append(savedToolAtt);
            profileElement.Attributes.Append(customWorkingDirAtt);
            profileElement.Attributes.Append(buildConfigAtt);
            profileElement.Attributes.Append(debugDocVersioningAtt);

            AddBuildableProductRunnable(ref _info, ref _doc, ref profileElement);
        }
        
        /// <summary>
        /// The analyze and archive actions carry only buildConfiguration, plus
        /// revealArchiveInOrganizer on the archive action.
        /// </summary>
        static void AddAnalyzeAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement analyzeElement = _doc.CreateElement("AnalyzeAction");
            _parentElement.AppendChild(analyzeElement);

            XmlAttribute buildConfigAtt = _doc.CreateAttribute("buildConfiguration");
            buildConfigAtt.Value = _info.Config;
            analyzeElement.Attributes.Append(buildConfigAtt);
        }
        
        static void AddArchiveAction(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement archiveElement = _doc.CreateElement("ArchiveAction");
            _parentElement.AppendChild(archiveElement);

            XmlAttribute buildConfigAtt = _doc.CreateAttribute("buildConfiguration");
            buildConfigAtt.Value = _info.Config;
            archiveElement.Attributes.Append(buildConfigAtt);

            XmlAttribute revealAtt = _doc.CreateAttribute("revealArchiveInOrganizer");
            revealAtt.Value = "YES";
            archiveElement.Attributes.Append(revealAtt);
        }

        /// <summary>
        /// Shared by the launch and profile actions, so both get an identical
        /// BuildableProductRunnable that wraps a BuildableReference to the same target.
        /// </summary>
        static void AddBuildableProductRunnable(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement runnableElement = _doc.CreateElement("BuildableProductRunnable");
            _parentElement.AppendChild(runnableElement);

            XmlAttribute runnableDebuggingModeAtt = _doc.CreateAttribute("runnableDebuggingMode");
            runnableDebuggingModeAtt.Value = "0";
            runnableElement.Attributes.Append(runnableDebuggingModeAtt);

            AddBuildableReference(ref _info, ref _doc, ref runnableElement);
        }

        /// <summary>
        /// Called three times per scheme: once under the build entry and once under each runnable.
        /// All three references therefore carry the same five values from SchemeInfo.
        /// </summary>
        static void AddBuildableReference(ref SchemeInfo _info, ref XmlDocument _doc, ref XmlElement _parentElement)
        {
            XmlElement referenceElement = _doc.CreateElement("BuildableReference");

            XmlAttribute buildableIdentifierAtt = _doc.CreateAttribute("BuildableIdentifier");
            XmlAttribute blueprintIdentifierAtt = _doc.CreateAttribute("BlueprintIdentifier");
            XmlAttribute buildableNameAtt = _doc.CreateAttribute("BuildableName");
            XmlAttribute blueprintNameAtt = _doc.CreateAttribute("BlueprintName");
            XmlAttribute referencedContainerAtt = _doc.CreateAttribute("ReferencedContainer");
            
            buildableIdentifierAtt.Value="primary";
            blueprintIdentifierAtt.Value = _info.BlueprintIdentifier;
            buildableNameAtt.Value = _info.BuildableName;
            blueprintNameAtt.Value = _info.BlueprintName;
            // For example, an XCodeProjName of "Game.xcodeproj" gives "container:Game.xcodeproj";
            // no separator or path check is added.
            referencedContainerAtt.Value = "container:" + _info.XCodeProjName;

            referenceElement.Attributes.Append(buildableIdentifierAtt);
            referenceElement.Attributes.Append(blueprintIdentifierAtt);
            referenceElement.Attributes.Append(buildableNameAtt);
            referenceElement.Attributes.Append(blueprintNameAtt);
            referenceElement.Attributes.Append(referencedContainerAtt);

            // The reference is attached to its parent only after all five attributes are set.
            _parentElement.AppendChild(referenceElement);
        }
    }


}
