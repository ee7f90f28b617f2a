/*
 * Loads bitmap sets from embedded application assets. Each image store's dictionary supplies
 * relative file names, which are joined to one asset URI prefix and decoded one by one into a
 * list.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using PRIVINEX.Data;

namespace PRIVINEX.Entity
{
    public class ImageHelper
    {
        private const string AssetsFolderPath = "avares://DalviRix/Assets/";

        public static List<Bitmap?> LoadGridImages()
        {
            return LoadAll(GridImageStore.Types);
        }

        public static List<Bitmap?> LoadPodImages()
        {
            return LoadAll(PodImageStore.Types);
        }

        public static List<Bitmap?> LoadBotImages()
        {
            return LoadAll(BotImageStore.Types);
        }

        /// <summary>
        /// Only the dictionary values are used and the keys are dropped. List positions therefore
        /// follow the dictionary's enumeration order, not the key numbers.
        /// </summary>
        public static List<Bitmap?> LoadAll(Dictionary<int, string> types)
        {
            List<Bitmap?> images = [];

            foreach (string type in types.Values)
            {

                string imagePath = AssetsFolderPath + type;
                Bitmap? image = LoadImage(imagePath);
                if (image != null)
                {
                    images.Add(image);
                }
            }

            return images;
        }

        public static Bitmap? LoadImage(string filePath)
        {
            // The using declaration disposes the asset stream when the method returns, after the
            // bitmap has been built from it.
            using var stream = AssetLoader.Open(new Uri(filePath));
            return new Bitmap(stream);
        }
    }
}
