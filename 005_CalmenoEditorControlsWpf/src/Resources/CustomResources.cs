/*
 * Supplies localized strings by setting a new LocalizedStrings instance as the resource when
 * InitializeResource is called.
 */
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Wpf.Resources
{
    public class CustomResources : LocalizationResourceBase<LocalizedStrings>
    {
        #region Public Methods

        //инициализация ресурсов
        public override void InitializeResource()
        {
            Resource = new LocalizedStrings();
        }
        #endregion
    }
}
