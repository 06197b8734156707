/*
 * Describes one named option. The three static factories alone set its name, kind and payload: a
 * string list, a bool or a text. Description and the UndoRecord source remain publicly settable
 * afterwards.
 */
using System;
using System.Collections.Generic;

public sealed class OptionValue
{
    private string name;

    private bool isRequired;

    private string text;

    private UndoRecord source;

    private string description;

    private ArgumentKind kind;

    /// <summary>
    /// Starts empty, so GetValues and GetFirstValue work on flag and text options without null
    /// checks.
    /// </summary>
    private IList<string> values = new List<string>();

    public string GetName()
    {
        return name;
    }

    private void SetName(string newName)
    {
        name = newName;
    }

    public ArgumentKind GetKind()
    {
        return kind;
    }

    private void SetKind(ArgumentKind newKind)
    {
        kind = newKind;
    }

    public string GetFirstValue()
    {
        // Returns null instead of throwing when the list is empty, as it is for every non-list
        // option.
        if (GetValues().Count <= 0)
        {
            return null;
        }
        return GetValues()[0];
    }

    public IList<string> GetValues()
    {
        // Returns the stored list itself, so changes a caller makes are visible to later calls.
        return values;
    }

    private void SetValues(IList<string> newValues)
    {
        values = newValues;
    }

    public string GetText()
    {
        return text;
    }

    private void SetText(string newText)
    {
        text = newText;
    }

    public UndoRecord GetSource()
    {
        return source;
    }

    public void SetSource(UndoRecord newSource)
    {
        source = newSource;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string newDescription)
    {
        description = newDescription;
    }

    public bool GetIsRequired()
    {
        return isRequired;
    }

    private void SetIsRequired(bool value)
    {
        isRequired = value;
    }

    public static OptionValue CreateList(string name, IEnumerable<string> items)
    {
        OptionValue option = new OptionValue();
        option.SetName(name);
        option.SetKind(ArgumentKind.OK);
        // Copies items into a new list, so later changes to the caller's sequence do not reach the
        // option. A null sequence throws.
        option.SetValues(new List<string>(items));
        return option;
    }

    public static OptionValue CreateFlag(string name, bool value)
    {
        OptionValue option = new OptionValue();
        option.SetName(name);
        option.SetKind(ArgumentKind.Failed);
        // A flag's bool is stored in isRequired and read back through GetIsRequired.
        option.SetIsRequired(value);
        return option;
    }

    public static OptionValue CreateText(string name, string value)
    {
        OptionValue option = new OptionValue();
        option.SetName(name);
        option.SetKind(ArgumentKind.Skipped);
        option.SetText(value);
        return option;
    }
}
