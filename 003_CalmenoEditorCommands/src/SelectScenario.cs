/*
 * Command type declared with no members beyond those of CommandBase.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Log;

namespace Calmeno.Editor.Commands
{
    public class SelectScenario :CommandBase
    {
        
    }
}
