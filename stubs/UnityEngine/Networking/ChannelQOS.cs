// Stand-in for Unity: UNET's ChannelQOS, one channel of a ConnectionConfig.
namespace UnityEngine.Networking
{
	public class ChannelQOS
	{
		private QosType m_Type;

		public ChannelQOS(QosType value)
		{
			m_Type = value;
		}

		public ChannelQOS() : this(QosType.Unreliable)
		{
		}

		public QosType QOS
		{
			get { return m_Type; }
		}
	}
}
