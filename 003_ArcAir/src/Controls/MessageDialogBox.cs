namespace ArcAir.Controls
{
    /// <summary>
    /// Button sets of a MessageDialog.
    /// </summary>
    public static class MessageDialogBox
    {
        public enum ButtonType
        {
            OK
        }
    }
}
