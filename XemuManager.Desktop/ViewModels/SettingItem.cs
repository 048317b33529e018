/*
 * Settings rows that hold no value themselves: each one reads and writes through the getter and
 * setter it was built with. The row therefore shows the stored value at each read, and every edit
 * goes straight to the caller's storage. No property here raises a change notification, so an
 * outside change shows only when Value or Index is read again.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace XemuManager.Desktop.ViewModels;

/// <summary>One row in a settings screen.</summary>
public abstract class SettingItem : ObservableObject
{
    protected SettingItem(string title, string hint)
    {
        Title = title;
        Hint = hint;
    }

    public string Title { get; }

    /// <summary>One line under the title saying what the setting is for.</summary>
    public string Hint { get; }
}

/// <summary>A switch row.</summary>
public class ToggleSetting : SettingItem
{
    private readonly Func<bool> _get;
    private readonly Action<bool> _set;

    public ToggleSetting(string title, string hint, Func<bool> get, Action<bool> set)
        : base(title, hint)
    {
        _get = get;
        _set = set;
    }

    public bool Value
    {
        get => _get();
        set => _set(value);
    }
}

/// <summary>A row that picks one option out of a short list.</summary>
public class ChoiceSetting : SettingItem
{
    private readonly (string Label, string Value)[] _options;
    private readonly Func<string> _get;
    private readonly Action<string> _set;

    public ChoiceSetting(string title, string hint, (string Label, string Value)[] options, Func<string> get, Action<string> set)
        : base(title, hint)
    {
        _options = options;
        _get = get;
        _set = set;
        // Labels keep the option order, so a list index means the same option in both.
        Labels = options.Select(o => o.Label).ToList();
    }

    public List<string> Labels { get; }

    public int Index
    {
        // An unknown stored value makes FindIndex return -1, which is shown as the first option.
        // With options ("Low","l") and ("High","h") and a stored "h", the index is 1.
        get => Math.Max(0, Array.FindIndex(_options, o => o.Value == _get()));
        set
        {
            // Ignores -1 from a cleared picker and a pick of the option already stored, so the
            // setter is called only for a real change.
            if (value >= 0 && value != Index)
            {
                _set(_options[value].Value);
            }
        }
    }
}

/// <summary>A row that holds a text value, shown beside or under its title.</summary>
public class TextSetting : SettingItem
{
    private readonly Func<string> _get;
    private readonly Action<string> _set;

    public TextSetting(string title, string hint, string placeholder, Func<string> get, Action<string> set)
        : base(title, hint)
    {
        _get = get;
        _set = set;
        Placeholder = placeholder;
    }

    /// <summary>Dimmed text shown while the value is empty.</summary>
    public string Placeholder { get; }

    public string Value
    {
        get => _get();
        // A null from the entry is stored as empty text.
        set => _set(value ?? "");
    }
}

/// <summary>A row whose value is picked by dragging along a range.</summary>
public class SliderSetting : SettingItem
{
    private readonly Func<double> _get;
    private readonly Action<double> _set;

    public SliderSetting(string title, string hint, Func<double> get, Action<double> set)
        : base(title, hint)
    {
        _get = get;
        _set = set;
    }

    public double Value
    {
        get => _get();
        // Stored rounded to two decimals, so a drag to 0.4567 saves 0.46.
        set => _set(Math.Round(value, 2));
    }
}
