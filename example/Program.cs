/*
 * Runs one command chosen by the first argument: AES encryption or decryption, an Exchange
 * availability query, or a Jabra headset session. The EWS and Jabra libraries report results
 * through callbacks that are handed over as int pointers from NativeCallback.Pointer, and every
 * callback goes to Print.
 */
using System;
using System.Linq;
using AESLibrary;
using EWSLibrary;
using JabraHidTelephonyApi;
using JabraLibrary;

// Plays the calling program's part: creates the library's class and calls it with the command line's input.
switch (args.FirstOrDefault())
{
    case "aes-encrypt":
        Console.WriteLine(new AESLibrayClass().AES256Encrypt(args[1], args[2]));
        break;
    case "aes-decrypt":
        Console.WriteLine(new AESLibrayClass().AES256Decrypt(args[1], args[2]));
        break;
    case "ews":
        EWSClass ews = new EWSClass();
        // args[1] to args[4] are the URL, the users, the start and the end. An optional sixth
        // argument is parsed as the trace setting and defaults to 0. User name and password are
        // passed empty.
        ews.EWSConnect(NativeCallback.Pointer(new EWSConnectCallback(Print)), "", "", args[1], args.Length > 5 ? int.Parse(args[5]) : 0);
        ews.EWSQuery(NativeCallback.Pointer(new EWSQueryCallback(Print)), args[2], args[3], args[4]);
        break;
    case "jabra":
        // the first headset is plugged in before JabraOpen selects it, the others after
        Headset[] headsets = args.Skip(1).Take(1).Select(Headset.Plug).ToArray();
        JabraClass jabra = new JabraClass();
        jabra.JabraOpen(NativeCallback.Pointer(new JabraCallback(Print)), 0);
        headsets = headsets.Concat(args.Skip(2).Select(Headset.Plug)).ToArray();
        if (headsets.Length > 0)
        {
            // Sends a true value and then a null value from the selected headset, so the callback
            // receives both forms before the headsets are unplugged.
            headsets[0].Press("HookSwitch", true);
            headsets[0].Press("HookSwitch", null);
        }
        foreach (Headset headset in headsets)
            headset.Unplug();
        jabra.JabraClose(0);
        break;
    default:
        Console.Error.WriteLine("usage: aes-encrypt KEY TEXT | aes-decrypt KEY BASE64 | ews URL USERS START END [TRACE] | jabra [NAME...]");
        return 1;
}
return 0;

static void Print(int code, string text) => Console.WriteLine($"{code} {text}");
