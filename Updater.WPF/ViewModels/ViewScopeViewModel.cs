/*
 * Holds a ViewScopes value together with a string label, both freely settable.
 */
using GarrolorUpdater.Models.Enums;

namespace Updater.WPF.ViewModels {
  public class ViewScopeViewModel {
    public ViewScopes ViewScope { get; set; }
    public string Label { get; set; }

    public ViewScopeViewModel() { }
  }
}
