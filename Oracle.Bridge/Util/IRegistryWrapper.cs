namespace Oracle.Bridge.Util
{
    /// <summary>
    /// Settings kept in the registry. The name-only overloads look the value's key up by its name.
    /// </summary>
    public interface IRegistryWrapper
    {
        T GetValue<T>(string name, T defaultValue);

        T GetValue<T>(string root, string name, T defaultValue);

        bool SetValue<T>(string name, T value, out string errorStr);
    }
}
