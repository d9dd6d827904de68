/// <summary>
/// Input actions in declaration order, from firing and movement through chat, camera control and
/// screenshots.
/// </summary>
public enum Key
{
    Fire1, Zoom, Use, Forward, Backward, Left, Right, Jump,
    Slow, Fast, Crouch, Item1, Item2, Item3, Item4, Hands, Surrender,
    Reload, VoiceChat, GlobalChat, LocalChat, MissonMenu,
    ChangeCamera, CameraUp, CameraDown, CameraLeft, CameraRight, CameraIn, CameraOut, CameraZoomIn, CameraZoomOut,
    Screenshot
}
