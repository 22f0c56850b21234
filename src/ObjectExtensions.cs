public static class ObjectExtensions
{
    // True for null and for a Unity object that answers Equals(null), as a destroyed one does.
    public static bool IsNull(this object obj)
    {
        // Typed as object, == compares references only; Equals catches destroyed objects.
        return obj == null || obj.Equals(null);
    }

    public static bool IsNotNull(this object obj)
    {
        return !obj.IsNull();
    }
}
