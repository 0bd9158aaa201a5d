// STAND-IN: a plain replacement for the device-access library (AHI) and the device behind it,
// which do not exist on this machine. It simulates the devices found in the folder that the
// environment variable AHI_STUB_DEVICES names (unset: no devices), one sub-folder a device:
//   device.txt      name=<name as the library reports it>, product_id=<n>, app_build_id=<n>
//   config_set.xml  the configuration set definitions the device holds
//   blocks.txt      one config block a line: the block id, then its 16-bit words
// Numbers are decimal or 0x-hex. Writes stay in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public static class Ahi
{
    public enum Ahi_Mode
    {
        MODE_VM_APP,
        MODE_CONF
    }
}

public class AhiException : Exception
{
    public AhiException(string message)
        : base(message)
    {
    }
}

public class AhiWrapper
{
    public const ushort AHI_INVALID_HANDLE = 0xFFFF;

    public delegate void dmXmlUploadProgressCb(ushort handle, ushort percent);
    public delegate void dmoperationCompleted_XmlUploadedCb(ushort handle, byte[] compressedXML);

    public class DeviceInfo
    {
        public string name = "";
        public int type;

        public void CopyFrom(DeviceInfo other)
        {
            name = other.name;
            type = other.type;
        }
    }

    /// <summary>
    /// One simulated device; shared by every wrapper in the process, so writes persist.
    /// </summary>
    private class SimulatedDevice
    {
        public string name;
        public string xmlPath;
        public uint productId;
        public ushort appBuildId;
        public SortedDictionary<ushort, List<ushort>> blocks = new SortedDictionary<ushort, List<ushort>>();
        public bool isOpen;
        public Ahi.Ahi_Mode mode;
    }

    private const string DEVICES_VARIABLE = "AHI_STUB_DEVICES";
    private static readonly Dictionary<string, SimulatedDevice> devices = new Dictionary<string, SimulatedDevice>();
    private static readonly Dictionary<ushort, SimulatedDevice> handles = new Dictionary<ushort, SimulatedDevice>();
    private static ushort nextHandle = 1;

    public List<DeviceInfo> enumerateDevices()
    {
        lock (devices)
        {
            return loadDevices().Where(d => !d.isOpen).Select(d => new DeviceInfo { name = d.name }).ToList();
        }
    }

    public void open(DeviceInfo deviceInfo, Ahi.Ahi_Mode mode, ref ushort handle)
    {
        lock (devices)
        {
            SimulatedDevice device = loadDevices().FirstOrDefault(d => d.name == deviceInfo.name);
            if (device == null)
                throw new AhiException("No such device: " + deviceInfo.name);
            if (device.isOpen)
                throw new AhiException("The device is already open: " + deviceInfo.name);
            device.isOpen = true;
            device.mode = mode;
            handle = nextHandle++;
            handles[handle] = device;
        }
    }

    public void close(ushort handle)
    {
        lock (devices)
        {
            SimulatedDevice device;
            if (handles.TryGetValue(handle, out device))
            {
                device.isOpen = false;
                handles.Remove(handle);
            }
        }
    }

    public string getConfigXmlSignature(ushort handle)
    {
        string xml = File.ReadAllText(openDevice(handle).xmlPath);
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(xml))).Replace("-", "");
        }
    }

    public uint getProductID(ushort handle)
    {
        return openDevice(handle).productId;
    }

    public ushort getAppBuildID(ushort handle)
    {
        return openDevice(handle).appBuildId;
    }

    public void readBlock(ushort handle, ushort blockId, List<ushort> block)
    {
        lock (devices)
        {
            block.AddRange(configBlock(handle, blockId));
        }
    }

    public void writeBlock(ushort handle, ushort blockId, List<ushort> data)
    {
        lock (devices)
        {
            List<ushort> block = configBlock(handle, blockId);
            block.Clear();
            block.AddRange(data);
        }
    }

    /// <summary>
    /// Reports progress, then hands the gzip-compressed definitions to the completion callback,
    /// from a background thread.
    /// </summary>
    public void startXmlUpload(ushort handle, dmXmlUploadProgressCb progressCb, dmoperationCompleted_XmlUploadedCb completedCb)
    {
        byte[] xml = Encoding.UTF8.GetBytes(File.ReadAllText(openDevice(handle).xmlPath));
        Thread upload = new Thread(() =>
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress))
            {
                const int STEPS = 4;
                for (int step = 0; step < STEPS; step++)
                {
                    int start = xml.Length * step / STEPS;
                    zip.Write(xml, start, xml.Length * (step + 1) / STEPS - start);
                    progressCb(handle, (ushort)(100 * (step + 1) / STEPS));
                }
            }
            completedCb(handle, compressed.ToArray());
        });
        upload.IsBackground = true;
        upload.Start();
    }

    private SimulatedDevice openDevice(ushort handle)
    {
        lock (devices)
        {
            SimulatedDevice device;
            if (!handles.TryGetValue(handle, out device))
                throw new AhiException("Invalid device handle: " + handle);
            return device;
        }
    }

    private List<ushort> configBlock(ushort handle, ushort blockId)
    {
        SimulatedDevice device = openDevice(handle);
        if (device.mode != Ahi.Ahi_Mode.MODE_CONF)
            throw new AhiException("The device is not in configurable mode.");
        List<ushort> block;
        if (!device.blocks.TryGetValue(blockId, out block))
            throw new AhiException("Unknown config block: " + blockId);
        return block;
    }

    /// <summary>
    /// The devices in the folder that AHI_STUB_DEVICES names now, each read once.
    /// </summary>
    private static List<SimulatedDevice> loadDevices()
    {
        List<SimulatedDevice> found = new List<SimulatedDevice>();
        string root = Environment.GetEnvironmentVariable(DEVICES_VARIABLE);
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            return found;
        foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f))
        {
            if (devices.ContainsKey(folder))
            {
                found.Add(devices[folder]);
                continue;
            }
            if (!File.Exists(Path.Combine(folder, "device.txt")))
                continue;
            SimulatedDevice device = new SimulatedDevice { xmlPath = Path.Combine(folder, "config_set.xml") };
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "device.txt")))
            {
                int assign = line.IndexOf('=');
                if (assign < 0)
                    continue;
                string key = line.Substring(0, assign).Trim();
                string value = line.Substring(assign + 1).Trim();
                if (key == "name") device.name = value;
                else if (key == "product_id") device.productId = (uint)parseNumber(value);
                else if (key == "app_build_id") device.appBuildId = (ushort)parseNumber(value);
            }
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "blocks.txt")))
            {
                string[] numbers = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (numbers.Length == 0 || numbers[0].StartsWith("#"))
                    continue;
                device.blocks[(ushort)parseNumber(numbers[0])] = numbers.Skip(1).Select(n => (ushort)parseNumber(n)).ToList();
            }
            devices[folder] = device;
            found.Add(device);
        }
        return found;
    }

    private static ulong parseNumber(string text)
    {
        return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? Convert.ToUInt64(text.Substring(2), 16)
            : Convert.ToUInt64(text);
    }
}
