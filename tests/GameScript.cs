/*
 * Runs the example host as a child dotnet process fed a script on standard input and returns its
 * standard output. The test fails on a nonzero exit code or on any "Exception" text. The other
 * helpers parse that output. Shown finds the n-th show line of a name, Position and Rotation read
 * its pos= and rot= vectors, and Details returns the indented lines printed under it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Runs the game as the README says (the example host on an input script) in its own process.
    public static class GameScript
    {
        public static string Run(params string[] lines)
        {
            // Example.dll is started from the test output directory, which is also its working
            // directory.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            using var process = Process.Start(start)!;
            process.StandardInput.Write(string.Join("\n", lines));
            // Closing input after the last line lets the host reach end of input.
            process.StandardInput.Close();
            // Standard output is read asynchronously while standard error is read to the end, so
            // neither pipe can fill and stall the child.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, error + output.Result);
            Assert.DoesNotContain("Exception", output.Result);
            return output.Result;
        }

        // The show line of the n-th `show Name` in the output.
        public static string Shown(string output, string name, int occurrence = 0) =>
            output.Split('\n').Where(l => l.StartsWith(name + " active=")).ElementAt(occurrence);

        public static Vector3 Position(string output, string name, int occurrence = 0) =>
            Vector(Shown(output, name, occurrence), "pos=(");

        public static Vector3 Rotation(string output, string name, int occurrence = 0) =>
            Vector(Shown(output, name, occurrence), "rot=(");

        // The lines under the n-th `show Name` (texts, fills, links).
        public static string[] Details(string output, string name, int occurrence = 0)
        {
            var lines = output.Split('\n');
            // ElementAt throws when the name has fewer show lines than occurrence + 1.
            var index = Enumerable.Range(0, lines.Length).Where(i => lines[i].StartsWith(name + " active=")).ElementAt(occurrence);
            // Details are the lines right after the show line that start with two spaces, trimmed;
            // the first unindented line ends them.
            return lines.Skip(index + 1).TakeWhile(l => l.StartsWith("  ")).Select(l => l.Trim()).ToArray();
        }

        private static Vector3 Vector(string line, string key)
        {
            var start = line.IndexOf(key, StringComparison.Ordinal) + key.Length;
            // Reads the comma-and-space separated numbers up to the closing parenthesis with the
            // invariant culture, so "pos=(1.5, 0, 2)" gives (1.5, 0, 2).
            var values = line[start..line.IndexOf(')', start)].Split(", ")
                .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(values[0], values[1], values[2]);
        }
    }
}
