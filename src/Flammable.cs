using Microsoft.Xna.Framework;
using System;
using System.Xml.Serialization;
using Box2DX.Common;
using Box2DX.Collision;
using System.Collections.Generic;

namespace BeeStruction{
    /// <summary>
    /// Heat-driven burning for an entity. Above 100 degrees it burns fuel, damages health and emits
    /// flame particles each update.
    /// </summary>
    [Serializable()]
    [XmlRoot(IsNullable = true, ElementName="Flammable", Namespace=null)]
    public class Flammable : system{
        //The amount of heat shed over time
        static float coolRate = 0.1f;
        //The amount of heat an entity accumilates while burning
        static float burnIncreaseRate = 0.9f;
        //The rate at which an entity consumes its fuel
        static float fuelConsumptionRate = 0.16f;
        //The rate at which burning damages health
        static float burnDamageRate = 0.01f;
        //The maximum heat a burning objects heat level can be
        static float maxBurnTemp = 400f;
        //How heat effect the size of the generated fire
        static float flameDensity = .0002f;

        //Re-accumilate particles into a burst
        [XmlIgnore()]
        float flameCarry = 0f;

        //The flame particle effect
        [XmlIgnore()]
        private ParticleEffect fire;
        //The parent entity
        [XmlIgnore()]
        private Ent parent;
        //The current temperature
        public float temp;
        //How much it can continue to burn
        public float fuel;
        //The list of particle names used to construct the fire particle effect
        public List<string> effects;

        //Note: you need a parameter-less constructor for serialization
        public Flammable(){
        }

        public Flammable(Ent p, float temp, float fuel, List<string> effects){
            this.temp = temp;
            this.fuel = fuel;
            this.parent = p;
            this.effects = effects;
            this.fire = new ParticleEffect(p, effects);
        }

        public void setParent(Ent p){
            this.parent = p;
        }

        /// <summary>
        /// The ignition threshold is fixed at 100, so a temp of exactly 100 is not burning.
        /// </summary>
        public bool isOnFire(){
            return temp > 100f;
        }

        public void setTemp(float temp){
            this.temp = temp;
        }

        public float getTemp(){
            return temp;
        }

        public Ent getParent(){
            return parent;
        }

        public int getType(){
            return Info.FLAMMABLE;
        }

        public void update(GameTime delta){
            //Cooling
            if(temp > 0){
                // Cooling applies every update, even while burning, so a burning object with fuel
                // nets 0.8 per update until it reaches maxBurnTemp.
                temp -= coolRate;
            }

            //Burning
            if(isOnFire()){
                //Consuming fuel
                if(fuel > 0){
                    // Fuel can go slightly below zero; once it is not positive, heat stops rising
                    // and the object cools by 0.1 per update.
                    fuel -= fuelConsumptionRate;
                    //Burning
                    if(temp < maxBurnTemp){
                        temp += burnIncreaseRate;
                    }
                }

                //Causing damage
                if(parent.hasSys(Info.HEALTH)){
                    // Damage grows with heat above ignition, so at 300 degrees health drops by 2
                    // per update.
                    Health h = (Health)parent.getSystem(Info.HEALTH);
                    //Damage function,
                    h.setHealth(h.getHealth() - ((temp - 100f) * burnDamageRate));
                }

                //Emit flames
                Vector2 position = Info.toVector2(parent.getBody().getBody().GetPosition());
                Box2DX.Collision.Shape s = parent.getBody().getBody().GetShapeList();
                float radius = s.GetSweepRadius();
                XForm transform = XForm.Identity;
                float area = (float)System.Math.PI * (radius * radius);
                // Fractional flame counts carry over between updates. With radius 1 at 200
                // degrees, about 3.14 * 100 * 0.0002 = 0.063 is added per update, giving one flame
                // roughly every 16 updates.
                flameCarry += area * (temp - 100f) * flameDensity;
                while(flameCarry > 1){
                    Vector2 flameLocation = position;
                    float dist = (float)Info.generator.NextDouble() * radius;
                    float angle = (float)(Info.generator.NextDouble() * 2 * System.Math.PI);
                    float relativeX = dist * (float)System.Math.Cos(angle);
                    float relativeY = dist * (float)System.Math.Sin(angle);
                    // The offset is tested against the shape in body-local space with an identity
                    // transform, and flames are only triggered at offsets that lie inside the
                    // shape.
                    if(parent.getBody().getBody().GetShapeList().TestPoint(transform, new Vec2(relativeX, relativeY))){
                        flameLocation.X += relativeX;
                        flameLocation.Y += relativeY;
                        fire.trigger(flameLocation);
                    }
                    // The carry is spent even when the point is rejected, so non-circular shapes
                    // emit fewer flames than the area estimate.
                    flameCarry--;
                }
            }

            //Update fire
            fire.update(delta);
        }

        /// <summary>
        /// The particle effect is not serialized and must be rebuilt after deserialization, and
        /// setParent should be called first so it has a parent.
        /// </summary>
        public void loadAssets(){ 
            this.fire = new ParticleEffect(parent, this.effects);
        }

        public void render(GameTime delta){
            fire.render(delta);
        }
    }
}
