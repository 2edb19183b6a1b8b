/*
 * Opens a TCP connection to a target host through a proxy. Before returning the socket it runs
 * either a SOCKS5 handshake or an HTTP CONNECT request, after which the socket carries the target
 * protocol unchanged. Type selects the handshake, and SetAuth optionally adds credentials that
 * both use: SOCKS5 username/password or HTTP Basic. Connect takes host and port and returns a
 * Socket, which is how JabberConnector.SetProxy uses it. All reads go through Read, which blocks
 * until the exact byte count has arrived.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Drarolor.JabberICQ
{
    // Соединение через прокси: 1 - SOCKS5, 2 - HTTP CONNECT
    public class ProxyConnection
    {
        public int Type;
        public string Server;
        public int Port;
        /// <summary>
        /// A null User means no authentication is offered to the proxy.
        /// </summary>
        public string User = null;
        public string Password = null;

        public ProxyConnection(int type, string server, int port)
        {
            Type = type;
            Server = server;
            Port = port;
        }

        public void SetAuth(string user, string password)
        {
            User = user;
            Password = password;
        }

        // Открывает TCP-соединение с host:port через прокси
        public Socket Connect(string host, int port)
        {
            // The proxy itself is reached over IPv4, while the target host name is passed to the
            // proxy to resolve.
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(Server, Port);
            try
            {
                if (Type == 1) Socks5(s, host, port);
                else if (Type == 2) HttpConnect(s, host, port);
                else throw new ArgumentException("Unknown proxy type " + Type);
            }
            catch
            {
                // On any handshake failure the socket is closed before rethrowing, so callers only
                // ever get a socket that completed its handshake.
                s.Close();
                throw;
            }
            return s;
        }

        private void Socks5(Socket s, string host, int port)
        {
            // Greeting: version 5, then the method count and list, just 0 (no authentication), or
            // 0 and 2 (username/password) when credentials are set.
            s.Send(User == null ? new byte[] { 5, 1, 0 } : new byte[] { 5, 2, 0, 2 });
            byte[] r = Read(s, 2);
            // The proxy's chosen method is the second reply byte; method 2 starts the
            // username/password subnegotiation, whose reply status 0 means success.
            if (r[1] == 2 && User != null)
            {
                MemoryStream a = new MemoryStream();
                a.WriteByte(1);
                WriteShort(a, User);
                WriteShort(a, Password);
                s.Send(a.ToArray());
                if (Read(s, 2)[1] != 0) throw new IOException("SOCKS5 authentication failed");
            }
            else if (r[1] != 0) throw new IOException("SOCKS5 proxy refused the authentication methods");
            MemoryStream m = new MemoryStream();
            // CONNECT request: version 5, command 1, reserved 0, address type 3 (domain name),
            // then the length-prefixed host and the port high byte first; port 5222 goes out as
            // 0x14, 0x66.
            m.Write(new byte[] { 5, 1, 0, 3 }, 0, 4);
            WriteShort(m, host);
            m.WriteByte((byte)(port >> 8));
            m.WriteByte((byte)port);
            s.Send(m.ToArray());
            // Reads the fixed reply header plus one extra byte: byte 1 is the status, byte 3 the
            // address type, and byte 4 either the domain length or the first address byte; for an
            // IPv4 reply five bytes remain, three address bytes and two port bytes.
            r = Read(s, 5);
            if (r[1] != 0) throw new IOException("SOCKS5 connect failed: " + r[1]);
            // остаток адреса: IPv4, имя (длина уже прочитана) или IPv6, и порт
            Read(s, (r[3] == 1 ? 3 : r[3] == 4 ? 15 : r[4]) + 2);
        }

        private void HttpConnect(Socket s, string host, int port)
        {
            // The host and port as given form both the request target and the Host header.
            string req = "CONNECT " + host + ":" + port + " HTTP/1.1\r\nHost: " + host + ":" + port + "\r\n";
            if (User != null)
                req += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password)) + "\r\n";
            // The extra CRLF ends the request headers.
            s.Send(Encoding.ASCII.GetBytes(req + "\r\n"));
            // The response head is read one byte at a time up to the blank line, so no byte
            // belonging to the tunnelled protocol is consumed.
            string head = "";
            while (!head.EndsWith("\r\n\r\n")) head += (char)Read(s, 1)[0];
            string[] status = head.Split(' ');
            // Only status 200 is accepted; for example a 407 answer fails with the response's
            // first line as the message.
            if (status.Length < 2 || status[1] != "200") throw new IOException("HTTP proxy: " + head.Split('\r')[0]);
        }

        private static void WriteShort(MemoryStream m, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            // A single length byte precedes the UTF-8 bytes, as the SOCKS5 fields allow at most
            // 255 bytes.
            m.WriteByte((byte)b.Length);
            m.Write(b, 0, b.Length);
        }

        private static byte[] Read(Socket s, int len)
        {
            byte[] b = new byte[len];
            int got = 0;
            while (got < len)
            {
                int n = s.Receive(b, got, len - got, SocketFlags.None);
                // Receive returns 0 when the peer closes, which becomes an exception instead of an
                // endless loop.
                if (n <= 0) throw new IOException("Proxy closed the connection");
                got += n;
            }
            return b;
        }
    }
}
