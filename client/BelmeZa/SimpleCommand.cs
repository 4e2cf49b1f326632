/*
 * Builds a command straight from a given condition and action via Init.
 */
using System;

namespace BelmeZa
{
	public class SimpleCommand: Command
	{
		public SimpleCommand(Func<bool> consumptionCondition, Action<Command> tokenAction) {
			Init(consumptionCondition, tokenAction);
		}
	}
}
