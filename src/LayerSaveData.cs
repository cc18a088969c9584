using System;
using System.Windows;

using System.Runtime.Serialization.Formatters.Binary;

namespace Texture_Impact
{
    public enum LayerType
    {
        Image,
        Fill,
        Text
    }

    [Serializable]
    public class LayerSaveData
    {
        public LayerType type;

        public double sizeX = 0;
        public double sizeY = 0;

        public double posX = 0;
        public double posY = 0;

        public double blur;

        public string text;
        public string font_family;
        public byte R;
        public byte G;
        public byte B;
        public double opacity;
    }
}
