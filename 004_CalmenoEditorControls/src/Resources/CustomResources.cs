/*
 * Localization resource that supplies a new LocalizedStrings instance as its Resource whenever
 * InitializeResource runs.
 */
using System.Resources;
using System.Windows;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Resources
{
    public class CustomResources : LocalizationResourceBase<LocalizedStrings>
    {
        public override void InitializeResource()
        {
            Resource = new LocalizedStrings();
        }
    }
}
