/*
 * Checks two helpers without running WPF. EndianHelper.Change must reverse byte order and undo
 * itself for each integer width. Every control source that registers a default style key must have
 * a matching Style in Generic.xaml, holding each named template part the control looks up. The
 * second test finds its files from this source file's compile-time path, so it depends on the
 * repository layout rather than on the build output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MELDARIA.WPFHelper;
using Xunit;

namespace Presentation.Tests
{
    public class HelperTests
    {
        [Fact]
        public void EndianHelper_Change_swaps_bytes_and_round_trips()
        {
            // 0x1234 holds the bytes 12 34, so reversing them gives 0x3412; likewise 12 34 56 78
            // becomes 78 56 34 12.
            Assert.Equal((ushort)0x3412, EndianHelper.Change((ushort)0x1234));
            Assert.Equal(0x78563412u, EndianHelper.Change(0x12345678u));
            // Applying Change twice must return the input; 0 and 0xFFFF read the same either way,
            // so for them only the round trip is checked.
            foreach (ushort v in new ushort[] { 0, 0x80, 0x1234, 0xFFFF })
                Assert.Equal(v, EndianHelper.Change(EndianHelper.Change(v)));
            foreach (uint v in new uint[] { 0, 0xFF, 0x12345678, uint.MaxValue })
                Assert.Equal(v, EndianHelper.Change(EndianHelper.Change(v)));
            // MinValue and -2 put the sign bit into the low byte after one swap, and it must be
            // back on top after the second.
            foreach (short v in new short[] { short.MinValue, -2, 0x1234 })
                Assert.Equal(v, EndianHelper.Change(EndianHelper.Change(v)));
            foreach (int v in new int[] { int.MinValue, -2, 0x12345678 })
                Assert.Equal(v, EndianHelper.Change(EndianHelper.Change(v)));
            foreach (long v in new long[] { long.MinValue, -2, 0x123456789ABCDEF0 })
                Assert.Equal(v, EndianHelper.Change(EndianHelper.Change(v)));
        }

        // WPF does not run here: the 004 sources and Themes/Generic.xaml are read as text.
        [Fact]
        public void Each_004_control_has_a_default_style_with_its_template_parts()
        {
            // ThisFile returns this source file's path as fixed at compile time; two levels up
            // from its folder is the repository root.
            string root = Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "..", "004_IXTERIX", "src");
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Only direct children of the dictionary root are read, keyed by their TargetType text
            // such as "{x:Type local:Name}"; ToDictionary throws if two styles share a TargetType
            // or one has none.
            var styles = XDocument.Load(Path.Combine(root, "Themes", "Generic.xaml")).Root.Elements()
                .Where(e => e.Name.LocalName == "Style")
                .ToDictionary(e => (string)e.Attribute("TargetType"));
            int controls = 0;
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Wpf", "Controls"), "*.cs"))
            {
                string code = File.ReadAllText(file);
                // Only files calling OverrideMetadata on DefaultStyleKeyProperty count as
                // controls; group 1 captures the type name inside typeof(...).
                Match key = Regex.Match(code, @"DefaultStyleKeyProperty\.OverrideMetadata\(typeof\((\w+)\)");
                if (!key.Success)
                    continue;
                controls++;
                XElement style;
                // The type name is the failure message, so a failing run names the control whose
                // style is absent.
                Assert.True(styles.TryGetValue("{x:Type local:" + key.Groups[1].Value + "}", out style), key.Groups[1].Value);
                // Elements without x:Name add a null entry, which no captured part name can equal.
                var names = new HashSet<string>(style.Descendants().Select(e => (string)e.Attribute(x + "Name")));
                // Only literal names passed to GetTemplateChild or FindName are found; each must
                // be an x:Name somewhere inside that control's style.
                foreach (Match part in Regex.Matches(code, @"(?:GetTemplateChild|FindName)\(""(\w+)"""))
                    Assert.True(names.Contains(part.Groups[1].Value), key.Groups[1].Value + "." + part.Groups[1].Value);
            }
            // Pins the control count, so a wrong folder or a regex that matches nothing fails here
            // instead of passing with an empty loop.
            Assert.Equal(8, controls);
        }

        /// <summary>
        /// Callers must leave the argument out so the compiler supplies the caller's file path.
        /// </summary>
        static string ThisFile([CallerFilePath] string path = null)
        {
            return path;
        }
    }
}
