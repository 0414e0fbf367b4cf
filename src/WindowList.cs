/*
 * Holds one window entry for display: a thumbnail image, a name and WindowCaptureProperty
 * settings.
 */
namespace garvafen.ViewModel
{
    using System.Windows.Media;

    public class WindowList
    {
        public ImageSource WindowThumb { get; set; }
        public string WindowName { get; set; }
        public WindowCaptureProperty WindowProp { get; set; }
    }
}
