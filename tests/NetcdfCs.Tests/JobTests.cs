/*
 * Exercises NcFile, its variables and Api end to end. Most tests write the shared sample through
 * the base class, reopen it with OpenLoaded and compare what comes back, and some check the file
 * on disk with ncdump or ncgen. Writing always follows one order: Create, then add dimensions,
 * attributes and variables in memory, then SaveDefinitions, then SaveVariableData or the
 * per-variable Save calls. Reading opens the file and calls LoadDefinitions before any lookup.
 * Data reaches a variable's Values only through a Load call that is given the open file's NcId.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NetcdfCs.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, through NcFile and Api as a caller uses them.
    /// </summary>
    public class JobTests : NcTestBase
    {
        /// <summary>
        /// Runs once per format: a NetCDF-4 sample reads back as Netcdf4Classic and a classic one
        /// reads back as Classic.
        /// </summary>
        [Theory]
        [InlineData(true, Api.FileFormat.Netcdf4Classic)]
        [InlineData(false, Api.FileFormat.Classic)]
        public void Job1_CreateWritesDefinitionsAndData(bool isNetCDF4, Api.FileFormat format)
        {
            string path = WriteSample("sample.nc", isNetCDF4);

            using (var file = OpenLoaded(path))
            {
                Assert.Equal(format, file.Format);
                Assert.Equal(3, file.GetDimension("x").Length);
                // Char attributes load as byte arrays, and ByteToString turns them back into text.
                Assert.Equal("sample", Util.ByteToString((byte[])file.GetAttribute("title").Values));
                Assert.Equal(new[] { 2 }, file.GetAttribute("version").Values);
                var t = file.GetVariable("t");
                Assert.Equal(new[] { "y", "x" }, t.Dimensions.Select(d => d.Name));
                t.LoadData(file.NcId);
                // Values come back in row-major order, the same flat order that AddVariableData
                // was given.
                Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5 }, t.Values);
                var x = file.GetVariable("x");
                x.LoadData(file.NcId);
                Assert.Equal(new double[] { 10, 20, 30 }, x.Values);
            }
            // NetCDF-4 variables of rank > 1 are deflated at the level given.
            string header = Run("ncdump", "-hs", path);
            Assert.Equal(isNetCDF4, header.Contains("t:_DeflateLevel = 6"));

            // Create(path) overwrites by default.
            using (var file = new NcFile())
            {
                // Creating over the same path and saving no definitions leaves a file without t.
                file.Create(path);
                file.SaveDefinitions();
            }
            Assert.DoesNotContain("float t", Run("ncdump", "-h", path));
        }

        [Fact]
        public void Job2_OpenLoadsDefinitionsAndLooksThemUp()
        {
            string path = WriteSample("sample.nc", true);

            using var file = new NcFile();
            // Open alone sets FilePath, NcId and Format, before LoadDefinitions is called.
            file.Open(path, Api.FileMode.NoWrite);
            Assert.Equal(path, file.FilePath);
            Assert.NotEqual(-1, file.NcId);
            Assert.Equal(Api.FileFormat.Netcdf4Classic, file.Format);
            file.LoadDefinitions();
            // Indexes follow definition order, so dimension 1 is x, variable 0 is t and global
            // attribute 1 is version; a name lookup that finds nothing returns null.
            Assert.Equal(2, file.GetDimensionCount());
            Assert.Equal("x", file.GetDimension(1).Name);
            Assert.Equal(2, file.GetDimension("y").Length);
            Assert.Null(file.GetDimension("z"));
            Assert.Equal(2, file.GetVariableCount());
            Assert.Equal("t", file.GetVariable(0).Name);
            Assert.Null(file.GetVariable("z"));
            Assert.Equal(2, file.GetAttributeCount());
            Assert.Equal("version", file.GetAttribute(1).Name);
            Assert.Null(file.GetAttribute("z"));
            var x = file.GetVariable("x");
            Assert.Equal(NcType.NC_DOUBLE, x.Type);
            Assert.Equal("axis", x.GetAttribute(0).Name);
            Assert.Equal("X", Util.ByteToString((byte[])x.GetAttribute("axis").Values));
            Assert.Null(x.GetAttribute("z"));
            // With no unlimited dimension the result is null, not an empty array.
            Assert.Null(file.GetUnlimitedDimensionIds());
        }

        [Fact]
        public void Job3_ReadsVariableData()
        {
            string path = WriteSample("sample.nc", true);

            using var file = OpenLoaded(path);
            var t = file.GetVariable("t");
            // Start (1, 0) with count (1, 2) picks row 1 at columns 0 and 1, which are flat
            // indexes 3 and 4 of the values 0 to 5.
            t.LoadDataAsSubArray(file.NcId, new[] { 1, 0 }, new[] { 1, 2 });
            Assert.Equal(new float[] { 3, 4 }, t.Values);
            // Stride (1, 2) over a 2-by-2 count takes rows 0 and 1 at columns 0 and 2, which are
            // flat indexes 0, 2, 3 and 5.
            t.LoadDataWithStride(file.NcId, new[] { 0, 0 }, new[] { 2, 2 }, new[] { 1, 2 });
            Assert.Equal(new float[] { 0, 2, 3, 5 }, t.Values);
            // Index (1, 2) is flat position 1 * 3 + 2 = 5, loaded as a one-element Values array.
            t.LoadDataAtIndex(file.NcId, new[] { 1, 2 });
            Assert.Equal(5f, t.GetValue(0));
            // SetValue replaces element 0 of the loaded Values array.
            t.SetValue(0, 7f);
            Assert.Equal(new float[] { 7 }, t.Values);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Job4_WritesPartsAndGrowsTheUnlimitedDimension(bool isNetCDF4)
        {
            string path = PathOf("grow.nc");
            using (var file = new NcFile())
            {
                // Created with the same arguments the sample writer uses, once per format.
                file.Create(path, isNetCDF4, true, 6);
                // An unlimited time dimension starts at length 0 and grows as rows are written.
                file.AddDimension("time", Api.NC_UNLIMITED);
                file.AddDimension("x", 3);
                var v = file.AddVariable("v", NcType.NC_INT, new[] { 0, 1 });
                file.SaveDefinitions();
                v.Values = new[] { 1, 2, 3, 4, 5, 6 };
                // Fills time rows 0 and 1 with the values 1 to 6 in row-major order.
                v.SaveDataWithCount(file.NcId, new[] { 0, 0 }, new[] { 2, 3 });
                v.Values = new[] { 9 };
                // Writing at time row 3 grows time to 4 rows, and row 2 is never written.
                v.SaveDataAtIndex(file.NcId, new[] { 3, 1 });
                v.Values = new[] { 7, 8 };
                // Count (1, 2) with stride (1, 2) writes 7 at (0, 0) and 8 at (0, 2), replacing 1
                // and 3.
                v.SaveDataWithStride(file.NcId, new[] { 0, 0 }, new[] { 1, 2 }, new[] { 1, 2 });
            }

            using (var file = OpenLoaded(path))
            {
                // time was defined first, so the unlimited dimension id is 0.
                Assert.Equal(new[] { 0 }, file.GetUnlimitedDimensionIds());
                Assert.Equal(4, file.GetDimension("time").Length);
                var v = file.GetVariable("v");
                v.LoadDataAsSubArray(file.NcId, new[] { 0, 0 }, new[] { 2, 3 });
                // Rows 0 and 1 show the strided overwrite: 7, 2, 8, then 4, 5, 6.
                Assert.Equal(new[] { 7, 2, 8, 4, 5, 6 }, v.Values);
                v.LoadDataAtIndex(file.NcId, new[] { 3, 1 });
                Assert.Equal(9, v.GetValue(0));
            }
        }

        [Fact]
        public void Job5_DumpsLikeNcdump()
        {
            string path = WriteSample("sample.nc", true);

            using var file = OpenLoaded(path);
            // The dump holds the header only: two-space indents, a comment naming the type after
            // each attribute, and global attributes after the variables.
            Assert.Equal("netcdf sample {\n"
                + "dimensions:\n  y = 2;\n  x = 3;\n"
                + "variables:\n"
                + "  float t(y, x);\n    t:units = \"K\"; // char\n"
                + "  double x(x);\n    x:axis = \"X\"; // char\n"
                + "// global attributes:\n  :title = \"sample\"; // char\n  :version = 2; // int\n"
                + "}\n", file.Dump());
        }

        [Fact]
        public void Job6_EditsAttributesOfAnOpenFile()
        {
            string path = WriteSample("sample.nc", true);

            using (var file = new NcFile())
            {
                // Attribute edits need Write mode and a BeginRedefine and EndDefinition pair
                // around them.
                file.Open(path, Api.FileMode.Write);
                file.LoadDefinitions();
                int t = file.GetVariable("t").VarId;
                file.BeginRedefine();
                // RemoveAttributeFromFile and AddAttributeToFile act through the file id and
                // variable id they are given, with NC_GLOBAL for global attributes.
                file.RemoveAttributeFromFile(file.NcId, Api.NC_GLOBAL, "version");
                file.AddAttributeToFile(file.NcId, Api.NC_GLOBAL, NcFile.GenericAttribute.Create("history", NcType.NC_CHAR, "edited"));
                file.RemoveAttributeFromFile(file.NcId, t, "units");
                file.AddAttributeToFile(file.NcId, t, NcFile.GenericAttribute.Create("scale", NcType.NC_DOUBLE, 0.5));
                // A name that only a global attribute or another variable has is unknown here.
                Assert.Throws<ArgumentOutOfRangeException>(() => file.RemoveAttributeFromFile(file.NcId, t, "title"));
                Assert.Throws<ArgumentOutOfRangeException>(() => file.RemoveAttributeFromFile(file.NcId, t, "axis"));
                file.EndDefinition();
            }

            using (var file = OpenLoaded(path))
            {
                // version is gone, and history, which was added last, follows title.
                Assert.Equal(new[] { "title", "history" }, Enumerable.Range(0, file.GetAttributeCount()).Select(i => file.GetAttribute(i).Name));
                Assert.Equal("edited", Util.ByteToString((byte[])file.GetAttribute("history").Values));
                var t = file.GetVariable("t");
                Assert.Equal(new[] { "scale" }, t.Attributes.Select(a => a.Name));
                Assert.Equal(new[] { 0.5 }, t.GetAttribute("scale").Values);
                // The failed removal of axis through t left x's own axis in place.
                Assert.Equal("X", Util.ByteToString((byte[])file.GetVariable("x").GetAttribute("axis").Values));
            }
        }

        [Fact]
        public void Job6_AddAttributeToFileWritesToTheFileWhoseIdItIsGiven()
        {
            string path = WriteSample("sample.nc", true);
            string other = WriteSample("other.nc", false);

            // file is opened read-only, yet the attribute lands in target, whose id is passed and
            // which is in define mode.
            using (var file = new NcFile())
            using (var target = new NcFile())
            {
                file.Open(path);
                target.Open(other, Api.FileMode.Write);
                target.BeginRedefine();
                file.AddAttributeToFile(target.NcId, Api.NC_GLOBAL, NcFile.GenericAttribute.Create("source", NcType.NC_CHAR, "sample"));
                target.EndDefinition();
            }

            Assert.Contains(":source = \"sample", Run("ncdump", "-h", other));
            // The file that makes the call gains nothing.
            Assert.DoesNotContain(":source", Run("ncdump", "-h", path));
        }

        [Fact]
        public void Job7_WritesChangedDefinitionsToANewFile()
        {
            string path = WriteSample("sample.nc", true);
            string copy = PathOf("copy.nc");

            using (var file = OpenLoaded(path))
            {
                var t = file.GetVariable("t");
                var x = file.GetVariable("x");
                // t's values are loaded while the source is open, and they are what
                // SaveVariableData writes into the copy.
                t.LoadData(file.NcId);
                // An attribute can be removed through the file with a variable id, or through the
                // variable itself.
                file.RemoveAttribute(t.VarId, "units");
                x.RemoveAttribute("axis");
                file.RemoveVariable(x.VarId);
                // Dimension ids (1, 0) turn t into t(x, y); the read-back shows the six values
                // keep their flat order and are not transposed.
                file.ChangeVariableShape(t.VarId, new[] { 1, 0 });
                file.Close();
                // Definitions and loaded data stay in memory after Close, so the same object
                // creates a new file from them; false as the first option gives a classic file.
                file.Create(copy, new NcFile.Options(false, true, 0), false);
                file.SaveDefinitions();
                file.SaveVariableData();
            }

            using (var file = OpenLoaded(copy))
            {
                Assert.Equal(Api.FileFormat.Classic, file.Format);
                // Both global attributes survive, and the copy shows only the variable-level edits
                // and the removal of x.
                Assert.Equal(2, file.GetAttributeCount());
                Assert.Equal(1, file.GetVariableCount());
                var t = file.GetVariable("t");
                Assert.Empty(t.Attributes);
                Assert.Equal(new[] { "x", "y" }, t.Dimensions.Select(d => d.Name));
                t.LoadData(file.NcId);
                Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5 }, t.Values);
            }
        }

        [Fact]
        public void Job8_AFailingCallThrowsNamedAfterItsErrorCode()
        {
            // NC_NOERR passes without throwing, while a failing code throws with its error name,
            // here -49 as NC_ENOTVAR.
            NcFile.CheckError((int)Api.ErrorCode.NC_NOERR);
            var e = Assert.Throws<InvalidOperationException>(() => NcFile.CheckError(-49));
            Assert.Equal("NC_ENOTVAR", e.Message);

            string path = WriteSample("sample.nc", true);
            using var file = new NcFile();
            file.Open(path);
            // Open without a mode does not allow redefinition, so the library answers NC_EPERM.
            e = Assert.Throws<InvalidOperationException>(() => file.BeginRedefine());
            Assert.Equal("NC_EPERM", e.Message);
        }

        [Fact]
        public void Job9_TypeAndArrayHelpers()
        {
            Assert.Equal(2, Api.Sizeof(NcType.NC_USHORT));
            // NC_STRING is sized as a pointer, and an nc_type outside the enum gives -1.
            Assert.Equal(IntPtr.Size, Api.Sizeof(NcType.NC_STRING));
            Assert.Equal(-1, Api.Sizeof((NcType)13));
            Assert.Equal("uint64", Api.TypeNameof(NcType.NC_UINT64));
            Assert.Equal(typeof(byte), Api.Typeof(NcType.NC_UBYTE));
            // bool maps to NC_SHORT.
            Assert.Equal(NcType.NC_SHORT, Api.NcTypeof(typeof(bool)));
            Assert.Equal(NcType.NC_INT64, Api.NcTypeof(typeof(long)));
            // ByteToString stops at the first zero byte and also works when there is none.
            Assert.Equal("ab", Util.ByteToString(new byte[] { 97, 98, 0, 99 }));
            Assert.Equal("ab", Util.ByteToString(new byte[] { 97, 98 }));
            Assert.Equal(24, Util.TotalCount(new[] { 2, 3, 4 }));
            // An empty shape, as a scalar has, counts as one element.
            Assert.Equal(1, Util.TotalCount(new int[0]));
            // SizeTArray widens to nint and keeps the sign of negative entries.
            Assert.Equal(new nint[] { 1, -2 }, Util.SizeTArray(new[] { 1, -2 }));
        }

        [Fact]
        public void Job10_RawCallsChunkingAndCopies()
        {
            string path = PathOf("cube.nc");
            string copy = PathOf("copy.nc");
            using (var file = new NcFile())
            {
                file.Create(path);
                file.AddDimension("z", 2);
                file.AddDimension("y", 3);
                file.AddDimension("x", 4);
                file.AddAttribute("title", NcType.NC_CHAR, "cube");
                var v = file.AddVariable("v", NcType.NC_SHORT, new[] { 0, 1, 2 });
                file.AddVariableData(v, Enumerable.Range(0, 24).Select(i => (short)i).ToArray());
                file.SaveDefinitions();
                file.SaveVariableData();

                // One chunk length per dimension of the rank-3 variable; the default chunking here
                // is 1 by 3 by 4.
                var chunks = new nint[3];
                NcFile.CheckError(Api.nc_inq_var_chunking(file.NcId, v.VarId, out int storage, chunks));
                Assert.Equal(Api.NC_CHUNKED, storage);
                Assert.Equal(new nint[] { 1, 3, 4 }, chunks);

                // The copy is built with raw calls, and nc_copy_var needs dimensions of the same
                // names in the target, so they are defined first.
                NcFile.CheckError(Api.nc_create(copy, Api.NC_NETCDF4, out int copyId));
                foreach (var (name, length) in new[] { ("z", 2), ("y", 3), ("x", 4) })
                {
                    NcFile.CheckError(Api.nc_def_dim(copyId, name, length, out _));
                }
                NcFile.CheckError(Api.nc_copy_att(file.NcId, Api.NC_GLOBAL, "title", copyId, Api.NC_GLOBAL));
                NcFile.CheckError(Api.nc_copy_var(file.NcId, v.VarId, copyId));
                // nc_close finishes the copy before it is reopened below.
                NcFile.CheckError(Api.nc_close(copyId));
            }

            using (var file = OpenLoaded(copy))
            {
                Assert.Equal("cube", Util.ByteToString((byte[])file.GetAttribute("title").Values));
                var v = file.GetVariable("v");
                v.LoadData(file.NcId);
                Assert.Equal(Enumerable.Range(0, 24).Select(i => (short)i), (short[])v.Values);
            }
        }

        [Fact]
        public void Job11_ReadsAFileThatNcgenWrote()
        {
            string cdl = PathOf("other.cdl");
            string path = PathOf("other.nc");
            // The CDL gives byte, ubyte, ushort, uint, uint64 and int64 attributes through type
            // suffixes, a string attribute with two values, and a scalar sc.
            File.WriteAllText(cdl, @"netcdf other {
dimensions:
  x = 3 ;
variables:
  ubyte flags(x) ;
  double sc ;
    sc:b = -1b ;
    sc:ub = 200UB ;
    sc:us = 40000US ;
    sc:ui = 4000000000U ;
    sc:ul = 18000000000000000000ULL ;
    sc:big = -5000000000LL ;
  string :history = ""made by hand"", ""second line"" ;
data:
  flags = 1, 200, 255 ;
  sc = 2.5 ;
}");
            // -k nc4 asks for NetCDF-4, which the ubyte and string types need.
            Run("ncgen", "-k", "nc4", "-o", path, cdl);

            using var file = OpenLoaded(path);
            // A string attribute loads as a string array with one element per value.
            Assert.Equal(new[] { "made by hand", "second line" }, file.GetAttribute("history").Values);
            var sc = file.GetVariable("sc");
            // Each unsigned and 64-bit attribute loads as an array of the matching C# type.
            Assert.Equal(new byte[] { 200 }, sc.GetAttribute("ub").Values);
            Assert.Equal(new ushort[] { 40000 }, sc.GetAttribute("us").Values);
            Assert.Equal(new uint[] { 4000000000 }, sc.GetAttribute("ui").Values);
            Assert.Equal(new ulong[] { 18000000000000000000 }, sc.GetAttribute("ul").Values);
            Assert.Equal(new long[] { -5000000000 }, sc.GetAttribute("big").Values);
            sc.LoadData(file.NcId);
            Assert.Equal(new[] { 2.5 }, sc.Values);
            var flags = file.GetVariable("flags");
            flags.LoadData(file.NcId);
            Assert.Equal(new byte[] { 1, 200, 255 }, flags.Values);
            string dump = file.Dump();
            // Byte values print as plain numbers with their type in a comment, and a scalar
            // variable has no parenthesized dimensions.
            Assert.Contains("  double sc;\n    sc:b = -1; // byte\n    sc:ub = 200; // ubyte\n", dump);
            Assert.Contains("  ubyte flags(x);\n", dump);
        }

        [Fact]
        public void Job11_AScalarWrittenByNcFileReadsBack()
        {
            string path = PathOf("scalar.nc");
            using (var file = new NcFile())
            {
                file.Create(path);
                // An empty dimension array makes sc a scalar that holds one value.
                var sc = file.AddVariable("sc", NcType.NC_DOUBLE, new int[0]);
                file.AddVariableData(sc, new[] { 2.5 });
                file.SaveDefinitions();
                file.SaveVariableData();
            }

            using (var file = OpenLoaded(path))
            {
                var sc = file.GetVariable("sc");
                sc.LoadData(file.NcId);
                Assert.Equal(new[] { 2.5 }, sc.Values);
            }
        }
    }
}
