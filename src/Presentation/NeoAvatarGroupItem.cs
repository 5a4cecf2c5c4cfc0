namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Item de avatar para usar en <see cref="NeoAvatarGroup"/>.
/// </summary>
public class NeoAvatarGroupItem
{
    /// <summary>
    /// Nombre a mostrar. Si se omite la imagen, se usan las iniciales.
    /// </summary>
    public string? Name { get; set; }
    /// <summary>
    /// URL o contenido de imagen del avatar.
    /// </summary>
    public string? ImageUrl { get; set; }
    /// <summary>
    /// Texto alternativo de la imagen.
    /// </summary>
    public string? ImageAlt { get; set; }
    /// <summary>
    /// Indicador de presencia opcional.
    /// </summary>
    public PersonaPresence Presence { get; set; }
    /// <summary>
    /// Forma del avatar cuando no se usa imagen.
    /// </summary>
    public AvatarShape Shape { get; set; }
    /// <summary>
    /// Color del avatar cuando se generan iniciales.
    /// </summary>
    public AvatarColor Color { get; set; } = AvatarColor.Colorful;
}
