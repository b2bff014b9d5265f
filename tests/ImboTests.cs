using System;
using Imbo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The parsing and configuration rules that the import rests on.</summary>
public class RuleTests
{
    [Theory]
    [InlineData("12  100,5\t \t200 300", true, 100.5, false, 0)]
    [InlineData("12 1 2 3 4,5 6", true, 1, true, 4.5)]
    [InlineData("12 1 2", false, 1, false, 0)]
    [InlineData("12 1 x 3", false, 1, false, 0)]
    public void NacitajRiadokSplitsOnBlanksAndTabsWithADecimalComma(string line, bool parsed, double y, bool hValid, double h)
    {
        Bod bod = new Bod();
        Assert.Equal(parsed, bod.NacitajRiadok(line));
        Assert.Equal((y, hValid, h), (bod.Y, bod.H_valid, bod.H));
    }
}
