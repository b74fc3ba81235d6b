namespace DevHelper
{
    /// <summary>
    /// Four values, each a distinct power of two: 1, 2, 4, 8.
    /// </summary>
    public enum MouseBtn
    {

        左下 = 1,
        左上 = 2,
        右下 = 4,
        右上 = 8

    }
}
