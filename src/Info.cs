using System;

using Box2DX.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace BeeStruction
{
    /// <summary>
    /// This struct contains all global final variables
    /// </summary>
    /// 

    internal class Info
    {
        public static int SCREENX = 1200;
        public static int SCREENY = 700;
        public static Random generator = new Random();
        public static int NUMENTS = 0; //the total number of entities in the game

        /// <summary>
        /// World units are meters; one meter draws as 30 pixels, so a body at (2, 1) is drawn at
        /// (60, 30).
        /// </summary>
        public static float SCREENCONSTANT = 30.0f; //number of pixels per meter.
        public static float DEFAULTWORLDSIZE = 500000.0f;



        //variables for defining system identities
        public static int
            SPRITE = 0,
            ANIMATION = 1,
            AISYSTEM = 2,
            PHYSBODY = 3,
            EXPLOSION = 4,
            ENTRELEASER = 5,
            MATERIAL = 6,
            BEEHIVE = 7,
            CARRYABLE = 8,
            HEALTH = 9,
            ATTACK = 10,
            TEAM = 11,
            VOICE = 12,
            FLEE = 13,
            DEATH_TRIGGER = 14,
            ANIMATION_SYSTEM = 15,
            WAYPOINT = 16,
            FLAMMABLE = 17,
            PARTICLE = 18,
            MECHAFARMER = 19,
            NUMSYSTEMS = 20;

        //what is it if not an int?
        public static uint LAYER2_SYS_MASK = 1u << WAYPOINT;
        /// <summary>
        /// Bits of PARTICLE and FLAMMABLE together mark the systems placed on layer 3.
        /// </summary>
        public static uint LAYER3_SYS_MASK = 1u << PARTICLE | 1u << FLAMMABLE;

        //collision filtering groups
        public static ushort SENSOR_TEAM = 0x0001;
        public static ushort NEUTRAL_TEAM = 0x0002;
        public static ushort BEE_TEAM = 0x0004;
        public static ushort ANIMAL_TEAM = 0x0008;
        public static ushort BODIES_TEAM = 0x0010;
        public static ushort STRUCTURE_TEAM = 0x0020;
        public static ushort MISSILE_TEAM = 0x0040;

        //which groups should interact with each other
        public static ushort[] COLLISION_MASK_BITS = {(ushort)(ANIMAL_TEAM|BODIES_TEAM|STRUCTURE_TEAM|MISSILE_TEAM),
                                                               (ushort)(NEUTRAL_TEAM|BEE_TEAM|ANIMAL_TEAM|BODIES_TEAM|STRUCTURE_TEAM),
                                                               (ushort)(NEUTRAL_TEAM|ANIMAL_TEAM|BODIES_TEAM|STRUCTURE_TEAM),
                                                               (ushort)(SENSOR_TEAM|NEUTRAL_TEAM|BEE_TEAM|STRUCTURE_TEAM),
                                                               (ushort)(SENSOR_TEAM|NEUTRAL_TEAM|BEE_TEAM|BODIES_TEAM),
                                                               (ushort)(SENSOR_TEAM|NEUTRAL_TEAM|BEE_TEAM|ANIMAL_TEAM|STRUCTURE_TEAM),
                                                               (ushort)(SENSOR_TEAM|NEUTRAL_TEAM|BEE_TEAM)
                                                               };
        //sound constant, the higher the number, the slower the falloff
        public static float soundModifier = 1000f;

        //this is the modifier that controls pan, the higher the number, the less sound will switch speakers.
        public static float panModifier = 100f;

        //defines the maximum distance at which a voice line can be heard.
        public static float ZOOMSOUNDFALLOFF = 2f;

        //these constants tell the sound engine what the base volume of sounds should be
        //these are internal constants for now, but the idea is for them to be user controlled
        //with an options menu.
        public static float SFXVOLUME = 1f;
        public static float MUSICVOLUME = 0.5f;
        public static float VOICEVOLUME = 1f;

        //defines the range that an object can be within walkable buffer terrain and still be affected
        public static float CARRY_BUFFER_RANGE = 2.0f;

        //Gravitational constants
        public static double GRAVITY = 9.8;

        //description of everything that an animation could possibly be doing
        public static int ANIMATION_MOVE = 0;
        public static int ANIMATION_FLEE = 1;
        public static int ANIMATION_IDLE = 2;
        public static int ANIMATION_ATTACK = 3;
        public static int ANIMATION_MECHA_MISSILE = 4;
        public static int ANIMATION_MECHA_FIRE = 5;

        public static int NUM_ANIMATIONS = 6;


        //variables for defining AI actions
        public static int
            AI_GOTO = 0,
            AI_PURSUE = 1,
            AI_FLEE = 2,
            AI_WANDER = 3,
            AI_NONE = 4;


        #region Colors
        public static Color transBrown = new Color(0.7f, 0.4f, 0.1f, 0.5f);
        public static Color transCyan = new Color(0.5f, 0.7f, 1.0f, 0.3f);
        public static Color WAYPOINT_COLOR = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        public static Color REMOVE_WAYPOINT_COLOR = new Color(1.0f, 0.0f, 0.0f, 0.5f);
        public static Color TARGET_COLOR = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        public static Color BACKGROUND = Color.SkyBlue;

        #endregion

        public static int EVENT_TRIGGER_NUM_BEES = 0;
        public static int EVENT_TRIGGER_MS_SINCE_TEXT = 1;
        public static int EVENT_TRIGGER_HIVE_BODIES = 2;
        public static int EVENT_TRIGGER_HIVE_CONTAINS_BODY = 3;
        public static int EVENT_TRIGGER_WORLD_CONTAINS_BODY = 4;

        public static int EVENT_ACTION_RESCALE = 0;
        public static int EVENT_ACTION_TEXT = 1;
        public static int EVENT_ACTION_MUSIC_CHANGE = 2;
        public static int EVENT_ACTION_LOAD_MAP = 3;
        public static int EVENT_ACTION_SPAWN_ENT = 4;

        public static int DEATH_LOAD_MAP = 0;
        public static int DEATH_QUIT = 1;
        public static int DEATH_OPTIONS = 2;

        //remember to adjust NUMENTS in the info file to reflect the sum of the systems and entities. 
        //Remember that the bee recovery timer and the bee mass timer are based upon this number!
        public static float DEFAULT_WAYPOINT_SIZE = .75f; //the best waypoint size.

        public static float BEE_COUNTER_RATE = 1.9f; //seconds between bee counts

        public static int getLayer(int systemID)
        {
            // Each system ID maps to one bit; layer 3 is checked first, so an ID in both masks
            // lands in layer 3. IDs of 32 or more shift past the uint width and give wrong layers.
            if ((1 << systemID & LAYER3_SYS_MASK) != 0)
            {
                return 3; //3rd layer (particle, flammable)
            }
            else if ((1 << systemID & LAYER2_SYS_MASK) != 0)
            {
                return 2; //2nd layer (waypoint)
            }
            else return 1; //1st layer (everything else)
        }

        /// <summary>
        /// gets the mask bit for a team.
        /// </summary>
        /// <param name="team"></param>
        /// <returns></returns>
        public static ushort getMaskBits(ushort team)
        {
            // Finds the index of the team's highest set bit: 0x0001 gives 0, 0x0004 gives 2,
            // 0x0040 gives 6. Zero and one both give 0, and a team above 0x0040 overruns the
            // seven-entry table.
            int index = 0;
            while (team > 1)
            {
                team >>= 1;
                index++;
            }
            return COLLISION_MASK_BITS[index];
        }


        /// <summary>
        /// This nifty little method converts world coordinates into screen coordinates for easy rendering.
        /// </summary>
        /// <param name="w">The world coordinates to convert</param>
        /// <returns>a vector2 representing the World's coordinates translated onto the screen</returns>
        public static Vector2 WorldToScreen(Vector2 w)
        {

            // Scales only, with no camera offset or zoom.
            return new Vector2(w.X * SCREENCONSTANT, w.Y * SCREENCONSTANT);

        }


        /// <summary>
        /// converts radians to degrees
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static float toDegrees(float radians)
        {
            return radians * (180.0f / (float)Math.PI);
        }
        /// <summary>
        /// converts degrees to radians
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static float toRadians(float degrees)
        {
            return degrees * ((float)Math.PI / 180.0f);
        }
        /// <summary>
        /// converts vec2 to v2
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Microsoft.Xna.Framework.Vector2 toVector2(Vec2 v)
        {
            return new Microsoft.Xna.Framework.Vector2(v.X, v.Y);
        }
        /// <summary>
        /// converts v2 to vec2
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vec2 toVec2(Microsoft.Xna.Framework.Vector2 v)
        {
            return new Vec2(v.X, v.Y);
        }

        /// <summary>
        /// This nifty little method converts world coordinates into screen coordinates for easy rendering.
        /// NOTE THAT THIS IS AN UNTESTED METHOD
        /// </summary>
        /// <param name="s">The screen coordinates to convert</param>
        /// <returns>a vector2 representing the screen's coordinates translated into World units</returns>
        public static Vector2 ScreenToWorld(Vector2 s)
        {

            // Inverse of WorldToScreen: pixel (90, 60) becomes (3, 2) meters.
            return new Vector2(s.X / SCREENCONSTANT, s.Y / SCREENCONSTANT);

        }

        public Info()
        {
            // Creating any Info restarts the shared ID counter, so later nextID calls repeat IDs
            // already issued.
            NUMENTS = 0;
        }

        public static int nextID()
        {
            // Returns the current count before incrementing, so IDs start at 0; this is not
            // thread-safe.
            int i = NUMENTS;
            NUMENTS++;
            return i;
        }


    }
}
