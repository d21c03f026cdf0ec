/*
 * Shows success or error notifications, each with a title and a message.
 */
namespace BrariZo.Services;

public interface IWindowsNotificationService
{
    void Success(string title, string message);
    void Error(string title, string message);
}
