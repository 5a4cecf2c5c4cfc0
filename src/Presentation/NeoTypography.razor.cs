namespace SolleVo.UiKit.Blazor.Components.Presentation;

// ===== Shared Enums (used by multiple components) =====

/// <summary>Label size options.</summary>
public enum LabelSize { Small, Medium, Large }
/// <summary>Label font weight options.</summary>
public enum LabelWeight { Regular, Semibold }

/// <summary>InfoLabel size options.</summary>
public enum InfoLabelSize { Small, Medium, Large }

/// <summary>ProgressBar thickness options.</summary>
public enum ProgressBarThickness { Small, Medium, Large }

/// <summary>ProgressBar color options.</summary>
public enum ProgressBarColor { Brand, Success, Warning, Error }

/// <summary>ProgressBar validation state options.</summary>
public enum ProgressBarValidationState { None, Success, Warning, Error }

/// <summary>Spinner size.</summary>
public enum SpinnerSize { Tiny, ExtraSmall, Small, Medium, Large, ExtraLarge, Huge }

/// <summary>Spinner appearance.</summary>
public enum SpinnerAppearance { Neutral, Brand, Inverted }

/// <summary>Spinner label placement.</summary>
public enum SpinnerLabelPosition { After, Before, Below }

/// <summary>Alert intent/semantic type.</summary>
public enum NeoAlertIntent { Info, Warning, Error, Success }

/// <summary>Background tone.</summary>
public enum NeoTone { Neutral, Primary, Success, Warning, Danger, Info }

/// <summary>Rating shape.</summary>
public enum RatingShape { Star, Circle, Square }

/// <summary>Rating size.</summary>
public enum RatingSize { Small, Medium, Large, XLarge }

/// <summary>Rating color theme.</summary>
public enum RatingColor { Base, Brand, Marigold }

/// <summary>Container connectivity states.</summary>
public enum ConnectivityState
{
    /// <summary>
    /// Online is the default state because it is declared first.
    /// </summary>
    Online,
    Offline,
    Degraded,
    Recovering
}

/// <summary>VoIP/telephony call status for UI display.</summary>
public enum CallDisplayStatus
{
    /// <summary>
    /// Requested is the first status of a call; Ended, Failed and Cancelled are end states.
    /// </summary>
    Requested,
    Ringing,
    Connected,
    Ended,
    Failed,
    Cancelled
}

/// <summary>Call channel type.</summary>
public enum CallChannel
{
    /// <summary>
    /// WebRtc is the default channel because it is declared first.
    /// </summary>
    WebRtc,
    Callback
}

/// <summary>Image shape.</summary>
public enum ImageShape { Square, Rounded, Circular }

/// <summary>Image fit/scaling.</summary>
public enum ImageFit { Default, None, Contain, Cover, Center }

/// <summary>Icon position relative to text.</summary>
public enum IconPosition { Before, After }

/// <summary>Text horizontal alignment.</summary>
public enum TextAlign { Left, Center, Right, Justify }

/// <summary>Font weight/boldness.</summary>
public enum TextWeight { Regular, Medium, Semibold, Bold }

/// <summary>Font family choice.</summary>
public enum TextFont { Base, Monospace }

/// <summary>Predefined text size values that map to Fluent UI typography tokens.</summary>
public enum TextSize
{
    /// <summary>
    /// Explicit values equal the token number, so casting to int yields 100 to 900; there is no
    /// zero member.
    /// </summary>
    Size100 = 100,
    Size200 = 200,
    Size300 = 300,
    Size400 = 400,
    Size500 = 500,
    Size600 = 600,
    Size700 = 700,
    Size800 = 800,
    Size900 = 900
}
