/*
 * Unit checks of single framework rules: which type the class factory creates, directory copy and
 * move, path, string, address and member-name helpers, and equality of log entries with null
 * parts.
 */
using System;
using System.IO;
using System.Reflection;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Factory;
using Bratatra.Framework.Core.Log.Interface;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public interface IGreeter { string Greet(); }

    /// <summary>
    /// An abstract class that also implements IGreeter, so the test expects the factory to pass
    /// over it and create Greeter.
    /// </summary>
    public abstract class GreeterBase : IGreeter { public abstract string Greet(); }

    public class Greeter : GreeterBase { public override string Greet() { return "hello"; } }

    public class CoreRuleTests
    {
        [Fact]
        public void ClassFactoryTakesTheOneConcreteImplementation()
        {
            // The factory is given the assembly's file name, not its full path.
            Assert.Equal("hello", ClassFactory<IGreeter>.Create(Path.GetFileName(typeof(Greeter).Assembly.Location)).Greet());
        }

        [Fact]
        public void DirectoriesAreCopiedToASiblingAndNotLostWhenMovedOntoThemselves()
        {
            string lParent = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string lSource = Path.Combine(lParent, "source");
            Directory.CreateDirectory(lSource);
            File.WriteAllText(Path.Combine(lSource, "kept.txt"), "data");

            DirectoryExtension.Copy(lSource, Path.Combine(lParent, "copy"), true, true);
            Assert.True(File.Exists(Path.Combine(lParent, "copy", "kept.txt")));

            // The target is the source plus a trailing separator, which is the same folder; the
            // test expects the file to survive.
            DirectoryExtension.Move(lSource, lSource + Path.DirectorySeparatorChar, true);
            Assert.True(File.Exists(Path.Combine(lSource, "kept.txt")));
            Directory.Delete(lParent, true);
        }

        [Fact]
        public void PathStringAndAddressRules()
        {
            // Mixed separators and a trailing separator still yield the last folder name.
            Assert.Equal("b", PathExtension.GetChildDirectoryName("/a\\b\\"));
            Assert.Equal(string.Empty, string.Empty.RemoveFromStart("x"));
            // The port after the colon is dropped.
            Assert.Equal("example.com", WebExtension.GetHostFromAddress("example.com:8080"));
            Assert.Equal("ToString", 5.GetMemberName(lNumber => lNumber.ToString()));
        }

        [Fact]
        public void LogEntriesWithoutCategoryOrAssemblyCompare()
        {
            // Category and assembly are null; Equals is expected to compare them without throwing.
            LogContent lEntry = new LogContent(null, ApplicationType.Template, null, LogSeverityType.Error, "message");
            Assert.True(lEntry.Equals(new LogContent(null, ApplicationType.Template, null, LogSeverityType.Error, "message")));
        }
    }
}
