namespace XemuManager.Core.LibraryManager;

/// <summary>
/// The metadata of a game on disk, whatever kind of image it is. <see cref="XboxMetaData"/>
/// is the only kind so far: an iso (or xiso) that has an Xbox <c>default.xbe</c> in it.
/// </summary>
public abstract record GameMetaData(string FilePath, string Title);
