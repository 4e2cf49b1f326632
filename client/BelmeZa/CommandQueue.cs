using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
    public class CommandQueue : IDisposable
    {
        public event Action<bool> OnCommandQueueCompleted;

        private List<Command> m_CommandList;
        private Command m_CurrentCommand;

        public CommandQueue() {
            m_CommandList = new List<Command>();
        }

        public void Dispose() {
            if(m_CommandList != null) {
                ClearCommand();
                m_CommandList = null;
            }
            if(m_CurrentCommand != null) {
                m_CurrentCommand.Dispose();
                m_CurrentCommand = null;
            }
        }

        /// <summary>
        /// A method/event to receive a command has been executed/completed
        /// </summary>
        /// <param name="command">The command that was executed/completed</param>
        /// <param name="success">True if executed/completed successfully, false otherwise</param>
        private void Command_OnCommandCompleted(Command command, bool success) {
            // Completions from anything other than the running command are ignored, such as a
            // command reporting twice after the queue moved on.
            if(m_CurrentCommand != command) {
                Debug.LogWarning("The command that was just completed was not the m_CurrentCommand");
                return;
            }

            // The current command is cleared before the next step, so the next command or a
            // queue-completed handler starts with none running.
            m_CurrentCommand.Dispose();
            m_CurrentCommand = null;

			// One failure disposes every queued command and reports the whole queue as failed.
			if(!success) {
                ClearCommand();
                DispatchQueueCompleted(false);
                return;
            }
            ExecuteNextCommand();
        }

        /// <summary>
        /// Executes the next command
        /// A command is only executed if CommandCondition() == true
        /// If CommandCondition() == false, the command will instead be removed from the command queue
        /// It will continue to check commands until it encounters a command whose condition is met, or there are no more commands left in the queue
        /// </summary>
        private void ExecuteNextCommand() {

            int CommandCount = m_CommandList.Count;

            //No Commands left
            if(CommandCount == 0) {
                DispatchQueueCompleted(true);
                return;
            }

			// Commands whose condition is false are disposed and dropped, never retried. Their
			// removal waits until after the loop so the index stays valid.
			List<Command> CommandToRemove = new List<Command>();
            for(int i = 0; i < CommandCount; i++) {
                Command currentCommand = m_CommandList[i];
                if(currentCommand.CommandCondition()) {
                    m_CommandList.Remove(currentCommand);
                    m_CurrentCommand = currentCommand;
                    break;
                }
                currentCommand.Dispose();
				CommandToRemove.Add(currentCommand);
            }

            for(int i = 0; i < CommandToRemove.Count; i++) {
				m_CommandList.Remove(CommandToRemove[i]);
            }
			CommandToRemove.Clear();

			// Example: a queue of two commands whose conditions are both false disposes both and
			// reports success.
			CommandCount = m_CommandList.Count;

            //if CommandList is empty... we have completed the queue
            if(m_CurrentCommand == null && CommandCount == 0) {
                DispatchQueueCompleted(true);
            }

            if(m_CurrentCommand != null) {
                // Subscribing before running the action lets a synchronous completion work; it
                // then recurses straight into the next command.
                m_CurrentCommand.OnCommandCompleted += Command_OnCommandCompleted;
                m_CurrentCommand.CommandAction(m_CurrentCommand);
            }
        }

        /// <summary>
        /// Notification that the command queue has been completed successfully or failed
        /// </summary>
        private void DispatchQueueCompleted(bool success) {
            if(OnCommandQueueCompleted != null) {
                OnCommandQueueCompleted(success);
            }
        }

        //AddCommand... Adds an anonymous "simple" command that does not check for any condition
		public void AddCommand(Action<Command> commandAction) {
            // The condition always returns true, so this command is never skipped.
            SimpleCommand simpleCommand = new SimpleCommand(() => { return true; }, commandAction);
            AddCommand(simpleCommand);
        }

        public void AddCommand(Func<bool> commandCondition, Action<Command> commandAction) {
            SimpleCommand simpleCommand = new SimpleCommand(commandCondition, commandAction);
            AddCommand(simpleCommand);
        }
        //Full Command version
        public void AddCommand(Command command) {
            m_CommandList.Add(command);
        }

        public void Start() {
            ExecuteNextCommand();
        }

		/// <summary>
		/// Completes the running command without needing a reference to it. Throws when nothing is
		/// running.
		/// </summary>
		public void CommandCompleted(bool success) {
			if(m_CurrentCommand == null) {
                throw new InvalidOperationException("No command are currently being executed.");
            }
            Command_OnCommandCompleted(m_CurrentCommand, success);
        }

        public void ClearCommand() {
            foreach(Command item in m_CommandList) {
                item.OnCommandCompleted -= Command_OnCommandCompleted;
                item.Dispose();
            }
            m_CommandList.Clear();
        }

        public bool IsEmpty {
            // True after Dispose. The running command is not counted.
            get { return (m_CommandList == null || m_CommandList.Count == 0); }
        }
    }
}
