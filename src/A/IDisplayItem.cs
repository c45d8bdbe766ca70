/*
 * A read-only view of an entry for display: text fields, icon and image paths, an accent color,
 * state flags, status text and elapsed time, with Kind telling what sort of entry it is. Every
 * member is a getter only, so consumers cannot change an item through this interface; any change
 * has to come from the implementing type.
 */
namespace A {
    public interface IDisplayItem {
        DisplayKind Kind {
            get;
        }
        string Name {
            get;
        }
        string Title {
            get;
        }
        string Subtitle {
            get;
        }
        string Description {
            get;
        }
        string IconPath {
            get;
        }
        string ImagePath {
            get;
        }
        System.Drawing.Color AccentColor {
            get;
        }
        bool IsVisible {
            get;
        }
        bool IsEnabled {
            get;
        }
        bool IsChecked {
            get;
        }
        bool IsSelected {
            get;
        }
        bool IsExpanded {
            get;
        }
        bool IsBusy {
            get;
        }
        bool HasError {
            get;
        }
        bool IsReadOnly {
            get;
        }
        string ToolTip {
            get;
        }
        string StatusText {
            get;
        }
        string Key {
            get;
        }
        bool ShowProgress {
            get;
        }
        System.TimeSpan Elapsed {
            get;
        }
    }
}
