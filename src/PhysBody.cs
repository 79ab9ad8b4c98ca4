/*
 * Wraps one Box2DX body together with the body, shape and mass definitions it was built from. It
 * keeps plain copies of their values in public fields so that XmlSerializer can write the object.
 * Most constructors create the body in the world at once, while those that take a BodyDef,
 * MassData and ShapeDef may keep the definitions and leave the body to init. The constructors and
 * setters that change the body end in setAssets, which copies mass, inertia and first-shape values
 * back into the saved fields, and update copies velocity and position each frame. After loading,
 * loadAssets rebuilds the definitions from those fields, and the body too when
 * addedToWorldOnInitialization is set.
 */
using System;
using Microsoft.Xna.Framework;
using Box2DX.Dynamics;
using Box2DX.Common;
using Box2DX.Collision;
using System.Xml.Serialization;

namespace BeeStruction {
    /**
     * Physics Body class for the system.
     */
    [Serializable, XmlRootAttribute("PhysBody", Namespace = null, IsNullable = true)]
    public class PhysBody : system {


        /// <summary>
        /// Set true by makeSensor and by the Ent-taking constructors other than the three built
        /// from given definitions; hasParent returns this flag, not whether parent is null.
        /// </summary>
        private bool attachedToEnt;

        [XmlIgnore]
        public Ent parent;

        [XmlIgnore]
        public Body body;
        /// <summary>
        /// When false, loadAssets builds only the definitions, and setAssets reads mass and shape
        /// values from massData and shape rather than from a body, since init makes the body later.
        /// </summary>
        public bool addedToWorldOnInitialization = true;
        
        /// <summary>
        /// Not serialized; loadAssets recreates it from lastPosition, isBullet and defaultdamping,
        /// and init reuses it, so it must be set before init is called.
        /// </summary>
        [XmlIgnore]
        public BodyDef definition;
        [XmlIgnore]
        public ShapeDef shape;
        /// <summary>
        /// Holds the mass last applied; loadAssets and init apply it to a new body, and setAssets
        /// reads it when no body exists yet.
        /// </summary>
        [XmlIgnore]
        public Box2DX.Collision.MassData massData;
        // Saving Properties
        public Vector2 lastVelocity = new Vector2(0, 0);
        /// <summary>
        /// Copied from the body every frame by update and set by init; loadAssets places the
        /// rebuilt body here, so a loaded body starts where it was saved.
        /// </summary>
        public Vector2 lastPosition = new Vector2(0, 0);
        public float mass;
        public float I;
        public float friction;
        public float restitution;
        /// <summary>
        /// Taken from the first shape's sweep radius, or set to 1 when no body exists; loadAssets
        /// builds no shape and no body when it is 0.
        /// </summary>
        public float radius;
        public float defaultdamping = 1.0f;
        public float defaultfriction = 0.6f;
        public float defaultRestitution = .15f;
        public bool isSensor;
        public bool isBullet;
        /// <summary>
        /// Makes loadAssets build a box of width by height instead of a circle; neither the
        /// constructors nor setAssets set it.
        /// </summary>
        public bool isBox = false;
        public Material material;
        /// <summary>
        /// Passed to SetAsBox, which takes half-extents, so a width of 2 makes a box 4 units wide.
        /// </summary>
        public float width, height;

        //collision bits
        public ushort categoryBits = 0;

        /// <summary>
        /// With a body, mass and inertia come from the body, and friction, restitution, sweep
        /// radius and the sensor flag come from the first shape in its list only. Without a body
        /// and with deferred creation, the values come from massData and shape, and radius is set
        /// to 1 so that loadAssets will rebuild a shape. Without a body but with
        /// addedToWorldOnInitialization true, no field changes.
        /// </summary>
        public void setAssets() {
            if (body != null) {
                mass = body.GetMass();
                I = body.GetInertia();
                if (body.GetShapeList() != null) {
                    friction = body.GetShapeList().Friction;
                    restitution = body.GetShapeList().Restitution;
                    radius = body.GetShapeList().GetSweepRadius();
                    isSensor = body.GetShapeList().IsSensor;
                }
                isBullet = body.IsBullet();
            }
            else if (body == null && !addedToWorldOnInitialization) {
                mass = massData.Mass;
                I = massData.I;
                friction = shape.Friction;
                restitution = shape.Restitution;
                radius = 1;
            }
        }

        /// <summary>
        /// Rebuilds after deserialization using only the saved fields; the definition and massData
        /// are always remade, but the shape and body only when radius is nonzero.
        /// </summary>
        public void loadAssets() {
            if (material != null) material.loadAssets();
            definition = new BodyDef();
            definition.IsBullet = isBullet;
            definition.Position = Info.toVec2(lastPosition);
            definition.AngularDamping = defaultdamping;
            massData = new MassData();
            massData.I = I;
            massData.Mass = mass;

            // Both the circle and the box take their collision mask from Info.getMaskBits for the
            // saved category, so only the category needs saving.
            if (radius != 0) {
                if (!isBox) {
                    CircleDef temp = new CircleDef();
                    temp.Restitution = restitution;
                    temp.IsSensor = isSensor;
                    temp.Friction = friction;
                    temp.Radius = radius;
                    temp.Filter.CategoryBits = categoryBits;
                    temp.Filter.MaskBits = Info.getMaskBits(categoryBits);
                    shape = temp;
                }
                else {
                    PolygonDef temp = new PolygonDef();
                    temp.SetAsBox(width, height);
                    temp.Restitution = restitution;
                    temp.IsSensor = isSensor;
                    temp.Friction = friction;
                    temp.Filter.CategoryBits = categoryBits;
                    temp.Filter.MaskBits = Info.getMaskBits(categoryBits);
                    shape = temp;
                }
                // The saved mass and inertia are applied directly rather than derived from
                // density, and the saved velocity restarts the motion; in the deferred case the
                // definitions wait for init.
                if (addedToWorldOnInitialization) {
                    body = Game.getPhysics().getWorld().CreateBody(definition);
                    body.CreateShape(shape);
                    body.SetMass(massData);
                    body.SetLinearVelocity(Info.toVec2(lastVelocity));
                }
            }
        }

        /// <summary>
        /// Required by XmlSerializer; everything stays unset until loadAssets.
        /// </summary>
        public PhysBody() {

        }
        /// <summary>
        /// Builds a 2 by 2 box (half-extents 1) at the origin with density 1. SetMassFromShapes
        /// replaces the definition's mass of 1 with the shapes' mass, here 1 × 4 = 4, before
        /// setAssets saves it.
        /// </summary>
        public PhysBody(bool blah) {
            definition = new BodyDef();
            definition.MassData.Mass = 1.0f;
            definition.Position = new Vec2(0.0f, 0.0f);
            definition.FixedRotation = false;
            definition.Angle = 2f;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            shape = new PolygonDef();
            PolygonDef temp = new PolygonDef();
            temp.Density = 1f;
            temp.SetAsBox(1.0f, 1.0f);
            temp.Friction = defaultfriction;
            body.CreateShape(temp);
            body.SetMassFromShapes();
            setAssets();
        }
        /// <summary>
        /// The same box as above, but tied to an Ent; attachedToEnt is set so hasParent is true,
        /// and setParent stores the Ent as the body's user data.
        /// </summary>
        public PhysBody(Ent parent) {
            definition = new BodyDef();
            definition.MassData.Mass = 1.0f;
            definition.Position = new Vec2(0.0f, 0.0f);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            definition.Angle = 2f;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef temp = new PolygonDef();
            temp.Density = 1f;
            temp.SetAsBox(1.0f, 1.0f);
            temp.Friction = defaultfriction;
            body.CreateShape(temp);
            attachedToEnt = true;
            body.SetMassFromShapes();
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// A polygon body placed at origin with vertices relative to it; density 1 makes its mass
        /// equal to the polygon's area once SetMassFromShapes runs.
        /// </summary>
        public PhysBody(Vector2 origin, Vec2[] polygonCoordinates, bool sensor) {
            definition = new BodyDef();
            definition.Position = new Vec2(origin.X, origin.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef temp = new PolygonDef();
            temp.Vertices = polygonCoordinates;
            temp.IsSensor = sensor;
            temp.Density = 1f;
            temp.Friction = defaultfriction;
            temp.VertexCount = 3;
            
            body.CreateShape(temp);
            body.SetMassFromShapes();
            setAssets();
        }
        /// <summary>
        /// Like the polygon constructor above but owned by an Ent, with restitution 0.1 and the
        /// vertex count taken from the array.
        /// </summary>
        public PhysBody(Ent parent, Vector2 origin, Vec2[] polygonCoordinates, bool sensor) {
            definition = new BodyDef();
            definition.Position = new Vec2(origin.X, origin.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            PolygonDef temp = new PolygonDef();
            temp.Vertices = polygonCoordinates;
            temp.IsSensor = sensor;
            temp.Density = 1f;
            temp.Restitution = 0.1f;
            temp.Friction = defaultfriction;
            temp.VertexCount = polygonCoordinates.Length;
            body.CreateShape(temp);
            body.SetMassFromShapes();
            attachedToEnt = true;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// The circle's density is chosen so its area yields the requested mass; for radius 2 and
        /// mass 10 the area is about 12.57 and the density about 0.80. With isSimple no shape is
        /// made and the body has mass only. In both cases the MassData set below decides the final
        /// mass, with inertia 0.4 × mass × radius² (16 in that example) or 0 for a sensor.
        /// </summary>
        public PhysBody(Ent parent, Vector2 position, float radius, float mass, bool isSensor, bool isSimple, ushort categoryBits, ushort maskBits) {
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            if (!isSimple) {
                CircleDef temp = new CircleDef();
                temp.Radius = radius;
                float area = (float)Math.PI * radius * radius;
                float density = mass / area;
                temp.Density = density;
                temp.Friction = defaultfriction;
                temp.Restitution = defaultRestitution;
                temp.IsSensor = isSensor;
                
                temp.Filter.CategoryBits = categoryBits;
                temp.Filter.MaskBits = maskBits;
                // Kept so a saved body regains its filtering when loaded.
                this.categoryBits = categoryBits;

                body.CreateShape(temp);
            }
            massData = new MassData();
            massData.Mass = mass;
            // Zero inertia given to SetMass leaves the body with no angular response, so a sensor
            // does not turn.
            if (!isSensor) massData.I = 0.4f * mass * radius * radius;
            else massData.I = 0;
            body.SetMass(massData);
            attachedToEnt = true;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Like the circle constructor above but never a sensor and with default filtering;
        /// SetMassFromShapes gives the density-based values first, and the SetMass after it
        /// replaces the inertia with 0.4 × mass × radius².
        /// </summary>
        public PhysBody(Ent parent, Vector2 position, float radius, float mass) {
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            CircleDef temp = new CircleDef();
            temp.Radius = radius;
            float area = (float)Math.PI * radius * radius;
            float density = mass / area;
            temp.Density = density;
            temp.Friction = defaultfriction;
            temp.Restitution = defaultRestitution;
            body.CreateShape(temp);
            body.SetMassFromShapes();
            massData = new MassData();
            massData.Mass = mass;
            massData.I = 0.4f * mass * radius * radius;
            body.SetMass(massData);
            attachedToEnt = true;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Friction, restitution and density come from the material, so mass follows from density
        /// times area; density 2 and radius 1 give about 6.28. The material is kept and driven by
        /// update and render.
        /// </summary>
        public PhysBody(Ent parent, Vector2 position, float radius, Material mat) {
            Game.getPhysics().remove(this);
            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            CircleDef temp = new CircleDef();
            temp.Radius = radius;
            temp.Friction = mat.friction;
            temp.Restitution = mat.restitution;
            temp.Density = mat.density;
            body.CreateShape(temp);
            body.SetMassFromShapes();

            attachedToEnt = true;
            material = mat;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Keeps the given definitions without creating a body; setAssets fills the saved fields
        /// from massData and shape, and init must be called to put a body in the world.
        /// </summary>
        public PhysBody(Ent parent, BodyDef def, Box2DX.Collision.MassData mass, ShapeDef shape) {
            this.definition = def;
            this.massData = mass;
            this.shape = shape;
            this.addedToWorldOnInitialization = false;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Creates the body straight away when makeInWorld is true; otherwise it behaves like the
        /// constructor above.
        /// </summary>
        public PhysBody(Ent parent, BodyDef def, Box2DX.Collision.MassData mass, ShapeDef shape, bool makeInWorld) {
            this.definition = def;
            this.massData = mass;
            this.shape = shape;
            this.addedToWorldOnInitialization = makeInWorld;
            if (makeInWorld) {
                body = Game.getPhysics().getWorld().CreateBody(definition);
                body.CreateShape(shape);
                body.SetMass(massData);
            }
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Deferred like the four-argument definition constructor, plus a material that update and
        /// render will drive.
        /// </summary>
        public PhysBody(Ent parent, BodyDef def, Box2DX.Collision.MassData mass, ShapeDef shape, Material mat) {
            this.definition = def;
            this.massData = mass;
            this.shape = shape;
            this.material = mat;
            this.addedToWorldOnInitialization = false;
            setParent(parent);
            setAssets();
        }
        /// <summary>
        /// Like the other setters below, needs an existing body; replaces mass and inertia together
        /// and resaves them.
        /// </summary>
        public void setMass(float mass, float I) {
            massData = new MassData();
            massData.Mass = mass;
            massData.I = I;
            body.SetMass(massData);
            setAssets();
        }
        /// <summary>
        /// A fresh MassData also has inertia 0, so the body is given zero mass and zero inertia and
        /// is not moved or turned by forces.
        /// </summary>
        public void setStatic() {
            massData = new MassData();
            massData.Mass = 0;
            body.SetMass(massData);
            setAssets();
        }
        /// <summary>
        /// Adds a sensor polygon to the existing body, and SetMassFromShapes then recomputes the
        /// mass from the body's shapes by density, replacing any mass set earlier through SetMass.
        /// </summary>
        public void addSensorShape(Vec2[] points) {
            PolygonDef temp = new PolygonDef();
            temp.Vertices = points;
            temp.VertexCount = points.Length;
            temp.IsSensor = true;
            temp.Density = 1f;
            temp.Restitution = defaultRestitution;
            temp.Friction = defaultfriction;
            body.CreateShape(temp);
            body.SetMassFromShapes();
            setAssets();
        }
        /// <summary>
        /// Without a body, init and update attach the Ent as user data later.
        /// </summary>
        public void setParent(Ent p) {
            this.parent = p;
            if (body != null) body.SetUserData(p);
        }
        /// <summary>
        /// Keeps the current mass and replaces only the inertia; setNoRotation does the same with
        /// 0.
        /// </summary>
        public void setInertia(float I) {
            massData = new MassData();
            massData.Mass = body.GetMass();
            massData.I = I;
            body.SetMass(massData);
            setAssets();
        }
        public void setNoRotation() {
            massData = new MassData();
            massData.Mass = body.GetMass();
            massData.I = 0;
            body.SetMass(massData);
            setAssets();
        }
        /// <summary>
        /// Reuses the stored definition, shape and mass to put a deferred or loaded body into the
        /// world at pos with the given velocity. With no shape, the new body is still created but
        /// gets no shape, mass or user data.
        /// </summary>
        public void init(Vector2 pos, Vector2 velocity) {
            // A body made when the ent was loaded leaves the world before the new one takes its place.
            Game.getPhysics().remove(this);
            definition.Position = Info.toVec2(pos);
            body = Game.getPhysics().getWorld().CreateBody(definition);
            if (body != null && shape != null) {
                body.CreateShape(shape);
                body.SetMass(massData);
                body.SetUserData(parent);
                body.SetLinearVelocity(Info.toVec2(velocity));
                this.lastPosition = pos;
                setAssets();
            }
        }
        
        /// <summary>
        /// Replaces the body with a zero-density sensor circle at the given place, so the former
        /// shapes are dropped.
        /// </summary>
        public void makeSensor(Vector2 position, float radius) {
            Game.getPhysics().remove(this);

            definition = new BodyDef();
            definition.Position = new Vec2(position.X, position.Y);
            definition.FixedRotation = false;
            definition.AngularDamping = defaultdamping;
            body = Game.getPhysics().getWorld().CreateBody(definition);
            CircleDef temp = new CircleDef();
            temp.Radius = radius;
            // Sensor
            temp.Density = 0.0f;
            temp.IsSensor = true;
            body.CreateShape(temp);
            // The previous mass, as setAssets last saved it, is reapplied, so the sensor keeps its
            // mass even with zero density.
            massData = new MassData();
            massData.Mass = mass;
            massData.I = I;
            body.SetMass(massData);
            attachedToEnt = true;
            setAssets();
        }

        public Material getMaterial() {
            return material;
        }
        public Body getBody() {
            return body;
        }

        /// <summary>
        /// Pushes at the body's position, the same point that update saves as lastPosition.
        /// </summary>
        public void applyForce(Vector2 force) {
            body.ApplyForce(new Vec2(force.X, force.Y), body.GetPosition());
        }
        /// <summary>
        /// location is an offset from the body's position along the world axes and does not turn
        /// with the body; an offset of (0, 1) on a body at (5, 5) pushes at (5, 6).
        /// </summary>
        public void applyForce(Vector2 force, Vector2 location) {
            body.ApplyForce(new Vec2(force.X, force.Y), new Vec2(body.GetPosition().X + location.X, body.GetPosition().Y + location.Y));
        }
        public void setAsBullet() {
            body.SetBullet(true);
            setAssets();
        }

        /// <summary>
        /// Runs each frame: it reattaches the Ent as user data if the body has none, drives the
        /// material, and copies velocity and position into the saved fields so that a save catches
        /// the latest motion.
        /// </summary>
        public void update(GameTime delta) {
            if (hasParent() && body.GetUserData() == null) {
                body.SetUserData(parent);
            }
            if (material != null) {
                material.update(delta);
            }
            if (getBody() != null) {
                lastVelocity.X = getBody().GetLinearVelocity().X;
                lastVelocity.Y = getBody().GetLinearVelocity().Y;
                lastPosition.X = getBody().GetPosition().X;
                lastPosition.Y = getBody().GetPosition().Y;
            }
        }
        public void render(GameTime delta) {
            if (material != null) {
                material.render(delta);
            }
        }
        public int getType() {
            return Info.PHYSBODY;
        }
        public Ent getParent() {
            return parent;
        }
        /// <summary>
        /// Returns the flag set by the Ent-taking constructors and makeSensor, so it can be false
        /// even after setParent.
        /// </summary>
        public bool hasParent() {
            return attachedToEnt;
        }



    }
}
