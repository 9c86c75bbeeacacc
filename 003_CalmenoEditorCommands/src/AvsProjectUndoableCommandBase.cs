/*
 * Base for editor commands on the current project that can be undone and redone. The constructor
 * hooks BeforeExecuting to the execution history handler and runs SetLocalization now and on every
 * culture change. Execute raises BeforeExecuting, then lets the base mark the project changed and
 * advance the shared command counter. Subclasses supply Undo, Redo and Clone. A command flagged
 * with _isNotVisibleToHistory skips the history notification, so one command can run another as a
 * hidden step.
 */
using System;

namespace Calmeno.Editor.Commands
{
    public abstract class AvsProjectUndoableCommandBase : AvsProjectCommandBase
    {
        #region Data

        Commands.UndoableCommandExtender _extender;

        #endregion // Data

        #region BeforeExecuting

        public event EventHandler BeforeExecuting;

        protected void OnBeforeExecuting()
        {
            if(BeforeExecuting != null)
            {
                BeforeExecuting(this, EventArgs.Empty);
            }
        }

        #endregion // BeforeExecuting

        #region Extender

        public UndoableCommandExtender Extender
        {
            get { return _extender; }
            private set { _extender = value; } // private
        }

        #endregion // Extender

        #region Constructors

        public AvsProjectUndoableCommandBase()
        {
            // Every instance is wired to the history here, so each run is reported before it takes
            // effect unless the command is hidden.
            BeforeExecuting += new EventHandler(Commands.ExecutionHistory.BeforeExecutingHandler);
            Extender = new UndoableCommandExtender();
            ViewModel.CultureChanger.CurrentCultureChanged +=new EventHandler(CultureChanged);
            // SetLocalization runs once at construction and again on each culture change, so
            // overrides must tolerate repeated calls.
            SetLocalization();
        }

        void CultureChanged(object sender, EventArgs e) {               
                SetLocalization();
        }

        protected virtual void SetLocalization()
        {            
        }
        #endregion // Constructors

        #region ShouldSave Internal

        /// <summary>
        /// Read-write access to the 
        /// 'should save' property of
        /// the command.
        /// </summary>
        internal bool _isNotVisibleToHistory = false;

        #endregion // ShouldSave Internal

        #region UndoableCommandBase Overrides

        /// <summary>
        /// Выполнение команды. 
        /// В случае необходимости сохранения действий должна вызываться с помощью  base.Execute(parameter)
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            // A hidden command raises no BeforeExecuting, but base.Execute still marks the project
            // changed and bumps the counter.
            if (!_isNotVisibleToHistory)
            {
                OnBeforeExecuting();
            }

            // Я хочу, чтобы все было сохранено до
            // выполнения операции
            base.Execute(parameter);
        }

        #endregion // UndoableCommandBase Overrides

        #region Overridables

        public abstract void Undo();

        public abstract void Redo();

        public abstract AvsProjectUndoableCommandBase Clone();

        #endregion // Overridables
    }
}
