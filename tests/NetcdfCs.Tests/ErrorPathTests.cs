/*
 * Checks the failure paths of NcFile and its variables: refused Open and Create calls, argument
 * checks on the partial reads, loading a variable that exists only in memory, and types with no
 * mapping. Each case asserts the exact exception type, and asserts the netCDF error name where the
 * message carries one.
 */
using System;
using Xunit;

namespace NetcdfCs.Tests
{
    /// <summary>
    /// The branches and error paths that the jobs rest on.
    /// </summary>
    public class ErrorPathTests : NcTestBase
    {
        [Fact]
        public void OpenAndCreateRefuseAConnectedObjectOrAnExistingFile()
        {
            string path = WriteSample("sample.nc", true);

            using (var file = new NcFile())
            {
                file.Open(path);
                // A second Open, or a Create, on an object that already has a file open throws
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => file.Open(path));
                Assert.Throws<InvalidOperationException>(() => file.Create(PathOf("other.nc")));
            }

            using (var file = new NcFile())
            {
                // With false as the third argument, Create refuses the existing sample, and the
                // library's NC_EEXIST name becomes the message.
                var e = Assert.Throws<InvalidOperationException>(() => file.Create(path, false, false, 0));
                Assert.Equal("NC_EEXIST", e.Message);
                // A failed Create leaves the object unconnected and reusable.
                file.Open(path);
            }
        }

        [Fact]
        public void DataCallsCheckTheirArguments()
        {
            string path = WriteSample("sample.nc", true);

            using var file = OpenLoaded(path);
            var t = file.GetVariable("t");
            int id = file.NcId;
            int[] two = { 0, 0 };
            int[] one = { 1, 1 };

            // t has rank 2, so each of these is rejected with ArgumentException: a start, count or
            // stride array of the wrong length, a negative start, a zero count or a zero stride.
            Assert.Throws<ArgumentException>(() => t.LoadDataAsSubArray(id, new[] { 0 }, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataAsSubArray(id, new[] { -1, 0 }, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataAsSubArray(id, two, new[] { 1 }));
            Assert.Throws<ArgumentException>(() => t.LoadDataAsSubArray(id, two, new[] { 1, 0 }));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, new[] { 0 }, one, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, new[] { 0, -1 }, one, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, two, new[] { 1 }, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, two, new[] { 0, 1 }, one));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, two, one, new[] { 1 }));
            Assert.Throws<ArgumentException>(() => t.LoadDataWithStride(id, two, one, new[] { 1, 0 }));
            // Assert.Throws matches the exact type, so a wrong-length index must raise
            // ArgumentOutOfRangeException here, unlike the negative index below.
            Assert.Throws<ArgumentOutOfRangeException>(() => t.LoadDataAtIndex(id, new[] { 0 }));
            Assert.Throws<ArgumentException>(() => t.LoadDataAtIndex(id, new[] { 0, -1 }));

            // Upper bounds are left to the library.
            var e = Assert.Throws<InvalidOperationException>(() => t.LoadDataAsSubArray(id, new[] { 2, 0 }, one));
            // Row 2 is one past the end of y, whose length is 2, so the library returns
            // NC_EINVALCOORDS.
            Assert.Equal("NC_EINVALCOORDS", e.Message);
        }

        [Fact]
        public void AVariableThatWasNeverSavedHasNoData()
        {
            string path = WriteSample("sample.nc", true);

            using var file = OpenLoaded(path);
            // Dimension id 0 gives a one-dimensional variable over y that exists only in memory,
            // so loading it from the file fails.
            var v = file.AddVariable("new", NcType.NC_INT, 0);
            var e = Assert.Throws<ArgumentException>(() => v.LoadData(file.NcId));
            Assert.Equal("Functions called in incorrect sequence.", e.Message);
        }

        [Fact]
        public void TypesWithoutSupportThrowNotImplemented()
        {
            // An NC_STRING attribute and the decimal type have no mapping, and each throws
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => NcFile.GenericAttribute.Create("s", NcType.NC_STRING, "text"));
            Assert.Throws<NotImplementedException>(() => Api.NcTypeof(typeof(decimal)));
        }
    }
}
