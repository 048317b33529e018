/*
 * One pill of the library's filter row: the filter it sets, its text, and whether it is the one in
 * force.
 */
using XemuManager.Core.LibraryManager;

namespace XemuManager.Desktop.ViewModels;

public record FilterChip(LibraryFilter Filter, string Text, bool IsActive);
