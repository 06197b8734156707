/*
 * Stores one string label through a getter and setter. The label starts null, and the StateBase
 * override always returns 3.
 */
using System.Runtime.CompilerServices;

sealed class LabelHolder : StateBase
{
    private string label;

    public LabelHolder()
    {
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    [SpecialName]
    public override byte GetPriority()
    {
        return 3;
    }
}
