// Stand-in for the game engine's DXVision library, which is not here: only what ZX.Data.View calls.
using System;

namespace DXVision
{
    /// <summary>
    /// The engine's random generator. Mt is its state, as a save stores it.
    /// </summary>
    public class DXRandom
    {
        public byte[] Mt { get; } = new byte[624 * 4];

        public DXRandom()
        {
            new Random().NextBytes(Mt);
        }
    }
}
