using System;
using System.Linq;
using AESLibrary;

// Plays the calling program's part: creates the library's class and calls it with the command line's input.
switch (args.FirstOrDefault())
{
    case "aes-encrypt":
        Console.WriteLine(new AESLibrayClass().AES256Encrypt(args[1], args[2]));
        break;
    case "aes-decrypt":
        Console.WriteLine(new AESLibrayClass().AES256Decrypt(args[1], args[2]));
        break;
    default:
        Console.Error.WriteLine("usage: aes-encrypt KEY TEXT | aes-decrypt KEY BASE64");
        return 1;
}
return 0;
