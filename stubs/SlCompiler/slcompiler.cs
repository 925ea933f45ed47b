// Stand-in for the maker's model compiler (slcompiler.exe), which can't be had. It takes the
// arguments the callers pass ("<model>.xml -o <model>.dll -srcdir <dir> ..."), reads the model XML
// (<model><variabledefinitions><variable cname role datatype [value unit dimension]><alias .../>
// </variable>...</variabledefinitions><codeblocks/></model>) and writes the model file that the
// sumocore stand-in loads, plus variables.var in the source folder. Nothing is compiled: the
// code blocks are only checked to be there. Errors are printed as "[Error]: ..." lines and
// logged to <srcdir>/Log_slcompiler.txt as "<srcdir>/<model>.cpp:<line>: error: ...", with the
// input as that listing, the form the program reads compiler errors in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

static class SlCompiler
{
    static readonly string[] Types = { "REAL", "INT", "BOOL", "STRING", "REALARRAY" };

    static int Main(string[] args)
    {
        string input = null, output = null, srcdir = ".";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-o") output = args[++i];
            else if (args[i] == "-srcdir") srcdir = args[++i];
            else if (args[i] == "-bp" || args[i] == "-lines" || args[i] == "-compileFlags" || args[i] == "-cp")
            {
                if (i + 1 < args.Length && !args[i + 1].StartsWith("-")) i++;
            }
            else if (input == null && !args[i].StartsWith("-")) input = args[i];
        }
        if (input == null || output == null)
        {
            Console.WriteLine("usage: slcompiler <model>.xml -o <model>.dll [-srcdir <dir>]");
            return 2;
        }
        Console.WriteLine("Number of tasks: 2");
        try
        {
            var lines = new List<string>();
            var vars = new List<string>();
            var pos = new Dictionary<string, int>();
            XDocument doc = XDocument.Load(input, LoadOptions.SetLineInfo);
            XElement model = doc.Root;
            if (model.Name != "model") Fail(model, "Not a valid model file");
            var defs = model.Elements("variabledefinitions").ToList();
            if (defs.Count != 1 || model.Elements("codeblocks").Count() != 1)
                Fail(model, "<model> needs one <variabledefinitions> and one <codeblocks>");
            foreach (XElement v in defs[0].Elements())
            {
                if (v.Name != "variable") Fail(v, "Unrecognized XML tag in <variabledefinitions>: " + v.Name);
                string role = Attr(v, "role"), datatype = role == "StateVariable" || role == "Derivative" ? "REALARRAY" : Attr(v, "datatype");
                int type = Array.IndexOf(Types, datatype);
                if (type < 0) Fail(v, "Unknown datatype: " + datatype);
                int at = pos.ContainsKey(datatype) ? pos[datatype] : 0;
                pos[datatype] = at + 1;
                string value = (string)v.Attribute("value") ?? (type == 3 ? "" : "0");
                foreach (XElement a in new[] { v }.Concat(v.Elements()))
                {
                    if (a.Name != "variable" && a.Name != "alias") Fail(a, "Unrecognized XML tag in <variable>: " + a.Name);
                    string name = Attr(a, "cname");
                    lines.Add(string.Join("\t", type, at, name, (string)v.Attribute("unit") ?? "", (string)v.Attribute("dimension") ?? "", value));
                    vars.Add(string.Join("\t", vars.Count, name, at, datatype, role));
                }
            }
            Console.WriteLine("Task: read " + input);
            File.WriteAllLines(output, new[] { "SUMOMODEL\t" + lines.Count }.Concat(lines));
            File.WriteAllLines(Path.Combine(srcdir, "variables.var"), vars);
            Console.WriteLine("Task: wrote " + output);
            return 0;
        }
        catch (Exception e)
        {
            int line = e is XmlException x ? x.LineNumber : e.Data["line"] as int? ?? 0;
            string listing = Path.Combine(srcdir, Path.GetFileNameWithoutExtension(output) + ".cpp");
            string error = listing + ":" + line + ": error: " + e.Message;
            Console.WriteLine("[Error]: " + error);
            try
            {
                File.Copy(input, listing, true);
                File.WriteAllText(Path.Combine(srcdir, "Log_slcompiler.txt"), error + Environment.NewLine);
            }
            catch (Exception) { }
            return 1;
        }
    }

    static string Attr(XElement e, string name)
    {
        string value = (string)e.Attribute(name);
        if (string.IsNullOrEmpty(value)) Fail(e, "<" + e.Name + "> without " + name);
        return value;
    }

    static void Fail(XElement e, string message)
    {
        var ex = new InvalidDataException(message);
        ex.Data["line"] = ((IXmlLineInfo)e).LineNumber;
        throw ex;
    }
}
