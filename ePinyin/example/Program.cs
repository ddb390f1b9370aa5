/*
 * Prints the first letters, the pinyin without tones and the pinyin with tones for the first
 * command-line argument, which is required.
 */
using System;

namespace WELTETIA.ePinyin.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(ePinyin.getFirstLetter(args[0]));
            Console.WriteLine(ePinyin.getPinYin(args[0]));
            Console.WriteLine(ePinyin.getPinYin(args[0], true));
        }
    }
}
