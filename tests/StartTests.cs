/*
 * Runs the built game as a process of its own and checks from outside that it opens a 1280x720
 * window titled BDE, keeps running, and exits with code 0 and no exception text on its error
 * stream once that window is asked to close. The X11 class reaches the display through libX11
 * directly, opening and closing a connection for each call.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace BDE.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Started with OpenAL Soft's null output, and with no audio output at all, where the
        /// game runs without sound.
        /// </summary>
        [Theory]
        [InlineData("null")]
        [InlineData("none")]
        public void TheGameOpensItsWindowAndRunsUntilTheWindowIsClosed(string audioDrivers)
        {
            // ALSOFT_DRIVERS limits which OpenAL Soft backends the game's audio may open.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "BDE.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardError = true,
                Environment = { ["ALSOFT_DRIVERS"] = audioDrivers },
            };
            using Process game = Process.Start(start);
            string errors = "";
            // Lines are appended with no separator, which is enough for the check for Exception
            // below.
            game.ErrorDataReceived += (sender, e) => errors += e.Data;
            game.BeginErrorReadLine();
            try
            {
                IntPtr window = IntPtr.Zero;
                // Polls every 100 ms for up to 200 tries, about 20 seconds, stopping early once
                // the game exits.
                for (int i = 0; i < 200 && window == IntPtr.Zero && !game.HasExited; i++)
                {
                    Thread.Sleep(100);
                    window = X11.FindWindow("BDE");
                }
                Assert.True(window != IntPtr.Zero, "no window opened: " + errors);
                // WaitForExit returning false after 3 seconds means the game is still running.
                Assert.False(game.WaitForExit(3000), "the game stopped on its own: " + errors);
                Assert.Equal((1280, 720), X11.Size(window));

                X11.Close(window);
                Assert.True(game.WaitForExit(20000), "the game kept running after its window was closed");
                // Unlike the timed wait, this one also waits for the redirected error stream to
                // end, so errors is complete before it is checked.
                game.WaitForExit();
                Assert.DoesNotContain("Exception", errors);
                Assert.Equal(0, game.ExitCode);
            }
            finally
            {
                // Kills a game left running after a failed assertion so it does not outlive the
                // test.
                if (!game.HasExited) game.Kill();
            }
        }

        /// <summary>
        /// Finds and closes a window on the X display, as a window manager's close button does.
        /// </summary>
        static class X11
        {
            const string Lib = "libX11.so.6";
            [DllImport(Lib)] static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport(Lib)] static extern int XCloseDisplay(IntPtr display);
            [DllImport(Lib)] static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport(Lib)] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport(Lib)] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
            [DllImport(Lib)] static extern int XFree(IntPtr data);
            [DllImport(Lib)] static extern int XGetGeometry(IntPtr display, IntPtr window, out IntPtr root, out int x, out int y, out uint width, out uint height, out uint border, out uint depth);
            [DllImport(Lib)] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport(Lib)] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, long[] xevent);

            public static IntPtr FindWindow(string title)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                Assert.True(display != IntPtr.Zero, "no X display: run the tests under Xvfb");
                IntPtr found = IntPtr.Zero;
                // Only the root window's direct children are searched, so a window that a window
                // manager had reparented into a frame would not be found.
                XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
                for (int i = 0; i < count && found == IntPtr.Zero; i++)
                {
                    // children points to count window IDs, each the size of a pointer.
                    IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                    // XFetchName returns nonzero only when the window has a name, and that name
                    // must then be freed.
                    if (XFetchName(display, window, out IntPtr name) != 0)
                    {
                        if (Marshal.PtrToStringAnsi(name) == title) found = window;
                        XFree(name);
                    }
                }
                if (children != IntPtr.Zero) XFree(children);
                XCloseDisplay(display);
                return found;
            }

            public static (int, int) Size(IntPtr window)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                XGetGeometry(display, window, out _, out _, out _, out uint width, out uint height, out _, out _);
                XCloseDisplay(display);
                return ((int)width, (int)height);
            }

            /// <summary>
            /// Sends WM_DELETE_WINDOW: an XClientMessageEvent laid out in 64-bit longs.
            /// </summary>
            public static void Close(IntPtr window)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                // An XEvent is 24 longs; index 4 is the window, 5 message_type, 6 format and 7 the
                // first data long.
                long[] xevent = new long[24];
                xevent[0] = 33; // ClientMessage
                xevent[4] = (long)window;
                xevent[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
                xevent[6] = 32; // format: data holds longs
                xevent[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
                // No event mask and no propagation, so the event goes to the game's window itself.
                XSendEvent(display, window, false, IntPtr.Zero, xevent);
                XCloseDisplay(display);
            }
        }
    }
}
