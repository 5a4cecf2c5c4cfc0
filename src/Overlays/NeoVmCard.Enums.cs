/*
 * Roles, runtime states, actions and action display modes for a VM card, plus a flag set of
 * allowed actions. The permission members share the action names but not their values: action
 * Start is 0 while permission Start is 1. Casting one enum to the other therefore yields a
 * different member.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public enum NeoVmCardRole
{
    Instructor,
    Participant,
    Student,
    ReadOnly
}

public enum NeoVmRuntimeState
{
    Unknown,
    Creating,
    Cloning,
    Running,
    Stopped,
    Suspended,
    Provisioning,
    Ready,
    Error,
    Deleted,
    NoVm
}

public enum NeoVmAction
{
    Start,
    Stop,
    Restart,
    Resize,
    Console,
    Clone,
    MarkReady,
    Delete,
    Maximize,
    Minimize
}

public enum NeoVmActionDisplayMode
{
    IconsOnly,
    IconsAndLabels,
    LabelsOnly,
    Adaptive,
    /// <summary>Same as <see cref="IconsAndLabels"/>: icon and visible label.</summary>
    Expanded = IconsAndLabels
}

/// <summary>
/// Each member is its own bit, so members combine: Start | Console is 1 | 16 = 17.
/// </summary>
[Flags]
public enum NeoVmActionPermissions
{
    None       = 0,
    Start      = 1 << 0,
    Stop       = 1 << 1,
    Restart    = 1 << 2,
    Resize     = 1 << 3,
    Console    = 1 << 4,
    Clone      = 1 << 5,
    MarkReady  = 1 << 6,
    Delete     = 1 << 7,
    Maximize   = 1 << 8,
    Minimize   = 1 << 9
}
