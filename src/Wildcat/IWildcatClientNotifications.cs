/*
 * Declares callbacks for successful authentication, failed reauthentication and reconnection
 * attempts.
 */
namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public interface IWildcatClientNotifications
    {
        void OnAuthenticated(string sessionId);

        void OnFailedToReauthenticate();

        void OnReconnecting();
    }
}
