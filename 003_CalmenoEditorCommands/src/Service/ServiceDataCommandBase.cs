namespace Calmeno.Editor.Commands.Service
{
    // класс, который обеспечивает выполнение комманд, работающих с данными о сервисе
    /// <summary>
    /// Общий класс для команд, работающих с Service
    /// </summary>
    public class ServiceDataCommandBase : CommandBase
    {
        /// <summary>
        /// Параметры, созданые в вэб-сервисе
        /// </summary>
        public ViewModel.Service.ServiceData ServiceData
        {
            // Not cached: each access returns whatever ServiceData.CurrentServiceData holds at
            // that moment.
            get
            {
                return ViewModel.Service.ServiceData.CurrentServiceData;
            }
        }
        #region Overrides of CommandBase
        /// <summary>
        /// Does nothing, so subclasses can safely call base.Execute.
        /// </summary>
        public override void Execute(object parameter)
        {

        }
        #endregion
    }
}
