/*
 * Writes a fixed CMake script for one shared "app" library built from ../src/MainActivity.c, using
 * no project data. Output goes to the path given at construction, replacing any existing file.
 */
using System;
using System.IO;
using ProjectGenerator.Independent;

namespace ProjectGenerator.Exporters
{
    public class AndroidCMakeListsFileExporter : BaseFileExporter
    {
        #region Methods

        public AndroidCMakeListsFileExporter(String filePath)
            : base(filePath)
        {
        }

        public override Boolean Export(String filePath)
        {
            using (this._document = new StreamWriter(this.GetFilePath(), false))
            {
                this.WriteLine("cmake_minimum_required(VERSION 3.4.1)");
                this.WriteLine("");
                this.WriteLine("set(files \"../src/MainActivity.c\")");
                this.WriteLine("add_library(app SHARED ${files})");
                this.WriteLine("");
                this.WriteLine("target_link_libraries(app log android EGL GLESv1_CM GLESv2)");
            }
            return true;
        }

        #endregion
    }
}
