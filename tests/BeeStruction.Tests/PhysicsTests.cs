using System;
using BeeStruction;
using Box2DX.Collision;
using Box2DX.Dynamics;
using Microsoft.Xna.Framework;
using Xunit;

namespace BeeStruction.Tests
{
    /// <summary>
    /// The physics rules the jobs rest on, through PhysBody and PhysicsManager in a world of their own.
    /// </summary>
    [Collection("game")]
    public class PhysicsTests : IDisposable
    {
        private readonly PhysicsManager gamePhysics = Game.physics;
        private readonly PhysicsManager physics = new PhysicsManager(new Vector2(1000, 1000));

        public PhysicsTests(GameFixture game) { Game.physics = physics; }
        public void Dispose() { Game.physics = gamePhysics; }

        private PhysBody ground()
        {
            PolygonDef box = new PolygonDef();
            box.SetAsBox(10, 1);
            box.Filter.CategoryBits = Info.NEUTRAL_TEAM;
            box.Filter.MaskBits = Info.getMaskBits(Info.NEUTRAL_TEAM);
            BodyDef def = new BodyDef();
            def.Position = Info.toVec2(new Vector2(0, 6));
            return new PhysBody(new Ent(), def, new MassData(), box, true);
        }

        private PhysBody ball(Vector2 pos, ushort team)
        {
            return new PhysBody(new Ent(), pos, 1, 4, false, false, team, Info.getMaskBits(team));
        }

        private void steps(int n)
        {
            for (int i = 0; i < n; i++) physics.update(null);
        }

        [Fact]
        public void BodyLandsAndRestsOnStaticBody()
        {
            PhysBody floor = ground();
            PhysBody animal = ball(new Vector2(0, 0), Info.ANIMAL_TEAM);
            steps(300);
            Assert.InRange(animal.getBody().GetPosition().Y, 3.9f, 4.05f);
            Assert.InRange(animal.getBody().GetLinearVelocity().Y, -0.1f, 0.1f);
            Assert.Equal(6, floor.getBody().GetPosition().Y);
        }

        [Fact]
        public void SensorFindsOverlappingBodyButNotOneItsFilterRefuses()
        {
            PhysBody animal = ball(new Vector2(0, 0), Info.ANIMAL_TEAM);
            PhysBody bee = ball(new Vector2(0.5f, 0), Info.BEE_TEAM);
            PhysBody sensor = new PhysBody(null, new Vector2(0, 0), 2, 0, true, false, Info.SENSOR_TEAM, Info.getMaskBits(Info.SENSOR_TEAM));
            steps(1);
            Assert.Contains(animal.getBody(), physics.collisionsOf(sensor));
            Assert.DoesNotContain(bee.getBody(), physics.collisionsOf(sensor));
        }

        [Fact]
        public void DistanceJointHoldsItsLength()
        {
            PhysBody anchor = ball(new Vector2(0, 0), Info.ANIMAL_TEAM);
            anchor.setStatic();
            PhysBody load = ball(new Vector2(3, 0), Info.BODIES_TEAM);
            DistanceJointDef d = new DistanceJointDef();
            d.Body1 = anchor.getBody();
            d.Body2 = load.getBody();
            d.DampingRatio = 0.95f;
            d.Length = 3;
            physics.getWorld().CreateJoint(d);
            steps(60);
            float length = Vector2.Distance(Info.toVector2(anchor.getBody().GetPosition()), Info.toVector2(load.getBody().GetPosition()));
            Assert.InRange(length, 2.9f, 3.1f);
            Assert.True(load.getBody().GetPosition().Y > 2);
        }
    }
}
