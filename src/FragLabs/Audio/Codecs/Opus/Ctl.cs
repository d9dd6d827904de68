/*
 * Opus control request codes for getting and setting bitrate and in-band FEC.
 */
namespace FragLabs.Audio.Codecs.Opus
{
    public enum Ctl
    {
        SetBitrateRequest = 4002,
        GetBitrateRequest = 4003,
        SetInbandFECRequest = 4012,
        GetInbandFECRequest = 4013
    }
}
