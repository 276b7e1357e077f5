namespace BelveNex.Triggers
{
    /// <summary>Typed access to the attributes of a legacy tagline (keys are attribute names).</summary>
    public interface IAmlReader
    {
        string GetString(string Key);
        string GetStringDefault(string Key, string Default);
        bool GetBoolean(string Key);
        bool GetBooleanDefault(string Key, bool Default);
        int GetIntegerDefault(string Key, int Default);
        T GetEnumDefault<T>(string Key, T Default);
    }

    public interface IAmlWriter
    {
    }
}
