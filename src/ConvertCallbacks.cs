/*
 * Groups public delegate fields that a caller fills in to receive quick-convert profile events;
 * any field left unassigned stays null.
 */
using System;
using ObroTra.Conversions;

public sealed class ConvertCallbacks
{
    public Action<QuickConvertProfile, string[], string, bool> OnConvertWithOptions;

    public Action OnReset;

    public Action<QuickConvertProfile> OnProfileSelected;

    public Action OnClear;

    public Action OnStart;

    public Action OnFinish;

    public Action<QuickConvertProfile> OnProfileChanged;
}
