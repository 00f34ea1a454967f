/*
 * Two enums with explicit values: audio sources 0 to 4, and speaker positions where 0 means
 * NotSet.
 */
namespace Talvitra.Generic
{
    public enum AudioSource
    {
        iSpeech = 0,
        Navi = 1,
        FM_Tuner = 2,
        AM_Tuner = 3,
        TV = 4
    }

    public enum Speaker
    {
        NotSet = 0,
        FrontLeft = 1,
        FrontRight = 2,
        RearLeft = 3,
        RearRight = 4
    }
}
