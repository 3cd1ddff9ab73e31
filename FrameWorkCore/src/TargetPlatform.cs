public enum TargetPlatform
{
    /// <summary>
    /// None is 0, the default for an unset field.
    /// </summary>
    None = 0,
    WindowsDesktopPlatform,
    Windows10Platform
}
