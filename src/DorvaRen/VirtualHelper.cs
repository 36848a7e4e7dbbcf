/*
 * Nests a five-member channel enum inside VirtualHelper.
 */
namespace DorvaRen
{
	public class VirtualHelper
	{
		public enum ChannelId
		{
			/// <summary>
			/// Values start at 1, so default(ChannelId), which is 0, matches no named member.
			/// </summary>
			Web = 1,
			IVR = 2,
			Mobile = 3,
			Batch = 4,
			Header = 5
		}
	}
}
