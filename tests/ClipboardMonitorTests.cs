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
            var monitor = new ClipboardMonitor();
            monitor.ClipboardChanged += (sender, e) => seen.Add(e.DataObject.GetData("Text") as string);

            Desktop.Copy("first copy");
            Assert.True(Desktop.PumpUntil(() => seen.Contains("first copy")));
            Desktop.Copy("second copy");
            Assert.True(Desktop.PumpUntil(() => seen.Contains("second copy")));
        }
    }
}
