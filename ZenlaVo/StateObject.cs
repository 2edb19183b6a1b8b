/*
 * Holds per-connection socket state: the target address and port, a 64 KiB byte buffer allocated
 * with the object, a string accumulator, and a packet stream that stays null until assigned.
 * isHeader starts true.
 */
using System.IO;
using System.Net.Sockets;

namespace ZenlaVo
{
	/// <summary>
	/// Соединение 
	/// </summary>
	public class StateObject
	{
		// размер буфера обмена
		public const int BufferSize = 65536;
		
		public string ConnectAddr ;
		
		public int ConnectPort ;
		
		public bool AuthServ;

		// сокет обмена
		public Socket s;
		
		// пакет
		public MemoryStream pck;

		// буфер
		public byte[] buffer;

		// строка буфера
		public string buf;
		
		// заголовок или нет
		public bool isHeader;

		public StateObject()
		{
			this.buffer = new byte[BufferSize];
			this.buf = string.Empty;
			this.pck = null;
			this.ConnectAddr = "";
			this.ConnectPort = 0;
			this.AuthServ = false;
			this.isHeader = true;
		}
	}
}
