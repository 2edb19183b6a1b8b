/*
 * Stand-in for the agsXMPP library (no XMPP library is served on NuGet): only the members that
 * ZenlaVo.cs and JabberConnector call, written from those callers. A small working XMPP client
 * connection (RFC 6120): TCP, directly or through a socket factory (a proxy), direct TLS (UseSSL),
 * STARTTLS when offered and UseStartTLS is set, in-band registration (XEP-0077) when
 * RegisterAccount is set, SASL PLAIN, resource binding and session. Stanzas are sent as XML text
 * and handed on as XmlElement. The server's certificate is not checked.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace agsXMPP
{
    /// <summary>
    /// Open runs the whole connection on one background thread: it connects, then goes in order
    /// through the stream header, STARTTLS, registration, SASL, binding and session before OnLogin,
    /// and after that hands each top-level element to OnMessage, OnPresence or OnIq by name.
    /// Replies to the setup requests are read in that sequence, so they never reach OnIq. Writes
    /// from any thread are serialized by sendLock. Close records its socket in closing, so the read
    /// failure it causes is not raised as OnError.
    /// </summary>
    public delegate void ObjectHandler(object sender);
    public delegate void ErrorHandler(object sender, Exception ex);
    public delegate void XmlHandler(object sender, string xml);
    public delegate void ElementHandler(object sender, XmlElement el);

    // user@server/resource
    public class Jid
    {
        public string User, Server, Resource;

        public Jid(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0)
            {
                Resource = jid.Substring(slash + 1);
                jid = jid.Substring(0, slash);
            }
            int at = jid.IndexOf('@');
            User = at >= 0 ? jid.Substring(0, at) : null;
            Server = jid.Substring(at + 1);
        }

        public string Bare
        {
            get { return User == null ? Server : User + "@" + Server; }
        }
    }

    public class XmppClientConnection
    {
        public string Server, Username, Password, Resource, ConnectServer;
        public int Priority;
        public int Port = 5222;
        /// <summary>
        /// AutoResolveConnectServer is never read in this stub, which always connects to
        /// ConnectServer or Server; agsXMPP uses it to find the connect server through a DNS SRV
        /// lookup.
        /// </summary>
        public bool UseSSL, UseStartTLS, RegisterAccount, AutoResolveConnectServer;
        public net.SocketConnectionType SocketConnectionType;
        // opens the TCP connection (host, port); null connects directly
        public Func<string, int, Socket> SocketFactory;
        // the full jid after resource binding
        public string MyJID;

        public event ObjectHandler OnLogin, OnRegistered, OnClose;
        public event ErrorHandler OnError;
        public event XmlHandler OnReadXml, OnWriteXml, OnSocket;
        public event ElementHandler OnMessage, OnPresence, OnIq;

        private Socket socket, closing;
        private Stream stream;
        private readonly object sendLock = new object();

        public void Open()
        {
            Thread t = new Thread(Run);
            t.IsBackground = true;
            t.Start();
        }

        public void Close()
        {
            Socket s = socket;
            if (s == null) return;
            closing = s;
            try { Send("</stream:stream>"); } catch (Exception) { }
            try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            s.Close();
        }

        public void Send(string xml)
        {
            lock (sendLock)
            {
                byte[] b = Encoding.UTF8.GetBytes(xml);
                stream.Write(b, 0, b.Length);
                stream.Flush();
            }
            if (OnWriteXml != null) OnWriteXml(this, xml);
        }

        private void Run()
        {
            Socket s = null;
            try
            {
                string host = ConnectServer ?? Server;
                if (OnSocket != null) OnSocket(this, "Connecting to " + host + ":" + Port);
                if (SocketFactory != null) s = SocketFactory(host, Port);
                else
                {
                    s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    s.Connect(host, Port);
                }
                socket = s;
                stream = new NetworkStream(s);
                if (OnSocket != null) OnSocket(this, "Connected to " + s.RemoteEndPoint);
                if (UseSSL) StartTls();
                XmlReader r = Restart();
                XmlElement features = Read(r);
                if (!UseSSL && UseStartTLS && features["starttls"] != null)
                {
                    Send("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>");
                    if (Read(r).LocalName != "proceed") throw new IOException("STARTTLS refused");
                    StartTls();
                    r = Restart();
                    Read(r);
                }
                if (RegisterAccount)
                {
                    Send("<iq type='set' id='reg1'><query xmlns='jabber:iq:register'><username>" + Esc(Username) + "</username><password>" + Esc(Password) + "</password></query></iq>");
                    XmlElement res = Read(r);
                    if (res.GetAttribute("type") != "result") throw new IOException("Registration failed: " + Error(res));
                    if (OnRegistered != null) OnRegistered(this);
                }
                Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password)) + "</auth>");
                XmlElement auth = Read(r);
                // A failed login reaches the caller only through OnError as an IOException here,
                // whereas agsXMPP raises OnAuthError.
                if (auth.LocalName != "success") throw new IOException("Authentication failed: " + Error(auth));
                r = Restart();
                Read(r);
                Send("<iq type='set' id='bind1'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + Esc(Resource) + "</resource></bind></iq>");
                MyJID = Read(r).InnerText;
                Send("<iq type='set' id='sess1'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
                Read(r);
                if (OnLogin != null) OnLogin(this);
                while (true)
                {
                    XmlElement el = Read(r);
                    // Stanzas are handed on as plain XmlElement; agsXMPP passes its own Message,
                    // Presence and IQ objects.
                    ElementHandler h = el.LocalName == "message" ? OnMessage : el.LocalName == "presence" ? OnPresence : el.LocalName == "iq" ? OnIq : null;
                    if (h != null) h(this, el);
                }
            }
            catch (EndOfStreamException) { }
            catch (Exception e)
            {
                if (socket == s && closing != s && OnError != null) OnError(this, e.GetBaseException());
            }
            finally
            {
                if (s != null) s.Close();
                if (socket == s)
                {
                    socket = null;
                    if (OnSocket != null) OnSocket(this, "Closed");
                    if (OnClose != null) OnClose(this);
                }
            }
        }

        private void StartTls()
        {
            SslStream ssl = new SslStream(stream, false, delegate { return true; });
            ssl.AuthenticateAsClient(Server);
            stream = ssl;
            if (OnSocket != null) OnSocket(this, "TLS " + ssl.SslProtocol);
        }

        // opens a new stream and reads the server's stream header
        private XmlReader Restart()
        {
            Send("<?xml version='1.0'?><stream:stream to='" + Esc(Server) + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
            XmlReaderSettings rs = new XmlReaderSettings();
            rs.DtdProcessing = DtdProcessing.Prohibit;
            XmlReader r = XmlReader.Create(stream, rs);
            r.MoveToContent();
            if (r.LocalName != "stream") throw new IOException("Not an XMPP stream");
            return r;
        }

        // the next top-level element of the stream; reads no further than its end, so that
        // nothing waits for data that the server sends only after an answer
        private XmlElement Read(XmlReader r)
        {
            do
            {
                if (!r.Read() || r.NodeType == XmlNodeType.EndElement) throw new EndOfStreamException();
            } while (r.NodeType != XmlNodeType.Element);
            XmlDocument doc = new XmlDocument();
            XmlElement root = null, cur = null;
            while (true)
            {
                if (r.NodeType == XmlNodeType.Element)
                {
                    XmlElement e = doc.CreateElement(r.Prefix, r.LocalName, r.NamespaceURI);
                    bool empty = r.IsEmptyElement;
                    while (r.MoveToNextAttribute())
                        if (r.NamespaceURI != "http://www.w3.org/2000/xmlns/") e.SetAttributeNode(doc.CreateAttribute(r.Name, r.NamespaceURI)).Value = r.Value;
                    if (cur == null) root = e; else cur.AppendChild(e);
                    if (!empty) cur = e;
                    else if (cur == null) break;
                }
                else if (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA || r.NodeType == XmlNodeType.SignificantWhitespace || r.NodeType == XmlNodeType.Whitespace)
                    cur.AppendChild(doc.CreateTextNode(r.Value));
                else if (r.NodeType == XmlNodeType.EndElement)
                {
                    if (cur == root) break;
                    cur = (XmlElement)cur.ParentNode;
                }
                if (!r.Read()) throw new EndOfStreamException();
            }
            if (OnReadXml != null) OnReadXml(this, root.OuterXml);
            if (root.LocalName == "error" && root.NamespaceURI == "http://etherx.jabber.org/streams") throw new IOException("Stream error: " + Error(root));
            return root;
        }

        private static string Error(XmlElement el)
        {
            XmlElement e = el.LocalName == "iq" ? el["error"] : el;
            return e == null || e.FirstChild == null ? el.OuterXml : e.FirstChild.LocalName;
        }

        public static string Esc(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }
    }
}

namespace agsXMPP.net
{
    public enum SocketConnectionType { Direct }
}
