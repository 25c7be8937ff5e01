namespace SelmeTec
{
    /// <summary>
    /// Values follow the order Form1_Load adds them to cbType.
    /// </summary>
    public enum KeywordType
    {
        NUMERIC = 0,
        STRING = 1,
        TIMESTAMP = 2,
        DATASET = 3,
        CONST = 4,
        COMMENT = 5
    }
}
