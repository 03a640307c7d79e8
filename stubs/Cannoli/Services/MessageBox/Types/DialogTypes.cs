// Stand-in for Cannoli's message-box types (the Cannoli UI framework, which no registry serves).
namespace Cannoli.Services.MessageBox.Types
{
    public enum DialogIcons
    {
        Info,
        Question,
        Warning,
        Error
    }

    public enum DialogResults
    {
        None,
        Ok,
        Cancel,
        Yes,
        No
    }
}
