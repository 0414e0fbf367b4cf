/*
 * The base class for view models: it raises PropertyChanged either with just the property name or
 * with extended args that also carry the old and new values. Because it derives from
 * DependencyObject, each instance belongs to the thread that created it.
 */
namespace garvafen.ViewModel
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Base of the view models: a DependencyObject that raises PropertyChanged, and with
    /// OnPropertyChangedExt also the old and the new value.
    /// </summary>
    public class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Listeners that need the values cast the args to PropertyChangedExtendedEventArgs, while
        /// plain listeners see only the name.
        /// </summary>
        protected void OnPropertyChangedExt(string propertyName, object oldValue, object newValue)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue));
        }
    }

    public class PropertyChangedExtendedEventArgs : PropertyChangedEventArgs
    {
        public PropertyChangedExtendedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
