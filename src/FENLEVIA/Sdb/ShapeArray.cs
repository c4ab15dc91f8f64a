using System;

namespace FENLEVIA.Sdb
{
    /// <summary>
    /// shapes[i].shapeId == i, and requireLine never decreases with the id.
    /// </summary>
    [Serializable]
    public class ShapeArray
    {
        public ShapeData[] shapes;
    }

    [Serializable]
    public class ShapeData
    {
        public int shapeId;
        public ArrayLayout shapeArr;
        public int rotateCnt; // 0..rotateCnt-1 random quarter turns
        public int requireLine; // drawable once this many lines are cleared
        public float frequency; // draw weight
    }

    /// <summary>
    /// rows[y].row[x], top row first.
    /// </summary>
    [Serializable]
    public class ArrayLayout
    {
        public int width;
        public int height;
        public rowData[] rows;

        [Serializable]
        public struct rowData
        {
            public bool[] row;
        }
    }
}
