namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Answer shown by <see cref="NeoNaturalLanguageQuery"/>.</summary>
public class NeoQueryResult
{
    public string? Summary { get; set; }
    public string? Sql { get; set; }
    /// <summary>When set, it is shown instead of the summary, the SQL and the table.</summary>
    public string? ErrorMessage { get; set; }
    /// <summary>Column names, in display order; each is a key of the rows.</summary>
    public List<string>? Columns { get; set; }
    public List<Dictionary<string, object?>>? Rows { get; set; }
}
