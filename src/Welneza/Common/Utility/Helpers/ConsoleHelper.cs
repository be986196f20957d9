/*
 * Gives the process a usable console for as long as a disposable handle lives. When the process
 * has no console window, the handle's constructor first tries the parent process's console. If
 * that fails, it allocates a new console and rebinds the Win32 standard handles and the .NET
 * Console reader and writers to it. Dispose releases the console only when the constructor
 * allocated it, and repeated Dispose calls do nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

namespace Welneza.Common.Utility.Helpers
{
    public static class ConsoleHelper
    {
        #region Methods

        /// <summary>
        /// Attaching happens at construction, so the console is present as soon as this returns;
        /// disposing the result frees a console that was newly allocated.
        /// </summary>
        public static IDisposable AttachToConsole()
        {
            return new ConsoleHandle();
        }
        #endregion Methods

        #region Nested Types

        private class ConsoleHandle : IDisposable
        {
            #region Constants

            /// <summary>
            /// Standard Win32 access, sharing and creation values for the CreateFile calls that
            /// open the console input and output devices.
            /// </summary>
            private const uint GENERIC_READ = 0x80000000;
            private const uint GENERIC_WRITE = 0x40000000;
            private const uint FILE_SHARE_READ = 0x00000001;
            private const uint FILE_SHARE_WRITE = 0x00000002;
            private const uint OPEN_EXISTING = 0x00000003;
            private const string Kernel32Dll = "kernel32.dll";
            #endregion Constants

            #region Fields

            /// <summary>
            /// True only when the constructor called AllocConsole, so Dispose never frees a console
            /// attached from the parent process.
            /// </summary>
            private readonly bool _ownConsole;

            private bool _isDisposed;
            #endregion Fields

            #region Constructors and Destructors

            /// <summary>
            /// This constructor attaches to a console. If a new console needs to be allocated it will be
            /// done immediately.
            /// </summary>
            public ConsoleHandle()
            {
                // A nonzero window means a console already exists; then nothing is changed and
                // Dispose has nothing to free.
                if(GetConsoleWindow() == IntPtr.Zero)
                {
                    // -1 asks Win32 to attach to the parent process's console, for example when
                    // started from a command prompt.
                    if(!AttachConsole(-1))
                    {
                        AllocConsole();

                        _ownConsole = true;

                        // The new console is not yet wired to the Console reader and writers; any
                        // failure while rebinding is swallowed and the console stays allocated.
                        try
                        {
                            // Reset .NET's internal output streams to match the new Win32 console.
                            // See http://support.microsoft.com/default.aspx?scid=kb%3ben-us%3b815029&Product=vb

                            // Open stream for reading
                            var inputStream = CreateFile("CONIN$", GENERIC_READ, FILE_SHARE_READ, 0, OPEN_EXISTING, 0, 0);
                            SetStdHandle(StandardIoHandle.Input, inputStream);

                            // Open stream for writing
                            IntPtr outputHandle = CreateFile("CONOUT$", GENERIC_WRITE, FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
                            // Output and error share one CONOUT$ handle, so both write to the same
                            // console buffer.
                            SetStdHandle(StandardIoHandle.Output, outputHandle);
                            SetStdHandle(StandardIoHandle.Error, outputHandle);

                            // ownsHandle: true hands each raw handle to its SafeFileHandle, which
                            // closes it when the stream is disposed.
                            var standardInput = new StreamReader(new FileStream(new SafeFileHandle(inputStream, ownsHandle: true), FileAccess.Read));
                            // AutoFlush makes each write appear at once; the same writer also
                            // serves Console.Error, so error and normal text interleave in write
                            // order.
                            var standardOutput = new StreamWriter(new FileStream(new SafeFileHandle(outputHandle, ownsHandle: true), FileAccess.Write)) { AutoFlush = true };
                            Console.SetIn(standardInput);
                            Console.SetOut(standardOutput);
                            Console.SetError(standardOutput);
                        }
                        catch(Exception) { }
                    }
                }
            }

            /// <summary>
            /// Values of the Win32 STD_INPUT_HANDLE, STD_OUTPUT_HANDLE and STD_ERROR_HANDLE
            /// identifiers passed to SetStdHandle.
            /// </summary>
            private enum StandardIoHandle
            {
                Input = -10,
                Output = -11,
                Error = -12
            }

            #endregion Constructors and Destructors

            #region Public Methods and Operators

            /// <summary>
            /// Frees an owned console once; the Console reader and writers set by the constructor
            /// are left in place.
            /// </summary>
            public void Dispose()
            {
                if(!_isDisposed)
                {
                    if(_ownConsole)
                    {
                        FreeConsole();
                    }

                    _isDisposed = true;
                }
            }

            #endregion

            #region Methods

            [DllImport(Kernel32Dll, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            private static extern bool SetStdHandle(StandardIoHandle standardIoHandle, IntPtr handle);

            [DllImport(Kernel32Dll, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr GetConsoleWindow();

            /// <summary>
            /// whether the process should be attached to the console of another process.
            /// </summary>
            [DllImport(Kernel32Dll, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            private static extern bool AttachConsole(int processId);

            [DllImport(Kernel32Dll, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            private static extern bool AllocConsole();

            [DllImport(Kernel32Dll, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            private static extern bool FreeConsole();

            #endregion Methods

            #region Win32

            /// <summary>
            /// The security-attributes and template parameters are declared as uint, and the calls
            /// above pass 0 for both.
            /// </summary>
            [DllImport(Kernel32Dll, SetLastError = true)]
            private static extern IntPtr CreateFile(
                string lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                uint lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                uint hTemplateFile);
            #endregion Win32
        }
        #endregion Nested Types
    }
}
