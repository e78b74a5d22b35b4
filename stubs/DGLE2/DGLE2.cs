// Stand-in for the DGLE2 engine (DGLE2.dll, a native Windows renderer, input and sound engine),
// which is not in this repository and is not rebuilt. It holds only what Form1 calls, so that
// the game's own code runs here under Mono: a Windows Forms timer drives the procedures, GDI+
// draws outlines in the engine panel, key and mouse messages of the window give the input, and
// sounds write a line naming their file. No file of Data.zip is read.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DGLE2 {
    public delegate void DSubscriber(IntPtr pParam);

    public enum E_ENGINE_PROCEDURE_TYPE { EPT_PROCESS, EPT_RENDER, EPT_INITIALIZE, EPT_FINALIZE }
    public enum E_ENGINE_SUB_SYSTEM { ESS_RENDER, ESS_INPUT, ESS_RESOURCE_MANAGER }
    public enum E_ENGINE_INIT_FLAGS { EIF_WARNINGS_VIA_DIALOG }
    public enum E_ENG_WINDOW_FLAGS { EWF_DEFAULT }
    public enum E_INPUT_CONFIGURATION_FLAGS { ICF_CURSOR_BEYOND_SCREEN }
    public enum E_EFFECT2D_BLENDING_FLAGS { EBF_ADD }
    public enum E_KEYBOARD_KEY_CODES { KEY_ESCAPE, KEY_SPACE, KEY_LEFT, KEY_UP, KEY_RIGHT, KEY_DOWN }

    public struct TPoint2 {
        public float x, y;
        public TPoint2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct TPoint3 {
        public float x, y, z;
        public TPoint3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct TColor4 {
        public float r, g, b, a;
        public TColor4(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static TColor4 White { get { return new TColor4(1, 1, 1, 1); } }
    }

    public struct TMouseStates {
        public int iX, iY;
        public bool bLeftButton;
    }

    // Only the size is kept: the stand-in always draws in the window it is given.
    public struct TEngWindow {
        public uint uiWidth, uiHeight;
        public TEngWindow(uint width, uint height, bool fullScreen, bool vSync, uint samplesCount, E_ENG_WINDOW_FLAGS flags) {
            uiWidth = width; uiHeight = height;
        }
    }

    public interface IEngBaseObj { }
    public interface IEngineSubSystem { }

    public interface ITexture : IEngBaseObj {
        void Draw2D(int x, int y, uint width, uint height, float angle, uint frame);
    }
    public interface IMesh : IEngBaseObj { }
    public interface ISoundSample : IEngBaseObj { void Play(); }
    public interface IMusic : IEngBaseObj {
        void Play(bool looped);
        void SetVolume(uint volume);
    }
    public interface IBitmapFont : IEngBaseObj {
        void SetScale(float scale);
        void Draw2D(int x, int y, string text, ref TColor4 color, float angle, bool verticesColors);
    }

    public interface IResourceManager : IEngineSubSystem {
        bool Load(string fileName, ref IEngBaseObj obj, uint loadFlags);
    }
    public interface IRender : IEngineSubSystem { void GetRender2D(ref IRender2D render2D); }
    public interface IRender2D {
        void Begin2D();
        void End2D();
        void SetColorMix(ref TColor4 color);
        void SetBlendMode(E_EFFECT2D_BLENDING_FLAGS mode);
        void DrawMesh(IMesh mesh, ITexture texture, ref TPoint2 centre, ref TPoint3 dimensions, ref TPoint3 axis,
            float angle, bool clip, float fovY, float flags);
    }
    public interface IInput : IEngineSubSystem {
        void Configure(E_INPUT_CONFIGURATION_FLAGS flags);
        void GetMouseStates(ref TMouseStates states);
        void GetKey(E_KEYBOARD_KEY_CODES key, ref bool pressed);
    }

    public interface IEngineCore {
        bool InitializeEngine(IntPtr window, string caption, ref TEngWindow win, uint processInterval, E_ENGINE_INIT_FLAGS flags);
        bool AddProcedure(E_ENGINE_PROCEDURE_TYPE type, DSubscriber proc, IntPtr param);
        bool StartEngine();
        bool QuitEngine();
        bool GetSubSystem(E_ENGINE_SUB_SYSTEM type, ref IEngineSubSystem subSystem);
    }

    public static class Engine {
        public static bool GetEngine(string dllName, ref IEngineCore engineCore) {
            engineCore = new EngineCore();
            return true;
        }

        // No library was loaded, so there is nothing to free.
        public static void FreeEngine() { }
    }

    public class EngineCore : IEngineCore {
        private readonly Dictionary<E_ENGINE_PROCEDURE_TYPE, KeyValuePair<DSubscriber, IntPtr>> procedures =
            new Dictionary<E_ENGINE_PROCEDURE_TYPE, KeyValuePair<DSubscriber, IntPtr>>();
        private readonly Timer timer = new Timer();
        private readonly ResourceManager resourceManager = new ResourceManager();
        private Control window;
        private Render render;
        private Input input;

        public bool InitializeEngine(IntPtr window, string caption, ref TEngWindow win, uint processInterval, E_ENGINE_INIT_FLAGS flags) {
            this.window = Control.FromHandle(window);
            render = new Render(this.window, (int)win.uiWidth, (int)win.uiHeight);
            input = new Input(this.window);
            timer.Interval = (int)processInterval;
            timer.Tick += (sender, e) => Frame();
            return true;
        }

        public bool AddProcedure(E_ENGINE_PROCEDURE_TYPE type, DSubscriber proc, IntPtr param) {
            procedures[type] = new KeyValuePair<DSubscriber, IntPtr>(proc, param);
            return true;
        }

        public bool StartEngine() {
            Call(E_ENGINE_PROCEDURE_TYPE.EPT_INITIALIZE);
            timer.Start();
            return true;
        }

        /// <summary>
        /// One frame: the process procedure, then the render one while the window is still open.
        /// Each timer tick runs it, and a test may run it directly.
        /// </summary>
        public void Frame() {
            Call(E_ENGINE_PROCEDURE_TYPE.EPT_PROCESS);
            if (!window.IsDisposed) Call(E_ENGINE_PROCEDURE_TYPE.EPT_RENDER);
        }

        public bool QuitEngine() {
            timer.Stop();
            Call(E_ENGINE_PROCEDURE_TYPE.EPT_FINALIZE);
            window.FindForm().Close();
            return true;
        }

        public bool GetSubSystem(E_ENGINE_SUB_SYSTEM type, ref IEngineSubSystem subSystem) {
            switch (type) {
                case E_ENGINE_SUB_SYSTEM.ESS_RENDER: subSystem = render; break;
                case E_ENGINE_SUB_SYSTEM.ESS_INPUT: subSystem = input; break;
                default: subSystem = resourceManager; break;
            }
            return true;
        }

        private void Call(E_ENGINE_PROCEDURE_TYPE type) {
            KeyValuePair<DSubscriber, IntPtr> procedure;
            if (procedures.TryGetValue(type, out procedure)) procedure.Key(procedure.Value);
        }
    }

    /// <summary>
    /// Makes the object that a file's extension names. The file itself is not read.
    /// </summary>
    public class ResourceManager : IResourceManager {
        public bool Load(string fileName, ref IEngBaseObj obj, uint loadFlags) {
            string name = fileName.Substring(fileName.IndexOf('|') + 1);
            switch (Path.GetExtension(name).ToLowerInvariant()) {
                case ".jpg": case ".png": obj = new Texture(name); break;
                case ".dmd": obj = new Mesh(name); break;
                case ".wav": obj = new SoundSample(name); break;
                case ".mp3": obj = new Music(name); break;
                case ".dft": obj = new BitmapFont(name); break;
                default: obj = null; return false;
            }
            return true;
        }
    }

    public class Resource : IEngBaseObj {
        public readonly string FileName;
        public Resource(string fileName) { FileName = fileName; }
    }

    public class Texture : Resource, ITexture {
        public Texture(string fileName) : base(fileName) { }

        public void Draw2D(int x, int y, uint width, uint height, float angle, uint frame) {
            Render2D.Canvas.DrawRectangle(Pens.White, x, y, width - 1, height - 1);
        }
    }

    public class Mesh : Resource, IMesh {
        public Mesh(string fileName) : base(fileName) { }
    }

    public class SoundSample : Resource, ISoundSample {
        public SoundSample(string fileName) : base(fileName) { }
        public void Play() { Console.WriteLine("sound " + FileName); }
    }

    public class Music : Resource, IMusic {
        public bool Looped { get; private set; }
        public uint Volume { get; private set; }
        public Music(string fileName) : base(fileName) { }

        public void Play(bool looped) {
            Looped = looped;
            Console.WriteLine("music " + FileName + (looped ? ", looped" : ""));
        }

        public void SetVolume(uint volume) { Volume = volume; }
    }

    public class BitmapFont : Resource, IBitmapFont {
        private float scale = 1;
        public BitmapFont(string fileName) : base(fileName) { }

        public void SetScale(float scale) { this.scale = scale; }

        public void Draw2D(int x, int y, string text, ref TColor4 color, float angle, bool verticesColors) {
            using (Font font = new Font(FontFamily.GenericSansSerif, 28 * scale, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(Color.FromArgb((int)(color.a * 255), (int)(color.r * 255),
                (int)(color.g * 255), (int)(color.b * 255))))
                Render2D.Canvas.DrawString(text, font, brush, x, y);
        }
    }

    public class Render : IRender {
        private readonly Render2D render2D;
        public Render(Control window, int width, int height) { render2D = new Render2D(window, width, height); }
        public void GetRender2D(ref IRender2D render2D) { render2D = this.render2D; }
    }

    /// <summary>
    /// Draws each frame into Frame between Begin2D and End2D, then copies it to the window at
    /// once, so the window never shows a half-drawn frame.
    /// </summary>
    public class Render2D : IRender2D {
        internal static Graphics Canvas;
        public readonly Bitmap Frame;
        private readonly Control window;

        public Render2D(Control window, int width, int height) {
            this.window = window;
            Frame = new Bitmap(width, height);
        }

        public void Begin2D() {
            Canvas = Graphics.FromImage(Frame);
            Canvas.Clear(window.BackColor);
        }

        public void End2D() {
            Canvas.Dispose();
            Canvas = null;
            using (Graphics g = window.CreateGraphics())
                g.DrawImageUnscaled(Frame, 0, 0);
        }

        // Outlines are drawn as they are: colour mixing and blending are not imitated.
        public void SetColorMix(ref TColor4 color) { }
        public void SetBlendMode(E_EFFECT2D_BLENDING_FLAGS mode) { }

        /// <summary>
        /// A mesh stands in as the outline of a box of 120 px, the span of four 30 px cells, per
        /// unit of its dimensions, around its centre.
        /// </summary>
        public void DrawMesh(IMesh mesh, ITexture texture, ref TPoint2 centre, ref TPoint3 dimensions, ref TPoint3 axis,
            float angle, bool clip, float fovY, float flags) {
            float width = 120 * dimensions.x, height = 120 * dimensions.y;
            Canvas.DrawRectangle(Pens.White, centre.x - width / 2, centre.y - height / 2, width, height);
        }
    }

    /// <summary>
    /// Keeps the keys held and the mouse from the key and mouse messages of the window; a test
    /// may set HeldKeys and Mouse itself.
    /// </summary>
    public class Input : IInput, IMessageFilter {
        public readonly HashSet<E_KEYBOARD_KEY_CODES> HeldKeys = new HashSet<E_KEYBOARD_KEY_CODES>();
        public TMouseStates Mouse;

        private static readonly Dictionary<Keys, E_KEYBOARD_KEY_CODES> codes = new Dictionary<Keys, E_KEYBOARD_KEY_CODES> {
            { Keys.Escape, E_KEYBOARD_KEY_CODES.KEY_ESCAPE }, { Keys.Space, E_KEYBOARD_KEY_CODES.KEY_SPACE },
            { Keys.Left, E_KEYBOARD_KEY_CODES.KEY_LEFT }, { Keys.Up, E_KEYBOARD_KEY_CODES.KEY_UP },
            { Keys.Right, E_KEYBOARD_KEY_CODES.KEY_RIGHT }, { Keys.Down, E_KEYBOARD_KEY_CODES.KEY_DOWN } };

        public Input(Control window) {
            Application.AddMessageFilter(this);
            window.MouseMove += (sender, e) => { Mouse.iX = e.X; Mouse.iY = e.Y; };
            window.MouseDown += (sender, e) => { if (e.Button == MouseButtons.Left) Mouse.bLeftButton = true; };
            window.MouseUp += (sender, e) => { if (e.Button == MouseButtons.Left) Mouse.bLeftButton = false; };
        }

        // The cursor is kept in the window's coordinates, whatever the flags.
        public void Configure(E_INPUT_CONFIGURATION_FLAGS flags) { }

        public void GetMouseStates(ref TMouseStates states) { states = Mouse; }

        public void GetKey(E_KEYBOARD_KEY_CODES key, ref bool pressed) { pressed = HeldKeys.Contains(key); }

        public bool PreFilterMessage(ref Message m) {
            const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;
            E_KEYBOARD_KEY_CODES code;
            if ((m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP) && codes.TryGetValue((Keys)(int)m.WParam, out code)) {
                if (m.Msg == WM_KEYDOWN) HeldKeys.Add(code);
                else HeldKeys.Remove(code);
            }
            return false;
        }
    }
}
