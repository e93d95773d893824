/*
 * Checks that CircleWriter, once winNotifyLog.log holds 2001 lines, writes the next line over the
 * top one and leaves the rest in place.
 */
using System.IO;
using UnityWinNotify;
using Xunit;

public class CircleWriterTests
{
    [Fact]
    public void PastTwoThousandLinesWritingStartsAgainAtTheTopOfTheLog()
    {
        var writer = new CircleWriter();
        for (int i = 1; i <= 2002; i++)
        {
            writer.WriteLine($"line {i:D4}");
        }
        writer.Close();

        var lines = File.ReadAllLines("winNotifyLog.log");
        Assert.Equal(2001, lines.Length);
        Assert.EndsWith("] line 2002", lines[0]);
        Assert.EndsWith("] line 0002", lines[1]);
        Assert.EndsWith("] line 2001", lines[2000]);
    }
}
