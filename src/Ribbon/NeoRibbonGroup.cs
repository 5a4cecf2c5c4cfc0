using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Layout;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// A labelled group of controls inside a <see cref="NeoRibbonTab"/>. The ribbon picks its size as
/// the width changes, and the controls follow that size through the cascaded presentation
/// context; at Popup size the group becomes one button whose flyout holds the controls. The user
/// can collapse the group, and the ribbon keeps that choice in its persisted state.
/// </summary>
public class NeoRibbonGroup : ComponentBase, IDisposable
{
    private readonly NeoRibbonGroupLayoutContext _layoutContext = new();
    private readonly string _bodyId = $"neo-ribbon-group-{Guid.NewGuid():N}";
    private NeoRibbonControlSize _calculatedSize = NeoRibbonControlSize.Large;
    private NeoRibbonControlPresentationContext? _presentationContext;
    private NeoRibbonCustomLayoutContext? _customLayoutContext;
    private bool _isPopupOpen;
    private bool? _isCollapsed;
    private bool _layoutChanged = true;
    private string? _lastLayoutWarning;

    [CascadingParameter] internal NeoRibbon? Ribbon { get; set; }
    [CascadingParameter] internal NeoRibbonTab? Tab { get; set; }

    /// <summary>Id that scaling rules and the persisted collapsed state refer to.</summary>
    [Parameter] public string Id { get; set; } = string.Empty;

    /// <summary>Caption shown under the controls and on the Popup button.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>Icon of the Popup button.</summary>
    [Parameter] public string? IconName { get; set; }

    /// <summary>Groups with the lowest Priority shrink first when the ribbon narrows.</summary>
    [Parameter] public int Priority { get; set; }

    /// <summary>Width of the group at Large size; the ribbon estimates the smaller sizes from it.</summary>
    [Parameter] public double MinClassicWidth { get; set; } = 200;

    /// <summary>Built-in layout the controls follow; the group warns when they do not fit it.</summary>
    [Parameter] public NeoRibbonSizeDefinition? SizeDefinition { get; set; }

    /// <summary>Name of one of the ribbon's CustomSizeDefinitions, laid out by NeoRibbonNamedControl.</summary>
    [Parameter] public string? CustomSizeDefinition { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal string? TabId => Tab?.Id;
    internal string ScalingId => Id;

    /// <summary>
    /// The user's toggle wins; before any toggle the ribbon's persisted state decides.
    /// </summary>
    private bool IsCollapsed => _isCollapsed ?? Ribbon?.IsGroupCollapsed(Id) ?? false;

    private bool IsPopup => _calculatedSize == NeoRibbonControlSize.Popup;

    protected override void OnInitialized()
    {
        if (string.IsNullOrWhiteSpace(Id))
        {
            Id = $"group-{Guid.NewGuid():N}";
        }

        _layoutContext.Changed += HandleLayoutChanged;
        Ribbon?.RegisterScalingGroup(this);
    }

    protected override void OnParametersSet() => UpdateCustomLayout();

    private void UpdateCustomLayout()
    {
        // A custom definition gives one layout per size; Popup uses the Small one.
        var definition = string.IsNullOrWhiteSpace(CustomSizeDefinition) ? null : Ribbon?.FindCustomSizeDefinition(CustomSizeDefinition)?.For(_calculatedSize);
        if (!ReferenceEquals(definition, _customLayoutContext?.Definition))
        {
            _customLayoutContext = definition is null ? null : new NeoRibbonCustomLayoutContext(definition);
        }
    }

    /// <summary>
    /// Called by the ribbon's scaling. Large and Popup leave the controls at their own sizes (in the
    /// flyout they show in full); Medium and Small make every control follow the group.
    /// </summary>
    internal void SetCalculatedSize(NeoRibbonControlSize size)
    {
        if (_calculatedSize == size)
        {
            return;
        }

        _calculatedSize = size;
        _presentationContext = size is NeoRibbonControlSize.Medium or NeoRibbonControlSize.Small ? new NeoRibbonControlPresentationContext(size) : null;
        _isPopupOpen = false;
        UpdateCustomLayout();
        _ = InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var info = SizeDefinition is { } sizeDefinition ? NeoRibbonSizeDefinitionCatalog.Get(sizeDefinition) : null;
        var classes = "neo-ribbon-group size-" + _calculatedSize.ToString().ToLowerInvariant()
            + (SizeDefinition is { } definition ? " size-definition-" + NeoRibbonSizeDefinitionCatalog.CssKey(definition) : string.Empty)
            + (IsCollapsed && !IsPopup ? " is-collapsed" : string.Empty);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", classes);
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Label);
        builder.AddAttribute(4, "style", info is null ? null : $"--neo-ribbon-group-rows:{info.Rows}");

        if (IsPopup)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "neo-ribbon-command-button neo-ribbon-group-popup-button size-large");
            builder.AddAttribute(8, "aria-haspopup", "dialog");
            builder.AddAttribute(9, "aria-expanded", _isPopupOpen ? "true" : "false");
            builder.AddAttribute(10, "aria-controls", _bodyId);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isPopupOpen = !_isPopupOpen));
            builder.OpenComponent<NeoIcon>(12);
            builder.AddComponentParameter(13, "Name", NeoRibbonCommand.ResolveIconName(IconName));
            builder.AddComponentParameter(14, "Size", NeoRibbonCommand.GetIconPixelSize(NeoRibbonControlSize.Large));
            builder.AddComponentParameter(15, "Class", "neo-ribbon-command-icon");
            builder.CloseComponent();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "neo-ribbon-command-label");
            builder.AddContent(18, Label);
            builder.CloseElement();
            builder.CloseElement();

            if (_isPopupOpen)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "neo-ribbon-group-popup-backdrop");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isPopupOpen = false));
                builder.CloseElement();
            }
        }

        // The body keeps its place in the tree at every size, so the controls keep their state
        // when the group switches to or from the flyout.
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "id", _bodyId);
        builder.AddAttribute(24, "class", "neo-ribbon-group-body"
            + (IsPopup ? " neo-ribbon-group-popup" + (_isPopupOpen ? " is-open" : string.Empty) : string.Empty)
            + (_customLayoutContext is null ? string.Empty : " has-custom-layout"));
        builder.AddAttribute(25, "role", IsPopup ? "dialog" : null);
        builder.AddAttribute(26, "aria-label", IsPopup ? Label : null);
        builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args =>
        {
            if (args.Key == "Escape") _isPopupOpen = false;
        }));
        builder.OpenComponent<CascadingValue<NeoRibbonGroupLayoutContext>>(28);
        builder.AddComponentParameter(29, "Value", _layoutContext);
        builder.AddComponentParameter(30, "IsFixed", true);
        builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<CascadingValue<NeoRibbonControlPresentationContext>>(0);
            layout.AddComponentParameter(1, "Value", _presentationContext);
            layout.AddComponentParameter(2, "ChildContent", (RenderFragment)(presentation =>
            {
                presentation.OpenComponent<CascadingValue<NeoRibbonCustomLayoutContext>>(0);
                presentation.AddComponentParameter(1, "Value", _customLayoutContext);
                presentation.AddComponentParameter(2, "ChildContent", ChildContent);
                presentation.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (!IsPopup)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "neo-ribbon-group-caption");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "neo-ribbon-group-label");
            builder.AddContent(36, Label);
            builder.CloseElement();
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "neo-ribbon-group-collapse");
            builder.AddAttribute(40, "aria-expanded", IsCollapsed ? "false" : "true");
            builder.AddAttribute(41, "aria-controls", _bodyId);
            builder.AddAttribute(42, "aria-label", (IsCollapsed ? "Expandir grupo " : "Contraer grupo ") + Label);
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapsed));
            builder.OpenComponent<NeoIcon>(44);
            builder.AddComponentParameter(45, "Name", IsCollapsed ? "chevron-down" : "chevron-up");
            builder.AddComponentParameter(46, "Size", 12);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The controls register while the body renders, so the layout is checked once they are in.
        if (_layoutChanged)
        {
            _layoutChanged = false;
            WarnIfLayoutDoesNotFit();
        }
    }

    private void ToggleCollapsed()
    {
        _isCollapsed = !IsCollapsed;
        Ribbon?.UpdateGroupCollapsedState(Id, _isCollapsed.Value);
    }

    private void HandleLayoutChanged(object? sender, EventArgs args) => _layoutChanged = true;

    /// <summary>
    /// Checks the registered controls against SizeDefinition: the check box it needs, the control
    /// family it is built around, and for plain layouts the number of controls. Composite controls
    /// (font control, in-ribbon gallery, control groups) also register their parts, so layouts
    /// built around a family are not counted. Each distinct problem is logged once.
    /// </summary>
    private void WarnIfLayoutDoesNotFit()
    {
        if (SizeDefinition is not { } definition || _layoutContext.Families.Count == 0)
        {
            return;
        }

        var info = NeoRibbonSizeDefinitionCatalog.Get(definition);
        var families = _layoutContext.Families;
        string? problem = null;
        if (info.ContainsCheckBox && !families.Contains(NeoRibbonLayoutControlFamily.CheckBox))
        {
            problem = "needs a check box";
        }
        else if (info.LayoutControlFamily is { } family && !families.Contains(family))
        {
            problem = $"needs a {family} control";
        }
        else if (info.LayoutControlFamily is null && (families.Count < info.MinimumControls || families.Count > info.MaximumControls))
        {
            problem = info.MaximumControls == int.MaxValue
                ? $"takes at least {info.MinimumControls} controls but has {families.Count}"
                : $"takes {info.MinimumControls} to {info.MaximumControls} controls but has {families.Count}";
        }

        var warning = problem is null ? null : $"[NeoRibbonGroup] Group '{Label ?? Id}' uses SizeDefinition {definition}, which {problem}.";
        if (warning is not null && warning != _lastLayoutWarning)
        {
            Console.WriteLine(warning);
        }

        _lastLayoutWarning = warning;
    }

    public void Dispose()
    {
        _layoutContext.Changed -= HandleLayoutChanged;
        Ribbon?.UnregisterScalingGroup(this);
    }
}
