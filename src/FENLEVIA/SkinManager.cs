/*
 * Looks up block sprites and shape gradients by shape ID. Sprites come from the inspector-filled
 * skinDic, always from its SkinType.Normal entry, with each array indexed directly by shapeID.
 * Gradients come from the TestDefaultSkinData table loaded in InitSkinManager, which must run
 * before GetGradient is called.
 */
using System;
using UnityEngine;
using FENLEVIA.Util;
using FENLEVIA.Logic;
using FENLEVIA.Sdb;

namespace FENLEVIA
{
    [Serializable] public class SkinDataDictionary : SerializableDictionary<SkinType, SkinData> { }

    [Serializable]
    public class SkinData
    {
        public Sprite[] boomSkins;
        public Sprite[] layer2Skins;
    }

    public class SkinManager : Singleton<SkinManager>
    {  
        public SkinDataDictionary skinDic;
        public TestDefaultSkinData skinData { get; private set; }

        public void InitSkinManager()
        {
            skinData = SdbInstance<TestDefaultSkinData>.Get();
        }

        public Sprite GetBlockSkin(OnBlockType blockType, int shapeID)
        {
            switch (blockType)
            {
                case OnBlockType.BoomBlock:
                    // A shapeID outside the array bounds throws IndexOutOfRangeException.
                    return skinDic[SkinType.Normal].boomSkins[shapeID];

                case OnBlockType.LayerBlock2:
                    return skinDic[SkinType.Normal].layer2Skins[shapeID];

                default:
                    // Other block types have no skin sprite, so this returns null.
                    return null;
            }
        }

        public CustomGradient GetGradient(int shapeID)
        {
            return skinData.ShapeGradient[shapeID];
        }
    }
}
