namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// High-level value type used to drive editor and operator selection.
/// </summary>
public enum NeoGridFilterType
{
    Text,
    Number,
    Date,
    Boolean,
    Select
}

/// <summary>
/// Comparison operator applied by the current filter state.
/// </summary>
public enum NeoGridFilterOperator
{
    Contains,
    NotContains,
    Equals,
    NotEquals,
    StartsWith,
    EndsWith,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Between,
    IsEmpty,
    IsNotEmpty
}

/// <summary>
/// Determines whether filtering is applied fully on the client side or delegated to the server.
/// </summary>
public enum NeoGridFilterMode
{
    Client,
    Server
}
