/*
 * Two selectable views; Shuffle, value zero, is the default.
 */
namespace vsmPanel.Presentation {
    public enum ChooseView {
        Shuffle,
        GenericList,
    }
}
