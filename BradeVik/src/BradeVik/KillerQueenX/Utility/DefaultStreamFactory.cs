/*
 * Loads a whole file into memory at once and returns a MemoryStream over its bytes.
 */
using GameLogic.Interfaces;
using System.IO;

namespace BradeVik.KillerQueenX.Utility
{
    public class DefaultStreamFactory : IStreamFactory
    {
        public Stream CreateMemoryStreamFromFile(string path)
        {
            return new MemoryStream(System.IO.File.ReadAllBytes(path));
        }
    }
}
