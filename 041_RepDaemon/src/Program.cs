/*
 * Adds every font file found in a Fonts folder under the path from UtilPlus.PatchExe to the
 * Windows font table for this session, or removes them again, then tells open windows that the
 * font set changed. Run and Clean each list the folder's files themselves on their own background
 * thread and return at once. Nothing makes a Clean thread wait for an earlier Run thread, so the
 * two can interleave.
 */
using IDaemon;
using RepClient.API;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using TemplateObjet.API;

namespace RepDaemon
{
    public class FontInit
    {
        /// <summary>
        /// Win32 message that asks windows to reload their font lists; sending it to HWND_BROADCAST
        /// reaches all top-level windows.
        /// </summary>
        private const int WM_FONTCHANGE = 0x1D;
        private const int HWND_BROADCAST = 0xFFFF;
        private const int FR_PRIVATE = 0x10;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(
           int hWnd,      // handle to destination window 
           uint Msg, // message 
           int wParam,  // first message parameter 
           int lParam // second message parameter 
        );
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "AddFontResourceW", SetLastError = true)]
        static extern int AddFontResource(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
             string lpFileName);
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "RemoveFontResourceW", SetLastError = true)]
        public static extern int RemoveFontResource(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
             string lpFileName);

        /// <summary>
        /// Registers each listed font and broadcasts WM_FONTCHANGE after every file, including
        /// files whose registration threw.
        /// </summary>
        public static void Run()
        {
            // The thread keeps this caller from waiting on disk access and on SendMessage, which
            // returns only after the receiving windows have handled the message.
            new Thread(() =>
            {
                string repPolices = UtilPlus.PatchExe() + @"/Fonts/";
                List<string> files = new List<string>();
                // Creating the folder first means GetFiles finds an empty folder instead of
                // throwing on a missing one.
                Directory.CreateDirectory(repPolices);
                // Each extension is a separate pattern; the results are appended in pattern order
                // to form one list.
                files.AddRange(Directory.GetFiles(repPolices, "*.fon"));
                files.AddRange(Directory.GetFiles(repPolices, "*.fnt"));
                files.AddRange(Directory.GetFiles(repPolices, "*.ttf"));
                files.AddRange(Directory.GetFiles(repPolices, "*.ttc"));
                files.AddRange(Directory.GetFiles(repPolices, "*.fot"));
                files.AddRange(Directory.GetFiles(repPolices, "*.otf"));
                files.AddRange(Directory.GetFiles(repPolices, "*.mmm"));
                files.AddRange(Directory.GetFiles(repPolices, "*.pfb"));
                files.AddRange(Directory.GetFiles(repPolices, "*.pfm"));

                foreach (var fontFile in files)
                {
                    try
                    {
                        // Opening and at once closing the file makes an unreadable file throw
                        // here, so the empty catch skips it before the font call.
                        using (var fonts = File.OpenRead(fontFile))
                        {

                        }
                        // The return value, which is zero when nothing was added, is not checked.
                        AddFontResource(fontFile);
                    }
                    catch { }

                    SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0x0, 0x0);

                }
            }).Start();
        }

        /// <summary>
        /// Mirrors Run with the same folder and patterns, but removes each font and broadcasts only
        /// once after the loop.
        /// </summary>
        public static void Clean()
        {

            new Thread(() =>
            {
                string repPolices = UtilPlus.PatchExe() + @"/Fonts/";
                List<string> files = new List<string>();
                Directory.CreateDirectory(repPolices);
                files.AddRange(Directory.GetFiles(repPolices, "*.fon"));
                files.AddRange(Directory.GetFiles(repPolices, "*.fnt"));
                files.AddRange(Directory.GetFiles(repPolices, "*.ttf"));
                files.AddRange(Directory.GetFiles(repPolices, "*.ttc"));
                files.AddRange(Directory.GetFiles(repPolices, "*.fot"));
                files.AddRange(Directory.GetFiles(repPolices, "*.otf"));
                files.AddRange(Directory.GetFiles(repPolices, "*.mmm"));
                files.AddRange(Directory.GetFiles(repPolices, "*.pfb"));
                files.AddRange(Directory.GetFiles(repPolices, "*.pfm"));

                foreach (var fontFile in files)
                {

                    try
                    {
                        using (var fonts = File.OpenRead(fontFile))
                        {

                        }
                        // A file that was never added just gets a failing return value, which is
                        // ignored.
                        RemoveFontResource(fontFile);
                    }
                    catch { }
                }

                // Sent even when the folder held no font files.
                SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0x0, 0x0);

            }).Start();
        }
    }
}
