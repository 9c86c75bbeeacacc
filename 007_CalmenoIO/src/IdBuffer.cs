/*
 * Small holders that attach numeric ids to objects. IdBuffer pairs any object with a uint id.
 * IdBufferScenario pairs a Scenario with the id of its start video file and a list of
 * IdBufferInCommands entries. Its constructor creates that list empty, so callers can add to it
 * immediately.
 */
using System;
using System.Collections.Generic;

namespace Calmeno.IO
{
    public class IdBuffer
    {
        uint _id;
        public uint Id
        {
            get { return _id; }
            set { _id = value; }
        }

        object _object;
        public object Object
        {
            get { return _object; }
            set { _object = value; }
        }

        public IdBuffer(object obj, uint id)
        {
            _object = obj;
            _id = id;

        }
    }

    public class IdBufferScenario
    {
        private Editor.ViewModel.Scenario _scenario;
        public Editor.ViewModel.Scenario Scenario
        {
            get { return _scenario; }
            set { _scenario = value; }
        }

        private uint idStartVideoFile;
        public uint IdStartVideoFile { get { return idStartVideoFile; } set { idStartVideoFile = value; } }

        private List<IdBufferInCommands> idsVideoFileCommand;
        public List<IdBufferInCommands> IdsVideoFileCommand { get { return idsVideoFileCommand; } set { idsVideoFileCommand = value; } }



        public IdBufferScenario(Editor.ViewModel.Scenario scenario)
        {
            _scenario = scenario;
            IdsVideoFileCommand = new List<IdBufferInCommands>();
        }

    }

}
