namespace SelmeTec
{
    /// <summary>
    /// Each value equals the tree level of its nodes.
    /// </summary>
    public enum NodeType
    {
        PROCCESS = 1,
        DTG = 2,
        DT = 3,
        KW = 4
    }
}
