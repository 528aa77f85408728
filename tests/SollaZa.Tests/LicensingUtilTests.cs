using System;
using System.IO;
using System.Reflection;
using SollaZa.Updating;
using Xunit;

namespace SollaZa.Tests
{
    /// <summary>The path rules of LorsaRix.Licensing.Util (internal, so reached by reflection).</summary>
    public class LicensingUtilTests
    {
        private static readonly Type Util = typeof(UpdateChecker).Assembly.GetType("LorsaRix.Licensing.Util", true);

        private static string Call(string method, params object[] args)
        {
            return (string)Util.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void PathSlash_AppendsOneSeparatorAndLeavesEmptyPathAlone()
        {
            string sep = Path.DirectorySeparatorChar.ToString();

            Assert.Equal("", Call("PathSlash", ""));
            Assert.Equal("dir" + sep, Call("PathSlash", "dir"));
            Assert.Equal("dir" + sep, Call("PathSlash", "dir" + sep));
            Assert.EndsWith(sep, Call("GetCurrentDirectory"));
            Assert.StartsWith(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), Call("GetCurrentDirectory"));
        }
    }
}
