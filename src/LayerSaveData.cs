/*
 * Defines the per-layer record stored in a project and a binder that limits what BinaryFormatter
 * may rebuild from project files. LayerSaveData holds a layer's kind, size, position, blur, text,
 * font, RGB color and opacity. ProjectFileBinder is attached to formatters that read project
 * files.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.Runtime.Serialization;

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

    // Project files are read back only as the types that the program writes into them
    public class ProjectFileBinder : SerializationBinder
    {
        /// <summary>
        /// Types are matched by full name only, and assemblyName is ignored. Any type outside the
        /// four listed throws SerializationException, which aborts the whole Deserialize call.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type t in new[] { typeof(ProjectInfo), typeof(List<LayerSaveData>), typeof(LayerSaveData), typeof(LayerType) })
                if (t.FullName == typeName)
                    return t;
            throw new SerializationException("Unexpected type in project file: " + typeName);
        }
    }
}
