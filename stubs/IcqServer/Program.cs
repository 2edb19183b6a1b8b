/*
 * Stand-in ICQ server (no ICQ server can be had here): a small OSCAR server of the subset that
 * ZenlaVo.icqClient speaks, for tests and tries on 127.0.0.1. One port serves both the login
 * service (checks the password, hands out a cookie and its own address as the BOS server) and
 * the BOS service (roster, status of buddies, messages between connected users, basic user info).
 * Users and rosters come from a UTF-8 data file (users.txt beside it).
 * Usage: IcqServer.exe [port, default 5190] [data file]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Runs an OSCAR server on loopback: Main reads the data file, where a U line gives uin, password
/// and up to 11 info fields and a B line adds group, uin and nick to the roster of a user whose U
/// line came earlier, then serves each accepted socket on its own background thread. Serve sends
/// the FLAP hello and reads the client's: a TLV 6 cookie leads to Bos, a TLV 1 uin to Login, which
/// un-XORs the password, answers with a random one-time cookie kept in Cookies, and then the
/// connection closes. Bos takes the cookie's user, closes that user's earlier session and handles
/// SNACs by family and subtype until channel 4 arrives. Announce sends a user's presence to every
/// ready session whose roster lists that user, after a status change, a ready signal or the end of
/// a live session. Cookies and the User.Session links change under Lock, and Send locks each
/// session so sequence numbers and frames stay in order.
/// </summary>
class User
{
    public string Uin, Password;
    public string[] Info = new string[11];
    public List<string[]> Roster = new List<string[]>(); // group, uin, nick
    public Session Session;
    public ushort Status;
}

class Session
{
    public Socket S;
    public User U;
    public ushort Seq;
    public bool Ready;
}

static class Program
{
    static readonly byte[] Roast = { 0xF3, 0x26, 0x81, 0xC4, 0x39, 0x86, 0xDB, 0x92, 0x71, 0xA3, 0xB9, 0xE6, 0x53, 0x7A, 0x95, 0x7C };
    static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
    static readonly Dictionary<string, User> Cookies = new Dictionary<string, User>();
    static readonly object Lock = new object();
    static int Port;

    static void Main(string[] args)
    {
        Port = args.Length > 0 ? int.Parse(args[0]) : 5190;
        string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
        foreach (string line in File.ReadAllLines(data, Encoding.UTF8))
        {
            string[] f = line.Split(';');
            if (f[0] == "U")
            {
                User u = new User { Uin = f[1], Password = f[2] };
                Array.Copy(f, 3, u.Info, 0, Math.Min(11, f.Length - 3));
                Users[u.Uin] = u;
            }
            else if (f[0] == "B") Users[f[1]].Roster.Add(new[] { f[2], f[3], f[4] });
        }
        TcpListener l = new TcpListener(IPAddress.Loopback, Port);
        l.Start();
        Console.WriteLine("IcqServer listening on 127.0.0.1:" + Port);
        while (true)
        {
            Socket s = l.AcceptSocket();
            new Thread(() => Serve(s)) { IsBackground = true }.Start();
        }
    }

    static void Serve(Socket s)
    {
        Session ss = new Session { S = s };
        try
        {
            Send(ss, 1, new byte[] { 0, 0, 0, 1 });
            byte[] hello = ReadFlap(s, out int ch);
            Dictionary<int, byte[]> tlv = Tlvs(hello, 4, hello.Length);
            if (tlv.ContainsKey(6)) Bos(ss, tlv[6]);
            else if (tlv.ContainsKey(1)) Login(ss, tlv);
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally
        {
            s.Close();
            if (ss.U != null)
            {
                bool live;
                lock (Lock) { live = ss.U.Session == ss; if (live) ss.U.Session = null; }
                // a session that a new login replaced changes nothing its watchers see
                if (live) Announce(ss.U);
            }
        }
    }

    static void Login(Session ss, Dictionary<int, byte[]> tlv)
    {
        string uin = Encoding.ASCII.GetString(tlv[1]);
        byte[] pass = tlv.ContainsKey(2) ? tlv[2] : new byte[0];
        for (int i = 0; i < pass.Length; i++) pass[i] ^= Roast[i % Roast.Length];
        MemoryStream m = new MemoryStream();
        Tlv(m, 1, tlv[1]);
        if (Users.TryGetValue(uin, out User u) && u.Password == Encoding.ASCII.GetString(pass))
        {
            byte[] cookie = new byte[16];
            new Random().NextBytes(cookie);
            lock (Lock) Cookies[Convert.ToBase64String(cookie)] = u;
            Tlv(m, 5, Encoding.ASCII.GetBytes("127.0.0.1:" + Port));
            Tlv(m, 6, cookie);
        }
        else
        {
            Tlv(m, 8, new byte[] { 0, 5 });
            Tlv(m, 4, Encoding.ASCII.GetBytes("http://127.0.0.1/"));
        }
        Send(ss, 4, m.ToArray());
    }

    static void Bos(Session ss, byte[] cookie)
    {
        lock (Lock)
        {
            if (!Cookies.TryGetValue(Convert.ToBase64String(cookie), out ss.U)) return;
            Cookies.Remove(Convert.ToBase64String(cookie));
            if (ss.U.Session != null) ss.U.Session.S.Close();
            ss.U.Session = ss;
        }
        Snac(ss, 1, 3, new byte[] { 0, 1, 0, 2, 0, 3, 0, 4, 0, 0x13, 0, 0x15 });
        while (true)
        {
            byte[] p = ReadFlap(ss.S, out int ch);
            if (ch == 4) return;
            if (ch != 2 || p.Length < 10) continue;
            int fam = Word(p, 0), sub = Word(p, 2);
            if (fam == 1 && sub == 0x1E)
            {
                Dictionary<int, byte[]> t = Tlvs(p, 10, p.Length);
                if (t.ContainsKey(6)) ss.U.Status = (ushort)Word(t[6], 2);
                if (ss.Ready) Announce(ss.U);
            }
            else if (fam == 0x13 && sub == 4) Snac(ss, 0x13, 6, RosterData(ss.U));
            else if (fam == 1 && sub == 2)
            {
                ss.Ready = true;
                Announce(ss.U);
                foreach (string[] b in ss.U.Roster)
                    if (Users.TryGetValue(b[1], out User bu)) Snac(ss, 3, Visible(bu) ? 0x0B : 0x0C, Presence(bu));
            }
            else if (fam == 4 && sub == 6) Message(ss, p);
            else if (fam == 0x15 && sub == 2) Meta(ss, Tlvs(p, 10, p.Length)[1]);
        }
    }

    static byte[] RosterData(User u)
    {
        MemoryStream items = new MemoryStream();
        List<string> groups = new List<string>();
        int n = 0;
        foreach (string[] b in u.Roster)
            if (!groups.Contains(b[0]))
            {
                groups.Add(b[0]);
                Item(items, b[0], groups.Count, 0, 1, new byte[0]);
                n++;
            }
        foreach (string[] b in u.Roster)
        {
            MemoryStream t = new MemoryStream();
            Tlv(t, 0x0131, Encoding.UTF8.GetBytes(b[2]));
            Item(items, b[1], groups.IndexOf(b[0]) + 1, ++n, 0, t.ToArray());
        }
        MemoryStream m = new MemoryStream();
        m.WriteByte(0);
        W(m, n);
        items.WriteTo(m);
        m.Write(new byte[4], 0, 4);
        return m.ToArray();
    }

    static void Item(MemoryStream m, string name, int gid, int iid, int type, byte[] tlvs)
    {
        byte[] b = Encoding.UTF8.GetBytes(name);
        W(m, b.Length);
        m.Write(b, 0, b.Length);
        W(m, gid);
        W(m, iid);
        W(m, type);
        W(m, tlvs.Length);
        m.Write(tlvs, 0, tlvs.Length);
    }

    static bool Visible(User u)
    {
        return u.Session != null && u.Session.Ready && u.Status != 0x0100;
    }

    static byte[] Presence(User u)
    {
        MemoryStream m = new MemoryStream();
        m.WriteByte((byte)u.Uin.Length);
        m.Write(Encoding.ASCII.GetBytes(u.Uin), 0, u.Uin.Length);
        W(m, 0);
        W(m, 1);
        Tlv(m, 6, new byte[] { 0, 0, (byte)(u.Status >> 8), (byte)u.Status });
        return m.ToArray();
    }

    // tells every connected user who has u in the roster about u's status
    static void Announce(User u)
    {
        List<Session> watchers = new List<Session>();
        lock (Lock)
            foreach (User w in Users.Values)
                if (w.Session != null && w.Session.Ready && w.Roster.Exists(b => b[1] == u.Uin)) watchers.Add(w.Session);
        foreach (Session w in watchers)
        {
            try { Snac(w, 3, Visible(u) ? 0x0B : 0x0C, Presence(u)); }
            catch (Exception) { }
        }
    }

    static void Message(Session ss, byte[] p)
    {
        int pos = 10;
        byte[] cookie = new byte[8];
        Array.Copy(p, pos, cookie, 0, 8);
        int channel = Word(p, pos + 8);
        string to = Encoding.ASCII.GetString(p, pos + 11, p[pos + 10]);
        Dictionary<int, byte[]> t = Tlvs(p, pos + 11 + p[pos + 10], p.Length);
        User target;
        lock (Lock) if (!Users.TryGetValue(to, out target) || target.Session == null) return;
        MemoryStream m = new MemoryStream();
        m.Write(cookie, 0, 8);
        W(m, channel);
        m.WriteByte((byte)ss.U.Uin.Length);
        m.Write(Encoding.ASCII.GetBytes(ss.U.Uin), 0, ss.U.Uin.Length);
        W(m, 0);
        W(m, 1);
        Tlv(m, 6, new byte[] { 0, 0, (byte)(ss.U.Status >> 8), (byte)ss.U.Status });
        if (t.ContainsKey(2)) Tlv(m, 2, t[2]);
        Snac(target.Session, 4, 7, m.ToArray());
    }

    static void Meta(Session ss, byte[] req)
    {
        int seq = req[8] | req[9] << 8, sub = req[10] | req[11] << 8;
        if (sub != 0x04B2 || req.Length < 16) return;
        string uin = BitConverter.ToUInt32(req, 12).ToString();
        MemoryStream d = new MemoryStream();
        d.Write(BitConverter.GetBytes(uint.Parse(ss.U.Uin)), 0, 4);
        d.Write(BitConverter.GetBytes((ushort)0x07DA), 0, 2);
        d.Write(BitConverter.GetBytes((ushort)seq), 0, 2);
        d.Write(BitConverter.GetBytes((ushort)0x00C8), 0, 2);
        if (Users.TryGetValue(uin, out User u))
        {
            d.WriteByte(0x0A);
            foreach (string s in u.Info)
            {
                byte[] b = Encoding.UTF8.GetBytes(s ?? "");
                d.Write(BitConverter.GetBytes((ushort)(b.Length + 1)), 0, 2);
                d.Write(b, 0, b.Length);
                d.WriteByte(0);
            }
        }
        else d.WriteByte(0x32);
        MemoryStream body = new MemoryStream();
        body.Write(BitConverter.GetBytes((ushort)d.Length), 0, 2);
        d.WriteTo(body);
        MemoryStream m = new MemoryStream();
        Tlv(m, 1, body.ToArray());
        Snac(ss, 0x15, 3, m.ToArray());
    }

    static void Snac(Session ss, int fam, int sub, byte[] data)
    {
        MemoryStream m = new MemoryStream();
        W(m, fam);
        W(m, sub);
        W(m, 0);
        m.Write(new byte[4], 0, 4);
        m.Write(data, 0, data.Length);
        Send(ss, 2, m.ToArray());
    }

    static void Send(Session ss, byte ch, byte[] data)
    {
        lock (ss)
        {
            MemoryStream m = new MemoryStream();
            m.WriteByte(0x2A);
            m.WriteByte(ch);
            W(m, ss.Seq++);
            W(m, data.Length);
            m.Write(data, 0, data.Length);
            ss.S.Send(m.ToArray());
        }
    }

    static byte[] ReadFlap(Socket s, out int channel)
    {
        byte[] h = Read(s, 6);
        if (h[0] != 0x2A) throw new IOException("bad FLAP");
        channel = h[1];
        return Read(s, Word(h, 4));
    }

    static byte[] Read(Socket s, int len)
    {
        byte[] b = new byte[len];
        for (int got = 0, n; got < len; got += n)
            if ((n = s.Receive(b, got, len - got, SocketFlags.None)) <= 0) throw new IOException("closed");
        return b;
    }

    static Dictionary<int, byte[]> Tlvs(byte[] p, int pos, int end)
    {
        Dictionary<int, byte[]> res = new Dictionary<int, byte[]>();
        while (pos + 4 <= end)
        {
            int type = Word(p, pos), len = Word(p, pos + 2);
            byte[] v = new byte[len];
            Array.Copy(p, pos + 4, v, 0, len);
            res[type] = v;
            pos += 4 + len;
        }
        return res;
    }

    static void Tlv(MemoryStream m, int type, byte[] v)
    {
        W(m, type);
        W(m, v.Length);
        m.Write(v, 0, v.Length);
    }

    static int Word(byte[] b, int pos) { return b[pos] << 8 | b[pos + 1]; }

    static void W(MemoryStream m, int v)
    {
        m.WriteByte((byte)(v >> 8));
        m.WriteByte((byte)v);
    }
}
