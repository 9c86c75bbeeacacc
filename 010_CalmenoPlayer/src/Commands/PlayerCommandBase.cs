using System.Runtime.InteropServices.Automation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Calmeno.Api;
using Calmeno.Api.Actions;
using Calmeno.Api.Routeable.Packages.Actions;
using Calmeno.Browser;
using Calmeno.Markup;
using Calmeno.Player.Commands;
using Calmeno.Player.Extensions;
using Calmeno.Utilities;
using EAI = Calmeno.Api.ExecuteActionsInformation;
using EA = Calmeno.Api.ExecuteActionInformation;
using PD= Calmeno.Api.Routeable.ProcessDescription;
using PC = Calmeno.Api.ProcessConfiguration;
using PA = Calmeno.Api.Routeable.Packages.Actions.ProcessAction;
using System.Net.NetworkInformation;
using Calmeno.Markup.Wpf;

namespace Calmeno.Player.Commands
{
    /// <summary>
    /// Subclasses define Execute and act on the player given at construction.
    /// </summary>
    public abstract class PlayerCommandBase
    {
        protected InteractivePlayer _player;

        /// <summary>
        /// Untyped parameter: each command checks what it receives.
        /// </summary>
        public abstract void Execute(object parameter);
        
        protected PlayerCommandBase(InteractivePlayer player) 
        {
            // No null check here; a null player fails only on use.
            this._player = player;
        }
    }
}
