namespace Welneza.Common.Wpf.Mvvm
{
  /// <summary>
  /// Represents a WPF view (e.g. UserControl, Window, etc.) that supports the 
  /// Model-View-ViewModel (MVVM) pattern. 
  /// </summary>
  /// <typeparam name="TModel">
  /// The type of the view model.
  /// </typeparam>
  public interface IViewFor<out TModel>
  {
    /// <summary>
    /// Covariant, so a view for a derived view model can be used as a view for its base.
    /// </summary>
    TModel ViewModel { get; }
  }
}
