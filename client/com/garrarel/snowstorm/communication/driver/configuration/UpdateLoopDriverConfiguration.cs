using System;

namespace com.garrarel.snowstorm.communication.driver.configuration
{
	public class UpdateLoopDriverConfiguration
	{
		/// <summary>
		/// How long one update may spend sending and dispatching; what is left waits for the next.
		/// </summary>
		public readonly TimeSpan MaximumUpdateLoopTime;

		public UpdateLoopDriverConfiguration(TimeSpan maximumUpdateLoopTime)
		{
			MaximumUpdateLoopTime = maximumUpdateLoopTime;
		}
	}
}
