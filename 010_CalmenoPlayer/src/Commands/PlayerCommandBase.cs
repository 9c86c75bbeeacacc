/*
 * Abstract base for player commands: subclasses implement Execute and reach the InteractivePlayer
 * passed to the constructor through a protected field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Calmeno.Api;
using Calmeno.Browser;
using Calmeno.Markup;
using Calmeno.Player.Commands;
using Calmeno.Player.Extensions;
using Calmeno.Utilities;
using System.Net.NetworkInformation;

namespace Calmeno.Player.Commands
{
    public abstract class PlayerCommandBase
    {
        protected InteractivePlayer _player;

        /// <summary>
        /// The parameter is typed as object, so each subclass decides how to read it.
        /// </summary>
        public abstract void Execute(object parameter);
        
        protected PlayerCommandBase(InteractivePlayer player) 
        {
            this._player = player;
        }
    }
}
