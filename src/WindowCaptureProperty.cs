namespace garvafen.ViewModel
{
    /// <summary>
    /// The capture properties of one window entry of WindowList.
    /// </summary>
    public class WindowCaptureProperty
    {
    }
}
