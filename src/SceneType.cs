/// <summary>
/// Two values: Location is 0 and Menu is 1.
/// </summary>
public enum SceneType
{
    Location,
    Menu
}
