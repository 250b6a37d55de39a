using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NetcdfCs.Tests
{
    /// <summary>
    /// Gives each test a temporary folder, and writes the sample file that most tests read.
    /// </summary>
    public abstract class NcTestBase : IDisposable
    {
        protected readonly string m_Folder = Directory.CreateTempSubdirectory("netcdfcs").FullName;

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        protected string PathOf(string name)
        {
            return Path.Combine(m_Folder, name);
        }

        /// <summary>
        /// y = 2, x = 3; global title (char) and version (int); float t(y, x) with units,
        /// double x(x) with axis.
        /// </summary>
        protected string WriteSample(string name, bool isNetCDF4)
        {
            string path = PathOf(name);
            using (var file = new NcFile())
            {
                file.Create(path, isNetCDF4, true, 6);
                file.AddDimension("y", 2);
                file.AddDimension("x", 3);
                file.AddAttribute("title", NcType.NC_CHAR, "sample");
                file.AddAttribute("version", NcType.NC_INT, 2);
                var t = file.AddVariable("t", NcType.NC_FLOAT, new[] { 0, 1 });
                t.AddAttribute("units", NcType.NC_CHAR, "K");
                file.AddVariableData(t, new float[] { 0, 1, 2, 3, 4, 5 });
                var x = file.AddVariable("x", NcType.NC_DOUBLE, 1);
                x.AddAttribute("axis", NcType.NC_CHAR, "X");
                file.AddVariableData(x, new double[] { 10, 20, 30 });
                file.SaveDefinitions();
                file.SaveVariableData();
            }
            return path;
        }

        /// <summary>
        /// Opens a file read-only and loads its definitions.
        /// </summary>
        protected static NcFile OpenLoaded(string path)
        {
            var file = new NcFile();
            file.Open(path);
            file.LoadDefinitions();
            return file;
        }

        /// <summary>
        /// Runs a tool of netcdf-bin (ncgen, ncdump) and returns what it printed.
        /// </summary>
        protected static string Run(string tool, params string[] args)
        {
            var info = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true };
            using var process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
