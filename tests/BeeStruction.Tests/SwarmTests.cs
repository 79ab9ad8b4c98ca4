/*
 * These tests cover the swarm, waypoints, the hive, and creature systems such as attack, flee, AI,
 * fire and animation on level1. xUnit builds a new SwarmTests for each test, so the constructor
 * reloads level1.xml every time and each test starts from a fresh map in the shared Game. Swarm
 * orders are given through drag, which writes the private fields Input keeps during a left drag
 * and then calls createWaypoint, as the end of a drag does. Some tests run whole frames through
 * the fixture. Others call one system's update with a made-up GameTime, so that the elapsed times
 * and the numbers that depend on them are exact.
 */
using System.Collections.Generic;
using System.Linq;
using BeeStruction;
using Microsoft.Xna.Framework;
using Xunit;

namespace BeeStruction.Tests
{
    /// <summary>
    /// The swarm and creature jobs on the level map, through the game's own classes.
    /// </summary>
    [Collection("game")]
    public class SwarmTests
    {
        private readonly GameFixture game;

        public SwarmTests(GameFixture game)
        {
            this.game = game;
            // Because the constructor runs before each test, this load gives every test the level
            // map in its starting state.
            game.LoadMap("level1.xml");
        }

        private void waitForBees(int n)
        {
            // This goes through Until, so a test fails if the hive has fewer than n bees after
            // 1200 frames, which is 20 s of game time.
            game.Until(() => Game.debugBeeHive.bees.Count >= n);
        }

        /// <summary>
        /// A left drag released at the given point, as Input.update releases it.
        /// </summary>
        private Waypoint drag(Vector2 anchor, float radius, int bees, Ent target)
        {
            // When the target is null, the waypoint is read back from whatever ent createWaypoint
            // leaves in Input's target field, not from the argument. oldWorldPos is the drag's
            // anchor, radius is the circle size, and beeCounter is the number of bees asked for.
            GameFixture.Set(Game.input, "target", target);
            GameFixture.Set(Game.input, "oldWorldPos", anchor);
            GameFixture.Set(Game.input, "radius", radius);
            GameFixture.Set(Game.input, "beeCounter", bees);
            Game.input.createWaypoint();
            return (Waypoint)GameFixture.Get<Ent>(Game.input, "target").getSystem(Info.WAYPOINT);
        }

        [Fact]
        public void AreaWaypointGetsTheBeesItAsksFor()
        {
            waitForBees(8);
            Waypoint area = drag(new Vector2(0, -20), 1, 6, null);
            game.Frames(5);
            // An area drag makes a level-1 waypoint that holds all six bees. Every one of those
            // bees has its AI home set to that waypoint.
            Assert.Equal(1, area.getLevel());
            Assert.Equal(6, area.bees.Count);
            Assert.All(area.bees, b => Assert.Same(area, ((Ai)b.getSystem(Info.AISYSTEM)).getHome()));
        }

        [Fact]
        public void AreaOverEnemiesSharesItsBeesOutToThem()
        {
            waitForBees(8);
            Ent cow = GameFixture.Find("cow");
            // The circle of radius 2 is centred on the cow, so the area covers it. After four
            // frames, the cow carries a level-2 waypoint.
            Waypoint area = drag(cow.getBody().lastPosition, 2, 7, null);
            game.Frames(4);
            Waypoint onCow = (Waypoint)cow.getSystem(Info.WAYPOINT);
            Assert.Equal(2, onCow.getLevel());
            List<Waypoint> targets = Game.Ents.Values.Where(e => e.hasSys(Info.WAYPOINT)).Select(e => (Waypoint)e.getSystem(Info.WAYPOINT)).Where(w => w.getLevel() == 2).ToList();
            // The seven bees asked for are spread over all level-2 waypoints. Each of them must
            // hold exactly as many bees as it requested, and the area waypoint itself is gone from
            // allWaypoints.
            Assert.Equal(7, targets.Sum(w => w.getBeesRequested()));
            Assert.All(targets, w => Assert.Equal(w.getBeesRequested(), w.bees.Count));
            Assert.DoesNotContain(area, Waypoint.allWaypoints);
        }

        [Fact]
        public void RightDragReleaseSendsTheBeesHome()
        {
            waitForBees(5);
            Waypoint area = drag(new Vector2(5, -20), 1, 4, null);
            game.Frames(3);
            // One bee is kept before the release, so its home can still be checked once the area's
            // bee list is empty.
            Ent bee = area.bees[0];
            // These two fields are what Input's update looks for to release a right drag. After
            // two frames, the area holds no bees and the bee's home is the hive waypoint.
            GameFixture.Set(Game.input, "oldWaypoints", new List<Waypoint> { area });
            GameFixture.Set(Game.input, "rightMousePressed", true);
            game.Frames(2);
            Assert.Empty(area.bees);
            Assert.Same(Game.debugBeeHiveWaypoint, ((Ai)bee.getSystem(Info.AISYSTEM)).getHome());
        }

        [Fact]
        public void TargetThatDiesReleasesItsPiecesWithBlood()
        {
            // Only the stings are tested: the farmer, who may wander into the swarm, holds his fire.
            ((Attack)GameFixture.Find("farmer").getSystem(Info.ATTACK)).setDPS(0);
            // The whole hive, so the stings outlast the cow's own hits; it takes longer than one Until.
            waitForBees(25);
            waitForBees(50);
            Ent cow = GameFixture.Find("cow");
            // A radius of 0 with the cow as target sends all fifty bees at the cow alone. The test
            // then runs frames until the cow leaves Game.Ents.
            drag(cow.getBody().lastPosition, 0, 50, cow);
            game.Until(() => !Game.Ents.ContainsValue(cow));
            // The dead cow leaves a "cowHead" ent and four "cowLeg" ents, and the head has its own
            // waypoint.
            Ent head = GameFixture.Find("cowHead");
            Assert.NotNull(head);
            Assert.Equal(4, Game.Ents.Values.Count(e => e.name == "cowLeg"));
            Assert.True(head.hasSys(Info.WAYPOINT));
        }

        [Fact]
        public void PeriodicReleaserReleasesNewEntsEachTime()
        {
            EntReleaser releaser = (EntReleaser)GameFixture.Find("cow").getSystem(Info.ENTRELEASER);
            // The releaser is forced to be periodic and timed with a one-second period. Each
            // update below then feeds in exactly one second.
            releaser.isTiedToTimer = releaser.isPeriodic = true;
            GameFixture.Set(releaser, "originalSeconds", 1.0);
            Ent first = releaser.aggregates[0].ent;
            releaser.update(GameFixture.Time(0, 1000));
            // After the first second, the old aggregate ent is queued in entsForAddition and
            // aggregates[0] holds a new ent with a different body. The second second queues that
            // new ent too.
            Ent second = releaser.aggregates[0].ent;
            Assert.Contains(first, Game.entsForAddition);
            Assert.NotSame(first.getBody(), second.getBody());
            releaser.update(GameFixture.Time(0, 1000));
            Assert.Contains(second, Game.entsForAddition);
        }

        [Fact]
        public void CarryableTargetIsHauledHomeAndJoinsTheHive()
        {
            waitForBees(20);
            Ent crate = GameFixture.Find("crate");
            drag(crate.getBody().lastPosition, 0, 20, crate);
            bool tied = false;
            // The loop runs for at most 900 frames (15 s) until the crate's body is in the hive.
            // Along the way it notes whether the physics world held any joint, which would show
            // the bees were tied to the crate while carrying it.
            for (int i = 0; i < 900 && !Game.debugBeeHive.bodiesInhive.Contains(crate.getBody()); i++)
            {
                game.Frames(1);
                tied |= Game.getPhysics().getWorld().GetJointList() != null;
            }
            Assert.True(tied);
            Assert.Contains(crate.getBody(), Game.debugBeeHive.bodiesInhive);
            game.Frames(2);
            // Two frames after arriving, the crate is on the bee team with 8 health and is no
            // longer carryable. No joints are left, and the hive's limit has become 52.
            Assert.Equal(Info.BEE_TEAM, crate.getTeam());
            Assert.Equal(8, ((Health)crate.getSystem(Info.HEALTH)).getHealth());
            Assert.False(crate.hasSys(Info.CARRYABLE));
            Assert.Null(Game.getPhysics().getWorld().GetJointList());
            Assert.Equal(52, Game.debugBeeHive.maxBees);
        }

        [Fact]
        public void HiveLimitAndSpawnRateGrowWithWhatItHolds()
        {
            BeeHive hive = new BeeHive();
            hive.update(GameFixture.Time(10, 10));
            // A new hive with nothing in it gets a limit of 50 and a spawn speed of 475. With a
            // body of mass 100 it becomes 80 and 460. Adding another body of mass 5000 brings the
            // spawn speed down to 200.
            Assert.Equal(50, hive.maxBees);
            Assert.Equal(475, hive.spawnSpeed);
            hive.bodiesInhive.Add(new PhysBody { mass = 100 });
            hive.update(GameFixture.Time(20, 10));
            Assert.Equal(80, hive.maxBees);
            Assert.Equal(460, hive.spawnSpeed);
            hive.bodiesInhive.Add(new PhysBody { mass = 5000 });
            hive.update(GameFixture.Time(30, 10));
            Assert.Equal(200, hive.spawnSpeed);
        }

        [Fact]
        public void HiveSpawnsBeesByItsRateUpToItsLimit()
        {
            BeeHive hive = Game.debugBeeHive;
            int before = hive.bees.Count;
            hive.spawnCounter = 0;
            // After the counter is zeroed, thirty 16 ms steps give no bee. The thirty-first step,
            // with total time 481, adds exactly one.
            for (int i = 0; i < 30; i++) hive.update(GameFixture.Time(i * 16 + 1, 16));
            Assert.Equal(before, hive.bees.Count);
            hive.update(GameFixture.Time(481, 16));
            Assert.Equal(before + 1, hive.bees.Count);
            // A very large counter fills the hive in one update, but only up to maxBees and never
            // past it.
            hive.spawnCounter = 100000;
            hive.update(GameFixture.Time(497, 16));
            Assert.Equal(hive.maxBees, hive.bees.Count);
        }

        [Fact]
        public void BeeThatDiesLeavesItsPuff()
        {
            waitForBees(2);
            Ent bee = Game.debugBeeHive.bees.Values.First();
            int effects = Game.outsideParticleEffects.Count;
            ((Health)bee.getSystem(Info.HEALTH)).setHealth(0);
            // Two frames after its health is set to 0, the bee has left the hive's list and one
            // more outside particle effect exists.
            game.Frames(2);
            Assert.False(Game.debugBeeHive.bees.ContainsKey(bee.getID()));
            Assert.Equal(effects + 1, Game.outsideParticleEffects.Count);
        }

        [Fact]
        public void UntimedAttackerHurtsTheBeesItFindsInTheBeeTree()
        {
            waitForBees(2);
            Ent farmer = GameFixture.Find("farmer");
            Ent bee = Game.debugBeeHive.bees.Values.First();
            // The bee's entry in the hive's collision data is moved onto the farmer. The farmer's
            // untimed attack then finds it and brings it to 8 health.
            Game.debugBeeHive.beeCollisions[bee.getID()].Position = farmer.getBody().lastPosition;
            Assert.True(((Attack)farmer.getSystem(Info.ATTACK)).computeAttacks());
            Assert.Equal(8, ((Health)bee.getSystem(Info.HEALTH)).getHealth());
        }

        [Fact]
        public void TimedAttackStartsWhenHitAndEndsAfterItsTime()
        {
            Ent cow = GameFixture.Find("cow");
            Attack attack = (Attack)cow.getSystem(Info.ATTACK);
            AnimationSystem anim = (AnimationSystem)cow.getSystem(Info.ANIMATION_SYSTEM);
            Assert.False(attack.attacking);
            attack.damage(cow, 1);
            Assert.True(attack.attacking);
            Assert.Equal(Info.ANIMATION_ATTACK, anim.getAnimation());
            // The total time stays at zero, so only the elapsed times matter: the attack outlasts
            // 500 ms and has ended by 1100 ms. When it ends, the cow goes back to its move
            // animation.
            attack.update(GameFixture.Time(0, 500));
            Assert.True(attack.attacking);
            attack.update(GameFixture.Time(0, 600));
            Assert.False(attack.attacking);
            Assert.Equal(Info.ANIMATION_MOVE, anim.getAnimation());
        }

        [Fact]
        public void FleeRunsWhenAttackedOrHurtAndStopsAfterItsTime()
        {
            Ent farmer = GameFixture.Find("farmer");
            Flee flee = (Flee)farmer.getSystem(Info.FLEE);
            Ai ai = (Ai)farmer.getSystem(Info.AISYSTEM);
            flee.underAttack();
            Assert.True(flee.fleeing);
            Assert.Equal(Info.AI_FLEE, ai.getAction());
            // The farmer flees toward the hive's spawn point. It is still fleeing after four 900
            // ms steps (3.6 s) and has stopped by the fifth (4.5 s).
            Assert.Equal(Game.debugBeeHive.spawnPos, ai.getTarget());
            flee.update(GameFixture.Time(0, 900));
            flee.update(GameFixture.Time(0, 900));
            flee.update(GameFixture.Time(0, 900));
            flee.update(GameFixture.Time(0, 900));
            Assert.True(flee.fleeing);
            flee.update(GameFixture.Time(0, 900));
            Assert.False(flee.fleeing);

            Ent cow = GameFixture.Find("cow");
            Flee hurt = (Flee)cow.getSystem(Info.FLEE);
            hurt.underAttack();
            // At its starting health, the cow ignores underAttack. With its health set to 20, it
            // flees and plays its flee animation.
            Assert.False(hurt.fleeing);
            ((Health)cow.getSystem(Info.HEALTH)).setHealth(20);
            hurt.underAttack();
            Assert.True(hurt.fleeing);
            Assert.Equal(Info.ANIMATION_FLEE, ((AnimationSystem)cow.getSystem(Info.ANIMATION_SYSTEM)).getAnimation());
        }

        [Fact]
        public void IdleAiWandersAgainWhenItsTimeIsUp()
        {
            waitForBees(1);
            Ai ai = (Ai)Game.debugBeeHive.bees.Values.First().getSystem(Info.AISYSTEM);
            ai.setAction(Info.AI_NONE);
            // With the idle timer at zero, a single 16 ms update moves the idle bee on to
            // wandering.
            GameFixture.Set(ai, "idleTimer", 0);
            ai.update(GameFixture.Time(0, 16));
            Assert.Equal(Info.AI_WANDER, ai.getAction());
        }

        [Fact]
        public void WalkersStandOnTheGroundAndWander()
        {
            Ent cow = GameFixture.Find("cow");
            Ai ai = (Ai)cow.getSystem(Info.AISYSTEM);
            // The cow is sent 20 units right and 10 units in negative Y. After 180 frames (3 s),
            // its Y is still between 3.9 and 4.1 while its X has grown by more than 1.
            ai.goTo(cow.getBody().lastPosition + new Vector2(20, -10), 0);
            float x = cow.getBody().lastPosition.X;
            game.Frames(180);
            Assert.InRange(cow.getBody().lastPosition.Y, 3.9f, 4.1f);
            Assert.True(cow.getBody().lastPosition.X > x + 1);
            Assert.Equal(Info.ANIMATION_MOVE, ((AnimationSystem)cow.getSystem(Info.ANIMATION_SYSTEM)).getAnimation());
        }

        [Fact]
        public void FarmerFleeingOutwardStaysOnTheGroundInsideTheLevelsEnds()
        {
            Ent farmer = GameFixture.Find("farmer");
            // The farmer starts near the left end at X -118 and flees. After 300 frames (5 s), it
            // must still be between X -120 and -110 and between Y 3 and 4.5.
            farmer.getBody().init(new Vector2(-118, 3), Vector2.Zero);
            ((Flee)farmer.getSystem(Info.FLEE)).underAttack();
            game.Frames(300);
            Assert.InRange(farmer.getBody().lastPosition.X, -120f, -110f);
            Assert.InRange(farmer.getBody().lastPosition.Y, 3f, 4.5f);
        }

        [Fact]
        public void BurningBodyHeatsWhileItHasFuelHurtsAndThenCools()
        {
            Ent hay = GameFixture.Find("haystack");
            Flammable fire = (Flammable)hay.getSystem(Info.FLAMMABLE);
            Health health = (Health)hay.getSystem(Info.HEALTH);
            fire.setTemp(150);
            fire.fuel = 0.1f;
            float h = health.getHealth();
            // From 150 degrees with 0.1 fuel, the first 16 ms step raises the temperature to 150.8
            // and lowers health. The second step lowers it to 150.7.
            fire.update(GameFixture.Time(0, 16));
            Assert.Equal(150.8f, fire.getTemp(), 3);
            Assert.True(health.getHealth() < h);
            fire.update(GameFixture.Time(0, 16));
            Assert.Equal(150.7f, fire.getTemp(), 3);
            // Starting just above 100, one cooling step leaves the haystack no longer on fire.
            fire.setTemp(100.05f);
            fire.update(GameFixture.Time(0, 16));
            Assert.False(fire.isOnFire());
        }

        [Fact]
        public void AnimationShowsEachFrameForItsTimeAndLoops()
        {
            AnimationSystem anim = (AnimationSystem)GameFixture.Find("cow").getSystem(Info.ANIMATION_SYSTEM);
            anim.setAnimation(Info.ANIMATION_MOVE);
            Animation move = anim.getCurrentAnimation();
            move.currentTime = 0;
            // With time reset, the move animation is still on frame 0 after 200 ms and on frame 1
            // after 400 ms. At 701 ms it is back on frame 0.
            anim.update(GameFixture.Time(0, 200));
            Assert.Equal(0, move.currentFrame);
            anim.update(GameFixture.Time(0, 200));
            Assert.Equal(1, move.currentFrame);
            anim.update(GameFixture.Time(0, 301));
            Assert.Equal(0, move.currentFrame);
            // The cow has no mecha fire animation, so setAnimation refuses it and returns false.
            Assert.False(anim.setAnimation(Info.ANIMATION_MECHA_FIRE));
        }
    }
}
