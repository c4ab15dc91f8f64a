using FENLEVIA.Base;

namespace FENLEVIA.UI
{
    /// <summary>
    /// Shown and hidden only through PopupManager.ShowLoadingPopup/HideLoadingPopup, never stacked.
    /// </summary>
    public class LoadingPopup : PopupBase
    {
    }
}
