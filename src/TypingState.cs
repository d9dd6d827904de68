/// <summary>
/// Four typing modes: not typing, local chat, global chat or other.
/// </summary>
public enum TypingState
{
    None,
    Local,
    Global,
    Other
}
