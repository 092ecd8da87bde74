using System;
using System.Linq;
using AESLibrary;
using EWSLibrary;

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
        ews.EWSConnect(NativeCallback.Pointer(new EWSConnectCallback(Print)), "", "", args[1], args.Length > 5 ? int.Parse(args[5]) : 0);
        ews.EWSQuery(NativeCallback.Pointer(new EWSQueryCallback(Print)), args[2], args[3], args[4]);
        break;
    default:
        Console.Error.WriteLine("usage: aes-encrypt KEY TEXT | aes-decrypt KEY BASE64 | ews URL USERS START END [TRACE]");
        return 1;
}
return 0;

static void Print(int code, string text) => Console.WriteLine($"{code} {text}");
