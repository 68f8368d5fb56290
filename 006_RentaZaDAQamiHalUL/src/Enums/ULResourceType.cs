/*
 * Enumerates resource kinds as single-bit values from 1 to 524288, with None as 0, so that kinds
 * can be combined by bitwise OR.
 */
namespace RentaZa.DAQami.Hal.UL.Enums
{
    public enum ULResourceType
    {
        None = 0,
        Device = 1,
        TriggerSource = 2,
        TrigRange = 4,
        AiRange = 8,
        TiRange = 16,
        AoRange = 32,
        DiRange = 64,
        DoRange = 128,
        CiRange = 256,
        AiChannel = 512,
        TiChannel = 1024,
        DiChannel = 2048,
        CiChannel = 4096,
        AoChannel = 8192,
        DoChannel = 16384,
        CoChannel = 32768,
        DiPort = 65536,
        DoPort = 131072,
        CompositeChannel = 262144,
        CompositeTrigger = 524288,

        /// <summary>
        /// Equals AiChannel, TiChannel, DiChannel and CiChannel combined (512+1024+2048+4096).
        /// </summary>
        AllInputChannels = 7680,
        /// <summary>
        /// Equals AoChannel plus DoChannel (8192+16384); it leaves out CoChannel.
        /// </summary>
        AllOutputChannels = 24576
    }
}
