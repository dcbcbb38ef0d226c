/*
 * Generates projects and solutions from the sample inputs and checks them through the XML and text
 * of the written files. The suite's Exporters list picks which Visual Studio versions are written,
 * each adding a suffix such as _2019 to project and solution names. A Rules block in the suite
 * feeds compiler settings into each configuration's ItemDefinitionGroup. Tests cover several
 * areas: the sample library, executable and solution; solution items and missing projects; every
 * rule operator and condition form; each version's toolset and header; C# and environment
 * makefiles; and the errors that stop a run.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Visual Studio projects and solutions from a build suite, makefiles and a .slndef.
    /// </summary>
    public class VisualStudioTests
    {
        /// <summary>
        /// XML namespace of generated projects, needed to look up their elements by name.
        /// </summary>
        private static readonly XNamespace MSBuild = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// Two rules: a warning level for every configuration, and a _DEBUG define added only when
        /// Config is Debug.
        /// </summary>
        private const string RULES = "Rules {\n    Settings.Compiler.WarningLevel = 'Level3'\n    Settings.Compiler.PreprocessorDefinitions[Config == Debug] += '_DEBUG'\n}\n";

        [Fact]
        public void ProjectsAndSolutionComeFromTheMakefilesAndSlndef()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019 VS2019_SLN", rest: RULES));
                var run = ws.Run("suite.build", "mysln.slndef", "lib/mylib.makefile", "exe/myexe.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());

                var lib = XDocument.Load(ws.Full("lib/mylib_2019.vcxproj"));
                // Configuration groups are told apart by their Condition attribute; the Win64
                // platform appears there as x64.
                var debug = lib.Root.Elements(MSBuild + "ItemDefinitionGroup").Single(e => (string)e.Attribute("Condition") == "'$(Configuration)|$(Platform)'=='Debug|x64'");
                // Defines come in order: the makefile's MYLIB_STATIC, the Debug-only rule,
                // __VS2019 for this exporter, then the inherited %(PreprocessorDefinitions).
                Assert.Equal("MYLIB_STATIC;_DEBUG;__VS2019;%(PreprocessorDefinitions)", debug.Descendants(MSBuild + "PreprocessorDefinitions").Single().Value);
                Assert.Equal("Level3", debug.Descendants(MSBuild + "WarningLevel").Single().Value);
                Assert.Equal("StaticLibrary", lib.Descendants(MSBuild + "ConfigurationType").First().Value);
                Assert.Equal("v142", lib.Descendants(MSBuild + "PlatformToolset").First().Value);
                // Maps each compiled source to its PrecompiledHeader value; pch.cpp creates the
                // header and util.cpp uses it.
                var pch = lib.Descendants(MSBuild + "ClCompile").Where(e => e.Attribute("Include") != null).ToDictionary(e => (string)e.Attribute("Include"), e => (string)e.Element(MSBuild + "PrecompiledHeader"));
                Assert.Equal("Create", pch["pch.cpp"]);
                Assert.Equal("Use", pch["util.cpp"]);
                // The project GUID matches lib/mylib.guid beside the makefile, once the braces are
                // trimmed.
                Assert.Equal(ws.Read("lib/mylib.guid").Trim(), lib.Descendants(MSBuild + "ProjectGuid").Single().Value.Trim('{', '}'));
                Assert.Contains(XDocument.Load(ws.Full("lib/mylib_2019.vcxproj.filters")).Descendants(MSBuild + "ClInclude"), e => (string)e.Attribute("Include") == "mylib.h");

                var exe = XDocument.Load(ws.Full("exe/myexe_2019.vcxproj"));
                Assert.Equal("Application", exe.Descendants(MSBuild + "ConfigurationType").First().Value);
                // The executable refers to the library project of the same version by a path
                // relative to exe.
                var reference = exe.Descendants(MSBuild + "ProjectReference").Single(e => e.Attribute("Include") != null);
                Assert.Equal("../lib/mylib_2019.vcxproj", (string)reference.Attribute("Include"));

                string sln = ws.Read("mysln_2019.sln");
                string libGuid = ws.Read("lib/mylib.guid").Trim();
                string exeGuid = ws.Read("exe/myexe.guid").Trim();
                // A solution project line holds the name, the relative project path and the braced
                // GUID.
                Assert.Contains("\"mylib\", \"lib/mylib_2019.vcxproj\", \"{" + libGuid + "}\"", sln);
                // Removing carriage returns lets the regex span lines. The myexe entry must be
                // followed at once by a dependency section naming the library's GUID, as the
                // slndef Dependencies block lists.
                Assert.Matches("\"myexe\", [^\\n]*\\n\\tProjectSection\\(ProjectDependencies\\) = postProject\\n\\t\\t\\{" + libGuid + "\\}", sln.Replace("\r", ""));
                // This Build.0 entry puts myexe's Release x64 configuration in the solution build.
                Assert.Contains("{" + exeGuid + "}.Release|x64.Build.0 = Release|x64", sln);
            }
        }

        [Fact]
        public void ASolutionListsItemsInFoldersWithSpacesAndSkipsAProjectWithNoFile()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019 VS2019_SLN"));
                // A copy of the suite in a folder whose name has a space; the run uses this copy.
                ws.Write("my suite/suite.build", ws.Read("suite.build"));
                // myexe has a guid file, but its makefile is not in this run. The run still
                // succeeds, logs the missing name and leaves myexe out of the solution.
                ws.Write("exe/myexe.guid", "1A622BEE-D45D-4F5C-BFCD-0D90D255123C");
                var run = ws.Run("my suite/suite.build", "lib/mylib.makefile", "mysln.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Contains("A filename in the solution cannot be found : myexe", run.Output);
                string sln = ws.Read("mysln_2019.sln");
                // The suite used for the run is listed as a solution item under its relative path,
                // space intact.
                Assert.Contains("\t\tmy suite/suite.build = my suite/suite.build", sln);
                Assert.Contains("\"mylib\", \"lib/mylib_2019.vcxproj\"", sln);
                Assert.DoesNotContain("\"myexe\"", sln);
            }
        }

        [Fact]
        public void EachOperatorAndConditionReachesTheProject()
        {
            using (var ws = new Workspace())
            {
                // A third configuration, Profile, gives the negated and matching conditions a case
                // where their results differ.
                ws.Write("suite.build", Samples.Suite("VS2019", "NewPlatform Win64 {\n    Config Debug\n    Config Release\n    Config Profile\n}\n",
                    "Rules {\n" +
                    "    Settings.Compiler.WarningLevel = 'Level'\n    Settings.Compiler.WarningLevel << '4'\n" +
                    "    Settings.Compiler.Optimization = 'Speed'\n    Settings.Compiler.Optimization >> 'Max'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions += 'BASE'\n    Settings.Compiler.PreprocessorDefinitions << '_X'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config == Debug] += 'EQ'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config != Debug] += 'NE'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config =~ rof] += 'HAS'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config !~ ebu] += 'HASNOT'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config == Debug && Platform == x64] += 'AND'\n" +
                    "    Settings.Compiler.PreprocessorDefinitions[Config == Debug || Config == Profile] += 'OR'\n" +
                    "    Condition [Config == Release] {\n        Settings.Compiler.PreprocessorDefinitions += 'COND'\n    }\n" +
                    "    Condition [Config != Profile] {\n        Condition [Config == Debug] {\n            Settings.Compiler.PreprocessorDefinitions += 'INNER'\n        }\n" +
                    "        Settings.Compiler.PreprocessorDefinitions += 'OUTER'\n    }\n" +
                    "    Action Settings.Compiler.AdditionalOptions {\n        [Config == Profile] += '/PROFILE'\n        += '/ALL'\n    }\n}\n" +
                    "ExporterRules [Exporter == VS2019] {\n    Settings.Compiler.PreprocessorDefinitions += 'VS2019'\n}\n" +
                    "ExporterRules [Exporter == VS2017] {\n    Settings.Compiler.PreprocessorDefinitions += 'VS2017'\n}\n"));
                ws.Write("r/r.makefile", "Project r\nFiles {\n    r.cpp\n}\n");
                ws.Write("r/r.cpp", "");
                var run = ws.Run("suite.build", "r/r.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());

                // Keys each group by configuration name, taken from the first word after ==' in
                // its Condition. For example, =='Debug|x64' gives Debug.
                var groups = XDocument.Load(ws.Full("r/r_2019.vcxproj")).Root.Elements(MSBuild + "ItemDefinitionGroup")
                    .Where(e => e.Attribute("Condition") != null)
                    .ToDictionary(e => Regex.Match((string)e.Attribute("Condition"), "=='(\\w+)").Groups[1].Value, e => e.Element(MSBuild + "ClCompile"));
                // Debug trace: << appends _X directly onto BASE, giving BASE_X. EQ, AND and OR
                // hold for Debug, and INNER and OUTER apply because Debug is not Profile. VS2019
                // comes from the matching ExporterRules block, while the VS2017 block is skipped.
                Assert.Equal("BASE_X;EQ;AND;OR;INNER;OUTER;VS2019;__VS2019;%(PreprocessorDefinitions)", groups["Debug"].Element(MSBuild + "PreprocessorDefinitions").Value);
                // Release gets NE, HASNOT since ebu does not match it, COND from its block, and
                // OUTER but not INNER.
                Assert.Equal("BASE_X;NE;HASNOT;COND;OUTER;VS2019;__VS2019;%(PreprocessorDefinitions)", groups["Release"].Element(MSBuild + "PreprocessorDefinitions").Value);
                // Profile gets HAS since rof matches it, plus OR. It gets no OUTER because the
                // outer Condition excludes Profile.
                Assert.Equal("BASE_X;NE;HAS;HASNOT;OR;VS2019;__VS2019;%(PreprocessorDefinitions)", groups["Profile"].Element(MSBuild + "PreprocessorDefinitions").Value);
                Assert.Equal("Level4", groups["Debug"].Element(MSBuild + "WarningLevel").Value);
                // >> puts its text before the value, so Speed becomes MaxSpeed.
                Assert.Equal("MaxSpeed", groups["Debug"].Element(MSBuild + "Optimization").Value);
                // Action lines apply in order to one setting and are joined by spaces; the
                // conditioned /PROFILE reaches only Profile.
                Assert.Equal("/PROFILE /ALL %(AdditionalOptions)", groups["Profile"].Element(MSBuild + "AdditionalOptions").Value);
                Assert.Equal("/ALL %(AdditionalOptions)", groups["Release"].Element(MSBuild + "AdditionalOptions").Value);
            }
        }

        [Fact]
        public void EachVisualStudioVersionHasItsToolsetSchemaAndSolutionHeader()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2010 VS2010_SLN VS2012 VS2012_SLN VS2013 VS2013_SLN VS2015 VS2015_SLN VS2017 VS2017_SLN VS2019 VS2019_SLN"));
                var run = ws.Run("suite.build", "lib/mylib.makefile", "exe/myexe.makefile", "mysln.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());

                // One row per exporter pair: toolset, the project's ToolsVersion attribute, and
                // the solution's first two header lines. VS2019 writes no ToolsVersion, so null is
                // expected.
                var expected = new[]
                {
                    new { Version = "2010", Toolset = "v100", ToolsVersion = "4.0", Header = "Format Version 11.00\n# Visual Studio 2010" },
                    new { Version = "2012", Toolset = "v110", ToolsVersion = "4.0", Header = "Format Version 12.00\n# Visual Studio 2012" },
                    new { Version = "2013", Toolset = "v120_xp", ToolsVersion = "4.0", Header = "Format Version 12.00\n# Visual Studio 2013" },
                    new { Version = "2015", Toolset = "v140", ToolsVersion = "14.0", Header = "Format Version 12.00\n# Visual Studio 14" },
                    new { Version = "2017", Toolset = "v141", ToolsVersion = "15.0", Header = "Format Version 12.00\n# Visual Studio 15" },
                    new { Version = "2019", Toolset = "v142", ToolsVersion = (string)null, Header = "Format Version 12.00\n# Visual Studio Version 16" },
                };
                foreach (var version in expected)
                {
                    var project = XDocument.Load(ws.Full("exe/myexe_" + version.Version + ".vcxproj"));
                    Assert.Equal(version.Toolset, project.Descendants(MSBuild + "PlatformToolset").First().Value);
                    // Casting a missing attribute to string gives null, which matches the VS2019
                    // row.
                    Assert.Equal(version.ToolsVersion, (string)project.Root.Attribute("ToolsVersion"));
                    Assert.Contains("__VS" + version.Version + ";", project.Descendants(MSBuild + "PreprocessorDefinitions").First().Value);
                    Assert.Contains("../lib/mylib_" + version.Version + ".vcxproj", project.Descendants(MSBuild + "ProjectReference").Select(e => (string)e.Attribute("Include")));
                    string sln = ws.Read("mysln_" + version.Version + ".sln");
                    // Dropping carriage returns and trimming leading whitespace lets the header
                    // compare as two lines joined by a newline.
                    Assert.StartsWith("Microsoft Visual Studio Solution File, " + version.Header, sln.Replace("\r", "").TrimStart());
                    Assert.Contains("\"exe/myexe_" + version.Version + ".vcxproj\"", sln);
                }
            }
        }

        [Fact]
        public void CSharpSourcesGiveACsprojAndAnEnvironmentGivesAPropertySheet()
        {
            using (var ws = new Workspace())
            {
                // Two project exporters and one solution exporter. Each makefile yields VS2017 and
                // VS2019 projects, but only a VS2019 solution is written.
                ws.Write("suite.build", Samples.Suite("VS2017 VS2019 VS2019_SLN"));
                ws.Write("tools.slndef", "Solution tools {\n    Solution_Configs {\n        Debug\n    }\n    Solution_Platforms {\n        x64\n    }\n    Projects {\n        tool cs/tool\n    }\n" +
                    "    Project_Config_Rules {\n        ^([^:]+):([^:]+):([^:]+) = '(2)|(3)'\n    }\n    Build_Rules {\n        .* = 'true'\n    }\n}\n");
                // This makefile's only source is a .cs file; it is expected to yield a csproj that
                // lists System.Xml as a Reference item.
                ws.Write("cs/tool.makefile", "Project tool\nProjectType Exe\nReferences {\n    System.Xml\n}\nFiles {\n    Program.cs\n}\n");
                ws.Write("cs/Program.cs", "class P { static void Main() {} }\n");
                // An Environment block is expected to yield envlib.props beside the makefile. In
                // it, MY_NAME is a property marked as an environment build macro, and the project
                // imports the props file.
                ws.Write("env/envlib.makefile", "Project envlib\nEnvironment vars {\n    MY_NAME = 'hello'\n}\nFiles {\n    e.cpp\n}\n");
                ws.Write("env/e.cpp", "");
                var run = ws.Run("suite.build", "cs/tool.makefile", "env/envlib.makefile", "tools.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());
                // A second run over the same inputs, with the outputs already on disk, must also
                // succeed.
                var unchanged = ws.Run("suite.build", "cs/tool.makefile", "tools.slndef");
                Assert.True(unchanged.ExitCode == 0, unchanged.ToString());

                Assert.Contains("\"tool\", \"cs/tool_2019.csproj\"", ws.Read("tools_2019.sln"));
                Assert.True(ws.Exists("cs/tool_2017.csproj"));
                var csproj = XDocument.Load(ws.Full("cs/tool_2019.csproj"));
                Assert.Equal("Exe", csproj.Descendants(MSBuild + "OutputType").Single().Value);
                Assert.Contains(csproj.Descendants(MSBuild + "Compile"), e => (string)e.Attribute("Include") == "Program.cs");
                Assert.Contains(csproj.Descendants(MSBuild + "Reference"), e => (string)e.Attribute("Include") == "System.Xml");

                var props = XDocument.Load(ws.Full("env/envlib.props"));
                Assert.Equal("hello", props.Descendants(MSBuild + "MY_NAME").Single().Value);
                Assert.Equal("true", props.Descendants(MSBuild + "BuildMacro").Single().Element(MSBuild + "EnvironmentVariable").Value);
                Assert.Contains(XDocument.Load(ws.Full("env/envlib_2019.vcxproj")).Descendants(MSBuild + "Import"), e => (string)e.Attribute("Project") == "envlib.props");
            }
        }

        [Fact]
        public void MistakesInTheMakefilesFailTheRun()
        {
            using (var ws = new Workspace())
            {
                ws.Write("suite.build", Samples.Suite("VS2019"));
                // Two sources share the file name x.cpp in different folders.
                ws.Write("dupe/dupe.makefile", "Project dupe\nFiles {\n    a/x.cpp\n    b/x.cpp\n}\n");
                ws.Write("dupe/a/x.cpp", "");
                ws.Write("dupe/b/x.cpp", "");
                var dupe = ws.Run("suite.build", "dupe/dupe.makefile");
                Assert.Equal(1, dupe.ExitCode);
                Assert.Contains("Duplicate filenames can lead to object file collisions : x.cpp", dupe.Output);
                // The failing run writes no project for that makefile.
                Assert.False(ws.Exists("dupe/dupe_2019.vcxproj"));

                // Without a Project line the file is rejected as neither project nor solution.
                ws.Write("none/none.makefile", "ProjectType Lib\nFiles {\n    n.cpp\n}\n");
                ws.Write("none/n.cpp", "");
                var none = ws.Run("suite.build", "none/none.makefile");
                Assert.Equal(1, none.ExitCode);
                Assert.Contains("This is not a Project or Solution ( invalid makefile ) no files will be generated.", none.Output);

                // The unknown exporter fails the run even though VS2019 is also listed, and the
                // error names the suite file.
                ws.Write("bad.build", Samples.Suite("VS2022 VS2019"));
                var unknown = ws.Run("bad.build", "none/none.makefile");
                Assert.Equal(1, unknown.ExitCode);
                Assert.Contains("Exporter name VS2022 is not recognised in file bad.build", unknown.Output);
            }
        }
    }
}
