// Stand-in for nopCommerce (written from the plug-in's calls): notification service contract.
namespace Nop.Services.Messages;

/// <summary>
/// Messages shown to the admin on the next page.
/// </summary>
public partial interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);

    void WarningNotification(string message, bool encode = true);

    void ErrorNotification(string message, bool encode = true, int timeout = 0);

    Task ErrorNotificationAsync(Exception exception, bool logException = true);
}
