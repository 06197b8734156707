/*
 * One of FieldValueProvider's slots: an id and a small count, both fixed at construction.
 */
internal sealed class Counter
{
    private readonly int id;

    private readonly int count;

    public Counter(int id, int count)
    {
        this.id = id;
        this.count = count;
    }

    public int GetId()
    {
        return id;
    }
}
