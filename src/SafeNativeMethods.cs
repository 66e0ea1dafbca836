/*
 * Declares the Win32 calls and the struct a rich edit control uses for paragraph spacing and for
 * hiding its caret. A caller fills a ParagraphFormat2 and sets Mask to the PfmSpace flags it wants
 * applied. It then sends the struct to the control's handle with SendMessage and EmSetParaFormat.
 */
using System;
using System.Runtime.InteropServices;

namespace Rapr.Utils
{
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// These are Mask bits. The control reads only the fields whose bits are set in Mask, so
        /// SpaceBefore and SpaceAfter are ignored unless their flags are set.
        /// </summary>
        public const uint PfmSpaceBefore = 0x40;
        public const uint PfmSpaceAfter = 0x80;
        public const int EmSetParaFormat = 0x400 + 71;

        /// <summary>
        /// PARAFORMAT2 of the rich edit control.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ParagraphFormat2
        {
            public uint Size;
            public uint Mask;
            public ushort Numbering;
            public ushort Effects;
            public int StartIndent;
            public int RightIndent;
            public int Offset;
            public ushort Alignment;
            public short TabCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] Tabs;
            public int SpaceBefore;
            public int SpaceAfter;
            public int LineSpacing;
            public short Style;
            public byte LineSpacingRule;
            public byte OutlineLevel;
            public ushort ShadingWeight;
            public ushort ShadingStyle;
            public ushort NumberingStart;
            public ushort NumberingStyle;
            public ushort NumberingTab;
            public ushort BorderSpace;
            public ushort BorderWidth;
            public ushort Borders;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, ref ParagraphFormat2 lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool HideCaret(HandleRef hWnd);
    }
}
