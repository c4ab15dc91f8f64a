namespace FENLEVIA.Logic
{
    /// <summary>
    /// A boom block whose laser was fired during the clear animation. Width breaks its row, Height
    /// its column, Both both.
    /// </summary>
    public struct SourceBlockData
    {
        public IntVec2 pos;
        public BoomDir boomDir;

        public SourceBlockData(IntVec2 pos, BoomDir boomDir)
        {
            this.pos = pos;
            this.boomDir = boomDir;
        }
    }
}
