internal static class EmptyArrayCache<T> {
    public static readonly T[] Empty;
    static EmptyArrayCache() {
        EmptyArrayCache<T>.Empty = new T[0];
    }
}
