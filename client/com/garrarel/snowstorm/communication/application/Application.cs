namespace com.garrarel.snowstorm.communication.application
{
	/// <summary>
	/// The game's name and version, sent in both handshakes.
	/// </summary>
	public sealed class Application
	{
		public Application(string name, string version)
		{
			Name = name;
			Version = version;
		}

		public string Name { get; private set; }

		public string Version { get; private set; }
	}
}
