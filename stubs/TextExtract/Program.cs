// Stand-in for PriroRo.Organizer.TextExtract.exe, the product's separate text-extraction program,
// which is not in the tree. It writes the text of the file named by its argument to standard
// output: a plain-text file's contents; any other format (anything holding NUL bytes or text that
// is not UTF-8) gives nothing.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PriroRo.Organizer.TextExtract
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
                return 1;

            var bytes = File.ReadAllBytes(args[0]);
            if (bytes.Contains((byte)0))
                return 0;
            try
            {
                Console.Out.Write(new UTF8Encoding(false, true).GetString(bytes));
            }
            catch (DecoderFallbackException)
            {
            }
            return 0;
        }
    }
}
