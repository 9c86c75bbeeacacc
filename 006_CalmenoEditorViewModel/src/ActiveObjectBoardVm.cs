namespace Calmeno.Editor.ViewModel
{
    using System;

    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using System.Windows;

    using Calmeno;


public class ActiveObjectBoardVm : ModelBase
{
  private ObservableCollection<MarkupStripVm> _markupStrips;

  private AvsProject _currentProject;

  private VideoFile _selectedItem;


  public ActiveObjectBoardVm(AvsProject project)
  {
    CurrentProject = project;
    // The setter already ran SetUp for a new project, so this second call rebuilds the strips
    // again. A null project leaves MarkupStrips null.
    SetUp();
  }

  private void SetUp()
  {
    // With no project, the strips and selection keep their earlier values.
    if (CurrentProject == null) return;
    // The selection is copied once here and not updated when the project's selection changes
    // later.
    SelectedItem = CurrentProject.Videos.SelectedItem;
    ActiveObjectList source = CurrentProject.ActiveObjects;
    MarkupStrips = new ObservableCollection<MarkupStripVm>(source.Select(o => new MarkupStripVm(o)));
    // Unsubscribing before subscribing keeps the handler attached at most once when SetUp runs
    // again for the same list. A list from an earlier project stays subscribed after the project
    // changes.
    source.CollectionChanged -= activeObjects_CollectionChanged;
    source.CollectionChanged += activeObjects_CollectionChanged;
  }


  /// <summary>Adds a number of new markup strips when new active objects are created</summary>
  /// <param name="items">IEnumerable of type ActiveObject</param>
  private void AddNewItems(IEnumerable<ActiveObject> items)
  {
    foreach (ActiveObject activeObject in items)
    {
      MarkupStrips.Add(new MarkupStripVm(activeObject));
    }
  }



  /// <summary>Removes a markup strip from the Calmeno board when an active object has been deleted</summary>
  /// <param name="items">IEnumerable of type ActiveObject</param>
  private void RemoveItems(IEnumerable<ActiveObject> items)
  {
    foreach (ActiveObject activeObject in items)
    {
      // Strips are matched by ID rather than by reference, so a removed object equal by ID to the
      // one a strip holds still removes that strip. Only the first match goes; a missing one is
      // skipped.
      MarkupStripVm ms = MarkupStrips.Where(ms1 => ms1.ActiveObject.ID == activeObject.ID).FirstOrDefault();
      if (ms != null) MarkupStrips.Remove(ms);
    }
  }


  /// <summary>Handles CollectionChanged event of ActiveObjectList</summary>
  /// <param name="sender">sender object</param>
  /// <param name="e">notify collection changed event args</param>
  /// <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/>
  private void activeObjects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
  {
    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
    {

      AddNewItems(e.NewItems.Cast<ActiveObject>());
    }
    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
    {
      RemoveItems(e.OldItems.Cast<ActiveObject>());

    }
    else
    {
      // Reset, Replace and Move rebuild the strips from the project's current objects.
      IEnumerable<ActiveObject> items = CurrentProject.ActiveObjects;
      MarkupStrips = new ObservableCollection<MarkupStripVm>(items.Select(o => new MarkupStripVm(o)));

    }
  }


  public ObservableCollection<MarkupStripVm> MarkupStrips
  {
    get
    {
      return _markupStrips;
    }
    set
    {
      _markupStrips = value;
      OnPropertyChanged("MarkupStrips");
    }
  }

  public AvsProject CurrentProject
  {
    get
    {
      return _currentProject;
    }
    set
    {
      if (_currentProject == value)
        return;
      _currentProject = value;
      SetUp();
      OnPropertyChanged("CurrentProject");
    }
  }

  public VideoFile SelectedItem
  {
    get
    {
      return _selectedItem;
    }
    set
    {
      if (_selectedItem == value)
        return;
      _selectedItem = value;
      OnPropertyChanged("SelectedItem");
    }
  }

}
}
