/*
 * Per-shape colour data: GetShapeColor looks up shapeColors by shape id, and CustomGradient pairs
 * a start and end colour.
 */
using System;
using UnityEngine;
using FENLEVIA.Logic;

namespace FENLEVIA.Sdb
{
    /// <summary>
    /// One colour and one gradient per shape id.
    /// </summary>
    [Serializable]
    public class TestDefaultSkinData
    {
        public Color[] shapeColors;
        public CustomGradient[] ShapeGradient;

        public Color GetShapeColor(int shapeID)
        {
            // The id is the array index, so an id outside shapeColors throws
            // IndexOutOfRangeException.
            return shapeColors[shapeID];
        }
    }
}

namespace FENLEVIA.Logic
{
    [Serializable]
    public class CustomGradient
    {
        public Color startColor;
        public Color endColor;
    }
}
