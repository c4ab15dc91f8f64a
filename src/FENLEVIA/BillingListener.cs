/*
 * Turns a completed purchase, given as a Unity IAP ProductType and a product ID, into one of the
 * exposed callbacks. A consumable whose ID contains "coin" goes to OnBuyedCoin with an index taken
 * from the ID's last character. A non-consumable goes to OnBuyedRemoveAd or OnBuyedCharacter,
 * depending on which substrings its ID contains. Callbacks left null are skipped, and other
 * product types do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using FENLEVIA.Logic;
using FENLEVIA.Util;
using FENLEVIA.Sdb;

namespace FENLEVIA
{
    public class BillingListener : MonoBehaviour
    {
        public Action<int> OnBuyedCoin;
        public Action OnBuyedRemoveAd;
        public Action<CharacterType> OnBuyedCharacter;
        public Action RestoreAction;

        public void OnBuyed(ProductType pt, string pID)
        {
            switch (pt)
            {
                case ProductType.Consumable:
                    if (pID.IndexOf("coin", 0) >= 0)
                    {
                        // Only one final character is read, so suffixes 1 to 9 give indices 0 to
                        // 8. For example, "coin_star_3" gives '3', and 3 - 1 = 2. A suffix of "12"
                        // would give 1, and a non-digit makes int.Parse throw FormatException.
                        if (OnBuyedCoin != null)
                        {
                            // ex) coin_star_1 인의 코인에 연결된 pID의 +1한 count 에서 마지막 숫자 추리해내 -1해주어 데이터 셋에 맞추는 방식.
                            OnBuyedCoin(int.Parse(pID[pID.Length - 1].ToString()) - 1);
                        }
                    }
                    break;
                case ProductType.NonConsumable:
                    if (pID.IndexOf("remove_ad") >= 0)
                    {
                        if (OnBuyedRemoveAd != null)
                            OnBuyedRemoveAd();
                    }

                    // This is a separate if, not an else-if, so an ID that contains both
                    // "remove_ad" and "char" fires both callbacks.
                    if (pID.IndexOf("char") >= 0)
                    {
                        string[] splitIds = pID.Split('_');
                        if (splitIds.Length >= 3)
                        {
                            string idToCharType = splitIds[2];
                            // The third underscore-separated part is capitalised to match an enum
                            // member name; for example, "a_b_cat" becomes "Cat". An empty third
                            // part throws on [0], and a name with no matching member makes
                            // Enum.Parse throw ArgumentException.
                            idToCharType = char.ToUpper(idToCharType[0]) + idToCharType.Substring(1);
                            CharacterType chType = (CharacterType)Enum.Parse(typeof(CharacterType), idToCharType);
                            if (OnBuyedCharacter != null)
                                OnBuyedCharacter(chType);
                        }
                    }
                    break;
            }
        }

    }
}
