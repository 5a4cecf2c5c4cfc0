using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Tests;

public class IconTests : TestBase
{
    [Fact]
    public void Icon_renders_the_fluent_icon_for_a_kebab_key_and_nothing_for_an_unknown_key()
    {
        var known = Render<NeoIcon>(p => p.Add(x => x.Name, "chevron-down").Add(x => x.Size, 16));
        Assert.Contains("<svg", known.Markup);

        var unknown = Render<NeoIcon>(p => p.Add(x => x.Name, "no-such-icon-anywhere"));
        Assert.Equal(string.Empty, unknown.Markup.Trim());
    }
}
