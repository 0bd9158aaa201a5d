// STAND-IN for config_import.exe, the outside command-line tool that writes a config dump's values
// back into the configuration module definitions. This plain replacement does the file work from
// its input:
//   config_import.exe --global G --modules M --config_dump D --output_dir O --log_filepath L
//                     [--verbose ...] [--hw_variant H --sw_variant S]
// It exits 1 with a message when G, M or D is missing; otherwise it writes each module definition
// file of M into O (creating it) and writes the log L naming the variants (the dump's ConfigSet
// attributes, or the ones given), each file written and the verbosity (the count of --verbose).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

static class Program
{
    static int Main(string[] args)
    {
        var values = new Dictionary<string, string>();
        int verbosity = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--verbose")
                verbosity++;
            else if (args[i].StartsWith("--") && i + 1 < args.Length)
                values[args[i].Substring(2)] = args[++i];
        }

        string global = argument(values, "global");
        string modules = argument(values, "modules");
        string dump = argument(values, "config_dump");
        if (!File.Exists(global))
            return fail("The global file is missing: " + global);
        if (!Directory.Exists(modules))
            return fail("The module definitions folder is missing: " + modules);
        if (!File.Exists(dump))
            return fail("The config dump is missing: " + dump);

        string hwVariant = argument(values, "hw_variant");
        string swVariant = argument(values, "sw_variant");
        if (hwVariant == null || swVariant == null)
        {
            using (XmlReader reader = XmlReader.Create(dump))
            {
                reader.MoveToContent();
                hwVariant = reader.GetAttribute("HwVariant");
                swVariant = reader.GetAttribute("SwVariant");
            }
        }

        string output = argument(values, "output_dir");
        var log = new List<string> { "hw_variant=" + hwVariant, "sw_variant=" + swVariant, "verbosity=" + verbosity };
        Directory.CreateDirectory(output);
        foreach (string module in Directory.GetFiles(modules).OrderBy(f => f))
        {
            string written = Path.Combine(output, Path.GetFileName(module));
            if (!string.Equals(Path.GetFullPath(module), Path.GetFullPath(written)))
                File.Copy(module, written, true);
            log.Add("wrote " + written);
        }
        File.WriteAllLines(argument(values, "log_filepath"), log);
        return 0;
    }

    static string argument(Dictionary<string, string> values, string name)
    {
        string value;
        return values.TryGetValue(name, out value) ? value : null;
    }

    static int fail(string message)
    {
        Console.Error.WriteLine(message);
        return 1;
    }
}
