// Stand-in for Unity: UNET's HostTopology, a host's connection config and its connection limit.
using System;

namespace UnityEngine.Networking
{
	public class HostTopology
	{
		private ConnectionConfig m_DefConfig;
		private int m_MaxDefConnections;

		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			if(defaultConfig == null)
			{
				throw new ArgumentNullException("defaultConfig");
			}
			if(maxDefaultConnections <= 0)
			{
				throw new ArgumentOutOfRangeException("maxDefaultConnections", "Number of connections should be > 0");
			}
			m_DefConfig = new ConnectionConfig(defaultConfig);
			m_MaxDefConnections = maxDefaultConnections;
		}

		public ConnectionConfig DefaultConfig
		{
			get { return m_DefConfig; }
		}

		public int MaxDefaultConnections
		{
			get { return m_MaxDefConnections; }
		}
	}
}
