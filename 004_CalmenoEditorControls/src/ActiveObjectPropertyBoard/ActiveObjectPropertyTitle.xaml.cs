/*
 * Shows the ID of the selected active object of the current project in a title text block. The
 * constructor subscribes to the static project-changed event. On each project change the handler
 * moves the selection subscription from the previous object list to the new project's list. Each
 * selection change then writes the selected item's ID into the text.
 */
namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard
{
    using System;
    using System.Windows.Controls;
    using Calmeno.Editor.ViewModel;

    public partial class ActiveObjectPropertyTitle : UserControl
    {
        private ActiveObjectList _currentObjectList;

        public ActiveObjectPropertyTitle()
        {
            this.InitializeComponent();

            AvsProject.CurrentProjectChanged += AvsProject_CurrentProjectChanged;
        }

        private void AvsProject_CurrentProjectChanged(object sender, EventArgs e)
        {
            // The old list is unhooked first, so a replaced project's selection changes no longer
            // update this title.
            if (this._currentObjectList != null)
                this._currentObjectList.SelectedItemChanged -= ActiveObjects_SelectedItemChanged;

            if (AvsProject.CurrentProject != null)
            {
                AvsProject.CurrentProject.ActiveObjects.SelectedItemChanged += ActiveObjects_SelectedItemChanged;
                this._currentObjectList = AvsProject.CurrentProject.ActiveObjects;
            }
        }

        private void ActiveObjects_SelectedItemChanged(object sender, EventArgs e)
        {
            // A null selection leaves the text unchanged, so the last shown ID stays visible.
            if (AvsProject.CurrentProject.ActiveObjects.SelectedItem != null)
                this.TextBlockIDValue.Text = AvsProject.CurrentProject.ActiveObjects.SelectedItem.ID.ToString();
        }
    }
}
