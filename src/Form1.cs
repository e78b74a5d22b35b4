/*
 * Runs a falling-block game on a 10-column by 20-row grid, drawn through the engine library loaded
 * in the constructor, which calls the static Init, Process and Render procedures that Form1_Load
 * registers. Each Process tick either polls the title-screen buttons or runs ProcessGame, which
 * spawns the active TObject, moves and rotates it on the grid every fifth tick and slides its
 * pixel position toward its cell every tick. When GoDown finds the piece blocked, a copy joins
 * StaticObj; DoStaticStep there finishes its turn, flattens it and bakes its cells into Field
 * through AddObj, which then clears full rows. Collision tests read the block lists in StaticObj,
 * not Field, so DeleteLine must shift both. Render shows the title image or the background, field
 * cells, pieces, frame overlay, score and rotation hints.
 */
using System;
using System.Windows.Forms;

using DGLE2;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

namespace SuperTetris {
    public partial class Form1 : Form {
        /// <summary>
        /// Pixel position of the field's top-left cell; cell (c, r) is drawn at OFFSET_X + c *
        /// OBJ_SIZE, OFFSET_Y + r * OBJ_SIZE, so column 9, row 19 lands at (632, 674).
        /// </summary>
        public const int OFFSET_X = 362;
        public const int OFFSET_Y = 104;

        /// <summary>
        /// Field size in pixels: 10 columns * 30 = 300 and 20 rows * 30 = 600.
        /// </summary>
        public const int SCREEN_WIDTH = 300;
        public const int SCREEN_HEIGHT = 600;

        /// <summary>
        /// Side of one grid cell in pixels, and the distance coordf must slide for each one-cell
        /// change of coord.
        /// </summary>
        const int OBJ_SIZE = 30;
        const string APP_CAPTION = "2.33D Tetris";
        const string DLL_PATH = "DGLE2.dll";

        /// <summary>
        /// Raised by 100 in DeleteLine for each cleared row and reset to 0 by EndGame.
        /// </summary>
        private static int score = 0;

        /// <summary>
        /// Shared generator for the spawn column in TObject and the shape index in ProcessGame.
        /// </summary>
        private static Random rand = new Random();

        // struct which describes TetrisObject
        private struct TObject
        {
            /// <summary>
            /// For the active piece, alive false makes ProcessGame spawn a new one; for a piece in
            /// StaticObj it means its cells are now in Field, so it is no longer drawn or stepped.
            /// movingX/movingY stay true while coordf slides toward coord; rotX/rotZ stay true
            /// while a quarter-turn is animating.
            /// </summary>
            public bool alive, movingX, movingY, rotZ, rotX;
            /// <summary>
            /// Indexes maptypes, meshes and textures; Field stores it plus one so that 0 can mean
            /// an empty cell.
            /// </summary>
            public int _type;           // form number
            public float rY, rZ;        // rotation Y or Z
            /// <summary>
            /// Each piece gets its own array, so rotations replacing entries and DeleteLine
            /// shifting y values never touch the shared maptypes template.
            /// </summary>
            public TPoint3[] map;       // object map. Array of coordinates of micro-blocks inside
            /// <summary>
            /// Grid column and row of the map's origin; a block's cell is coord plus its map x and
            /// y, while z never selects a cell.
            /// </summary>
            public Point coord;         // coordinates   
            public Point coordf;        // screen coordinates (coordinates * size + offset)
            /// <summary>
            /// Scale passed to DrawMesh; starts at 1 and DoStaticStep shrinks x or z to flatten a
            /// locked piece.
            /// </summary>
            public TPoint3 dim;         // dimensions
            /// <summary>
            /// angle is never reset, so it accumulates over all turns in 3-degree steps and is
            /// drawn about whichever axis rY/rZ currently selects.
            /// </summary>
            public float angle, frame;  // rotation angle of progress 

            /// <summary>
            /// Spawns a piece of shape type just above the field: column 0..5 and row -5, with
            /// coordf already matching that cell so no slide plays at spawn.
            /// </summary>
            public TObject(int type)
            {
                dim = new TPoint3(1, 1, 1);
                rY = rZ = 0;
                _type = type;
                rotX = rotZ = movingY = movingX = false;
                // Copy the template so this piece's changes stay its own.
                map = new TPoint3[maptypes[_type].Count()];
                maptypes[_type].CopyTo(map, 0);
                // Example: column 3 gives coordf (362 + 90, 104 - 150) = (452, -46).
                coord = new Point(rand.Next(6), -5);
                coordf = new Point(OFFSET_X + coord.X * OBJ_SIZE, OFFSET_Y + coord.Y * OBJ_SIZE);
                alive = true;
                frame = angle = 0;
            }

            // draw the object
            public void Draw()
            {
                // A default TObject, such as ActiveObj before the first spawn, has no map and is
                // skipped.
                if (map == null) return;

                // Exactly one of rY and rZ is 1 after any turn, making this the axis DrawMesh
                // rotates about; both are 0 before the first turn, when angle is also 0.
                TPoint3 rotation = new TPoint3(0, rY, rZ);

                // Maps span cells 0..3, so the mesh centre sits two cells right and down from
                // coordf; coordf (452, -46) gives (512, 14).
                TPoint2 centre = new TPoint2(coordf.X + OBJ_SIZE * 2, coordf.Y + OBJ_SIZE * 2);

                pRender2D.DrawMesh(meshes[_type], textures[_type], ref centre, ref dim, ref rotation, angle, false, 90, 0);
            }

            // actions for static objects
            public void DoStaticStep()
            {
                // A turn still animating when the piece locked is finished first, 3 degrees a
                // tick, before any flattening starts.
                if (rotX)
                {
                    angle += 3;
                    if (angle % 90 == 0) rotX = false;
                }
                else if (rotZ)
                {
                    angle += 3;
                    if (angle % 90 == 0) rotZ = false;
                }
                else
                {
                    // Picks the axis to flatten: x shrinks only after a Y-axis turn (rY == 1)
                    // whose angle is an odd multiple of 90; every other case shrinks z.
                    if (rY == 1 || angle % 360 == 0)
                        switch ((int)angle % 180)
                        {
                            // From 1, dim drops by 0.07 per tick to about 0.16 after 12 ticks, so
                            // the 13th call bakes the piece in.
                            case 90:
                                if (dim.x > 0.2) dim.x -= 0.07f;
                                else
                                {
                                    // Cells go into Field before alive is cleared, so Field.Draw
                                    // takes over drawing; the entry stays in StaticObj because
                                    // collisions still read its map.
                                    AddObj(); alive = false;
                                }
                                break;
                            case 0:
                                if (dim.z > 0.2) dim.z -= 0.07f;
                                else
                                {
                                    AddObj(); alive = false;
                                }
                                break;
                        }
                    else if (dim.z > 0.2) dim.z -= 0.07f;
                    else
                    {
                        AddObj(); alive = false;
                    }
                }
            }
            // actions for active object
            public void DoStep()
            {
                // smooth movement along X-axis
                if (coordf.X - OFFSET_X > coord.X * OBJ_SIZE) coordf.X -= 10;
                else if (coordf.X - OFFSET_X < coord.X * OBJ_SIZE) coordf.X += 10;
                else movingX = false;
                // smooth movement along Y-axis
                if (coordf.Y - OFFSET_Y < coord.Y * OBJ_SIZE) coordf.Y += 1;
                else movingY = false;
                // smooth rotation (X)
                if (rotX)
                {
                    // Quarter-turns take 30 ticks: 90 is a multiple of 3, so angle hits the
                    // 90-degree mark exactly and the flag clears.
                    angle += 3;
                    if (angle % 90 == 0) rotX = false;
                }
                // smooth rotation (Z)
                if (rotZ)
                {
                    angle += 3;
                    if (angle % 90 == 0) rotZ = false;
                }
            }

            // move left
            public bool GoLeft()
            {
                // Move first, test, and undo on a hit, so coord only ever holds a legal cell.
                coord.X--;
                if (Collision(0))
                {
                    coord.X++;
                    return false;
                }
                movingX = true;
                return true;
            }
            // move right
            public bool GoRight()
            {
                // Same move-test-undo pattern as GoLeft, against the right wall.
                coord.X++;
                if (Collision(1))
                {
                    coord.X--;
                    return false;
                }
                movingX = true;
                return true;
            }
            // move down
            public bool GoDown()
            {
                // Steps one row down; if that overlaps the floor or a locked block the piece is
                // locked in the previous row instead.
                coord.Y++;
                if (GoStop())
                {
                    coord.Y--;
                    // A piece that locks while its origin is still above row 0 ends the game.
                    if (coord.Y < 0) EndGame();
                    // Snap the pixel position to the cell, dropping any slide still in progress or
                    // fast-fall overshoot.
                    coordf = new Point(OFFSET_X + coord.X * OBJ_SIZE, OFFSET_Y + coord.Y * OBJ_SIZE);
                    // StaticObj gets a copy of this struct taken while alive is still true, so the
                    // stored piece keeps animating; only the active piece is then marked dead,
                    // which triggers the next spawn.
                    StaticObj.Add(this);
                    alive = false;
                    pSndCrash.Play();
                    return false;
                }
                movingY = true;
                return true;
            }
            // rotation around X-axis
            public bool RotateX()
            {
                // Turning about this axis is refused while the last turn used the other axis and
                // the drawn angle is not a full turn, since the mesh can be drawn about only one
                // axis at a time.
                if (rY != 0 && angle % 360 != 0) return false;

                TPoint3 rotated;
                TPoint3[] temp = new TPoint3[map.Count()];
                // Backup for the undo below; this method is called only on ActiveObj, so
                // ActiveObj.map and map are the same array.
                ActiveObj.map.CopyTo(temp, 0);

                for (int i = 0; i < ActiveObj.map.Count(); i++)
                {
                    // https://ru.wikipedia.org/wiki/Матрица_поворота
                    rotated.x = 3 - map[i].y;
                    // Together with the line above, (x, y, z) becomes (3 - y, x, z), a
                    // quarter-turn in the x-y plane that keeps values in 0..3; (2, 0, 2) becomes
                    // (3, 2, 2).
                    rotated.y = map[i].x;
                    rotated.z = map[i].z;
                    map[i] = rotated;
                }
                // Both sides and the floor are tested, so a turn that pushes blocks past either
                // wall, below row 19 or into a locked block is undone from temp.
                if (Collision(0) || Collision(1) || GoStop())
                {
                    // Restore every block from the backup.
                    temp.CopyTo(map, 0);
                    return false;
                }
                // Starts the 30-tick animation drawn about the z axis; DoStep and DoStaticStep
                // clear rotX at the next 90-degree mark.
                rotX = true;
                rY = 0;
                rZ = 1;
                pSndRotate.Play();
                return true;
            }
            // rotation around Y-axis
            public bool RotateZ()
            {
                // Mirror of RotateX's guard for the other axis.
                if (rZ != 0 && angle % 360 != 0) return false;
                TPoint3 rotated;
                TPoint3[] temp = new TPoint3[map.Count()];
                ActiveObj.map.CopyTo(temp, 0);
                for (int i = 0; i < ActiveObj.map.Count(); i++)
                {
                    // https://ru.wikipedia.org/wiki/Матрица_поворота
                    rotated.x = map[i].z;
                    // With the lines around it, (x, y, z) becomes (z, y, 3 - x), a turn in the x-z
                    // plane that changes columns through z; (1, 1, 2) becomes (2, 1, 2).
                    rotated.y = map[i].y;
                    rotated.z = 3 - map[i].x;
                    map[i] = rotated;
                }
                if (Collision(0) || Collision(1) || GoStop())
                {
                    temp.CopyTo(map, 0);
                    return false;
                }
                rotZ = true;
                // Draws about the y axis; rY == 1 also lets DoStaticStep flatten along x.
                rY = 1; rZ = 0;
                pSndRotate.Play();
                return true;
            }

            // check if object is going to stop
            public bool GoStop()
            {
                // True if any block is below row 19 or shares a cell with any block of any
                // StaticObj entry, including baked-in ones; rows above 0 are allowed.
                for (int i = 0; i < map.Count(); i++)
                {
                    // check if object has reached the bottom
                    if (coord.Y + map[i].y > 19) return true;
                    for (int j = 0; j < StaticObj.Count(); j++)
                        for (int k = 0; k < StaticObj[j].map.Count(); k++)
                            // check if object has reached other object
                            if (coord.X + map[i].x == StaticObj[j].coord.X + StaticObj[j].map[k].x)
                                if (coord.Y + map[i].y == StaticObj[j].coord.Y + StaticObj[j].map[k].y)
                                    return true;
                }
                return false;
            }

            // check collision from side. 0 - left, 1 - right
            public bool Collision(int side)
            {
                // side only chooses which wall is tested (column below 0 or above 9); the overlap
                // test against locked blocks is the same for both values.
                for (int i = 0; i < map.Count(); i++)
                {
                    // check if object moves out of the field
                    if ((side == 0 && coord.X + map[i].x < 0) ||
                        (side == 1 && coord.X + map[i].x > 9)) return true;
                    for (int j = 0; j < StaticObj.Count(); j++)
                        for (int k = 0; k < StaticObj[j].map.Count(); k++)
                            // check if object has collided with other object
                            if (coord.Y + map[i].y == StaticObj[j].coord.Y + StaticObj[j].map[k].y)
                                if ((side == 0 && coord.X + map[i].x == StaticObj[j].coord.X + StaticObj[j].map[k].x) ||
                                    (side == 1 && coord.X + map[i].x == StaticObj[j].coord.X + StaticObj[j].map[k].x))
                                    return true;
                }

                return false;
            }

            // add object to the game field
            public void AddObj()
            {
                // Writes type + 1 into each covered cell.
                for (int i = 0; i < map.Count(); i++)
                    Field.field[coord.X + (int)map[i].x, coord.Y + (int)map[i].y] = _type + 1;

                // Rows are checked right after each piece lands, so at most that piece's rows can
                // be full.
                Field.CheckLine();
            }
        }

        // struct describes game field
        private struct TField
        {
            /// <summary>
            /// Indexed [column, row] and filled by EndGame with a 20x20 array, of which columns
            /// 0..9 and rows 0..19 are used; 0 is empty, otherwise shape index + 1.
            /// </summary>
            public int[,] field;

            // draw the field (only pre-deleted blocks)
            public void Draw()
            {
                // Draws the flat textures of baked-in cells, row by row.
                for (int i = 0; i < 20; i++)
                    for (int j = 0; j < 10; j++)
                        if (field[j, i] != 0)
                            textures[field[j, i] - 1].Draw2D(OFFSET_X + j * OBJ_SIZE,
                            OFFSET_Y + i * OBJ_SIZE, OBJ_SIZE, OBJ_SIZE, 0, 0);
            }

            // check if any full line is  available
            public void CheckLine()
            {
                // Scans rows from top to bottom; a row is full only when the inner loop reaches
                // column 9 without an empty cell.
                for (int i = 0; i < 20; i++)
                    for (int j = 0; j < 10; j++)
                    {
                        if (field[j, i] == 0) break;// this is not full line
                        // Deleting shifts only rows at or above i, so the rows below are still
                        // scanned; two full bottom rows 18 and 19 are both removed, 18 first.
                        if (j == 9) DeleteLine(i);  // this is full line, delete it
                    }
            }

            // delete specified line from the field
            public void DeleteLine(int line)
            {
                // The cleared row is emptied first, then each row above it is copied down one and
                // the top row is emptied.
                for (int i = 0; i < 10; i++)
                    field[i, line] = 0;

                // Blocks on the cleared row are moved far below the field so that no later test
                // matches them.
                for (int i = 0; i < StaticObj.Count(); i++)
                    for (int j = 0; j < StaticObj[i].map.Count(); j++)
                        if (StaticObj[i].coord.Y + StaticObj[i].map[j].y == line)
                            StaticObj[i].map[j].y += 1000;  // mark line up, we will delete it later

                // Going from the cleared row up to 0, a block moved into row i + 1 is never seen
                // again, because later passes look at smaller rows; in ascending order one block
                // would be carried down every row.
                for (int i = line; i >= 0; i--)
                {
                    for (int j = 0; j < 10; j++)
                        field[j, i] = i > 0 ? field[j, i - 1] : 0;

                    // Locked pieces' maps move with the field rows so that GoStop and Collision,
                    // which read StaticObj, agree with Field.
                    for (int k = 0; k < StaticObj.Count(); k++)
                        for (int l = 0; l < StaticObj[k].map.Count(); l++)
                            if (StaticObj[k].coord.Y + StaticObj[k].map[l].y == i)
                                StaticObj[k].map[l].y += 1;
                }
                pSndDelete.Play();
                // 100 points per row; clearing two rows at once gives 200.
                score += 100;
            }
        }

        /// <summary>
        /// Stored in static fields so the delegates handed to the engine stay reachable for as long
        /// as it may call them.
        /// </summary>
        private static DSubscriber DInit = null,
                                          DFree = null,
                                          DProcess = null,
                                          DRender = null;

        /// <summary>
        /// Set by the constructor and Init, then used by every procedure.
        /// </summary>
        private static IEngineCore pEngineCore = null;   // engine subsystems
        private static IResourceManager pResourceManager = null;
        private static IRender pRender = null;
        private static IInput pInput = null;
        private static IBitmapFont pFntMain = null;
        public static IRender2D pRender2D = null;

        /// <summary>
        /// Incremented after each Process call; ProcessGame reads input and applies gravity when it
        /// is a multiple of 5.
        /// </summary>
        private static uint uiCounter = 0;  // framerate counter

        /// <summary>
        /// Chooses between the title and game paths in Process and Render.
        /// </summary>
        private static bool bIsGame = false;
        /// <summary>
        /// Slot i pairs with maptypes[i] and the TObject whose _type is i.
        /// </summary>
        private static IMesh[] meshes = new IMesh[7];
        private static ITexture[] textures = new ITexture[7];
        /// <summary>
        /// Holds baked-in cells for drawing and line detection only.
        /// </summary>
        private static TField Field;                                    // game field
        /// <summary>
        /// Every locked piece until EndGame clears the list; entries with alive true are still
        /// animating.
        /// </summary>
        private static List<TObject> StaticObj = new List<TObject>();   // set of deployed objects
        /// <summary>
        /// The piece under player control; replaced in ProcessGame whenever alive is false.
        /// </summary>
        private static TObject ActiveObj;                               // active object
        /// <summary>
        /// Seven shapes as block coordinates inside a 4x4x4 box, each value 0..3; x is the column
        /// offset, y the row offset and z the depth, which rotations can move into x.
        /// </summary>
        private static TPoint3[][] maptypes = {
            // 2x2 square
            new TPoint3[] {
                new TPoint3(1 , 1 , 1 ), new TPoint3(2 , 1 , 1 ), new TPoint3(1 , 2 , 1 ), new TPoint3(2 , 2 , 1 ),
                new TPoint3(1 , 1 , 2 ), new TPoint3(2 , 1 , 2 ), new TPoint3(1 , 2 , 2 ), new TPoint3(2 , 2 , 2 ) },
            // T
            new TPoint3[] {
                new TPoint3(2 , 0 , 2 ), new TPoint3(2 , 1 , 2 ), new TPoint3(2 , 2 , 1 ), new TPoint3(2 , 2 , 2 ),
                new TPoint3(2 , 2 , 3 ), new TPoint3(2 , 3 , 2 ) },
            // S
            new TPoint3[] { new TPoint3(2 , 1 , 2 ), new TPoint3(1 , 2 , 2 ), new TPoint3(1 , 2 , 1 ), new TPoint3(2 , 2 , 2 ),
                new TPoint3(2 , 2 , 1 ), new TPoint3(1 , 3 , 2 ) },
            // Z
            new TPoint3[] { new TPoint3(1 , 1 , 1 ), new TPoint3(1 , 1 , 2 ), new TPoint3(1 , 2 , 1 ), new TPoint3(2 , 2 , 1 ),
                new TPoint3(2 , 3 , 1 ), new TPoint3(2 , 3 , 0 ) },
            // L0
            new TPoint3[] { new TPoint3(2 , 1 , 1 ), new TPoint3(1 , 1 , 1 ), new TPoint3(1 , 2 , 1 ), new TPoint3(1 , 3 , 1 ),
                new TPoint3(1 , 1 , 2 ), new TPoint3(1 , 1 , 3 ), new TPoint3(1 , 2 , 3 ), new TPoint3(1 , 3 , 2 ),
                new TPoint3(1 , 3 , 3 ) },
            // L1
            new TPoint3[] { new TPoint3(1 , 1 , 2 ), new TPoint3(2 , 1 , 2 ), new TPoint3(2 , 2 , 2 ), new TPoint3(2 , 3 , 2 ),
                new TPoint3(2 , 2 , 1 ), new TPoint3(2 , 2 , 0 ) },
            // J
            new TPoint3[] { new TPoint3(2 , 1 , 2 ), new TPoint3(2 , 2 , 2 ), new TPoint3(1 , 2 , 2 ), new TPoint3(2 , 3 , 2 ),
                new TPoint3(2 , 2 , 1 ) }
        };

        /// <summary>
        /// Full-screen title image, game background and the overlay drawn above the pieces.
        /// </summary>
        private static ITexture pTexBegin = null;
        private static ITexture pTexGame = null;
        private static ITexture pTexGameWindow = null;

        /// <summary>
        /// Played on lock, line clear and successful turn.
        /// </summary>
        private static ISoundSample pSndCrash = null;
        private static ISoundSample pSndDelete = null;
        private static ISoundSample pSndRotate = null;

        private static IMusic pMusic = null;

        /// <summary>
        /// Releases the library loaded in the constructor.
        /// </summary>
        ~Form1() {
            Engine.FreeEngine();
        }

        public Form1() {
            InitializeComponent();
            // pEngineCore stays null if loading fails, and Form1_Load then skips all engine setup.
            Engine.GetEngine(DLL_PATH, ref pEngineCore);
        }

        // terminate the game
        private static void EndGame()
        {
            // Also the reset used before each new game.
            score = 0;
            bIsGame = false;
            // The only allocation of Field.field in this code; ProcessTitle calls EndGame before
            // setting bIsGame, so a game never starts without it.
            Field.field = new int[20, 20];
            StaticObj.Clear();
            // Moves the pixel position off the 1024x768 screen, and alive false forces a fresh
            // spawn.
            ActiveObj.coordf = new Point(10000, 1000);
            ActiveObj.alive = false;
        }

        private static void ProcessTitle() {
            TMouseStates mouseStates = default(TMouseStates);
            pInput.GetMouseStates(ref mouseStates);
            // Left click inside this rectangle resets and starts a game.
            if (mouseStates.bLeftButton && mouseStates.iX > 820 && mouseStates.iX < 1015
                && mouseStates.iY > 285 && mouseStates.iY < 366) {
                EndGame();
                bIsGame = true;
            }
            // Left click inside this rectangle exits the application.
            if (mouseStates.bLeftButton && mouseStates.iX > 842 && mouseStates.iX < 1017
                && mouseStates.iY > 0 && mouseStates.iY < 90) {
                Application.Exit();
            }
        }

        private static void RenderTitle() {
            // Covers the whole 1024x768 view.
            pTexBegin.Draw2D(0, 0, 1024, 768, 0, 0);
        }

        // what to do on each step (framerate) 
        private static void ProcessGame()
        {
            // Shapes 0..6 are equally likely.
            if (!ActiveObj.alive)                                   // generate new form
                ActiveObj = new TObject(rand.Next(7));

            bool bPressed = false;
            // Keys and gravity act only every fifth tick, so a held key repeats at that rate.
            if (uiCounter % 5 == 0)                                 // stop key autorepeat 
            {
                pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_LEFT, ref bPressed);
                if (bPressed)
                    ActiveObj.GoLeft();
                pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_RIGHT, ref bPressed);
                if (bPressed)
                    ActiveObj.GoRight();
                pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_UP, ref bPressed);
                if (bPressed)
                    if (!ActiveObj.rotX) ActiveObj.RotateX();
                pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_SPACE, ref bPressed);
                if (bPressed)
                    if (!ActiveObj.rotZ) ActiveObj.RotateZ();
                // Gravity waits for the previous row's slide to finish, then steps one row.
                if (!ActiveObj.movingY) ActiveObj.GoDown();
            }
            // Slides coordf 10 px a tick in X (3 ticks per column) and 1 px a tick down in Y (30
            // ticks per row); Y only grows, so fast-fall overshoot simply ends the slide.
            ActiveObj.DoStep();

            // Read every tick: each held tick adds 5 px to the slide.
            pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_DOWN, ref bPressed);    // fast fall
            if (bPressed)
                ActiveObj.coordf.Y += 5;

            for (int i = 0; i < StaticObj.Count; i++)               // handle objects
                if (StaticObj[i].alive)
                {
                    // The list indexer returns a copy of the struct, so it is stepped and written
                    // back.
                    TObject temp = StaticObj[i];
                    temp.DoStaticStep();
                    StaticObj[i] = temp;
                }
        }

        // render game procedure
        private static void RenderGame() {
            // White colour mix and additive blending apply to everything drawn below.
            TColor4 color = TColor4.White;
            pRender2D.SetColorMix(ref color);
            pRender2D.SetBlendMode(E_EFFECT2D_BLENDING_FLAGS.EBF_ADD);

            // Later draws cover earlier ones: background, baked-in cells, active piece, animating
            // pieces, then the overlay.
            pTexGame.Draw2D(0, 0, 1024, 768, 0, 0);

            Field.Draw();
            ActiveObj.Draw();
            foreach (TObject x in StaticObj)
                if (x.alive)
                    x.Draw();
            pTexGameWindow.Draw2D(0, 0, 1024, 768, 0, 0);


            // Score at full scale; hints drawn smaller.
            pFntMain.SetScale(1);
            pFntMain.Draw2D(750, 320, score.ToString(), ref color, 0, false);
            pFntMain.SetScale(0.75f);
            // Each hint tests what its key's rotation tests: Space turns by RotateZ, Up by RotateX.
            if (ActiveObj.rZ == 0 || ActiveObj.angle % 360 == 0)
                pFntMain.Draw2D(720, 200, "Space - for Y-rotation", ref color, 0, false);
            if (ActiveObj.rY == 0 || ActiveObj.angle % 360 == 0)
                pFntMain.Draw2D(720, 240, "Up - for Z-rotation", ref color, 0, false);
        }

        /*
         * Setup all procedures below:
         */

        //app init
        private static void Init(IntPtr pParam) {
            // subsystems
            IEngineSubSystem temp = null;

            // temp is reused; each call overwrites it before the cast.
            pEngineCore.GetSubSystem(E_ENGINE_SUB_SYSTEM.ESS_RESOURCE_MANAGER, ref temp);
            pResourceManager = (IResourceManager)temp;

            pEngineCore.GetSubSystem(E_ENGINE_SUB_SYSTEM.ESS_RENDER, ref temp);
            pRender = (IRender)temp;

            pEngineCore.GetSubSystem(E_ENGINE_SUB_SYSTEM.ESS_INPUT, ref temp);
            pInput = (IInput)temp;
            // Lets the engine report cursor positions outside the window.
            pInput.Configure(E_INPUT_CONFIGURATION_FLAGS.ICF_CURSOR_BEYOND_SCREEN);

            pRender.GetRender2D(ref pRender2D);



            IEngBaseObj temp2 = null;
            //load textures, sounds and meshes
            pResourceManager.Load("Data.zip|lightBlue1.dmd", ref temp2, 0);
            // Each shape loads a mesh and a texture into the same slot index.
            meshes[0] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich0.jpg", ref temp2, 0);
            textures[0] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|red1.dmd", ref temp2, 0);
            meshes[1] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich1.jpg", ref temp2, 0);
            textures[1] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|blue1.dmd", ref temp2, 0);
            meshes[2] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich2.jpg", ref temp2, 0);
            textures[2] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|green1.dmd", ref temp2, 0);
            meshes[3] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich3.jpg", ref temp2, 0);
            textures[3] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|yellow1.dmd", ref temp2, 0);
            meshes[4] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich4.jpg", ref temp2, 0);
            textures[4] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|purple1.dmd", ref temp2, 0);
            meshes[5] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich5.jpg", ref temp2, 0);
            textures[5] = (ITexture)temp2;

            pResourceManager.Load("Data.zip|orange1.dmd", ref temp2, 0);
            meshes[6] = (IMesh)temp2;
            pResourceManager.Load("Data.zip|kirpich6.jpg", ref temp2, 0);
            textures[6] = (ITexture)temp2;

            // Title, game background and overlay images used by RenderTitle and RenderGame.
            pResourceManager.Load("Data.zip|Start Screen.png", ref temp2, 0);
            pTexBegin = (ITexture)temp2;
            pResourceManager.Load("Data.zip|Play Screen.png", ref temp2, 0);
            pTexGame = (ITexture)temp2;
            pResourceManager.Load("Data.zip|Play Screen Window.png", ref temp2, 0);
            pTexGameWindow = (ITexture)temp2;


            pResourceManager.Load("Data.zip|crack.wav", ref temp2, 0);
            pSndCrash = (ISoundSample)temp2;
            pResourceManager.Load("Data.zip|rotate.wav", ref temp2, 0);
            pSndRotate = (ISoundSample)temp2;
            pResourceManager.Load("Data.zip|delete.wav", ref temp2, 0);
            pSndDelete = (ISoundSample)temp2;

            pResourceManager.Load("Data.zip|01.mp3", ref temp2, 0);
            pMusic = (IMusic)temp2;

            pResourceManager.Load("Data.zip|Bradley Hand ITC_28.dft", ref temp2, 0);
            pFntMain = (IBitmapFont)temp2;

            // Music starts at init, loops and keeps playing on both screens.
            pMusic.Play(true);// set loop
            pMusic.SetVolume(100);// max volume
        }

        //app de-init
        private static void Free(IntPtr pParam) {}

        // on each step procedure
        private static void Process(IntPtr pParam)
        {
            // Called by the engine each process step; exactly one of the title and game steps
            // runs.
            if (bIsGame)
                ProcessGame();
            else
                ProcessTitle();
            bool bPressed = false;
            // Escape quits from either screen.
            pInput.GetKey(E_KEYBOARD_KEY_CODES.KEY_ESCAPE, ref bPressed);     // ESC - end game
            if (bPressed) pEngineCore.QuitEngine();
            uiCounter++;                                                // framerate counter
        }

        // render procedure
        private static void Render(IntPtr pParam)
        {
            // All 2D drawing of both screens happens between Begin2D and End2D.
            pRender2D.Begin2D();
            if (bIsGame) RenderGame();
            else RenderTitle();
            pRender2D.End2D();
        }

        // do all the inits, add on-step, on-render, on-init and on-free procedures
        private void Form1_Load(object sender, EventArgs e)
        {
            // Null when the constructor could not load the engine.
            if (pEngineCore != null)
            {
                // The engine window matches the panel's size, 1018x744.
                TEngWindow pWin = new TEngWindow((uint)dpPanel1.Width, (uint)dpPanel1.Height,
                    false, false, 1, E_ENG_WINDOW_FLAGS.EWF_DEFAULT);

                // use panel handle to keep engine dialog within window client
                pEngineCore.InitializeEngine(dpPanel1.Handle, APP_CAPTION, ref pWin, 20, E_ENGINE_INIT_FLAGS.EIF_WARNINGS_VIA_DIALOG);

                // Binds the four static procedures that the engine calls.
                DInit = new DSubscriber(Init);
                DFree = new DSubscriber(Free);
                DProcess = new DSubscriber(Process);
                DRender = new DSubscriber(Render);

                // Init runs at engine start-up, Free at shutdown, Process each step and Render
                // each frame.
                pEngineCore.AddProcedure(E_ENGINE_PROCEDURE_TYPE.EPT_INITIALIZE, DInit, Handle);
                pEngineCore.AddProcedure(E_ENGINE_PROCEDURE_TYPE.EPT_FINALIZE, DFree, Handle);
                pEngineCore.AddProcedure(E_ENGINE_PROCEDURE_TYPE.EPT_PROCESS, DProcess, Handle);
                pEngineCore.AddProcedure(E_ENGINE_PROCEDURE_TYPE.EPT_RENDER, DRender, Handle);

                // Begins the engine's loop, which then drives Init, Process and Render.
                pEngineCore.StartEngine();
            }
        }
    }
}
