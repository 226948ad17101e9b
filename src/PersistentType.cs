/// <summary>
/// ReadWrite is 0 and DoNotPersist is 1. The player's DataDefinition uses ReadWrite.
/// </summary>
public enum PersistentType
{
    ReadWrite,
    DoNotPersist
}
