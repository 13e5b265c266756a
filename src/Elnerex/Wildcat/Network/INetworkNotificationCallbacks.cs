/*
 * Declares two callbacks: one for changes in network availability and one for a no-network timer
 * tick.
 */
namespace Elnerex.Wildcat.Network
{
	public interface INetworkNotificationCallbacks
	{
		void OnNetworkAvailabilityChanged(bool isAvailable);

		void OnNoNetworkTimer(double noNetworkInterval);
	}
}
