namespace SolleVo.UiKit.Blazor.Components.Presentation;

// ===== Shared Enums =====

/// <summary>Avatar size options.</summary>
public enum PersonaSize { Tiny, ExtraSmall, Small, Medium, Large, ExtraLarge, Huge }

/// <summary>Presence status indicator.</summary>
public enum PersonaPresence { Unknown, Available, Busy, Away, Blocked, DoNotDisturb, Offline, OutOfOffice }

/// <summary>Avatar shape.</summary>
public enum AvatarShape { Circular, Square }

/// <summary>Avatar color theme.</summary>
public enum AvatarColor { Neutral, Brand, Colorful, Red, Orange, Gold, Green, Teal, Blue, Purple, Pink }

/// <summary>Active state with unset support. Value "Unset" means inherit from group.</summary>
public enum AvatarActive { Unset, Active, Inactive }

/// <summary>Active visual appearance.</summary>
public enum AvatarActiveAppearance { Ring, RingShadow }

/// <summary>Group layout mode.</summary>
public enum AvatarGroupLayout { Spread, Stack, Pie }

/// <summary>Overflow indicator display mode.</summary>
public enum AvatarGroupOverflowIndicator { Plus, Count }

/// <summary>Persona text alignment.</summary>
public enum PersonaTextAlignment { Start, Center, End }
