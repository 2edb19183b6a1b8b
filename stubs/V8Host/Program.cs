/*
 * Stand-in for 1C:Enterprise, the host program that loads the add-in (it cannot be had here): the
 * program's start. It loads ZenlaVo.dll, creates the class whose ProgId is AddIn.ZenlaVo, calls
 * Init with a connection object that implements the host's interfaces, GetInfo and
 * RegisterExtensionAs, then reads lines from standard input:
 *   Name(arg, ...)   calls a method (strings in double quotes, integers, true/false)
 *   Name = value     sets a property
 *   Name             prints a property
 * EOF or quit calls Done. Each ExternalEvent, AddError and SetStatusLine it receives is printed on
 * a line of its own, fields separated by tabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Drarolor;

class Connection : IAsyncEvent, IErrorLog, IStatusLine
{
    public int depth;
    public void SetEventBufferDepth(int lDepth) { depth = lDepth; }
    public void GetEventBufferDepth(ref int plDepth) { plDepth = depth; }
    public void ExternalEvent(string source, string message, string data) { Program.Print("ExternalEvent\t" + source + "\t" + message + "\t" + data); }
    public void CleanBuffer() { }
    public void AddError(string source, ref ExcepInfo e) { Program.Print("AddError\t" + source + "\t" + e.wCode + "\t" + e.bstrDescription); }
    public void SetStatusLine(string text) { Program.Print("StatusLine\t" + text); }
    public void ResetStatusLine() { Program.Print("StatusLine\t"); }
}

static class Program
{
    static readonly TextWriter Out = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };

    public static void Print(string line)
    {
        lock (Out) Out.WriteLine(line);
    }

    static int Main(string[] args)
    {
        string dll = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenlaVo.dll");
        Type type = null;
        foreach (Type t in Assembly.LoadFrom(dll).GetTypes())
        {
            ProgIdAttribute p = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            if (p != null && p.Value == "AddIn.ZenlaVo") type = t;
        }
        object addin = Activator.CreateInstance(type);
        IInitDone init = (IInitDone)addin;
        ILanguageExtender ext = (ILanguageExtender)addin;
        init.Init(new Connection());
        object[] info = new object[1];
        init.GetInfo(ref info);
        string name = "";
        ext.RegisterExtensionAs(ref name);
        Print("Loaded\t" + name + "\t" + info[0]);
        TextReader input = new StreamReader(Console.OpenStandardInput(), Encoding.UTF8);
        string line;
        while ((line = input.ReadLine()) != null && line.Trim() != "quit")
        {
            line = line.Trim();
            if (line == "") continue;
            try { Run(ext, line); }
            catch (Exception e) { Print("HostError\t" + e.Message); }
        }
        init.Done();
        Print("Done");
        // like the host program, end the process even while connection threads wait for data
        Environment.Exit(0);
        return 0;
    }

    static void Run(ILanguageExtender ext, string line)
    {
        int paren = line.IndexOf('('), eq = line.IndexOf('=');
        int num = -1;
        if (paren > 0 && (eq < 0 || paren < eq))
        {
            string name = line.Substring(0, paren).Trim();
            ext.FindMethod(name, ref num);
            if (num < 0) throw new Exception("No method " + name);
            List<object> a = Args(line.Substring(paren + 1, line.LastIndexOf(')') - paren - 1));
            int n = 0;
            ext.GetNParams(num, ref n);
            for (int i = a.Count; i < n; i++)
            {
                object def = null;
                ext.GetParamDefValue(num, i, ref def);
                a.Add(def);
            }
            Array arr = a.ToArray();
            object ret = null;
            ext.CallAsFunc(num, ref ret, ref arr);
            return;
        }
        string prop = (eq > 0 ? line.Substring(0, eq) : line).Trim();
        ext.FindProp(prop, ref num);
        if (num < 0) throw new Exception("No property " + prop);
        if (eq > 0)
        {
            object v = Args(line.Substring(eq + 1))[0];
            ext.SetPropVal(num, ref v);
        }
        else
        {
            object v = null;
            ext.GetPropVal(num, ref v);
            Print(prop + "\t" + v);
        }
    }

    // "string" (\" and \\ inside), integer, true, false; separated by commas
    static List<object> Args(string s)
    {
        List<object> res = new List<object>();
        int i = 0;
        while (true)
        {
            while (i < s.Length && s[i] == ' ') i++;
            if (i >= s.Length) return res;
            if (s[i] == '"')
            {
                StringBuilder b = new StringBuilder();
                for (i++; s[i] != '"'; i++) b.Append(s[i] == '\\' ? s[++i] : s[i]);
                res.Add(b.ToString());
                i++;
            }
            else
            {
                int end = s.IndexOf(',', i);
                string v = (end < 0 ? s.Substring(i) : s.Substring(i, end - i)).Trim();
                res.Add(v == "true" ? true : v == "false" ? (object)false : int.Parse(v));
                i = end < 0 ? s.Length : end;
            }
            while (i < s.Length && s[i] == ' ') i++;
            if (i < s.Length && s[i] == ',') i++;
        }
    }
}
