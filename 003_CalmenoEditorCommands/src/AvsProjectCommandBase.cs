using System;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Базовый класс для реализации команд событий над avs - файлом
    /// </summary>
    public class AvsProjectCommandBase : CommandBase
    {
        /// <summary>
        /// Счетчик команд
        /// </summary>
        public static uint CommandCounter = 0;

        /// <summary>
        /// Событие, возникающее при количестве комманд, больших определенного числа
        /// </summary>
        public static event Func<CommandBase, bool> CommandMoreCounterEvent;

        /// <summary>
        /// Событие, возникающее при количестве комманд, больших определенного числа
        /// </summary>
        /// <param name="cmd"></param>
        public static bool OnCommandMoreCounter(CommandBase cmd)
        {
            // With no subscriber the result is false.
            return CommandMoreCounterEvent == null ? default(bool) : CommandMoreCounterEvent(cmd);
        }

        /// <summary>
        /// конструктор
        /// </summary>
        public AvsProjectCommandBase()
        {

        }

        /// <summary>
        /// выполение команд счетчика
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            // Every run marks the project changed and counts. The counter is static and shared by
            // all such commands. Runs 1 to 3 only count; run 4 raises the event and resets the
            // counter to 0.
            AvsProject.IsChanged = true;
            CommandCounter++;

            if (CommandCounter > 3)
            {
                OnCommandMoreCounter(this);
                CommandCounter = 0;
            }
        }

        public ViewModel.AvsProject AvsProject { get { return ViewModel.AvsProject.CurrentProject; } }
    }
}
