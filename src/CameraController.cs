/*
 * Moves a 2D camera toward a target ent with a springy lag, keeps the view inside the current map,
 * and zooms from the mouse wheel. trackTarget sets velocity from the gap between the camera and a
 * point ahead of the target along its physics velocity. update then clamps the position, adds
 * velocity and zoom velocity, and pushes both to the camera. update reads Game.currentMap, so a
 * map must be loaded before it runs.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "CameraController")]
    public class CameraController {
        private XNA2dCamera camera;
        [XmlIgnore]
        private Ent target;
        public Vector2 velocity;
        public Vector2 pos;
        public float zoomVelocity;

        public float minZoom = 1.0f;
        public float maxZoom = 1.25f;
        public float currentZoom = 1.0f;

        private float elasticity;

        private float threshold = 0.5f;

        public CameraController(XNA2dCamera c, float elasticity, Vector2 pos) {
            this.camera = c;
            this.elasticity = elasticity;
            this.pos = pos;
        }

        public void setElasticity(float e) {
            elasticity = e;
        }

        public void setTarget(Ent t) {
            target = t;
        }

        public XNA2dCamera getCamera() {
            return camera;
        }

        public void setZoomVelocity(float mousewheel) {
            // The wheel delta is scaled by the current zoom, so steps are relative, and a positive
            // wheel value lowers the zoom. At zoom 1, a wheel value of 120 adds -0.036 before
            // damping.
            zoomVelocity += currentZoom * mousewheel * 0.0003f * -1;
            // Damping happens only here. update adds zoomVelocity every frame without decaying it,
            // so zoom keeps drifting at the same rate until the next wheel call or a clamp.
            zoomVelocity *= 0.6f;
        }

        public void update(GameTime delta) {
            trackTarget();
            // The camera gets pos before clamping and velocity are applied, so it shows the
            // previous frame's stored position.
            camera.Position = pos;
            Vector2 camSize = camera.screenSize();
            FRect mapBoundary = Game.currentMap.viewBoundary;
            // Shrinking the bounds by half the screen size on each side keeps the whole view, not
            // just its centre, inside the map. If the screen is larger than the map, the bounds
            // invert, and the Left and Bottom checks, applied last, decide.
            mapBoundary.BottomRight -= camSize / 2f;
            mapBoundary.TopLeft += camSize / 2f;

            if (mapBoundary.Right < pos.X) pos.X = mapBoundary.Right;
            if (mapBoundary.Top > pos.Y) pos.Y = mapBoundary.Top;
            if (mapBoundary.Left > pos.X) pos.X = mapBoundary.Left;
            if (mapBoundary.Bottom < pos.Y) pos.Y = mapBoundary.Bottom;

            // Velocity is added after clamping, so pos can sit outside the bounds until the next
            // update.
            pos += velocity;
            currentZoom += zoomVelocity;

            if (currentZoom < minZoom) currentZoom = minZoom;
            if (currentZoom > maxZoom) currentZoom = maxZoom;

            camera.Zoom = new Vector2(currentZoom, currentZoom);
        }

        public void render(GameTime delta) {
        }

        public void trackTarget() {
            if (target != null) {
                Vector2 screenPos = Info.WorldToScreen(Info.toVector2(target.getBody().getBody().GetPosition()));
                // The aim point is the target's screen position led by ten times its linear
                // velocity scaled by SCREENCONSTANT.
                Vector2 targPos = new Vector2(screenPos.X + target.getBody().getBody().GetLinearVelocity().X * Info.SCREENCONSTANT * 10, screenPos.Y + target.getBody().getBody().GetLinearVelocity().Y * Info.SCREENCONSTANT * 10);
                targPos -= pos;
                float dist = targPos.Length();
                // Normalizing a zero vector gives NaN, but move is used only when dist exceeds the
                // threshold.
                Vector2 move = Vector2.Normalize(targPos);
                // Within the threshold, velocity keeps its last value. Beyond it, speed grows with
                // the excess: dist 10.5, threshold 0.5 and elasticity 0.1 give a speed of 1 per
                // update.
                if (dist > threshold) {
                    float mag = (dist - threshold) * elasticity;
                    move *= mag;
                    velocity = move;
                }
            }
        }
    }
}
