/*
 * Shared test helpers: they find the stubs folder by walking up from the test binaries, and open
 * the example ETABS or SAFE model through the environment variable each link reads. They also run
 * the checker's Collect step and reach private members by reflection. Logged gathers the messages
 * the checkers built here send to their log callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

// the tests change the environment variables that name the open models, so they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EtabsChecker.Tests
{
    // the example models of stubs/, opened the way MainForm opens them
    static class Model
    {
        public static string Stubs
        {
            get
            {
                // The trailing separator is trimmed so GetDirectoryName yields the parent instead
                // of the same folder.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return Path.Combine(dir, "stubs");
            }
        }

        public static readonly List<string> Logged = new List<string>();

        public static Checker Etabs(string file = "etabs-model.txt")
        {
            Environment.SetEnvironmentVariable("ETABS_MODEL", Path.Combine(Stubs, file));
            var link = new EtabsLink();
            link.Connect();
            // Collect runs here with its progress ignored, so callers get a checker ready for its
            // checks.
            var checker = new Checker(link, Logged.Add);
            checker.Collect(s => { });
            return checker;
        }

        public static SafeChecker Safe()
        {
            Environment.SetEnvironmentVariable("SAFE_MODEL", Path.Combine(Stubs, "safe-model.txt"));
            var link = new SafeLink();
            link.Connect();
            // Ton and m are set here, the units in which the expected numbers of the SAFE tests
            // are written.
            var checker = new SafeChecker(link, Logged.Add) { ForceUnit = "Ton", LengthUnit = "m" };
            checker.Collect(s => { });
            return checker;
        }

        // the row whose first cells are these, with its tag in front
        public static string[] Row(Result r, params string[] start)
        {
            // Tags run in step with Rows, so Row(r, "C2") returns the tag of the first row
            // starting with C2, followed by that row's cells.
            for (int i = 0; i < r.Rows.Count; i++)
            {
                bool ok = true;
                for (int c = 0; c < start.Length; c++) if (r.Rows[i][c] != start[c]) ok = false;
                if (ok)
                {
                    var row = new List<string> { r.Tags[i] };
                    row.AddRange(r.Rows[i]);
                    return row.ToArray();
                }
            }
            // A missing row fails the test and names the cells it searched for.
            throw new Exception("no row " + string.Join(" | ", start));
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Passing a Type calls a static method, with a null target.
            var type = target as Type ?? target.GetType();
            var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            // Unwrapping lets tests assert on the method's own exception type and message.
            try { return m.Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Field<T>(object target, string name)
        {
            // Only non-public instance fields are searched; a wrong name gives a null FieldInfo
            // and fails on GetValue.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
