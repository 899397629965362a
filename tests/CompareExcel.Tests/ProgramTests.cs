/*
 * Runs the CompareExcel program by invoking its entry point through reflection, giving each test
 * its own temporary folder. Compare writes second.csv there, runs the program against first.xlsx
 * from the test output directory with that folder as the third argument, then reads back the two
 * logs the program leaves in it. Dispose removes the folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CompareExcel.Tests
{
    // Runs the program through its entry point, as a user does, on first.xlsx (header, then K1,
    // K2 with C empty, K3 twice differing in E, K4) against a .csv written into a fresh folder.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets file paths be built by plain concatenation; xUnit creates a
        /// new instance per test, so each test gets a fresh folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("CompareExcel").FullName + Path.DirectorySeparatorChar;

        /// <summary>
        /// Invoke wraps anything the program throws in a TargetInvocationException.
        /// </summary>
        void Run(params string[] args) =>
            Assembly.Load("CompareExcel").EntryPoint.Invoke(null, new object[] { args });

        /// <summary>
        /// Deletes recursively, so the csv and both logs go with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        (string log, string rst) Compare(string csv)
        {
            File.WriteAllText(folder + "second.csv", csv);
            Run(Path.Combine(AppContext.BaseDirectory, "first.xlsx"), folder + "second.csv", folder);
            return (File.ReadAllText(folder + "Comparelog.log"), File.ReadAllText(folder + "CompareRst.log"));
        }

        [Fact]
        public void MatchingRowsInAnotherOrderLeaveBothFilesEmpty()
        {
            var (log, rst) = Compare("Key,Name,Code,Note,Value\nK4,Fig,2,z,4\nK3,Plum,7,,New\nK2,Pear,,b,3\nK1,Apple,10,a,1.50\nK3,Plum,7,c,Old\n");
            Assert.Equal("", log);
            Assert.Equal("", rst);
        }

        [Fact]
        public void RowsThatDifferOrLackTheirKeyAreLogged()
        {
            var (log, rst) = Compare("Key,Name,Code,Note,Value\nK1,Pear,10,a,1.5\nK2,Pear,,b,3\nK3,Plum,7,c,Other\nK4,Fig,3,e,4\nK9,Fig,2,e,4\n");
            // Row numbers count the csv header as row 1: row 2 differs from first.xlsx in Name,
            // row 4 in Value, row 5 in Code, and row 6 has key K9, which first.xlsx lacks; row 3
            // matches.
            Assert.Equal(string.Concat(new[] { 2, 4, 5, 6 }.Select(row => "Row:" + row + " in exported csv: Fail" + Environment.NewLine)), log);
            Assert.Equal("false", rst);
        }

        [Fact]
        public void DifferentRowCountsFailWithoutLoggingRows()
        {
            var (log, rst) = Compare("Key,Name,Code,Note,Value\nK1,Apple,10,a,1.5\nK2,Pear,,b,3\n");
            Assert.Equal("", log);
            Assert.Equal("false", rst);
        }

        [Fact]
        public void AnEmptyKeyEndsTheComparisonAsAFailureKeepingEarlierFailures()
        {
            var (log, rst) = Compare("Key,Name,Code,Note,Value\nK1,Pear,10,a,1.5\n,Pear,,b,3\nK9,Plum,7,c,Old\nK3,Plum,7,d,New\nK4,Fig,2,e,4\n");
            Assert.Equal("Row:2 in exported csv: Fail" + Environment.NewLine, log);
            Assert.Equal("false", rst);

            (log, rst) = Compare("Key,Name,Code,Note,Value\n,Apple,10,a,1.5\nK2,Pear,,b,3\nK3,Plum,7,c,Old\nK3,Plum,7,d,New\nK4,Fig,2,e,4\n");
            Assert.Equal("", log);
            Assert.Equal("false", rst);
        }

        [Fact]
        public void FewerThanThreeArgumentsThrowBeforeWritingAnything()
        {
            File.WriteAllText(folder + "second.csv", "Key\n");
            var error = Assert.Throws<TargetInvocationException>(() => Run(folder + "first.xlsx", folder + "second.csv"));
            Assert.IsType<IndexOutOfRangeException>(error.InnerException);
            // Only the csv remains, which shows that neither log was written.
            Assert.Equal(new[] { folder + "second.csv" }, Directory.GetFiles(folder));
        }
    }
}
