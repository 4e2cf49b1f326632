/*
 * Stores a condition and an action that a subclass supplies through Init, and raises
 * OnCommandCompleted with itself and a success flag whenever CommandCompleted is called.
 */
using System;

namespace BelmeZa
{
	public abstract class Command: IDisposable
	{
		internal event Action<Command, bool> OnCommandCompleted;
		public Func<bool> CommandCondition { get { return m_CommandCondition; } }
		public Action<Command> CommandAction { get { return m_CommandAction; } }

		private Func<bool> m_CommandCondition;
		private Action<Command> m_CommandAction;
		protected Command() { }

		protected void Init(Func<bool> commandCondition, Action<Command> tokenAction) {
			m_CommandCondition = commandCondition;
			m_CommandAction = tokenAction;
		}
		/// <summary>
		/// Once this runs, CommandCondition and CommandAction both return null.
		/// </summary>
		public virtual void Dispose() {
			m_CommandCondition = null;
			m_CommandAction = null;
		}

		public void CommandCompleted(bool success) {
			// With no subscribers attached, reporting completion has no effect.
			if(OnCommandCompleted != null) {
				OnCommandCompleted(this, success);
			}
		}
	}
}
