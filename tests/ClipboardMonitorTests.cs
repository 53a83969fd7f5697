/*
 * Tests the clipboard monitor against real copies made through Desktop. A monitor must raise
 * ClipboardChanged for each copied text. A disposed monitor must stop getting changes and release
 * its window, while another monitor still gets notified.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace drariZa.Tests
{
    public class ClipboardMonitorTests
    {
        [Fact]
        public void RaisesClipboardChangedWithEachCopiedText()
        {
            var seen = new List<string>();
            using (var monitor = new ClipboardMonitor())
            {
                monitor.ClipboardChanged += (sender, e) => seen.Add(e.DataObject.GetData("Text") as string);

                Desktop.Copy("first copy");
                Assert.True(Desktop.PumpUntil(() => seen.Contains("first copy")));
                Desktop.Copy("second copy");
                Assert.True(Desktop.PumpUntil(() => seen.Contains("second copy")));
            }
        }

        [Fact]
        public void DisposedMonitorLeavesTheChainAndReleasesItsWindow()
        {
            var seen = new List<string>();
            using (var older = new ClipboardMonitor())
            {
                var newer = new ClipboardMonitor();
                older.ClipboardChanged += (sender, e) => seen.Add("older: " + e.DataObject.GetData("Text"));
                newer.ClipboardChanged += (sender, e) => seen.Add("newer: " + e.DataObject.GetData("Text"));

                // The newer monitor is disposed while the older one is live, so this checks that
                // its leaving still lets later changes reach the older monitor.
                newer.Dispose();
                Desktop.Copy("after dispose");

                Assert.True(Desktop.PumpUntil(() => seen.Contains("older: after dispose")));
                // This is only checked after the older monitor saw the copy, so the newer one had
                // the same chance to get it.
                Assert.DoesNotContain("newer: after dispose", seen);
                Assert.False(newer.IsHandleCreated);
            }
        }
    }
}
