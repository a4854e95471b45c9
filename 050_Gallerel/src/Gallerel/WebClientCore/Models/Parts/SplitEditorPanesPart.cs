/*
 * Layout options for the split editor panes, plus the SplitEditorPart whose settings drive the
 * editor inside them.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    public class SplitEditorPanesPart
    {
        public string ContainerClass { get; set; }

        public bool EditorOnly { get; set; }

        public SplitEditorPart Controls { get; set; }

        public string TextareaAttributes { get; set; }

        public bool MessageBodyPane { get; set; }
    }
}
