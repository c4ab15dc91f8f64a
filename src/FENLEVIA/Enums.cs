namespace FENLEVIA
{
    // Member names are the PlayerPrefs keys.
    public enum DataType { UserInfo, AdInfo, GameSituation }

    public enum PopupType { ShopPopup, ShopLackPopup, LackStarPopup, RemoveAdPopup, SettingPopup, ShapeUnlockPopup, TutorialPopup }

    public enum SceneType { None, TitleScene, InGameScene }

    public enum RewardPlacement { CoinReward, ContinueReward, CoinRewardx2 }

    // Each name is a clip under Resources/Sounds/SFX.
    public enum EffectSound
    {
        BoomLaser, ButtonClick, BuyCharacter, GetStar, LandBlock, LineClear, EndCounter, ReviveBoard,
        Congratulate, GameOverHighScore, HighScoreText, ScoreText, RevivePopup, ShapeChange, GameOver, ShapeRotate
    }

    public enum SoundType { Bgm, SFX }

    public enum SkinType { Normal }
}

namespace FENLEVIA.Logic
{
    // Names match the capitalised third part of character product ids ("x_char_cat" is Cat).
    public enum CharacterType { Cat, Dog }

    // Cause of the game over.
    public enum GameEndState { None, NoSpace, TimeOut }

    public enum OnBlockType { None, NormalBlock, BoomBlock, LayerBlock2 }

    public enum BoomDir { Width, Height, Both }

    public enum DestroyBlockState { Normal, First, Boom }

    public enum Direction { None, Up, Down, Left, Right }

    public enum LaserDir { Horizontal, Vertical }

    public enum BoardActionAni { BreakBlock, Revive }

    public enum BoardParticleType { Boom_Effect, Layer2_Effect }

    public enum ShapeLockType { Drag, Rotate, All }
}

namespace FENLEVIA.UI
{
    public enum GoodsChangeType { CountUp, OncePunchScale }
}
