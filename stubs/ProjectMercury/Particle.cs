// Replacement for the ProjectMercury particle library, written for this game.
// Only what the game's code uses is here; see Emitter.cs and SpriteBatchRenderer.cs.
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    /// <summary>One live particle: where it is, how it moves and how long it has lived.</summary>
    public struct Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Age;
    }
}
