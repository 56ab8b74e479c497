/*
 * F5 UniformResourceName: parse and compare URNs (letter case ignored), then what TryParse refuses
 * and what it takes as the empty URN.
 */
using UniformResourceName;

namespace Galtenix.Tests.Foundation;

public class UniformResourceNameTests
{
    [Fact]
    public void ParsedUrn_PrintsBack_AndEqualsItsOtherCaseSpelling()
    {
        // Both spellings must parse. The second differs only in letter case, including the "URN"
        // prefix itself.
        Assert.True(Urn.TryParse("urn:galtenix:plugin:task-manager", out var urn));
        Assert.True(Urn.TryParse("URN:Galtenix:Plugin:Task-Manager", out var upper));

        // The namespace identifier is the part after "urn:". The NSS is everything after the next
        // colon, so "plugin:task-manager" keeps its inner colon.
        Assert.Equal("galtenix", urn.NamespaceIdentifier.Value);
        Assert.Equal("plugin:task-manager", urn.NamespaceSpecificString);
        Assert.Equal("urn:galtenix:plugin:task-manager", urn.ToString());
        Assert.True(urn == upper);
        // The hash set keeps one item, so the two spellings also share a hash code.
        Assert.Single(new HashSet<Urn> { urn, upper });
        // A URN made from the same NSS alone is not equal, so the namespace identifier takes part
        // in equality.
        Assert.NotEqual(urn, Urn.FromNss("plugin:task-manager"));
    }

    /// <summary>
    /// Both a different scheme and a URN with an empty NSS after the namespace are refused.
    /// </summary>
    [Theory]
    [InlineData("http://galtenix/plugin")]
    [InlineData("urn:galtenix:")]
    public void TryParse_RefusesTextThatIsNoUrn(string text) =>
        Assert.False(Urn.TryParse(text, out _));

    [Fact]
    public void BlankText_ParsesAsTheEmptyUrn()
    {
        // Whitespace-only text succeeds rather than failing and yields the empty URN, which prints
        // as an empty string.
        Assert.True(Urn.TryParse("  ", out var blank));
        Assert.True(blank.IsEmpty);
        Assert.Equal(string.Empty, blank.ToString());
    }
}
