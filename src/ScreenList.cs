/*
 * Holds one screen entry for display: a thumbnail image, a name and a window handle.
 */
namespace garvafen.ViewModel
{
    using System;
    using System.Windows.Media;

    public class ScreenList
    {
        public ImageSource ScreenThumb { get; set; }
        public string ScreenName { get; set; }
        public IntPtr ScreenHWND { get; set; }
    }
}
