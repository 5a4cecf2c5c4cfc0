/*
 * Renders a dropdown menu button: a wrapper div that handles keyboard and click events around a
 * FluentMenuButton whose trigger and popup are built from the parameters. The trigger shows either
 * the caller's ButtonContent or an icon, text and optional chevron, laid out by CSS classes taken
 * from the four trigger-content enums. The popup lists MenuItems through RenderMenuItem, which
 * places submenu children flat after their parent with a deeper level class. Item clicks go
 * through OnItemClickAsync to the item's own callback and then to ItemClicked, while Alt+ArrowDown
 * and Escape update IsMenuOpen and raise the open and close callbacks. After each render the
 * Disabled flag is applied to the captured menu button, and on the first render a JS module is
 * given the wrapper element for the Alt+ArrowDown shortcut.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public class NeoMenu : ComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public RenderFragment? ButtonContent { get; set; }
    [Parameter] public NeoMenuTriggerContentDirection TriggerContentDirection { get; set; } = NeoMenuTriggerContentDirection.Row;
    [Parameter] public NeoMenuTriggerContentAlign TriggerContentAlign { get; set; } = NeoMenuTriggerContentAlign.Center;
    [Parameter] public NeoMenuTriggerContentJustify TriggerContentJustify { get; set; } = NeoMenuTriggerContentJustify.Start;
    [Parameter] public NeoMenuTriggerContentWrap TriggerContentWrap { get; set; } = NeoMenuTriggerContentWrap.NoWrap;
    /// <summary>
    /// IsMenuOpen and IsMenuOpenChanged form a two-way binding pair. Here they are written only by
    /// HandleKeyDown, so opening the menu with the mouse does not change them, and the flag is
    /// never passed to the menu button.
    /// </summary>
    [Parameter] public bool IsMenuOpen { get; set; }
    [Parameter] public EventCallback<bool> IsMenuOpenChanged { get; set; }
    [Parameter] public IReadOnlyList<NeoMenuItem>? MenuItems { get; set; }
    [Parameter] public Appearance Appearance { get; set; } = Appearance.Neutral;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ShowChevron { get; set; } = true;
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public double MenuMinWidth { get; set; } = 220;
    [Parameter] public EventCallback MenuOpened { get; set; }
    [Parameter] public EventCallback MenuClosed { get; set; }
    [Parameter] public EventCallback<NeoMenuItem> ItemClicked { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    /// <summary>
    /// Filled by the reference capture while the tree is built, so it is still null before the
    /// first render has finished.
    /// </summary>
    private FluentMenuButton? _menuButton;
    /// <summary>
    /// Captured from the wrapper div and passed to the JS module in OnAfterRenderAsync, after the
    /// first render has assigned it.
    /// </summary>
    private ElementReference _root;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The Text given to FluentMenuButton: "Save" when ButtonContent is null, and an empty string
    /// whenever custom ButtonContent is supplied.
    /// </summary>
    private string ResolvedText => ButtonContent is null ? Text ?? string.Empty : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes!);
        // Keys pressed inside the wrapper bubble up to this handler, which serves as the single
        // place for the menu's keyboard shortcuts.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // Clicks inside the menu stop here, so onclick handlers on ancestor elements do not fire
        // when the menu is used.
        builder.AddEventStopPropagationAttribute(5, "onclick", true);
        // A reference capture has to come after the element's attributes and before its children,
        // so it sits here with a sequence number that is not used anywhere else in this frame.
        builder.AddElementReferenceCapture(30, element => _root = element);

        builder.OpenComponent<FluentMenuButton>(6);
        builder.AddComponentParameter(7, nameof(FluentMenuButton.Text), ResolvedText);
        builder.AddComponentParameter(9, nameof(FluentMenuButton.ButtonAppearance), Appearance);
        builder.AddComponentParameter(10, nameof(FluentMenuButton.UseMenuService), true);
        builder.AddComponentParameter(11, nameof(FluentMenuButton.MenuStyle), "border-radius:0;");
        builder.AddComponentParameter(12, nameof(FluentMenuButton.Class), "neo-menu-trigger");
        // The menu button's trigger is always this span. Only what is inside it changes between
        // custom content and the default icon, text and chevron.
        builder.AddAttribute(13, nameof(FluentMenuButton.ButtonContent), (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(14, "span");
            contentBuilder.AddAttribute(15, "class", GetTriggerContentClasses());
            contentBuilder.AddAttribute(16, "part", "trigger-content");

            if (ButtonContent is not null)
            {
                contentBuilder.AddContent(17, ButtonContent);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Icon))
                {
                    contentBuilder.OpenComponent<NeoIcon>(18);
                    contentBuilder.AddComponentParameter(19, nameof(NeoIcon.Name), Icon);
                    contentBuilder.CloseComponent();
                }

                if (!string.IsNullOrWhiteSpace(Text))
                {
                    contentBuilder.OpenElement(20, "span");
                    contentBuilder.AddContent(21, Text);
                    contentBuilder.CloseElement();
                }

                if (ShowChevron)
                {
                    contentBuilder.OpenComponent<FluentIcon<Icons.Regular.Size16.ChevronDown>>(22);
                    contentBuilder.AddComponentParameter(23, nameof(FluentIcon<Icons.Regular.Size16.ChevronDown>.Value), new Icons.Regular.Size16.ChevronDown());
                    contentBuilder.CloseComponent();
                }
            }

            contentBuilder.CloseElement();
        }));
        builder.AddAttribute(24, nameof(FluentMenuButton.ChildContent), (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(25, "div");
            contentBuilder.AddAttribute(26, "class", "neo-menu-popup square-dropdown");
            // The invariant culture keeps a dot as the decimal separator, so 220.5 becomes
            // "min-width:220.5px;" even in a culture that writes "220,5".
            contentBuilder.AddAttribute(27, "style", "min-width:" + MenuMinWidth.ToString(CultureInfo.InvariantCulture) + "px;");

            // When MenuItems is null the popup div renders with nothing inside it, and GetClasses
            // adds "is-empty" to the wrapper.
            if (MenuItems is not null)
            {
                foreach (var item in MenuItems)
                {
                    // Top-level items start at level 0. RenderMenuItem raises the level for each
                    // step of nesting.
                    contentBuilder.AddContent(28, RenderMenuItem(item, 0));
                }
            }

            contentBuilder.CloseElement();
        }));
        // The captured FluentMenuButton is used by OnAfterRender for the disabled state and by
        // HandleKeyDown to open the menu.
        builder.AddComponentReferenceCapture(29, r => _menuButton = (FluentMenuButton)r);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs after every render, including the first, so the component's Disabled value is applied
    /// again to the menu button each time; this sync hook runs before OnAfterRenderAsync.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _menuButton.ApplyDisabled(Disabled);

    /// <summary>
    /// Some browsers scroll the page on Alt+ArrowDown, which would carry the menu it opens out of
    /// view, so that default is blocked on the wrapper.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The JS setup is needed only once, because the wrapper element captured in _root stays
        // the same across re-renders.
        if (!firstRender) return;
        try
        {
            // With "await using", the module reference is released once the call returns. A
            // JSException from loading the module or calling it is swallowed, so the menu still
            // works without the key default being blocked.
            await using var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await module.InvokeVoidAsync("setHandledKeyboardDefaults", _root, new[] { "Alt+ArrowDown" });
        }
        catch (JSException)
        {
        }
    }

    private string GetTriggerContentClasses()
    {
        // With the defaults this returns "neo-menu-trigger-content direction-row align-center
        // justify-start wrap-nowrap"; SpaceBetween becomes "justify-spacebetween".
        return string.Join(" ",
        [
            "neo-menu-trigger-content",
            $"direction-{TriggerContentDirection.ToString().ToLowerInvariant()}",
            $"align-{TriggerContentAlign.ToString().ToLowerInvariant()}",
            $"justify-{TriggerContentJustify.ToString().ToLowerInvariant()}",
            $"wrap-{TriggerContentWrap.ToString().ToLowerInvariant()}"
        ]);
    }
    /// <summary>
    /// Builds one item as a fragment. A separator renders only its divider, and any other item
    /// renders a FluentMenuItem followed by each of its children, called recursively at level + 1.
    /// </summary>
    private RenderFragment RenderMenuItem(NeoMenuItem item, int level)
    {
        return builder =>
        {
            // A separator returns early, so its icon, header, flags and children are never
            // rendered.
            if (item.IsSeparator)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "neo-menu-separator");
                builder.CloseElement();
                return;
            }

            builder.OpenComponent<FluentMenuItem>(2);
            // Items that have children are rendered disabled, because their children are shown
            // flat beneath them rather than in a separate submenu.
            builder.AddAttribute(3, nameof(FluentMenuItem.Disabled), item.Disabled || item.HasChildren);
            builder.AddAttribute(4, nameof(FluentMenuItem.Class), GetItemClass(item, level));
            // The item is captured by the closure, so each FluentMenuItem reports its own
            // NeoMenuItem to OnItemClickAsync.
            builder.AddAttribute(5, nameof(FluentMenuItem.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, args => OnItemClickAsync(item, args)));
            builder.AddAttribute(6, nameof(FluentMenuItem.ChildContent), (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(0, "span");
                childBuilder.AddAttribute(1, "class", "neo-menu-item-content");

                if (!string.IsNullOrWhiteSpace(item.Icon))
                {
                    childBuilder.OpenComponent<NeoIcon>(2);
                    childBuilder.AddAttribute(3, nameof(NeoIcon.Name), item.Icon);
                    childBuilder.CloseComponent();
                }
                else
                {
                    // An empty spacer takes the icon's place so that labels line up across items
                    // with and without icons.
                    childBuilder.OpenElement(4, "span");
                    childBuilder.AddAttribute(5, "class", "neo-menu-item-icon-spacer");
                    childBuilder.CloseElement();
                }

                childBuilder.OpenElement(6, "span");
                childBuilder.AddAttribute(7, "class", "neo-menu-item-label");
                childBuilder.AddContent(8, item.Header);
                childBuilder.CloseElement();

                if (!string.IsNullOrWhiteSpace(item.ShortcutText))
                {
                    childBuilder.OpenElement(9, "span");
                    childBuilder.AddAttribute(10, "class", "neo-menu-item-shortcut");
                    childBuilder.AddContent(11, item.ShortcutText);
                    childBuilder.CloseElement();
                }

                if (item.IsChecked)
                {
                    childBuilder.OpenComponent<NeoIcon>(12);
                    childBuilder.AddAttribute(13, nameof(NeoIcon.Name), "checkmark");
                    childBuilder.AddAttribute(14, nameof(NeoIcon.Class), "neo-menu-item-check");
                    childBuilder.CloseComponent();
                }

                // The chevron only marks the item as a parent. Its children are rendered by the
                // loop after this component is closed.
                if (item.HasChildren)
                {
                    childBuilder.OpenComponent<NeoIcon>(15);
                    childBuilder.AddAttribute(16, nameof(NeoIcon.Name), "chevron-right");
                    childBuilder.AddAttribute(17, nameof(NeoIcon.Class), "neo-menu-item-submenu");
                    childBuilder.CloseComponent();
                }

                childBuilder.CloseElement();
            }));

            builder.CloseComponent();

            // Children come after the parent as siblings, so a parent A with child B renders as A
            // at level-0 and then B at level-1 in the same list.
            if (item.HasChildren)
            {
                foreach (var child in item.Items)
                {
                    builder.AddContent(7, RenderMenuItem(child, level + 1));
                }
            }
        };
    }
    /// <summary>
    /// This repeats the disabled and has-children rule, so the callbacks cannot fire for those
    /// items. The item's own OnClick is awaited before ItemClicked is raised.
    /// </summary>
    private async Task OnItemClickAsync(NeoMenuItem item, MouseEventArgs args)
    {
        if (item.Disabled || item.HasChildren)
        {
            return;
        }

        await item.OnClick.InvokeAsync(args);
        await ItemClicked.InvokeAsync(item);
    }
    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        // The pattern match rejects both a null list and an empty one, so a menu with nothing to
        // show ignores the shortcuts.
        if (Disabled || MenuItems is not { Count: > 0 })
        {
            return;
        }

        if (args.AltKey && args.Key == "ArrowDown")
        {
            // The parameter is overwritten locally. The parent's value replaces it at its next
            // render unless the parent handles IsMenuOpenChanged.
            IsMenuOpen = true;
            // The anchored menu ignores these coordinates; opening it updates the button's own
            // open state through OpenChanged, as a click does.
            await (_menuButton?.Menu?.OpenAsync(0, 0, 0, 0) ?? Task.CompletedTask);
            await IsMenuOpenChanged.InvokeAsync(true);
            await MenuOpened.InvokeAsync();
        }
        else if (args.Key == "Escape")
        {
            // Escape only updates the bound flag and raises MenuClosed; no call is made to the
            // menu button here.
            IsMenuOpen = false;
            await IsMenuOpenChanged.InvokeAsync(false);
            await MenuClosed.InvokeAsync();
        }
    }
    /// <summary>
    /// For example, with Disabled set, no items and Class "wide", this returns "neo-menu
    /// is-disabled is-empty wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-menu" };

        if (Disabled)
        {
            classes.Add("is-disabled");
        }

        if (MenuItems is null || MenuItems.Count <= 0)
        {
            classes.Add("is-empty");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The level is capped at 3, so a checked item at level 5 gets "neo-menu-item level-3
    /// is-checked".
    /// </summary>
    private static string GetItemClass(NeoMenuItem item, int level)
    {
        var classes = new List<string>
        {
            "neo-menu-item",
            $"level-{Math.Min(level, 3)}"
        };

        if (item.IsDanger)
        {
            classes.Add("is-danger");
        }

        if (item.IsChecked)
        {
            classes.Add("is-checked");
        }

        if (item.HasChildren)
        {
            classes.Add("has-children");
        }

        return string.Join(" ", classes);
    }
}
