using System;

namespace XemuManager.Core.LibraryManager;

/// <summary>
/// What is known about an original Xbox game: its image type, title id, region, version and
/// disc number.
/// </summary>
public record XboxMetaData(string FilePath, ImageType ImageType, string TitleId, string Title, GameRegion Region, uint Version, int DiscNumber) : GameMetaData(FilePath, Title);
