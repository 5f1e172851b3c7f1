/*
 * Declares one piece of a partial class: a shared static ushort array.
 */
namespace USEncoder
{
    public partial class ToUnicode
    {
        /// <summary>
        /// Has no initializer, so it stays null until other code assigns it.
        /// </summary>
        static ushort[] table;
    }
}
