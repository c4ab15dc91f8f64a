using UnityEngine;

namespace FENLEVIA.Logic
{
    // The character shown with the board; GameBoard.InitForTutorial only takes it as a parameter.
    public class CharacterBase : MonoBehaviour
    {
    }
}
