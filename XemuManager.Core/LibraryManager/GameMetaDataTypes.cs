/*
 * Region flags, disc image formats, and a static reader contract that builds game metadata from a
 * file path.
 */
using System.ComponentModel.DataAnnotations;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// Regions combine bitwise, so a disc for North America and Japan holds 3.
/// </summary>
[Flags]
public enum GameRegion : uint
{
    None          = 0,
    NorthAmerica  = 1 << 0,
    Japan         = 1 << 1,
    RestOfWorld   = 1 << 2,
    /// <summary>
    /// The unsigned 1u is needed because a signed 1 &lt;&lt; 31 is negative and won't convert to
    /// the uint base.
    /// </summary>
    Manufacturing = 1u << 31
}

public enum ImageType
{
    Xiso,

    RedumpXgd1,
    RedumpXgd2,
    RedumpXgd3
}

public interface IGameMetadataReader
{
    /// <summary>
    /// Being static abstract, Read is called through a type parameter, not an instance.
    /// </summary>
    static abstract GameMetaData Read(string filePath);
}
