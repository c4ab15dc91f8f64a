namespace FENLEVIA.Base
{
    /// <summary>
    /// A popup shared by several PopupTypes relabels itself before it shows.
    /// </summary>
    public interface ITitleEditablePopup
    {
        void SetTitle(PopupType popupType);
    }
}
