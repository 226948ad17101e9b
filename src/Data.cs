/// <summary>
/// What ISaveable objects write to and read from; nothing reads a member of it yet.
/// </summary>
public class Data
{
}
