namespace FenlaVio.ProjectCost.UserImport.Utility
{
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Monitor Info structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.CLSCompliant(false)]
    public struct MonitorInfo
    {
        #region Public fields

        /// <summary>
        /// Size of structure.
        /// </summary>
        public int Size;

        /// <summary>
        /// Dimensions of Monitor.
        /// </summary>
        public Rect Monitor;

        /// <summary>
        /// Dimensions of Monitor minus Task bar.
        /// </summary>
        public Rect Work;

        /// <summary>
        /// Flags; bit 0 (0x00000001) - Primary monitor (Windows 95).
        /// </summary>
        public uint Flags;
        #endregion Public fields
    }

    /// <summary>
    /// WindowPlacement structure (to save/restore window position).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable()]
    public struct WindowPlacement
    {
        #region Public fields

        /// <summary>
        /// Length of structure.
        /// </summary>
        [XmlAttribute]
        public int Length;

        /// <summary>
        /// Flags.
        /// </summary>
        [XmlAttribute]
        public int Flags;

        /// <summary>
        /// Show Command.
        /// <para>1 = SW_NORMAL</para>
        /// <para>2 = SW_MINIMIZED</para>
        /// <para>3 = SW_MAXIMIZE</para>
        /// </summary>
        [XmlAttribute]
        public int ShowCommand;

        /// <summary>
        /// Minimum position.
        /// </summary>
        public Point MinPosition;

        /// <summary>
        /// Maximum position.
        /// </summary>
        public Point MaxPosition;

        /// <summary>
        /// Normal position.
        /// </summary>
        public Rect NormalPosition;
        #endregion Public fields
    }

    /// <summary>
    /// Win32 POINT structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable()]
    public struct Point
    {
        /// <summary>
        /// X coordinate.
        /// </summary>
        [XmlAttribute]
        public int X;

        /// <summary>
        /// Y coordinate.
        /// </summary>
        [XmlAttribute]
        public int Y;
    }

    /// <summary>
    /// Win32 RECT structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable()]
    public struct Rect
    {
        /// <summary>
        /// Left edge.
        /// </summary>
        [XmlAttribute]
        public int Left;

        /// <summary>
        /// Top edge.
        /// </summary>
        [XmlAttribute]
        public int Top;

        /// <summary>
        /// Right edge.
        /// </summary>
        [XmlAttribute]
        public int Right;

        /// <summary>
        /// Bottom edge.
        /// </summary>
        [XmlAttribute]
        public int Bottom;
    }
}
