namespace MVVMLight.Messaging
{
    /// <summary>
    /// The MVVM Light messenger under the name the view models use; Default is the package's.
    /// </summary>
    public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger
    {
    }
}
