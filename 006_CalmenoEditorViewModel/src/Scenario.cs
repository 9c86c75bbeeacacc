/*
 * Scenario holds a named, described list of scenario commands that starts at a given video file
 * and frame, and each setter raises a property-change notification. Every instance takes a numeric
 * ID from one static counter shared by all scenarios, and explicit IDs push that counter forward.
 * NamedEntityExtensions builds default names by filling a format pattern with a number, either by
 * searching upward for an unused entity name or by counting active objects with a given behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.ViewModel
{
    public class Scenario : ModelBase, INamedEntity
    {
        /// <summary>
        /// Takes the current counter value as the ID and advances it inside the lock, so two
        /// threads constructing at the same time cannot draw the same value.
        /// </summary>
        public Scenario()
        {
            _commands = new ItemList<ScenarioCommand>();
            lock (_locker)
            {
                _id = _idGenerator;
                _idGenerator++;
            }
        }

        /// <summary>
        /// Example: with the counter at 3, Scenario(7) moves it to 8, and a later Scenario(2)
        /// leaves it at 8.
        /// </summary>
        public Scenario(uint id)
        {
            _commands = new ItemList<ScenarioCommand>();
            _id = id;
            lock (_locker)
            {
                // Explicit IDs push the shared counter past this one, so a later parameterless
                // construction continues after it; the counter never moves backwards.
                if (_id + 1 > _idGenerator)
                    _idGenerator = _id + 1;
            }
        }

        static volatile uint _idGenerator = 1;

        static object _locker = new object();

        /// <summary>
        /// Sets the counter back to 1, so the next parameterless construction gets ID 1 again while
        /// existing scenarios keep their IDs.
        /// </summary>
        internal static void ResetIDGenerator()
        {
            _idGenerator = 1;
        }


        private string _scenarioName;

        public string Name
        {
            get { return _scenarioName; }
            set
            {
                _scenarioName = value;
                OnPropertyChanged("Name");
            }
        }

        private ItemList<ScenarioCommand> _commands;

 
        private string _description;
 
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private uint _firstFrame;

        private VideoFile _videoFile;

        public VideoFile FirstFile
        {
            get { return _videoFile; }
            set
            {
                _videoFile = value;
                OnPropertyChanged("FirstFile");
            }
        }
       
        
        public uint FirstFrame
        {
            get { return _firstFrame; }
            set
            {
                _firstFrame = value;
                OnPropertyChanged("FirstFrame");
            }
        }

        

        public ItemList<ScenarioCommand> Commands
        {
            get { return _commands; }
            set
            {
                _commands = value;
                // Bindings on Commands are told of a replaced list.
                OnPropertyChanged("Commands");
            }
        }

        #region INamedEntity Members

        /// <summary>
        /// Explicit mapping onto Name, so renaming through INamedEntity also raises the Name change
        /// notification.
        /// </summary>
        string INamedEntity.EntityName
        {
            get { return Name; }
            set { Name = value; }
        }

        uint _id;
        public uint ID
        {
            get
            {
                return _id;
            }
        }

        #endregion
    }


    public static class NamedEntityExtensions
    {
        /// <summary>
        /// Tries numbers upward from the entity count plus one until the formatted name matches no
        /// EntityName in the collection, enumerating the collection again for each candidate.
        /// Example: with "Scenario 1", "Scenario 2" and "Scenario 4" and pattern "Scenario {0}",
        /// the count is 3, so the search starts at 4, finds it taken and returns "Scenario 5".
        /// </summary>
        public static string CreateUniqueName<T>(this IEnumerable<T> entities, string pattern) where T : INamedEntity
        {

            int count = entities.Count();
            return Enumerable.Range(count + 1, Int32.MaxValue - count)
                .Select(i => String.Format(pattern, i))
                .First(name => !entities.Any(e => e.EntityName == name));
        }



        /// <summary>
        /// Numbers after the count of objects whose popup behaviour is Static and does not check
        /// existing titles. The sidebar and picture variants below do the same for their own
        /// behaviour.
        /// </summary>
        public static string CreatePopupUniqueName(this IEnumerable<ActiveObject> entities, string pattern)
        {
            int count = entities.Count(e => e.PopupBehaviour == EnableBehaviour.Static) + 1;
            return String.Format(pattern, count);
        }

        public static string CreateSidebarUniqueName(this IEnumerable<ActiveObject> entities, string pattern)
        {
            int count = entities.Count(e => e.SidebarBehaviour == EnableBehaviour.Static) + 1;
            return String.Format(pattern, count);
        }

        public static string CreatePictureUniqueName(this IEnumerable<ActiveObject> entities, string pattern)
        {
            int count = entities.Count(e => e.PictureBehaviour == EnableBehaviour.Static) + 1;
            return String.Format(pattern, count);
        }


        /// <summary>
        /// Proposes the number after the count of objects that are Static in none of the three
        /// behaviours. If an object already has that Title, it falls back to the generic upward
        /// search, which compares EntityName instead.
        /// </summary>
        public static string CreateActiveObjectUniqueName(this IEnumerable<ActiveObject> entities, string pattern)
        {
            int count = entities.Count(e => e.PictureBehaviour != EnableBehaviour.Static &&
                                             e.PopupBehaviour != EnableBehaviour.Static &&
                                             e.SidebarBehaviour != EnableBehaviour.Static) + 1;
            var res = String.Format(pattern, count);

            int checkCount = entities.Count(e => e.Title == res);
            if (checkCount == 0)
                return res;
            else
                return CreateUniqueName(entities, pattern);
        }

        /// <summary>
        /// Returns true only when no object's Title exactly equals the given string.
        /// </summary>
        public static bool CheckActiveObjectUniqueName(this IEnumerable<ActiveObject> entities, string pattern)
        {
            int checkCount = entities.Count(e => e.Title == pattern);
            if (checkCount == 0)
                return true;
            else
                return false;
        }
    }
}
