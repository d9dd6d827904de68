// Stand-in for Unity: UNET's GlobalConfig, accepted by NetworkTransport.Init and otherwise unused here.
namespace UnityEngine.Networking
{
	public class GlobalConfig
	{
		public uint ThreadAwakeTimeout = 1;
		public ushort ReactorMaximumReceivedMessages = 1024;
		public ushort ReactorMaximumSentMessages = 1024;
		public ushort MaxPacketSize = 2000;
		public ushort MaxHosts = 16;
	}
}
