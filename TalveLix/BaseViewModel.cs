using System.ComponentModel;

namespace TalveLix
{
  /// <summary>
  /// Base class of the view models. Tells the bound WPF controls when a property has changed.
  /// </summary>
  public class BaseViewModel : INotifyPropertyChanged
  {
    /// <summary> Raised after a property value has changed </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the given property, so that the controls bound to it read it again
    /// </summary>
    /// <param name="propertyName">Name of the property that changed</param>
    public void OnPropertyChanged(string propertyName)
    {
      // "?." skips the call when no handler is attached.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
