namespace FENLEVIA.Logic
{
    /// <summary>
    /// An item that takes over the current pieces until it completes or is cancelled.
    /// </summary>
    public interface ShapeItemInterface
    {
        void StartItemUsing(Shape[] shapes);
        void OnClickedShape(Shape shape);
        void OnCancelUsingItem();
    }
}
