// STAND-IN for voice_prompt_tool.exe, the outside command-line tool that turns audio prompt files
// into a device file system's prompts. This plain replacement does the file work from its input:
//   voice_prompt_tool.exe -i <output folder> -c <config file>
// Each line of the config file is file="<path>",compression=<RAW|ADPCM|SBC|AAC|PCM>,rate=<n>,
// channels=<Mono|Stereo> (a bare path is a file with no options). For line n (from 0) it copies
// the file to <output>/prompts/<n>.prm and writes <output>/headers/<n>.idx with the compression,
// rate and channels. Exit codes: 5 a file does not exist, 6 missing options, 7 the output can't
// be written, 8 the extension doesn't fit the compression, 0 otherwise.
using System;
using System.Collections.Generic;
using System.IO;

static class Program
{
    const int SUCCESS = 0;
    const int FAIL_NOT_THERE = 5;
    const int FAIL_OPTIONS = 6;
    const int FAIL_DESTINATION = 7;
    const int FAIL_FILE_EXTENSION = 8;

    static readonly Dictionary<string, string> EXTENSIONS = new Dictionary<string, string>
    {
        { "RAW", ".wav" }, { "ADPCM", ".wav" }, { "PCM", ".wav" }, { "SBC", ".sbc" }, { "AAC", ".adts" }
    };

    static int Main(string[] args)
    {
        int output = Array.IndexOf(args, "-i");
        int config = Array.IndexOf(args, "-c");
        if (output < 0 || config < 0 || output + 1 >= args.Length || config + 1 >= args.Length)
            return fail(FAIL_OPTIONS, "usage: voice_prompt_tool.exe -i <output folder> -c <config file>");

        string[] lines;
        try
        {
            lines = File.ReadAllLines(args[config + 1]);
        }
        catch (Exception e)
        {
            return fail(FAIL_NOT_THERE, e.Message);
        }

        int n = 0;
        foreach (string line in lines)
        {
            if (line.Trim().Length == 0)
                continue;
            string file;
            Dictionary<string, string> options = parse(line, out file);
            if (!File.Exists(file))
                return fail(FAIL_NOT_THERE, "No such file: " + file);
            string compression, rate, channels;
            if (!options.TryGetValue("compression", out compression) || !options.TryGetValue("rate", out rate) ||
                !options.TryGetValue("channels", out channels) || !EXTENSIONS.ContainsKey(compression))
                return fail(FAIL_OPTIONS, "Missing or unknown options for " + file);
            if (!string.Equals(Path.GetExtension(file), EXTENSIONS[compression], StringComparison.OrdinalIgnoreCase))
                return fail(FAIL_FILE_EXTENSION, file + " is not a " + EXTENSIONS[compression] + " file, as " + compression + " needs");
            try
            {
                Directory.CreateDirectory(Path.Combine(args[output + 1], "prompts"));
                Directory.CreateDirectory(Path.Combine(args[output + 1], "headers"));
                File.Copy(file, Path.Combine(args[output + 1], "prompts", n + ".prm"), true);
                File.WriteAllText(Path.Combine(args[output + 1], "headers", n + ".idx"),
                                  "compression=" + compression + "\nrate=" + rate + "\nchannels=" + channels + "\n");
            }
            catch (Exception e)
            {
                return fail(FAIL_DESTINATION, e.Message);
            }
            n++;
        }
        return SUCCESS;
    }

    /// <summary>
    /// Splits file="path",key=value,... into the path and its options.
    /// </summary>
    static Dictionary<string, string> parse(string line, out string file)
    {
        var options = new Dictionary<string, string>();
        line = line.Trim();
        if (!line.StartsWith("file=\""))
        {
            file = line;
            return options;
        }
        int end = line.IndexOf('"', 6);
        file = end < 0 ? line.Substring(6) : line.Substring(6, end - 6);
        if (end < 0)
            return options;
        foreach (string option in line.Substring(end + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int assign = option.IndexOf('=');
            if (assign > 0)
                options[option.Substring(0, assign).Trim()] = option.Substring(assign + 1).Trim();
        }
        return options;
    }

    static int fail(int code, string message)
    {
        Console.Error.WriteLine(message);
        return code;
    }
}
