namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Small inputs: a build suite, a library, an executable that links it, and a solution of both.
    /// </summary>
    static class Samples
    {
        /// <summary>
        /// A PNG of one colour, width by height pixels.
        /// </summary>
        public static void Png(Workspace ws, string relative, int width, int height)
        {
            var path = ws.Full(relative);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public const string Win64 = "NewPlatform Win64 {\n    Config Debug\n    Config Release\n}\n";

        public static string Suite(string exporters, string platforms = Win64, string rest = "")
        {
            return "Exporters {\n" + exporters.Replace(" ", "\n") + "\n}\n" + platforms + rest;
        }

        /// <summary>
        /// lib/mylib (a library with a header, two sources and a PCH) and exe/myexe linking it, and
        /// mysln.slndef holding both; the build suite is suite.build.
        /// </summary>
        public static void Write(Workspace ws, string suite)
        {
            ws.Write("suite.build", suite);
            ws.Write("lib/mylib.makefile", "Project mylib\nProjectType Lib\nDefine MYLIB_STATIC\nIncludePath .\nFiles {\n    mylib.h\n    pch.cpp\n    mylib.cpp\n    util.cpp\n}\n");
            ws.Write("lib/mylib.h", "int f();\n");
            ws.Write("lib/pch.cpp", "#include \"mylib.h\"\n");
            ws.Write("lib/mylib.cpp", "int f() { return 1; }\n");
            ws.Write("lib/util.cpp", "int g() { return 2; }\n");
            ws.Write("exe/myexe.makefile", "Project myexe\nProjectType Exe\nIncludePath ../lib\nFiles {\n    main.cpp\n}\nLibraries {\n    ../lib/mylib\n}\n");
            ws.Write("exe/main.cpp", "int main() { return 0; }\n");
            ws.Write("mysln.slndef", "Solution mysln {\n    Solution_Configs {\n        Debug\n        Release\n    }\n    Solution_Platforms {\n        x64\n    }\n" +
                "    Projects {\n        mylib lib/mylib\n        myexe exe/myexe {\n            Dependencies {\n                mylib lib/mylib\n            }\n        }\n    }\n" +
                "    Project_Config_Rules {\n        ^([^:]+):([^:]+):([^:]+) = '(2)|(3)'\n    }\n    Build_Rules {\n        .* = 'true'\n    }\n}\n");
        }
    }
}
