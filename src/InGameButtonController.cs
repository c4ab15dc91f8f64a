/*
 * Turns the interactable state of every assigned in-game button on or off together.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameButtonController : MonoBehaviour
{
    [SerializeField]
    private Button[] ingameButtons;

    public void SetInteratableButton(bool interactable)
    {
        for (int i = 0; i < ingameButtons.Length; i++)
        {
            ingameButtons[i].interactable = interactable;
        }
    }
}
