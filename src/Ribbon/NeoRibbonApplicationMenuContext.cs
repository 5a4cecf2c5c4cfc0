namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Holds mutable flyout state without turning every keyboard mnemonic update into
/// a cascading-value invalidation for the whole Ribbon.
/// </summary>
internal sealed class NeoRibbonApplicationMenuContext
{
    /// <summary>
    /// Ordinal set so each disallowed control name is logged only once per context.
    /// </summary>
    private readonly HashSet<string> _reportedViolations = new(StringComparer.Ordinal);
    private bool _isFlyoutOpen;

    internal event EventHandler? Changed;

    internal bool IsFlyoutOpen => _isFlyoutOpen;

    internal void SetFlyoutOpen(bool isOpen)
    {
        // Ignoring repeated values avoids raising Changed and rerendering when nothing changed.
        if (_isFlyoutOpen == isOpen)
            return;

        _isFlyoutOpen = isOpen;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A control is allowed in MajorItems when it says so, or is a large labelled button
    /// (<paramref name="large"/>) or switches the menu's view (<paramref name="supportsViewSwitching"/>),
    /// and it is neither unsupported nor a control that can go without a label. A name alone is
    /// therefore not allowed.
    /// </summary>
    internal void ReportControl(string controlName, bool isAllowed = false, bool large = false, bool requiresLabel = true, bool supported = true, bool supportsViewSwitching = false)
    {
        isAllowed = supported && requiresLabel && (isAllowed || large || supportsViewSwitching);
        // Allowed controls are never logged; Add returns false for a name already reported.
        if (isAllowed || !_reportedViolations.Add(controlName))
            return;

        Console.WriteLine(
            $"[NeoRibbonApplicationMenu] '{controlName}' is not permitted in Application Menu MajorItems. " +
            "Use Button, DropDownButton, SplitButton, or a Command Gallery.");
    }
}
