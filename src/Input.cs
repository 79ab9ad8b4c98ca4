/*
 * Turns mouse and keyboard state into game actions each frame and hosts the pause and options GUI.
 * The constructor builds a GUI manager with a hidden quit dialog. update polls the mouse and
 * keyboard and latches button and key presses in boolean flags, so actions fire on release. It
 * sizes a waypoint preview from the drag, picks a non-bee target through a physics sensor, and on
 * release either creates or reinforces a waypoint or makes marked waypoints release their bees.
 * render draws that preview and then the GUI between an End and a Begin of the game's sprite
 * batch; popupOptions builds the options window, and while that window is open the disabled flag
 * limits update to advancing the GUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TomShane.Neoforce.Controls;
using System.Xml.Serialization;
using Box2DX.Dynamics;
using Box2DX.Collision;
using Box2DX.Common;
using Color = Microsoft.Xna.Framework.Color;
using Math = System.Math;

namespace BeeStruction
{
    /*
     * This class handles all input; either from the mouse or the keyboard.
     * It also holds the code for the pause menu.
     */
    public class Input
    {
        private Sprite cursor = null;
        /// <summary>
        /// GUI manager that owns the quit dialog, the options window and any restart reminder
        /// dialogs; update and render drive it every active frame.
        /// </summary>
        private Manager quitmanager;
        private Window quitDialog, optionsWindow;
        private Button quitButton, resumeButton, menuButton;
        /// <summary>
        /// Scroll wheel value from the previous frame; its difference from the current value
        /// becomes the zoom velocity in update.
        /// </summary>
        private float lastWheel = 0;
        /// <summary>
        /// PPressed is set while P is held, so the map editor toggles once, on the frame the key is
        /// released.
        /// </summary>
        private Boolean IPressed = false, PPressed = false;
        /// <summary>
        /// leftMousePressed and rightMousePressed record that a drag began, so a waypoint is
        /// created or bees released only on the release frame; both true means a two-button press
        /// is in progress.
        /// </summary>
        private Boolean tildePressed = false, escapePressed = false, leftMousePressed = false, rightMousePressed = false;
        /// <summary>
        /// While true, update only advances the GUI; popupOptions sets it and closing the options
        /// window clears it.
        /// </summary>
        public Boolean disabled = false;
        /// <summary>
        /// Number of bees the next waypoint requests, computed from the vertical drag and drawn
        /// beside the preview; it starts at 1 and keeps the last computed value between drags.
        /// </summary>
        private int beeCounter = 1;
        /// <summary>
        /// Preview and sensor radius in world units; reset to the default on each fresh left press,
        /// then grown by the drag or taken from the target's shape.
        /// </summary>
        private float radius = Info.DEFAULT_WAYPOINT_SIZE;

        /*Options: resolutions(drop down), fullscreen(checkbox), blooms(checkbox), background(checkbox), SFX, voice(checkbox), music(checkbox)
         
             */
        //instance variables for the options menu:
        private ComboBox resolutions;
        private Label resolutionsLabel;
        private CheckBox fullscreen;
        private CheckBox bloom;
        private CheckBox background;
        private SpinBox SFXVolume;
        private SpinBox musicVolume;
        private SpinBox voiceVolume;
        private Button applyChanges;
        private Button defaults;
        private Configuration toSave; //Used for creating a new configuration file to store to disk.

        /// <summary>
        /// Builds the GUI manager with the "Default" skin and the hidden quit dialog, whose RESUME,
        /// QUIT and MENU buttons sit left to right at 25, 125 and 225 pixels in one row.
        /// </summary>
        public Input()
        {
            quitmanager = new Manager(Program.game, Game.graphics, "Default");
            quitmanager.Initialize();

            // Starts hidden; update shows it while Escape is held, and the RESUME and MENU
            // handlers hide it again.
            quitDialog = new Window(quitmanager);
            quitDialog.Text = "Do you want to quit?";
            quitDialog.Width = 325;
            quitDialog.Height = 30;
            quitDialog.Visible = false;

            quitButton = new Button(quitmanager);
            quitButton.Text = "QUIT";
            quitButton.Visible = true;
            quitButton.Click += quitButton_Click;
            quitButton.Visible = true;
            quitButton.Left = 125;
            quitButton.Top = 20;

            quitDialog.Add(quitButton);

            resumeButton = new Button(quitmanager);
            resumeButton.Text = "RESUME";
            resumeButton.Visible = true;
            resumeButton.Click += resumeButton_Click;
            resumeButton.Visible = true;
            resumeButton.Left = 25;
            resumeButton.Top = 20;

            quitDialog.Add(resumeButton);

            menuButton = new Button(quitmanager);
            menuButton.Text = "MENU";
            menuButton.Visible = true;
            menuButton.Click += menuButton_Click;
            menuButton.Visible = true;
            menuButton.Left = 225;
            menuButton.Top = 20;

            quitDialog.Add(menuButton);
            //add all to quitDialog:
            quitDialog.Init();

            quitDialog.Add(quitButton);

            //add quitDialog to manager
            quitmanager.Add(quitDialog);

            //remove buttons, logo from quitDialog
            quitDialog.IconVisible = false;
            quitDialog.BorderVisible = false;
            quitDialog.CloseButtonVisible = false;
        }

        /// <summary>
        /// Unpauses and hides the dialog before loading the start map, so the newly loaded map does
        /// not begin paused.
        /// </summary>
        private void menuButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            Game.paused = false;
            quitDialog.Visible = false;
            Game.loadMap("startMap.xml");
        }

        /// <summary>
        /// Hides the dialog and clears Game.paused, undoing what holding Escape set in update.
        /// </summary>
        private void resumeButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            quitDialog.Visible = false;
            Game.paused = false;
        }

        /// <summary>
        /// Ends the game through the game's Exit.
        /// </summary>
        private void quitButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            Program.game.Exit();
        }

        /// <summary>
        /// Undoes the highlighting of the current drag. With the left button latched it restores
        /// white on the entities in oldCollisions; otherwise it restores the normal waypoint tint
        /// on the waypoints marked for removal. Only the list it handled is emptied, so callers
        /// must make sure leftMousePressed reflects the drag being cleaned up.
        /// </summary>
        public void clearCollisions()
        {
            if (leftMousePressed)
            {
                foreach (Ent b in oldCollisions)
                {
                    // Animated entities are tinted through their animation system and others
                    // through their sprite; the same choice is made wherever a target is
                    // highlighted in update.
                    if (b.hasSys(Info.ANIMATION_SYSTEM))
                        ((AnimationSystem)b.getSystem(Info.ANIMATION_SYSTEM)).setTint(Color.White);
                    else
                        ((Sprite)b.getSystem(Info.SPRITE)).setTint(Color.White);
                }
                oldCollisions.Clear();
            }
            else
            {
                // clear waypoints too
                foreach (Waypoint w in oldWaypoints)
                {
                    w.setTint(Info.WAYPOINT_COLOR);
                }
                oldWaypoints.Clear();
            }
        }

        /// <summary>
        /// Pauses the game, locks input and builds a fresh options window on each call, with volume
        /// spin boxes on the left and the resolution and toggle controls on the right. The controls
        /// are filled from Game.config through toSave before the window is shown.
        /// </summary>
        public void popupOptions()
        {
            Game.paused = true;
            disabled = true; //disables mouse and keyboard input while the options window is open

            optionsWindow = new Window(quitmanager);
            // Places the window's top edge 175 pixels above the screen centre and its left edge
            // 100 pixels left of it.
            optionsWindow.Top = Info.SCREENY / 2 - 175;
            optionsWindow.Left = Info.SCREENX / 2 - 100;
            optionsWindow.IconVisible = false;
            optionsWindow.Text = "Options";

            resolutions = new ComboBox(quitmanager);

            // Lists each display mode the default adapter reports as "W x H" text;
            // applyChanges_MousePress splits that same format back into numbers, so the separator
            // text must stay the same in both places.
            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                resolutions.Items.Add(mode.Width + " x " + mode.Height);
            }
            resolutions.Top = 30;
            resolutions.Left = 215;
            resolutions.ToolTip.Text = "Screen resolution. Will set after restart.";

            resolutionsLabel = new Label(quitmanager);
            resolutionsLabel.Text = "Resolution";
            resolutionsLabel.Top = 15;
            resolutionsLabel.Left = 215;
            resolutionsLabel.Width = 150;
            resolutions.Width = 150;

            resolutions.Init();

            //fullscreen setting
            fullscreen = new CheckBox(quitmanager);
            fullscreen.Text = "Fullscreen";
            fullscreen.Width = 150;
            fullscreen.Top = 55;
            fullscreen.Left = 215;
            fullscreen.Init();
            //bloom setting
            bloom = new CheckBox(quitmanager);
            bloom.Text = "Bloom";
            bloom.Width = 150;
            bloom.Top = 75;
            bloom.Left = 215;
            bloom.Init();
            //background setting
            background = new CheckBox(quitmanager);
            background.Text = "Parallax Background";
            background.Width = 150;
            background.Top = 95;
            background.Left = 215;
            background.Init();

            ///////////////////////
            //SFX Setting
            Label SFXLabel = new Label(quitmanager);
            SFXLabel.Text = "SFX Volume";
            SFXLabel.Width = 150;
            SFXLabel.Top = 15;
            SFXLabel.Left = 15;

            // Range mode bounded to 0 and 1; the shown text is parsed back to a float in
            // applyChanges_MousePress.
            SFXVolume = new SpinBox(quitmanager, SpinBoxMode.Range);
            SFXVolume.Maximum = 1.0f;
            SFXVolume.Minimum = 0.0f;
            SFXVolume.Top = 35;
            SFXVolume.Left = 15;
            SFXVolume.Init();
            SFXVolume.Width = 150;
            //music setting
            Label musicLabel = new Label(quitmanager);
            musicLabel.Text = "Music Volume";
            musicLabel.Width = 150;
            musicLabel.Top = 75;
            musicLabel.Left = 15;

            musicVolume = new SpinBox(quitmanager, SpinBoxMode.Range);
            musicVolume.Maximum = 1.0f;
            musicVolume.Minimum = 0.0f;
            musicVolume.Top = 90;
            musicVolume.Left = 15;
            musicVolume.Init();
            musicVolume.Width = 150;
            //voice setting
            Label voiceLabel = new Label(quitmanager);
            voiceLabel.Text = "Voice Volume";
            voiceLabel.Width = 150;
            voiceLabel.Top = 130;
            voiceLabel.Left = 15;

            voiceVolume = new SpinBox(quitmanager, SpinBoxMode.Range);
            voiceVolume.Maximum = 1.0f;
            voiceVolume.Minimum = 0.0f;
            voiceVolume.Top = 145;
            voiceVolume.Left = 15;
            voiceVolume.Init();
            voiceVolume.Width = 150;

            //apply button
            applyChanges = new Button(quitmanager);
            applyChanges.Text = "APPLY";
            applyChanges.Width = 100;
            applyChanges.Height = 50;
            applyChanges.Top = 205;
            applyChanges.Left = 150;

            //default button
            defaults = new Button(quitmanager);
            defaults.Text = "DEFAULT";
            defaults.Width = 100;
            defaults.Top = 205;
            defaults.Left = 15;
            defaults.Height = 50;

            // Both handlers read or replace toSave and the form controls, so they depend on this
            // method having created those controls.
            applyChanges.MousePress += applyChanges_MousePress;
            defaults.MousePress += defaults_MousePress;
            toSave = Game.config; //sets toSave to Game.config since this is currently the player's configuration
            // Copies toSave's toggles and volumes into the controls before they are added to the
            // window.
            applySettingsToOptionsWindow();

            optionsWindow.Add(resolutions);
            optionsWindow.Add(resolutionsLabel);
            optionsWindow.Add(fullscreen);
            optionsWindow.Add(bloom);
            optionsWindow.Add(background);
            optionsWindow.Add(musicLabel);
            optionsWindow.Add(musicVolume);
            optionsWindow.Add(SFXLabel);
            optionsWindow.Add(SFXVolume);
            optionsWindow.Add(voiceLabel);
            optionsWindow.Add(voiceVolume);
            optionsWindow.Add(applyChanges);
            optionsWindow.Add(defaults);
            optionsWindow.Init();
            quitmanager.Add(optionsWindow);
            // optionsWindow_Closed undoes the pause and the input lock set at the top of this
            // method.
            optionsWindow.Closed += optionsWindow_Closed;

        }

        /// <summary>
        /// Runs when the user closes the options window; clearing disabled lets update handle game
        /// input again from the next frame.
        /// </summary>
        private void optionsWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            Game.paused = false;
            disabled = false; //resumes mouse and keyboard input after the window is closed
        }


        /// <summary>
        /// Builds a new Configuration from the form, saves it to ./Config/currentconfig.xml and
        /// makes it the live Game.config. The volumes are read with Double.Parse, so spin box text
        /// that is not a number throws here. If screen size, fullscreen, bloom or background differ
        /// from the live configuration, a reminder dialog says a restart is needed.
        /// </summary>
        private void applyChanges_MousePress(object sender, MouseEventArgs e)
        {
            //update configuration from options window
            toSave = new Configuration();
            toSave.fullscreen = fullscreen.Checked;
            toSave.bloomOn = bloom.Checked;
            toSave.scrollingBackgroundOn = background.Checked;
            //parse volume levels:
            toSave.MusicVolume = (float)Double.Parse(musicVolume.Text);
            toSave.SFXVolume = (float)Double.Parse(SFXVolume.Text);
            toSave.VoiceVolume = (float)Double.Parse(voiceVolume.Text);
            //get xy resolution
            Regex r = new Regex(" x ");
            // Splitting "1280 x 720" on " x " yields "1280" and "720", which become the screen
            // size (1280, 720).
            String[] xy = r.Split(resolutions.Text);
            // An untouched combo box holds no "W x H" text, so the split leaves one part and
            // the current size is kept.
            if (xy.Length > 1) //If you left the keyboard or mouse alone, then it won't have a resolution.
                toSave.screenSize = new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
            else
                toSave.screenSize = Game.config.screenSize;
            //Save to file
            Game.fileSystem.SaveConfiguration(toSave, "./Config/currentconfig.xml");
            //Show a dialog if settings have been changed that will not be changed.
            if (Game.config.screenSize != toSave.screenSize || Game.config.fullscreen != toSave.fullscreen || Game.config.bloomOn != toSave.bloomOn
                || Game.config.scrollingBackgroundOn != toSave.scrollingBackgroundOn)
            {

                Dialog d = new Dialog(quitmanager);
                d.Description.Text = "Changes will not be made until game restarts.";
                d.Height = 100;
                d.CaptionVisible = false;
                d.Text = "Resolution";
                d.Caption.Text = "Resolution Reminder";
                d.BorderVisible = true;
                d.CloseButtonVisible = true;
                d.Init();
                quitmanager.Add(d);

                toSave.screenSize = Game.config.screenSize;//Prevents from saving over the screenSize in case of change.

            }
            toSave.Init();

            Game.config = toSave; //Prevents the game from crashing/turning bloom off if the file is corrupted.
        }

        /// <summary>
        /// Reads the default settings file into toSave and refreshes the form, leaving Game.config
        /// and the saved current file as they are.
        /// </summary>
        private void defaults_MousePress(object sender, MouseEventArgs e)
        {
            toSave = Game.fileSystem.loadConfiguration("./Config/defaultConfig.xml");
            // The form shows the loaded defaults, and APPLY then saves and applies them.
            applySettingsToOptionsWindow();
        }

        /// <summary>
        /// Copies toSave into the form: booleans into the check boxes and volumes into spin box
        /// text by string concatenation, which applyChanges_MousePress later parses back. The
        /// resolution box is not touched. The controls must already exist, so popupOptions has to
        /// run before this is called.
        /// </summary>
        public void applySettingsToOptionsWindow()
        {
            fullscreen.Checked = toSave.fullscreen;
            bloom.Checked = toSave.bloomOn;
            background.Checked = toSave.scrollingBackgroundOn;
            musicVolume.Text = "" + toSave.MusicVolume;
            SFXVolume.Text = "" + toSave.SFXVolume;
            voiceVolume.Text = "" + toSave.VoiceVolume;
        }

        #region Waypoint Mechanism

        /// <summary>
        /// Physics sensor on the sensor team with no owning entity; makeSensor moves and sizes it
        /// at the press point, and its contacts supply the candidate targets and the entities to
        /// highlight.
        /// </summary>
        private PhysBody sensor = new PhysBody(null, new Vector2(), Info.DEFAULT_WAYPOINT_SIZE, 0, true, false, Info.SENSOR_TEAM, Info.getMaskBits(Info.SENSOR_TEAM));
        /// <summary>
        /// Set on a fresh left press and cleared on the first held frame after it, so the
        /// nearest-target search runs once per drag.
        /// </summary>
        private Boolean findTarget;
        /// <summary>
        /// Entities tinted by the current left drag; clearCollisions restores them to white.
        /// </summary>
        private List<Ent> oldCollisions = new List<Ent>();
        private List<Waypoint> oldWaypoints = new List<Waypoint>(); // keep track of old waypoints to remove
        /// <summary>
        /// Entity the next waypoint attaches to: an existing entity chosen by the search, or null,
        /// in which case createWaypoint spawns a new sensor entity at the press point.
        /// </summary>
        private Ent target = null;
        /// <summary>
        /// World point where the current drag started; it is the preview centre and, once a target
        /// is found, follows that target's last position.
        /// </summary>
        private Vector2 oldWorldPos;

        /// <summary>
        /// Attaches bees to the result of a left drag. With no target it spawns a new entity,
        /// queued in Game.entsForAddition, with a sensor body of the current radius on the bee team
        /// and a Waypoint built with 1 and beeCounter. A target without a waypoint gets one built
        /// with 2 and beeCounter, and a target that already has one has its requested count raised
        /// by beeCounter. Each path registers the waypoint with Game.debugBeeHiveWaypoint.
        /// </summary>
        public void createWaypoint()
        {
            if (target == null)
            {
                target = new Ent();
                Game.entsForAddition.Add(target);
                PhysBody b = new PhysBody(target, oldWorldPos, radius, 0,
                                         true, false, Info.SENSOR_TEAM, Info.getMaskBits(Info.SENSOR_TEAM));
                target.addSystem(b);
                target.addSystem(new Team(target, Info.BEE_TEAM));
                Waypoint w = new Waypoint(target, 1, beeCounter);
                target.addSystem(w);
                Game.debugBeeHiveWaypoint.addWayPoint(w);
            }
            else
            {
                if (!target.hasSys(Info.WAYPOINT))
                {
                    Waypoint w = new Waypoint(target, 2, beeCounter);
                    target.addSystem(w);
                    Game.debugBeeHiveWaypoint.addWayPoint(w);
                }
                else
                {
                    Waypoint w = (Waypoint)target.getSystem(Info.WAYPOINT);
                    Console.WriteLine("way=" + w.getBeesNeeded() + " add=" + beeCounter);
                    // Example: a waypoint already requesting 4 bees, with beeCounter at 9, ends up
                    // requesting 13.
                    w.setBeesRequested(w.getBeesRequested() + beeCounter);
                    Game.debugBeeHiveWaypoint.addWayPoint(w);
                }
            }

        }

        #endregion //Waypoint Mechanism

        /// <summary>
        /// Draws the waypoint preview for a single-button drag outside the map editor, or the ent
        /// placer label, then ends the sprite batch, draws the GUI manager and begins the batch
        /// again. The batch must be open on entry, and it is begun again with no arguments, so
        /// default settings apply afterwards.
        /// </summary>
        public void render(GameTime delta)
        {
            // draw preview waypoints here
            {
                // The exclusive or leaves out the two-button case, in which no preview is drawn.
                if ((leftMousePressed ^ rightMousePressed) && !Game.mapEditor.active)
                {
                    // Converts the world centre to screen space and then applies the camera
                    // transform, the reverse of the mapping update applies to the mouse.
                    Vector2 screenPos = Vector2.Transform(Info.WorldToScreen(oldWorldPos), Game.transform);
                    Color c;
                    if (leftMousePressed)
                        c = Info.WAYPOINT_COLOR;
                    else
                        c = Info.REMOVE_WAYPOINT_COLOR;
                    // Sizes the texture so its width matches the radius diameter on screen. With
                    // zoom 1, radius 2, SCREENCONSTANT 30 and a 200-pixel-wide texture the scale
                    // is 2 * 30 * 2 / 200 = 0.6, so the circle spans 120 pixels.
                    float scale = Game.cameraController.currentZoom * radius * Info.SCREENCONSTANT * 2 / Waypoint.WAYPOINT_TEX.Width;
                    Game.spriteBatch.Draw(Waypoint.WAYPOINT_TEX, screenPos, null, c, 0, Waypoint.TEX_ORIGIN, scale, SpriteEffects.None, .5f);
                    if (leftMousePressed)
                    {
                        // The bee count is drawn only for left drags; its offset is multiplied by
                        // the same scale, so it stays in place relative to the circle at any zoom.
                        String txt = "" + beeCounter;
                        Game.spriteBatch.DrawString(Game.kootL, txt, screenPos + new Vector2(-txt.Length * 78 * scale, -180 * scale), Color.Black, 0f, new Vector2(), scale, SpriteEffects.None, 0.2f);
                    }
                }
                else if (Game.mapEditor.entPlacerActive)
                {
                    Game.spriteBatch.DrawString(Game.koot, "Place Ent " + Game.mapEditor.entToPlace, new Vector2(Mouse.GetState().X + 100, Mouse.GetState().Y), Color.Black, 0f, new Vector2(), .5f, SpriteEffects.None, 0.6f);

                }
            }
            Game.spriteBatch.End();
            quitmanager.Draw(delta);
            Game.spriteBatch.Begin();
        }

        /// <summary>
        /// Tests whether the mouse, mapped through the inverse camera transform, lies in a box
        /// centred on the sprite whose size is the texture size times threshold. Example: a 100 by
        /// 60 texture with threshold 0.5 gives a 50 by 30 box reaching 25 and 15 pixels from the
        /// centre.
        /// </summary>
        public bool mouseOver(Sprite s, float threshold)
        {
            MouseState ms = Mouse.GetState();
            Vector2 mousePos = new Vector2(ms.X, ms.Y);
            mousePos = Vector2.Transform(mousePos, Matrix.Invert(Game.transform));
            // World positions are multiplied by 30 to get pixels; the box is centred on the sprite.
            Rectangle spriteBounds = new Rectangle((int)(s.pos.X * Info.SCREENCONSTANT) - (int)(s.getTexture().Width / 2 * threshold), (int)(s.pos.Y * Info.SCREENCONSTANT) - (int)(s.getTexture().Height / 2 * threshold), (int)(s.getTexture().Width * threshold), (int)(s.getTexture().Height * threshold));

            if (spriteBounds.Contains((int)mousePos.X, (int)mousePos.Y))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false in every case, so the keyboard, zoom and panning block in update runs on
        /// each active frame.
        /// </summary>
        public Boolean guiInFocus()
        {
            return false;
        }

        /// <summary>
        /// Edge scrolling: within 100 pixels of a screen edge, the camera velocity gets a push
        /// toward that edge of 100 divided by the distance to the edge, capped at 5. Example: 40
        /// pixels from the right edge adds 2.5 to X, and 20 pixels or closer adds the full 5.
        /// Math.Max with 1 keeps the divisor at least 1 when the cursor is on or past an edge.
        /// </summary>
        public void checkPanning()
        {
            MouseState mouseState = Mouse.GetState();

            Vector2 pos = new Vector2(mouseState.X, mouseState.Y);

            // check panning
            if (Info.SCREENX - pos.X < 100)
            {
                Game.cameraController.velocity.X += Math.Min(5, Math.Abs(100.0f / Math.Max((Info.SCREENX - pos.X), 1)));
            }

            if (pos.X < 100)
            {
                Game.cameraController.velocity.X -= Math.Min(5, Math.Abs(100.0f / Math.Max((pos.X), 1)));
            }

            if (Info.SCREENY - pos.Y < 100)
            {
                Game.cameraController.velocity.Y += Math.Min(5, Math.Abs(100.0f / Math.Max((Info.SCREENY - pos.Y), 1)));
            }

            if (pos.Y < 100)
            {
                Game.cameraController.velocity.Y -= Math.Min(5, Math.Abs(100.0f / Math.Max((pos.Y), 1)));
            }
        }

        /*
         * Main update method for the Input system. Updates creation of waypoints, panning the camera, and whether the menus need to be brought up.
         */
        public void update(GameTime delta)
        {
            // While the options window is open, every input path but the GUI is skipped, including
            // panning, key toggles and the edge latch flags, so a button held across close is seen
            // as a fresh press afterwards.
            if (disabled) { quitmanager.Update(delta); return; }
            // Skips everything, the GUI included, while the game window is not active.
            if (!Program.game.IsActive) return;
            //Mouse input
            checkPanning();

            MouseState mouseState = Mouse.GetState();
            KeyboardState keyboardState = Keyboard.GetState();

            //Coordinates translations
            Vector2 mousePos = new Vector2(mouseState.X, mouseState.Y); //current coordinates of the mouse on the screen
            mousePos = Vector2.Transform(mousePos, Matrix.Invert(Game.transform)); //translation borrowed from Game.cs, as the Camera transform affects literal translations

            // From here the drag logic works in world units; worldPos is the cursor's world
            // position for this frame.
            Vector2 worldPos = Info.ScreenToWorld(mousePos);

            //Changing waypoint radius
            if (leftMousePressed && rightMousePressed)
            {
                if (mouseState.LeftButton == ButtonState.Released || mouseState.RightButton == ButtonState.Released) //releasing any button means commit pending waypoint creation
                {
                    leftMousePressed = rightMousePressed = false;
                }
                //since the down state of a button gives the same effect as the released state, no attempt must be made to detect the shifting of the button from
                //down to released
            }
            else if (mouseState.LeftButton == ButtonState.Pressed && mouseState.RightButton == ButtonState.Pressed)
            {
                // Entering two-button mode takes the sensor out of the physics world and clears
                // highlights before the flags are set, because clearCollisions reads
                // leftMousePressed to choose which list to restore.
                Game.physics.remove(sensor);
                clearCollisions();
                leftMousePressed = rightMousePressed = true;
            }
            else
            {
                // Add waypoint on the mouse state changing (so we don't press repeatedly)
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    // In the ent placer the press is only latched; the entity is placed on
                    // release.
                    if (Game.mapEditor.entPlacerActive)
                    {
                        if (!leftMousePressed)
                        {
                            leftMousePressed = true;
                        }
                    }
                    else
                    {
                        if (!leftMousePressed)
                        {
                            leftMousePressed = true;
                            // A fresh press in play mode records the start point, resets the
                            // radius, moves the sensor there and requests a target search on the
                            // next held frame.
                            oldWorldPos = worldPos;
                            //Find target:
                            if (!Game.mapEditor.active)
                            {
                                radius = Info.DEFAULT_WAYPOINT_SIZE;
                                findTarget = true;
                                sensor.makeSensor(oldWorldPos, radius);
                            }
                        }
                        else
                        {
                            // if player is not in map edit mode, change entity target size
                            if (!Game.mapEditor.active)
                            {

                                // exponential increase in strength as player increases vertical size of rectangle
                                beeCounter = (int)Math.Pow(Math.Max(1, Math.Abs(oldWorldPos.Y - worldPos.Y) * Info.BEE_COUNTER_RATE), 2);

                                // highlight waypoints in the radius
                                foreach (Waypoint w in Waypoint.getWayPointsInRadius(oldWorldPos, radius, 0.8f))
                                {
                                    w.setAlpha(1);
                                }

                                // One-time search: among sensor contacts whose user data is a
                                // selectable non-bee entity whose bounding rectangle contains the
                                // sensor's position, the one whose body is closest by squared
                                // distance becomes the target.
                                if (findTarget)
                                {
                                    findTarget = false;
                                    target = null;
                                    float dist = float.PositiveInfinity;
                                    clearCollisions();
                                    List<Body> collisions = Game.physics.collisionsOf(sensor);
                                    foreach (Body b in collisions)
                                    {

                                        if (b.GetUserData() != null)
                                        {
                                            Ent s = (Ent)b.GetUserData();
                                            if (s.isSelectable && s.getTeam() != Info.BEE_TEAM)
                                            {
                                                FRect aabb = s.getBoundingRect();
                                                if (aabb.Contains(Info.toVector2(sensor.getBody().GetPosition())))
                                                {
                                                    float newD = Vec2.DistanceSquared(sensor.getBody().GetPosition(), b.GetPosition());
                                                    if (newD < dist)
                                                    {
                                                        dist = newD;
                                                        target = s;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Finalize target
                                    if (target != null)
                                    {
                                        if (target.hasSys(Info.ANIMATION_SYSTEM))
                                            ((AnimationSystem)target.getSystem(Info.ANIMATION_SYSTEM)).setTint(Info.TARGET_COLOR);
                                        else
                                            ((Sprite)target.getSystem(Info.SPRITE)).setTint(Info.TARGET_COLOR);
                                        oldCollisions.Add(target);
                                        // The preview radius becomes the target shape's sweep
                                        // radius and the sensor is removed, so later frames of
                                        // this drag take the branch that follows the target.
                                        radius = target.getBody().getBody().GetShapeList().GetSweepRadius();
                                        Game.getPhysics().remove(sensor);
                                    }
                                }

                                // Without a target the drag sets the radius. Every non-bee entity
                                // touching the sensor, selectable or not, is highlighted again
                                // each frame, then the radius becomes the horizontal drag
                                // distance, at least the default, and the sensor is resized to it.
                                // Example: dragging 3 units sideways gives a radius of 3.
                                if (target == null)
                                {
                                    // judge radius
                                    clearCollisions();
                                    List<Body> collisions = Game.physics.collisionsOf(sensor);
                                    foreach (Body b in collisions)
                                    {

                                        if (b.GetUserData() != null)
                                        {
                                            Ent s = (Ent)b.GetUserData();
                                            if (s.getTeam() != Info.BEE_TEAM)
                                            {
                                                if (s.hasSys(Info.ANIMATION_SYSTEM))
                                                    ((AnimationSystem)s.getSystem(Info.ANIMATION_SYSTEM)).setTint(Info.TARGET_COLOR);
                                                else
                                                    ((Sprite)s.getSystem(Info.SPRITE)).setTint(Info.TARGET_COLOR);
                                                oldCollisions.Add(s);
                                            }
                                        }
                                    }
                                    radius = Math.Max(Info.DEFAULT_WAYPOINT_SIZE, Math.Abs(oldWorldPos.X - worldPos.X));
                                    sensor.makeSensor(oldWorldPos, radius);
                                }
                                else
                                {
                                    // With a target, the preview follows the target's last body
                                    // position on each frame.
                                    oldWorldPos = target.getBody().lastPosition;
                                }
                            }
                        }

                    }
                }
                else if (mouseState.RightButton == ButtonState.Pressed)
                {
                    if (!rightMousePressed)
                    {
                        rightMousePressed = true;
                        oldWorldPos = worldPos;
                    }
                    radius = Math.Max(Info.DEFAULT_WAYPOINT_SIZE, Vector2.Distance(oldWorldPos, worldPos));
                    // With the left latch clear, this restores the previous frame's marked
                    // waypoints, so waypoints that leave the circle lose the mark.
                    clearCollisions();
                    //remove any chosen waypoints
                    oldWaypoints = Waypoint.getWayPointsInRadius(oldWorldPos, radius, 0.8f);
                    foreach (Waypoint w in oldWaypoints)
                    {
                        w.setTint(Info.REMOVE_WAYPOINT_COLOR);
                        w.setAlpha(1);
                    }

                }
                else
                {
                    // Release
                    if (leftMousePressed)
                    {
                        // On release of a left drag, the ent placer places its entity at the
                        // release point and switches off, the plain map editor does nothing, and
                        // play mode commits the waypoint.
                        if (Game.mapEditor.entPlacerActive || Game.mapEditor.active)
                        {
                            if (Game.mapEditor.entPlacerActive)
                            {
                                Game.mapEditor.entPlacerActive = false;
                                Game.mapEditor.placeEnt(Game.mapEditor.entToPlace, worldPos);
                            }
                        }
                        else
                        {
                            // Runs while leftMousePressed is still true, so it restores the entity
                            // tints and not the waypoint list.
                            clearCollisions();
                            createWaypoint();
                        }
                        leftMousePressed = false;
                    }
                    else if (rightMousePressed)
                    {
                        // Releasing a right drag in play makes each marked waypoint release its
                        // bees; in the map editor it removes entities within 2 world units of the
                        // release point instead.
                        if (!Game.mapEditor.active)
                        {
                            foreach (Waypoint w in oldWaypoints)
                            {
                                w.releaseBees();
                            }

                            oldCollisions.Clear();
                            rightMousePressed = false;
                        }
                        else
                        {
                            removeEntsInRadius(worldPos, 2);
                            rightMousePressed = false;
                        }
                    }
                    else
                    {
                        // hover highlight
                        foreach (Waypoint w in Waypoint.getWayPointsInRadius(worldPos, Info.DEFAULT_WAYPOINT_SIZE / Game.cameraController.currentZoom, 0.8f))
                        {
                            w.setAlpha(1);
                        }
                    }
                }
            }

            if (!guiInFocus())
            {
                //Toggle map editor:
                if (keyboardState.IsKeyDown(Keys.P))
                {
                    PPressed = true;
                }
                else if (PPressed)
                {
                    Game.mapEditor.toggleMapEditor();
                    PPressed = false;
                }

                // Holding Escape sets Game.paused on each frame and, further down, shows the quit
                // dialog; the latch is cleared once the key is up.
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    escapePressed = true;
                    Game.paused = true;
                }
                else if (escapePressed)
                {
                    escapePressed = false;
                }

                // Zooming functions
                float wheel = mouseState.ScrollWheelValue;
                Game.cameraController.setZoomVelocity(lastWheel - wheel);
                lastWheel = wheel;

                if (keyboardState.IsKeyDown(Keys.PageUp))
                {
                    Game.cameraController.setZoomVelocity(-100);
                }

                if (keyboardState.IsKeyDown(Keys.PageDown))
                {
                    Game.cameraController.setZoomVelocity(100);
                }

                // zoom max/min
                if (keyboardState.IsKeyDown(Keys.End))
                {
                    Game.cameraController.currentZoom = Game.cameraController.minZoom;
                }

                if (keyboardState.IsKeyDown(Keys.Home))
                {
                    Game.cameraController.currentZoom = Game.cameraController.maxZoom;
                }

                // Panning
                if (keyboardState.IsKeyDown(Keys.W) || keyboardState.IsKeyDown(Keys.Up))
                {
                    Game.cameraController.velocity += new Vector2(0, -10);
                }

                if (keyboardState.IsKeyDown(Keys.A) || keyboardState.IsKeyDown(Keys.Left))
                {
                    Game.cameraController.velocity += new Vector2(-10, 0);
                }

                if (keyboardState.IsKeyDown(Keys.S) || keyboardState.IsKeyDown(Keys.Down))
                {
                    Game.cameraController.velocity += new Vector2(0, 10);
                }

                if (keyboardState.IsKeyDown(Keys.D) || keyboardState.IsKeyDown(Keys.Right))
                {
                    Game.cameraController.velocity += new Vector2(10, 0);
                }

                //Show quit menu
                if (keyboardState.IsKeyDown(Keys.Escape))
                {
                    quitDialog.Visible = true;
                }

                // Damping keeps 80 percent of the velocity each frame; a steady push of 10 per
                // frame settles at 40, since 0.8 * (40 + 10) = 40.
                Game.cameraController.velocity *= 0.8f;
            }

            // The GUI manager is updated on every active frame, after all game input has been
            // handled.
            quitmanager.Update(delta);
        }

        /// <summary>
        /// Removes each entity that has a physics body and whose last position is strictly closer
        /// than radius to pos. The radius parameter hides the field of the same name, so the
        /// waypoint radius is left unchanged.
        /// </summary>
        public void removeEntsInRadius(Vector2 pos, float radius)
        {
            foreach (int key in Game.Ents.Keys)
            {
                Ent e = Game.Ents[key];
                if (e.hasSys(Info.PHYSBODY) && Vector2.Distance(pos, e.getBody().lastPosition) < radius)
                {
                    Game.removeEnt(e);
                }
            }
        }
    }
}
