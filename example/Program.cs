/*
 * Runs one card operation chosen by the first argument, parsing the numeric arguments with
 * int.Parse and passing them to D6Util or D8Util, with read results printed to standard output.
 * Every exception, including a missing argument or a bad number, is caught, so its message goes to
 * standard error and the exit code is 1; otherwise the exit code is 0.
 */
using System;
using Elvator.Util.Card;

namespace Example
{
    /// <summary>
    /// 读写卡示例: Example.exe d6-read OFFSET LENGTH | d6-write OFFSET LENGTH PASSWORD DATA |
    /// d8-read SECTOR PIECE PASSWORD | d8-write SECTOR PIECE PASSWORD DATA (密码为 - 时传 null)
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "d6-read":
                        Console.WriteLine(D6Util.Read(int.Parse(args[1]), int.Parse(args[2])));
                        break;
                    case "d6-write":
                        D6Util.Write(int.Parse(args[1]), int.Parse(args[2]), args[3], args[4]);
                        break;
                    case "d8-read":
                        // Only the D8 commands map the password through Password; d6-write passes
                        // its fourth argument exactly as given.
                        Console.WriteLine(D8Util.Read(int.Parse(args[1]), int.Parse(args[2]), Password(args[3])));
                        break;
                    case "d8-write":
                        D8Util.Write(int.Parse(args[1]), int.Parse(args[2]), Password(args[3]), args[4]);
                        break;
                    default:
                        // The usage text is thrown rather than printed, so it also exits with code
                        // 1.
                        throw new Exception("用法: Example.exe d6-read|d6-write|d8-read|d8-write 参数...");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        static string Password(string arg)
        {
            return arg == "-" ? null : arg;
        }
    }
}
