/*
 * Exposes an InteractivePlayer through the IPlayer interface by forwarding each call, with its
 * argument unchanged, to the wrapped instance.
 */
using Calmeno.Api;

namespace Calmeno.Player
{
    public class PlayerImplementation
        : IPlayer
    {
        InteractivePlayer _player;

        /// <summary>
        /// Only this assembly can construct it; a null player is stored unchecked and throws on the
        /// first forwarded call.
        /// </summary>
        internal PlayerImplementation(InteractivePlayer player)
        {
            _player = player;
        }
        public void GoToFrame(uint frame)
        {
			_player.GoToFrame(frame);	
        }

        public void PerformActiveObjectClick(uint activeObjectID)
        {
            _player.PerformActiveObjectClick(activeObjectID);
        }

        public void PerformAvsTransition(string parameters)
        {
            _player.PerformAvsTransition(parameters);
        }
    }
}
