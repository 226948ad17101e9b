// Stand-in for Easy Save 3: values kept by key in a save file in the working folder, so that they
// survive a restart.
public static class ES3
{
    private const string FilePath = "SaveFile.es3";
    public static void Save<T>(string key, T value) => UnityEngine.KeyFile.Write(FilePath, key, value);
    public static T Load<T>(string key) => System.Text.Json.JsonSerializer.Deserialize<T>(UnityEngine.KeyFile.Read(FilePath)[key]);
    public static bool KeyExists(string key) => UnityEngine.KeyFile.Read(FilePath).ContainsKey(key);
}
