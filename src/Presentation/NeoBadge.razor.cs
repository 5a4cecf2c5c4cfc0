namespace SolleVo.UiKit.Blazor.Components.Presentation;

// ===== Shared Enums =====

/// <summary>Visual appearance style for Badge.</summary>
public enum NeoBadgeAppearance
{
    /// <summary>
    /// Filled is the default appearance because it is declared first.
    /// </summary>
    Filled,
    Ghost,
    Outline,
    Tint
}

/// <summary>Color/semantic variant for Badge.</summary>
public enum NeoBadgeColor
{
    /// <summary>
    /// Accent is the default color; inserting members shifts every later integer value.
    /// </summary>
    Accent,
    Primary,
    Neutral,
    Info,
    Success,
    Warning,
    Danger,
    Important,
    Severe,
    // Solid/Filled style semantic colors
    Subtle,
    Draft,
    Pending,
    Processing,
    Completed,
    Cancelled,
    // Tint color
    Tint
}

/// <summary>Shape variant for Badge component.</summary>
public enum NeoBadgeShape
{
    /// <summary>
    /// Circular is the default shape because it is declared first.
    /// </summary>
    Circular,
    Rounded,
    Square
}

/// <summary>Size variant for Badge component sizing.</summary>
public enum NeoBadgeSize
{
    Tiny,
    ExtraSmall,
    Small,
    Medium,
    Large,
    ExtraLarge
}
