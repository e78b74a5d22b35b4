/*
 * Exercises Form1 end to end through the engine classes, without waiting on the timer. Each test
 * builds and shows a fresh Form1, takes the EngineCore and Input that Form1 keeps in its static
 * fields, and steps the game by calling EngineCore.Frame directly. Input goes in by writing
 * HeldKeys and Mouse. Results come back three ways: by reflection from Form1's private statics,
 * from the Console lines that sound and music objects write, and from pixels of the last
 * Render2D.Frame bitmap. Form1's state is static, so each test relies on the constructor clearing
 * bIsGame and on Dispose closing the form before the next test builds another.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DGLE2;
using SuperTetris;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperTetris.Tests {
    /// <summary>
    /// Drives the real Form1, created and shown as Program does, frame by frame through the
    /// stand-in engine's held keys, mouse state and frame step. Form1's private static fields
    /// are read and set only to set up a case or to read its result.
    /// </summary>
    public class GameTests : IDisposable {
        private readonly Form1 form = new Form1();
        private readonly EngineCore core;
        private readonly Input input;

        public GameTests() {
            form.Show();
            core = (EngineCore)Get("pEngineCore");
            input = (Input)Get("pInput");
            // Clearing bIsGame puts every test on the title screen, whatever game state a previous
            // test left in the shared statics.
            Set("bIsGame", false);
        }

        public void Dispose() { form.Dispose(); }

        /// <summary>
        /// Fields are looked up only as private statics of Form1. A misspelt name gives null here,
        /// so Get or Set then throws NullReferenceException rather than failing an assert.
        /// </summary>
        private static FieldInfo Field(string name) {
            return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        }
        private static object Get(string name) { return Field(name).GetValue(null); }
        private static void Set(string name, object value) { Field(name).SetValue(null, value); }
        /// <summary>
        /// Reads a public instance field by the object's runtime type, so the piece and well
        /// objects can be inspected without the tests naming their types.
        /// </summary>
        private static T Of<T>(object obj, string field) { return (T)obj.GetType().GetField(field).GetValue(obj); }

        private static object Piece { get { return Get("ActiveObj"); } }
        private static Point Cell(object piece) { return Of<Point>(piece, "coord"); }
        private static TPoint3[] Map(object piece) { return Of<TPoint3[]>(piece, "map"); }
        private static int[,] Well { get { return Of<int[,]>(Get("Field"), "field"); } }
        private static IList Locked { get { return (IList)Get("StaticObj"); } }
        private static bool IsGame { get { return (bool)Get("bIsGame"); } }

        // Puts a piece at a cell, its screen position on that cell and not sliding.
        private static object Place(object piece, int x, int y) {
            piece.GetType().GetField("coord").SetValue(piece, new Point(x, y));
            // coordf is the pixel position at 30 px per cell, so cell (3, 2) maps to (OFFSET_X +
            // 90, OFFSET_Y + 60). Setting it together with coord keeps the drawn and logical
            // positions in step.
            piece.GetType().GetField("coordf").SetValue(piece, new Point(Form1.OFFSET_X + x * 30, Form1.OFFSET_Y + y * 30));
            piece.GetType().GetField("movingY").SetValue(piece, false);
            return piece;
        }
        private static object NewPiece(int type, int x, int y) {
            // The piece type comes from the declared type of ActiveObj, and its constructor takes
            // the type number; the tests below use 0 for the square and 1 for the T.
            return Place(Activator.CreateInstance(Field("ActiveObj").FieldType, type), x, y);
        }

        private void Frames(int count) {
            for (int i = 0; i < count; i++) core.Frame();
        }
        private void FramesUntil(Func<bool> done) {
            // The wait is capped at 1000 frames, so a condition that never comes true fails the
            // assert instead of hanging the run.
            for (int i = 0; i < 1000 && !done(); i++) core.Frame();
            Assert.True(done());
        }
        // Five frames pass the every-fifth-frame key gate exactly once.
        private void Hold(E_KEYBOARD_KEY_CODES key, int frames = 5) {
            input.HeldKeys.Add(key);
            Frames(frames);
            input.HeldKeys.Remove(key);
        }
        private void Click(int x, int y) {
            // The left button is held for exactly one frame and then released, so a single Frame
            // sees a single press.
            input.Mouse = new TMouseStates { iX = x, iY = y, bLeftButton = true };
            core.Frame();
            input.Mouse.bLeftButton = false;
        }
        // Clicks Start on a frame that the key gate skips, so the piece spawns on the next one.
        private void StartGame() {
            Set("uiCounter", 1u);
            Click(900, 320);
            core.Frame();
        }

        /// <summary>
        /// Captures what Console receives while the action runs, which is where SoundSample.Play
        /// and Music.Play name their files. The finally puts the real writer back even when an
        /// assert inside throws.
        /// </summary>
        private static string Sounds(Action action) {
            TextWriter console = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            try { action(); } finally { Console.SetOut(console); }
            return written.ToString();
        }

        // Whether anything but the panel's background is drawn in the rectangle of the last frame.
        private static bool Drawn(int x, int y, int width, int height) {
            // Compares pixel by pixel against DimGray, which is taken as the panel's background;
            // any other colour counts as drawn.
            Bitmap frame = ((Render2D)Form1.pRender2D).Frame;
            for (int i = x; i < x + width; i++)
                for (int j = y; j < y + height; j++)
                    if (frame.GetPixel(i, j).ToArgb() != Color.DimGray.ToArgb()) return true;
            return false;
        }

        [Fact]
        public void Start_LoadsTheDataAndDrawsTheTitle() {
            Assert.Equal("2.33D Tetris", form.Text);
            Assert.Equal(new[] { "lightBlue1.dmd", "red1.dmd", "blue1.dmd", "green1.dmd", "yellow1.dmd", "purple1.dmd", "orange1.dmd" },
                ((IMesh[])Get("meshes")).Select(m => ((Resource)m).FileName));
            Assert.Equal(Enumerable.Range(0, 7).Select(i => "kirpich" + i + ".jpg"),
                ((ITexture[])Get("textures")).Select(t => ((Resource)t).FileName));
            foreach (string name in new[] { "pTexBegin", "pTexGame", "pTexGameWindow", "pSndCrash", "pSndDelete", "pSndRotate", "pFntMain" })
                Assert.NotNull(Get(name));
            Music music = (Music)Get("pMusic");
            Assert.True(music.Looped);
            Assert.Equal(100u, music.Volume);

            core.Frame();
            Assert.Equal(Color.White.ToArgb(), ((Render2D)Form1.pRender2D).Frame.GetPixel(0, 0).ToArgb());
            Assert.False(Drawn(700, 200, 300, 160));
        }

        [Fact]
        public void ClickOnStart_BeginsAGameWithANewPieceAboveTheWell() {
            Set("score", 300);
            Set("uiCounter", 1u);
            // A click at x 810 on the Start row leaves the game off, while x 900 starts it.
            Click(810, 320);
            Assert.False(IsGame);

            Click(900, 320);
            Assert.True(IsGame);
            // Starting resets the score of 300 set above to 0 and empties the well.
            Assert.Equal(0, (int)Get("score"));
            Assert.All(Well.Cast<int>(), cell => Assert.Equal(0, cell));

            core.Frame();
            Assert.True(Of<bool>(Piece, "alive"));
            // The first frame of play spawns the piece at row -5, above row 0 at the top of the
            // well.
            Assert.Equal(-5, Cell(Piece).Y);
            Assert.InRange(Cell(Piece).X, 0, 5);

            // Any of the seven pieces may come next.
            Assert.Equal(7, Enumerable.Range(0, 200).Select(i => {
                // Each pass puts a new default piece into ActiveObj and runs one frame, then reads
                // its _type. Over 200 passes, all seven types must turn up.
                Set("ActiveObj", Activator.CreateInstance(Field("ActiveObj").FieldType));
                core.Frame();
                return Of<int>(Piece, "_type");
            }).Distinct().Count());
        }

        [Fact]
        public void ExitClickAndEscape_EndTheProgram() {
            // Clicking at (900, 50) exits. The second Form1 refills the same statics, so its
            // engine and input are read afresh instead of through core and input.
            Click(900, 50);
            Assert.True(form.IsDisposed);

            Form1 second = new Form1();
            second.Show();
            ((Input)Get("pInput")).HeldKeys.Add(E_KEYBOARD_KEY_CODES.KEY_ESCAPE);
            ((EngineCore)Get("pEngineCore")).Frame();
            Assert.True(second.IsDisposed);
        }

        [Fact]
        public void Keys_MoveThePieceAndDownSpeedsItsFall() {
            StartGame();
            Set("ActiveObj", NewPiece(0, 3, 2));
            // Each Hold keeps the key down for five frames, so the piece moves by one column: 3 to
            // 2, then back to 3.
            Hold(E_KEYBOARD_KEY_CODES.KEY_LEFT);
            Assert.Equal(2, Cell(Piece).X);
            Hold(E_KEYBOARD_KEY_CODES.KEY_RIGHT);
            Assert.Equal(3, Cell(Piece).X);

            int screenY = Of<Point>(Piece, "coordf").Y;
            Frames(5);
            // With no key held, the piece slides one pixel per frame, so five frames add 5 to its
            // screen Y.
            Assert.Equal(screenY + 5, Of<Point>(Piece, "coordf").Y);

            int row = Cell(Piece).Y;
            Frames(25);
            // 25 frames move 25 px, less than a 30 px cell, so the row goes up by at most one.
            Assert.InRange(Cell(Piece).Y, row, row + 1);
            row = Cell(Piece).Y;
            Hold(E_KEYBOARD_KEY_CODES.KEY_DOWN, 25);
            // Holding Down over the same 25 frames must gain at least two rows.
            Assert.True(Cell(Piece).Y >= row + 2);
        }

        [Fact]
        public void UpAndSpace_TurnThePieceAndTheOtherAxisWaitsForAWholeTurn() {
            StartGame();
            Set("ActiveObj", NewPiece(1, 3, 5));    // T: upright in column 2 of its box
            string sounds = Sounds(() => Hold(E_KEYBOARD_KEY_CODES.KEY_UP));
            Assert.Contains("rotate.wav", sounds);
            // After the turn, every block of the T shares y 2 in the piece's map.
            Assert.All(Map(Piece), block => Assert.Equal(2, block.y));
            Frames(30);
            // The turn animates over the following 30 frames until the angle reaches 90.
            Assert.Equal(90, Of<float>(Piece, "angle"));

            Hold(E_KEYBOARD_KEY_CODES.KEY_SPACE);
            // Space is refused at angle 90, so rY stays 0. After three more turns the angle is
            // 360, and Space then sets rY to 1.
            Assert.Equal(0, Of<float>(Piece, "rY"));

            for (int turn = 0; turn < 3; turn++) {
                Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
                Frames(30);
            }
            Assert.Equal(360, Of<float>(Piece, "angle"));
            Hold(E_KEYBOARD_KEY_CODES.KEY_SPACE);
            Assert.Equal(1, Of<float>(Piece, "rY"));
            Assert.All(Map(Piece), block => Assert.Equal(1, block.z));
        }

        [Fact]
        public void Piece_LocksOnTheFloorFlattensIntoTheWellAndStopsTheNext() {
            StartGame();
            Set("ActiveObj", NewPiece(0, 3, 15));   // square in columns 4 and 5
            string sounds = Sounds(() => FramesUntil(() => !Of<bool>(Piece, "alive")));
            Assert.Contains("crack.wav", sounds);
            // The square placed at row 15 falls until its cell Y is 17, with its blocks in rows 18
            // and 19.
            Assert.Equal(17, Cell(Piece).Y);

            // Fifteen more frames mark the piece dead and write its blocks into the well as 1. A
            // new square placed at row 12 then comes to rest at 15, on top of the first.
            Frames(15);
            Assert.False(Of<bool>(Locked[0], "alive"));
            foreach (int column in new[] { 4, 5 })
                foreach (int row in new[] { 18, 19 })
                    Assert.Equal(1, Well[column, row]);
            Assert.Equal(Color.White.ToArgb(), ((Render2D)Form1.pRender2D).Frame.GetPixel(Form1.OFFSET_X + 4 * 30, Form1.OFFSET_Y + 18 * 30).ToArgb());

            Set("ActiveObj", NewPiece(0, 3, 12));
            FramesUntil(() => !Of<bool>(Piece, "alive"));
            Assert.Equal(15, Cell(Piece).Y);
        }

        [Fact]
        public void FullRows_AreClearedTheRowsAboveDropAndEachScores100() {
            StartGame();
            for (int column = 0; column < 10; column++)
                if (column < 4 || column > 5) Well[column, 18] = Well[column, 19] = 7;
            Well[0, 17] = 3;
            Locked.Add(NewPiece(1, 7, 0));           // T upright in column 9, rows 0 to 3
            Set("ActiveObj", NewPiece(0, 3, 15));
            string sounds = Sounds(() => FramesUntil(() => (int)Get("score") != 0));
            Assert.Contains("delete.wav", sounds);
            Assert.Equal(200, (int)Get("score"));
            // The lone block at (0, 17) drops two rows to 19. The T in column 9 drops from rows 0
            // to 3 down to rows 2 to 5, both in the well and in its own map.
            Assert.Equal(3, Well[0, 19]);
            Assert.Equal(1, Enumerable.Range(17, 3).Sum(row => Enumerable.Range(0, 10).Count(column => Well[column, row] != 0)));
            Assert.Equal(new[] { 0, 0, 2, 2, 2, 2 }, Enumerable.Range(0, 6).Select(row => Well[9, row]));
            Assert.Equal(new[] { 2f, 3f, 4f, 5f }, Map(Locked[0]).Select(block => block.y).Distinct().OrderBy(y => y));
        }

        [Fact]
        public void LockAboveTheWell_EndsTheGameAndTheNextStartsAfresh() {
            StartGame();
            // A locked square in rows 0 and 1 stops the new piece while it is still above the
            // well, which ends the game and zeroes the score of 700 and the well.
            Locked.Add(NewPiece(0, 3, -1));          // blocks in rows 0 and 1
            Set("ActiveObj", NewPiece(0, 3, -4));
            Set("score", 700);
            FramesUntil(() => !IsGame);
            Assert.Equal(0, (int)Get("score"));
            Assert.All(Well.Cast<int>(), cell => Assert.Equal(0, cell));

            StartGame();
            Assert.Empty(Locked);
        }

        [Fact]
        public void WallsAndLockedBlocks_RefuseAMove() {
            StartGame();
            Locked.Add(NewPiece(0, 5, 8));           // blocks in columns 6 and 7, rows 9 and 10
            Set("ActiveObj", NewPiece(0, 3, 8));     // blocks in columns 4 and 5
            Hold(E_KEYBOARD_KEY_CODES.KEY_RIGHT);
            // Moving right would overlap the locked square in column 6, so X stays 3. Five lefts
            // from 3 would give -2, but the wall refuses the fifth at -1, where the blocks sit in
            // columns 0 and 1.
            Assert.Equal(3, Cell(Piece).X);
            for (int i = 0; i < 5; i++) Hold(E_KEYBOARD_KEY_CODES.KEY_LEFT);
            Assert.Equal(-1, Cell(Piece).X);

            Set("ActiveObj", NewPiece(0, 6, 0));
            Hold(E_KEYBOARD_KEY_CODES.KEY_RIGHT);
            Hold(E_KEYBOARD_KEY_CODES.KEY_RIGHT);
            // From X 6 (columns 7 and 8), the first right reaches 7 (columns 8 and 9), and the
            // right wall refuses the second.
            Assert.Equal(7, Cell(Piece).X);
        }

        [Fact]
        public void TurnsAcrossAWallALockedBlockOrTheFloor_AreUndone() {
            StartGame();
            Set("ActiveObj", NewPiece(1, -2, 5));    // T upright in column 0
            Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
            // Turning the T upright in column 0 would swing it past the left wall, so the turn is
            // undone and every block keeps x 2.
            Assert.All(Map(Piece), block => Assert.Equal(2, block.x));

            Locked.Add(NewPiece(0, 2, 6));           // blocks in columns 3 and 4, rows 7 and 8
            Set("ActiveObj", NewPiece(1, 3, 5));     // T upright in column 5, rows 5 to 8
            Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
            // This turn would cross the locked square in columns 3 and 4, and it is undone in the
            // same way.
            Assert.All(Map(Piece), block => Assert.Equal(2, block.x));

            Set("ActiveObj", NewPiece(1, 0, 0));
            Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
            Frames(30);
            // The turned, lying piece is moved so its blocks lie in row 19. A further turn would
            // pass the floor, so it is undone, and the piece locks still lying with y 2.
            Set("ActiveObj", Place(Piece, 0, 17));  // lying in row 19
            Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
            Assert.All(Map(Locked[Locked.Count - 1]), block => Assert.Equal(2, block.y));
        }

        [Fact]
        public void Hints_NameTheKeysThatTurnThePieceNow() {
            StartGame();
            Set("ActiveObj", NewPiece(1, 3, 5));
            core.Frame();
            // Two hint rows are checked: y 200 for the Space hint and y 240 for the Up hint, as
            // the later asserts show.
            Assert.True(Drawn(720, 200, 250, 30));
            Assert.True(Drawn(720, 240, 250, 30));

            Hold(E_KEYBOARD_KEY_CODES.KEY_UP);
            Frames(30);
            Assert.False(Drawn(720, 200, 250, 30));     // Space waits for a whole turn
            Assert.True(Drawn(720, 240, 250, 30));      // Up turns again
        }
    }
}
