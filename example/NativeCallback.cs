using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The host's part: a 32-bit COM caller hands the libraries its callback as an int pointer.
// A delegate's own pointer lies above 2 GiB here, so the callback is reached through a jump in a page below 2 GiB.
public static class NativeCallback
{
    /// <summary>
    /// This holds every delegate so the garbage collector never frees one whose function pointer
    /// the native side may still call.
    /// </summary>
    static readonly List<Delegate> alive = new List<Delegate>();

    [DllImport("libc.so.6")] static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);
    [DllImport("libc.so.6")] static extern int mprotect(nint addr, nuint length, int prot);

    public static int Pointer(Delegate callback)
    {
        alive.Add(callback);
        byte[] target = BitConverter.GetBytes((long)Marshal.GetFunctionPointerForDelegate(callback));
        byte[] jump = RuntimeInformation.ProcessArchitecture == Architecture.Arm64
            ? [0x50, 0x00, 0x00, 0x58, 0x00, 0x02, 0x1F, 0xD6, .. target] // ldr x16, #8; br x16; address
            : [0x48, 0xB8, .. target, 0xFF, 0xE0];                          // mov rax, address; jmp rax
        // Hints start at 256 MiB and step by 16 MiB up to 2 GiB, which is about 112 tries.
        for (long hint = 0x10000000; hint < int.MaxValue; hint += 0x1000000)
        {
            // read+write, private anonymous, not over a mapping already there
            nint page = mmap((nint)hint, 4096, 3, 0x100022, -1, 0);
            // A page above 2 GiB cannot be passed as an int, so that hint is skipped.
            if (page == -1 || page > int.MaxValue) continue;
            Marshal.Copy(jump, 0, page, jump.Length);
            // The page is filled while writable and only then made executable, so it is never both
            // at once.
            mprotect(page, 4096, 5); // read+exec
            // Each callback gets its own 4096-byte page.
            return (int)page;
        }
        throw new InvalidOperationException("no free page below 2 GiB");
    }
}
