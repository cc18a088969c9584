/*
 * A serializable bag of editor state: an image list, the last mouse point, a mouse-pressed flag
 * and an edit index.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Texture_Impact
{
    [Serializable]
    internal class ProgramData
    {
        public List<object> images;

        public Point lastMousePoint;
        public bool mouseDowned;

        public int edit_index;
    }
}
