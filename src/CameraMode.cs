/// <summary>
/// Values of CameraManager.CameraMode.
/// </summary>
public static class CameraMode
{
    /// <summary>
    /// The third-person view, in which block rows are turned -90 degrees about Z.
    /// </summary>
    public const int RightSide = 0;
}
