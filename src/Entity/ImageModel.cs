/*
 * Holds one bitmap, read from a file path when the object is built.
 */
using Avalonia.Media.Imaging;

namespace PRIVINEX.Entity
{
    public class ImageModel
    {
        public ImageModel(string path)
        {
            Bitmap = new Bitmap(path);
        }

        public Bitmap? Bitmap { get; set; }
    }
}
