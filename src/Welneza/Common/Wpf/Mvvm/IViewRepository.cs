/*
 * Contract that maps a view model type to the type of its view.
 */
using System;

namespace Welneza.Common.Wpf.Mvvm
{
  public interface IViewRepository
  {
    Type GetViewType(Type viewModelType);
  }
}
