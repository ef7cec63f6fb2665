namespace System
{
    /// <summary>
    /// Base of popups that choose one item of type T.
    /// </summary>
    public class SelectPopupPageVM<T> : PopupPageBaseVM
    {
    }
}
