namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>How the split orientation toggle is drawn.</summary>
    public enum SplitOrientationButtonStyle
    {
        Link,
        ModalHeader
    }
}
