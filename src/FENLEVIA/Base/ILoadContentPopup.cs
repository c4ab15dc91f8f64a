using System.Collections;

namespace FENLEVIA.Base
{
    /// <summary>
    /// PopupManager runs WaitforContent after the show animation and stops it when the popup hides.
    /// </summary>
    public interface ILoadContentPopup
    {
        IEnumerator WaitforContent();
    }
}
