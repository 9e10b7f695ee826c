namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The Image Types enum. Used to define what image source type is stored in the cached object.
    /// </summary>
    public enum ImageSourceTypeEnum : int
    {
        /// <summary>The empty.</summary>
        Empty = 0,

        /// <summary>The bitmap.</summary>
        Bitmap = 1,

        /// <summary>The vector.</summary>
        Vector = 2
    }
}
