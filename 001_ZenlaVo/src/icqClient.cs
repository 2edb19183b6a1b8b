/*
 * Клиент протокола ICQ (OSCAR).
 */
namespace ZenlaVo
{
	public class icqClient
	{
		public string loginUIN = "";

		public void SrvDisconnect(bool notify)
		{
		}
	}
}
