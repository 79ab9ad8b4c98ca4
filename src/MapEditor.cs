/*
 * Provides an in-game map editor as a hidden Neoforce sidebar, with fields for world size, view
 * size, entity placement, and map save and load. toggleMapEditor pauses the game, shows the
 * sidebar, stores the current view bounds and minimum zoom, and replaces them with a wide view and
 * a near-zero zoom limit; closing restores both. While any text box has focus, update switches off
 * game input so typing does not drive the game. The Place Ent button only records a file name and
 * raises entPlacerActive; the entity is actually placed when placeEnt is called with a position.
 */
using System;
using System.Linq;
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework;

namespace BeeStruction
{
    public class MapEditor
    {
        Manager guiManager = null;
        Map currentMap = null;
        IO fileSystem = null;
        /// <summary>
        /// True while the editor is open; toggleMapEditor flips it together with the pause state
        /// and the sidebar's visibility.
        /// </summary>
        public bool active = false;

        Sidebar mainmenu = null;

        TextBox saveBox = null;
        TextBox loadBox = null;

        Label saveBoxLabel = null;
        Label loadBoxLabel = null;

        Button saveButton = null;
        Button loadButton = null;
        Label viewSizeX = null;
        Label viewSizeY = null;
        TextBox viewSizeXbox = null;
        TextBox viewSizeYbox = null;

        Label worldSizeX = null;
        Label worldSizeY = null;
        TextBox worldSizeXbox = null;
        TextBox worldSizeYbox = null;

        /// <summary>
        /// Bounds and zoom limit saved on opening or loading, restored when the editor closes, and
        /// written into saved maps.
        /// </summary>
        Vector2 oldBoundaryTopLeft;
        Vector2 oldBoundaryBottomRight;
        float oldminZoom;

        Label entPlaceLabel = null;
        TextBox entPlaceBox = null;
        Button putEnt = null;
        /// <summary>
        /// Set by the Place Ent button; entToPlace holds the text box contents at that moment.
        /// </summary>
        public bool entPlacerActive = false;
        public string entToPlace = "";
        
        public MapEditor(Manager manager, IO fileSys)
        {
            guiManager = manager;
            fileSystem = fileSys;

            mainmenu = new Sidebar(manager);
            mainmenu.Visible = false;
            mainmenu.Left = 0;
            mainmenu.Top = 0;
            mainmenu.Width = 350;
            mainmenu.Height = Info.SCREENY;
            mainmenu.Init();
            mainmenu.Text = "Map Editor";
            mainmenu.Passive = false;
            mainmenu.Focused = true;

            worldSizeX = new Label(manager);
            worldSizeX.Text = "World Size (X): ";
            worldSizeX.Left = 25;
            worldSizeX.Top = 50;
            worldSizeX.Width = 150;

            worldSizeY = new Label(manager);
            worldSizeY.Text = "World Size (Y): ";
            worldSizeY.Left = 25;
            worldSizeY.Top = 90;
            worldSizeY.Width = 150;

            worldSizeXbox = new TextBox(manager);
            worldSizeXbox.Top = 65;
            worldSizeXbox.Left = 25;
            worldSizeXbox.Width = 150;
            // The size boxes start at 50000, and saving parses them as numbers.
            worldSizeXbox.Text = "50000";

            worldSizeYbox = new TextBox(manager);
            worldSizeYbox.Top = 105;
            worldSizeYbox.Left = 25;
            worldSizeYbox.Width = 150;
            worldSizeYbox.Text = "50000";

            viewSizeX = new Label(manager);
            viewSizeX.Text = "view Size (X): ";
            viewSizeX.Left = 25;
            viewSizeX.Top = 275;
            viewSizeX.Width = 150;

            viewSizeY = new Label(manager);
            viewSizeY.Text = "view Size (Y): ";
            viewSizeY.Left = 25;
            viewSizeY.Top = 325;
            viewSizeY.Width = 150;

            viewSizeXbox = new TextBox(manager);
            viewSizeXbox.Top = 300;
            viewSizeXbox.Left = 25;
            viewSizeXbox.Width = 150;
            viewSizeXbox.Text = "50000";

            viewSizeYbox = new TextBox(manager);
            viewSizeYbox.Top = 350;
            viewSizeYbox.Left = 25;
            viewSizeYbox.Width = 150;
            viewSizeYbox.Text = "50000";

            mainmenu.Add(worldSizeX);
            mainmenu.Add(worldSizeY);
            mainmenu.Add(worldSizeXbox);
            mainmenu.Add(worldSizeYbox);
            mainmenu.Add(viewSizeX);
            mainmenu.Add(viewSizeY);
            mainmenu.Add(viewSizeXbox);
            mainmenu.Add(viewSizeYbox);

            saveBox = new TextBox(manager);
            saveBox.Left = 25;
            saveBox.Top = 580;
            // The save and load boxes default to the same file name, so saving and then loading
            // reopens the same map.
            saveBox.Text = "debugmap.xml";
            saveBox.Width = 230;
            saveBox.Visible = true;
            saveBox.Passive = false;
            saveBox.ReadOnly = false;

            saveBoxLabel = new Label(manager);
            saveBoxLabel.Text = "Save: ";
            saveBoxLabel.Left = 25;
            saveBoxLabel.Top = 565;
            saveBoxLabel.Visible = true;

            saveButton = new Button(guiManager);
            saveButton.Text = "SAVE";
            saveButton.ToolTip = new ToolTip(manager);
            saveButton.ToolTip.Text = "Saves the state of the current game as a map file relative to content folder.";
            saveButton.Left = 260;
            saveButton.Top = 580;

            loadBox = new TextBox(manager);
            loadBox.Left = 25;
            loadBox.Top = 620;
            loadBox.Text = "debugmap.xml";
            loadBox.Width = 230;
            loadBox.Visible = true;
            loadBox.Passive = false;
            loadBox.ReadOnly = false;

            loadBoxLabel = new Label(manager);
            loadBoxLabel.Text = "Load: ";
            loadBoxLabel.Left = 25;
            loadBoxLabel.Top = 605;
            loadBoxLabel.Visible = true;

            loadButton = new Button(guiManager);
            loadButton.Text = "LOAD";
            loadButton.ToolTip = new ToolTip(manager);
            loadButton.ToolTip.Text = "Loads the map file relative to content folder and makes it the current game.";
            loadButton.Left = 260;
            loadButton.Top = 620;

            entPlaceBox = new TextBox(manager);
            entPlaceBox.Left = 25;
            entPlaceBox.Top = 200;
            // Entity names are file names relative to the Content folder and are passed on to
            // IO.loadEnt.
            entPlaceBox.Text = "cow.xml";
            entPlaceBox.Width = 230;
            entPlaceBox.Visible = true;
            entPlaceBox.Passive = false;
            entPlaceBox.ReadOnly = false;

            entPlaceLabel = new Label(manager);
            entPlaceLabel.Text = "Load Ent...";
            entPlaceLabel.Left = 25;
            entPlaceLabel.Top = 180;

            putEnt = new Button(guiManager);
            putEnt.Text = "Place Ent";
            putEnt.Top = 200;
            putEnt.Left = 260;
            putEnt.Visible = true;
            putEnt.ToolTip = new ToolTip(manager);
            putEnt.ToolTip.Text = "Loads the Ent file from the Content folder and allows you to put it in the world.";

            mainmenu.Enabled = true;
            mainmenu.Add(loadBox);
            mainmenu.Add(loadBoxLabel);
            mainmenu.Add(saveBoxLabel);
            mainmenu.Add(saveBox);
            mainmenu.Add(saveButton);
            mainmenu.Add(loadButton);
            mainmenu.Add(entPlaceBox);
            mainmenu.Add(entPlaceLabel);
            mainmenu.Add(putEnt);

            manager.Add(mainmenu);

            saveButton.Click += new TomShane.Neoforce.Controls.EventHandler(saveButton_Click);
            loadButton.Click += new TomShane.Neoforce.Controls.EventHandler(loadButton_Click);
            putEnt.Click += new TomShane.Neoforce.Controls.EventHandler(putEnt_Click);
        }

        private void putEnt_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            entPlacerActive = true;
            entToPlace = entPlaceBox.Text;
        }
        public void placeEnt(string fileName, Vector2 pos)
        {
            // IO.loadEnt drops the last four characters to form the asset name, so fileName must
            // end in a four-character extension such as ".xml".
            Ent newEnt = fileSystem.loadEnt(fileName, pos);
            if (newEnt != null)
            {
                // The body is initialized at the requested position before the entity is added to
                // the game.
                newEnt.getBody().init(pos, new Vector2(0,0));
                newEnt.fileName = fileName;
                Game.addEnt(newEnt);
            }
        }
        void loadButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            // The map file name comes from the load box; loadMap drops its last four characters to
            // get the asset name.
            currentMap = fileSystem.loadMap(loadBox.Text);
            // Load runs before the map becomes Game.currentMap. widenView reads and overwrites the
            // bounds of the current map, so this order decides which bounds get stored.
            currentMap.Load();
            Game.currentMap = currentMap;
            // The loaded map's own view bounds are the ones restored on close and saved.
            widenView();
            // A new waypoint spanning 0 to int.MaxValue is attached to the hive's parent on each
            // load. Carryable uses this waypoint's parent as the destination for carrying bees.
            Game.debugBeeHiveWaypoint = new Waypoint(Game.debugBeeHive.parent,0, int.MaxValue);
            Game.debugBeeHiveWaypoint.parent.addSystem(Game.debugBeeHiveWaypoint);
        }

        void saveButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            // double.Parse uses the current culture and throws on text that is not a number, which
            // stops the save before any file is written.
            Vector2 worldSize = new Vector2((float)double.Parse(worldSizeXbox.Text), (float)double.Parse(worldSizeYbox.Text));
            // The view rectangle is centred on the origin: a view size of 500 gives left and top
            // of -500 and a width and height of 1000.
            FRect viewSize = new FRect(
                -(float)double.Parse(viewSizeXbox.Text),
                -(float)double.Parse(viewSizeYbox.Text),
                (float)double.Parse(viewSizeXbox.Text) * 2.0f,
                (float)double.Parse(viewSizeYbox.Text) * 2.0f);
            currentMap = new Map(true, worldSize, viewSize);
            // Saves the view bounds stored when the editor opened or a map was loaded, not the
            // enlarged editing bounds now set on the live map.
            currentMap.viewTopLeft = oldBoundaryTopLeft;
            currentMap.viewBottomRight = oldBoundaryBottomRight;
            fileSystem.SaveMap(currentMap, saveBox.Text);
        }

        public void update()
        {

            // Input is set on every update, so when focus leaves the last text box, game input
            // comes back on the next call.
            if (textBoxFocused())
            {
                Game.input.disabled = true;
            }
            else Game.input.disabled = false;
        }

        public void render()
        {
            // The title is drawn in its own sprite batch, and only while the editor is open.
            if (active)
            {
                Game.spriteBatch.Begin();
                Game.spriteBatch.DrawString(Game.koot, "Map Editor", new Vector2(5, 5), Color.White);
                Game.spriteBatch.End();
            }
        }

        public void toggleMapEditor()
        {
            // Returns early while a text box has focus, so a key typed into a box does not toggle
            // the editor.
            if (textBoxFocused()) return;
            Game.paused = !Game.paused;
            mainmenu.Visible = !mainmenu.Visible;
            this.active = !this.active;
            if (this.active)
            {
                // widenView stores the current bounds before replacing them, and the minimum zoom
                // is stored before it is lowered, so closing can restore both.
                widenView();
                oldminZoom = Game.cameraController.minZoom;
                Game.cameraController.minZoom = 0.01f;
            }
            else
            {
                // Closing restores whatever widenView last stored; after a load, those are the
                // loaded map's bounds.
                Game.currentMap.setViewBoundary(oldBoundaryTopLeft, oldBoundaryBottomRight);
                Game.cameraController.minZoom = oldminZoom;
            }
        }

        bool textBoxFocused()
        {
            // Covers all seven text boxes of the sidebar. A new text box has to be added here for
            // input blocking and the toggle guard to apply to it.
            return entPlaceBox.Focused || saveBox.Focused || loadBox.Focused || worldSizeXbox.Focused || worldSizeYbox.Focused || viewSizeXbox.Focused || viewSizeYbox.Focused;
        }

        void widenView()
        {
            // Each call overwrites the stored bounds with the current map's bounds, then sets a
            // 2000 by 2000 view centred on the origin.
            oldBoundaryBottomRight = Game.currentMap.viewBottomRight;
            oldBoundaryTopLeft = Game.currentMap.viewTopLeft;
            Game.currentMap.setViewBoundary(new Vector2(-1000, -1000), new Vector2(1000, 1000));
        }
    }
}
