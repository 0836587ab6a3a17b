namespace MelroLor
{
    /// <summary>
    /// Server recording setting as ServerInfo maps it: disabled = 0, enabled = 1.
    /// </summary>
    public enum State
    {
        Forbidden = 0,
        Enforced = 1
    }
}
