/*
 * Nine scenario commands, numbered in declaration order with PlayFile as zero.
 */
using Calmeno.Api;


namespace Calmeno.Editor.ViewModel.ScenarioCommands
{
	public enum ScenarioCommandType
	{
		PlayFile,
		Pause,
		ExecScenario, 
		PlaySpeed,
		SoundOff,
		SoundOn,
		PlayStop,
    GoFromPoint,
    PlayCycle
	}
}
