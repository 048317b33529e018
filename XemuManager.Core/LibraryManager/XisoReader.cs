/*
 * Reads an Xbox disc image, a plain XISO or a full Redump dump, without unpacking it: it finds the
 * game partition by its volume descriptor, looks up default.xbe in the root directory and reads the
 * title out of the executable's certificate. Numbers on the disc are little-endian; an offset that
 * points outside the file fails as an IOException, OverflowException or ArgumentException.
 */
using System.Text;

namespace XemuManager.Core.LibraryManager;

public static class XisoReader
{
    private const int SectorSize = 2048;
    private const long DescriptorOffset = 0x10000;
    private static readonly byte[] Magic = "MICROSOFT*XBOX*MEDIA"u8.ToArray();

    /// <summary>Where the game partition starts in each kind of image.</summary>
    private static readonly (long Offset, ImageType Type)[] Partitions =
    [
        (0, ImageType.Xiso),
        (0x18300000, ImageType.RedumpXgd1),
        (0x0FD90000, ImageType.RedumpXgd2),
        (0x02080000, ImageType.RedumpXgd3),
    ];

    /// <summary>
    /// The game in the image, or null when the file is no Xbox image or holds no default.xbe.
    /// </summary>
    public static XboxMetaData? Read(string path)
    {
        using FileStream file = File.OpenRead(path);
        foreach ((long partition, ImageType type) in Partitions)
        {
            if (file.Length < partition + DescriptorOffset + SectorSize)
                continue;
            byte[] descriptor = ReadAt(file, partition + DescriptorOffset, SectorSize);
            if (!descriptor.AsSpan(0, 20).SequenceEqual(Magic) || !descriptor.AsSpan(0x7EC, 20).SequenceEqual(Magic))
                continue;

            uint rootSector = BitConverter.ToUInt32(descriptor, 20);
            uint rootSize = BitConverter.ToUInt32(descriptor, 24);
            byte[] root = ReadAt(file, checked(partition + rootSector * (long)SectorSize), (int)rootSize);
            if (Find(root, "default.xbe") is not { } xbe)
                return null;

            byte[] executable = ReadAt(file, checked(partition + xbe.Sector * (long)SectorSize), checked((int)xbe.Size));
            return ReadCertificate(path, type, executable);
        }
        return null;
    }

    /// <summary>
    /// Walks the directory's tree of entries from its first one, through both children of each.
    /// </summary>
    private static (uint Sector, uint Size)? Find(byte[] directory, string name)
    {
        Stack<int> pending = new([0]);
        HashSet<int> seen = [];
        while (pending.TryPop(out int offset))
        {
            if (!seen.Add(offset) || offset + 14 > directory.Length)
                continue;
            ushort left = BitConverter.ToUInt16(directory, offset);
            ushort right = BitConverter.ToUInt16(directory, offset + 2);
            if (left == 0xFFFF)
                continue;
            int length = directory[offset + 13];
            if (offset + 14 + length > directory.Length)
                continue;
            string entry = Encoding.ASCII.GetString(directory, offset + 14, length);
            if (entry.Equals(name, StringComparison.OrdinalIgnoreCase) && (directory[offset + 12] & 0x10) == 0)
                return (BitConverter.ToUInt32(directory, offset + 4), BitConverter.ToUInt32(directory, offset + 8));
            if (left != 0) pending.Push(left * 4);
            if (right != 0) pending.Push(right * 4);
        }
        return null;
    }

    private static XboxMetaData? ReadCertificate(string path, ImageType type, byte[] xbe)
    {
        if (xbe.Length < 0x11C || !xbe.AsSpan(0, 4).SequenceEqual("XBEH"u8))
            return null;
        uint baseAddress = BitConverter.ToUInt32(xbe, 0x104);
        int certificate = checked((int)(BitConverter.ToUInt32(xbe, 0x118) - baseAddress));
        // A certificate outside the executable fails the reads below with an ArgumentException.
        uint titleId = BitConverter.ToUInt32(xbe, certificate + 0x08);
        string title = Encoding.Unicode.GetString(xbe, certificate + 0x0C, 80).Split('\0')[0].Trim();
        var region = (GameRegion)BitConverter.ToUInt32(xbe, certificate + 0xA0);
        int disc = checked((int)BitConverter.ToUInt32(xbe, certificate + 0xA8));
        uint version = BitConverter.ToUInt32(xbe, certificate + 0xAC);
        return new XboxMetaData(path, type, titleId.ToString("X8"), title, region, version, disc);
    }

    private static byte[] ReadAt(FileStream file, long offset, int count)
    {
        if (count < 0 || offset + count > file.Length)
            throw new EndOfStreamException($"{file.Name} ends before byte {offset + count}.");
        byte[] buffer = new byte[count];
        file.Position = offset;
        file.ReadExactly(buffer);
        return buffer;
    }
}
