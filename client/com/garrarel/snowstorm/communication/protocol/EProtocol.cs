/*
 * Provides shared Protocol instances for tcp and http. Protocol does not override equality, so two
 * instances with the same name compare unequal.
 */
using System;

namespace com.garrarel.snowstorm.communication.protocol
{
	public static class EProtocol
	{
		public static readonly Protocol Tcp = new Protocol("tcp");
		public static readonly Protocol Http = new Protocol("http");
	}

	/// <summary>
	/// Protocol.
	/// </summary>
	public sealed class Protocol
	{
		public Protocol(string name)
		{
			// Empty names also raise ArgumentNullException.
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

			this.Name = name;
		}

		/// <summary>
		/// Protocol name.
		/// </summary>
		/// <value>The name</value>
		public string Name { get; private set; }
	}
}
