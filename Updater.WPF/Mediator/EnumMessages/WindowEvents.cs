namespace Updater.WPF.Mediator.EnumMessages
{
    /// <summary>
    /// Mediator messages about the program's windows.
    /// </summary>
    public enum WindowEvents
    {
        ShowMainWindow
    }
}
