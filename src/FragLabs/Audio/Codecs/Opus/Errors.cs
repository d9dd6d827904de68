/*
 * Opus result codes: zero means success and every failure is negative.
 */
namespace FragLabs.Audio.Codecs.Opus
{
    public enum Errors
    {
        OK = 0,
        BadArg = -1,
        BufferToSmall = -2,
        InternalError = -3,
        InvalidPacket = -4,
        Unimplemented = -5,
        InvalidState = -6,
        AllocFail = -7
    }
}
