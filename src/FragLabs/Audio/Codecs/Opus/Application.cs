/*
 * Opus application modes whose values match the Opus library's integer constants.
 */
namespace FragLabs.Audio.Codecs.Opus
{
    public enum Application
    {
        Voip = 2048,
        Audio = 2049,
        Restricted_LowLatency = 2051
    }
}
