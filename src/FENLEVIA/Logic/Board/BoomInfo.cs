namespace FENLEVIA.Logic
{
    /// <summary>
    /// A destroy-special block queued during a line clear, with the direction it sweeps.
    /// </summary>
    public class BoomInfo
    {
        public IDestorySpecialBlock specBlock;
        public IntVec2 boomPos;
        public BoomDir boomDir { get; set; }
        public bool isUsed { get; set; }

        public BoomInfo(IDestorySpecialBlock specBlock, IntVec2 boomPos, BoomDir boomDir)
        {
            this.specBlock = specBlock;
            this.boomPos = boomPos;
            this.boomDir = boomDir;
        }
    }
}
